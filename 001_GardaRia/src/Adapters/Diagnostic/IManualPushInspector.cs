/*
 * Declares no members of its own beyond IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IManualPushInspector : IDiagnosticInspectorBase
    {
    }
}
