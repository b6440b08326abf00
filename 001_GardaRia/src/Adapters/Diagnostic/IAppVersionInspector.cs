/*
 * Empty marker interface; every member comes from IDiagnosticInspectorBase.
 */
namespace GardaRia.Adapters.Diagnostic
{
    public interface IAppVersionInspector : IDiagnosticInspectorBase
    {
    }
}
