using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace GardaRia.ValueConverters
{
    /// <summary>
    /// True when the enum value is one of the names in the parameter, a comma-separated list such
    /// as "Denied,Disabled,Restricted"; used to show the part of a page that belongs to a mode.
    /// </summary>
    public class EnumViewModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var name = value.ToString();

            return parameter.ToString()
                .Split(',')
                .Any(next => string.Equals(next.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
