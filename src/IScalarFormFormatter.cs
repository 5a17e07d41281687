using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>
    /// Interface IScalarFormFormatter.
    /// </summary>
    public interface IScalarFormFormatter
    {
        #region Properties

        /// <summary>
        /// Gets the user preferences.
        /// </summary>
        /// <value>The current variable preferences.</value>
        IVariablePreferences Preferences { get; }

        /// <summary>
        /// Gets the variables handler.
        /// </summary>
        /// <value>Handler for variables.</value>
        IVariablesHandler VariablesHandler { get; }

        /// <summary>
        /// Gets the variable overrides.
        /// </summary>
        /// <value>Variable overrides.</value>
        VariableOverrideCollection VariableOverridesToUse { get; }

        /// <summary>
        /// Gets a value indicating whether [keep trailing zeroes].
        /// </summary>
        /// <value><c>true</c> if [keep trailing zeroes]; otherwise, <c>false</c>.</value>
        bool KeepTrailingZeroes { get; }

        /// <summary>
        /// Gets a value indicating whether [use system overrides].
        /// </summary>
        /// <value><c>true</c> if [use system overrides]; otherwise, <c>false</c>.</value>
        bool UseSystemOverrides { get; }

        #endregion Properties
    }
}
