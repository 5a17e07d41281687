// Stand-in for the outside library CalroVex.CommonComponents.Variables (not available): the user's preferences
// for showing variables.
using System;

namespace CalroVex.CommonComponents.Variables
{
    public class VariablePreferenceEventArgs : EventArgs
    {
    }

    public interface IVariablePreferences
    {
        event EventHandler<VariablePreferenceEventArgs> PreferenceChanged;
        IVariablePreferences Clone();
    }

    /// <summary>
    /// Preferences holding one choice: the unit system. A variable without an override shows the alternative unit
    /// whose Preference equals UnitSystem (ignoring case), else its own units.
    /// </summary>
    public class VariablePreferences : IVariablePreferences
    {
        private string _unitSystem;

        public event EventHandler<VariablePreferenceEventArgs> PreferenceChanged;

        /// <summary>Setting a different value raises PreferenceChanged.</summary>
        public string UnitSystem
        {
            get { return _unitSystem; }
            set
            {
                if (!string.Equals(_unitSystem, value, StringComparison.Ordinal))
                {
                    _unitSystem = value;
                    PreferenceChanged?.Invoke(this, new VariablePreferenceEventArgs());
                }
            }
        }

        public IVariablePreferences Clone()
        {
            return new VariablePreferences { _unitSystem = _unitSystem };
        }
    }
}
