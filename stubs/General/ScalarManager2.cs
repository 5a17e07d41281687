// Stand-in for the outside library CalroVex.CommonComponents.General (not available): scalar definitions and
// their registry.
using System;
using System.Collections.Generic;

namespace CalroVex.CommonComponents.General
{
    /// <summary>What a scalar is: its id, name, variable, storage, default value, range and flags.</summary>
    public class ScalarDefinition
    {
        public ScalarDefinition(Guid id, string name, ValueStorageType storageType, Guid variableId = default(Guid),
                                string defaultValue = null, Guid rangeId = default(Guid), bool visible = true,
                                bool editable = true, bool isList = false, string displayableName = null)
        {
            CheckParameter.ForNull(name, "name");
            Id = id;
            Name = name;
            StorageType = storageType;
            VariableId = variableId;
            DefaultValue = defaultValue;
            RangeId = rangeId;
            Visible = visible;
            Editable = editable;
            IsList = isList || storageType == ValueStorageType.ValueList_of_Bool;
            DisplayableName = displayableName ?? name;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string DisplayableName { get; }
        public Guid VariableId { get; }
        public ValueStorageType StorageType { get; }
        /// <summary>Initial value as invariant-culture text (null: 0, false, empty).</summary>
        public string DefaultValue { get; }
        public Guid RangeId { get; }
        public bool Visible { get; }
        public bool Editable { get; }
        public bool IsList { get; }
    }

    /// <summary>Registry of scalar definitions by id and by name (names ignore case).</summary>
    public sealed class ScalarManager2
    {
        private readonly Dictionary<Guid, ScalarDefinition> _byId = new Dictionary<Guid, ScalarDefinition>();
        private readonly Dictionary<string, Guid> _byName = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

        public static ScalarManager2 Instance { get; } = new ScalarManager2();

        /// <summary>
        /// Registers a definition, replacing one with the same id. Throws ArgumentException when another
        /// scalar already has the name.
        /// </summary>
        public ScalarDefinition Register(ScalarDefinition definition)
        {
            CheckParameter.ForNull(definition, "definition");
            lock (_byId)
            {
                Guid existing;
                if (_byName.TryGetValue(definition.Name, out existing) && existing != definition.Id)
                {
                    throw new ArgumentException("A scalar named '" + definition.Name + "' is already registered.", "definition");
                }
                ScalarDefinition old;
                if (_byId.TryGetValue(definition.Id, out old))
                {
                    _byName.Remove(old.Name);
                }
                _byId[definition.Id] = definition;
                _byName[definition.Name] = definition.Id;
            }
            return definition;
        }

        /// <summary>Returns the definition, or null when the id is not registered.</summary>
        public ScalarDefinition GetScalarDefinition(Guid scalarId)
        {
            lock (_byId)
            {
                ScalarDefinition definition;
                return _byId.TryGetValue(scalarId, out definition) ? definition : null;
            }
        }

        /// <summary>Returns the id of the scalar with this name (any case), or Guid.Empty.</summary>
        public Guid Lookup(string name)
        {
            lock (_byId)
            {
                Guid id;
                return name != null && _byName.TryGetValue(name, out id) ? id : Guid.Empty;
            }
        }

        public bool Contains(Guid scalarId)
        {
            lock (_byId)
            {
                return _byId.ContainsKey(scalarId);
            }
        }
    }
}
