/*
 * Reports whether the device has a network connection, as one diagnostic check. CheckAsync asks
 * the Android ConnectivityManager for the active network and turns its state into a passed or an
 * error DiagnosticResult, returning an already completed task because the work is synchronous.
 */
using Android.Content;
using Android.Net;
using GardaRia.Adapters.Diagnostic;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Essentials;
using ConnectivityManager = Android.Net.ConnectivityManager;

namespace GardaRia.Droid.Adapters.Diagnostic
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ConnectivityDiagnosticInspector : ConnectivityDiagnosticInspectorBase
    {
        private Context Context => Activity ?? Android.App.Application.Context;
        private Activity Activity => Platform.CurrentActivity;

        public ConnectivityDiagnosticInspector()
        {
        }

        public override Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            using (ConnectivityManager connectivityManager = ConnectivityManager.FromContext(Context))
            {
                var networkInfo = connectivityManager.ActiveNetworkInfo;
                // A null ActiveNetworkInfo means there is no default network; a network that is
                // still connecting counts as present.
                var connectionPresent = networkInfo != null && networkInfo.IsConnectedOrConnecting;

                return Task.FromResult(connectionPresent ? DiagnosticResult.Passed() : DiagnosticResult.Error("Internet connections seems to be offline"));
            }
        }
    }
}
