/*
 * Page code-behind that hides the navigation bar before building its XAML-defined content.
 */
using GardaRia.Screens.Shared;
using Xamarin.Forms;

namespace GardaRia.Screens.Errors
{
    public partial class NotSignedUpPageScreen : ContentPage
    {
        public NotSignedUpPageScreen()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
