/*
 * Navigation outcomes with explicit values; Success is zero and therefore default.
 */
namespace GardaRia.Screens.Shared.WebView
{
    public enum ExtendedWebNavigationResult
    {
        Success = 0,
        UnknownFailure = 1,
        Timeout = 2,
        Cancelled = 3,
        HttpTooManyRedirects = 4
    }
}
