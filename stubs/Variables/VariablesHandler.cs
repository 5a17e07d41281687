// Stand-in for the outside library CalroVex.CommonComponents.Variables (not available): the registry of variables
// and the handler an application gives its controls.
using System;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.Variables
{
    public enum VariablesHandlerSettingsType
    {
        UserScalars,
    }

    /// <summary>Registry of the variables by id.</summary>
    public sealed class VariablesManager
    {
        private readonly Dictionary<Guid, Variable> _variables = new Dictionary<Guid, Variable>();

        public static VariablesManager Instance { get; } = new VariablesManager();

        /// <summary>Registers a variable, replacing one with the same id.</summary>
        public Variable Register(Variable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            lock (_variables)
            {
                _variables[variable.Id] = variable;
            }
            return variable;
        }

        /// <summary>The registered variable, or null.</summary>
        public Variable FindVariable(Guid variableId)
        {
            lock (_variables)
            {
                Variable variable;
                return _variables.TryGetValue(variableId, out variable) ? variable : null;
            }
        }
    }

    public interface IVariablesHandler
    {
        IVariablePreferences VariablePreferences { get; }
        VariableOverrideCollection SystemOverrides { get; }
        IVariableDisplay GetVariable(Guid variableId);
        void LoadSettings(VariablesHandlerSettingsType type, object source);
    }

    /// <summary>
    /// Gives the user's preferences, the system overrides and, for each request, a VariableWithOverride made
    /// from the variable registered in VariablesManager.
    /// </summary>
    public class VariablesHandler : IVariablesHandler
    {
        public VariablesHandler(IVariablePreferences preferences = null)
        {
            VariablePreferences = preferences ?? new VariablePreferences();
            SystemOverrides = new VariableOverrideCollection();
        }

        public IVariablePreferences VariablePreferences { get; }
        public VariableOverrideCollection SystemOverrides { get; }

        /// <summary>A new VariableWithOverride for the registered variable, or null when there is none.</summary>
        public IVariableDisplay GetVariable(Guid variableId)
        {
            Variable variable = VariablesManager.Instance.FindVariable(variableId);
            return variable != null ? new VariableWithOverride(variable) : null;
        }

        /// <summary>
        /// Reloads settings of the given type. This handler caches none: GetVariable reads every variable, user
        /// scalars' ones included, fresh from VariablesManager, so there is nothing to reload.
        /// </summary>
        public void LoadSettings(VariablesHandlerSettingsType type, object source)
        {
        }
    }

    /// <summary>An application that has a VariablesHandler.</summary>
    public interface IVariablesApp
    {
        IVariablesHandler VariablesHandler { get; }
    }
}
