/*
 * Wraps Google Play Billing for subscription products. It queries products and owned purchases,
 * runs the purchase flow and acknowledges purchases, and turns non-Ok billing codes into
 * InAppBillingPurchaseException with a PurchaseError. Every operation first gets the shared client
 * through GetClientAsync, which builds the client once and reconnects it whenever it is not ready.
 * PurchaseAsync stores a TaskCompletionSource, launches the Play screen and awaits that source,
 * which the listener callback OnPurchasesUpdated completes. Products and purchases handed out are
 * SubscriptionProduct and SubscriptionPurchase, and the other methods cast back to those types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using GardaRia.Adapters;
using GardaRia.Droid.Models.IAP;
using GardaRia.Models.IAP;
using MetroLog;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;
using PurchaseState = Android.BillingClient.Api.PurchaseState;

namespace GardaRia.Droid.Adapters.IAP
{
    /// <summary>
    /// Subscriptions through Google Play Billing. A purchase flow answers through
    /// OnPurchasesUpdated; only one flow runs at a time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SubscriptionAdapter : Java.Lang.Object, ISubscriptionAdapter, IPurchasesUpdatedListener
    {
        readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<SubscriptionAdapter>();

        /// <summary>
        /// Built once and reused; this object is registered as its purchase listener.
        /// </summary>
        private BillingClient _billingClient;
        /// <summary>
        /// Result of the latest purchase flow; PurchaseAsync replaces it on each call.
        /// </summary>
        private TaskCompletionSource<SkuPurchaseResponse> _purchaseResponse;

        /// <summary>
        /// Connects on first use and again after a disconnection; null when Play Billing is not
        /// available.
        /// </summary>
        private async Task<BillingClient> GetClientAsync()
        {
            // EnablePendingPurchases lets Play report purchases whose payment is still pending,
            // which AcknowledgePurchaseAsync then refuses.
            _billingClient = _billingClient ?? BillingClient.NewBuilder(Android.App.Application.Context)
                .SetListener(this)
                .EnablePendingPurchases()
                .Build();

            // IsReady is false before the first connection and after a disconnect, so the
            // connection is started again here.
            if (!_billingClient.IsReady)
            {
                var result = await _billingClient.StartConnectionAsync();

                // Any non-Ok code makes every caller see null, which the public methods turn into
                // BillingUnavailable.
                if (result.ResponseCode != BillingResponseCode.Ok)
                {
                    _logger.Warn("Billing is unavailable: {0} {1}", result.ResponseCode, result.DebugMessage);
                    return null;
                }
            }

            return _billingClient;
        }

        public async Task<bool> GetCanMakePaymentsAsync()
        {
            // Connecting is the test: true only when the client reaches a ready state.
            return await GetClientAsync() != null;
        }

        public async Task<ISubscriptionProduct[]> GetProductsAsync(string[] productIds)
        {
            var client = await GetClientAsync() ?? throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            var parameters = SkuDetailsParams.NewBuilder()
                .SetSkusList(productIds)
                .SetType(BillingClient.SkuType.Subs)
                .Build();

            var response = await client.QuerySkuDetailsAsync(parameters);

            // Only the response code is checked; the returned list is passed on as Play sends it.
            if (response.Result.ResponseCode != BillingResponseCode.Ok)
            {
                throw new InAppBillingPurchaseException(PurchaseError.ProductRequestFailed);
            }

            // Each SkuDetails becomes one SubscriptionProduct, in the order Play returns them.
            return response.SkuDetails.Select(s => (ISubscriptionProduct)new SubscriptionProduct(s)).ToArray();
        }

        public async Task<IEnumerable<ISubscriptionPurchase>> GetPurchasesAsync()
        {
            var client = await GetClientAsync() ?? throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            var response = await client.QueryPurchasesAsync(BillingClient.SkuType.Subs);

            if (response.Result.ResponseCode != BillingResponseCode.Ok)
            {
                throw new InAppBillingPurchaseException(PurchaseError.RestoreFailed);
            }

            // ToList wraps the purchases once, so callers can enumerate the result repeatedly.
            return response.Purchases.Select(p => new SubscriptionPurchase(p)).ToList();
        }

        /// <summary>
        /// Null when the user cancels; the payload goes to Play as the obfuscated account id.
        /// </summary>
        public async Task<ISubscriptionPurchase> PurchaseAsync(ISubscriptionProduct product, string payload)
        {
            var client = await GetClientAsync() ?? throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            var flowParams = BillingFlowParams.NewBuilder()
                .SetSkuDetails(((SubscriptionProduct)product).SKProduct)
                .SetObfuscatedAccountId(payload)
                .Build();

            // Set before the flow starts, so the OnPurchasesUpdated call that ends this flow
            // completes this source.
            _purchaseResponse = new TaskCompletionSource<SkuPurchaseResponse>();
            // Needs a foreground activity, because Play shows its purchase screen on top of it.
            var launched = client.LaunchBillingFlow(Platform.CurrentActivity, flowParams);

            // When the launch code is not Ok, Play shows no purchase screen, so the method throws
            // instead of waiting.
            if (launched.ResponseCode != BillingResponseCode.Ok)
            {
                _logger.Warn("The purchase flow did not start: {0}", launched.ResponseCode);
                throw new InAppBillingPurchaseException(PurchaseError.GeneralError);
            }

            // Resumes when OnPurchasesUpdated runs and completes the source.
            var response = await _purchaseResponse.Task;

            switch (response.BillingResult.ResponseCode)
            {
                case BillingResponseCode.Ok:
                    // Picks the purchase whose SKUs contain this product's ID; null when Play
                    // answers Ok with a null list or no matching purchase.
                    var purchase = response.Purchases?.FirstOrDefault(p => p.Skus.Contains(product.Id));
                    return purchase == null ? null : new SubscriptionPurchase(purchase);
                case BillingResponseCode.UserCancelled:
                    return null;
                case BillingResponseCode.ItemAlreadyOwned:
                    // An existing subscription is reported as AlreadyOwned rather than
                    // GeneralError.
                    throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned);
                default:
                    throw new InAppBillingPurchaseException(PurchaseError.GeneralError);
            }
        }

        public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
        {
            // TrySetResult keeps only the first result per source, so further calls change nothing
            // until the next PurchaseAsync; before any flow the source is null and the call does
            // nothing.
            _purchaseResponse?.TrySetResult(new SkuPurchaseResponse { BillingResult = result, Purchases = purchases });
        }

        /// <summary>
        /// The purchase token, which the server checks with Google Play.
        /// </summary>
        public Task<string> GetPurchaseValidationDataAsync(ISubscriptionPurchase purchase)
        {
            // The cast requires a purchase that came from this adapter.
            return Task.FromResult(((SubscriptionPurchase)purchase).SkuPurchase.PurchaseToken);
        }

        /// <summary>
        /// Only a completed purchase can be acknowledged; a pending one is not.
        /// </summary>
        public async Task<bool> AcknowledgePurchaseAsync(ISubscriptionPurchase purchase)
        {
            var skuPurchase = ((SubscriptionPurchase)purchase).SkuPurchase;

            if (skuPurchase.PurchaseState != PurchaseState.Purchased)
            {
                return false;
            }

            // A purchase that is already acknowledged reports success without contacting Play.
            if (skuPurchase.IsAcknowledged)
            {
                return true;
            }

            var client = await GetClientAsync() ?? throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            var result = await client.AcknowledgePurchaseAsync(AcknowledgePurchaseParams.NewBuilder()
                .SetPurchaseToken(skuPurchase.PurchaseToken)
                .Build());

            // A failed acknowledgement returns false rather than throwing.
            return result.ResponseCode == BillingResponseCode.Ok;
        }
    }
}
