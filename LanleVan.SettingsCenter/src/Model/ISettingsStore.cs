namespace LanleVan.SettingsCenter.Model
{
    /// <summary>Where the settings live: typed values by key, written to disk on <see cref="Save"/>.</summary>
    public interface ISettingsStore
    {
        bool Contains(string key);
        /// <summary>The stored value, or null when the key is absent.</summary>
        object Get(string key);
        /// <summary>Refuses a value the key cannot hold by throwing.</summary>
        void Set(string key, object value);
        void Save();
    }
}
