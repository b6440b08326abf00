/*
 * Adds nothing to IDiagnosticInspectorBase; it is an empty marker interface.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IPushPermissionsDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
