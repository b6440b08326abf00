/*
 * Wires the application object to its services and reacts to app, login and API events. The
 * constructor resolves the services, InitEventHandlers subscribes handlers to API, login,
 * subscription and transfer events, and Dispose removes the same set. Start, sleep and resume are
 * forwarded to each shown page implementing IAppLifecycleObserver. On start or resume, an
 * authenticated user either sees the push permission screen or has push registered and then posts
 * fetched. Login, logout and API errors drive navigation, the home-screen menu, the badge and the
 * tracking flag. Logout also clears configuration, image cache, local files and push registration
 * in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Cache;
using Xamarin.Essentials;
using Xamarin.Forms;

using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Helpers;
using GardaRia.Services;
using GardaRia.Services.Authorization;
using GardaRia.Services.Analytics;
using GardaRia.Services.Configurations;
using GardaRia.Services.IAP;
using GardaRia.Screens;
using GardaRia.Screens.Errors;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Push;
using GardaRia.Screens.Shared;
using GardaRia.Screens.Start;
using GardaRia.Storage;
using DryIoc;
using MetroLog;

namespace GardaRia
{
    public partial class App: IDisposable
    {
		private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<App>();
		public const string OpenScreenNameManualPosts = "ManualPosts";

		private readonly IApiClient _apiClient;
		private readonly IApiAuthService _apiAuthService;
		private readonly IUserAuthService _userAuthService;
		private readonly IAuthTokenProvider _authTokenProvider;
		private readonly IAnalyticsService _analyticsService;
		private readonly IHomeScreenMenuAdapter _homeScreenMenuAdapter;
		private readonly IBadgeAdapter _badgeAdapter;
		private readonly IConfigurationProvider _configProvider;
		private readonly ISystemSharingAdapter _systemSharingAdapter;
        private readonly ILocalFileStorageService _fileStorage;
        private readonly IScreenNavigatorService _navigatorService;
		private readonly IPushNotificationAdapter _pushNotificationAdapter;
		private readonly IPrivacyState _privacyState;
		private readonly ISubscriptionsService _subscriptionsService;
		private readonly IResourceDownloaderService _resourceDownloader;
		private readonly IResourceUploaderService _resourceUploader;

		public const string LaunchOptionKeyOpenScreen = "open";
		public const string LaunchOptionKeyManualNetwork = "network";
		public const string LaunchOptionKeyOpenBrowser = "openBrowser";
		public const string LaunchOptionKeyOpenUrl = "openUrl";

		private Xamarin.Forms.Internals.LogListener _formsLogListener;

        /// <summary>
        /// Shared by every App instance: the constructor and InitResources resolve from it, so
        /// registrations must be in place before an App is constructed. WithUseInterpretation makes
        /// DryIoc resolve by interpreting expression trees instead of compiling them.
        /// </summary>
        public static Container Container { get; } = new Container(
            rules => rules.WithUseInterpretation());

		/// <summary>
		/// Removes the handlers added by InitEventHandlers so the long-lived services stop holding
		/// this App; both methods must keep the same list of subscriptions.
		/// </summary>
		public void Dispose()
		{
			DisposeEventHandlers();
			DisposeFormsLogger();
		}

		void InitFormsLogger()
		{
		}

		void DisposeFormsLogger()
		{
		}

		/// <summary>
		/// Set from the login state at construction, to true when an API auth request is sent or
		/// the user logs in, and to false during logout cleanup.
		/// </summary>
		private void InitPrivacyState(bool trackingAllowed)
		{
			_logger.Debug("Setting tracking permission to {0}", trackingAllowed);

			_privacyState.TrackingAllowed = trackingAllowed;
		}

		/// <summary>
		/// Called once from the constructor after every service field is resolved; a second call
		/// would attach each handler again and run it twice per event.
		/// </summary>
		void InitEventHandlers()
		{
			/*
			 * API
			 */
			_apiClient.DataReceived += HandleApiDataReceived;
			_apiClient.ErrorReceived += HandleApiErrorReceived;

			/*
			 * API authorization events
			 */
			_userAuthService.LoggedIn += HandleLoggedIn;
			_userAuthService.LoggedOut += HandleLoggedOut;
			_apiAuthService.Sent += HandleApiAuthRequestSent;

			/*
			 * Subscriptions events
			 */
			_subscriptionsService.Subscribed += HandleSubscriptionMade;

			/*
			 * Downloading and Uploading
			 */
			_resourceDownloader.Downloading += HandleResourceDownloading;
			_resourceUploader.Uploading += HandleResourceUploading;
		}

		void DisposeEventHandlers()
		{
			/*
			 * API
			 */
			_apiClient.DataReceived -= HandleApiDataReceived;
			_apiClient.ErrorReceived -= HandleApiErrorReceived;

			/*
			 * API authorization events
			 */
			_userAuthService.LoggedIn -= HandleLoggedIn;
			_userAuthService.LoggedOut -= HandleLoggedOut;
			_apiAuthService.Sent -= HandleApiAuthRequestSent;

			/*
			 * Subscriptions events
			 */
			_subscriptionsService.Subscribed -= HandleSubscriptionMade;

			/*
			 * Downloading and Uploading
			 */
			_resourceDownloader.Downloading -= HandleResourceDownloading;
			_resourceUploader.Uploading -= HandleResourceUploading;
		}

		private void InitResources()
		{
			// Loads the XAML resources; it must run before the Resources lookups below, which
			// would otherwise fail to find the style key.
			InitializeComponent();

			var styleImageManualNetworkAccount = (Style)Resources["styleImageManualNetworkAccount"];
			// Reads WidthRequest and HeightRequest back out of the XAML style so the circle
			// transformation matches the image size; First throws if the style lacks either
			// setter, and the casts expect double values.
			var accountImageWidth = (double)styleImageManualNetworkAccount.Setters.First((s) => s.Property.PropertyName == VisualElement.WidthRequestProperty.PropertyName).Value;
			var accountImageHeight = (double)styleImageManualNetworkAccount.Setters.First((s) => s.Property.PropertyName == VisualElement.HeightRequestProperty.PropertyName).Value;

			// Stored as a resource so XAML can use the transformation list on account images.
			Resources["ffTransformationImageManualNetworkAccount"] = new List<FFImageLoading.Work.ITransformation>()
			{
				Container.Resolve<IFFImageTransformationLocator>().GetCircleTransformation(20, "#FFFFFF", (int)accountImageWidth, (int)accountImageHeight)
			};
		}

		protected override void OnStart()
		{
			_logger.Debug("OnStart");

			// Clearing this flag lets an ExpectationFailed error open the outdated-app screen
			// again, since HandleApiErrorReceived checks it.
			_navigatorService.AppOutdatedScreenUnwanted = false;

			foreach (var observer in _navigatorService.FindShownPages<IAppLifecycleObserver>())
			{
				observer.OnStart();
			}

			// Refreshing screen menu
			_homeScreenMenuAdapter.Invalidate(
				_userAuthService.IsAuthenticated);

			// Not awaited; the HEAD request goes out only for a user who is not authenticated,
			// otherwise PerformHttpWarmUpAsync returns a completed task.
			PerformHttpWarmUpAsync()
				.DiscardTask();

			RegisterPushAndGetPostsAsync()
				.DiscardTask();
		}

		protected override void OnSleep()
		{
			_logger.Debug("OnSleep");

			foreach (var observer in _navigatorService.FindShownPages<IAppLifecycleObserver>())
			{
				observer.OnSleep();
			}
		}

		protected override void OnResume()
		{
			_logger.Debug("OnResume");

			// Same reset as in OnStart; resume does not refresh the menu or send the warm-up
			// request.
			_navigatorService.AppOutdatedScreenUnwanted = false;

			foreach (var observer in _navigatorService.FindShownPages<IAppLifecycleObserver>())
			{
				observer.OnResume();
			}

			RegisterPushAndGetPostsAsync()
				.DiscardTask();
		}

		/// <summary>
		/// Used after an auth token update: either shows the permission screen or re-registers
		/// push, and unlike RegisterPushAndGetPostsAsync never fetches posts afterwards.
		/// </summary>
		private Task RegisterPushAsync()
		{
			if (_navigatorService.PushPermissionScreenAllowed)
			{
				return _navigatorService.NavigateAsync<PushNotificationsScreen>();
			}
			else
			{
				return _apiClient.RegisterPushAsync();
			}
		}

		private Task PerformHttpWarmUpAsync()
		{
			return _userAuthService.IsAuthenticated
				   ? Task.CompletedTask
				   : _apiClient.SendHeadRequestAsync();
		}

		/// <summary>
		/// Does nothing for a user who is not authenticated. Posts are fetched only after a
		/// registration reply with IsOk; when the permission screen is shown instead, nothing is
		/// fetched here.
		/// </summary>
		private async Task RegisterPushAndGetPostsAsync()
		{
			if (_userAuthService.IsAuthenticated)
			{
				if (_navigatorService.PushPermissionScreenAllowed)
				{
					await _navigatorService.NavigateAsync<PushNotificationsScreen>();
				}
				else
				{
					var response = await _apiClient.RegisterPushAsync();

					if (response.IsOk)
					{
						await GetPostsAsync();
					}
				}
			}
		}

		private Task GetPostsAsync()
		{
			// Skips the request while the manual posts screen is already shown; the task's result
			// is not used here.
			return _navigatorService.IsPageShown<ManualPostsScreen>()
				   ? Task.CompletedTask
				   : _apiClient.GetManualPostsAsync();
		}

		private void HandleApiAuthRequestSent(object sender, ApiAuthEventArgs args)
		{
			if (args == null)
			{
				return;
			}

			// Tracking is turned on and the auth event logged as soon as an API auth request
			// reports a token.
			_authTokenProvider.ProcessAuthTokenAsync(args.AuthToken);
			InitPrivacyState(true);

			_analyticsService.LogApiAuthEvent(args.Cause);
		}

		private void HandleResourceDownloading(object sender, ResourceDownloadingOperationArgs args)
		{

			// Page lookup and view-model update run on the main thread; when no ManualPostsScreen
			// is shown, the download progress is dropped.
			Device.BeginInvokeOnMainThread(() =>
			{
				var page = _navigatorService.FindShownPage<ManualPostsScreen>();

				page?.ViewModel?.OnImageDownloading(args);
			});
		}

		private void HandleResourceUploading(object sender, ResourceUploadingOperationArgs args)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				var page = _navigatorService.FindShownPage<GardaRiaPage>();

				page?.ViewModel?.OnImageUploading(args);
			});
		}

		private void HandleLoggedIn(object sender, LoginEventArgs args)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Causes other than these two change nothing here. A user login enables tracking,
				// shows the authenticated menu and registers push with a posts fetch; a token
				// update only re-registers push.
				switch (args.Cause)
				{
					case LoginCause.UserLoggedIn:

						InitPrivacyState(true);

						_homeScreenMenuAdapter.Invalidate(true);

						RegisterPushAndGetPostsAsync()
							.DiscardTask();

						break;

					case LoginCause.AuthTokenUpdated:

						RegisterPushAsync()
							.DiscardTask();

						break;
				}
			});
		}

		private void HandleLoggedOut(object sender, LogoutEventArgs args)
		{
			Device.BeginInvokeOnMainThread(() =>
			{

				// Runs for every logout cause, before the cause-specific navigation.
				_analyticsService.Logout();

				switch (args.Cause)
				{
					case LogoutCause.UserLoggedOut:

						if (!_navigatorService.IsPageShown<IntroScreen>())
						{
							_navigatorService.NavigateAsync<IntroScreen>();
						}

						break;

					case LogoutCause.AppIsOutdated:

						if (!_navigatorService.IsPageShown<AppErrorScreen>())
						{
							_navigatorService.NavigateAsync<AppErrorScreen, ErrorScreenMode>(ErrorScreenMode.AppIsOutdated);
						}

						break;
				}

				// Badge and menu are reset for every cause, including ones the switch does not
				// handle.
				_badgeAdapter.Badge = 0;

				_homeScreenMenuAdapter.Invalidate(false);

				// Cleanup runs on a thread-pool thread, in order: configuration source, image
				// cache, local files, tracking flag, then push. The adapter unsubscribe runs for
				// every cause.
				Task.Run(async () =>
				{
					_configProvider.SetSource(null);

					await ImageService.Instance.InvalidateCacheAsync(CacheType.All);

					await _fileStorage.DeleteAllFilesAsync();

					InitPrivacyState(false);

					if (args.Cause == LogoutCause.UserLoggedOut)
					{
						// Only a user-initiated logout that carries the previous token unregisters
						// it with the API.
						if (args.OldAuthToken != null)
						{
							await _apiClient.UnregisterPushAsync(args.OldAuthToken);
						}
					}

					await _pushNotificationAdapter.UnsubscribeAsync();
				});

			});
		}

		/// <summary>
		/// Other error values are ignored. ExpectationFailed opens the outdated-app screen unless
		/// the flag set by the navigator forbids it or the screen is already shown.
		/// </summary>
		private void HandleApiErrorReceived(object sender, ApiError args)
		{
			switch (args)
			{
				case ApiError.ExpectationFailed:

					if (!_navigatorService.AppOutdatedScreenUnwanted && !_navigatorService.IsPageShown<AppErrorScreen>())
					{
						_navigatorService.NavigateAsync<AppErrorScreen, ErrorScreenMode>(ErrorScreenMode.AppIsOutdated);
					}

					break;

				case ApiError.UserUnauthorized:

					// Logs out with cause UserLoggedOut, the cause HandleLoggedOut answers by
					// showing the intro screen.
					_userAuthService.LogOutAsync(LogoutCause.UserLoggedOut);

					break;
			}
		}

		/// <summary>
		/// Unlike the transfer and login handlers, this runs on the raising thread without
		/// switching to the main thread.
		/// </summary>
		public void HandleSubscriptionMade(object sender, EventArgs e)
		{
			_logger.Debug("HandleSubscriptionMade");

			// Nothing happens when no GardaRiaPage is shown.
			var page = _navigatorService.FindShownPage<GardaRiaPage>();

			page?.ViewModel?.OnSubscriptionMade();
		}
	}
}
