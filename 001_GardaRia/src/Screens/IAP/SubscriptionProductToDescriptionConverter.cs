/*
 * Turns an ISubscriptionProduct into the FormattedString shown on the purchase screen: a heading,
 * a short pitch, then either the price per period in large type or, when an introductory price
 * exists, a trial line followed by the regular price. Input that is not a product yields null, and
 * converting back yields null.
 */
using System;
using System.Globalization;
using GardaRia.Models.IAP;
using Xamarin.Forms;

namespace GardaRia.Screens.IAP
{
    public class SubscriptionProductToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var product = value as ISubscriptionProduct;
            if (product == null)
            {
                return null;
            }

            // Line breaks are separate Environment.NewLine spans between the sized text spans.
            var fs = new FormattedString();

            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = "Subscribe to GardaRia", FontSize = 18 });
            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = "Purchasing a GardaRia Subscription gives you full access to all the time saving features of GardaRia", FontSize = 14 });
            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = Environment.NewLine });

            // Without an introductory price the price alone is shown at size 50; for example,
            // LocalizedPrice "$4.99" with a one-month period gives "$4.99/mo".
            if (product.IntroductoryPrice == null)
            {
                fs.Spans.Add(new Span { Text = $"{product.LocalizedPrice}/{GetPeriodShortDescription(product.SubscriptionPeriod)}", FontSize = 50 });
            }
            else
            {
                // With an introductory period of 1 Week this reads "GardaRia offers a 1 week trial
                // to the full feature rich account!".
                fs.Spans.Add(new Span
                {
                    Text = $"GardaRia offers a {GetPeriodLongDescription(product.IntroductoryPrice.SubscriptionPeriod)} trial to the full feature rich account!",
                    FontSize = 24
                });
                fs.Spans.Add(new Span { Text = Environment.NewLine });
                fs.Spans.Add(new Span { Text = $"Then {product.LocalizedPrice}/{GetPeriodShortDescription(product.SubscriptionPeriod)}", FontSize = 24 });
                fs.Spans.Add(new Span { Text = Environment.NewLine });
            }

            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = $"Monthly AutoRenew Subscription to GardaRia", FontSize = 14 });

            return fs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Joins the unit count and a singular unit name, so 3 days gives "3 day". A null period
        /// falls back to "2 week", and a unit outside the four cases throws NotSupportedException
        /// out of Convert.
        /// </summary>
        private string GetPeriodLongDescription(ISubscriptionProductPeriod period)
        {
            if (period == null)
            {
                return "2 week";
            }

            string unit;
            switch (period.Unit)
            {
                case ProductPeriodUnit.Day:
                    unit = "day";
                    break;
                case ProductPeriodUnit.Week:
                    unit = "week";
                    break;
                case ProductPeriodUnit.Month:
                    unit = "month";
                    break;
                case ProductPeriodUnit.Year:
                    unit = "year";
                    break;
                default: throw new NotSupportedException($"Period {period.Unit} is not supported");
            }

            return period.NumberOfUnits + " " + unit;
        }

        /// <summary>
        /// Gives only the unit, without the count, so a 3-month period still prints "mo"; a null
        /// period also gives "mo".
        /// </summary>
        private string GetPeriodShortDescription(ISubscriptionProductPeriod period)
        {
            if (period == null)
            {
                return "mo";
            }

            switch (period.Unit)
            {
                case ProductPeriodUnit.Day:
                    return "day";
                case ProductPeriodUnit.Week:
                    return "week";
                case ProductPeriodUnit.Month:
                    return "mo";
                case ProductPeriodUnit.Year:
                    return "year";
                default: throw new NotSupportedException($"Period {period.Unit} is not supported");
            }
        }
    }
}
