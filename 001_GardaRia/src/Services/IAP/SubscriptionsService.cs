/*
 * Wraps store calls so callers never see their exceptions: each failure is logged and returned as
 * false, null or an error response. Products are looked up by the ids from configuration, and the
 * configured user id goes with each purchase. ValidatePurchaseAsync fetches the receipt, has the
 * server check it, and acknowledges the purchase, in that order, stopping at the first failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GardaRia.Adapters;
using GardaRia.Models.API;
using GardaRia.Models.IAP;
using GardaRia.Networking;
using GardaRia.Services.Configurations;
using MetroLog;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace GardaRia.Services.IAP
{
    /// <summary>
    /// Store calls through the subscription adapter; a purchase counts only once the server has
    /// validated its receipt and the store has acknowledged it, and only then is Subscribed raised.
    /// </summary>
    public class SubscriptionsService : ISubscriptionsService
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<SubscriptionsService>();
        private readonly ISubscriptionAdapter _subscriptionAdapter;
        private readonly IApiClient _apiClient;
        private readonly IConfigurationProvider _configProvider;
        private readonly IErrorMessageFactory _errorMessageFactory;
        private readonly IDeviceInfo _deviceInfo;

        public event EventHandler<EventArgs> Subscribed;

        public SubscriptionsService(
            ISubscriptionAdapter subscriptionAdapter,
            IApiClient apiClient,
            IConfigurationProvider configProvider,
            IErrorMessageFactory errorMessageFactory,
            IDeviceInfo deviceInfo)
        {
            _subscriptionAdapter = subscriptionAdapter;
            _apiClient = apiClient;
            _configProvider = configProvider;
            _errorMessageFactory = errorMessageFactory;
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Decides the store name shown in messages and which receipt field is sent to the server.
        /// </summary>
        private bool IsApple => _deviceInfo.Platform == DevicePlatform.iOS;

        public string AppStoreName => IsApple ? "App Store" : "Google Play";

        public async Task<bool> GetCanMakePaymentsAsync()
        {
            try
            {
                return await _subscriptionAdapter.GetCanMakePaymentsAsync();
            }
            catch (Exception e)
            {
                _logger.Error("GetCanMakePaymentsAsync failed", e);
                // A failed check reads as the device being unable to pay.
                return false;
            }
        }

        /// <summary>
        /// Null when the store cannot be reached.
        /// </summary>
        public async Task<ISubscriptionProduct[]> GetProductsAsync()
        {
            try
            {
                // The ids come from the comma-separated ProductsIds setting. An absent setting
                // passes an empty array.
                return await _subscriptionAdapter.GetProductsAsync(_configProvider.ProductsIds);
            }
            catch (Exception e)
            {
                _logger.Error("GetProductsAsync failed", e);
                return null;
            }
        }

        /// <summary>
        /// Only a purchase in an owned state (Purchased or Restored) counts.
        /// </summary>
        public async Task<ISubscriptionPurchase> GetExistingPurchaseAsync(string productId)
        {
            try
            {
                // A null purchase list from the adapter gives null, the same as finding no match.
                // A purchase of the product in any other state is passed over.
                return (await _subscriptionAdapter.GetPurchasesAsync())?.FirstOrDefault(p =>
                    p.ProductId == productId && (p.State == PurchaseState.Purchased || p.State == PurchaseState.Restored));
            }
            catch (Exception e)
            {
                _logger.Error("GetExistingPurchaseAsync failed", e);
                return null;
            }
        }

        /// <summary>
        /// Null when the user cancels or the store fails; the caller goes back to the chooser.
        /// </summary>
        public async Task<ISubscriptionPurchase> PurchaseItemAsync(ISubscriptionProduct product)
        {
            try
            {
                // The configured UserId is passed to the adapter together with the product.
                return await _subscriptionAdapter.PurchaseAsync(product, _configProvider.UserId);
            }
            catch (Exception e)
            {
                _logger.Error("PurchaseItemAsync failed", e);
                return null;
            }
        }

        public async Task<ApiClientResponse<bool, string>> ValidatePurchaseAsync(ISubscriptionPurchase purchase)
        {
            try
            {
                // A null purchase skips the store call and, like an empty receipt, ends with the
                // no-receipt message.
                var receipt = purchase == null ? null : await _subscriptionAdapter.GetPurchaseValidationDataAsync(purchase);
                if (string.IsNullOrEmpty(receipt))
                {
                    return new ApiClientResponse<bool, string>("The purchase has no receipt to validate.");
                }

                // The same receipt text goes in ReceiptData on iOS and in PurchaseToken on every
                // other platform.
                var response = await _apiClient.SendReceiptAsync(IsApple
                    ? new ValidateReceiptRequestModel { ReceiptData = receipt }
                    : new ValidateReceiptRequestModel { PurchaseToken = receipt });
                // Data is read only when IsOk is true. A response the server returned with errors
                // flagged also counts as a failure.
                if (!response.IsOk || response.Data.HasErrors)
                {
                    _logger.Warn("The server did not validate the purchase: {0}", response.Error);
                    return new ApiClientResponse<bool, string>(_errorMessageFactory.GetErrorMessage(response));
                }

                // The purchase is acknowledged only after the server has accepted the receipt, so
                // a rejected receipt is never acknowledged. On Android the failure message reads
                // "Google Play did not confirm the purchase…".
                if (!await _subscriptionAdapter.AcknowledgePurchaseAsync(purchase))
                {
                    return new ApiClientResponse<bool, string>($"{AppStoreName} did not confirm the purchase. Please try again.");
                }
            }
            catch (Exception e)
            {
                _logger.Error("ValidatePurchaseAsync failed", e);
                return new ApiClientResponse<bool, string>(_errorMessageFactory.GetErrorMessage(e));
            }

            // Raised outside the try, so an exception thrown by a handler reaches the caller
            // instead of becoming an error response.
            Subscribed?.Invoke(this, EventArgs.Empty);
            return new ApiClientResponse<bool, string>(true);
        }
    }
}
