/*
 * Drives the subscription purchase screen as a small state machine over Mode. InitializeAsync
 * checks that the account may pay, loads store products and picks one to show. SubscribeAsync or
 * RestoreAsync then obtains a purchase, and ValidateAsync sends it to the subscriptions service
 * and settles on Subscribed, Error or back to the chooser. Each step sets Mode to Loading first
 * and to one final mode after its awaits. Product, PurchaseMade and PurchaseRestored are the
 * shared state that TryAgainAsync inspects to decide which step to repeat, and Subscribe and
 * Restore both read Product, so InitializeAsync must have succeeded first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GardaRia.Adapters;
using GardaRia.Helpers;
using GardaRia.Models.API;
using GardaRia.Models.IAP;
using GardaRia.Services;
using GardaRia.Services.Configurations;
using GardaRia.Services.IAP;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Screens.IAP
{
    public class SubscriptionPaymentViewModel : ViewModelBase
    {
        private readonly ISubscriptionsService _subscriptionsService;
        private readonly IAppFeedbackService _appFeedbackService;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IScreenNavigatorService _screenNavigatorService;
        private readonly IWebBrowserAdapter _webBrowserAdapter;
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<SubscriptionPaymentViewModel>();

        private ICommand _tryAgainCommand;
        private ICommand _contactSupportCommand;
        private ICommand _subscribeCommand;
        private ICommand _restoreCommand;
        private ICommand _openUrlCommand;
        private ICommand _openGardaRiaCommand;

        /// <summary>
        /// Store disclosure bullets; the first two fill in the store name through
        /// ExtendedDevice.OnPlatform once, when the instance is created, because this is an
        /// initialized get-only property.
        /// </summary>
        public string[] SubscriptionHelp { get; } =
        {
            $@"• Your subscription will be charged to your {ExtendedDevice
                .OnPlatform("iTunes", "Google Play")} account at confirmation of purchase and will automatically renew monthly unless auto-renew is turned off at least 24 hours before the end of the current period.",
            $@"• You can manage your subscription and/or turn off auto-renewal by visiting your {ExtendedDevice
                .OnPlatform("iTunes", "Google Play")} Account Settings after purchase.",
            "• Any unused portion of a free trial period, if offered, will be forfeited when the a subscription is purchased."
        };

        /// <summary>
        /// Screen state the view switches on: Loading while any async step runs, then Error,
        /// SubscriptionChooser or Subscribed when it ends.
        /// </summary>
        public SubscriptionPaymentViewMode Mode
        {
            get => GetValue<SubscriptionPaymentViewMode>();
            set => SetValue(value);
        }

        public string TermsOfServiceUrl => _configurationProvider.TermsOfServiceUrl;
        public string PrivacyPolicyUrl => _configurationProvider.PrivacyPolicyUrl;

        /// <summary>
        /// Message shown in Error mode; every path that sets Mode to Error assigns this just
        /// before.
        /// </summary>
        public string Error
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        /// <summary>
        /// Filled by ValidateAsync just before Mode becomes Subscribed.
        /// </summary>
        public string SuccessText
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        /// <summary>
        /// Each command is built on first access and cached in its field, so every binding receives
        /// the same instance.
        /// </summary>
        public ICommand TryAgainCommand => _tryAgainCommand ??= new Command(async () => await TryAgainAsync());

        public ICommand ContactSupportCommand =>
            _contactSupportCommand ??= new Command(async () => await ContactSupportAsync());

        public ICommand SubscribeCommand => _subscribeCommand ??= new Command(async () => await SubscribeAsync());
        public ICommand RestoreCommand => _restoreCommand ??= new Command(async () => await RestoreAsync());

        /// <summary>
        /// Takes the URL as the command parameter, so the view can pass TermsOfServiceUrl or
        /// PrivacyPolicyUrl to the same command.
        /// </summary>
        public ICommand OpenUrlCommand =>
            _openUrlCommand ??= new Command<string>(async url => await _webBrowserAdapter.OpenUrlAsync(url));

        public ICommand OpenGardaRiaCommand =>
            _openGardaRiaCommand ??= new Command(async () => await OpenGardaRiaAsync());

        public ISubscriptionProduct Product
        {
            get => GetValue<ISubscriptionProduct>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Result of the latest SubscribeAsync; ValidateAsync and TryAgainAsync give it priority
        /// over PurchaseRestored.
        /// </summary>
        private ISubscriptionPurchase PurchaseMade
        {
            get => GetValue<ISubscriptionPurchase>();
            set => SetValue(value);
        }

        /// <summary>
        /// Result of the latest RestoreAsync; used for validation only when PurchaseMade is null.
        /// </summary>
        private ISubscriptionPurchase PurchaseRestored
        {
            get => GetValue<ISubscriptionPurchase>();
            set => SetValue(value);
        }

        /// <summary>
        /// Consulted only on iOS by FindAppropriateProduct; when null the first valid product is
        /// shown.
        /// </summary>
        public string DesiredAppleProductId { get; set; }

        public SubscriptionPaymentViewModel(
            IExtendedUserDialogsAdapter dialogsAdapter,
            ISubscriptionsService subscriptionsService,
            IAppFeedbackService appFeedbackService,
            IConfigurationProvider configurationProvider,
            IScreenNavigatorService navigatorService,
            IWebBrowserAdapter webBrowserAdapter,
            IDeviceInfoAdapter deviceInfoAdapter) : base(dialogsAdapter)
        {
            _subscriptionsService = subscriptionsService;
            _appFeedbackService = appFeedbackService;
            _configurationProvider = configurationProvider;
            _screenNavigatorService = navigatorService;
            _webBrowserAdapter = webBrowserAdapter;
            _deviceInfoAdapter = deviceInfoAdapter;
        }

        private Task ContactSupportAsync()
        {
            _logger.Debug("Conact Support requested.");
            return _appFeedbackService.SendSupportEmail();
        }

        /// <summary>
        /// Both failure paths leave Product as it was, so after a first failed load Product stays
        /// null and TryAgainAsync reruns this method.
        /// </summary>
        public async Task InitializeAsync()
        {
            _logger.Debug("InitializeAsync");

            Mode = SubscriptionPaymentViewMode.Loading;

            if (!await _subscriptionsService.GetCanMakePaymentsAsync())
            {
                _logger.Warn("CanMakePayments is false");
                Error = "Your " + _subscriptionsService.AppStoreName + " account is not allowed to make payments.";
                Mode = SubscriptionPaymentViewMode.Error;
                return;
            }

            var availableProducts = await _subscriptionsService.GetProductsAsync();
            var productToShow = FindAppropriateProduct(availableProducts);

            if (productToShow == null)
            {
                _logger.Error("No product is available");
                Error = "Cannot connect to the " + _subscriptionsService.AppStoreName +
                        ". Please check your Internet connection and try again.";
                Mode = SubscriptionPaymentViewMode.Error;
                return;
            }

            _logger.Debug("Showing {0} product", productToShow.Id);

            Product = productToShow;

            Mode = SubscriptionPaymentViewMode.SubscriptionChooser;
        }

        /// <summary>
        /// Returns null when the list is null or every product is invalid, which InitializeAsync
        /// reports as a connection problem. Example: on iOS with DesiredAppleProductId "b" and
        /// products [a invalid, b valid], b is returned; if b were missing or invalid, the miss is
        /// logged and the first valid product is returned instead.
        /// </summary>
        private ISubscriptionProduct FindAppropriateProduct(System.Collections.Generic.IEnumerable<ISubscriptionProduct> availableProducts)
        {
            if (availableProducts == null || !availableProducts.Any(r => !r.IsInvalid))
            {
                _logger.Error("There is no valid products available in the Store");
                return null;
            }

            // The preferred product applies only when the device reports its OS name exactly as
            // "iOS".
            if (DesiredAppleProductId != null && _deviceInfoAdapter.OSInfo.Name == "iOS")
            {
                var appleProduct =
                    availableProducts.FirstOrDefault(r => r.IsInvalid == false && r.Id == DesiredAppleProductId);

                if (appleProduct != null)
                    return appleProduct;

                _logger.Error("{0} product was requested, but it isn't available in the Store", DesiredAppleProductId);
            }

            // First cannot throw here, because the guard at the top proved that at least one valid
            // product exists.
            return availableProducts.First(r => r.IsInvalid == false);
        }

        private async Task SubscribeAsync()
        {
            Mode = SubscriptionPaymentViewMode.Loading;

            _logger.Debug("Subscription requested");

            // Assigned before the null check, so a cancelled attempt also clears any earlier
            // PurchaseMade.
            PurchaseMade = await _subscriptionsService.PurchaseItemAsync(Product);

            if (PurchaseMade == null)
            {
                _logger.Warn("Subscription failed, purchase is null");

                //cancelled by the user, silently return back
                Mode = SubscriptionPaymentViewMode.SubscriptionChooser;
            }
            else
            {
                _logger.Debug("Subscription succeed");

                // Validation sets the final Mode, so this branch leaves Loading in place until it
                // returns.
                await ValidateAsync();
            }
        }

        /// <summary>
        /// Looks up a prior purchase for the shown Product's id; a null Product here would throw on
        /// Product.Id.
        /// </summary>
        private async Task RestoreAsync()
        {
            Mode = SubscriptionPaymentViewMode.Loading;

            _logger.Debug("Restoring requested");

            // Overwritten on each call, so a failed lookup clears an earlier restored purchase.
            PurchaseRestored = await _subscriptionsService.GetExistingPurchaseAsync(Product.Id);

            if (PurchaseRestored == null)
            {
                _logger.Warn("User requested to restore an existing subscription, but no existing purchase was found");

                Error = "Unfortunately, GardaRia cannot find any existing subscription";
                Mode = SubscriptionPaymentViewMode.Error;
            }
            else
            {
                _logger.Debug("Found an existing purchase, let's validate the receipt");

                await ValidateAsync();
            }
        }

        /// <summary>
        /// Picks the step to repeat from the shared state, checked in order: no Product reruns
        /// initialisation, no purchase of either kind returns to the chooser, a made purchase is
        /// revalidated, and a restored-only purchase returns to the chooser. Example: Product set,
        /// PurchaseMade null, PurchaseRestored set passes the first three checks and lands in the
        /// fourth.
        /// </summary>
        private Task TryAgainAsync()
        {
            _logger.Debug("TryAgainAsync");

            if (Product == null)
            {
                _logger.Debug("TryAgainAsync: InitializeAsync because no product");
                return InitializeAsync();
            }

            if (PurchaseMade == null && PurchaseRestored == null)
            {
                _logger.Debug("TryAgainAsync: set mode to SubscriptionChooser because there is no purchase");
                Mode = SubscriptionPaymentViewMode.SubscriptionChooser;
                return Task.CompletedTask;
            }

            if (Product != null && PurchaseMade != null)
            {
                _logger.Debug("TryAgainAsync: set mode to SubscriptionChooser because PurchaseMade is not null");
                return ValidateAsync();
            }

            if (Product != null && PurchaseRestored != null)
            {
                _logger.Debug("TryAgainAsync: set mode to SubscriptionChooser because PurchaseRestored is not null");

                Mode = SubscriptionPaymentViewMode.SubscriptionChooser;
                return Task.CompletedTask;
            }

            _logger.Error("TryAgainAsync: invalid VM state");
            return InitializeAsync();
        }

        /// <summary>
        /// Validates PurchaseMade when present, otherwise PurchaseRestored; the callers in this
        /// class reach it only once one of them is non-null.
        /// </summary>
        private async Task ValidateAsync()
        {
            _logger.Debug("ValidateAsync");

            Mode = SubscriptionPaymentViewMode.Loading;

            var validateResponse = await _subscriptionsService.ValidatePurchaseAsync(PurchaseMade ?? PurchaseRestored);
            // Three outcomes: IsOk leads to Subscribed, HasError leads to Error with the service's
            // message appended, and neither flag silently returns to the chooser.
            if (validateResponse.IsOk)
            {
                _logger.Debug("Validation finished, re-opening the main page");

                // A made purchase wins, so if both are set the text reports a new subscription.
                if (PurchaseMade != null)
                    SuccessText = "Your subscription started successfully!";
                else if (PurchaseRestored != null)
                    SuccessText = "Your subscription restored successfully!";

                Mode = SubscriptionPaymentViewMode.Subscribed;
            }
            else if (validateResponse.HasError)
            {
                _logger.Warn("Validation failed, showing error");

                Error = "Unfortunately, GardaRia cannot validate your purchase: " + validateResponse.Error;
                Mode = SubscriptionPaymentViewMode.Error;
            }
            else
            {
                _logger.Error("Validation failed, but no error is received");

                Mode = SubscriptionPaymentViewMode.SubscriptionChooser;
            }
        }

        /// <summary>
        /// Navigates to GardaRiaPage without changing Mode or any purchase state.
        /// </summary>
        private Task OpenGardaRiaAsync()
        {
            _logger.Debug("OpenGardaRiaAsync");

            return _screenNavigatorService.NavigateAsync<GardaRiaPage>();
        }
    }
}
