using System;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>Finds the scalars shown on a WPF form</summary>
    public interface IWpfFormScalarExtracter
    {
        /// <summary>
        /// mainPanel is untyped; implementations decide what panel types they accept.
        /// </summary>
        List<ScalarExtracted> GetVisibleScalars(object mainPanel, List<Guid> mustIncludeScalarIds, List<Guid> mustExcludeScalarIds);

        List<Guid> GetProcedureMustExcludeScalarIds();
    }
}
