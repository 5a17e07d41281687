/*
 * Bundles a Scalar with its display variable and a formatter, and produces text and converted
 * values for form controls. Name and units text come from the Variable using the formatter's
 * preferences. Value text is chosen by the scalar's type: Variable.Format is used when a Variable
 * is present, and DoubleFormatter is the fallback when it is absent.
 */
using System.Collections.Generic;
using System.Text;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.FormHelper
{
    public class ScalarVariableWrapper
    {
        public ScalarVariableWrapper(Scalar scalar, IVariableDisplay variable, IScalarFormFormatter formatter)
        {
            Scalar = scalar;
            Variable = variable;
            Formatter = formatter;
        }
        public Scalar Scalar { get; private set; }
        public IVariableDisplay Variable { get; set; }
        public IScalarFormFormatter Formatter { get; set; }

        public bool IsNumeric
        {
            get
            {
                return Scalar.IsNumeric;
            }
        }
        public double GetNumericValue()
        {
            return Scalar.GetNumericValue();
        }

        public DoubleRange GetLimits(List<CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral.ILimitsPool> limits)
        {
            // Passes the scalar, the variable, the formatter's preferences and the caller's limits
            // straight to LimitsPool.GetRange.
            return LimitsPool.GetRange(Scalar, Variable, Formatter.Preferences, limits);
        }

        /// <summary>
        /// Unlike MakeText, this dereferences Variable and Formatter without checking them, so both
        /// must be set.
        /// </summary>
        public double ConvertToDisplay(double value)
        {
            return Variable.ConvertToDisplay(value, Formatter.Preferences, Formatter.VariableOverridesToUse);
        }

        /// <summary>
        /// 'd' returns the current name and any other character returns the units. A null Variable
        /// yields an empty string.
        /// </summary>
        public string MakeText(char descriptor)
        {
            if (Variable != null)
            {
                if (descriptor == 'd')
                {
                    return Variable.GetCurrentName(Formatter.Preferences, null, null);
                }
                else
                {
                    return Variable.GetCurrentUnits(Formatter.Preferences, null);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A null Scalar yields an empty string. Numeric and enumeration values go through
        /// Variable.Format with precisionOverride 0, where trailing zeroes are kept only if
        /// KeepTrailingZeroes is set. Without a Variable, numeric values use format F and
        /// enumerations use format R. Every other storage type uses GetString.
        /// </summary>
        public string MakeValueText()
        {
            string val = string.Empty;
            if (Scalar != null)
            {
                if (Scalar.IsNumeric)
                {
                    if (Variable != null)
                    {
                        val = Variable.Format(Scalar.GetNumericValue(), Formatter.Preferences, Formatter.VariableOverridesToUse, !Formatter.KeepTrailingZeroes, precisionOverride: 0);
                    }
                    else
                    {
                        val = DoubleFormatter.Format(Scalar.GetNumericValue(), DoubleFormatter.DoubleFormat.F, 0);
                    }
                }
                else
                {
                    // Enumerations report IsNumeric as false but are still read through
                    // GetNumericValue.
                    if (Scalar.StorageType == ValueStorageType.Enumeration)
                    {
                        if (Variable != null)
                        {
                            val = Variable.Format(Scalar.GetNumericValue(), Formatter.Preferences, Formatter.VariableOverridesToUse, !Formatter.KeepTrailingZeroes, precisionOverride: 0);
                        }
                        else
                        {
                            val = DoubleFormatter.Format(Scalar.GetNumericValue(), DoubleFormatter.DoubleFormat.R, 0);
                        }
                    }
                    else
                    {
                        val = Scalar.GetString();
                    }
                }
            }
            return val;
        }
    }
}
