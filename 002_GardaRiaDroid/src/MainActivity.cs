/*
 * Hosts the Xamarin.Forms app as the single Android activity and routes what the OS sends it into
 * the shared app services. OnCreate sets up the theme, Forms, image loading, the Facebook callback
 * manager and Play Services, turns launch extras into options for a new App, loads it, and only
 * then inspects the intent. OnNewIntent runs the same intent inspection again, now with URL and
 * screen extras acted on. Services are resolved from App.Container on each access rather than held
 * in fields. Activity results go first to Facebook, then to the browser adapter, and last to
 * callbacks registered by request code.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GardaRia.Droid.Renderers.Shared;
using Acr.UserDialogs;
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Diagnostics;
using Android.Gms.Common;
using System.Collections.Concurrent;
using DryIoc;
using MetroLog;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using GardaRia.Services;
using GardaRia.Services.Configurations;
using GardaRia.Adapters;
using GardaRia.Droid.Adapters.IAP;
using GardaRia.Models;
using GardaRia.Screens;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using GardaRia.Networking;
using GardaRia.Screens.Manual;
using GardaRia.Droid.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Droid.Models;
using GardaRia.Helpers;

namespace GardaRia.Droid
{
	/// <summary>
	/// SingleInstance makes later launches arrive through OnNewIntent on this instance, and the
	/// listed configuration changes keep rotation from recreating it; the filters accept shared
	/// plain text, images and three video types.
	/// </summary>
	[Android.App.Activity(
		Icon = "@mipmap/ic_launcher",
		RoundIcon = "@mipmap/ic_launcher_round",
		Label="@string/app_name",
		Theme = "@style/splashscreen",
		Name = "com.gardaria.MainActivity",
		LaunchMode = LaunchMode.SingleInstance,
		MainLauncher = true,
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	[IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/plain")]
	[IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "image/*")]
	[IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "video/mp4")]
	[IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "video/mpeg")]
	[IntentFilter(new[] { Android.Content.Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "video/quicktime")]
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	public class MainActivity : FormsAppCompatActivity, IExtendedStartActivityForResult
	{
		readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<MainActivity>();
		// Request code to callback for OnActivityResult; an entry is removed only by
		// UnregisterActivityResultCallback, so it fires for every result with its code until then.
		private readonly ConcurrentDictionary<int, Action<Result, Intent>> _activityResultCallbacks = new ConcurrentDictionary<int, Action<Result, Intent>>();
		private const int RequestCodePermissionWriteExternalStorage = 1;
		// Next request code to try; it only grows, so codes are handed out upward from 0.
		int _nextActivityResultCallbackKey = 0;
		ICallbackManager _callbackManager;
		App _gardaRiaApp;
		// Each read resolves afresh from App.Container; the casting properties throw
		// InvalidCastException if the container maps the interface to another type.
		IAppFeedbackService AppFeedbackService => App.Container.Resolve<IAppFeedbackService>();
		IScreenNavigatorService ScreenNavigatorService => App.Container.Resolve<IScreenNavigatorService>();
		IHttpClientFactory HttpClientFactory => App.Container.Resolve<IHttpClientFactory>();
		SubscriptionAdapter SubscriptionAdapter => (SubscriptionAdapter)App.Container.Resolve<ISubscriptionAdapter>();
		IUniformTypeAdapter UniformTypeAdapter => App.Container.Resolve<IUniformTypeAdapter>();
		ChromeCustomTabsAdapter WebBrowserAdapter => (ChromeCustomTabsAdapter)App.Container.Resolve<IWebBrowserAdapter>();
		ISettingsAdapter Settings => App.Container.Resolve<ISettingsAdapter>();
		IPermissions Permissions => App.Container.Resolve<IPermissions>();
		ISystemSharingAdapter SystemSharingAdapter => App.Container.Resolve<ISystemSharingAdapter>();
		PushNotificationAdapter PushNotificationAdapter => (PushNotificationAdapter)App.Container.Resolve<IPushNotificationAdapter>();
		IConfigurationProvider ConfigurationProvider => App.Container.Resolve<IConfigurationProvider>();
		public ICallbackManager CallbackManager => _callbackManager;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Window features must be requested before content is set, so this precedes
			// base.OnCreate.
			Window.RequestFeature(WindowFeatures.ActionBar);
			
			// Replaces the splash theme named on the activity before any layout is built.
			SetTheme(Resource.Style.MainTheme);

			// Assigned before base.OnCreate so the Forms activity builds with these layouts.
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(savedInstanceState);
			_logger.Debug("OnCreate - initializing...");

			// We need to confirm Firebase has been configured correctly before doing anything else later
			// otherwise it will crash upon trying to access analytics etc later
			CheckFirebaseConfiguration();

			// Create the notification channels
			_ = PushNotificationAdapter.InitNotificationChannelsAsync();

			// Forms must be initialised before the renderer setup and LoadApplication below.
			Xamarin.Forms.Forms.Init(this, savedInstanceState);

			CarouselView.FormsPlugin.Droid.CarouselViewRenderer.Init();
			// Needs CacheDir and the container's HTTP client factory, so it runs after
			// base.OnCreate.
			InitFFImageLoading();
			InitFacebookSDK();

			// Check Play Services are available
			IsPlayServicesAvailable();

			// This will set up the startup options required to initialise the app
			Dictionary<string, string> formsLaunchOptions = GetFormsLaunchOptions(Intent);

			// The App has been launched with optional launch option,
			// don't ask for review
			if (formsLaunchOptions != null)
			{
				AppFeedbackService.DoNotAskForReviewNextTime();
			}

			// Null options mean the App starts with no launch request.
			_gardaRiaApp = new App(formsLaunchOptions);

			LoadApplication(_gardaRiaApp);

			// Application.Current is only set once LoadApplication has run, so this must come
			// after it.
			Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

			// Handle Activity Intent data only after the app loaded
			HandleActivityIntent(Intent);
		}
		
		protected override void OnNewIntent(Intent intent)
		{
			_logger.Debug("OnNewIntent");
			
			base.OnNewIntent(intent);
			HandleActivityIntent(intent, true);
		}

		// Tries the handlers in order and stops at the first that claims the intent. URL and
		// screen extras are acted on only for new intents, since on first launch
		// GetFormsLaunchOptions has already passed them to the App.
		void HandleActivityIntent(Intent intent, bool isNewIntent = false)
		{
			if (HandleSharedData(intent))
			{
				AppFeedbackService.DoNotAskForReviewNextTime();
				// Tells the navigator not to show the manual posts screen after the share.
				ScreenNavigatorService.ManualPostsScreenUnwanted = true;
				
				_logger.Debug("Processed shared data successfully");
			}
			else if (HandleHomescreenShortcutSelected(intent))
			{
				_logger.Debug("Processed homescreen shortcut successfully");
			}
			else if (HandleOpenBrowser(intent))
			{
				_logger.Debug("Launched the browser from the intent successfully");
			}
			else if (isNewIntent && HandleOpenUrl(intent))
			{
				_logger.Debug("Opened a URL in the app");
			}
			else if (isNewIntent && HandleOpenScreen(intent))
			{
				_logger.Debug("Opened an internal screen in the app");
			}
			else
			{
				_logger.Debug("No additional data was found in Intent");
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Counts every resume, including returns from other activities, as an app opening.
			Settings.IncreaseAppOpenedCount();
			
			// Intended to be used to show an In-App feedback window
			RunOnUiThread(async () => await AppFeedbackService.AskForReviewIfAppropriateAsync());
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Runs on every pause, so each resume starts with a fresh session code.
			Settings.ResetSessionCode();
		}

		protected override void OnDestroy()
		{
			// Disposes the App before the base activity is torn down.
			_gardaRiaApp.Dispose();
			base.OnDestroy();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Forwards to Xamarin.Essentials so its pending permission requests complete.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		// Probes codes upward from the counter until TryAdd succeeds. With the counter at 2 and
		// code 2 taken, TryAdd fails, the counter moves to 3, the callback is stored at 3, the
		// counter ends at 4 and 3 is returned.
		public int RegisterActivityResultCallback(Action<Result, Intent> callback)
		{
			// Find an available key in the dictionary and map it to the callback
			int requestCode = _nextActivityResultCallbackKey;

			while (! _activityResultCallbacks.TryAdd(requestCode, callback))
			{
				_nextActivityResultCallbackKey++;
				requestCode = _nextActivityResultCallbackKey;
			}
			
			_nextActivityResultCallbackKey++;
			return requestCode;
		}

		public void UnregisterActivityResultCallback(int requestCode)
		{
			// Removing a code that is not present does nothing.
			_activityResultCallbacks.TryRemove(requestCode, out _);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			_logger.Debug("OnActivityResult ({0}), request code = {1}",  resultCode, requestCode);
			
			base.OnActivityResult(requestCode, resultCode, data);

			// Any result coming back suppresses the next review prompt.
			AppFeedbackService.DoNotAskForReviewNextTime();
			
			// Check if Facebook wants to handle this Activity's result
			if (CallbackManager.OnActivityResult(requestCode, (int) resultCode, data))
			{
				_logger.Debug("Activity result handled by Facebook");
			}
			else if (WebBrowserAdapter.HandleActivityResult(requestCode, resultCode, data))
			{
				_logger.Debug("Activity result handled by Facebook");
			}
			else
			{
				// Reached only when neither Facebook nor the browser claimed the result; a code
				// with no registered callback is silently ignored.
				ScreenNavigatorService.ManualPostsScreenUnwanted = true;
				
				if (_activityResultCallbacks.TryGetValue(requestCode, out Action<Result, Intent> callback))
				{
					callback(resultCode, data);
				}
			}
		}
		
		void InitFFImageLoading()
		{
			// Images are cached under the app's cache directory and downloaded with the same
			// client as the rest of the app.
			var config = new FFImageLoading.Config.Configuration()
			{
				// Location of cache
				DiskCachePath = CacheDir.AbsolutePath,
				
				// Use the app's Http Client
				HttpClient = HttpClientFactory.HttpClient
			};

			FFImageLoading.ImageService.Instance.Initialize(config);
			FFImageLoading.Forms.Platform.CachedImageRenderer.Init(false);
		}

		void InitFacebookSDK()
		{
			// Created during OnCreate; OnActivityResult relies on it being set.
			_callbackManager = CallbackManagerFactory.Create();
		}
		
		// A missing or broken resource is only logged, and startup carries on.
		void CheckFirebaseConfiguration()
		{
			try
			{
				// A random lookup to check for correct configuration
				string _ = GetString(Resource.String.firebase_database_url);
			}
			catch (Exception ex)
			{
				_logger.Error($"Firebase is configured incorrectly: {ex}");
			}
		}
		
		// Finishes the activity when Play Services is missing and the error cannot be resolved by
		// the user; a resolvable error just returns false with no prompt. OnCreate ignores the
		// return value.
		public bool IsPlayServicesAvailable()
		{
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			
			if (resultCode != ConnectionResult.Success)
			{
				if (!GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					Finish();
				}
				return false;
			}
			else
			{
				return true;
			}
		}

		// Returns true only when an ActionSend intent yields text, a URL or a file Uri. A null
		// MIME type throws inside the try, is logged, and leads to false.
		bool HandleSharedData(Intent intent)
		{
			if (intent == null)
				return false;

			var action = intent.Action;
			if (action != Intent.ActionSend)
				return false;

			var type = intent.Type;
			string text = null;
			string url = null;
			Android.Net.Uri file = null;

			try
			{
				if (type == "text/plain")
				{
					var sharedText = intent.GetStringExtra(Intent.ExtraText);

					// Double check if value is acutally a URL.
					if (sharedText != null)
					{
						// The lowercased copy is used only for matching; the original string is
						// what gets stored as URL or text.
						if (Android.Util.Patterns.WebUrl.Matcher(sharedText.ToLower()).Matches())
							url = sharedText;
						else
							text = sharedText;
					}
				}
				else if (type.StartsWith("image/", StringComparison.Ordinal))
				{
					// The stream extra is expected to be a Uri; any other parcelable makes the
					// cast throw, which is logged and leads to false.
					file = (Android.Net.Uri)intent.GetParcelableExtra(Intent.ExtraStream);
				}
				else if (type.StartsWith("video/", StringComparison.Ordinal))
				{
					file = (Android.Net.Uri)intent.GetParcelableExtra(Intent.ExtraStream);
                }
			}
			catch (Exception ex)
			{
				_logger.Error("Cannot parse shared data", ex);
			}

			// Check if we received any data we know how to handle
			if (text == null
			    && url == null
			    && file == null)
			{
				// No valid data received
				return false;
			}

			// The navigator receives the type and permission adapters along with whichever one
			// value was filled.
			ScreenNavigatorService.HandleSharedData(new ExternalPostData(UniformTypeAdapter, Permissions, text, url, file));

			return true;
		}

		// Returns null when no launch key is usable, otherwise a dictionary holding all three
		// keys, with absent ones set to null. With only the open-screen extra present the result
		// is {screen: value, network: null, url: null}; a URL failing IsWebDomainUrl counts as
		// absent.
		Dictionary<string,string> GetFormsLaunchOptions(Intent intent)
		{
			if (intent == null || intent.Extras == null)
				return null; 
			
			string openKeyValue = null;
			string networkValue = null;
			string openUrlValue = null;			
			
			if (intent.HasExtra(App.LaunchOptionKeyOpenScreen))
				openKeyValue = intent.Extras.GetString(App.LaunchOptionKeyOpenScreen);

			if (intent.HasExtra(App.LaunchOptionKeyManualNetwork))
				networkValue = intent.Extras.GetString(App.LaunchOptionKeyManualNetwork);

			if (intent.HasExtra(App.LaunchOptionKeyOpenUrl) && IsWebDomainUrl(intent.Extras.GetString(App.LaunchOptionKeyOpenUrl), out var openUri))
				openUrlValue = openUri.OriginalString;

			// Extras that hold none of the launch keys are no launch options
			if (openKeyValue == null && networkValue == null && openUrlValue == null)
				return null;

			var launchOptions = new Dictionary<string, string>();
			launchOptions.Add(App.LaunchOptionKeyOpenScreen, openKeyValue);
			launchOptions.Add(App.LaunchOptionKeyManualNetwork, networkValue);
			launchOptions.Add(App.LaunchOptionKeyOpenUrl, openUrlValue);

			return launchOptions;
		}  
		
		void ShowDummyNotification()
		{
		}
		
		// The prefix test ignores case, but the last path segment must name a HomeScreenMenuItemId
		// exactly as Enum.TryParse reads it, which by default is case-sensitive and also accepts a
		// numeric value.
		public bool HandleHomescreenShortcutSelected(Intent intent)
		{
			bool handled = false;
			
            if (intent != null 
                && intent.DataString != null 
                && intent.DataString.StartsWith(HomeScreenMenuAdapter.UriOpenMenuBase, StringComparison.InvariantCultureIgnoreCase))
            {
                var uri = Android.Net.Uri.Parse(intent.DataString);
	            
                if (Enum.TryParse<HomeScreenMenuItemId>(uri.LastPathSegment, out var menuItemId))
                {
	                ScreenNavigatorService.HandleHomeScreenMenuSelected(menuItemId);
	                handled = true;
                }
            }

            return handled;
		}

        // Claims the intent whenever the extra exists, whatever its value; the returned task is
        // not awaited.
        bool HandleOpenBrowser(Intent intent)
        {
            if (intent != null 
                && intent.Extras != null 
                && intent.HasExtra(App.LaunchOptionKeyOpenBrowser))
            {
                var openBrowserValue = intent.GetStringExtra(App.LaunchOptionKeyOpenBrowser);
                WebBrowserAdapter.OpenUrlAsync(openBrowserValue);
                
                return true;
            }

            return false;
        }
        
        // Navigates only when the screen key is recognised by IsOpenManualPostsKey and the network
        // extra parses as a Guid; a missing or malformed network leaves the intent unhandled.
        bool HandleOpenScreen(Intent intent)
        {
            bool handled = false;

            string openKeyValue = null;
            string networkValue = null;

            if (intent != null)
            {
                if (intent.HasExtra(App.LaunchOptionKeyOpenScreen))
                    openKeyValue = intent.Extras.GetString(App.LaunchOptionKeyOpenScreen);

                if (intent.HasExtra(App.LaunchOptionKeyManualNetwork))
                    networkValue = intent.Extras.GetString(App.LaunchOptionKeyManualNetwork);

                if (openKeyValue != null
                    && openKeyValue.IsOpenManualPostsKey()
                    && Guid.TryParse(networkValue, out var network))
                {
                    ScreenNavigatorService.NavigateAsync<ManualPostsScreen, Guid>(network);
                    handled = true;
                }
            }

            return handled;
        }

        // Returns true whenever the extra exists, even when the URL is rejected and nothing opens,
        // so HandleOpenScreen is then not tried.
        bool HandleOpenUrl(Intent intent)
        {
            if (intent != null 
                && intent.Extras != null 
                && intent.HasExtra(App.LaunchOptionKeyOpenUrl))
            {
                var url = intent.GetStringExtra(App.LaunchOptionKeyOpenUrl);
                if(IsWebDomainUrl(url, out var uri))
                {
                    ScreenNavigatorService.NavigateAsync<GardaRiaPage, Uri>(uri);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any app can send an intent to this activity, so only an absolute web URL on the web
        /// app's own domain is opened in the app's page.
        /// </summary>
        bool IsWebDomainUrl(string url, out Uri uri)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                && string.Equals(uri.Authority, ConfigurationProvider.WebDomain, StringComparison.OrdinalIgnoreCase);
        }
	}
}
