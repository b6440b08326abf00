/*
 * A start page without a navigation bar. It calls Init on its view model every time it appears,
 * not only the first time, and expects its BindingContext to be an IntroScreenViewModel.
 */
using Xamarin.Forms;

namespace GardaRia.Screens.Start
{
    public partial class IntroScreen : ContentPage
    {
        IntroScreenViewModel ViewModel => (IntroScreenViewModel)BindingContext;

        public IntroScreen()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.Init();
        }
    }
}
