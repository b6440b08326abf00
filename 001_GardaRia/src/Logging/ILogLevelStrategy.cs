/*
 * Decides, per log entry and dynamic target, whether that entry gets written.
 */
using MetroLog;

namespace GardaRia.Logging
{
    public interface ILogLevelStrategy
    {
        bool ShouldWrite(IDynamicTarget target, LogEventInfo entry);
    }
}
