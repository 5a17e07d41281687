// Stand-in for the outside library CalroVex.CommonComponents.Variables (not available): alternative units and the
// overrides that select one of them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalroVex.CommonComponents.Variables
{
    public enum AvailableUnitsTypes
    {
        AllExceptGas,
    }

    public enum VariableOverrideType
    {
        Video,
    }

    /// <summary>What an override sets; MultiplierTypes + i is the i-th multiplier type.</summary>
    public enum OverrideSetting
    {
        Units,
        Preferences,
        MultiplierTypes,
    }

    /// <summary>A unit a variable can be shown in: displayed = stored * Scale + Offset.</summary>
    public class AlternativeUnit
    {
        public AlternativeUnit(string units, double scale = 1, double offset = 0, string preference = null,
                               params int[] multiplierTypes)
        {
            CheckUnits(units, scale);
            Units = units;
            Scale = scale;
            Offset = offset;
            Preference = preference;
            MultiplierTypes = multiplierTypes ?? new int[0];
        }

        public string Units { get; }
        public double Scale { get; }
        public double Offset { get; }
        /// <summary>Unit system this unit belongs to (matched with VariablePreferences.UnitSystem).</summary>
        public string Preference { get; }
        public int[] MultiplierTypes { get; }

        public double ToDisplay(double stored)
        {
            return stored * Scale + Offset;
        }

        public double FromDisplay(double displayed)
        {
            return (displayed - Offset) / Scale;
        }

        private static void CheckUnits(string units, double scale)
        {
            if (units == null)
            {
                throw new ArgumentNullException("units");
            }
            if (scale == 0 || double.IsNaN(scale) || double.IsInfinity(scale))
            {
                throw new ArgumentOutOfRangeException("scale");
            }
        }
    }

    /// <summary>Settings that choose how one variable is shown (its units, by name or by unit system).</summary>
    public class VariableOverride
    {
        private readonly Dictionary<int, int> _multipliers = new Dictionary<int, int>();

        public VariableOverride()
        {
        }

        public string Units { get; private set; }
        public string Preference { get; private set; }

        public ReadOnlyCollection<int> MultiplierTypes
        {
            get
            {
                List<int> list = new List<int>();
                for (int i = 0; _multipliers.ContainsKey(i); i++)
                {
                    list.Add(_multipliers[i]);
                }
                return list.AsReadOnly();
            }
        }

        public void AddSetting(OverrideSetting setting, IVariablePreferences preferences, string value)
        {
            if (setting == OverrideSetting.Units)
            {
                Units = value;
            }
            else if (setting == OverrideSetting.Preferences)
            {
                Preference = value;
            }
            else
            {
                throw new ArgumentException("Setting " + setting + " takes a number.", "setting");
            }
        }

        public void AddSetting(OverrideSetting setting, int value)
        {
            if (setting < OverrideSetting.MultiplierTypes)
            {
                throw new ArgumentException("Setting " + setting + " takes a text.", "setting");
            }
            _multipliers[setting - OverrideSetting.MultiplierTypes] = value;
        }
    }

    /// <summary>Overrides by variable id (for instance the system overrides of a VariablesHandler).</summary>
    public class VariableOverrideCollection
    {
        private readonly Dictionary<Guid, VariableOverride> _overrides = new Dictionary<Guid, VariableOverride>();

        /// <summary>The override of a variable, or null; setting null removes it.</summary>
        public VariableOverride this[Guid variableId]
        {
            get
            {
                lock (_overrides)
                {
                    VariableOverride value;
                    return _overrides.TryGetValue(variableId, out value) ? value : null;
                }
            }
            set
            {
                lock (_overrides)
                {
                    if (value == null)
                    {
                        _overrides.Remove(variableId);
                    }
                    else
                    {
                        _overrides[variableId] = value;
                    }
                }
            }
        }
    }

    public class VariableDisplayCollection : Collection<IVariableDisplay>
    {
    }
}
