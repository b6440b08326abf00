/*
 * Shows a list of diagnostic checks, each wrapped in a DiagnosticItemViewModel that runs its
 * inspector off the calling thread and publishes the outcome so bound views refresh. The page
 * starts the screen view model when it appears and stops it when it disappears, with both calls
 * posted to the main thread. Tapping a failed item while no run is in progress asks that item's
 * inspector to try a fix, and passes the page so the inspector can show UI.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GardaRia.Helpers;
using System.Threading.Tasks;

namespace GardaRia.Screens.Diagnostic
{
    public sealed class DiagnosticItemViewModel : ViewModelBase
    {
        readonly Adapters.Diagnostic.IDiagnosticInspectorBase _inspector;
        /// <summary>
        /// Writing this field directly raises no change notification, so bound views only update
        /// when the Result property is set.
        /// </summary>
        public Adapters.Diagnostic.DiagnosticResult _result;

        public string Title { get; }

        public DiagnosticItemViewModel(Adapters.Diagnostic.IDiagnosticInspectorBase inspector, string title)
        {
            this._inspector = inspector ?? throw new System.ArgumentNullException(nameof(inspector));
            this.Title = title;
        }

        public Adapters.Diagnostic.DiagnosticResult Result
        {
            get { return this._result; }
            set
            {
                this._result = value;
                this.RaisePropertyChanged(nameof(Result));
                // Description is derived from Result, so it must be re-notified as well, or bound
                // labels would keep the old text.
                this.RaisePropertyChanged(nameof(this.Description));
            }
        }

        public string Description
        {
            // A null result means the item has not been checked yet, either before its first run
            // or after Reset.
            get { return this.Result == null ? " . . . " : this.Result.Message; }
        }

        public async Task<Adapters.Diagnostic.DiagnosticResult> CheckAsync(System.Threading.CancellationToken cancellation)
        {
            this.IsBusy = true;
            Adapters.Diagnostic.DiagnosticResult result = null;
            // The lambda captures the inspector's result into the local so it can be stored after
            // the background task finishes.
            await Task.Run(async () => result = await this._inspector.CheckAsync(cancellation));
            this.IsBusy = false;
            // Assigning through the property raises both notifications, and the same value is
            // returned to the caller.
            return this.Result = result;
        }

        public async Task TryFixAsync(Page page)
        {
            var newResult = await this._inspector.TryFixAsync(page);
            // A null result from the fix attempt leaves the earlier result showing.
            if (newResult != null)
            {
                this.Result = newResult;
            }
        }

        public void Reset()
        {
            this.Result = null;
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosticScreen : ContentPage
    {
        DiagnosticScreenViewModel ViewModel => (DiagnosticScreenViewModel)this.BindingContext;

        public DiagnosticScreen()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.ViewModel.StartAsync();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.ViewModel.StopAsync();
            });
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, and this check
            // ignores that second call.
            if (e.SelectedItem == null) return;

            var diag = (DiagnosticItemViewModel)e.SelectedItem;
            ((ListView)sender).SelectedItem = null;

            // A fix starts only between runs, and only for a checked item whose result is not OK.
            if (this.ViewModel.IsDiagnosticRunning == false && diag.Result?.IsOk == false)
            {
                // User selected an error to fix
                diag.TryFixAsync(this).DiscardTask();
            }
        }
    }
}
