/*
 * Drives the main page's web view and its overlays. Startup, menu, home and retry actions are
 * turned into web app URLs, and Load raises LoadRequested with them on the main thread. The web
 * view's Handle_Webview* callbacks filter and record navigation, then update the splash, home
 * button and error overlay through ShowStatus. Setting SharedData runs ShareAsync, which may
 * upload a file while _isUploading holds the upload overlay in place. It then builds a script for
 * the scheduler page and runs it at once or keeps it until that page commits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.Sharing;
using GardaRia.Networking;
using GardaRia.Screens.Shared;
using GardaRia.Screens.Shared.WebView;
using GardaRia.Services.Analytics;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using MetroLog;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GardaRia.Screens
{
    /// <summary>
    /// Logic of the main page, which shows the GardaRia web app: what the web view loads, the
    /// loading, error and upload overlays, the home button, and the commands the web app sends
    /// through technical URLs.
    /// </summary>
    public class GardaRiaViewModel : ViewModelBase
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<GardaRiaViewModel>();

        /// <summary>
        /// Paths of the web app: its start page, and the page of each home screen menu item.
        /// </summary>
        private const string StartPath = "/";
        private static readonly Dictionary<HomeScreenMenuItemId, string> MenuPaths = new Dictionary<HomeScreenMenuItemId, string>
        {
            [HomeScreenMenuItemId.Schedule] = "/Post/Scheduler",
            [HomeScreenMenuItemId.Networks] = "/Networks",
            [HomeScreenMenuItemId.TextClips] = "/TextClips",
            [HomeScreenMenuItemId.Library] = "/Library",
            [HomeScreenMenuItemId.Help] = "/Help"
        };

        private readonly IConfigurationProvider _configurationProvider;
        private readonly IUserAuthService _userAuthService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IIncommingPushHandler _pushHandler;
        private readonly IResourceUploaderService _resourceUploader;

        /// <summary>
        /// The last URL committed without failure, or the target of a failed commit outside the web
        /// domain. It is retried after the web process terminates and decides whether shared data
        /// can be handed over at once.
        /// </summary>
        private string _currentUrl;
        /// <summary>
        /// Set only on a failed web domain commit or on termination, and never cleared. Try Again
        /// loads it, and falls back to the start page while it is still null.
        /// </summary>
        private string _retryUrl;
        /// <summary>
        /// Shared data waiting for the scheduler page to load.
        /// </summary>
        private string _pendingSharedDataScript;
        /// <summary>
        /// True from the upload overlay's appearance until ShareAsync ends. While it is true,
        /// ShowStatus leaves the overlay alone and OnImageUploading writes progress into it.
        /// </summary>
        private bool _isUploading;

        private ICommand _goToHomeCommand;
        private ICommand _tryAgainCommand;
        private ICommand _cancelUploadCommand;

        public GardaRiaViewModel(
            IConfigurationProvider configurationProvider,
            IUserAuthService userAuthService,
            IAnalyticsService analyticsService,
            IIncommingPushHandler pushHandler,
            IResourceUploaderService resourceUploader,
            IDeviceInfoAdapter deviceInfoAdapter,
            IExtendedUserDialogsAdapter dialogsAdapter)
            : base(dialogsAdapter)
        {
            _configurationProvider = configurationProvider;
            _userAuthService = userAuthService;
            _analyticsService = analyticsService;
            _pushHandler = pushHandler;
            _resourceUploader = resourceUploader;
            DeviceInfoAdapter = deviceInfoAdapter;
        }

        /// <summary>
        /// Load raises this event and RequestJavaScript raises JavaScriptRequested, both through
        /// Device.BeginInvokeOnMainThread, so they can be called from async continuations.
        /// </summary>
        public event EventHandler<ExtendedWebViewSource> LoadRequested;
        public event EventHandler<string> JavaScriptRequested;

        public IDeviceInfoAdapter DeviceInfoAdapter { get; }

        /// <summary>
        /// Written by the web view (OneWayToSource) with the page it shows.
        /// </summary>
        public ExtendedWebViewSource CurrentWebSource
        {
            get => GetValue<ExtendedWebViewSource>();
            set => SetValue(value);
        }

        public bool IsInitialLoadingVisible
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// True while the shown page is outside the web domain.
        /// </summary>
        public bool IsHomeButtonVisible
        {
            get => GetValue<bool>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Shows the overlay with ErrorText, ErrorDescription and the action button; an upload
        /// shows its progress there too.
        /// </summary>
        public bool IsError
        {
            get => GetValue<bool>();
            private set => SetValue(value);
        }

        public string ErrorText
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        public string ErrorDescription
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        public string ActionCommandText
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        public ICommand ActionCommand
        {
            get => GetValue<ICommand>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Created on first access and reused afterwards, like the two private commands below.
        /// </summary>
        public ICommand GoToHomeCommand => _goToHomeCommand ?? (_goToHomeCommand = new Command(() => Load(BuildUrl(StartPath))));

        /// <summary>
        /// Shows the splash again; the next successful commit hides it.
        /// </summary>
        private ICommand TryAgainCommand => _tryAgainCommand ?? (_tryAgainCommand = new Command(() =>
        {
            IsInitialLoadingVisible = true;
            Load(_retryUrl ?? BuildUrl(StartPath));
        }));

        private ICommand CancelUploadCommand => _cancelUploadCommand ?? (_cancelUploadCommand = new Command(CancelCurrentOperation));

        /// <summary>
        /// Setting it uploads the shared file, if any, and hands the file's server reference,
        /// the text and the URL to the web app's scheduler page.
        /// </summary>
        public IExternalPostData SharedData
        {
            // Write-only and fire-and-forget; ShareAsync ignores null and reports its own
            // failures.
            set => ShareAsync(value).DiscardTask();
        }

        public void StartInitialLoading() => StartInitialLoading(null);

        /// <summary>
        /// Shows the splash until the page has loaded; without a Uri the web app's start page is
        /// loaded.
        /// </summary>
        public void StartInitialLoading(Uri initialUri)
        {
            IsInitialLoadingVisible = true;
            Load(initialUri?.AbsoluteUri ?? BuildUrl(StartPath));
        }

        public void GoToMenu(HomeScreenMenuItemId menuItemId) => Load(BuildUrl(MenuPaths[menuItemId]));

        public void OnSubscriptionMade() => Load(BuildUrl(StartPath));

        /// <summary>
        /// Progress outside an upload is ignored; a progress fraction of 0.437 is shown as 43%,
        /// since the cast truncates.
        /// </summary>
        public void OnImageUploading(ResourceUploadingOperationArgs args)
        {
            if (_isUploading)
            {
                ErrorDescription = $"{(int)(args.CalculateProgress() * 100)}%";
            }
        }

        /// <summary>
        /// The checks run in order: technical pages are skipped, technical URLs are cancelled and
        /// handled, disallowed URLs are cancelled, and only the rest reach the auth service.
        /// </summary>
        public void Handle_WebviewNavigating(object sender, ExtendedWebNavigatingEventArgs args)
        {
            var url = args.Url;

            // URLs matched by IsTechnicalPage pass through without being cancelled or reported.
            if (url.IsTechnicalPage())
            {
                return;
            }

            // Technical URLs carry the web app's commands to the app; they are never loaded.
            if (_pushHandler.IsTechnicalUrl(url))
            {
                args.Cancel = true;
                // Not awaited; HandleTechnicalUrlAsync logs its own failures.
                HandleTechnicalUrlAsync(url).DiscardTask();
            }
            else if (url.IsNotAllowedUrl(_configurationProvider))
            {
                _logger.Info($"Navigation to {url} is not allowed");
                args.Cancel = true;
            }
            else
            {
                _userAuthService.HandleNavigationRequestedAsync(url).DiscardTask();
            }
        }

        public void Handle_WebviewNavigationCommitted(object sender, ExtendedWebNavigatedEventArgs args)
        {
            var url = args.Url;

            if (url.IsTechnicalPage())
            {
                return;
            }

            _userAuthService.HandleNavigationCommittedAsync(url).DiscardTask();

            // A failure outside the web domain shows no overlay and falls through to be treated
            // like a success.
            if (args.Result != ExtendedWebNavigationResult.Success && url.IsWebDomain(_configurationProvider))
            {
                _retryUrl = url;
                ShowStatus(WebViewStatus.LoadingFailed);
                return;
            }

            _currentUrl = url;
            IsHomeButtonVisible = url.ShouldShowHomeButton(_configurationProvider);
            IsInitialLoadingVisible = false;
            ShowStatus(WebViewStatus.Good);

            // The pending script is sent once, on the first scheduler commit after it was stored.
            if (_pendingSharedDataScript != null && url.IsGardaRiaScheduler(_configurationProvider))
            {
                RequestJavaScript(_pendingSharedDataScript);
                _pendingSharedDataScript = null;
            }
        }

        public void Handle_WebviewNavigationFinished(object sender, EventArgs args)
        {
            _logger.Debug("Navigation finished");
        }

        /// <summary>
        /// Only requests to the web domain are reported to analytics.
        /// </summary>
        public void Handle_WebviewLoading(object sender, ExtendedWebLoadingEventArgs args)
        {
            if (args.Url.IsWebDomain(_configurationProvider))
            {
                _analyticsService.OpenWebPage(args.Url, args.HttpMethod);
            }
        }

        public void Handle_WebviewLoaded(object sender, ExtendedWebLoadedEventArgs args)
        {
            _logger.Debug($"Loaded {args.Url}");
        }

        public void Handle_WebContentProcessTerminated(object sender, EventArgs args)
        {
            // If no page has committed yet, _currentUrl is null and Try Again then loads the start
            // page.
            _retryUrl = _currentUrl;
            ShowStatus(WebViewStatus.WebViewTerminated);
        }

        private string BuildUrl(string path) => $"{_configurationProvider.Scheme}://{_configurationProvider.WebDomain}{path}";

        private void Load(string url)
        {
            _logger.Debug($"Load {url}");

            // Clears any error overlay before the new load, unless an upload overlay is shown.
            ShowStatus(WebViewStatus.Good);
            Device.BeginInvokeOnMainThread(() => LoadRequested?.Invoke(this, new ExtendedUrlWebViewSource { Url = url }));
        }

        private void RequestJavaScript(string script)
        {
            Device.BeginInvokeOnMainThread(() => JavaScriptRequested?.Invoke(this, script));
        }

        /// <summary>
        /// The overlay of an upload in progress stays until the upload ends.
        /// </summary>
        private void ShowStatus(WebViewStatus status)
        {
            if (_isUploading)
            {
                return;
            }

            switch (status)
            {
                case WebViewStatus.LoadingFailed:
                    ShowOverlay("Cannot connect to GardaRia", "Please check your Internet connection and try again.", "Try Again", TryAgainCommand);
                    break;
                case WebViewStatus.WebViewTerminated:
                    ShowOverlay("GardaRia stopped working", "Please load the page again.", "Try Again", TryAgainCommand);
                    break;
                // Good and any other status hide the overlay.
                default:
                    IsError = false;
                    break;
            }
        }

        private void ShowOverlay(string text, string description, string actionText, ICommand action)
        {
            ErrorText = text;
            ErrorDescription = description;
            ActionCommandText = actionText;
            ActionCommand = action;
            // The splash is hidden so it does not cover the overlay.
            IsInitialLoadingVisible = false;
            IsError = true;
        }

        private async Task HandleTechnicalUrlAsync(string url)
        {
            try
            {
                // Technical URLs that are not recognised GardaRia commands go to the generic push
                // processing and produce no load or script.
                if (_pushHandler.GetGardaRiaCommandType(url) == GardaRiaCommandType.Unknown)
                {
                    await _pushHandler.ProcessTechnicalUrlAsync(url);
                    return;
                }

                var result = await _pushHandler.ProcessGardaRiaCommandAsync(url);

                // A command may return both a URL and a script; the load is requested first, then
                // the script.
                if (result.HasNextUrl)
                {
                    Load(result.NextUrl);
                }

                if (result.HasJavascriptToInject)
                {
                    RequestJavaScript(result.JavascriptToInject);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot handle the technical url {url}", e);
            }
        }

        /// <summary>
        /// The scheduler page receives the data through window.receiveSharedData({text, url,
        /// file, mimeType}); file is what the upload returned, or null without a file.
        /// </summary>
        private async Task ShareAsync(IExternalPostData post)
        {
            if (post == null)
            {
                return;
            }

            try
            {
                if (!await post.AskForPermissionsAsync())
                {
                    UserDialogs.ToastWarning("GardaRia is not allowed to read the shared file.");
                    return;
                }

                string file = null;

                if (post.AttachmentFileName != null)
                {
                    // The overlay is shown before the flag is set, because ShowOverlay does not
                    // check the flag; from then on, navigation status changes cannot replace the
                    // overlay.
                    ShowOverlay("Uploading the shared file", "0%", "Cancel", CancelUploadCommand);
                    _isUploading = true;

                    using (var stream = await post.GetAttachmentAsStreamAsync())
                    {
                        // OperationToken comes from the base class; CancelUploadCommand ends the
                        // upload through it.
                        var response = await _resourceUploader.UploadAsync(stream, post.AttachmentMimeType, OperationToken);

                        if (!response.IsOk)
                        {
                            // A cancelled upload ends silently; in both cases nothing is sent to
                            // the page.
                            if (!LastOperationCancelled)
                            {
                                UserDialogs.ToastWarning(response.Error.Description ?? "The shared file could not be uploaded.");
                            }
                            return;
                        }

                        file = response.Data;
                    }
                }

                // Newtonsoft escapes the strings and writes nulls, so a text-only share gives
                // {"text":"Hi","url":null,"file":null,"mimeType":null}.
                var data = JsonConvert.SerializeObject(new { text = post.Text, url = post.Url, file, mimeType = file == null ? null : post.AttachmentMimeType });
                // The guard makes the script do nothing on a page that has no receiveSharedData.
                var script = new JavaScriptStringBuilder()
                    .Append("if (window.receiveSharedData) { window.receiveSharedData(")
                    .Append(data)
                    .Append("); }")
                    .ToString();

                if (_currentUrl != null && _currentUrl.IsGardaRiaScheduler(_configurationProvider))
                {
                    RequestJavaScript(script);
                }
                else
                {
                    // A later share overwrites a script that is still pending, so only the newest
                    // is delivered.
                    _pendingSharedDataScript = script;
                    Load(BuildUrl(MenuPaths[HomeScreenMenuItemId.Schedule]));
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("The upload of the shared file was cancelled");
            }
            catch (Exception e)
            {
                _logger.Error("Cannot share the data", e);
                UserDialogs.ToastWarning("The shared data could not be handed to GardaRia. Please try again.");
            }
            finally
            {
                // Checked so that a share without an attachment does not hide an error overlay
                // that is showing.
                if (_isUploading)
                {
                    _isUploading = false;
                    IsError = false;
                }
            }
        }
    }
}
