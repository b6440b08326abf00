using GardaRia.Models.API;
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
            switch (vm.Type)
            {
                default:
                    return Resource.Drawable.info;
            }
        }
    }
}
