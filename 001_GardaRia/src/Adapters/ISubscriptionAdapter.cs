/*
 * Abstracts in-app purchases as async steps: check that payments are possible, load products by
 * id, list purchases or make one with a payload string, then fetch validation data and acknowledge
 * a purchase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GardaRia.Models.IAP;

namespace GardaRia.Adapters
{
    public interface ISubscriptionAdapter
    {
        Task<bool> GetCanMakePaymentsAsync();

        Task<ISubscriptionProduct[]> GetProductsAsync(string[] productIds);
        Task<IEnumerable<ISubscriptionPurchase>> GetPurchasesAsync();
        Task<ISubscriptionPurchase> PurchaseAsync(ISubscriptionProduct product, string payload);

        Task<string> GetPurchaseValidationDataAsync(ISubscriptionPurchase purchase);
        Task<bool> AcknowledgePurchaseAsync(ISubscriptionPurchase purchase);
    }
}
