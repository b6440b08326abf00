/*
 * Builds the app's object graph when the process starts. OnCreate initialises Firebase, fills
 * App.Container with every platform adapter, shared service, diagnostic inspector and view model,
 * and then configures logging from resolved services. Constructor-injected types are resolved on
 * first use, so their order of registration does not matter. The container must be complete before
 * logging is configured and before any page reads ViewModelLocator. Configuration comes once from
 * the bundled settings.json asset, local files live under the app's private FilesDir, and Android
 * version decides which gallery adapter is used.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using DryIoc;
using Firebase;
using Firebase.Analytics;
using GardaRia.Adapters;
using GardaRia.Adapters.Diagnostic;
using GardaRia.Adapters.Sharing;
using GardaRia.Droid.Adapters;
using GardaRia.Droid.Adapters.Diagnostic;
using GardaRia.Droid.Adapters.Dialogs;
using GardaRia.Droid.Adapters.Firebase.Analytics;
using GardaRia.Droid.Adapters.IAP;
using GardaRia.Droid.Adapters.Sharing;
using GardaRia.Droid.Helpers;
using GardaRia.Droid.Logging;
using GardaRia.Droid.Services;
using GardaRia.Droid.Sharing;
using GardaRia.Logging;
using GardaRia.Networking;
using GardaRia.Screens;
using GardaRia.Screens.Diagnostic;
using GardaRia.Screens.Errors;
using GardaRia.Screens.IAP;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Push;
using GardaRia.Screens.Start;
using GardaRia.Services;
using GardaRia.Services.Analytics;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using GardaRia.Services.IAP;
using GardaRia.Services.Sharing;
using GardaRia.Shared.Adapters.Diagnostic;
using GardaRia.Storage;
using Xamarin.Essentials.Interfaces;

namespace GardaRia.Droid
{
    /// <summary>
    /// The composition root: OnCreate registers every service, adapter, inspector and view model in
    /// App.Container and sets up logging before any activity starts. Singletons unless said.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to create the application object from Java; it
        /// only passes the handle on.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// Set in OnCreate, so it is null until the application has started.
        /// </summary>
        public FirebaseAnalytics FirebaseAnalytics { get; private set; }

        public static MainApplication GetApplication(Context context)
        {
            // Every context in this process returns this object as its application context, which
            // is why the cast holds.
            return (MainApplication)context.ApplicationContext;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Firebase is initialised before the analytics instance is fetched and before any
            // Firebase-backed adapter is resolved.
            FirebaseApp.InitializeApp(this);
            FirebaseAnalytics = FirebaseAnalytics.GetInstance(this);

            // The same static container that ViewModelLocator resolves from.
            var container = App.Container;
            RegisterServices(container);
            RegisterViewModels(container);

            // Runs after registration because it resolves four registered services, which creates
            // those singletons here during startup; R7InsightDroidConfig is created directly and
            // is not in the container.
            LoggingConfigurator.Configure(
                container.Resolve<IConfigurationProvider>(),
                container.Resolve<IPrivacyState>(),
                container.Resolve<IAppInfoAdapter>(),
                container.Resolve<ISettingsAdapter>(),
                new R7InsightDroidConfig());
        }

        private void RegisterServices(Container container)
        {
            // The asset stream is disposed as soon as the constructor returns, so
            // ConfigurationProvider must read it there.
            using (var settings = Assets.Open("settings.json"))
            {
                container.RegisterInstance<IConfigurationProvider>(new ConfigurationProvider(settings));
            }

            // FilesDir is the app's private internal storage; every LocalFileStorageService path
            // lies beneath it.
            container.RegisterInstance<ILocalFileStorageService>(new LocalFileStorageService(FilesDir.AbsolutePath));

            // Xamarin.Essentials implementations are registered under their interfaces so services
            // receive them by injection.
            container.Register<IPreferences, PreferencesImplementation>(Reuse.Singleton);
            container.Register<IDeviceInfo, DeviceInfoImplementation>(Reuse.Singleton);
            container.Register<IPermissions, PermissionsImplementation>(Reuse.Singleton);

            container.Register<IAnalyticsAdapter, FirebaseAnalyticsAdapter>(Reuse.Singleton);
            container.Register<IAppInfoAdapter, AppInfoAdapter>(Reuse.Singleton);
            container.Register<IAppStoreAdapter, AppStoreAdapter>(Reuse.Singleton);
            container.Register<IAppleSignInAdapter, DummyAppleSignInAdapter>(Reuse.Singleton);
            container.Register<IBadgeAdapter, BadgeAdapter>(Reuse.Singleton);
            container.Register<ICookieAdapter, CookieAdapter>(Reuse.Singleton);
            container.Register<IDeviceInfoAdapter, DeviceInfoAdapter>(Reuse.Singleton);
            container.Register<IErrorMessageFactory, ErrorMessageFactory>(Reuse.Singleton);
            container.Register<IExtendedUserDialogsAdapter, ExtendedUserDialogsAdapter>(Reuse.Singleton);
            container.Register<IFacebookLoginAdapter, FacebookLoginAdapter>(Reuse.Singleton);
            container.Register<IFFImageTransformationLocator, FFImageTransformationLocator>(Reuse.Singleton);
            container.Register<IHomeScreenMenuAdapter, HomeScreenMenuAdapter>(Reuse.Singleton);
            container.Register<IHttpClientAdapter, HttpClientAdapter>(Reuse.Singleton);
            container.Register<IPasswordAutofillAdapter, PasswordAutofillAdapter>(Reuse.Singleton);
            container.Register<IPrivacyState, DroidPrivacyState>(Reuse.Singleton);
            container.Register<IPushNotificationAdapter, PushNotificationAdapter>(Reuse.Singleton);
            container.Register<ISettingsAdapter, SettingsAdapter>(Reuse.Singleton);
            // Singleton reuse keeps one BillingClient and one pending purchase result for the
            // whole app, which SubscriptionAdapter relies on.
            container.Register<ISubscriptionAdapter, SubscriptionAdapter>(Reuse.Singleton);
            container.Register<ISystemSettingsAdapter, SystemSettingsAdapter>(Reuse.Singleton);
            container.Register<IUniformTypeAdapter, UniformTypeAdapter>(Reuse.Singleton);
            container.Register<IWebBrowserAdapter, ChromeCustomTabsAdapter>(Reuse.Singleton);

            // MediaStore takes the media from Android 10 on; before that they are files in the
            // external storage.
            if (ApiHelper.HasScopedStorage)
            {
                // ApiHelper.HasScopedStorage picks the adapter, and both are registered under the
                // same interface, so consumers never see the difference.
                container.Register<IDeviceGalleryAdapter, MediaStoreAdapter>(Reuse.Singleton);
            }
            else
            {
                container.Register<IDeviceGalleryAdapter, DeviceGalleryAdapter>(Reuse.Singleton);
            }

            container.Register<IClipboardAdapter, ClipboardAdapter>(Reuse.Singleton);
            container.Register<ISystemSharingAdapter, SystemSharingAdapter>(Reuse.Singleton);
            // Registered by concrete type, so the delegates below can resolve these exact
            // adapters.
            container.Register<InstagramAdapter>(Reuse.Singleton);
            container.Register<FacebookAdapter>(Reuse.Singleton);

            container.Register<IScreenNavigatorService, ScreenNavigatorService>(Reuse.Singleton);
            container.Register<IAuthTokenProvider, AuthTokenProvider>(Reuse.Singleton);
            container.Register<IHttpClientFactory, HttpClientFactory>(Reuse.Singleton);
            container.Register<IApiRequestFactory, ApiRequestFactory>(Reuse.Singleton);
            container.Register<IApiClient, ApiClient>(Reuse.Singleton);
            container.Register<IApiAuthService, ApiAuthService>(Reuse.Singleton);
            container.Register<IUserAuthService, UserAuthService>(Reuse.Singleton);
            container.Register<IAnalyticsService, AnalyticsService>(Reuse.Singleton);
            container.Register<IResourceDownloaderService, ResourceDownloaderService>(Reuse.Singleton);
            container.Register<IResourceUploaderService, ResourceUploaderService>(Reuse.Singleton);
            container.Register<ISubscriptionsService, SubscriptionsService>(Reuse.Singleton);
            container.Register<IAppFeedbackService, AppFeedbackService>(Reuse.Singleton);
            container.Register<IIncommingPushHandler, IncommingPushHandler>(Reuse.Singleton);
            // Built by hand so NetworkSharingService receives the concrete Instagram and Facebook
            // adapters; Singleton reuse runs the delegate only once.
            container.RegisterDelegate<INetworkSharingService>(r => new NetworkSharingService(
                r.Resolve<InstagramAdapter>(),
                r.Resolve<FacebookAdapter>(),
                r.Resolve<IResourceDownloaderService>(),
                r.Resolve<ILocalFileStorageService>(),
                r.Resolve<IClipboardAdapter>(),
                r.Resolve<IApiClient>(),
                r.Resolve<ISystemSharingAdapter>(),
                r.Resolve<IAnalyticsService>()), Reuse.Singleton);

            // The locator resolves the inspectors each time it is made; the two TCP pings get
            // different hosts.
            container.Register<IDiagnosticAdapterLocator, DiagnosticAdapterLocator>(Reuse.Transient);
            // One buffer generator is shared by everything that resolves IBufferGenerator.
            container.Register<IBufferGenerator, RandomBufferGenerator>(Reuse.Singleton);
            container.Register<IPushPermissionsDiagnosticInspector, PushPermissionsDiagnosticInspector>(Reuse.Singleton);
            container.Register<IPushFCMDiagnosticInspector, PushFCMDiagnosticInspector>(Reuse.Singleton);
            container.Register<IConnectivityDiagnosticInspector, ConnectivityDiagnosticInspector>(Reuse.Singleton);
            container.Register<IDnsDiagnosticInspector, DnsDiagnosticInspector>(Reuse.Singleton);
            // Transient, so each resolution yields a separate ping inspector object.
            container.Register<ITCPingDiagnosticInspector, TCPingDiagnosticInspector>(Reuse.Transient);
            container.Register<IStorageFilesDiagnosticInspector, StorageFilesDiagnosticInspector>(Reuse.Singleton);
            container.Register<IPushRegistrationDiagnosticInspector, PushRegistrationDiagnosticInspector>(Reuse.Singleton);
            container.Register<IManualPushInspector, ManualPushInspector>(Reuse.Singleton);
            container.Register<IAppVersionInspector, AppVersionInspector>(Reuse.Singleton);
            // Built by hand for the same reason as the sharing service: it needs the concrete
            // InstagramAdapter.
            container.RegisterDelegate<IExternalAppsDiagnosticInspector>(r => new ExternalAppsDiagnosticInspector(
                r.Resolve<IAppStoreAdapter>(),
                r.Resolve<InstagramAdapter>()), Reuse.Singleton);
        }

        /// <summary>
        /// Each page gets a new view model, except the manual posts screen, whose initialisation
        /// relies on one instance.
        /// </summary>
        private static void RegisterViewModels(Container container)
        {
            // Transient view models start from a clean state each time ViewModelLocator is read.
            container.Register<GardaRiaViewModel>(Reuse.Transient);
            container.Register<CreateAccountScreenViewModel>(Reuse.Transient);
            container.Register<IntroScreenViewModel>(Reuse.Transient);
            container.Register<LoginScreenViewModel>(Reuse.Transient);
            container.Register<PriceDisclosureScreenViewModel>(Reuse.Transient);
            container.Register<AppErrorScreenViewModel>(Reuse.Transient);
            container.Register<PushNotificationsScreenViewModel>(Reuse.Transient);
            container.Register<SubscriptionPaymentViewModel>(Reuse.Transient);
            container.Register<DiagnosticScreenViewModel>(Reuse.Transient);
            container.Register<ManualPostsScreenViewModel>(Reuse.Singleton);
        }
    }
}
