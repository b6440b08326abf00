/*
 * Code-behind for an AbsoluteLayout declared in XAML; the constructor builds the declared
 * children.
 */
using GardaRia.Screens.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GardaRia.Screens.Manual.Cells
{
    public partial class DownloadIndicatorSimplifiedView : AbsoluteLayout
    {
        public DownloadIndicatorSimplifiedView()
        {
            InitializeComponent();
        }
    }
}
