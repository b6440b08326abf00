/*
 * Logs an analytics event by name together with a dictionary of parameter values.
 */
using System.Collections.Generic;

namespace GardaRia.Adapters
{
    public interface IAnalyticsAdapter
    {
        void Log(string @event, Dictionary<string, object> parameters);
    }
}
