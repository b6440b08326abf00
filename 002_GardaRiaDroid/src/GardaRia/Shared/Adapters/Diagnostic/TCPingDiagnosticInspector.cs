/*
 * Diagnoses reachability by opening a blocking IPv4 TCP connection to the configured host on port
 * 80 and closing it at once. Host must be set before CheckAsync is called. TryFixAsync only shows
 * connectivity advice.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters.Diagnostic;
using MetroLog;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Shared.Adapters.Diagnostic
{
    // Preserve the class, constructors and members for linker: it's used by reflection
    [Preserve(AllMembers = true)]
    public class TCPingDiagnosticInspector : ITCPingDiagnosticInspector
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<TCPingDiagnosticInspector>();

        public string Host { get; set; }

        public Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            if (Host == null)
            {
                throw new InvalidOperationException("Host must be set before calling CheckAsync");
            }

            try
            {
                using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Blocking = true;
                // Connect takes a host name or address string and blocks until it connects or
                // fails. Any exception, such as a failed resolution or a refused connection,
                // becomes an Error result.
                socket.Connect(Host, 80);

                socket.Close();

                return Task.FromResult(DiagnosticResult.Passed());
            }
            catch (Exception ex)
            {
                _logger.Warn($"Cannot connect to {Host} via sockets", ex);

                return Task.FromResult(DiagnosticResult.Error($"Cannot establish a TCP connection to \"{Host}\""));
            }
        }

        public Task<DiagnosticResult> TryFixAsync(Page page)
        {
            page.DisplayAlert("TCP diagnostics", "If you don't have a data plan make sure that you are" +
                " keeping WiFi on because the GardaRia app requires the device connected to the Internet.", "OK");

            // Null tells the caller that the alert produced no new result; the alert itself is not
            // awaited.
            return Task.FromResult<DiagnosticResult>(null);
        }
    }
}
