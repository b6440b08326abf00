/*
 * Holds the argument types ExtendedWebView raises. The navigation types share an abstract base
 * with the navigation kind, source and URL, all read-only once constructed. The navigating type
 * adds a writable Cancel, the committed type a result, while the loading and loaded types are
 * settable bags with only a URL and an HTTP method.
 */
using System;
using GardaRia.Screens.Shared.WebView;
using Xamarin.Forms;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// Like Xamarin.Forms WebNavigationEventArgs, for ExtendedWebView.
    /// </summary>
    public abstract class ExtendedWebNavigationEventArgs : EventArgs
    {
        protected ExtendedWebNavigationEventArgs(WebNavigationEvent navigationEvent, ExtendedWebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }

        public ExtendedWebViewSource Source { get; }

        public string Url { get; }
    }

    /// <summary>
    /// Setting Cancel stops the navigation.
    /// </summary>
    public class ExtendedWebNavigatingEventArgs : ExtendedWebNavigationEventArgs
    {
        public ExtendedWebNavigatingEventArgs(WebNavigationEvent navigationEvent, ExtendedWebViewSource source, string url)
            : base(navigationEvent, source, url)
        {
        }

        /// <summary>
        /// Defaults to false, so navigation goes on unless a handler sets it; GardaRiaViewModel
        /// sets it for technical and disallowed URLs.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class ExtendedWebNavigatedEventArgs : ExtendedWebNavigationEventArgs
    {
        public ExtendedWebNavigatedEventArgs(WebNavigationEvent navigationEvent, ExtendedWebViewSource source, string url, ExtendedWebNavigationResult result)
            : base(navigationEvent, source, url)
        {
            Result = result;
        }

        /// <summary>
        /// GardaRiaViewModel treats anything other than Success on a web domain URL as a load
        /// failure.
        /// </summary>
        public ExtendedWebNavigationResult Result { get; }
    }

    /// <summary>
    /// A request the page is about to send.
    /// </summary>
    public class ExtendedWebLoadingEventArgs : EventArgs
    {
        public string Url { get; set; }

        public string HttpMethod { get; set; }
    }

    public class ExtendedWebLoadedEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
