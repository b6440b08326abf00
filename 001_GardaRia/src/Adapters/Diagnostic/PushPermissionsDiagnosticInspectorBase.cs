/*
 * Base for push permission checks. Subclasses supply CheckAsync, while TryFixAsync opens a help
 * page chosen by platform and, on Android, by the major OS version.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GardaRia.Adapters.Diagnostic
{
    public abstract class PushPermissionsDiagnosticInspectorBase : IPushPermissionsDiagnosticInspector
    {
        private readonly IDeviceInfoAdapter _deviceInfoAdapter;
        private readonly IWebBrowserAdapter _browserAdapter;

        public abstract Task<DiagnosticResult> CheckAsync(CancellationToken token);

        protected PushPermissionsDiagnosticInspectorBase(IDeviceInfoAdapter deviceInfoAdapter, IWebBrowserAdapter webBrowserAdapter)
        {
            _deviceInfoAdapter = deviceInfoAdapter;
            _browserAdapter = webBrowserAdapter;
        }

        public Task<DiagnosticResult> TryFixAsync(Page page)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Android is split on a major version of 26: a reported major version of 26 or
                // higher opens the first page, and anything lower opens the second.
                if (_deviceInfoAdapter.OSInfo.Version.Major >= 26) // API level 26
                {
                    _browserAdapter.OpenUrlAsync("https://help.example/push-permissions#file-android-8-md");
                }
                else
                {
                    _browserAdapter.OpenUrlAsync("https://help.example/push-permissions#file-android-md");
                }
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                _browserAdapter.OpenUrlAsync("https://help.example/push-permissions#file-ios-md");
            }

            // OpenUrlAsync is not awaited, and platforms other than Android and iOS open nothing.
            // The result is always null.
            return Task.FromResult(default(DiagnosticResult));
        }
    }
}
