/*
 * Converts text typed into a box into the value of a wrapped scalar, and leaves all display and
 * range logic to derived classes through abstract hooks. TextToScalar trims numeric text, sends
 * empty input to TextBoxEmptyString and parses the rest with the variable's parser and the
 * formatter's preferences. A parse failure reports an error, while a successful parse is handed to
 * CheckInRangeAndSet. Empty input on an Int scalar falls back to the definition's default integer;
 * any other storage type is marked invalid and stored as NaN.
 */
using System.Globalization;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.FormHelper.Properties;

namespace CalroVex.CommonComponents.FormHelper
{
    public abstract class TextBoxScalarHelperBase
    {
        /// <summary>
        /// Returns true when there is nothing to convert, because a null wrapper is ignored.
        /// Non-numeric scalars receive the text untrimmed, since trimming happens only on the
        /// numeric path.
        /// </summary>
        protected bool TextToScalar(string text, ScalarVariableWrapper scalarAndVariable)
        {
            bool valid = true;

            if (scalarAndVariable != null)
            {
                if (scalarAndVariable.IsNumeric)
                {
                    text = text.Trim();

                    IVariableParse variableParser = scalarAndVariable.Variable as IVariableParse;

                    if (string.IsNullOrEmpty(text))
                    {
                        valid = TextBoxEmptyString(scalarAndVariable);
                    }
                    else
                    {
                        NumberParseErrorCode parseError = default(NumberParseErrorCode);
                        double value = 0;

                        if (!variableParser.TryParse(text, scalarAndVariable.Formatter.Preferences, null, ref value, ref parseError))
                        {
                            // Only InvalidNumber maps to the invalid-number message; every other
                            // parse error code is reported as invalid units.
                            string resourceString = parseError == NumberParseErrorCode.InvalidNumber
                                ? Resources.ControlInvalidNumber
                                : Resources.ControlInvalidUnits;
                            SetError(resourceString);
                            valid = false;
                        }
                        else
                        {
                            // On success the derived class both stores the value and decides
                            // validity, so a number that parses but is out of range can still
                            // yield false.
                            valid = CheckInRangeAndSet(scalarAndVariable, value);
                        }
                    }
                }
                else
                {
                    scalarAndVariable.Scalar.SetValue(text);
                }
            }

            return valid;
        }

        /// <summary>
        /// Falls back to 0 when the definition is missing or its default is not an
        /// invariant-culture integer. For example, a default of "12" gives 12, while "1.5" gives 0
        /// because NumberStyles.Integer rejects the decimal point.
        /// </summary>
        protected static int GetDefaultScalarIntValue(Scalar scalar)
        {
            int defaultIntValue = 0;
            ScalarDefinition scalarDefinition = ScalarManager2.Instance.GetScalarDefinition(scalar.Id);

            if (scalarDefinition != null)
            {
                int defaultValue;

                if (int.TryParse(scalarDefinition.DefaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out defaultValue))
                {
                    defaultIntValue = defaultValue;
                }
            }

            return defaultIntValue;
        }

        protected bool TextBoxEmptyString(ScalarVariableWrapper scalarAndVariable)
        {
            var valid = true;
            double numberValue;
            // If the scalar is Int, the textbox content will be empty when the user chooses "Default" option.
            // In this case, when the Default value is retrieved (GetNumericValue) the SuperValue.GetNumericValue
            // function will return NaN because there is no value set in the scalar instance. We need to set the scalar
            // value to its default value (zero in this case). Currently there is no mean to properly set the default
            // value.
            if (scalarAndVariable.Scalar.StorageType == ValueStorageType.Int)
            {
                numberValue = GetDefaultScalarIntValue(scalarAndVariable.Scalar);
                ClearError();
            }
            else
            {
                numberValue = double.NaN;
                SetError(Resources.ControlInvalidNumber);
                valid = false;
            }
            // Both branches write through SetTextBoxAndScalar, so a non-Int scalar is actually set
            // to NaN rather than keeping its previous value.
            SetTextBoxAndScalar(scalarAndVariable, numberValue);

            return valid;
        }

        protected abstract void SetError(string message);
        protected abstract void ClearError();

        protected abstract void SetTextBoxAndScalar(ScalarVariableWrapper scalarAndVariable, double value);

        protected abstract bool CheckValueInRangeTextBox(ScalarVariableWrapper scalarAndVariable, double value);

        /// <summary>
        /// Called by TextToScalar after a successful parse; implementations store the value and
        /// return whether it is acceptable.
        /// </summary>
        protected abstract bool CheckInRangeAndSet(ScalarVariableWrapper scalarAndVariable, double value);
    }
}
