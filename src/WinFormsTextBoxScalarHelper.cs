using System;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.FormHelper
{
	/// <summary>Helper object to connect a scalar to 1 textbox</summary>
	internal class WinformsTextBoxScalarHelper : TextBoxScalarHelperBase
	{
		#region Constructor

		/// <summary>Initializes the text box helper.</summary>
		/// <param name="control">Control for display</param>
		/// <param name="formHelper">Form dialog helper.</param>
		public WinformsTextBoxScalarHelper(TextBox control, WinFormScalarFormControlHelper formHelper)
		{
			Control = control;
			this.FormHelper = formHelper;
		}
		#endregion constructor

		#region Properties

		private WinFormScalarFormControlHelper FormHelper { get; set; }
		private TextBox Control { get; set; }

		#endregion properties

		#region Methods

		/// <summary>Sets the controls to the values of the scalar</summary>
		/// <param name="scalarAndVariable">scalar and varaible that goes with the control</param>
		public void ScalarToTextBox(ScalarVariableWrapper scalarAndVariable)
		{
			if (scalarAndVariable != null)
			{
				// The text is always replaced. The range check below only sets or clears the
				// error; limitedVal is discarded, so an out-of-range value is shown unchanged.
				Control.Text = scalarAndVariable.MakeValueText();

				// do special check if numeric scalar
				if (scalarAndVariable.Scalar.IsNumeric)
				{
					double value = scalarAndVariable.Scalar.GetNumericValue();
					double limitedVal = 0;

					CheckValueInRange(Control, scalarAndVariable, value, FormHelper, out limitedVal);
				}
			}
		}

		/// <summary>Handle end of editing and commit it</summary>
		/// <returns>true if OK, else false</returns>
		public bool TextBoxToScalar()
		{
			bool ok = true;

			// Control.Tag must hold a boxed Guid, or the unboxing cast throws. If no scalar is
			// found for the id, the result is true.
			ScalarVariableWrapper scalarAndVariable = FormHelper.GetScalarAndVariable((Guid)Control.Tag);

			if (scalarAndVariable != null)
			{
				string text = Control.Text;
				ok = TextToScalar(text, scalarAndVariable);
			}
			return ok;
		}		
		/// <summary>Checks that the value is in range of the scalar value limits.  If it isn't in range, it sets the scalar value in range.</summary>
		/// <param name="scalarAndVariable">Scalar and variable that goes with the control</param>
		/// <param name="value">value to check</param>
		/// <returns>true if in range</returns>
		protected override bool CheckInRangeAndSet(ScalarVariableWrapper scalarAndVariable, double value)
		{
			bool success = false;
			
			double limitedValue;
			if (CheckValueInRange(Control, scalarAndVariable, value, FormHelper, out limitedValue))
			{
				// Only values that pass the check are stored. A NaN limited value means no
				// replacement, so the entered value is written.
				SetTextBoxAndScalar(scalarAndVariable, double.IsNaN(limitedValue) ? value : limitedValue);
				success = true;
			}

			return success;
		}

		/// <summary>Checks that the value is in range of the scalar value limits</summary>
		/// <param name="control">value's textbox control</param>
		/// <param name="scalarAndVariable">scalar/variable (value) to check</param>
		/// <param name="value">value to check</param>
		/// <param name="formHelper">The winform dialog page to get the limits and error handler</param>
		/// <param name="limitedValue">value in range</param>
		/// <returns>true if in range</returns>
		public static bool CheckValueInRange(Control control, ScalarVariableWrapper scalarAndVariable, double value, WinFormScalarFormControlHelper formHelper, out double limitedValue)
		{
			string errorMsg = formHelper.CheckValueInRange(value, scalarAndVariable.Scalar, scalarAndVariable.Variable, out limitedValue);

			// A non-null message means out of range. Otherwise any earlier error on the control is
			// cleared.
			if (errorMsg != null)
			{
				formHelper.ErrorHandler.SetError(control, errorMsg);

				return false;
			}
			else
			{
				formHelper.ErrorHandler.ClearError(control);

				return true;
			}
		}

		/// <summary>Sets the error on the object</summary>
		/// <param name="message">error message</param>
		protected override void SetError(string message)
		{
			FormHelper.ErrorHandler.SetError(Control, message);
		}

		/// <summary>Clears the error on the object</summary>
		protected override void ClearError()
		{
			FormHelper.ErrorHandler.ClearError(Control);
		}

		/// <summary>Sets the value text box and scalar to the value</summary>
		/// <param name="scalarAndVariable">ScalarAndVariable value to set</param>
		/// <param name="value">value to set</param>
		protected override void SetTextBoxAndScalar(ScalarVariableWrapper scalarAndVariable, double value)
		{
			// The scalar is set first so the text is built from the stored value with the scalar's
			// own formatting.
			scalarAndVariable.Scalar.SetNumericValue(value);
			Control.Text = scalarAndVariable.MakeValueText();
		}

		/// <summary>Checks the text box value is in range</summary>
		/// <param name="scalarAndVariable">Scalar and variable to check</param>
		/// <param name="value">value to check</param>
		/// <returns>true if in range</returns>
		protected override bool CheckValueInRangeTextBox(ScalarVariableWrapper scalarAndVariable, double value)
		{
			double limitedValue;

			// This only marks or clears the error; the scalar is not changed.
			return CheckValueInRange(Control, scalarAndVariable, value, FormHelper, out limitedValue);
		}
		#endregion  Methods
	}
}
