namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>What a row is: a catalogue setting, or one of the rows that show facts or forward to the host.</summary>
    public enum RowKind
    {
        Setting,
        Info,
        Folder,
        Cache,
        Lock,
        KmKey,
        Version,
        Io,
        Fact,
        ResetAll,
        Checklist,
        LoadColours,
    }
}
