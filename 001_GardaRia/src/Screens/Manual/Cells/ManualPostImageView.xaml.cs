/*
 * Sizes the image cell of a manual post from the screen width: wider screens get fixed sizes, and
 * screens of 320 points or less scale to 55 percent of the width.
 */
using GardaRia.Screens.Shared;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    public partial class ManualPostImageView : ManualPostViewBase
    {
        public ManualPostImageView()
        {
            // Creates the XAML-named elements, so it must run before the sizing below touches
            // them.
            InitializeComponent();

            if (DeviceInfoAdapter.ScreenWidthInPoints > 320)
            {
                stackLayoutRoot.Spacing = 30;

                // Container and image become a fixed 240-point square.
                absoluteLayoutImageContainer.WidthRequest = absoluteLayoutImageContainer.MinimumWidthRequest = absoluteLayoutImageContainer.HeightRequest = absoluteLayoutImageContainer.MinimumHeightRequest =
                    cachedImage.WidthRequest = cachedImage.HeightRequest = 240;
                buttonAction.WidthRequest = 180;
            }
            else
            {
                stackLayoutRoot.Spacing = 20;

                // Button, container and image share one square size; a 320-point screen gives 176.
                buttonAction.WidthRequest = absoluteLayoutImageContainer.WidthRequest = absoluteLayoutImageContainer.MinimumWidthRequest = absoluteLayoutImageContainer.HeightRequest =
                    absoluteLayoutImageContainer.MinimumHeightRequest = cachedImage.WidthRequest = cachedImage.HeightRequest = (DeviceInfoAdapter.ScreenWidthInPoints * 0.55);
            }
        }
    }
}
