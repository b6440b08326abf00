/*
 * Checks whether Android lets the app post notifications and turns the answer into a passed or
 * error diagnostic result.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using GardaRia.Adapters;
using GardaRia.Adapters.Diagnostic;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Adapters.Diagnostic
{
  [Preserve(AllMembers = true)]
  public class PushPermissionsDiagnosticInspector : PushPermissionsDiagnosticInspectorBase
  {
    private Android.App.Activity Activity
    {
      get
      {
        // Looked up on each access rather than cached, so every check uses the activity current at
        // that moment.
        return Xamarin.Essentials.Platform.CurrentActivity;
      }
    }

    public PushPermissionsDiagnosticInspector(IDeviceInfoAdapter deviceInfoAdapter,
      IWebBrowserAdapter webBrowserAdapter) : base(deviceInfoAdapter, webBrowserAdapter)
    {}

    public override Task<DiagnosticResult> CheckAsync(CancellationToken token)
    {
      var notifications = AndroidX.Core.App.NotificationManagerCompat.From(this.Activity);

      // Completes synchronously, and the cancellation token is never read.
      return Task.FromResult(notifications.AreNotificationsEnabled()
        ? DiagnosticResult.Passed()
        : DiagnosticResult.Error("The app is not allowed to show notifications"));
    }
  }
}
