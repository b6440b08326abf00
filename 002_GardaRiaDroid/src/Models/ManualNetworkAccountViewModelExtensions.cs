using GardaRia.Screens.Manual;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Models
{
    [Preserve(AllMembers = true)]
    public static class ManualNetworkAccountViewModelExtensions
    {
        /// <summary>
        /// Every network type gets the info drawable.
        /// </summary>
        public static int GetNetworkTypeResId(this ManualNetworkAccountViewModel vm)
        {
            return Resource.Drawable.info;
        }
    }
}
