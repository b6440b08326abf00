/*
 * Builds a start page with no navigation bar, and removes the Apple and Facebook buttons from its
 * layout when the view model reports them unavailable.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.Start
{
    public partial class PriceDisclosureScreen : ContentPage
    {
        /// <summary>
        /// A BindingContext of another type throws InvalidCastException here.
        /// </summary>
        PriceDisclosureScreenViewModel ViewModel =>
            (PriceDisclosureScreenViewModel)BindingContext;

        public PriceDisclosureScreen()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // This runs after InitializeComponent, which creates the named buttons and layout.
            if (!ViewModel.IsAppleSignInAvailable)
            {
                stackLayoutContent.Children.Remove(appleButton);
            }

            if (!ViewModel.IsFacebookLoginAvailable)
            {
                stackLayoutContent.Children.Remove(facebookButton);
            }
        }
    }
}
