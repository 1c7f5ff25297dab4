namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>The project record's key-value store, as this check reads and writes it.</summary>
    public interface IOacProjectStore
    {
        /// <summary>The stored value, or null when the key is missing.</summary>
        string Read(string key);
        void Write(string key, string value);
    }

    /// <summary>Where a redundancy factor came from.</summary>
    public enum RhoSource { Project, DesignGroupTable, Default, Ed4Default }
}
