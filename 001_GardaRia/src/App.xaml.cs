/*
 * Builds the application: loads XAML resources, resolves every service from the shared container,
 * and sets the tracking flag from the current login state. It then subscribes the event handlers,
 * reports the app open with its launch options to analytics, and shows the root screen for an
 * authenticated or anonymous user.
 */
using System;
using System.Collections.Generic;

using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using DryIoc;
using MetroLog;

using GardaRia.Adapters;
using GardaRia.Adapters.Sharing;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Services;
using GardaRia.Services.Authorization;
using GardaRia.Services.Analytics;
using GardaRia.Services.Configurations;
using GardaRia.Screens;
using GardaRia.Screens.Push;
using GardaRia.Screens.Errors;
using GardaRia.Screens.Start;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Shared;
using GardaRia.Services.IAP;
using GardaRia.Storage;

namespace GardaRia
{
    public partial class App : Application, IDisposable
    {
		/// <summary>
		/// Delegates with null launch options, so analytics and ShowRootScreen receive null.
		/// </summary>
		public App()
			: this(null)
		{

		}

        public App(Dictionary<string, string> launchOptions)
        {
			_logger.Debug($"App constuctor; launchOptions = \"{launchOptions}\"");

			InitFormsLogger();
			// InitResources already resolves the image transformation locator from Container, so
			// registrations must exist before this constructor runs.
			InitResources();

			// Main initialization point of ALL app now
            _apiClient = Container.Resolve<IApiClient>();
			_apiAuthService = Container.Resolve<IApiAuthService>();
			_userAuthService = Container.Resolve<IUserAuthService>();
			_authTokenProvider = Container.Resolve<IAuthTokenProvider>();
			_analyticsService = Container.Resolve<IAnalyticsService>();
            _homeScreenMenuAdapter = Container.Resolve<IHomeScreenMenuAdapter>();
			_badgeAdapter = Container.Resolve<IBadgeAdapter>();
			_configProvider = Container.Resolve<IConfigurationProvider>();
			_systemSharingAdapter = Container.Resolve<ISystemSharingAdapter>();
			_fileStorage = Container.Resolve<ILocalFileStorageService>();
            _navigatorService = Container.Resolve<IScreenNavigatorService>();
			_pushNotificationAdapter = Container.Resolve<IPushNotificationAdapter>();
			_privacyState = Container.Resolve<IPrivacyState>();
			_subscriptionsService = Container.Resolve<ISubscriptionsService>();
			_resourceDownloader = Container.Resolve<IResourceDownloaderService>();
			_resourceUploader = Container.Resolve<IResourceUploaderService>();

			// Order matters: every field must be resolved before these calls use them, and
			// handlers are attached before ShowRootScreen so events raised during root navigation
			// already reach them.
			InitPrivacyState(_userAuthService.IsAuthenticated);
			InitEventHandlers();

			_analyticsService.AppOpen(launchOptions);

			// Navigating to one of the root screens
			_navigatorService.ShowRootScreen(_userAuthService.IsAuthenticated, launchOptions);
        }
    }
}
