/*
 * Drives the login screen, which offers username/password login, Facebook login and Apple sign-in.
 * Each login path sets IsBusy around its call to the auth service, then either shows the error as
 * a warning toast or navigates to GardaRiaPage. The IsBusy setter refreshes every busy-guarded
 * command, so the buttons are disabled while a call is pending. Password autofill is committed
 * only on the username/password path.
 */
using System;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Services;
using GardaRia.Services.Authorization;
using MetroLog;
using Xamarin.Forms;
namespace GardaRia.Screens.Start {
    public class LoginScreenViewModel : ViewModelBase {
        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<LoginScreenViewModel>();
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IApiAuthService _apiAuthService;
        private readonly IPasswordAutofillAdapter _passwordAutofillAdapter;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IWebBrowserAdapter _webBrowserAdapter;

        /// <summary>
        /// Re-evaluating CanExecute here is what disables the four guarded commands while a call is
        /// pending. ForgotPasswordCommand has no predicate, so it is left out.
        /// </summary>
        public override bool IsBusy {
            get => base.IsBusy;
            set {
                base.IsBusy = value;
                LoginCommand.ChangeCanExecute();
                FacebookLoginCommand.ChangeCanExecute();
                AppleSignInCommand.ChangeCanExecute();
                GoBackCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Every edit refreshes LoginCommand's enabled state. Length validation happens in
        /// LoginAsync, not in CanLogin.
        /// </summary>
        public string Username {
            get => GetValue<string>();
            set {
                SetValue(value);
                LoginCommand.ChangeCanExecute();
            }
        }

        public string Password {
            get => GetValue<string>();
            set {
                SetValue(value);
                LoginCommand.ChangeCanExecute();
            }
        }

        public string LogoImageSource { get; } = "icon_large.png";

        private Command _loginCommand;
        /// <summary>
        /// Each command is created lazily on first access. The IsBusy setter reads all four guarded
        /// commands, so the first busy change creates any that were not yet built. LoginAsync is
        /// started without being awaited by the command.
        /// </summary>
        public Command LoginCommand => _loginCommand ?? (_loginCommand = new Command(() => LoginAsync().DiscardTask(), CanLogin));

        private Command _facebookLoginCommand;
        public Command FacebookLoginCommand => _facebookLoginCommand ?? (_facebookLoginCommand = new Command(() => FacebookLoginAsync().DiscardTask(), CanFacebookLogin));

        private Command _appleSignInCommand;
        public Command AppleSignInCommand => _appleSignInCommand ?? (_appleSignInCommand = new Command(() => AppleSignInAsync().DiscardTask(), CanAppleSignIn));

        /// <summary>
        /// Both availability flags query the OS info on every read rather than caching the result.
        /// </summary>
        public bool IsAppleSignInAvailable => _deviceInfoAdapter.OSInfo.IsAppleSignInAvailable();

        public bool IsFacebookLoginAvailable => _deviceInfoAdapter.OSInfo.IsFacebookLoginAvailable();

        private Command _goBackCommand;
        /// <summary>
        /// Closes this screen through the navigator and is disabled while a login is in flight.
        /// </summary>
        public Command GoBackCommand => _goBackCommand ?? (_goBackCommand = new Command(() => _screenNavigatorService.CloseAsync(this), CanGoBack));

        private Command _forgotPasswordCommand;
        public Command ForgotPasswordCommand => _forgotPasswordCommand ?? (_forgotPasswordCommand = new Command(OnForgotPassword));

        public LoginScreenViewModel(IScreenNavigatorService screenNavigatorService, IApiAuthService apiAuthService, IPasswordAutofillAdapter passwordAutofillAdapter, IDeviceInfoAdapter deviceInfoAdapter, IExtendedUserDialogsAdapter dialogsAdapter, IWebBrowserAdapter webBrowserAdapter) : base(dialogsAdapter) {
            _screenNavigatorService = screenNavigatorService;
            _apiAuthService = apiAuthService;
            _passwordAutofillAdapter = passwordAutofillAdapter;
            _deviceInfoAdapter = deviceInfoAdapter;
            _webBrowserAdapter = webBrowserAdapter;
        }

        private bool CanGoBack() => !IsBusy;
        private bool CanLogin() => !IsBusy;

        private async Task LoginAsync() {
            // Extra guard against re-entry, for example a second tap that arrives before the
            // button is disabled.
            if (IsBusy)
                return;

            // Rejects null values and values shorter than 4 characters: "abc" (length 3) shows a
            // toast, while "abcd" passes. Username is checked first, so at most one toast appears.
            if (Username == null || Username.Length < 4) {
                UserDialogs.ToastWarning("Username must be at least 4 characters");
                return;
            }
            if (Password == null || Password.Length < 4) {
                UserDialogs.ToastWarning("Password must be at least 4 characters");
                return;
            }

            // Busy is set only after validation, so a rejected input never disables the buttons.
            IsBusy = true;

            var loginResult = await _apiAuthService.LogInAsync(Username, Password);

            // Busy is cleared before the result is inspected, so both the error branch and the
            // success branch re-enable the commands.
            IsBusy = false;

            if (loginResult.HasError) {
                UserDialogs.ToastWarning(loginResult.Error);
                return;
            }

            // Reached only after a successful login, just before navigating away.
            _passwordAutofillAdapter.Commit();

            await _screenNavigatorService.NavigateAsync<GardaRiaPage>();
        }

        private bool CanFacebookLogin() => !IsBusy;
        private bool CanAppleSignIn() => !IsBusy;

        /// <summary>
        /// Unlike LoginAsync, this path does no IsBusy check or input validation and relies on the
        /// command's CanExecute alone. AppleSignInAsync follows the same pattern.
        /// </summary>
        private async Task FacebookLoginAsync() {
            IsBusy = true;

            var loginResult = await _apiAuthService.FacebookLogInAsync();

            IsBusy = false;

            if (loginResult.HasError) {
                UserDialogs.ToastWarning(loginResult.Error);
            }
            else {
                await _screenNavigatorService.NavigateAsync<GardaRiaPage>();
            }
        }

        private async Task AppleSignInAsync() {
            IsBusy = true;

            var signInResult = await _apiAuthService.AppleSignInAsync();

            IsBusy = false;

            if (signInResult.HasError) {
                UserDialogs.ToastWarning(signInResult.Error);
            }
            else {
                await _screenNavigatorService.NavigateAsync<GardaRiaPage>();
            }
        }

        private void OnForgotPassword() {
            // Opens a fixed reset page in the browser. The returned task is not awaited, so the
            // handler returns at once.
            _webBrowserAdapter.OpenUrlAsync("https://www.portal.example/reset");
        }
    }
}
