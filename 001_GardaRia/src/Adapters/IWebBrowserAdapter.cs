/*
 * Opens a URL asynchronously, with an overload that also takes an action.
 */
using System;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface IWebBrowserAdapter
    {
        Task OpenUrlAsync(string url);
        Task OpenUrlAsync(string url, System.Action action);
    }
}
