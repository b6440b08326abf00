using System.Collections.Generic;
using DryIoc;

namespace GardaRia.Adapters.Diagnostic
{
    public interface IDiagnosticAdapterLocator
    {
        /// <summary>
        /// Each examiner is paired with the host key it checks.
        /// </summary>
        IEnumerable<(IDiagnosticInspectorBase Examiner, string Name)> Examiners { get; }
    }


}
