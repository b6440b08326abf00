/*
 * Shows the progress of one diagnostic item. It subscribes to the bound view model's
 * PropertyChanged event, and whenever the binding context or the Result property changes it shows
 * either a spinner, a check image, an exclamation image or an empty image.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace GardaRia.Screens.Diagnostic {
    public partial class DiagnosticCellView : ContentView {


        DiagnosticItemViewModel ViewModel { get; set; }

        public DiagnosticCellView() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {

            // Unsubscribing from the previous view model first stops a reused cell from reacting
            // to an item it no longer shows.
            if (ViewModel != null) {
                ViewModel.PropertyChanged -= Handle_ViewModel_PropertyChanged;
            }

            // BindingContext must be a DiagnosticItemViewModel, or null for a detached cell; any
            // other type fails here.
            ViewModel = (DiagnosticItemViewModel)BindingContext;
            if (ViewModel != null) {
                ViewModel.PropertyChanged += Handle_ViewModel_PropertyChanged;

                // Applies the current state at once, because no change event fires for a value
                // that is already set.
                UpdateStatus();
            }
            base.OnBindingContextChanged();
        }

        void Handle_ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "Result"){
                UpdateStatus();
            }
        }

        void UpdateStatus() {
            // A null Result means the check is still pending, so only the spinner is shown.
            if (ViewModel.Result == null) {
                imageStatus.IsVisible = false;
                imageStatus.Source = null;
                activityIndicator.IsVisible = true;

            } else if (ViewModel.Result.IsOk) {
                activityIndicator.IsVisible = false;
                imageStatus.Source = new FileImageSource() {File="img_circle_check.png"};
                imageStatus.IsVisible = true;

            } else if (ViewModel.Result.IsFailed) {
                activityIndicator.IsVisible = false;
                imageStatus.Source = new FileImageSource() { File = "img_circle_exclamation.png" };
                imageStatus.IsVisible = true;

            } else {
                // A result that is neither ok nor failed leaves the image visible but with no
                // source.
                activityIndicator.IsVisible = false;
                imageStatus.Source = null;
                imageStatus.IsVisible = true;
            }
        }

    }
}
