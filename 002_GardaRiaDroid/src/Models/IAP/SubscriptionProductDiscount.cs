/*
 * Describes a subscription's introductory offer from SkuDetails, giving a free trial precedence
 * over a paid introductory period. PaymentMode, SubscriptionPeriod and Type all check
 * FreeTrialPeriod first and then IntroductoryPricePeriod. They throw InvalidOperationException
 * when both are null, a case SubscriptionProduct.IntroductoryPrice avoids by returning null
 * instead of creating this object.
 */
using System;
using Android.BillingClient.Api;
using GardaRia.Models.IAP;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Models.IAP
{
    [Preserve(AllMembers = true)]
    public class SubscriptionProductDiscount : ISubscriptionProductDiscount
    {

        public SubscriptionProductDiscount(SkuDetails skuProduct)
        {
            SKProduct = skuProduct ?? throw new ArgumentNullException(nameof(skuProduct));
        }

        public SkuDetails SKProduct { get; }

        public string Id => SKProduct.Sku;

        /// <summary>
        /// The number of billing cycles the introductory price applies to, as reported by the
        /// billing library.
        /// </summary>
        public long NumberOfPeriods => SKProduct.IntroductoryPriceCycles;

        public ProductDiscountPaymentMode PaymentMode
        {
            get
            {
                if (SKProduct.FreeTrialPeriod != null)
                {
                    return ProductDiscountPaymentMode.FreeTrial;
                }

                if (SKProduct.IntroductoryPricePeriod != null)
                {
                    return ProductDiscountPaymentMode.PayAsYouGo;
                }

                throw new InvalidOperationException($"{nameof(PaymentMode)} cannot be resolved since both {nameof(SkuDetails.FreeTrialPeriod)} and {nameof(SkuDetails.IntroductoryPricePeriod)} are null");
            }
        }

        /// <summary>
        /// The billing library reports amounts in micros; for example, 990000 micros divided by
        /// 1,000,000 gives a price of 0.99.
        /// </summary>
        public decimal Price => SKProduct.IntroductoryPriceAmountMicros / (decimal)1_000_000;

        /// <summary>
        /// Localized string already formatted with currency by the billing library.
        /// </summary>
        public string LocalizedPrice => SKProduct.IntroductoryPrice;

        public ISubscriptionProductPeriod SubscriptionPeriod
        {
            get
            {
                if (SKProduct.FreeTrialPeriod != null)
                {
                    // When both periods are set, the free trial length wins, which matches
                    // PaymentMode.
                    return new SubscriptionProductPeriod(SKProduct.FreeTrialPeriod);
                }

                if (SKProduct.IntroductoryPricePeriod != null)
                {
                    return new SubscriptionProductPeriod(SKProduct.IntroductoryPricePeriod);
                }

                throw new InvalidOperationException($"{nameof(SubscriptionPeriod)} cannot be resolved since both {nameof(SkuDetails.FreeTrialPeriod)} and {nameof(SkuDetails.IntroductoryPricePeriod)} are null");
            }
        }

        public ProductDiscountType Type
        {
            get
            {
                // Both branches report Introductory; the checks only decide whether an offer
                // exists at all.
                if (SKProduct.FreeTrialPeriod != null)
                {
                    return ProductDiscountType.Introductory;
                }

                if (SKProduct.IntroductoryPricePeriod != null)
                {
                    return ProductDiscountType.Introductory;
                }

                throw new InvalidOperationException($"{nameof(Type)} cannot be resolved since both {nameof(SkuDetails.FreeTrialPeriod)} and {nameof(SkuDetails.IntroductoryPricePeriod)} are null");
            }
        }
    }
}
