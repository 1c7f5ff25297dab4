using System;
using System.Collections.Generic;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>An <see cref="ISettingsStore"/> with nothing on disk, typed by seeding;
    /// it counts saves and records every write, for tests.</summary>
    public sealed class InMemorySettingsStore : ISettingsStore
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.Ordinal);
        public int Saves { get; private set; }

        /// <summary>Puts a typed value into the store, fixing the key's type.</summary>
        public void Seed(string key, Type type, object value)
        {
            // A null value is refused because nothing is an instance of a type.
            if (!type.IsInstanceOfType(value))
                throw new ArgumentException(key + ": " + (value == null ? "null" : value.GetType().Name) + " is not " + type.Name, nameof(value));
            types[key] = type;
            values[key] = value;
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void Set(string key, object value)
        {
            // A key keeps the type of its first seed or write, so a later value of another type
            // throws.
            if (types.TryGetValue(key, out var type) && !type.IsInstanceOfType(value))
                throw new InvalidCastException(key + " is " + type.Name + "; refused a " + value.GetType().Name);
            // An unseeded key takes its type from the first value written to it.
            if (!types.ContainsKey(key))
                types[key] = value.GetType();
            values[key] = value;
            // Writes are recorded only through Set, so seeding never shows up in the log.
            Writes.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>Counts the call.</summary>
        public void Save() => Saves++;

        /// <summary>Every write in order.</summary>
        public List<KeyValuePair<string, object>> Writes { get; } = new List<KeyValuePair<string, object>>();
    }
}
