/*
 * Xamarin.Forms content view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Manual
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualPostsErrorView : Xamarin.Forms.ContentView
    {
        public ManualPostsErrorView()
        {
            // Loads the XAML-declared children into this view.
            InitializeComponent();
        }
    }
}
