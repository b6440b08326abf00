/*
 * Defines the shared web view control as a two-way event bridge. Callers set Source and call Eval
 * or GoBack, which become events for a platform renderer to act on. The renderer calls the Send
 * methods, which raise Navigating, NavigationCommitted, Loading, Loaded and the other events to
 * subscribers such as GardaRiaViewModel's handlers. Apart from Source, the only state is the two
 * history flags.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Screens.Shared
{
    /// <summary>
    /// A web view whose renderer reports loading, navigation and history through the Send
    /// methods; setting Source loads it.
    /// </summary>
    public class ExtendedWebView : View, IExtendedWebViewController
    {
        /// <summary>
        /// The only bindable property; GardaRiaViewModel's CurrentWebSource is documented as bound
        /// to it OneWayToSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source),
            typeof(ExtendedWebViewSource),
            typeof(ExtendedWebView));

        public ExtendedWebViewSource Source
        {
            get => (ExtendedWebViewSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Plain properties with no change notification, so bindings do not see updates to either
        /// history flag.
        /// </summary>
        public bool ExtendedCanGoBack { get; set; }

        public bool ExtendedCanGoForward { get; set; }

        public event EventHandler<EvalRequested> EvalRequested;
        public event EventHandler GoBackRequested;
        public event EventHandler GoForwardRequested;

        public event EventHandler<ExtendedWebNavigatingEventArgs> Navigating;
        public event EventHandler<ExtendedWebNavigatedEventArgs> NavigationCommitted;
        public event EventHandler NavigationFinished;
        public event EventHandler<ExtendedWebLoadingEventArgs> Loading;
        public event EventHandler<ExtendedWebLoadedEventArgs> Loaded;
        public event EventHandler WebContentProcessTerminated;

        /// <summary>
        /// Runs the script in the shown page; its result is not returned.
        /// </summary>
        public void Eval(string script) => EvalRequested?.Invoke(this, new EvalRequested(script));

        public void GoBack() => GoBackRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Handlers run synchronously on the same args object, so once this returns the caller can
        /// read any Cancel a handler has set.
        /// </summary>
        public void SendNavigating(ExtendedWebNavigatingEventArgs args) => Navigating?.Invoke(this, args);

        public void SendNavigationCommitted(ExtendedWebNavigatedEventArgs args) => NavigationCommitted?.Invoke(this, args);

        public void SendNavigationFinished() => NavigationFinished?.Invoke(this, EventArgs.Empty);

        public void SendLoading(ExtendedWebLoadingEventArgs args) => Loading?.Invoke(this, args);

        public void SendLoaded(ExtendedWebLoadedEventArgs args) => Loaded?.Invoke(this, args);

        public void SendWebContentProcessTerminated() => WebContentProcessTerminated?.Invoke(this, EventArgs.Empty);
    }
}
