/*
 * Ties one TextBox to its scalar through the form helper, in both directions. ScalarToTextBox
 * writes the scalar's text into the box and flags NaN or out-of-range values. TextBoxToScalar runs
 * the base parsing, whose hooks here store the value, refresh the text of an unfocused box and
 * check the range. Range checks use the form helper's limits unless a TextBoxWithModifiedRange
 * carries an override, and all errors go through the form helper's ErrorHandler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalroVex.Misc.CustomControls.XAMLDialogTreeControl;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.FormHelper.Properties;

namespace CalroVex.CommonComponents.FormHelper
{
    class WpfTextBoxScalarHelper : TextBoxScalarHelperBase
    {
        private WPFScalarFormControlHelper FormHelper { get; set; }
        private TextBox Control { get; set; }

        public WpfTextBoxScalarHelper(TextBox control, WPFScalarFormControlHelper formHelper)
        {
            Control = control;
            FormHelper = formHelper;
        }

        public void ScalarToTextBox(bool changingUnits)
        {
            ScalarVariableWrapper scalarAndVariable = FormHelper.GetScalarAndVariable(Control);

            if (scalarAndVariable != null)
            {
                // A focused box is left alone so the user's typing is not replaced, except when
                // units are being changed.
                if (!Control.IsFocused || changingUnits)
                {
                    Control.Text = scalarAndVariable.MakeValueText();

                    // Only visible numeric boxes are range-checked. The limited value is discarded
                    // here, so this path only shows or clears the error.
                    if (scalarAndVariable.IsNumeric && Control.Visibility == Visibility.Visible)
                    {
                        double value = scalarAndVariable.GetNumericValue();
                        if (!double.IsNaN(value))
                        {
                            bool isInError;
                            double limitedValue;

                            CheckValueInRange(scalarAndVariable, value, out isInError, out limitedValue);
                        }
                        else
                        {
                            SetError(Resources.ControlInvalidNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the box's current text and the wrapper looked up for this control.
        /// </summary>
        public bool TextBoxToScalar()
        {
            ScalarVariableWrapper scalarAndVariable = FormHelper.GetScalarAndVariable(Control);
            string text = Control.Text;

            return TextToScalar(text, scalarAndVariable);
        }

        /// <summary>
        /// Non-numeric scalars are always valid. A box already in error is re-parsed from its text,
        /// since the scalar may not hold what was typed. Otherwise the stored value is checked and
        /// clamped when a limited value comes back.
        /// </summary>
        public bool ValidateTextBox(ScalarVariableWrapper scalarAndVariable)
        {
            if (scalarAndVariable.IsNumeric)
            {
                if (FormHelper.ErrorHandler.IsControlInError(Control.Name))
                {
                    return TextBoxToScalar();
                }
                else
                {
                    double value = scalarAndVariable.Scalar.GetNumericValue();
                    bool isInError;
                    double limitedValue;

                    CheckValueInRange(scalarAndVariable, value, out isInError, out limitedValue);

                    if (!double.IsNaN(limitedValue))
                    {
                        scalarAndVariable.Scalar.SetValue(limitedValue);
                    }

                    return !isInError;
                }
            }
            return true;
        }

        /// <summary>
        /// A disabled control skips checking entirely, so its error is cleared and it is not in
        /// error. The method returns the related control's name only when the check finds no error,
        /// and an empty string otherwise. On the override path limitedValue stays NaN, so callers
        /// do not clamp.
        /// </summary>
        public string CheckValueInRange(ScalarVariableWrapper scalarAndVariable, double value, out bool isInError, out double limitedValue)
        {
            string message = null;
            string controlToCheckName = string.Empty;
            limitedValue = double.NaN;

            if (Control.IsEnabled)
            {
                bool checkLimits = true;

                if (Control is TextBoxWithModifiedRange)
                {
                    TextBoxWithModifiedRange modifiedRangeBox = (TextBoxWithModifiedRange)Control;
                    controlToCheckName = modifiedRangeBox.RelatedControlName;
                    checkLimits = HandleModifiedRangeChecking(modifiedRangeBox, scalarAndVariable, value, ref message);
                }

                if (checkLimits)
                {
                    message = FormHelper.CheckValueInRange(value, scalarAndVariable.Scalar, scalarAndVariable.Variable, out limitedValue);
                }
            }

            ShowValueInRange(message);

            isInError = !string.IsNullOrEmpty(message);

            return string.IsNullOrEmpty(message) ? controlToCheckName : string.Empty;
        }

        protected override void SetError(string message)
        {
            FormHelper.ErrorHandler.SetError(Control, message);
        }

        protected override void ClearError()
        {
            FormHelper.ErrorHandler.ClearError(Control);
        }

        /// <summary>
        /// After clamping, a related TextBox named by the check is found from this control and
        /// re-parsed through its own helper, and its result replaces this box's validity.
        /// </summary>
        protected override bool CheckValueInRangeTextBox(ScalarVariableWrapper scalarAndVariable, double value)
        {
            bool isInError;
            double limitedValue;
            string controlToCheckName = CheckValueInRange(scalarAndVariable, value, out isInError, out limitedValue);

            bool valid = !isInError;

            if (!double.IsNaN(limitedValue))
            {
                scalarAndVariable.Scalar.SetValue(limitedValue);
            }

            if (!string.IsNullOrEmpty(controlToCheckName))
            {
                TextBox control = FormHelper.FindControl(controlToCheckName, Control) as TextBox;
                if (control != null)
                {
                    valid = new WpfTextBoxScalarHelper(control, FormHelper).TextBoxToScalar();
                }
            }
            return valid;
        }

        protected override void SetTextBoxAndScalar(ScalarVariableWrapper scalarAndVariable, double value)
        {
            scalarAndVariable.Scalar.SetNumericValue(value);

            // update the text (except if the control is focused (the control to change units is the selected and focused one)          
            if (!Control.IsFocused)
            {
                Control.Text = scalarAndVariable.MakeValueText();
            }
        }

        /// <summary>
        /// The value is stored and shown before the range check, so an out-of-range number stays in
        /// the scalar until the check's limited value, if any, overwrites it.
        /// </summary>
        protected override bool CheckInRangeAndSet(ScalarVariableWrapper scalarAndVariable, double value)
        {
            SetTextBoxAndScalar(scalarAndVariable, value);
            return CheckValueInRangeTextBox(scalarAndVariable, value);
        }

        /// <summary>
        /// Returns true when the standard limits should apply. An override is considered only if
        /// the box has an overridden range id or nonzero flags. With OnlyOverrideIfChecked set, the
        /// override applies only when GetDoCheckRange is true; without it, the override always
        /// applies. The override check uses the box's flags and range id with the form helper's
        /// limits and editable scalars.
        /// </summary>
        private bool HandleModifiedRangeChecking(TextBoxWithModifiedRange modifiedRangeBox, ScalarVariableWrapper scalarAndVariable, double value, ref string message)
        {
            bool checkLimits = true;

            if (!string.IsNullOrEmpty(modifiedRangeBox.OverriddenRangeId) ||
                 modifiedRangeBox.OverriddenFlags != 0)
            {
                Guid overridenId = FormHelper.GetOverriddenRangeId(modifiedRangeBox);
                
                if (!string.IsNullOrEmpty(modifiedRangeBox.OnlyOverrideIfChecked))
                {
                    if (FormHelper.GetDoCheckRange(modifiedRangeBox))
                    {
                        checkLimits = false;
                    }
                }
                else
                {
                    checkLimits = false;
                }
                
                if (!checkLimits)
                {
                    int flags = FormHelper.GetOverriddenFlags(modifiedRangeBox);

                    double newValueLimited;

                    message = CScalarFormControlHelper.CheckValueInRange(
                                value,
                                scalarAndVariable.Scalar,
                                scalarAndVariable.Variable,
                                scalarAndVariable.Formatter.Preferences,
                                FormHelper.Limits,
                                FormHelper.ScalarsEditable,
                                flags,
                                overridenId,
                                out newValueLimited);
                }
            }
            return checkLimits;
        }

        /// <summary>
        /// Only a null message clears the error; any non-null message, even an empty one, is set.
        /// </summary>
        private void ShowValueInRange(string message)
        {
            if (message != null)
            {
                SetError(message);
            }
            else
            {
                ClearError();
            }
        }
    }
}
