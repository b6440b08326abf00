/*
 * Web view health: good, loading failed, or web view terminated.
 */
using GardaRia.Screens.Shared.WebView;

namespace GardaRia.Screens
{
    public enum WebViewStatus
    {
        Good,
        LoadingFailed,
        WebViewTerminated
    }
}
