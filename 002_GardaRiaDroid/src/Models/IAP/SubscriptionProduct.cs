/*
 * Adapts a Play Billing SkuDetails subscription to ISubscriptionProduct, reading each value from
 * the wrapped details on every access.
 */
using System;
using Android.BillingClient.Api;
using GardaRia.Models.IAP;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Models.IAP
{
    [Preserve(AllMembers = true)]
    public class SubscriptionProduct : ISubscriptionProduct
    {
        public SubscriptionProduct(SkuDetails skuProduct)
        {
            SKProduct = skuProduct ?? throw new ArgumentNullException(nameof(skuProduct));
        }

        public SkuDetails SKProduct { get; }

        public bool IsInvalid => false;

        public string Id => SKProduct.Sku;

        public string LocalizedPrice => SKProduct.Price;

        public string Name => SKProduct.Title;

        public string Description => SKProduct.Description;

        /// <summary>
        /// Null unless the SKU has a free trial or an introductory price period, which shields
        /// SubscriptionProductDiscount, whose getters throw when both are missing.
        /// </summary>
        public ISubscriptionProductDiscount IntroductoryPrice => SKProduct.FreeTrialPeriod == null && SKProduct.IntroductoryPricePeriod == null ? (ISubscriptionProductDiscount)null : (ISubscriptionProductDiscount)new SubscriptionProductDiscount(SKProduct);

        /// <summary>
        /// A new period object is parsed from the period string on every read.
        /// </summary>
        public ISubscriptionProductPeriod SubscriptionPeriod => new SubscriptionProductPeriod(SKProduct.SubscriptionPeriod);
    }
}
