/*
 * Pairs a cancellable asynchronous check with a fix attempt that receives a Xamarin.Forms page.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public interface IDiagnosticInspectorBase
    {
        Task<DiagnosticResult> CheckAsync(CancellationToken token);
        Task<DiagnosticResult> TryFixAsync(Page page);
    }
}
