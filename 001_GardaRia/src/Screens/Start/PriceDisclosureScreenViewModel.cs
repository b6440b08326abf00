/*
 * Backs a start screen that loads sign-up data and lets the user continue to account creation with
 * Facebook, Apple or plain sign-up, or contact support. Loading starts in the constructor without
 * being awaited, and its outcome switches Mode between Error and Main and fills the trial values.
 * The navigation commands hand the stored sign-up data to the next screen, so they depend on that
 * load having succeeded; TryAgainCommand reruns the load only while no data has been stored.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Networking;
using GardaRia.Services;
using GardaRia.Services.Configurations;
using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    public class PriceDisclosureScreenViewModel : ViewModelBase
    {
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IApiClient _apiClient;
        private readonly IAppFeedbackService _appFeedbackService;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IWebBrowserAdapter _webBrowserAdapter;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        public string LogoImageSource { get; } = "icon_large.png";
        /// <summary>
        /// Read from configuration at each access rather than stored.
        /// </summary>
        public string TrialInfoUrl => _configurationProvider.TrialInfoUrl;
        public CreateAccountScreenViewMode Mode
        {
            get => GetValue<CreateAccountScreenViewMode>("Mode");
            set => SetValue(value, "Mode");
        }
        public string Error
        {
            get => GetValue<string>("Error");
            set => SetValue(value, "Error");
        }
        public int TrialDuration
        {
            get => GetValue<int>("TrialDuration");
            set => SetValue(value, "TrialDuration");
        }
        public bool IsTrialAvailable
        {
            get => GetValue<bool>("IsTrialAvailable");
            set => SetValue(value, "IsTrialAvailable");
        }
        private SignUpDataResponseModel _signUpData;
        private ICommand _continueCommand;
        /// <summary>
        /// Each command is built on first access and cached in its backing field, so later reads
        /// return the same instance. The three navigation commands pass _signUpData, which is still
        /// null until InitAsync has stored a successful response.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new Command(() => { _screenNavigatorService.NavigateAsync<CreateAccountFacebookScreen, SignUpDataResponseModel>(_signUpData); }));
        private ICommand _continueWithAppleCommand;
        public ICommand ContinueWithAppleCommand => _continueWithAppleCommand ?? (_continueWithAppleCommand = new Command(() => { _screenNavigatorService.NavigateAsync<CreateAccountAppleScreen, SignUpDataResponseModel>(_signUpData); }));

        /// <summary>
        /// Evaluated afresh on each read from the device OS info rather than stored.
        /// </summary>
        public bool IsAppleSignInAvailable => _deviceInfoAdapter.OSInfo.IsAppleSignInAvailable();

        public bool IsFacebookLoginAvailable => _deviceInfoAdapter.OSInfo.IsFacebookLoginAvailable();

        private ICommand _noFacebookCommand;
        public ICommand NoFacebookCommand => _noFacebookCommand ?? (_noFacebookCommand = new Command(() => { _screenNavigatorService.NavigateAsync<CreateAccountScreen, SignUpDataResponseModel>(_signUpData); }));
        private ICommand _contactSupportCommand;
        public ICommand ContactSupportCommand => _contactSupportCommand ?? (_contactSupportCommand = new Command(() => { _appFeedbackService.SendSupportEmail(); }));

        private ICommand _tryAgainCommand;
        /// <summary>
        /// The retry task is discarded rather than awaited, so the command returns at once.
        /// </summary>
        public ICommand TryAgainCommand => _tryAgainCommand ?? (_tryAgainCommand = new Command(() => { TryAgainAsync().DiscardTask(); }));
        private ICommand _goBackCommand;
        /// <summary>
        /// CloseAsync is started but not awaited.
        /// </summary>
        public ICommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new Command(() => { _screenNavigatorService.CloseAsync(this); }));
        private ICommand _openUrlCommand;
        /// <summary>
        /// The URL is the command parameter supplied by the caller.
        /// </summary>
        public ICommand OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new Command<string>(async (url) => await _webBrowserAdapter.OpenUrlAsync(url)));

        public PriceDisclosureScreenViewModel(
            IScreenNavigatorService screenNavigatorService,
            IApiClient apiClient,
            IAppFeedbackService appFeedbackService,
            IConfigurationProvider configurationProvider,
            IWebBrowserAdapter webBrowserAdapter,
            IDeviceInfoAdapter deviceInfoAdapter)
        {
            _screenNavigatorService = screenNavigatorService;
            _apiClient = apiClient;
            _appFeedbackService = appFeedbackService;
            _configurationProvider = configurationProvider;
            _webBrowserAdapter = webBrowserAdapter;
            _deviceInfoAdapter = deviceInfoAdapter;
            
            // Called without awaiting, so the constructor returns before any data arrives and the
            // properties change later, once the request completes.
            InitAsync().DiscardTask();
        }

        /// <summary>
        /// On failure the error message and Error mode are set and _signUpData is left untouched,
        /// which is what lets TryAgainAsync decide to retry.
        /// </summary>
        private async Task InitAsync()
        {
            var response = await _apiClient.GetSignUpDataAsync();
            if (!response.IsOk)
            {
                Error = "Cannot connect to GardaRia. Please check your Internet connection and try again.";
                Mode = CreateAccountScreenViewMode.Error;
                return;
            }

            Mode = CreateAccountScreenViewMode.Main;
            _signUpData = response.Data;
            
            // TrialDuration is copied whatever its value, but IsTrialAvailable is true only for
            // more than zero days: Days = 14 gives 14 and true, Days = 0 gives 0 and false.
            // Without a trial object TrialDuration keeps its previous value.
            if (response.Data.Trial != null)
            {
                TrialDuration = response.Data.Trial.Days;
                IsTrialAvailable = _signUpData?.Trial?.Days > 0;
            }
            else
            {
                IsTrialAvailable = false;
            }
        }

        /// <summary>
        /// With no data stored yet the whole load is repeated; once data exists the screen just
        /// returns to Main mode with no new request.
        /// </summary>
        private Task TryAgainAsync()
        {
            if (_signUpData == null)
            {
                return InitAsync();
            }
            
            Mode = CreateAccountScreenViewMode.Main;
            
            return Task.CompletedTask;
        }
    }
}
