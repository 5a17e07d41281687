using System;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>A scalar found on a form, with the text shown beside it</summary>
    public class ScalarExtracted
    {
        public Guid ScalarId { get; set; }

        /// <summary>
        /// Null or empty means the variable's name is shown instead.
        /// </summary>
        public string Text { get; set; }
    }
}
