namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>
    /// Indicates what type of patching should be applied in a control's ToolTip
    /// Caption or Help.
    /// </summary>
    public enum FieldPatchMode
    {
        /// <summary>
        /// No patch will occur.
        /// </summary>
        None,

        /// <summary>
        /// Patch scalar names of the form $MacroName$
        /// with the localized scalar name.
        /// </summary>
        ScalarName,

        /// <summary>
        /// Patch variable names of the form $MacroName$
        /// with the localized variable name.
        /// </summary>
        VariableName,

        /// <summary>
        /// Patch localized scalar names ($MacroName$) or variables
        /// ($MacroName$) with corresponding $MacroName$ in
        /// AppSpecific.FormData.ToolTipHelpPatchDictionary.
        /// This helps to set app-specific ToolTip behavior.
        /// </summary>
        Localize
    }
}
