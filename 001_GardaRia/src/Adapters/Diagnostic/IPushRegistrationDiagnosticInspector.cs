/*
 * Empty marker interface whose only members come from IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IPushRegistrationDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
