/*
 * Adapts a Play Billing Purchase to ISubscriptionPurchase by mapping its state, product and time
 * to the app's types, and defines SkuPurchaseResponse to carry a billing result together with its
 * purchase list. Values are read from the wrapped purchase on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.BillingClient.Api;
using GardaRia.Models.IAP;
using MetroLog;
using Xamarin.Forms.Internals;
using PurchaseState = Android.BillingClient.Api.PurchaseState;

namespace GardaRia.Droid.Models.IAP
{
    [Preserve(AllMembers = true)]
    public class SubscriptionPurchase : ISubscriptionPurchase
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<SubscriptionPurchase>();

        public SubscriptionPurchase(Purchase skuPurchase)
        {
            SkuPurchase = skuPurchase ?? throw new ArgumentNullException(nameof(skuPurchase));
        }

        public Purchase SkuPurchase { get; }

        public string Id => SkuPurchase.OrderId;

        public GardaRia.Models.IAP.PurchaseState State
        {
            get
            {
                var purchaseState = SkuPurchase.PurchaseState;
                // Only Purchased and Pending have app equivalents; any other state maps to
                // Unknown.
                switch (purchaseState)
                {
                    case PurchaseState.Purchased:
                        return GardaRia.Models.IAP.PurchaseState.Purchased;
                    case PurchaseState.Pending:
                        return GardaRia.Models.IAP.PurchaseState.PaymentPending;
                    default:
                        return GardaRia.Models.IAP.PurchaseState.Unknown;
                }
            }
        }

        public string ProductId
        {
            get
            {
                // A purchase can list several SKUs. A null or empty list is logged and yields
                // null, and with more than one SKU the first is used after a warning.
                var skus = SkuPurchase.Skus;
                if (skus == null)
                {
                    _logger.Error("SkuPurchase.Skus is null", null);
                    return null;
                }
                
                if (!skus.Any())
                {
                    _logger.Error("SkuPurchase.Skus is empty", null);
                    return null;
                }
                
                if (skus.Count > 1)
                {
                    _logger.Warn("SkuPurchase.Skus contains multiple elements: {0}", string.Join(", ", skus));
                }

                return skus.First();
            }
        }

        /// <summary>
        /// The Unix epoch in UTC, the origin that PurchaseTime counts from.
        /// </summary>
        private static readonly DateTime Epoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// PurchaseTime is in milliseconds since the epoch; for example, 86,400,000 gives
        /// 1970-01-02 00:00 UTC.
        /// </summary>
        public DateTime TransactionDateUtc => Epoc + TimeSpan.FromMilliseconds(SkuPurchase.PurchaseTime);
    }

    [Preserve(AllMembers = true)]
    public class SkuPurchaseResponse
    {
        public BillingResult BillingResult { get; set; }

        public IList<Purchase> Purchases { get; set; }
    }
}
