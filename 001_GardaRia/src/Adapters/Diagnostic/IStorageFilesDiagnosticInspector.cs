/*
 * Declares no members; everything comes from IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IStorageFilesDiagnosticInspector : IDiagnosticInspectorBase
    {
    }
}
