/*
 * Diagnoses name resolution by resolving each configured host with the system DNS resolver and
 * failing on the first host that yields no address. Hosts must be assigned before CheckAsync is
 * called. TryFixAsync only shows connectivity advice.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GardaRia.Adapters.Diagnostic;
using MetroLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GardaRia.Shared.Adapters.Diagnostic
{
    // Preserve the class, constructors and members for linker: it's used by reflection
    [Preserve(AllMembers = true)]
    public class DnsDiagnosticInspector : IDnsDiagnosticInspector
    {
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<DnsDiagnosticInspector>();


        public string[] Hosts { get; set; }

        public async Task<DiagnosticResult> CheckAsync(CancellationToken token)
        {
            if (Hosts == null)
            {
                throw new InvalidOperationException("Hosts must be set before calling CheckAsync");
            }

            var tuples = Hosts.Select(host => new Tuple<string, Task<bool>>(host, ResolveAsync(host))).ToList();

            // Hosts are checked one at a time in array order, with cancellation tested before each
            // one. An empty array passes.
            foreach (var host in Hosts)
            {
                token.ThrowIfCancellationRequested();

                if (!await ResolveAsync(host))
                {
                    return DiagnosticResult.Error($"Cannot resolve \"{host}\" domain");
                }
            }

            return DiagnosticResult.Passed();
        }

        private Task<bool> ResolveAsync(string hostName)
        {
            bool hostResolved = false;

            try
            {
                var hostEntry = Dns.GetHostEntry(hostName);
                // A host counts as resolved only when it has at least one address. A lookup
                // exception is logged and treated as unresolved.
                hostResolved = hostEntry.AddressList != null && hostEntry.AddressList.Any();
            }
            catch (Exception ex)
            {
                _logger.Warn($"Cannot resolve {hostName}", ex);
            }

            // GetHostEntry blocks, so the task is already complete when ResolveAsync returns.
            return Task.FromResult(hostResolved);
        }

        public Task<DiagnosticResult> TryFixAsync(Page page)
        {
            // The alert is not awaited, and the null result means the fix produces no new
            // diagnostic result.
            page.DisplayAlert("Connectivity", "If you don't have a data plan make sure that you are" +
                " keeping WiFi on because the GardaRia app requires the device connected to the Internet.", "OK");

            return Task.FromResult<DiagnosticResult>(null);
        }
    }
}
