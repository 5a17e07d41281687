using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using static CalroVex.Utils.MainApp;

using CalroVex.CommonComponents.FormHelper.Properties;
using System.Collections.ObjectModel;

namespace CalroVex.CommonComponents.FormHelper
{
    /// <summary>  This class handles the setup and general functionality of an array of controls each corresponding to a particular scalar value
    ///            Numbers and names of the labels and edit boxes are based upon a common base which is displayed on the text boxes in Xaml designer. If the
    ///            controls have the default Guid values then they will be automatically linked in to the corresponding scalar value.
    ///            Variable values and units displayed in the edit boxes and labels will be determined by an overriding CVariablePreferences object based on the
    ///            variable which is associated with the scalar unless a value has been set for VariablePreferences property which takes precedence over the other.
    ///            
    ///            Each of the different possible suffixes are listed below with the actions that they take (where n is the base number):
    ///            
    ///            Edit boxes
    ///            ----------
    ///            
    ///            guid_n          - this is an edit control that is linked to the scalar with the guid in the bindParameter field of the edit control
    ///            
    ///            n_e             - this is a text scalar value component of a scalar value (or variable value)
    ///            
    ///            n_r             - this is a replacement for the specified n_e component and is used for Hi-resolution serial numbers if Hi-res serial numbers are
    ///                              being displayed
    ///              
    ///            n_l             - this is a list based scalar value or variable value
    ///            
    ///            n_s             - this is a static list of values which map on to the string tag+number of the ValueFlags in order
    ///            
    ///            Labels
    ///            ------
    ///  
    ///            n_d             - descriptor of the name of the variable or scalar
    ///            
    ///            n_u             - this will result in the name of the units of the variable being displayed
    ///            
    ///            n_v             - this is a combined value (or variable value) and unit text label which combines the e and u labels with a space in between
    ///            
    ///            n_i             - this is an indirect link and references a valid guid for another scalar and displays its value
    ///            
    ///            n_j             - this is an indirect link  to a valid guid for a scalar which when filled in will result in the value scalar on this form
    ///                              being filled in with the variable related to the indirect scalars value
    ///             
    /// </summary>
    public class CScalarFormControlHelper : IDisposable, IScalarFormFormatter
    {
        #region Constants

        protected const char GuidSeparator = '-';

        protected const string GuidText = "guid";
        protected const string LinkText = "link";
        protected const string IndirectLinkText = "indirect";
        /// <summary>
        /// The separator splits control names such as "guid_n" and "n_e" into a base number and a
        /// suffix.
        /// </summary>
        protected const char  GuidXamlSeparator = '_';

        /// <summary>
        /// Marker used to describe a label as a descriptor.
        /// </summary>
        public const char DescriptorMarker = 'd';
        /// <summary>
        /// Marker used to describe a label as displaying units.
        /// </summary>
        protected const char UnitMarker = 'u';
        /// <summary>
        /// Marker used to describe and edit box displaying values
        /// </summary>
        public const char ValueMarker = 'e';
        /// <summary>
        /// Marker used to describe and edit box displaying high resolution serial number editing
        /// </summary>
        public const char ValueHRSerialNumberMarker = 'r';
        /// <summary>
        /// Marker used to describe and editor displaying a list
        /// </summary>
        protected const char ListMarker = 'l';
        /// <summary>
        /// Marker used to describe and editor displaying a set of static scalars
        /// </summary>
        protected const char ScalarsMarker = 's';
        /// <summary>
        /// Marker used to describe and editor displaying no units.
        /// </summary>
        protected const char NoUnitsMarker = 'n';
        /// <summary>
        /// Marker used to display a Linked Indirected indirected link.
        /// </summary>
        protected const char IndirectValueMarker = 'i';
        /// <summary>
        /// Marker used to display a Linked units dependent on an intermediate indirected link.
        /// </summary>
        protected const char IndirectUnitMarker = 'j';
        /// <summary>
        /// Marker used to display a combined value and controls.
        /// </summary>
        protected const char ValueAndUnitMarker = 'v';
        /// <summary>
        /// Marker to display error labels.
        /// </summary>
        public const char ErrorMarker = 'X';
        /// <summary>
        /// Marker to display the Table of sweep positions.
        /// </summary>
        protected const char ValueTableMarker = 't';
        /// <summary>
        /// Marker to display the link to the Event graph
        /// </summary>
        protected const char GraphMarker = 'g';
        /// <summary>
        /// Length of time in seconds a keyboard entry last before it times out
        /// </summary>
        protected const int TextEntryTimeoutTime = 5;
        #endregion
        #region Fields
        /// <summary>
        /// Reused patcher
        /// </summary>
        protected FieldPatcher FieldPatcher;

        private VariableDisplayCollection _localVariablesWithOverride = new VariableDisplayCollection();
        private Dictionary<Guid, AlternativeUnit> _scalarUnitOverrides = new Dictionary<Guid, AlternativeUnit>();
        private ScalarPool _scalars;
        private List<ILimitsPool> _limits;
        private bool _alreadyDisposed;
        private bool _useSystemOverrides;
        private bool _isEnabled = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scalars">Pool of scalars to use</param>
        /// <param name="variablesHandler">Variables handler to be used to get variables</param>
        /// <param name="preferences">Preferences to use</param>
        /// <param name="limits">Limits pool</param>
        /// <param name="scalarsEditable">Editable scalars object being used, can be null</param>
        /// <param name="viewType">Value from view type list indicating the view type to be used on overrides.</param>
        /// <param name="parent">Dialog window this object is on</param>
        public CScalarFormControlHelper(ScalarPool scalars, 
                                        IVariablesHandler variablesHandler, 
                                        IVariablePreferences preferences, 
                                        List<ILimitsPool> limits,
                                        IScalarsEditable scalarsEditable, 
                                        int viewType,
                                        Control parent)
        {
            CheckParameter.ForNull(preferences, null);
            CheckParameter.ForNull(variablesHandler, null);
            _scalars = scalars;
            Preferences = preferences;
            // Assigning through the property, not the field, is what subscribes this object to
            // each limits pool.
            Limits = limits;
            VariablesHandler = variablesHandler;
            ScalarsEditable = scalarsEditable;
            ViewType = viewType;
            // This needs Preferences to be set first, because it is passed to the patcher.
            FieldPatcher = new FieldPatcher(FieldPatchMode.None, "ENU", Preferences);
            // The scalars argument must not be null, because its Events are subscribed here and
            // detached again in Dispose(bool).
            _scalars.Events.OnChanged += scalar_Changed;
            Parent = parent;
        } // CScalarFormControlHelper
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets whether this object is enabled
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        } // IsEnabled


        /// <summary>
        /// Gets or sets the limits pool to be used to check values
        /// </summary>
        public List<ILimitsPool> Limits
        {
            get { return _limits; }
            set 
            {
                // The ordering of this if important do not change it
                DisconnectLimits();
                // DisconnectLimits unsubscribes from the old pools and then sets _limits to null.
                // Assigning the new list before that call would leave the old pools subscribed,
                // and the call would then wipe out the new list as well.
                _limits = value;
                ConnectLimits();
            }
        } // Limits


        /// <summary>
        /// Gets or sets limits ids to handle.  If null or empty then all limits changes will be handled
        /// </summary>
        public List<Guid> LimitsIdsToHandle
        {
            get;
            set;
        } // LimitsIdsToHandle

        /// <summary>
        /// Gets the pool of scalars that is in use
        /// </summary>
        public ScalarPool Scalars
        {
            get { return _scalars; }
        } // Scalars

        /// <summary>
        /// This property allows the user to specify whether control should showthe trailing zeros even for values that
        /// have at least one number displayed after the decimal point.  If true this will always show the number of 
        /// decimal places specified by the format, if false then it will display the number of decimals places required
        /// unless it is an integer.
        /// </summary>
        public bool KeepTrailingZeroes
        {
            get;
            set;
        } // KeepTrailingZeroes

        /// <summary>
        /// Gets or sets whether system variables overrides are going to be used.  If true then these will take precedence
        /// over the variable preferences and then the variables own overrides.
        /// </summary>
        public bool UseSystemOverrides
        {
            get 
            { 
                return _useSystemOverrides;
            }
            set
            {
                _useSystemOverrides = value;
                if ((value == true) && (VariablesHandler != null))
                {
                    // When this is false or there is no variables handler, null is used.
                    // MakeValueText then formats without system overrides.
                    VariableOverridesToUse = VariablesHandler.SystemOverrides;
                }
                else
                {
                    VariableOverridesToUse = null;
                }
            }
        } // UseSystemOverrides

        /// <summary>
        /// Gets reference to the controls in error
        /// </summary>
        public ScalarFormControlsInError ControlsInError
        {
            get;
            protected set;
        } // ControlsInError

        /// <summary>
        /// Gets whether this helper has controls in error
        /// </summary>
        public bool HasControlsInError
        {
            // A null ControlsInError counts as having no controls in error.
            get { return ((ControlsInError != null) && (ControlsInError.HasControlsInError)); }
        } // HasControlsInError


        /// <summary>
        /// Gets the variables preferences that is in use
        /// </summary>
        public IVariablePreferences Preferences
        {
            get;
            private set;
        } // Preferences

        /// <summary>
        /// Gets the variables handler that is in use
        /// </summary>
        public IVariablesHandler VariablesHandler
        {
            get;
            private set;
        } // VariablesHandler

        /// <summary>
        /// Gets the reference to the editable scalars object that is in use
        /// </summary>
        public IScalarsEditable ScalarsEditable
        {
            get;
            private set;
        } // ScalarsEditable

        /// <summary>
        /// Gets the type of view type being used
        /// </summary>
        protected int ViewType
        {
            get;
            private set;
        } // ViewType

        /// <summary>
        /// Gets the parent window of these controls
        /// </summary>
        protected Control Parent
        {
            get;
            private set;
        } // Parent

        /// <summary>
        /// Gets the variable overrides that are available to use
        /// </summary>
        public VariableOverrideCollection VariableOverridesToUse
        {
            get;
            protected set;
        } // VariableOverridesToUse

        #endregion

        #region Events
        /// <summary>
        /// Delegate used to implement fast multiple events handling
        /// </summary>
        /// <param name="sender">Sender of the events</param>
        /// <param name="e">Multiple event args to use</param>
        protected delegate void MultipleEventsDelegate(object sender, MultipleEventArgs e);
        #endregion

        #region Structures
        /// <summary>
        /// Structure used to keep a scalar id with an alternative unit
        /// </summary>
        public class AlternativeUnitForScalar
        {
            private readonly Guid _scalarId;
            private readonly AlternativeUnit _unit;
            /// <summary>
            /// Consructor for use
            /// </summary>
            /// <param name="scalarId">ScalarId to be used</param>
            /// <param name="unit">AlternateUnit to be used</param>
            public AlternativeUnitForScalar(Guid scalarId, AlternativeUnit unit)
            {
                _scalarId = scalarId;
                _unit = unit;
            }
            /// <summary>
            /// Gets the scalar id
            /// </summary>
            public Guid ScalarId
            {
                get
                {
                    return _scalarId;
                }
            }
            /// <summary>
            /// Gets the unit to be used
            /// </summary>
            public AlternativeUnit Unit
            {
                get
                {
                    return _unit;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method checks a value against the limits (preferred and algorithm) and scalar limits (if push dialog has been set).
        /// If the value is within scalar limits then the value is checked against algorithm limits.
        /// If the value is outside scalar limits then preferred limits are checked.
        /// If the value is out of preferred limits then the error message is returned and the limitedValue is set to NaN.
        /// If the value is within preferred limits and out of algorithm limits then the error message is returned and the the
        /// limitedValue is set to the appropriate limit value.
        /// If all limits succeed then an empty string is returned and the limitedValue is set to NaN.
        /// The current limits from the limits list are used in the check.
        /// </summary>
        /// <param name="value">Value to be checked, this is always in units based on the current variable preferences (nothing to do with your overriden value)</param>
        /// <param name="scalar">Boundaries are taken from here</param>
        /// <param name="variable">Variable related to the scalar.  This can be null but will affect algorithm limit checks that use variable information</param>
        /// <param name="preferences">Preferences that should be used to check values</param>
        /// <param name="limits">Limits to be used to check the value</param>
        /// <param name="scalarsEditable">Editable scalar</param>
        /// <param name="limitedValue">This contains the value that needs to be used if a limit failed, otherwise it is set to NaN</param>
        /// <returns>Empty string if sucessful otherwise it contains an error message</returns>
        public static string CheckValueInRange(double value,
                                               Scalar scalar,
                                               IVariableDisplay variable,
                                               IVariablePreferences preferences, 
                                               List<ILimitsPool> limits,
                                               IScalarsEditable scalarsEditable,
                                               out double limitedValue)
        {
            // check with regular limit checks (variable or indirect)
            string errorMessage = LimitsPool.CheckValueInRange(value, scalar, variable, preferences, limits, Resources.ScalarFormHelperEnterValueInRange, out limitedValue);

            // Now check included limits
            if (string.IsNullOrEmpty(errorMessage) == true)
            {
                // Scalar range checks are optional and run only when the LimitsPool check returned
                // no error. This overload always checks the entered value, not limitedValue.
                if (scalarsEditable != null)
                {
                    string scalarLimitError;
                    if (scalarsEditable.IsValueInRange(scalar.Id, value, out scalarLimitError) == false)
                    {
                        errorMessage = scalarLimitError;
                    }
                }
            }
            return errorMessage;
        } // CheckValueInRange


        /// <summary>
        /// This method checks a value against the limits (preferred and algorithm) and scalar limits (if push dialog has been set).
        /// If the value is within scalar limits then the value is checked against algorithm limits.
        /// If the value is outside scalar limits then preferred limits are checked.
        /// If the value is out of preferred limits then the error message is returned and the limitedValue is set to NaN.
        /// If the value is within preferred limits and out of algorithm limits then the error message is returned and the the
        /// limitedValue is set to the appropriate limit value.
        /// If all limits succeed then an empty string is returned and the limitedValue is set to NaN.
        /// The current limits from the limits list are used in the check.
        /// </summary>
        /// <param name="value">Value to be checked, this is always in units based on the current variable preferences (nothing to do with your overriden value)</param>
        /// <param name="scalar">Boundaries are taken from here</param>
        /// <param name="variable">Variable related to the scalar.  This can be null but will affect algorithm limit checks that use variable information</param>
        /// <param name="preferences">Preferences that should be used to check values</param>
        /// <param name="limits">Limits to be used to check the value</param>
        /// <param name="scalarsEditable">Editable scalar</param>
        /// <param name="overriddenFlags">Flags to be overridden, if 0 then no overrides are done</param>
        /// <param name="overriddenRangeId">If flags allow, the range id to be overridden in order to perform checks</param>
        /// <param name="limitedValue">This contains the value that needs to be used if a limit failed, otherwise it is set to NaN</param>
        /// <returns>Empty string if sucessful otherwise it contains an error message</returns>
        public static string CheckValueInRange(double value,
                                               Scalar scalar,
                                               IVariableDisplay variable,
                                               IVariablePreferences preferences,
                                               List<ILimitsPool> limits,
                                               IScalarsEditable scalarsEditable,
                                               int overriddenFlags,
                                               Guid overriddenRangeId,
                                               out double limitedValue)
        {
            // check with regular limit checks (variable or indirect)
            string errorMessage = LimitsPool.CheckValueInRange(value, scalar, variable, preferences, limits, Resources.ScalarFormHelperEnterValueInRange, overriddenFlags, overriddenRangeId, out limitedValue);

            // Now check included limits
            if (string.IsNullOrEmpty(errorMessage) == true)
            {
                if (scalarsEditable != null)
                {
                    string scalarLimitError;
                    // Check if the limit is number otherwise we checked it from above
                    double valueToUse = double.IsNaN(limitedValue) ? value : limitedValue;
                    // A non-NaN limitedValue is checked against the scalar's own range in place of
                    // the entered value. When limitedValue is NaN, the entered value is used.
                    if (scalarsEditable.IsValueInRange(scalar.Id, valueToUse, out scalarLimitError) == false)
                    {
                        errorMessage = scalarLimitError;
                    }
                }
            }
            return errorMessage;
        } // CheckValueInRange


        /// <summary>
        /// This method checks a value against the limits (preferred and algorithm) and scalar limits (if push dialog has been set).
        /// If the value is within scalar limits then the value is checked against algorithm limits.
        /// If the value is outside scalar limits then preferred limits are checked.
        /// If the value is out of preferred limits then the error message is returned and the limitedValue is set to NaN.
        /// If the value is within preferred limits and out of algorithm limits then the error message is returned and the the
        /// limitedValue is set to the appropriate limit value.
        /// If all limits succeed then an empty string is returned and the limitedValue is set to NaN.
        /// The current limits from the limits list are used in the check.
        /// </summary>
        /// <param name="value">Value to be checked, this is always in units based on the current variable preferences (nothing to do with your overriden value)</param>
        /// <param name="scalar">Boundaries are taken from here</param>
        /// <param name="variable">Variable related to the scalar.  This can be null but will affect algorithm limit checks that use variable information</param>
        /// <param name="preferences">Preferences that should be used to check values</param>
        /// <param name="limits">Limits to be used to check the value</param>
        /// <param name="scalarsEditable">Editable scalar</param>
        /// <param name="overriddenRangeId">Range Id to use when checking value limits</param>
        /// <param name="limitedValue">This contains the value that needs to be used if a limit failed, otherwise it is set to NaN</param>
        /// <returns>Empty string if sucessful otherwise it contains an error message</returns>
        public static string CheckValueInRange(double value,
                                               Scalar scalar,
                                               IVariableDisplay variable,
                                               IVariablePreferences preferences,
                                               List<ILimitsPool> limits,
                                               IScalarsEditable scalarsEditable,
                                               Guid overriddenRangeId,
                                               out double limitedValue)
        {
            // check with regular limit checks (variable or indirect)
            string errorMessage = LimitsPool.CheckValueInRange(value, scalar, variable, preferences, limits, Resources.ScalarFormHelperEnterValueInRange, overriddenRangeId, out limitedValue);

            // Now check included limits
            if (string.IsNullOrEmpty(errorMessage) == true)
            {
                if (scalarsEditable != null)
                {
                    string scalarLimitError;
                    // Check if the limit is number otherwise we checked it from above
                    double valueToUse = double.IsNaN(limitedValue) ? value : limitedValue;
                    // A non-NaN limitedValue is checked against the scalar's own range in place of
                    // the entered value. When limitedValue is NaN, the entered value is used.
                    if (scalarsEditable.IsValueInRange(scalar.Id, valueToUse, out scalarLimitError) == false)
                    {
                        errorMessage = scalarLimitError;
                    }
                }
            }
            return errorMessage;
        } // CheckValueInRange


        /// <summary>
        /// This method retrieves a scalar for a given id
        /// </summary>
        /// <param name="scalarGuid">Scalar guid to find</param>
        /// <returns>Valid scalar or null</returns>
        public Scalar GetScalar(Guid scalarGuid)
        {
            Scalar scalar = null;

            // An empty Guid or a missing pool returns null without a lookup. GetScalarAndVariable
            // and GetScalar(Guid, out) do not make the empty Guid check.
            if ((scalarGuid != Guid.Empty) && (_scalars != null))
            {
                scalar = _scalars[scalarGuid];
            }
            return scalar;
        } // GetScalar

        /// <summary>
        /// Retrieves the scalar and variable associated with a particular scalar id.
        /// </summary>
        /// <param name="controlGuid">ScalarId to retrieve information for</param>
        /// <returns>Valid scalar and corresponding variable or null if nothing with that id present</returns>
        public ScalarVariableWrapper GetScalarAndVariable(Guid controlGuid)
        {
            Scalar scalar = null;
            IVariableDisplay variable = null;

            if (_scalars != null)
            {
                scalar = _scalars[controlGuid];
                if (scalar != null)
                {
                    variable = GetVariable(scalar);
                }
            }
            // A wrapper is created only when the scalar exists; a variable that cannot be found is
            // passed as null.
            return scalar != null ? new ScalarVariableWrapper(scalar, variable, this) : null;
        } // GetScalarAndVariable

        /// <summary>
        /// Gets the list of scalar override variables
        /// </summary>
        /// <returns></returns>
        public List<AlternativeUnitForScalar> GetScalarOverrideList()
        {
            // This builds a new list on every call, so changing it does not change the stored
            // overrides.
            List<AlternativeUnitForScalar> returnlist = new List<AlternativeUnitForScalar>();
            foreach (Guid scalarId in _scalarUnitOverrides.Keys)
            {
                returnlist.Add(new AlternativeUnitForScalar(scalarId, _scalarUnitOverrides[scalarId]));
            }
            return returnlist;
        } // GetScalarOverrideList



        /// <summary>
        /// This will set override units in a list of variables associated with certain given scalars.  
        /// All will replace any previous variables that were in the list.
        /// </summary>
        /// <param name="overrides">Overridden variables to use</param>
        public void SetScalarOverrideList(List<AlternativeUnitForScalar> overrides)
        {
            CheckParameter.ForNull(overrides, null);
            // Clearing first means keys already held here cannot make Add throw. A ScalarId
            // repeated inside the overrides list still throws ArgumentException. Entries are only
            // stored here; each one reaches its variable when GetVariable first loads that
            // variable.
            ClearScalarOverrideList();
            foreach (AlternativeUnitForScalar overridePair in overrides)
            {
                _scalarUnitOverrides.Add(overridePair.ScalarId,  overridePair.Unit);
            }
        } // SetScalarOverrideList


        /// <summary>
        /// Clears all the overrides for this dialog.
        /// </summary>
        public void ClearScalarOverrideList()
        {
            // The keys are copied into a new list because removing entries while enumerating
            // Dictionary.Keys throws InvalidOperationException.
            foreach (Guid id in new List<Guid>(_scalarUnitOverrides.Keys))
            {
                // The key is removed before GetVariable is called. If GetVariable loads the
                // variable for the first time, it would otherwise find the key still present and
                // re-apply the override that is being cleared.
                _scalarUnitOverrides.Remove(id);
                Scalar scalar = GetScalar(id);
                VariableWithOverride variable = scalar != null ? GetVariable(scalar) as VariableWithOverride : null;
                if (variable != null)
                {
                    variable.SetOverride(VariableOverrideType.Video, null);
                }
                // Subscribers are notified for every removed id, even when no VariableWithOverride
                // was found for it.
                OnScalarOverrideChanged(id);
            }
        } // ClearScalarOverrideList
        /// <summary>
        /// This properly cleans up resources of this object
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose


        /// <summary>
        /// Event handler when a scalar has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void scalar_Changed(object sender, MultipleEventArgs e)
        {
        } // scalar_Changed

        /// <summary>
        /// This method appends an error message on a new line
        /// </summary>
        /// <param name="message">Message to append</param>
        /// <param name="fullMessage">Full message to append to</param>
        /// <returns>Combined message</returns>
        protected string AppendErrorMessage(string message, string fullMessage)
        {
            
            // fullMessage must not be null. For example, "" and "a" give "a", while "a" and "b"
            // give "a\nb".
            if (fullMessage.Length > 0)
            {
                return fullMessage + "\n" + message;
            }
            return message;
        } // AppendErrorMessage

        /// <summary>
        /// This method creates a label from the variable given the character code to work on
        /// </summary>
        /// <param name="variable">Variable to use to generate the data</param>
        /// <param name="descriptor">Character indicating what to display</param>
        /// <returns>Performed string or null</returns>
        protected string MakeText(IVariableDisplay variable, char descriptor)
        {
            // A null variable gives an empty string rather than null.
            if (variable != null)
            {
                if (descriptor == DescriptorMarker)
                {
                    return variable.GetCurrentName(Preferences, null);
                }
                // Every descriptor other than DescriptorMarker produces the units text, including
                // markers that are not units markers.
                return variable.GetCurrentUnits(Preferences);
            }
            return string.Empty;
        } // MakeText


        /// <summary>
        /// This method retrieves a string value for a given scalar
        /// </summary>
        /// <param name="scalar">Scalar to get the value for</param>
        /// <param name="variable">The associated variable</param>
        /// <returns>Formatted text</returns>
        protected string MakeValueText(Scalar scalar, IVariableDisplay variable)
        {
            string returnValue = string.Empty;
            if (scalar != null)
            {
                if (scalar.IsNumeric)
                {
                    if(variable != null)
                    // Note:  Recommend using different way to work in preferences rather than the Format, IsLimited and RemoveTrailingZeros properties of the variable
                    {
                        // Trailing zeros are removed unless KeepTrailingZeroes is set. Without a
                        // variable (below), they are always removed whatever that property says.
                        returnValue = variable.Format(scalar.GetNumericValue(), Preferences, VariableOverridesToUse, RemoveTrailingZeros:!KeepTrailingZeroes);
                    }
                    else
                    {
                        returnValue = DoubleFormatter.Format(scalar.GetNumericValue(), DoubleFormatter.DoubleFormat.e8, RemoveTrailingZeros: true);
                    }
                }
                else 
                {
                    // High resolution serial numbers are not numeric scalars, but they are still
                    // formatted from their numeric value. Without a variable, the Serial format is
                    // used.
                    if (scalar.StorageType == ValueStorageType.HiResSerialNumber)
                    {
                        if (variable != null)
                        {
                            returnValue = variable.Format(scalar.GetNumericValue(), Preferences, VariableOverridesToUse, RemoveTrailingZeros: !KeepTrailingZeroes );
                        }
                        else
                        {
                            returnValue = DoubleFormatter.Format(scalar.GetNumericValue(), DoubleFormatter.DoubleFormat.Serial, RemoveTrailingZeros: true);
                        }
                    }
                    else
                    {
                        // Any other non-numeric scalar is shown as its stored string, unformatted.
                        returnValue = scalar.GetString();
                    }
                }
            }
            return returnValue;
        } // MakeValueText

        #region Checking methods used on edit boxes
        /// <summary>
        /// This method checks a value against the limits (preferred and algorithm) and scalar limits (if push dialog has been set).
        /// If the value is within scalar limits then the value is checked against algorithm limits.
        /// If the value is outside scalar limits then preferred limits are checked.
        /// If the value is out of preferred limits then the error message is returned and the limitedValue is set to NaN.
        /// If the value is within preferred limits and out of algorithm limits then the error message is returned and the the
        /// limitedValue is set to the appropriate limit value.
        /// If all limits succeed then an empty string is returned and the limitedValue is set to NaN.
        /// </summary>
        /// <param name="value">Value to be checked, this is always in units based on the current variable preferences (nothing to do with your overriden value)</param>
        /// <param name="scalar">Boundaries are taken from here</param>
        /// <param name="variable">Variable related to the scalar.  This can be null but will affect algorithm limit checks that use variable information</param>
        /// <param name="limitedValue">This contains the value that needs to be used if a limit failed, otherwise it is set to NaN</param>
        /// <returns>Empty string if sucessful otherwise it contains an error message</returns>
        public string CheckValueInRange(double value, Scalar scalar, IVariableDisplay variable, out double limitedValue)
        {
             return CheckValueInRange(value, scalar, variable, Preferences, _limits, ScalarsEditable, out limitedValue);
        } // CheckValueInRange
        #endregion

        /// <summary>
        /// This method retrieves the scalar value for the given control
        /// </summary>
        /// <param name="controlGuid">Unique Id of the control to change the scalar for</param>
        /// <param name="scalarVariable">Related variable for units and names</param>
        /// <returns>Found copy of the scalar</returns>
        public Scalar GetScalar(Guid controlGuid, out IVariableDisplay scalarVariable)
        {
            Scalar scalar = null;
            scalarVariable = null;

            if (_scalars != null)
            {
                scalar = _scalars[controlGuid];
                if (scalar != null)
                {
                    scalarVariable = GetVariable(scalar);
                }
            }
            return scalar;
        } // GetScalar

        /// <summary>
        /// Gets a variable for a give scalar
        /// </summary>
        /// <param name="scalar">Scalar to get it from</param>
        /// <returns>Variable or null</returns>
        protected IVariableDisplay GetVariable(Scalar scalar)
        {
            IVariableDisplay variable = null;
            Guid variableId = GetVariableIdForScalar(scalar);

            if ((variableId != Guid.Empty) && (VariablesHandler != null))
            {
                IVariableDisplay localVariable = FindLocalVariable(variableId);
                if (localVariable == null)
                {
                    // Couldn't find it need to get it from the pool
                    localVariable = VariablesHandler.GetVariable(variableId);
                    if (localVariable != null)
                    {
                        // The variable has to be cached before SetOverrideForScalar runs below.
                        // That method calls GetVariable again and must find this instance through
                        // FindLocalVariable; otherwise it would fetch the variable again and
                        // recurse.
                        _localVariablesWithOverride.Add(localVariable);
                        localVariable.VariableChanged += LocalVariableChanged;
                        // A stored unit override is applied only when the variable is first loaded
                        // from the handler. The cache is keyed by variable id, so scalars that
                        // share a variable also share one instance and its Video override.
                        if (_scalarUnitOverrides.ContainsKey(scalar.Id) == true)
                        {
                            SetOverrideForScalar(scalar.Id, _scalarUnitOverrides[scalar.Id]);
                        }
                    }
                    
                }
                variable = localVariable;
            }
            return variable;
        } // GetVariable

        /// <summary>
        /// This method retrieves the variable for a given variable id
        /// </summary>
        /// <param name="variableId">Id of the variable</param>
        /// <returns>Valid variable or null</returns>
        protected IVariableDisplay GetVariable(Guid variableId)
        {
            IVariableDisplay variable = FindLocalVariable(variableId);
            if (variable == null)
            {
                // Couldn't find it need to get it from the pool
                if (VariablesHandler != null)
                {
                    // Variables fetched by id are cached and subscribed just as in
                    // GetVariable(Scalar), but no stored scalar override is applied here.
                    variable = VariablesHandler.GetVariable(variableId);
                    if (variable != null)
                    {
                        _localVariablesWithOverride.Add(variable);
                        variable.VariableChanged += LocalVariableChanged;
                    }
                }
            }
            return variable;
        } // GetVariable

        /// <summary>
        /// Gets the related indirect variable for a given scalar
        /// </summary>
        /// <param name="scalar">Scalar to get it from</param>
        /// <param name="variable">for reference and stops loop</param>
        /// <returns>Variable or null</returns>
        protected IVariableDisplay GetIndirectVariable(Scalar scalar, IVariableDisplay variable)
        {
            CheckParameter.ForNull(scalar, null);
            IVariableDisplay variableReturn = variable;
            // Only Guid-stored scalars redirect to another variable. In every other case,
            // including an empty Guid or an unknown id, the variable passed in is returned.
            if (scalar.StorageType == ValueStorageType.Guid)
            {
                Guid variableId = scalar.GetGuid();
                if (variableId != Guid.Empty)
                {
                    IVariableDisplay newVariable = GetVariable(variableId);
                    if (newVariable != null)
                    {
                        variableReturn = newVariable;
                    }
                }    
            }
            return variableReturn;
        } // GetIndirectVariable

        /// <summary>
        /// Checks if a variable is valid for a given scalar
        /// </summary>
        /// <param name="scalar">Scalar to check</param>
        /// <returns>True if valid otherwise false</returns>
        protected bool CheckVariableDefined(Scalar scalar)
        {
            IVariableDisplay variable = GetVariable(scalar);
            return variable != null;
        } // CheckVariableDefined

        /// <summary>
        /// Gets the variable id for a given scalar
        /// </summary>
        /// <param name="scalar">Scalar to be looked up</param>
        /// <returns></returns>
        protected Guid GetVariableIdForScalar(Scalar scalar)
        {
            Guid variableId = scalar.VariableId;
            // When no variable id is set, the scalar's own id is used as the variable id. A null
            // scalar throws.
            if (scalar.VariableId == Guid.Empty)
            {
                variableId = scalar.Id;
            }
            return variableId;
        } // GetVariableIdForScalar

        /// <summary>
        /// Method to test whether the control was to be linked
        /// </summary>
        /// <param name="controlName">name of the control</param>
        /// <returns>true if not unlinked</returns>
        public static bool ControlIsLinked(string controlName)
        {
            // A null controlName throws here. The match is a case-insensitive prefix test, so
            // "Guid_5" and "indirect_3" both count as linked.
            string test = controlName.ToLower();
            return (test.StartsWith(LinkText) || test.StartsWith(IndirectLinkText) || test.StartsWith(GuidText));
        } // ControlIsLinked

        /// <summary>
        /// This method is called when limits have changed
        /// </summary>
        /// <param name="rangeIdsChanged">List of ids changed</param>
        protected virtual void OnLimitsChanged(List<Guid> rangeIdsChanged)
        {
        } // OnLimitsChanged

        /// <summary>
        /// Retrieves the available units for a particular scalar
        /// </summary>
        /// <param name="scalar">Scalar to use</param>
        /// <returns>List of available units or null if a problem occurred</returns>
        protected ReadOnlyCollection<AlternativeUnit> GetAvailableUnits(Scalar scalar)
        {
            ReadOnlyCollection<AlternativeUnit> availableUnits;
            // Get the associated variable of the scalar
            IVariableDisplay variable = GetVariable(scalar);
            if (variable != null)
            {
                availableUnits = variable.GetAvailableUnits(CultureInfo.CurrentCulture, AvailableUnitsTypes.AllExceptGas);
            }
            else
            {
                // Callers receive an empty collection rather than null when the scalar has no
                // variable.
                availableUnits = new ReadOnlyCollection<AlternativeUnit>(new List<AlternativeUnit>());
            }
            return availableUnits;
        } // GetAvailableUnits

        /// <summary>
        /// Sets the override for a given scalar to the passed alternative unit
        /// </summary>
        /// <param name="scalarId">Scalar Id to override</param>
        /// <param name="overriddenUnits">Alternative units to use for override</param>
        protected void SetOverrideForScalar(Guid scalarId, AlternativeUnit overriddenUnits)
        {
            Scalar scalar = GetScalar(scalarId);
            if (scalar != null)
            {
                // Only variables that are VariableWithOverride can take an override. For any other
                // variable, nothing is stored and no change notification is raised.
                VariableWithOverride variable = GetVariable(scalar) as VariableWithOverride;
                if (variable != null)
                {
                    VariableOverride newOverride = new VariableOverride();
                    // Each setting receives its own clone of the preferences, so later changes to
                    // Preferences do not alter this override.
                    newOverride.AddSetting(OverrideSetting.Units, Preferences.Clone(), overriddenUnits.Units);
                    newOverride.AddSetting(OverrideSetting.Preferences, Preferences.Clone(), overriddenUnits.Preference);
                    for (int loop = 0; loop < overriddenUnits.MultiplierTypes.Length; loop++)
                    {
                        // Multiplier types occupy consecutive setting slots after
                        // OverrideSetting.MultiplierTypes. Three entries, for example, go to
                        // MultiplierTypes, MultiplierTypes + 1 and MultiplierTypes + 2.
                        newOverride.AddSetting(OverrideSetting.MultiplierTypes + loop, (int)overriddenUnits.MultiplierTypes[loop]);
                    }
                    variable.SetOverride(VariableOverrideType.Video , newOverride);
                    // The indexer is used rather than Add, so setting an override for a scalar
                    // that already has one replaces it without throwing.
                    _scalarUnitOverrides[scalar.Id] = overriddenUnits;
                    OnScalarOverrideChanged(scalar.Id);
                }
            }
        } // SetOverrideForScalar

        /// <summary>
        /// This method is called when a scalar override has changed.
        /// </summary>
        /// <param name="scalarId"></param>
        protected virtual void OnScalarOverrideChanged(Guid scalarId)
        {
        } // OnScalarOverrideChanged

        /// <summary>
        /// This virtual internal method clears up the resources of this object or its subclasses.
        /// </summary>
        /// <param name="isDisposing"></param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Repeated Dispose calls return here, so handlers are never removed twice.
            if (_alreadyDisposed == true)
            {
                return;
            }
            if (isDisposing == true)
            {
                // Handlers are detached so the scalar pool, limits pools and variables stop
                // calling into this object. After this point, _scalars and the variable cache are
                // null, and most methods would throw if called.
                _scalars.Events.OnChanged -= scalar_Changed;
                DisconnectLimits();
                // Handlers must be removed before the list is cleared and nulled, because the list
                // is the only record of which variables were subscribed.
                for (int loop = 0; loop < _localVariablesWithOverride.Count; loop ++)
                {
                    _localVariablesWithOverride[loop].VariableChanged -= LocalVariableChanged;
                }
                _localVariablesWithOverride.Clear();
                _localVariablesWithOverride = null;

                VariablesHandler = null;
                _scalarUnitOverrides = null;
                Parent = null;
                _scalars = null;
            }
            // The flag is set even when isDisposing is false, so a later call will not run the
            // managed cleanup.
            _alreadyDisposed = true;
        } // Dispose

        /// <summary>
        /// This method is called when a local variable has changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        protected virtual void LocalVariableChanged(object sender, VariableEventArgs e)
        {
        } // LocalVariableChanged

        /// <summary>
        /// Returns a character marker to be used for comparison from a label/textbox name
        /// </summary>
        /// <param name="name">Label/Textbox name</param>
        /// <returns>Character or empty</returns>
        protected char GetMarker(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Only the final character of the name is used, lowercased. For example, "12_E"
                // gives 'e'. A null or empty name gives a space, which matches no marker.
                string lastChar= name.Substring(name.Length - 1);
                return lastChar.ToLower()[0];
            }
            return ' ';
        } // GetMarker
        #endregion

        #region Private methods
        /// <summary>
        /// Looks for a local variable 
        /// </summary>
        /// <param name="variableId">Variable to look for</param>
        /// <returns>Valid variable or null if not found</returns>
        private IVariableDisplay FindLocalVariable(Guid variableId)
        {
            IVariableDisplay variable = null;
            // This is a linear search that returns the first cached variable with a matching id.
            // The cache never holds two entries with the same id, because entries are added only
            // after a failed lookup.
            for (int index = 0; index < _localVariablesWithOverride.Count; index++)
            {
                IVariableDisplay thisVariable = _localVariablesWithOverride[index];
                if (thisVariable.Id == variableId)
                {
                    variable = thisVariable;
                    break;
                }
            }
            return variable;
        } // FindLocalVariable

        /// <summary>
        /// This method hooks up the limits pool to the object
        /// </summary>
        private void ConnectLimits()
        {
            // A null list subscribes to nothing, and the Limits getter then returns null.
            if (_limits != null)
            {
                foreach (ILimitsPool limitsPool in _limits)
                {
                    limitsPool.Events.OnChanged += limitsPool_Changed;
                }
            }
        } // ConnectLimits

        /// <summary>
        /// This method unhooks the limits pool from the object
        /// </summary>
        private void DisconnectLimits()
        {
            if (_limits != null)
            {
                foreach (ILimitsPool limitsPool in _limits)
                {
                    limitsPool.Events.OnChanged -= limitsPool_Changed;
                }
                // Nulling the field here is why the Limits setter must call this before assigning.
                _limits = null;
            }
        } // DisconnectLimits

        /// <summary>
        /// This method is called when the limits pool changes.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">EventArgs referring to the event</param>
        private void limitsPool_Changed(object sender, MultipleEventArgs e)
        {
            bool handleEvent = true;
            // Check if this is doing selective notification
            if (LimitsIdsToHandle != null && LimitsIdsToHandle.Count > 0)
            {
                // If we are selectively notifying then check if the ids have changed
                bool found = false;
                // Only LimitChangedEventArgs entries are considered. A batch holding other event
                // types alone is dropped while LimitsIdsToHandle is non-empty.
                for (int index = 0; index < e.Count; index++)
                {
                    LimitChangedEventArgs limitChanged = e[index] as LimitChangedEventArgs;
                    if (limitChanged != null)
                    {
                        if (LimitsIdsToHandle.Contains(limitChanged.LimitId) == true)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                // If nothing changed do not handle the event
                if (found == false)
                {
                    handleEvent = false;
                }
            }

            if (handleEvent == true)
            {
                if (App.InvokeRequiredForUI)
                {
                    // BeginInvoke queues the work, so LimitsPoolChanged runs later on the UI
                    // thread rather than before this handler returns.
                    App.BeginInvokeForUI(new MultipleEventsDelegate(LimitsPoolChanged), sender, e);
                }
                else
                {
                    LimitsPoolChanged(sender, e);
                }
            }
        } // limitsPool_Changed

        /// <summary>
        /// This method is called when the limits pool changes.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">EventArgs referring to the event</param>
        private void LimitsPoolChanged(object sender, MultipleEventArgs e)
        {
            // This only tests whether any LimitChanged entry exists. Batches without one never
            // reach OnLimitsChanged.
            LimitChangedEventArgs limitsChanged = e.GetLastOccurrence(LimitBasedArgTypes.LimitChanged) as LimitChangedEventArgs;

            // Ignore delays here we will do it at the control level
            if (limitsChanged != null)
            {
                // Make a list of limits that are changed
                List<Guid> limitsIdsChanged = new List<Guid>();
                foreach (SingleEventArgs args in e)
                {
                    LimitChangedEventArgs limitChanged = args as LimitChangedEventArgs;
                    if (limitChanged != null)
                    {
                        // Duplicate ids are dropped, and the first-seen order is kept. For
                        // example, ids A, B, A produce the list A, B.
                        if (limitsIdsChanged.Contains(limitChanged.LimitId) == false)
                        {
                            limitsIdsChanged.Add(limitChanged.LimitId);
                        }
                    }
                }
                OnLimitsChanged(limitsIdsChanged);
            }
        } // LimitsPoolChanged
        #endregion
    } // CScalarFormControlHelper



    /// <summary>
    /// This class inherits from collection of strings and represents the collection
    /// of switch text strings that form the static choices for textual scalars or corresponding 
    /// this could be a list of choices from a variable or switch text which has multiple presentations of the
    /// same value.
    /// </summary>
    public class ScalarFormList : ObservableCollection<string>
    {
            
        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="variable">Variable to use</param>
        /// <param name="variablesHandler">Variables handler that owns this variable</param>
        /// <param name="preferences">Preferences that should be used to determine the presentation of the variable</param>
        /// <param name="overrides">Overrides to use</param>
        /// <param name="includeUnits">If true then for each item in the list of choices that is returned from the variable units will
        /// also be included.</param>
        public ScalarFormList(IVariableDisplay variable, IVariablesHandler variablesHandler, IVariablePreferences preferences, VariableOverrideCollection overrides, bool includeUnits = true) 
        {
            CheckParameter.ForNull(variable, null);
            CheckParameter.ForNull(variablesHandler, null);
            CheckParameter.ForNull(preferences, null);
            // Switch text takes precedence over a variable list. A variable that is neither leaves
            // the collection empty.
            if (variable.IsSwitchText == true)
            {
                // static switch text the list is contained within the switch itself
                string[] list = variable.GetSwitchText(preferences, overrides);
                foreach (string item in list)
                {
                    Add(item);
                }
            }
            else if (variable.IsVariableList)
            {
                // The list is a list of variables
                List<Guid> variableIds = variable.GetVariableIds();
                foreach (Guid variableId in variableIds)
                {
                    IVariableDisplay variableToUse = variablesHandler.GetVariable(variableId);
                    // An empty string stands in for a variable that cannot be found. This keeps
                    // each entry at the same position as its id, which matters because
                    // ScalarFormListView treats the scalar's integer value as a list index.
                    Add (variableToUse != null ? MakeText(variableToUse, preferences, overrides, includeUnits) : string.Empty);
                }
            }
            // else problem do nothing
        } // ScalarFormList

        /// <summary>
        /// This method returns a text string which combines the value and units
        /// </summary>
        /// <param name="variableToUse">Variable to use for value</param>
        /// <param name="preferences">Preferences to be used</param>
        /// <param name="overrides">Overrides to use</param>
        /// <param name="includeUnits">Whether to include units as well</param>
        /// <returns>Formatted text</returns>
        private string MakeText(IVariableDisplay variableToUse, IVariablePreferences preferences, VariableOverrideCollection overrides, bool includeUnits)
        {
            // For example, name "Pressure" with units "bar" gives "Pressure (bar)". When units are
            // empty or includeUnits is false, the name is returned alone.
            string name = variableToUse.GetCurrentName(preferences, "{0}", overrides);
            string units = variableToUse.GetCurrentUnits(preferences, overrides);
            StringBuilder resultString = new StringBuilder(name);
            if ((includeUnits == true) && (string.IsNullOrEmpty(units) == false))
            {
                resultString.Append(" (");
                resultString.Append(units);
                resultString.Append(")");
            }
            return resultString.ToString();
        } // MakeText
    } // class CScalarFormList

    /// <summary>
    /// This class inherits from list collection view and handles the current changed methods
    /// so that the value is set on the list
    /// </summary>
    public class ScalarFormListView : ListCollectionView
    {
        private readonly Scalar _scalar;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scalar">Scalar to be bound to the view</param>
        /// <param name="list">Collection to construct the list views with</param>
        public ScalarFormListView(Scalar scalar, ScalarFormList list) : base(list)
        {
            // The scalar must not be null, because it is read here and written whenever the
            // current item changes.
            _scalar = scalar;
            if (scalar.IsNumeric == true)
            {
                // The scalar's integer value is treated as an index into the list. A negative or
                // too-large value leaves the view's default current item, and non-numeric scalars
                // are not positioned at all.
                int indexOfList = scalar.GetInt();
                if ((indexOfList >= 0) && (indexOfList < list.Count))
                {
                    SetCurrent(list[indexOfList], indexOfList);
                }
            }
        } // ScalarFormListView

        /// <summary>
        /// This method is called when the current has been changed
        /// It is overridden so that the list object which implements IndexOf can be utilised
        /// to set the value of the scalar.  
        /// All methods are still handled by the base class invoked via base.OnCurrentChanged
        /// </summary>
        protected override void OnCurrentChanged()
        {
            // Prevent a race condition here
            if (!IgnoreCurrentChanged)
            {
                ScalarFormList list = SourceCollection as ScalarFormList;
                // IndexOf returns the first match, so duplicate strings in the list always select
                // the lowest index. SourceCollection is always the ScalarFormList passed to the
                // constructor.
                int index = list.IndexOf(CurrentItem as string);
                // The scalar is written only when the selection maps to a list entry (IndexOf
                // returns -1 for no current item) and differs from the stored value. This avoids
                // re-setting an unchanged value.
                if ((index >= 0) && (index != _scalar.GetInt()))
                {
                    _scalar.SetValue(index);
                }
                // When IgnoreCurrentChanged is true, this base call is skipped as well. In that
                // case no CurrentChanged notification is raised at all.
                base.OnCurrentChanged();
            }
        } // OnCurrentChanged

        /// <summary>
        /// Gets or sets whether to handle current changed events
        /// If set to false then the event will not be handled and set the scalar.
        /// May need to set this to false to fix up rounding anomalies on a check
        /// </summary>
        public bool IgnoreCurrentChanged
        {
            get;
            set;
        } // IgnoreCurrentChanged
    } // ScalarFormListView
}
