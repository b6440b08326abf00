/*
 * Builds the XAML layout, then sets the text container's width from the device's screen width.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Manual.Cells
{
    public partial class ManualPostAlreadyPostedTextView : ManualPostViewBase
    {
        public ManualPostAlreadyPostedTextView() {
            // Must run first, because the XAML-named container is only assigned here.
            InitializeComponent();

            // 240 on screens wider than 320 points, otherwise 55 % of screen width
            if ( DeviceInfoAdapter.ScreenWidthInPoints > 320.0) {
                stackLayoutTextContainer.WidthRequest = 240.0;
            } else {
                // A screen of exactly 320 points lands here and gets 320 × 0.55 = 176.
                stackLayoutTextContainer.WidthRequest = DeviceInfoAdapter.ScreenWidthInPoints 
                                                                 * 0.55;
            }

        }
    }
}
