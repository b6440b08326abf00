using System.Collections.Generic;
using DryIoc;

namespace GardaRia.Adapters.Diagnostic
{
    public interface IDiagnosticAdapterLocator
    {
        /// <summary>
        /// Each examiner is paired with the name shown for its check.
        /// </summary>
        IEnumerable<(IDiagnosticInspectorBase Examiner, string Name)> Examiners { get; }
    }


}
