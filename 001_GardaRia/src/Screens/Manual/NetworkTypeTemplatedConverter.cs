/*
 * Binding converter that returns one of two settable values of any type T: the Instagram value for
 * NetworkType.Instagram, the Facebook value otherwise.
 */
using GardaRia.Models.API;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GardaRia.Screens.Manual
{
    public class NetworkTypeTemplatedConverter<T> : IValueConverter
    {
        public T Instagram { get; set; }
        public T Facebook { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, values that are not a NetworkType, and every other enum member fall through to
            // Facebook.
            if (value is NetworkType networkType && networkType == NetworkType.Instagram)
                return Instagram;

            return Facebook;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
