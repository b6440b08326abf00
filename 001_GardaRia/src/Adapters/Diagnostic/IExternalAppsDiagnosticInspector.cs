/*
 * Empty marker interface; all members are inherited from IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IExternalAppsDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
