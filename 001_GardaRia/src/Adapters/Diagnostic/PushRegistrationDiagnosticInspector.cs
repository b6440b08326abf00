/*
 * Registration check whose CheckAsync always returns an error result. TryFixAsync reruns that
 * check inside a thread-pool task and shows its message in an alert.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public class PushRegistrationDiagnosticInspector : IPushRegistrationDiagnosticInspector
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<PushRegistrationDiagnosticInspector>();

        public PushRegistrationDiagnosticInspector()
        {
        }

        public Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            return Task.FromResult(DiagnosticResult.Error("Not implemented"));
        }

        public async Task<DiagnosticResult> TryFixAsync(Page page)
        {
            DiagnosticResult rvalue = null;
            // CheckAsync runs inside Task.Run, and its result is captured through the closure
            // variable before the alert step.
            await Task.Run(async () =>
            {
                rvalue = await CheckAsync(CancellationToken.None);
                
            });

            if (rvalue != DiagnosticResult.Passed())
            {
                await page.DisplayAlert("Push registration", rvalue.Message, "OK");
            }

            // The fix returns the re-evaluated result, whereas the other inspectors' fixes here
            // return null.
            return rvalue;
        }
    }
}
