using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    [XamlFilePath("Screens/Manual/Cells/ManualPostLabelHistoryView.xaml")]
    public partial class ManualPostLabelHistoryView : ContentView
    {
        public ManualPostLabelHistoryView()
        {
            // Builds the HISTORY label from the XAML; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
