/*
 * Code-behind for a XAML content view; the constructor builds the view from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual.Cells
{
    public partial class ManualPostLabelHistoryView : ContentView
    {
        public ManualPostLabelHistoryView()
        {
            InitializeComponent();
        }
    }
}
