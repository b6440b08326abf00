/*
 * Parses a billing period string of exactly three characters, such as P1M, taking the digit at
 * index 1 as the count and the letter at index 2 as the unit. Null or any other length falls back
 * to one month, so P12W gives 1 Month.
 */
using Xamarin.Forms.Internals;
using GardaRia.Models.IAP;

namespace GardaRia.Droid.Models.IAP
{
    [Preserve(AllMembers = true)]
    public class SubscriptionProductPeriod : ISubscriptionProductPeriod
    {
        public SubscriptionProductPeriod(string subscriptionPeriod)
        {
            if (subscriptionPeriod == null || subscriptionPeriod.Length != 3)
            {
                NumberOfUnits = 1;
                Unit = ProductPeriodUnit.Month;
                return;
            }

            //Unit part
            switch (subscriptionPeriod[2])
            {
                case 'D':
                    Unit = ProductPeriodUnit.Day;
                    break;
                case 'W':
                    Unit = ProductPeriodUnit.Week;
                    break;
                case 'M':
                    Unit = ProductPeriodUnit.Month;
                    break;
                case 'Y':
                    Unit = ProductPeriodUnit.Year;
                    break;
                default:
                    Unit = ProductPeriodUnit.Month;
                    break;
            }

            //Number part
            if (int.TryParse(subscriptionPeriod[1].ToString(), out var number))
            {
                NumberOfUnits = number;
            }
            else
            {
                NumberOfUnits = 1;
            }
        }

        public long NumberOfUnits { get; }

        public ProductPeriodUnit Unit { get; }
    }
}
