/*
 * Subscription flow for a named app store: check payment ability, load products, find an existing
 * purchase by product id, buy a product, then validate a purchase as a bool with a string,
 * alongside a Subscribed event.
 */
using System;
using System.Threading.Tasks;
using GardaRia.Models.API;
using GardaRia.Models.IAP;

namespace GardaRia.Services.IAP
{
    public interface ISubscriptionsService
    {
        event EventHandler<EventArgs> Subscribed;

        string AppStoreName { get; }

        Task<bool> GetCanMakePaymentsAsync();
        Task<ISubscriptionProduct[]> GetProductsAsync();
        Task<ISubscriptionPurchase> GetExistingPurchaseAsync(string productId);

        Task<ISubscriptionPurchase> PurchaseItemAsync(ISubscriptionProduct product);

        Task<ApiClientResponse<bool, string>> ValidatePurchaseAsync(ISubscriptionPurchase purchase);
    }
}
