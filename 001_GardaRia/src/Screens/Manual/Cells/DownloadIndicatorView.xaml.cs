/*
 * Code-behind for an AbsoluteLayout whose content comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadIndicatorView : AbsoluteLayout
    {
        public DownloadIndicatorView()
        {
            // Builds the XAML-declared children; XAML-named fields stay null until this runs.
            InitializeComponent();

        }
    }
}
