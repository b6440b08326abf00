using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    /// <summary>
    /// One intro slide: its image and text.
    /// </summary>
    public partial class IntroPageCommonView : ContentView
    {
        public IntroPageCommonView()
        {
            InitializeComponent();
        }
    }
}
