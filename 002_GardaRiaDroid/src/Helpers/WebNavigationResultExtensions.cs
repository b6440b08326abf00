/*
 * Maps Android WebView client errors onto the shared ExtendedWebNavigationResult values.
 */
using Android.Webkit;
using GardaRia.Screens.Shared.WebView;

namespace GardaRia.Droid.Helpers
{
    public static class WebNavigationResultExtensions
    {
        public static ExtendedWebNavigationResult ToWebNavigationResult(this ClientError error)
        {
            // Only timeouts and redirect loops get their own result; every other code, such as a
            // failed host lookup, becomes UnknownFailure.
            switch (error)
            {
                case ClientError.Timeout:
                    return ExtendedWebNavigationResult.Timeout;
                case ClientError.RedirectLoop:
                    return ExtendedWebNavigationResult.HttpTooManyRedirects;
                default:
                    return ExtendedWebNavigationResult.UnknownFailure;
            }
        }

        public static ExtendedWebNavigationResult ToWebNavigationResult(this WebResourceError error)
        {
            // Takes the code from the WebResourceError and maps it through the ClientError
            // overload.
            return error.ErrorCode.ToWebNavigationResult();
        }
    }
}
