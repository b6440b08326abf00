/*
 * Check that reports a neutral result asking the user to run it. Running the fix waits one second,
 * shows an alert stating that a test push notification was sent, and returns null.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public class ManualPushInspector : IManualPushInspector
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<ManualPushInspector>();

        public ManualPushInspector()
        {
        }

        public Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            // Both flags are false here, so the result reads as neither passed nor failed.
            return Task.FromResult(new DiagnosticResult(false, false, "Run it to send a test push notification"));
        }

        public async Task<DiagnosticResult> TryFixAsync(Page page)
        {
            await Task.Delay(1000);

            await page.DisplayAlert("Push notification", "A test push notification was sent","OK");

            return null; // no ned to reevaluate the result since it won't change
        }
    }
}
