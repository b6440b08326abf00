/*
 * Hosts an Android WebView for ExtendedWebView. The element's source, script, back and forward
 * requests are passed to the native view. Page events are reported back as the element's loading,
 * navigating, loaded and navigation-finished events, along with whether back and forward are
 * possible. Attaching an element sets a cookie for the configured web domain with the app version,
 * plus an auth token cookie when one is stored. The nested web client tracks a navigation result
 * across the error and finished callbacks. The _ignoreSourceChanges flag stops a finished page's
 * URL, written back into Source, from loading the page again.
 */
using System;
using Android.App;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using DryIoc;
using GardaRia.Services.Configurations;
using GardaRia.Adapters;
using GardaRia.Screens.Shared;
using Xamarin.Forms.Internals;
using GardaRia.Helpers;
using System.ComponentModel;
using Xamarin.Forms;
using GardaRia.Screens.Shared.WebView;
using Android.Content;
using AWebView = Android.Webkit.WebView;
using Android.Widget;
using AWebViewClient = Android.Webkit.WebViewClient;
using GardaRia.Droid.Helpers;

namespace GardaRia.Droid.Renderers.Web
{
    [Preserve(AllMembers = true)]
    public class ExtendedWebViewRenderer : ViewRenderer<ExtendedWebView, AWebView>, IWebViewDelegate
    {
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Set only while OnPageFinished writes the finished URL into Source. While it is true,
        /// Source changes and Load do nothing.
        /// </summary>
        private bool _ignoreSourceChanges;
        
        /// <summary>
        /// Each of these values is filled on the first element change only; later changes keep them
        /// because of the null-coalescing assignments.
        /// </summary>
        private string _webDomain;
        private string _appVersionHeader;
        private string _appVersionCookie;
        private string _appVersion;
        private string _tokenCookie;
        
        ExtendedWebChromeClient _webChromeClient;

        private ExtendedWebView ElementController => Element;

        public ExtendedWebViewRenderer(Context context) : base(context)
        {
            _settingsAdapter = App.Container.Resolve<ISettingsAdapter>();

            AutoPackage = false;
        }

        /// <summary>
        /// Called by the element's Source through the web view delegate. Without a base URL the
        /// asset root is used, which is the one URL OnPageFinished ignores.
        /// </summary>
        public void LoadHtml(string html, string baseUrl)
        {
            Control.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html, "text/html", "UTF-8", null);
        }

        public void LoadUrl(string url)
        {
            Control.LoadUrl(url);
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only when an element is still attached; otherwise only the base
            // dispose runs.
            if (disposing && Element != null)
            {
                Control?.StopLoading();
                ElementController.EvalRequested -= OnEvalRequested;
                ElementController.GoBackRequested -= OnGoBackRequested;
                ElementController.GoForwardRequested -= OnGoForwardRequested;

                _webChromeClient?.Dispose();
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the chrome client.
        /// This is an extensibility point for sole use in a custom renderer
        /// so that the user can decide which type of browser to return
        /// when loading real HTML pages in a WebView.
        /// Note that this is not a bindable property.
        /// </summary>
        /// <value>The chrome client.</value>
        /// <returns>ExtendedWebChromeClient</returns>
        protected virtual ExtendedWebChromeClient GetWebChromeClient()
        {
            return new ExtendedWebChromeClient();
        }

        protected override Xamarin.Forms.Size MinimumSize()
        {
            // The native view asks for at least 40 by 40 dp, converted to pixels.
            return new Xamarin.Forms.Size(Context.ToPixels(40), Context.ToPixels(40));
        }
        
        protected override AWebView CreateNativeControl()
        {
            return new AWebView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedWebView> e)
        {
            base.OnElementChanged(e);
            
            var configurationProvider = App.Container.Resolve<IConfigurationProvider>();
            var appInfoAdapter = App.Container.Resolve<IAppInfoAdapter>();
            
            _webDomain = _webDomain ?? configurationProvider.WebDomain;
            _appVersionHeader = _appVersionHeader?? "X-App";
            _appVersionCookie = _appVersionCookie?? "mobileapp";
            // The version is made from the version and the build code, so "1.2" with code "34"
            // gives "1.2.34".
            _appVersion = _appVersion?? $"{appInfoAdapter.Version}.{appInfoAdapter.VersionCode}";
            _tokenCookie = _tokenCookie?? "tkn";
            
            // The WebView is built and configured once; later element changes reuse it and only
            // move handlers, reset cookies and reload.
            if (Control == null)
            {
                var webView = CreateNativeControl();
           
                webView.LayoutParameters = new Android.Widget.AbsoluteLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent, 0, 0);
                
                webView.Settings.SavePassword = false;
                // The client reads these header values only at creation, so they stay as set on
                // the first element change.
                webView.SetWebViewClient(new ExtendedWebClient(this, configurationProvider)
                {
                    HeaderAppVersion = _appVersionHeader,
                    AppVersion = _appVersion
                });
                
                _webChromeClient = GetWebChromeClient();

                webView.SetWebChromeClient(_webChromeClient);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.SetAppCacheEnabled(true);
                webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                webView.Settings.SetSupportMultipleWindows(true);

                // Cookies, including third-party ones, are accepted so the cookies set below and
                // those set by pages reach the web domain.
                CookieManager.Instance.SetAcceptCookie(true);
                CookieManager.Instance.SetAcceptThirdPartyCookies(webView, true);

                SetNativeControl(webView);
            }
            // Handlers move from the old element to the new one, so requests from a detached
            // element no longer drive this view.
            if (e.OldElement != null)
            {
                e.OldElement.EvalRequested -= OnEvalRequested;
                e.OldElement.GoBackRequested -= OnGoBackRequested;
                e.OldElement.GoForwardRequested -= OnGoForwardRequested;
            }

            if (e.NewElement != null)
            {
                ElementController.EvalRequested += OnEvalRequested;
                ElementController.GoBackRequested += OnGoBackRequested;
                ElementController.GoForwardRequested += OnGoForwardRequested;

                // With the defaults this gives "mobileapp=1.2.34; Domain=" followed by the
                // configured web domain.
                var versionCookie = $"{_appVersionCookie}={_appVersion}; Domain={_webDomain}";
                CookieManager.Instance.SetCookie(_webDomain, versionCookie);

                var userToken = _settingsAdapter.UserAuthToken;

                // The token cookie is only ever written here; with no stored token, any earlier
                // token cookie is left as it was.
                if (!string.IsNullOrEmpty(userToken))
                {
                    var tokenCookie = $"{_tokenCookie}={userToken}; Domain=";
                    CookieManager.Instance.SetCookie(_webDomain, tokenCookie);
                }
            }
            
            // Runs on every element change, so a new element's Source is loaded into the reused
            // WebView.
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string property = e.PropertyName;
            
            // Source changes never reach the base renderer; every other property does.
            if (property == nameof(ExtendedWebView.Source))
            {
                if (!_ignoreSourceChanges)
                {
                    Load();
                }
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        private void Load()
        {
            if (_ignoreSourceChanges)
            {
                return;
            }
            
            // A null Source loads nothing, but back and forward availability is still refreshed.
            Element.Source?.Load(this);
            
            UpdateCanGoBackForward();
        }

        private void OnEvalRequested(object sender, EvalRequested eventArg)
        {
            // The script runs without a result callback, so any value it returns is dropped.
            Control.EvaluateJavascript(eventArg.Script, null);
        }

        private void OnGoBackRequested(object sender, EventArgs eventArgs)
        {
            if (Control.CanGoBack())
            {
                Control.GoBack();
            }

            // This is refreshed even when no step back was possible, so the element's flags match
            // the view's history.
            UpdateCanGoBackForward();
        }

        private void OnGoForwardRequested(object sender, EventArgs eventArgs)
        {
            if (Control.CanGoForward())
            {
                Control.GoForward();
            }

            UpdateCanGoBackForward();
        }
        
        private void UpdateCanGoBackForward()
        {
            if (Element == null || Control == null)
            {
                return;
            }

            ElementController.ExtendedCanGoBack = Control.CanGoBack();
            ElementController.ExtendedCanGoForward = Control.CanGoForward();
        }

        /// <summary>
        /// Turns WebView callbacks into element events. Any error for a URL in the configured web
        /// domain is held in _navigationResult until the next page finishes, reported with that
        /// page, and then reset to Success.
        /// </summary>
        private class ExtendedWebClient : AWebViewClient
        {
            private ExtendedWebViewRenderer _renderer;
            private IConfigurationProvider _configurationProvider;
            private ExtendedWebNavigationResult _navigationResult;

            public string HeaderAppVersion { get; set; }
            public string AppVersion { get; set; }
            
            public ExtendedWebClient(ExtendedWebViewRenderer renderer, IConfigurationProvider configurationProvider)
            {
                if (renderer == null)
                    throw new ArgumentNullException(nameof(renderer));

                if (configurationProvider == null)
                    throw new ArgumentNullException(nameof(configurationProvider));
                
                _renderer = renderer;
                _configurationProvider = configurationProvider;
            }
            
            public override void OnPageFinished(AWebView view, string url)
            {
                // Pages finishing at the asset root, the default base for loaded HTML, raise no
                // events and leave Source alone.
                if (_renderer.Element == null || url == "file:///android_asset/")
                    return;

                var source = new ExtendedUrlWebViewSource
                {
                    Url = url
                };

                // The flag is set around the write so OnElementPropertyChanged does not reload the
                // page that has just finished loading.
                _renderer._ignoreSourceChanges = true;

                _renderer.ElementController.SetValueFromRenderer(ExtendedWebView.SourceProperty, source);

                _renderer._ignoreSourceChanges = false;

                var navigated = new ExtendedWebLoadedEventArgs
                {
                    Url = url,
                };

                // The events go out in order: loaded, then navigation committed with the pending
                // result, then navigation finished.
                _renderer.ElementController.SendLoaded(navigated);

                var eventArg = new ExtendedWebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, _navigationResult);

                _renderer.ElementController.SendNavigationCommitted(eventArg);

                _renderer.ElementController.SendNavigationFinished();

                _renderer.UpdateCanGoBackForward();

                // The result is reset only after it has been reported, so an error counts for
                // exactly one finished page.
                _navigationResult = ExtendedWebNavigationResult.Success;

                base.OnPageFinished(view, url);
            }

            [Obsolete("OnReceivedError is obsolete as of version 2.3.0. This method was deprecated in API level 23.")]
            public override void OnReceivedError(AWebView view, ClientError errorCode, string description, string failingUrl)
            {
                // Only errors on the configured web domain change the pending result; failures for
                // other hosts are ignored.
                if (failingUrl != null && failingUrl.IsWebDomain(_configurationProvider))
                {
                    _navigationResult = errorCode.ToWebNavigationResult();
                }

                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            public override void OnReceivedError(AWebView view, IWebResourceRequest request, WebResourceError error)
            {
                var incomingUrl = request.Url.ToString();
                
                if (incomingUrl != null && incomingUrl.IsWebDomain(_configurationProvider))
                {
                    _navigationResult = error.ToWebNavigationResult();
                }
                
                base.OnReceivedError(view, request, error);
            }

            public override bool ShouldOverrideUrlLoading(AWebView view, IWebResourceRequest request)
            {
                if (_renderer.Element != null)
                {
                    // Loading is reported here only when
                    // ApiHelper.HasNewShouldOverrideUrlLoadingMethod is true. The string overload
                    // reports it only when the flag is false, so each navigation reports loading
                    // once.
                    if (ApiHelper.HasNewShouldOverrideUrlLoadingMethod)
                    {
                        _renderer.ElementController.SendLoading(new ExtendedWebLoadingEventArgs { Url = request.Url.ToString(), HttpMethod = request.Method });
                    }
                }
                
                // Android's base version of this overload calls the string overload, so the
                // navigating event and the cancel decision below still apply.
                return base.ShouldOverrideUrlLoading(view, request);
            }

            [Obsolete]
            public override bool ShouldOverrideUrlLoading(AWebView view, string url)
            {
                if (_renderer.Element == null)
                {
                    // With no element attached, every navigation is blocked.
                    return true;
                }

                if (!ApiHelper.HasNewShouldOverrideUrlLoadingMethod)
                {
                    _renderer.ElementController.SendLoading(new ExtendedWebLoadingEventArgs { Url = url, HttpMethod = "GET" });
                }

                var args = new ExtendedWebNavigatingEventArgs(WebNavigationEvent.NewPage, new ExtendedUrlWebViewSource()
                {
                    Url = url
                }, url);
                
                _renderer.ElementController.SendNavigating(args);
                
                _navigationResult = ExtendedWebNavigationResult.Success;
                _renderer.UpdateCanGoBackForward();
                
                // A handler of the navigating event can set Cancel to stop the WebView from
                // loading the URL.
                return args.Cancel;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // The references are cleared so a disposed client no longer keeps the renderer
                    // or the provider alive.
                    _renderer = null;
                    _configurationProvider = null;
                }
            }
        }
    }
}
