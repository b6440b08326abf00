/*
 * Diagnostic check that compares the installed app version against a fixed latest version and,
 * when the app is behind, offers to open its store listing. CheckAsync waits one second, then
 * returns an error result if the installed version is lower and a passed result otherwise.
 * TryFixAsync shows a platform-worded alert and, only if the user confirms, opens the store page
 * through the store adapter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public class AppVersionInspector : IAppVersionInspector
    {
        private readonly IAppStoreAdapter _appStoreAdapter;
        private readonly IAppInfoAdapter _appInfoAdapter;
        private readonly MetroLog.ILogger _logger = MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<AppVersionInspector>();

        public AppVersionInspector(IAppStoreAdapter appStoreAdapter, IAppInfoAdapter appInfoAdapter)
        {
            _appStoreAdapter = appStoreAdapter;
            _appInfoAdapter = appInfoAdapter;
        }

        public async Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            // let other inspectors finish the job (?)
            await Task.Delay(1000);

            // This is a hard-coded comparison target: an installed 1.9.3 yields the error result,
            // while 2.0.0 or higher passes.
            var latestVersion = new Version(2, 0, 0);

            var installedVersion = _appInfoAdapter.FullVersion;

            if (latestVersion > installedVersion)
            {
                return DiagnosticResult.Error($"A new {latestVersion} version is available");
            }

            return DiagnosticResult.Passed();
        }

        public async Task<DiagnosticResult> TryFixAsync(Page page)
        {
            if (await page.DisplayAlert("Storage diagnostics", $"Please install the latest version of Gardaria application from the {(Device.RuntimePlatform == Device.iOS ? "AppStore" : "Google Play")}", $"Open {(Device.RuntimePlatform == Device.iOS ? "AppStore" : "Google Play")}", "Close"))
            {
                await _appStoreAdapter.OpenStoreListingAsync(IAppStoreAdapter.StoreApp.GardaRia);
            }
            // Null is returned whichever button the user picks, so the caller gets no re-evaluated
            // status from this fix.
            return null;
        }
    }
}
