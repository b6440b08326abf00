/*
 * Decides which page becomes the Xamarin.Forms App.MainPage at launch, opens or swaps screens, and
 * passes external events to the main page. Every lookup starts at MainPage, which is either a
 * NavigationPage whose stack is searched or a bare page. The CurrentPage property reads the top of
 * that stack, but its setter replaces the whole MainPage. The Show* helpers first check whether
 * their screen is already present and return false in that case; otherwise they push onto the
 * existing navigation stack or install a new root. ShowRootScreen makes the launch decision, and
 * its main-screen path may stack the push-permission screen on top.
 */
using MetroLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models;
using GardaRia.Models.API;
using GardaRia.Screens;
using GardaRia.Screens.Diagnostic;
using GardaRia.Screens.Errors;
using GardaRia.Screens.IAP;
using GardaRia.Screens.Manual;
using GardaRia.Screens.Push;
using GardaRia.Screens.Shared;
using GardaRia.Screens.Start;
using GardaRia.Helpers;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using DevicePlatform = Xamarin.Essentials.DevicePlatform;

namespace GardaRia.Services
{
    public partial class ScreenNavigatorService : IScreenNavigatorService
    {
        /// <summary>
        /// Supplies the DoNotAskForPushPermissions and UserAskedForPushPermissions flags read by
        /// PushPermissionScreenAllowed.
        /// </summary>
        private readonly ISettingsAdapter _settingsAdapter;
        /// <summary>
        /// Platform and OS version, read by PushPermissionScreenAllowed to hold back the permission
        /// screen on older Android.
        /// </summary>
        private readonly IDeviceInfo _deviceInfo;
        private readonly ILogger _logger = MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<ScreenNavigatorService>();

        /// <summary>
        /// Hard cast of Application.Current; all MainPage reads and writes in this class go through
        /// it.
        /// </summary>
        private App App => (App) Application.Current;

        /// <summary>
        /// If the MainPage is a NavigationPage, returns its current page
        /// otherwise, it returns the MainPage.
        /// </summary>
        private Page CurrentPage
        {
            get
            {
                // For a NavigationPage this is the top of its stack, so checks such as CurrentPage
                // is IntroScreen see the visible page, not the wrapper.
                if (MainPage is NavigationPage navigationPage)
                    return navigationPage.CurrentPage;
                return App.MainPage;
            }
            // Setting replaces the entire MainPage and drops any existing navigation stack instead
            // of pushing onto it, so reading and writing this property are not symmetric.
            set => App.MainPage = value;
        }

        private Page MainPage => App.MainPage;

        #region ctor

        public ScreenNavigatorService(
            ISettingsAdapter settingsAdapter,
            IDeviceInfo deviceInfo
        )
        {
            _settingsAdapter = settingsAdapter;
            _deviceInfo = deviceInfo;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Utility method to create a NavigationPage with its custom styles
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private NavigationPage CreateNavigationPage(Page page)
        {
            // The toolbar colors come from the application resource dictionary under these two
            // keys and are cast to Color.
            return new ExtendedNavigationPage(page)
            {
                BarBackgroundColor = (Color) App.Resources["colorToolbarBackground"],
                BarTextColor = (Color)App.Resources["colorFontToolbar"],
            };
        }

        /// <summary>
        /// Invoke a callback method (<paramref name="func" />) on the Xamarin.Forms main thread and returns a task.
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        private Task<bool> InvokeOnMainThreadAsync(Func<bool> func)
        {
            // TaskCompletionSource turns the fire-and-forget BeginInvokeOnMainThread call into an
            // awaitable task; awaiting callers resume once func has run on the UI thread and its
            // result has been set.
            var rvalue = new TaskCompletionSource<bool>();
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                rvalue.SetResult(func());
            });
            return rvalue.Task;
        }

        #endregion

        /// <summary>
        /// Returns whether the specified page is currently viewed by the user
        /// </summary>
        /// <typeparam name="TPage"></typeparam>
        /// <param name="rootPage"></param>
        /// <returns></returns>
        public bool IsPageShown<TPage>(Page rootPage = null) where TPage : Page => FindShownPage<TPage>(rootPage) != null;

        /// <summary>
        /// Returns an instance of a page with a corresponding content type that is currently shown to the user. 
        /// </summary>
        /// <typeparam name="TPage"></typeparam>
        /// <param name="rootPage"></param>
        /// <returns></returns>
        public TPage FindShownPage<TPage>(Page rootPage = null) where TPage : Page
        {
            // Find matching page in the navigation stack
            if (rootPage == null)
                rootPage = MainPage;

            // Each page in a NavigationPage's stack is searched recursively, so nested
            // NavigationPages are walked too. A page buried under others still counts as shown,
            // and the first match in stack order wins.
            if (rootPage is NavigationPage)
            {
                foreach (var childPage in (rootPage as NavigationPage).Navigation.NavigationStack)
                {
                    var page = FindShownPage<TPage>(childPage);
                    if (page != null)
                        return page;
                }    
            }
            else
                return rootPage as TPage;

            // Reached only when a NavigationPage held no match; since TPage is a Page type, this
            // is null.
            return default(TPage);
        }

        /// <summary>
        /// Returns all instance of a page with a corresponding content type that are currently shown to the user, in order from top to bottom of the navigation stack. 
        /// </summary>
        /// <typeparam name="TPage"></typeparam>
        /// <param name="rootPage"></param>
        /// <returns></returns>
        public IEnumerable<TPage> FindShownPages<TPage>(Page rootPage = null)
        {
            // Unlike FindShownPage, this collects every match instead of stopping at the first,
            // and an empty list rather than null means none was found.
            var pages = new List<TPage>();

            // Find matching page in the navigation stack
            if (rootPage == null)
                rootPage = MainPage;

            // TPage has no Page constraint here, so the single-page case casts through object;
            // this lets any type, including an interface, be searched for. The results follow the
            // navigation stack's own order.
            if (rootPage is NavigationPage)
            {
                foreach (var childPage in (rootPage as NavigationPage).Navigation.NavigationStack)
                {
                    var childMatches = FindShownPages<TPage>(childPage);
                    if (childMatches != null)
                    {
                        foreach (var page in childMatches)
                        {
                            pages.Add(page);
                        }
                    }
                }
            }
            else if (rootPage is TPage)
                pages.Add((TPage)(object)rootPage);

            return pages;
        }

        /// <summary>
        /// Configure the user interface with a specified screen if the authenticated flag is false, or a main screen
        /// otherwise.
        /// </summary>
        /// <param name="isAuthenticated"></param>
        /// <param name="launchOptions"></param>
        public void ShowRootScreen(bool isAuthenticated, Dictionary<string, string> launchOptions)
        {
            // Tracks whether a root screen has been installed; while it stays false, the main
            // screen is the fallback.
            var rootScreenShown = false;
            string actionOptionValue = null;
            string networkOptionValue = null;
            string urlOptionValue = null;
            // A null launchOptions leaves all three values null, so only isAuthenticated decides
            // the outcome.
            launchOptions?.TryGetValue(App.LaunchOptionKeyOpenScreen, out actionOptionValue);
            launchOptions?.TryGetValue(App.LaunchOptionKeyManualNetwork, out networkOptionValue);
            launchOptions?.TryGetValue(App.LaunchOptionKeyOpenUrl, out urlOptionValue);
            // With no open-screen action, an unauthenticated user gets the intro. An authenticated
            // one leaves rootScreenShown false and gets the main screen below.
            if (actionOptionValue == null)
            {
                if (!isAuthenticated)
                {
                    ShowIntroScreen();
                    rootScreenShown = true;
                }
            }
            else if (actionOptionValue.IsOpenManualPostsKey())
            {
                // The manual-posts path does not consult isAuthenticated.
                Guid targetNetworkGuid;
                // An unparsable or missing "network" value leaves rootScreenShown false, so the user
                // lands on the main screen instead.
                if (Guid.TryParse(networkOptionValue, out targetNetworkGuid))
                {
                    Page postsScreen = new ManualPostsScreen(targetNetworkGuid);
                    var mainPage = new GardaRiaPage();
                    var navigationPage = CreateNavigationPage(mainPage);
                    // The posts screen is pushed onto the new stack before it becomes MainPage, so
                    // the app opens with GardaRiaPage underneath it and back navigation returns
                    // there. The push is not awaited.
                    navigationPage.PushAsync(postsScreen);
                    CurrentPage = navigationPage;
                    rootScreenShown = true;
                }
            }
            else if (!isAuthenticated)
            {
                // Any other open-screen action still sends unauthenticated users to the intro;
                // authenticated ones fall through to the main screen.
                ShowIntroScreen();
                rootScreenShown = true;
            }

            // Example: authenticated with no options leads to ShowMainScreen(null), which installs
            // a fresh GardaRiaPage root unless one is already visible. The permission screen may
            // then be pushed onto it.
            if (!rootScreenShown)
            {
                // A relative or malformed "openUrl" value opens the main screen's start page.
                ShowMainScreen(Uri.TryCreate(urlOptionValue, UriKind.Absolute, out var launchUri) ? launchUri : null);

                // Runs after ShowMainScreen so the permission screen lands on the NavigationPage
                // that call just made. Passing force as false makes the helper repeat this check.
                if (PushPermissionScreenAllowed)
                {
                    ShowPushPermissionsScreen(false);
                }
            }
        }

        /// <summary>
        /// Returns a boolean indicating whether a page of the specified content type has been shown to the user.
        /// </summary>
        /// <typeparam name="TPage"></typeparam>
        /// <returns></returns>
        public Task<bool> NavigateAsync<TPage>() where TPage : Page => NavigateAsync<TPage, Unit>(Unit.Default);

        /// <summary>
        /// Pops only when the top page's BindingContext is this exact view model (reference
        /// equality) and that page is not the stack root. The pop is not awaited, so true means the
        /// pop was started, not that it finished.
        /// </summary>
        public Task<bool> CloseAsync(ViewModelBase viewModel)
        {
            if (MainPage is NavigationPage navigationPage)
            {
                if (navigationPage.CurrentPage?.BindingContext == viewModel)
                {
                    if (navigationPage.Navigation.NavigationStack.Count > 1)
                    {
                        navigationPage.Navigation.PopAsync();
                        return Task.FromResult(true);
                    }
                }
            }
            return Task.FromResult(false);
        }

        private bool _isManualPostsScreenUnwanted = false;
        public bool ManualPostsScreenUnwanted
        {
            get => _isManualPostsScreenUnwanted;
            set
            {
                // Every assignment is logged, even when the value does not change.
                _logger.Debug("SetManualPostsScreenUnwanted: {0}", value);
                _isManualPostsScreenUnwanted = value;
            }
        }

        private bool _isAppOutdatedScreenUnwanted = false;

        public bool AppOutdatedScreenUnwanted
        {
            get => _isAppOutdatedScreenUnwanted;
            set
            {
                // Same logging behavior as ManualPostsScreenUnwanted.
                _logger.Debug("Set AppOutdatedScreenUnwanted: {0}", value);
                _isAppOutdatedScreenUnwanted = value;
            }
        }

        /// <summary>
        /// Returns whether the push permissions screen can be shown according to a copule of checks.
        /// </summary>
        public bool PushPermissionScreenAllowed
        {
            get
            {
                // Example: an Android device reporting major version 12 gets false whatever the
                // settings say. Version 13, or any non-Android platform, goes on to the settings
                // check.
                if(_deviceInfo.Platform == DevicePlatform.Android && _deviceInfo.Version.Major < 13)
                {
                    return false;
                }
                // Both flags must be false: the user has neither opted out nor already been asked.
                return (!_settingsAdapter.DoNotAskForPushPermissions &&
                        !_settingsAdapter.UserAskedForPushPermissions
                );
            }
        }

        /// <summary>
        /// Sends incoming data from 3rd party services (i.e. external sharing) to the relevant screens for publishing.
        /// </summary>
        /// <param name="post"></param>
        public void HandleSharedData(Models.Sharing.IExternalPostData post)
        {
            // Delivery is queued on the UI thread, so this method returns before the post reaches
            // the page. If no GardaRiaPage is found in the navigation stack, the post is logged
            // and dropped.
            Device.BeginInvokeOnMainThread(() =>
            {
                var screen = FindShownPage<GardaRiaPage>();
                if (screen != null)
                    screen.ViewModel.SharedData = post;
                else
                    _logger.Error("Cannot find a GardaRiaPage instance to send shared data!");
            });
        }

        /// <summary>
        /// Sends the selected home screen shortcut to the main screen.
        /// </summary>
        /// <param name="menuItemId"></param>
        public void HandleHomeScreenMenuSelected(HomeScreenMenuItemId menuItemId)
        {
            // Same queuing as HandleSharedData: the shortcut goes to the first GardaRiaPage found,
            // or is logged and discarded.
            Device.BeginInvokeOnMainThread(() =>
            {
                var screen = FindShownPage<GardaRiaPage>();
                if (screen != null)
                    screen.ViewModel.GoToMenu(menuItemId);
                else
                    _logger.Error("Cannot find a GardaRiaPage instance to send the selected homescreen shortcut!");
            });
        }

        #region Popups 

        /// <summary>
        /// Force showing a ManualPostsScreen page which if already shown, focuses on a specific network
        /// </summary>
        /// <param name="targetNetworkId"></param>
        /// <returns></returns>
        private bool ShowManualPostsScreen(Guid targetNetworkId)
        {
            _logger.Debug("ManualPostsScreen requested");
            // The search covers the whole navigation stack, so a ManualPostsScreen below other
            // pages counts as present and is refocused rather than duplicated.
            var manualPostsScreen = FindShownPage<ManualPostsScreen>();
            if (manualPostsScreen == null)
            {
                _logger.Info("Set MainPage to ManualPostsScreen");
                if(MainPage is NavigationPage)
                    CurrentPage.Navigation.PushAsync(new ManualPostsScreen(targetNetworkId));
                // True means no existing screen was found; the push itself happens only when
                // MainPage is a NavigationPage.
                return true;
            }
            else
            {
                _logger.Info("No need to change CurrentPage as it is already an ManualPostsScreen instance");
                // Only a non-default id is forwarded, so a caller without a target network leaves
                // the existing screen as it is.
                if (targetNetworkId != default(Guid))
                {
                    manualPostsScreen.OpenNetworkId(targetNetworkId);
                }
            }

            return false;
        }

        private bool ShowManualPostsScreen(PostsResponseSectionModel manualPostsData)
        {
            _logger.Debug("ManualPostsScreen requested");
            var manualPostsScreen = FindShownPage<ManualPostsScreen>();
            // Same lookup as the Guid overload, but an existing screen is left untouched because
            // there is no network to focus.
            if (manualPostsScreen == null)
            {
                _logger.Info("Set MainPage to ManualPostsScreen");
                if (MainPage is NavigationPage)
                    CurrentPage.Navigation.PushAsync(new ManualPostsScreen(manualPostsData));
                return true;
            }
            return false;
        }

        private bool ShowErrorScreen(ErrorScreenMode mode)
        {
            _logger.Debug("ErrorScreen was requested with "+mode);
            var errorScreen = FindShownPage<AppErrorScreen>();
            if (errorScreen == null)
            {
                _logger.Info("Set CurrentPage to AppErrorScreen");
                // Without a NavigationPage, the error screen becomes MainPage on its own,
                // unwrapped. Afterwards the helpers that need a NavigationPage no longer push
                // until a new root is installed.
                if (MainPage is NavigationPage)
                    CurrentPage.Navigation.PushAsync(new AppErrorScreen(mode));
                else
                    CurrentPage = new AppErrorScreen(mode);
                return true;
            }

            _logger.Info("No need to change CurrentPage as AppErrorScreen is already shown");
            return false;
        }

        private bool ShowIntroScreen()
        {
            _logger.Debug("IntroScreen was requested");
            // Checks only the visible page, so an IntroScreen lower in the stack does not count,
            // unlike the FindShownPage checks elsewhere.
            if (CurrentPage is IntroScreen)
            {
                _logger.Info("No need to change CurrentPage as it is already an IntroScreen instance");
                return false;
            }

            _logger.Info("Set MainPage to IntroScreen");
            // Installs a new NavigationPage root, so any existing stack, including pages pushed on
            // top, is discarded.
            CurrentPage = CreateNavigationPage(new IntroScreen());
            return true;
        }

        private bool ShowMainScreen(Uri uri)
        {
            _logger.Debug("Opening GardaRiaPage...");

            // An already visible GardaRiaPage is reused: a non-null uri is opened in it, and false
            // tells the caller nothing was replaced.
            if (CurrentPage is GardaRiaPage page)
            {
                if (uri != null)
                {
                    page.OpenUri(uri);
                }
                _logger.Info("No need to change CurrentPage as it is already an GardaRiaPage instance");
                return false;
            }

            _logger.Info("Set MainPage to GardaRiaPage");
            // Otherwise a new root NavigationPage is built, passing the uri to the constructor
            // when there is one; whatever stack existed is dropped.
            GardaRiaPage mainPage = uri != null ? new GardaRiaPage(uri) : new GardaRiaPage();
            CurrentPage = CreateNavigationPage(mainPage);
            return true;
        }

        private bool ShowDiagnosticScreen()
        {
            _logger.Debug("DiagnosticScreen was requested");
            if (CurrentPage is DiagnosticScreen)
            {
                _logger.Info("No need to change CurrentPage as it is already an DiagnosticScreen instance");
                return false;
            }

            _logger.Info("Set CurrentPage to DiagnosticScreen");
            // Pushes through the Navigation of whichever page is currently visible.
            CurrentPage.Navigation.PushAsync(new DiagnosticScreen());
            return true;
        }

        private bool ShowPushPermissionsScreen(bool force)
        {
            _logger.Debug("PushPermissionsScreen was requested");
            // force skips PushPermissionScreenAllowed; the duplicate-screen check below still
            // applies either way.
            if (!force && !PushPermissionScreenAllowed)
            {
                _logger.Error("PushPermissionScreenAllowed is false but was requested. The page won't be shown.");
                return false;
            }

            // SHOW ONLY IF THE WIZARD ISN'T SHOWN YET
            if (!IsPageShown<PushNotificationsScreen>())
            {
                _logger.Info("Set MainPage to PushNotificationsScreen");
                // As in ShowManualPostsScreen, true is returned once no existing screen is found,
                // whether or not MainPage allowed a push.
                if(MainPage is NavigationPage) 
                    CurrentPage.Navigation.PushAsync(new PushNotificationsScreen());
                return true;
            }

            _logger.Info("No need to change CurrentPage as it is already an PushPermissionsScreen instance");
            return false;
        }

        private bool ShowIAPScreen(string appleProductId)
        {
            _logger.Debug("SubscriptionPaymentPage requested");
            var iapScreen = FindShownPage<SubscriptionPaymentPage>();
            if (iapScreen == null)
            {
                _logger.Info("Set MainPage to SubscriptionPaymentPage");
                if(MainPage is NavigationPage)
                    CurrentPage.Navigation.PushAsync(new SubscriptionPaymentPage(appleProductId));
                else
                    CurrentPage = CreateNavigationPage(new SubscriptionPaymentPage(appleProductId));
                return true;
            }

            return false;
        }

        private bool ShowLoginScreen()
        {
            _logger.Debug("Login screen requested");

            // Pattern shared by the login, price-disclosure and create-account helpers: do nothing
            // if the screen is anywhere in the stack, push only onto a NavigationPage, and
            // otherwise warn and return false.
            if (IsPageShown<LoginScreen>())
            {
                _logger.Info("No need to change CurrentPage as it is already an LoginScreen instance");
                return false;
            }

            _logger.Info("Push to MainPage the LoginScreen");
            if (MainPage is NavigationPage)
            {
                CurrentPage.Navigation.PushAsync(new LoginScreen());
                return true;
            }

            // MainPage?.GetType() logs the actual root type, or null when no MainPage is set.
            _logger.Warn("LoginScreen cannot be shown because MainPage is not a NavigationPage but {0}", MainPage?.GetType());
            return false;
        }


        private bool ShowPriceDisclosureScreen()
        {
            _logger.Debug("Price Disclosure screen requested");

            // Same present-anywhere check and NavigationPage-only push as ShowLoginScreen.
            if (IsPageShown<PriceDisclosureScreen>())
            {
                _logger.Info("No need to change CurrentPage as it is already an PriceDisclosureScreen instance");
                return false;
            }

            _logger.Info("Push to MainPage the PriceDisclosureScreen");
            if (MainPage is NavigationPage)
            {
                CurrentPage.Navigation.PushAsync(new PriceDisclosureScreen());
                return true;
            }

            _logger.Warn("PriceDisclosureScreen cannot be shown because MainPage is not a NavigationPage but {0}", MainPage?.GetType());
            return false;
        }

        /// <summary>
        /// The sign-up data goes only to a newly created screen; when one is already present,
        /// nothing is pushed and this data is not passed to it.
        /// </summary>
        private bool ShowCreateAccountScreen(SignUpDataResponseModel signUpData)
        {
            _logger.Debug("CreateAccountScreen requested");

            if (IsPageShown<CreateAccountScreen>())
            {
                _logger.Info("No need to change CurrentPage as it is already an CreateAccountScreen instance");
                return false;
            }

            _logger.Info("Push to MainPage the CreateAccountScreen");
            if (MainPage is NavigationPage)
            {
                CurrentPage.Navigation.PushAsync(new CreateAccountScreen(signUpData));
                return true;
            }

            _logger.Warn("CreateAccountScreen cannot be shown because MainPage is not a NavigationPage but {0}", MainPage?.GetType());
            return false;
        }

        /// <summary>
        /// Same flow as ShowCreateAccountScreen, building CreateAccountFacebookScreen instead.
        /// </summary>
        private bool ShowCreateAccountFacebookScreen(SignUpDataResponseModel signUpData)
        {
            _logger.Debug("CreateAccountFacebookScreen requested");

            if (IsPageShown<CreateAccountFacebookScreen>())
            {
                _logger.Info("No need to change CurrentPage as it is already an CreateAccountFacebookScreen instance");
                return false;
            }

            _logger.Info("Push to MainPage the CreateAccountFacebookScreen");
            if (MainPage is NavigationPage)
            {
                CurrentPage.Navigation.PushAsync(new CreateAccountFacebookScreen(signUpData));
                return true;
            }

            _logger.Warn("CreateAccountFacebookScreen cannot be shown because MainPage is not a NavigationPage but {0}", MainPage?.GetType());
            return false;
        }

        /// <summary>
        /// Same flow as ShowCreateAccountScreen, building CreateAccountAppleScreen instead.
        /// </summary>
        private bool ShowCreateAccountAppleScreen(SignUpDataResponseModel signUpData)
        {
            _logger.Debug("CreateAccountAppleScreen requested");

            if (IsPageShown<CreateAccountAppleScreen>())
            {
                _logger.Info("No need to change CurrentPage as it is already an CreateAccountAppleScreen instance");
                return false;
            }

            _logger.Info("Push to MainPage the CreateAccountAppleScreen");
            if (MainPage is NavigationPage)
            {
                CurrentPage.Navigation.PushAsync(new CreateAccountAppleScreen(signUpData));
                return true;
            }

            _logger.Warn("CreateAccountAppleScreen cannot be shown because MainPage is not a NavigationPage but {0}", MainPage?.GetType());
            return false;
        }

        private bool ShowNotSignedUpScreen()
        {
            _logger.Debug("NotSignedUpPage was requested");

            // Like ShowIntroScreen, only the visible page is checked. Otherwise a new
            // NavigationPage root replaces MainPage and its whole stack.
            if (CurrentPage is NotSignedUpPageScreen)
            {
                _logger.Info("No need to change CurrentPage as it is already a NotSignedUpPageScreen instance");
                return false;
            }

            _logger.Info("Set CurrentPage to NotSignedUpPage");
            CurrentPage = CreateNavigationPage(new NotSignedUpPageScreen());
            return true;   
        }
        #endregion
    }
}
