/*
 * Negates booleans in both directions for XAML bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GardaRia.ValueConverters
{
    /// <summary>
    /// Turns true into false and back, in both directions.
    /// </summary>
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool value counts as false and so comes out as true; ConvertBack uses
            // the same rule.
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
