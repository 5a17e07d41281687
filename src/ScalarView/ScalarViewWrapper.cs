using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using CalroVex.LightlistView;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.FormHelper.Properties;

namespace CalroVex.CommonComponents.FormHelper.ScalarView
{
    /// <summary>
    /// Summary description for ScalarWrapper
    /// </summary>
    public class ScalarWrapper : IObjectList
    {
        private readonly Scalar _scalar;
        private readonly IVariableDisplay _variable;
        private readonly IVariablePreferences _preferences;
        private readonly List<ILimitsPool> _limits;
        /// <summary>
        /// -1 means the row shows the whole scalar, which for a list scalar is its parent row. 0
        /// and up selects one element.
        /// </summary>
        private readonly int _listIndex = -1;
        private Color _backgroundColor = Color.Empty;
        /// <summary>
        /// -1 draws no icon. ScalarListView sets 0 for collapsed and 1 for expanded list parents.
        /// </summary>
        private int _imageIndex = -1;
        private bool _visible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarWrapper"/> class.
        /// </summary>
        /// <param name="scalar">Scalar.</param>
        /// <param name="preferences">Preferences.</param>
        /// <param name="limits">Limits.</param>
        /// <param name="variablesHandler">Variables Handler.</param>
        /// <param name="hexOverrideIn">Boolean to indicate if hex ints should be displayed as decimal or hex.</param>
        public ScalarWrapper(Scalar scalar, IVariablePreferences preferences, List<ILimitsPool> limits, bool hexOverrideIn,
                                IVariablesHandler variablesHandler = null)
        {
            this._scalar = scalar;
            // GetVariable reads _scalar, so _scalar must be assigned first.
            this._variable = GetVariable(variablesHandler);
            this._preferences = preferences;
            this._limits = limits;
            HexOverride = hexOverrideIn;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarWrapper"/> class.
        /// </summary>
        /// <param name="scalar">Scalar.</param>
        /// <param name="listIndex">List index.</param>
        /// <param name="preferences">Preferences.</param>
        /// <param name="limits">Limits.</param>
        /// <param name="variablesHandler">Variables Handler.</param>
        /// <param name="hexOverrideIn">Boolean to indicate if hex ints should be displayed as decimal or hex.</param>
        public ScalarWrapper(Scalar scalar, int listIndex, IVariablePreferences preferences, List<ILimitsPool> limits, bool hexOverrideIn,
                                IVariablesHandler variablesHandler = null)
        {
            this._scalar = scalar;
            this._listIndex = listIndex;
            // Same order as the other constructor: _scalar is assigned before GetVariable runs.
            this._variable = GetVariable(variablesHandler);
            this._preferences = preferences;
            this._limits = limits;
            HexOverride = hexOverrideIn;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarWrapper"/> class.
        /// </summary>
        protected ScalarWrapper()
        {
        }

        #region Properties

        /// <summary>
        /// Gets Scalar.
        /// </summary>
        /// <value>The scalar.</value>
        public Scalar Scalar
        {
            get
            {
                return this._scalar;
            }
        }

        /// <summary>
        /// Gets the index of the list
        /// if this scalar wrapper object maps to an element
        /// of a ValueList scalar.
        /// </summary>
        /// <value>The index of the list.</value>
        public int ListIndex
        {
            get
            {
                return this._listIndex;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to dispay hex ints in hex or convert them to decimal.
        /// </summary>
        /// <value>Boolean to indicate if hex ints should be displayed as decimal or hex.</value>
        public bool HexOverride { get; set; }

        /// <summary>
        /// Gets BackgroundColor.
        /// </summary>
        /// <value>The color of the background.</value>
        public Color BackgroundColor
        {
            get
            {
                return this._backgroundColor;
            }

            set
            {
                this._backgroundColor = value;
            }
        }

        /// <summary>
        /// Gets ImageIndex.
        /// </summary>
        /// <value>The index of the image.</value>
        public int ImageIndex
        {
            get
            {
                return this._imageIndex;
            }

            set
            {
                this._imageIndex = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ScalarWrapper"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                return this._visible;
            }

            set
            {
                this._visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether suppress this instance of the unit column.
        /// </summary>
        /// <value><c>true</c> if suppress unit column; otherwise, <c>false</c>.</value>
        public bool SuppressUnitColumn { get; set; }
        #endregion Properties

        #region Internal Properties
        /// <summary>
        /// Gets scalar name.
        /// </summary>
        /// <value>The name.</value>
        private string ScalarName
        {
            get
            {
                return ScalarManager2.Instance.GetScalarDefinition(Scalar.Id).Name;
            }
        }

        /// <summary>
        /// Gets the scalar id in string format.
        /// </summary>
        /// <value>The scalar identifier.</value>
        private string ScalarId
        {
            get
            {
                return Scalar.Id.ToString();
            }
        }

        #endregion

        #region IObjectList Members
        /// <summary>
        /// Returns the contents of the specifed column from the target object of the list view.
        /// </summary>
        /// <param name="i">Column Index</param>
        /// <returns>Value interested in displaying.</returns>
        public object GetColumnObjectData(int i)
        {
            object objToReturn;

            // Without a variable the row shows the scalar Id in columns 0 and 3 and nothing
            // elsewhere. At RID user level every column is empty. These indices do not change with
            // SuppressUnitColumn.
            if (this._variable == null)
            {
                // special cases from this area for RID scalars
                bool notSpecial = CalroVex.Utils.MainApp.App.UserLevel != CalroVex.Utils.UserLevels.RID;
                if ((i == 0 || i == 3) && notSpecial)
                {
                    objToReturn = this._scalar.Id.ToString();
                }
                else
                {
                    objToReturn = string.Empty;
                }
            }
            else
            {
                objToReturn = string.Empty;

                if (SuppressUnitColumn)
                {
                    // Indices follow ScalarListView.InitializeControl: with the unit column
                    // suppressed, GUID is column 2 and VARIABLE NAME is column 3. Unknown indices
                    // give an empty string.
                    switch (i)
                    {
                        case 0:
                            objToReturn = GetName();
                            break;

                        case 1:
                            objToReturn = this._scalar.IsNumeric ? GetNumericValue() : GetStringValue();
                            break;

                        // skip unit column

                        case 2:
                            objToReturn = ScalarId;
                            break;

                        case 3:
                            objToReturn = ScalarName;
                            break;
                    }
                }
                else
                {
                    switch (i)
                    {
                        case 0:
                            objToReturn = GetName();
                            break;

                        case 1:
                            objToReturn = this._scalar.IsNumeric ? GetNumericValue() : GetStringValue();
                            break;

                        case 2:
                            objToReturn = GetUnits();
                            break;

                        case 3:
                            objToReturn = ScalarId;
                            break;

                        case 4:
                            objToReturn = ScalarName;
                            break;
                    }
                }
            }

            return objToReturn;
        }

        /// <summary>
        /// Gets the scalar units to display.
        /// </summary>
        /// <returns>Value of the units</returns>
        public string GetUnits()
        {
            string units;

            // A list parent row shows no units. Every other row reads _variable, which is null
            // when the scalar has no variable.
            if (this._scalar.IsList && this._listIndex < 0)
            {
                units = string.Empty;
            }
            else
            {
                units = this._variable.GetCurrentUnits(this._preferences, null);
            }

            return units;
        }

        /// <summary>
        /// Gets the value as defined in the scalar.
        /// </summary>
        /// <returns>Native String Value.</returns>
        private string GetStringValue()
        {
            string value;

            if (this._scalar.IsList)
            {
                // An index outside 0..Count-1 yields an empty string instead of reading the
                // scalar.
                if (this._listIndex >= 0 && this._listIndex < this._scalar.Count)
                {
                    value = this._scalar.GetString(this._listIndex);
                }
                else
                {
                    value = string.Empty;
                }
            }
            else
            {
                value = this._scalar.GetString();
            }

            return value;
        }

        /// <summary>
        /// Translate the natively stored value to the preferred units and return as a string.
        /// </summary>
        /// <returns>Value in the preferred units.</returns>
        private string GetNumericValueAndUnits()
        {
            string val = GetNumericValue();

            // Units are appended only to a non-empty value. For example, "12.5" and "mm" give
            // "12.5 mm", and an empty value stays empty.
            if (!string.IsNullOrEmpty(val))
            {
                string units = GetUnits();

                if (!string.IsNullOrEmpty(units))
                {
                    val = string.Format("{0} {1}", val, units);
                }
            }

            return val;
        }

        /// <summary>
        /// Translate the natively stored value to the preferred units and return as a string.
        /// </summary>
        /// <returns>Value in the preferred units.</returns>
        private string GetNumericValue()
        {
            string value;

            // for value objects of the list type, we need to take
            // the currently represented index --- otherwise, we just
            // return the value.
            if (this._scalar.IsList)
            {
                if (this._listIndex >= 0 && this._listIndex < this._scalar.Count)
                {
                    if (this._scalar.StorageType == ValueStorageType.stInt && HexOverride)
                    {
                        // Lowercase hex, at least six digits, with a '#' prefix: 255 gives
                        // "#0000ff". A negative int prints all eight digits, so -1 gives
                        // "#ffffffff".
                        value = string.Format("#{0:x6}", this._scalar.GetInt(this._listIndex));
                    }
                    else if (this._scalar.StorageType == ValueStorageType.stDateTime)
                    {
                        // Formatted with the current culture, so the text differs between machines
                        // with different settings.
                        value = this._scalar.GetDateTime(this._listIndex).ToString(System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        // translate the native value to a preferred
                        // units value and return that as a string.
                        value = this._variable.Format(this._scalar.GetDouble(this._listIndex), this._preferences);
                    }
                }
                else
                {
                    value = string.Empty;
                }
            }
            else
            {
                if (this._scalar.StorageType == ValueStorageType.stInt && HexOverride)
                {
                    // Same hex format as for list elements.
                    value = string.Format("#{0:x6}", this._scalar.GetInt());
                }
                else if (this._scalar.StorageType == ValueStorageType.stDateTime)
                {
                    value = this._scalar.GetDateTime().ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    // translate the native value to a preferred
                    // units value and return that as a string.
                    value = this._variable.Format(this._scalar.GetDouble(), this._preferences);
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the name of the scalar.
        /// </summary>
        /// <returns>String Value of the object</returns>
        public string GetName()
        {
            // Element rows show a 1-based index, so ListIndex 0 of "Temp" reads "Temp[1]" and the
            // parent row reads "Temp...". Needs a non-null _variable.
            string name = this._variable.GetCurrentName();

            // add the index for value lists
            if (this._scalar.IsList)
            {
                if (this._listIndex >= 0)
                {
                    name = name + "[" + (this._listIndex + 1).ToString(
                        System.Globalization.CultureInfo.CurrentCulture) + "]";
                }
                else
                {
                    name += "...";
                }
            }

            return name;
        }

        /// <summary>
        /// Updates the sample scalar which this wrapper represents.
        /// </summary>
        /// <param name="dataColumnIndex">Data column index.</param>
        /// <param name="newValue">New value to set to the scalar.</param>
        /// <returns><code>true</code> iff the set worked.</returns>
        public bool SetColumnObjectData(int dataColumnIndex, object newValue)
        {
            // Starts true, so an edit to any column but 1, or a non-string value, reports success
            // without changing the scalar.
            bool valueChanged = true;

            // only the "value" column is editable
            if (dataColumnIndex == 1)
            {
                // see if the value is actually a string
                string newValueString = newValue as string;

                if (newValueString != null)
                {
                    // for numeric values, we need to translate based upon the
                    // preferred units
                    if (this._scalar.IsNumeric)
                    {
                        if (this._variable == null)
                        {
                            return false;
                        }

                        // see if we can parse the string.
                        IVariableParse parser = this._variable as IVariableParse;

                        double newValueDouble = 0;
                        NumberParseErrorCode error = default;

                        // A parse failure leaves the scalar untouched and returns false.
                        if (!parser.TryParse(newValueString, this._preferences, null, ref newValueDouble, ref error))
                        {
                            string errorMessage = error == NumberParseErrorCode.NotANumber
                                                        ? Resources.ControlInvalidNumber
                                                        : Resources.ControlInvalidUnits;

                            valueChanged = false;
                        }
                        else
                        {
                            if (this._scalar.IsList)
                            {
                                if (this._listIndex >= 0 && this._listIndex < this._scalar.Count)
                                {
                                    // The new value is written before the range check, which is
                                    // handed the scalar. An error message writes the original
                                    // back, so a rejected edit leaves no trace. A corrected value
                                    // other than NaN replaces the typed one.
                                    double originalValue = this._scalar.GetDouble(this._listIndex);
                                    this._scalar.SetValue(this._listIndex, newValueDouble);

                                    double correctedValue;
                                    string errorMessage = CScalarFormControlHelper.CheckValueInRange(newValueDouble, this._scalar,
                                        this._variable, this._preferences, this._limits, null, out correctedValue);

                                    if (errorMessage != null)
                                    {
                                        this._scalar.SetValue(this._listIndex, originalValue);
                                        valueChanged = false;
                                    }
                                    else
                                    {
                                        if (!double.IsNaN(correctedValue))
                                        {
                                            this._scalar.SetValue(this._listIndex, correctedValue);
                                        }
                                    }
                                }
                                else
                                {
                                    // An out-of-range element index rejects the edit.
                                    valueChanged = false;
                                }
                            }
                            else
                            {
                                // Same write, check and restore order as for list elements.
                                double originalValue = this._scalar.GetDouble();
                                this._scalar.SetNumericValue(newValueDouble);

                                double correctedValue;
                                string errorMessage = CScalarFormControlHelper.CheckValueInRange(newValueDouble, this._scalar,
                                    this._variable, this._preferences, this._limits, null, out correctedValue);

                                if (errorMessage != null)
                                {
                                    this._scalar.SetNumericValue(originalValue);
                                    valueChanged = false;
                                }
                                else
                                {
                                    if (!double.IsNaN(correctedValue))
                                    {
                                        this._scalar.SetNumericValue(correctedValue);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // not numeric
                        this._scalar.SetValue(newValueString);
                    }
                }
            }

            return valueChanged;
        }

        /// <summary>
        /// The ToString() for this object.
        /// </summary>
        /// <returns>The ToString() for this object.</returns>
        public override string ToString()
        {
            // Column 0 is the display name, or for a row without a variable either the Id or an
            // empty string.
            string str = this.GetColumnObjectData(0) as string;

            return (str != null) ? str : String.Empty;
        }

        private IVariableDisplay GetVariable(IVariablesHandler variablesHandler)
        {
            IVariableDisplay variableToReturn = null;

            // A scalar without a variable gets none, which sends GetColumnObjectData down the
            // Id-only branch. A supplied handler is asked instead of the VariablesManager
            // singleton.
            if (this._scalar.HasVariable) // allow list and value with null id
            {
                variableToReturn = variablesHandler == null
                                     ? VariablesManager.Instance.FindVariable(
                                         this._scalar.VariableId)
                                     : variablesHandler.GetVariable(
                                                     this._scalar.VariableId);
            }

            return variableToReturn;
        }

        /// <summary>
        /// Class ScalarWrapperComparer is a scalar wrapper comparer.
        /// </summary>
        public class ScalarWrapperComparer : IComparer<ScalarWrapper>
        {
            /// <summary>
            /// Compares the specified left ScalarWrapper.
            /// </summary>
            /// <param name="left">The left ScalarWrapper.</param>
            /// <param name="right">The right ScalarWrapper.</param>
            /// <returns>System.Int32.</returns>
            public int Compare(ScalarWrapper left, ScalarWrapper right)
            {
                // Culture-sensitive compare of the column 0 text, so list parents sort by their
                // "name..." form.
                return String.Compare(left.ToString(), right.ToString(), StringComparison.CurrentCulture);
            }
        }
        #endregion
    }
}
