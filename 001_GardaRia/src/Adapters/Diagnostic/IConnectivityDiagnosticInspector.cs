/*
 * Empty marker interface adding nothing to IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IConnectivityDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
