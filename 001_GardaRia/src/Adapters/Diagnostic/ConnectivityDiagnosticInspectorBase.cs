/*
 * Shared base for connectivity checks. Subclasses supply CheckAsync, while TryFixAsync repairs
 * nothing and only shows advice about keeping WiFi or mobile data on so push notifications can
 * arrive.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public abstract class ConnectivityDiagnosticInspectorBase : IConnectivityDiagnosticInspector
    {
        public abstract Task<DiagnosticResult> CheckAsync(CancellationToken token);

        public Task<DiagnosticResult> TryFixAsync(Page page)
        {
            page.DisplayAlert("Connectivity"
                              , @"If you don't have a data plan make sure that you are keeping WiFi on because push notifications can be received only if the device has Internet connection." 
                              + @"If the device was offline on time when push notifications should be received, they (push notifications) appear once the device connects to the Internet."
                              , "OK");
            // The alert is not awaited, so this completes at once with a null result while the
            // dialog may still be open.
            return Task.FromResult(default(DiagnosticResult));
        }
    }
}
