/*
 * Base for checks that a third-party app is installed. Subclasses implement CheckAsync, and
 * TryFixAsync offers to open the Instagram store listing through the store adapter.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public abstract class ExternalAppsDiagnosticInspectorBase : IExternalAppsDiagnosticInspector
    {
        private readonly IAppStoreAdapter _appStoreAdapter;

        protected ExternalAppsDiagnosticInspectorBase(IAppStoreAdapter appStoreAdapter)
        {
            _appStoreAdapter = appStoreAdapter;
        }

        public abstract Task<DiagnosticResult> CheckAsync(CancellationToken token);

        public async Task<DiagnosticResult> TryFixAsync(Page page)
        {
            if (await page.DisplayAlert("Install the Instagram app", "Instagram app is not installed. Go to the App Store and install it.", "Open App Store", "Cancel"))
            {
                await _appStoreAdapter.OpenStoreListingAsync(IAppStoreAdapter.StoreApp.Instagram);
            }
            // Null is returned whether or not the user opened the store, so no new result is
            // reported.
            return null;
        }
    }
}
