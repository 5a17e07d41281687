using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>The FieldPatcher is used for both English and Localization.</summary> 
	/// <remarks>When Localize mode:
	/// prepends the text with "Localize:".
	/// 
	/// When ScalarName mode:
	/// Replaces the text with the scalar's displayable name ("MissingScalarDefinition" if there is no definition).
	/// When VariableName mode: replaces the text with the variable's current name. 
	/// </remarks>
	public class FieldPatcher
	{
		private FieldPatchMode patchMode;
		private string languageStr;
		private IVariablePreferences varPrefs;

		/// <summary>Initializes a new instance of the <see cref="FieldPatcher"/> class.</summary>
		/// <param name="mode">The patching mode</param>
		/// <param name="language">The language string.</param>
		/// <param name="preferences">The variable preferences</param>
		public FieldPatcher(FieldPatchMode mode, string language, IVariablePreferences preferences)
		{
			patchMode = mode;
			languageStr = language;
			varPrefs = preferences;
		}

		/// <summary>
		/// Patches the field.
		/// </summary>
		/// <param name="tb">Text block to put localized or debug text.</param>
		/// <param name="scalar">The scalar.</param>
		/// <param name="variable">The variable.</param>
		public void Patch(System.Windows.Controls.TextBlock tb, Scalar scalar, IVariableDisplay variable)
		{
			// Text is changed in place. Localize prepends again on every call, so patching twice
			// gives "Localize:Localize:".
			switch (patchMode)
			{
				case FieldPatchMode.Localize:
					tb.Text = "Localize:" + tb.Text;
					break;

				// scalar must be non-null here. A missing definition shows a marker text instead
				// of throwing.
				case FieldPatchMode.ScalarName:
					ScalarDefinition scalarDefinition = ScalarManager2.Instance.GetScalarDefinition(scalar.Id);
					tb.Text = (scalarDefinition != null) ? scalarDefinition.DisplayableName : "MissingScalarDefinition";
					break;

				// variable must be non-null in this mode.
				case FieldPatchMode.VariableName:
					tb.Text = variable.GetCurrentName(varPrefs, null, null);
					break;

				// Any other mode leaves the text unchanged.
				default:
					break;
			}
		}
	}
}
