using System;
using System.Globalization;
using Xamarin.Forms;

namespace GardaRia.ValueConverters
{
    /// <summary>
    /// Gives True for a true value and False for anything else.
    /// </summary>
    public class BooleanTemplatedConverter<T> : IValueConverter
    {
        public T True { get; set; }
        public T False { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? True : False;
        }

        /// <summary>
        /// One-way only: ConvertBack always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
