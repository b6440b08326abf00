/*
 * Compiled XAML code-behind: a ManualPostViewBase subclass whose layout comes entirely from its
 * markup.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualPostAlreadyPostedImageView : ManualPostViewBase
    {
        public ManualPostAlreadyPostedImageView()
        {
            // Builds the markup's elements; named XAML fields stay null until this runs.
            InitializeComponent();
        }
    }
}
