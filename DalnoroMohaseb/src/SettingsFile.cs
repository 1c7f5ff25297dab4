using System;
using System.Collections.Generic;
using System.IO;
using LanleVan.SettingsCenter.Model;
using Newtonsoft.Json;

namespace DalnoroMohaseb
{
    /// <summary>
    /// The user's settings: one JSON file per user under the application-data folder. A key that the
    /// file lacks is absent, so its reader takes the catalogue's default.
    /// </summary>
    public sealed class SettingsFile : ISettingsStore
    {
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { Formatting = Formatting.Indented };

        readonly Dictionary<string, object> values;

        public string FilePath { get; }

        public static string DefaultPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalnoroMohaseb", "settings.json");

        public SettingsFile(string filePath)
        {
            FilePath = filePath;
            values = File.Exists(filePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath), Json) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void Set(string key, object value) => values[key] = value;

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, typeof(Dictionary<string, object>), Json));
        }

        /// <summary>The value under key converted to T, or the default when the file lacks it.</summary>
        public T Read<T>(string key, T fallback) =>
            values.TryGetValue(key, out var v) && v != null ? (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : fallback;
    }
}
