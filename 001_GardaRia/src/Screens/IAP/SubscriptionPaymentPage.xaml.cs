/*
 * Page that hands an optional Apple product id to its view model and starts the view model's
 * initialization without awaiting it each time the binding context changes.
 */
using GardaRia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GardaRia.Screens.IAP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPaymentPage : ContentPage
    {
        private SubscriptionPaymentViewModel ViewModel => BindingContext as SubscriptionPaymentViewModel;

        public SubscriptionPaymentPage(string appleProductId = null)
        {
            InitializeComponent();
            // This must follow InitializeComponent because ViewModel reads BindingContext, and the
            // `as` cast yields null for any other context type.
            ViewModel.DesiredAppleProductId = appleProductId;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ViewModel.InitializeAsync().DiscardTask();
        }
    }
}
