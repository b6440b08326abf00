/*
 * Drives the sign-up form for email, Facebook and Apple accounts. Mode switches the screen between
 * loading, error and the form. Init must run before the form is used, because it sets the kind
 * that Validate and CreateAccountAsync branch on. IsBusy disables the create and back commands
 * while a request runs. Success ends in navigation to the main page, and failures appear as a
 * toast or as the Error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Services;
using GardaRia.Services.Authorization;
using GardaRia.Services.Configurations;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    /// <summary>
    /// Sign-up form of the create account screens. Init picks the kind and loads the time zones
    /// unless sign-up data was handed in; the form is checked before anything is sent, and a
    /// created account is signed in like a login.
    /// </summary>
    public class CreateAccountScreenViewModel : ViewModelBase
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<CreateAccountScreenViewModel>();
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IApiClient _apiClient;
        private readonly IApiAuthService _apiAuthService;
        private readonly IAppFeedbackService _appFeedbackService;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IWebBrowserAdapter _webBrowserAdapter;
        private readonly IPasswordAutofillAdapter _passwordAutofillAdapter;

        /// <summary>
        /// Set by Init. Validate and CreateAccountAsync branch on it, so it decides which fields
        /// are required and which API call is made.
        /// </summary>
        private CreateAccountKind _kind;
        /// <summary>
        /// Null until sign-up data is applied. TryAgainCommand uses it to choose between fetching
        /// again and returning to the form.
        /// </summary>
        private SignUpDataResponseModel _signUpData;

        public CreateAccountScreenViewModel(
            IScreenNavigatorService screenNavigatorService,
            IApiClient apiClient,
            IApiAuthService apiAuthService,
            IAppFeedbackService appFeedbackService,
            IConfigurationProvider configurationProvider,
            IWebBrowserAdapter webBrowserAdapter,
            IPasswordAutofillAdapter passwordAutofillAdapter,
            IExtendedUserDialogsAdapter dialogsAdapter)
            : base(dialogsAdapter)
        {
            _screenNavigatorService = screenNavigatorService;
            _apiClient = apiClient;
            _apiAuthService = apiAuthService;
            _appFeedbackService = appFeedbackService;
            _configurationProvider = configurationProvider;
            _webBrowserAdapter = webBrowserAdapter;
            _passwordAutofillAdapter = passwordAutofillAdapter;
        }

        /// <summary>
        /// The page hides the keyboard when this is raised.
        /// </summary>
        public event EventHandler HideKeyboardRequested;

        /// <summary>
        /// Each change refreshes CanExecute of both commands, so their buttons are disabled while
        /// an account is being created and enabled again afterwards.
        /// </summary>
        public override bool IsBusy
        {
            get => base.IsBusy;
            set
            {
                base.IsBusy = value;
                CreateAccountCommand.ChangeCanExecute();
                GoBackCommand.ChangeCanExecute();
            }
        }

        public CreateAccountScreenViewMode Mode
        {
            get => GetValue<CreateAccountScreenViewMode>();
            set => SetValue(value);
        }

        public string Error
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string LogoImageSource { get; } = "icon_large.png";
        public string TermsOfServiceUrl => _configurationProvider.TermsOfServiceUrl;
        public string PrivacyPolicyUrl => _configurationProvider.PrivacyPolicyUrl;

        public string FirstName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string LastName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Email
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Password
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ConfirmPassword
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public List<TimezonesResponseModel> Timezones
        {
            get => GetValue<List<TimezonesResponseModel>>();
            set => SetValue(value);
        }

        public TimezonesResponseModel SelectedTimezone
        {
            get => GetValue<TimezonesResponseModel>();
            set => SetValue(value);
        }

        private Command _createAccountCommand;
        /// <summary>
        /// The command starts CreateAccountAsync and returns at once. CanExecute reads IsBusy,
        /// which the IsBusy setter keeps current.
        /// </summary>
        public Command CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = new Command(() => CreateAccountAsync().DiscardTask(), () => !IsBusy));

        private Command _goBackCommand;
        /// <summary>
        /// Blocked while busy, so the screen cannot be closed while a creation request is still
        /// running.
        /// </summary>
        public Command GoBackCommand => _goBackCommand ?? (_goBackCommand = new Command(() => _screenNavigatorService.CloseAsync(this), () => !IsBusy));

        private ICommand _tryAgainCommand;
        /// <summary>
        /// Fetches again only when nothing has loaded yet.
        /// </summary>
        public ICommand TryAgainCommand => _tryAgainCommand ?? (_tryAgainCommand = new Command(() =>
        {
            if (_signUpData == null)
            {
                LoadSignUpDataAsync().DiscardTask();
            }
            else
            {
                Mode = CreateAccountScreenViewMode.Main;
            }
        }));

        private ICommand _contactSupportCommand;
        public ICommand ContactSupportCommand => _contactSupportCommand ?? (_contactSupportCommand = new Command(() => { _appFeedbackService.SendSupportEmail(); }));

        private ICommand _openUrlCommand;
        public ICommand OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new Command<string>(async (url) => await _webBrowserAdapter.OpenUrlAsync(url)));

        /// <summary>
        /// With data from an earlier screen, no request is made and the form shows at once.
        /// Otherwise the screen shows loading until the request ends.
        /// </summary>
        public void Init(SignUpDataResponseModel signUpData, CreateAccountKind kind)
        {
            _kind = kind;

            if (signUpData != null)
            {
                ApplySignUpData(signUpData);
            }
            else
            {
                LoadSignUpDataAsync().DiscardTask();
            }
        }

        public void HideKeyboard() => HideKeyboardRequested?.Invoke(this, EventArgs.Empty);

        private async Task LoadSignUpDataAsync()
        {
            // Loading mode is set first so the working view shows while the request runs. On
            // failure the mode becomes Error, and TryAgainCommand fetches again because
            // _signUpData is still null.
            Mode = CreateAccountScreenViewMode.Loading;

            var response = await _apiClient.GetSignUpDataAsync();
            if (!response.IsOk)
            {
                Error = "Cannot connect to GardaRia. Please check your Internet connection and try again.";
                Mode = CreateAccountScreenViewMode.Error;
                return;
            }

            ApplySignUpData(response.Data);
        }

        private void ApplySignUpData(SignUpDataResponseModel signUpData)
        {
            _signUpData = signUpData;
            // A response without time zones gives an empty list, so the picker always has a list.
            // If nothing gets selected, Validate stops the form at the timezone check.
            Timezones = signUpData.TimeZones?.ToList() ?? new List<TimezonesResponseModel>();
            SelectedTimezone = _apiAuthService.GetPrioritizedTimezone(Timezones);
            Mode = CreateAccountScreenViewMode.Main;
        }

        /// <summary>
        /// The first failed check in the order of the form, or null. Names and passwords are
        /// checked only for an email account, the email for all but Apple.
        /// </summary>
        private string Validate()
        {
            if (_kind == CreateAccountKind.Email)
            {
                if (string.IsNullOrWhiteSpace(FirstName))
                    return "Please enter your first name";
                if (string.IsNullOrWhiteSpace(LastName))
                    return "Please enter your last name";
            }
            if (SelectedTimezone == null)
                return "Please choose your timezone";
            if (_kind != CreateAccountKind.Apple && (Email == null || !EmailRegex.IsMatch(Email.Trim())))
                return "Please enter a valid email address";
            if (_kind == CreateAccountKind.Email)
            {
                // A three-character password such as "abc" stops here, and exactly four characters
                // passes. The confirmation must match exactly, including case.
                if (Password == null || Password.Length < 4)
                    return "Password must be at least 4 characters";
                if (ConfirmPassword != Password)
                    return "Passwords do not match";
            }
            return null;
        }

        private async Task CreateAccountAsync()
        {
            // Returns early if a previous run is still in progress, so a second trigger cannot
            // send a second request.
            if (IsBusy)
                return;

            // The check runs before IsBusy is set, so a failed check only shows a toast and leaves
            // the commands enabled.
            var error = Validate();
            if (error != null)
            {
                UserDialogs.ToastWarning(error);
                return;
            }

            IsBusy = true;

            ApiClientResponse<Uri, string> result;
            try
            {
                // For the Facebook and email kinds, Validate has already rejected a null timezone
                // and a null email, and for email also blank names, so the Trim calls and
                // SelectedTimezone.Id get values. Only the email kind sends a password.
                switch (_kind)
                {
                    case CreateAccountKind.Facebook:
                        result = await _apiAuthService.CreateAccountWithFacebookAsync(SelectedTimezone.Id, Email.Trim());
                        break;
                    case CreateAccountKind.Apple:
                        result = await _apiAuthService.CreateAccountWithAppleAsync(SelectedTimezone.Id);
                        break;
                    default:
                        result = await _apiAuthService.CreateAccountAsync(FirstName.Trim(), LastName.Trim(), Password, SelectedTimezone.Id, Email.Trim());
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Cannot create the account", e);
                // An exception becomes an error response, so it follows the same toast path as an
                // error returned by the service.
                result = new ApiClientResponse<Uri, string>($"Unexpected error: {e.Message}. Please try again.");
            }

            // Cleared before the toast or the navigation, on success and on error alike, so the
            // buttons work again after a failure.
            IsBusy = false;

            if (result.HasError)
            {
                UserDialogs.ToastWarning(result.Error);
                return;
            }

            if (_kind == CreateAccountKind.Email)
            {
                // Only the email kind has a password, so only that kind calls Commit on the
                // autofill adapter.
                _passwordAutofillAdapter.Commit();
            }

            // Success opens the main page without passing on the Uri carried in the result.
            await _screenNavigatorService.NavigateAsync<GardaRiaPage>();
        }
    }
}
