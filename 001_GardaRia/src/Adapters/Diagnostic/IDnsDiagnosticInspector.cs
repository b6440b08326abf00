/*
 * Extends the diagnostic inspector contract with a write-only list of host names.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IDnsDiagnosticInspector : IDiagnosticInspectorBase
    {
        string[] Hosts { set; }
    }
}
