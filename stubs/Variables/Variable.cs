// Stand-in for the outside library CalroVex.CommonComponents.Variables (not available): variables, which say how
// a scalar's stored value is named, converted to its units, formatted and parsed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.Variables
{
    public enum NumberParseErrorCode
    {
        None,
        InvalidNumber,
        InvalidUnits,
        NotANumber = InvalidNumber,
    }

    public class VariableEventArgs : EventArgs
    {
        public VariableEventArgs(Guid variableId)
        {
            VariableId = variableId;
        }

        public Guid VariableId { get; }
    }

    public interface IVariableDisplay
    {
        Guid Id { get; }
        bool IsSwitchText { get; }
        bool IsVariableList { get; }
        double MaxRange { get; }
        event EventHandler<VariableEventArgs> VariableChanged;
        string GetCurrentName(IVariablePreferences preferences = null, string format = null, VariableOverrideCollection overrides = null);
        string GetCurrentUnits(IVariablePreferences preferences, VariableOverrideCollection overrides = null);
        string Format(double value, IVariablePreferences preferences, VariableOverrideCollection overrides = null,
                      bool RemoveTrailingZeros = false, int precisionOverride = 0, bool appendUnits = false);
        double ConvertToDisplay(double value, IVariablePreferences preferences, VariableOverrideCollection overrides);
        double ConvertFromDisplay(double value, IVariablePreferences preferences, VariableOverrideCollection overrides);
        string[] GetSwitchText(IVariablePreferences preferences, VariableOverrideCollection overrides);
        List<Guid> GetVariableIds();
        ReadOnlyCollection<AlternativeUnit> GetAvailableUnits(CultureInfo culture, AvailableUnitsTypes types);
    }

    public interface IVariableParse
    {
        bool TryParse(string text, IVariablePreferences preferences, VariableOverrideCollection overrides,
                      ref double value, ref NumberParseErrorCode error);
    }

    public interface IVariableSettings
    {
        DoubleFormatter.DoubleFormat GetOutputStyle(IVariablePreferences preferences, VariableOverrideCollection overrides);
        int GetPrecision(IVariablePreferences preferences, VariableOverrideCollection overrides);
    }

    /// <summary>
    /// A variable: name, units (displayed = stored * scale + offset), output style and precision, optional switch
    /// texts or list of variables, and alternative units. The unit shown is chosen by, in order: the override for
    /// this variable in the overrides passed, the variable's own override (VariableWithOverride), the unit
    /// system of VariablePreferences, else the variable's own units.
    /// </summary>
    public class Variable : IVariableDisplay, IVariableParse, IVariableSettings
    {
        private readonly Definition _definition;

        public Variable(Guid id, string name, string units = "", double scale = 1, double offset = 0)
        {
            CheckParameter.ForNull(name, "name");
            _definition = new Definition
            {
                Id = id,
                Name = name,
                BaseUnit = new AlternativeUnit(units ?? string.Empty, scale, offset),
            };
        }

        /// <summary>A variable sharing the definition of another (see VariableWithOverride).</summary>
        protected Variable(Variable source)
        {
            CheckParameter.ForNull(source, "source");
            _definition = source._definition;
        }

        public event EventHandler<VariableEventArgs> VariableChanged;

        public Guid Id { get { return _definition.Id; } }
        public string Name { get { return _definition.Name; } }
        /// <summary>The variable's own units.</summary>
        public string Units { get { return _definition.BaseUnit.Units; } }

        public DoubleFormatter.DoubleFormat OutputStyle
        {
            get { return _definition.OutputStyle; }
            set { _definition.OutputStyle = value; }
        }

        /// <summary>Decimals of the F style (3 unless set).</summary>
        public int Precision
        {
            get { return _definition.Precision; }
            set { _definition.Precision = value; }
        }

        /// <summary>Texts of the values 0, 1, ...; Format shows them and TryParse reads them.</summary>
        public string[] SwitchTexts
        {
            get { return _definition.SwitchTexts; }
            set { _definition.SwitchTexts = value; }
        }

        /// <summary>Ids of the variables the values 0, 1, ... stand for.</summary>
        public Guid[] VariableList
        {
            get { return _definition.VariableList; }
            set { _definition.VariableList = value; }
        }

        public bool IsSwitchText { get { return SwitchTexts != null && SwitchTexts.Length > 0; } }
        public bool IsVariableList { get { return !IsSwitchText && VariableList != null && VariableList.Length > 0; } }

        /// <summary>Largest value: the last switch text or list index, else the value set (int.MaxValue unless set).</summary>
        public double MaxRange
        {
            get
            {
                if (IsSwitchText) return SwitchTexts.Length - 1;
                if (IsVariableList) return VariableList.Length - 1;
                return _definition.MaxRange;
            }
            set { _definition.MaxRange = value; }
        }

        public void AddAlternativeUnit(AlternativeUnit unit)
        {
            CheckParameter.ForNull(unit, "unit");
            lock (_definition.Alternatives)
            {
                _definition.Alternatives.Add(unit);
            }
        }

        /// <summary>The variable's own units first, then its alternative units.</summary>
        public ReadOnlyCollection<AlternativeUnit> GetAvailableUnits(CultureInfo culture, AvailableUnitsTypes types)
        {
            List<AlternativeUnit> units = new List<AlternativeUnit> { _definition.BaseUnit };
            lock (_definition.Alternatives)
            {
                units.AddRange(_definition.Alternatives);
            }
            return units.AsReadOnly();
        }

        public string GetCurrentName(IVariablePreferences preferences = null, string format = null, VariableOverrideCollection overrides = null)
        {
            return string.IsNullOrEmpty(format) ? Name : string.Format(format, Name);
        }

        public string GetCurrentUnits(IVariablePreferences preferences, VariableOverrideCollection overrides = null)
        {
            return CurrentUnit(preferences, overrides).Units;
        }

        public double ConvertToDisplay(double value, IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            return CurrentUnit(preferences, overrides).ToDisplay(value);
        }

        public double ConvertFromDisplay(double value, IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            return CurrentUnit(preferences, overrides).FromDisplay(value);
        }

        public DoubleFormatter.DoubleFormat GetOutputStyle(IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            return OutputStyle;
        }

        public int GetPrecision(IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            return Precision;
        }

        public string[] GetSwitchText(IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            return IsSwitchText ? (string[])SwitchTexts.Clone() : new string[0];
        }

        public List<Guid> GetVariableIds()
        {
            return IsVariableList ? new List<Guid>(VariableList) : new List<Guid>();
        }

        /// <summary>
        /// The stored value shown in the current units with the variable's style and precision (precisionOverride
        /// 0: none); a switch text or the listed variable's name for the values 0, 1, ... of those variables.
        /// </summary>
        public string Format(double value, IVariablePreferences preferences, VariableOverrideCollection overrides = null,
                             bool RemoveTrailingZeros = false, int precisionOverride = 0, bool appendUnits = false)
        {
            string choice = ChoiceText(value, preferences, overrides);
            if (choice != null)
            {
                return choice;
            }
            AlternativeUnit unit = CurrentUnit(preferences, overrides);
            int precision = precisionOverride > 0 ? precisionOverride : Precision;
            string text = DoubleFormatter.Format(unit.ToDisplay(value), OutputStyle, precision, RemoveTrailingZeros);
            return appendUnits && text.Length > 0 && unit.Units.Length > 0 ? text + " " + unit.Units : text;
        }

        /// <summary>
        /// Reads "number [units]" (or a switch text, or "#hex") and gives the stored value; a number without
        /// units is in the current units. Errors: InvalidNumber, InvalidUnits.
        /// </summary>
        public bool TryParse(string text, IVariablePreferences preferences, VariableOverrideCollection overrides,
                             ref double value, ref NumberParseErrorCode error)
        {
            text = (text ?? string.Empty).Trim();
            if (IsSwitchText)
            {
                int index = Array.FindIndex(SwitchTexts, s => string.Equals(s, text, StringComparison.CurrentCultureIgnoreCase));
                if (index >= 0)
                {
                    value = index;
                    error = NumberParseErrorCode.None;
                    return true;
                }
            }
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                long hex;
                if (long.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hex))
                {
                    value = hex;
                    error = NumberParseErrorCode.None;
                    return true;
                }
                error = NumberParseErrorCode.InvalidNumber;
                return false;
            }

            double number = double.NaN;
            int length = text.Length;
            while (length > 0 && !TryReadNumber(text.Substring(0, length), out number))
            {
                length--;
            }
            if (length == 0)
            {
                error = NumberParseErrorCode.InvalidNumber;
                return false;
            }
            string unitsText = text.Substring(length).Trim();
            AlternativeUnit unit = unitsText.Length == 0 ? CurrentUnit(preferences, overrides) : FindUnit(unitsText, null);
            if (unit == null)
            {
                error = NumberParseErrorCode.InvalidUnits;
                return false;
            }
            value = unit.FromDisplay(number);
            error = NumberParseErrorCode.None;
            return true;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>The variable's own override; none for a plain Variable.</summary>
        protected virtual VariableOverride OwnOverride
        {
            get { return null; }
        }

        protected void OnVariableChanged()
        {
            VariableChanged?.Invoke(this, new VariableEventArgs(Id));
        }

        private AlternativeUnit CurrentUnit(IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            VariableOverride chosen = overrides != null ? overrides[Id] : null;
            AlternativeUnit unit = chosen != null ? FindUnit(chosen.Units, chosen.Preference) : null;
            if (unit == null && OwnOverride != null)
            {
                unit = FindUnit(OwnOverride.Units, OwnOverride.Preference);
            }
            VariablePreferences known = preferences as VariablePreferences;
            if (unit == null && known != null && !string.IsNullOrEmpty(known.UnitSystem))
            {
                unit = FindUnit(null, known.UnitSystem);
            }
            return unit ?? _definition.BaseUnit;
        }

        /// <summary>The available unit named units (exact case first), else the first of unit system preference.</summary>
        private AlternativeUnit FindUnit(string units, string preference)
        {
            ReadOnlyCollection<AlternativeUnit> available = GetAvailableUnits(CultureInfo.CurrentCulture, AvailableUnitsTypes.AllExceptGas);
            if (!string.IsNullOrEmpty(units))
            {
                foreach (StringComparison comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                {
                    foreach (AlternativeUnit unit in available)
                    {
                        if (string.Equals(unit.Units, units, comparison))
                        {
                            return unit;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(preference))
            {
                foreach (AlternativeUnit unit in available)
                {
                    if (string.Equals(unit.Preference, preference, StringComparison.OrdinalIgnoreCase))
                    {
                        return unit;
                    }
                }
            }
            return null;
        }

        private string ChoiceText(double value, IVariablePreferences preferences, VariableOverrideCollection overrides)
        {
            if (!IsSwitchText && !IsVariableList)
            {
                return null;
            }
            int index = (int)Math.Round(value);
            if (index != value || index < 0 || index > MaxRange)
            {
                return null;
            }
            if (IsSwitchText)
            {
                return SwitchTexts[index];
            }
            Variable listed = VariablesManager.Instance.FindVariable(VariableList[index]);
            return listed != null ? listed.GetCurrentName(preferences, null, overrides) : null;
        }

        private static bool TryReadNumber(string text, out double number)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                && !double.IsNaN(number) && !double.IsInfinity(number);
        }

        /// <summary>What a Variable and the VariableWithOverride copies made from it share.</summary>
        private class Definition
        {
            public Guid Id;
            public string Name;
            public AlternativeUnit BaseUnit;
            public DoubleFormatter.DoubleFormat OutputStyle = DoubleFormatter.DoubleFormat.F;
            public int Precision = 3;
            public string[] SwitchTexts;
            public Guid[] VariableList;
            public double MaxRange = int.MaxValue;
            public readonly List<AlternativeUnit> Alternatives = new List<AlternativeUnit>();
        }
    }

    /// <summary>
    /// A variable with overrides of its own, sharing the definition of the registered Variable it is made from
    /// (VariablesHandler.GetVariable hands out a new one each time, so overrides stay with their user).
    /// </summary>
    public class VariableWithOverride : Variable
    {
        private readonly Dictionary<VariableOverrideType, VariableOverride> _overrides = new Dictionary<VariableOverrideType, VariableOverride>();

        public VariableWithOverride(Variable source) : base(source)
        {
        }

        /// <summary>Sets (or, with null, clears) an override and raises VariableChanged.</summary>
        public void SetOverride(VariableOverrideType type, VariableOverride value)
        {
            lock (_overrides)
            {
                if (value == null)
                {
                    _overrides.Remove(type);
                }
                else
                {
                    _overrides[type] = value;
                }
            }
            OnVariableChanged();
        }

        protected override VariableOverride OwnOverride
        {
            get
            {
                lock (_overrides)
                {
                    VariableOverride value;
                    return _overrides.TryGetValue(VariableOverrideType.Video, out value) ? value : null;
                }
            }
        }
    }
}
