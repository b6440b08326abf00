/*
 * Reports the first external-app prerequisite that fails as a diagnostic error. Google Play
 * Services availability is checked first, then whether the sharing adapter passed in as the
 * Instagram adapter reports its app as available. The base class receives the app store adapter;
 * this class only overrides the check. Every result is produced synchronously and wrapped in a
 * completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.Widget;
using GardaRia.Adapters;
using GardaRia.Adapters.Diagnostic;
using GardaRia.Adapters.Sharing;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters.Diagnostic
{
    // Preserve the class, constructors and members for linker: it's used by reflection
    [Preserve(AllMembers = true)]
    public class ExternalAppsDiagnosticInspector : ExternalAppsDiagnosticInspectorBase
    {
        private readonly IManualSharingAdapter _instagramAdapter;
        /// <summary>
        /// Falls back to the application context when no activity is current, so the Play Services
        /// query always gets a context.
        /// </summary>
        private Android.Content.Context CurrentContext => Platform.CurrentActivity ?? Application.Context;


        public ExternalAppsDiagnosticInspector(IAppStoreAdapter appStoreAdapter, IManualSharingAdapter instagramAdapter)
            : base(appStoreAdapter)
        {
            _instagramAdapter = instagramAdapter;
        }

        public override Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            var result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CurrentContext);

            // Only the five listed failure codes end the check, and Success or any other code
            // falls through to the Instagram check. ServiceUpdating and
            // ServiceVersionUpdateRequired share one message.
            switch (result)
            {
                case ConnectionResult.ServiceMissing:
                    return Task.FromResult(DiagnosticResult.Error("The Google Play Services package is missing"));

                case ConnectionResult.ServiceVersionUpdateRequired:
                case ConnectionResult.ServiceUpdating:
                    return Task.FromResult(DiagnosticResult.Error("The Google Play Services package need to be updated"));

                case ConnectionResult.ServiceDisabled:
                    return Task.FromResult(DiagnosticResult.Error("The Google Play Services package is disabled"));

                case ConnectionResult.ServiceInvalid:
                    return Task.FromResult(DiagnosticResult.Error("The Google Play Services package status is \"Invalid\""));
            }

            var isInstagramAvailable = _instagramAdapter.IsAppAvailable;

            if (!isInstagramAvailable)
            {
                return Task.FromResult(DiagnosticResult.Error("Instagram app is not installed on the device"));
            }
            
            return Task.FromResult(DiagnosticResult.Passed());
        }
    }
}
