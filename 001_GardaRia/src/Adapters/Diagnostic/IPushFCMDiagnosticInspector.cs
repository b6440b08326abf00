/*
 * Empty marker interface; its members come from IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IPushFCMDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
