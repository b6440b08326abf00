/*
 * Sizes a text post cell once, at construction, from the screen width.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    public partial class ManualPostTextView : ManualPostViewBase
    {
        public ManualPostTextView()
        {
            // This must run first, because it creates the named layout elements that are sized
            // below.
            InitializeComponent();

            if (DeviceInfoAdapter.ScreenWidthInPoints > 320) 
            {
                stackLayoutRoot.Spacing = 30;
                stackLayoutTextContainer.WidthRequest = 240;
                buttonAction.WidthRequest = 180;
            }
            else 
            {
                stackLayoutRoot.Spacing = 20;
                // The container takes 55% of the screen width, so a 320-point screen gives 176.
                // The button's width is left unchanged here.
                stackLayoutTextContainer.WidthRequest = DeviceInfoAdapter.ScreenWidthInPoints * 0.55;
            }
        }
    }
}
