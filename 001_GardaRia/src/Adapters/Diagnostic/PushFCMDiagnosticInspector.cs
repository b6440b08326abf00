/*
 * Checks whether the push notification adapter can supply a registration token and logs the
 * outcome. A missing token is reported as an error. TryFixAsync repairs nothing and only shows
 * advice about keeping an internet connection.
 */
using System.Threading;
using System.Threading.Tasks;
using MetroLog;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public class PushFCMDiagnosticInspector : IPushFCMDiagnosticInspector
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<PushFCMDiagnosticInspector>();

        private readonly IPushNotificationAdapter _pushNotificationAdapter;

        public PushFCMDiagnosticInspector(IPushNotificationAdapter pushNotificationAdapter)
        {
            _pushNotificationAdapter = pushNotificationAdapter;
        }

        public async Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            // Null and empty strings are treated alike as a missing token.
            var isPushTokenEmpty = string.IsNullOrEmpty(await _pushNotificationAdapter.GetPushKeyAsync());
            if (isPushTokenEmpty)
            {
                _logger.Error("Push key is empty!");
            }
            else
            {
                _logger.Debug("Push key is not empty");
            }
            return isPushTokenEmpty ? DiagnosticResult.Error("FCM cannot obtain a token") : DiagnosticResult.Passed();
        }

        public Task<DiagnosticResult> TryFixAsync(Page page)
        {
            page.DisplayAlert("Push messages"
                              , "If you don't have a data plan make sure that you are keeping WiFi on because push notifications can be received only if the device has Internet connection."
                              , "OK");
            // DisplayAlert is not awaited, so the null result returns before the user dismisses
            // the dialog.
            return Task.FromResult(default(DiagnosticResult));
        }
    }
}
