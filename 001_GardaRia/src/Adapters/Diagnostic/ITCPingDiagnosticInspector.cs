/*
 * Extends the diagnostic inspector contract with one write-only host string.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface ITCPingDiagnosticInspector : IDiagnosticInspectorBase
    {
        string Host { set; }
    }
}
