using System;
using Android.OS;
using Android.Util;
using GardaRia.Adapters;

namespace GardaRia.Droid.Adapters
{
    /// <summary>
    /// Sizes come from the display metrics and the system bar dimensions, in points (dp).
    /// OSInfo's Version holds the API level, its name the Android release.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class DeviceInfoAdapter : IDeviceInfoAdapter
    {
        private Android.Content.Res.Resources Resources => Android.App.Application.Context.Resources;
        private DisplayMetrics Metrics => Resources.DisplayMetrics;

        public float ScreenWidthInPoints => Metrics.WidthPixels / Metrics.Density;

        public float StatusBarHeightInPoints => GetSystemDimension("status_bar_height");

        public float SoftButtonsBarHeightInPoints => GetSystemDimension("navigation_bar_height");

        public float SoftButtonsBarWidthInPoints => GetSystemDimension("navigation_bar_width");

        /// <summary>
        /// Only iOS has safe-area insets.
        /// </summary>
        public Thickness<float> SafeAreaInsets => default;

        public DeviceOrientation Orientation => Metrics.WidthPixels > Metrics.HeightPixels ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;

        public DeviceInfo DeviceInfo => new DeviceInfo(Build.Manufacturer, Build.Model, Build.Device);

        public OSInfo OSInfo => new OSInfo(new Version((int)Build.VERSION.SdkInt, 0), Build.VERSION.Release);

        private float GetSystemDimension(string name)
        {
            var id = Resources.GetIdentifier(name, "dimen", "android");
            return id > 0 ? Resources.GetDimensionPixelSize(id) / Metrics.Density : 0;
        }
    }
}
