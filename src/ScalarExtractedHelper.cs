/*
 * Turns a stored scalar into a display name and a "value units" string. The value is first
 * rendered as text according to its storage type. When the scalar belongs to a known variable,
 * numeric text is then reparsed and formatted by that variable with the current unit preferences.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;

using CalroVex.Utils;

namespace CalroVex.CommonComponents.FormHelper
{
    public class ScalarExtractedHelper
    {
        /// <summary>
        /// The name comes from the definition's Text, falling back to the variable's name; if both
        /// are empty the method returns empty strings and computes no value. Example: value 12.5
        /// with units "mm" gives "12.5 mm"; with no variable the units stay empty and the result
        /// ends in a space, as in "abc ".
        /// </summary>
        public string  ExtractNameAndValueFromScalar(Scalar scalar, ScalarExtracted scalarDefinition, IVariablePreferences prefs, out string name)
        {
            // FindVariable may return null, and every later use checks for it. A scalar without a
            // variable is shown as its trimmed raw text with no units.
            Variable variable = VariablesManager.Instance.FindVariable(scalar.VariableId);
            string text = scalarDefinition.Text;
            if ((string.IsNullOrEmpty(text)) && (variable is not null))
            {
                text = variable.Name;
            }
            string value;
            string units = string.Empty;
            if (!string.IsNullOrEmpty(text))
            {
                string scalarValue = GetScalarValue(scalar);
                if (variable is not null)
                {
                    units = variable.GetCurrentUnits(prefs);
                    value = FormatValue(prefs, scalarValue, variable);
                }
                else
                {
                    // data not associated with a variable
                    value = scalarValue.Trim();
                }
                name = text;
                return String.Format("{0} {1}", value, units);
            }
            else
            {
                name = string.Empty;
                return string.Empty;
            }
        }

        /// <summary>
        /// Numbers and dates use the current culture, Guids their default format, and booleans the
        /// localized yes/no resource strings; a storage type not listed leaves the empty string.
        /// </summary>
        private string GetScalarValue(Scalar scalar)
        {
            string scalarValue = string.Empty;

            switch (scalar.StorageType)
            {
                case ValueStorageType.Long:
                    scalarValue = scalar.GetLong().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.Float:
                    scalarValue = scalar.GetFloat().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.Double:
                    scalarValue = scalar.GetDouble().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.DateTime:
                    scalarValue = scalar.GetDateTime().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.String:
                    scalarValue = scalar.GetString();
                    break;
                case ValueStorageType.Bool:
                    scalarValue = scalar.GetBool() ? CalroVex.CommonComponents.FormHelper.Properties.Resources.YesValue : CalroVex.CommonComponents.FormHelper.Properties.Resources.NoValue;
                    break;
                case ValueStorageType.Guid:
                    scalarValue = scalar.GetGuid().ToString();
                    break;
                case ValueStorageType.Int:
                    scalarValue = scalar.GetInt().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.Short:
                    scalarValue = scalar.GetShort().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.Byte:
                    scalarValue = scalar.GetByte().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.UShort:
                    scalarValue = scalar.GetUShort().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.UInt:
                    scalarValue = scalar.GetUInt().ToString(CultureInfo.CurrentCulture);
                    break;
                case ValueStorageType.ULong:
                    scalarValue = scalar.GetULong().ToString(CultureInfo.CurrentCulture);
                    break;
            }
            return scalarValue;
        }

        /// <summary>
        /// TryParse without a provider also reads the current culture, matching how GetScalarValue
        /// wrote the number, so numeric text turns back into a double for the variable's
        /// formatting. Text that is not a number, such as dates, Guids or yes/no, is returned
        /// trimmed instead.
        /// </summary>
        private static string FormatValue(IVariablePreferences prefs, string scalarValue, Variable variable)
        {
            double scalarValueAsDouble;
            if (double.TryParse(scalarValue, out scalarValueAsDouble))
            {
                return variable.Format(scalarValueAsDouble, prefs, null);	// use the default style		
            }
            else
            {
                return scalarValue.Trim();
            }
        }
    }
}
