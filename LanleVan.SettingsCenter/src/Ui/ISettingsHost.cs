using System.Collections.Generic;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>What the dialog asks of the program that opens it: facts to show and actions to forward.</summary>
    public interface ISettingsHost
    {
        /// <summary>The installed version text.</summary>
        string Version { get; }
        bool IsBetaUser { get; }
        /// <summary>Whether the settings are kept when a new version is installed.</summary>
        bool SettingsSurviveUpdates { get; }
        /// <summary>Whether the host backs a key: "cache.tiles", "settings.io", "update.check" and tier-B settings.</summary>
        bool Offers(string key);
        /// <summary>The connected ETABS version; "" when unknown.</summary>
        string EtabsVersion { get; }

        /// <summary>The size of the map tile cache, as text.</summary>
        string TileCacheSize { get; }
        /// <summary>Empties the tile cache and gives its new size text.</summary>
        string ClearTileCache();

        /// <summary>The hardware lock number; null when no lock is found.</summary>
        string Hid { get; }
        /// <summary>Where the lock request is sent.</summary>
        string Email { get; }
        /// <summary>Writes the .KMkey request file.</summary>
        void MakeKmKeyRequest();

        void OpenWebsite();
        void CheckForUpdate();
        void ExportSettings();
        void ImportSettings();
        /// <summary>Shows one toast with the given (unsaved) duration factor and corner.</summary>
        void ShowSampleToast(double scale, string corner);

        /// <summary>The folders the dialog shows; null when no model is open.</summary>
        FolderFacts BackupFolder { get; }
        FolderFacts ReportsFolder { get; }
        FolderFacts LogsFolder { get; }
        FolderFacts SettingsFolder { get; }
        /// <summary>A sample report file name; null when there is none.</summary>
        string ReportExampleName { get; }
        void OpenFolder(string path);
    }

    /// <summary>A folder and a few facts about it (how many files, how much space).</summary>
    public sealed class FolderFacts
    {
        public FolderFacts(string path, IReadOnlyList<FolderStat> stats)
        {
            Path = path;
            Stats = stats ?? new FolderStat[0];
        }

        public string Path { get; }
        public IReadOnlyList<FolderStat> Stats { get; }
    }

    /// <summary>One fact: a value and its label, the label first where it reads better so.</summary>
    public sealed class FolderStat
    {
        public FolderStat(string value, string label, bool labelFirst = false)
        {
            Value = value;
            Label = label;
            LabelFirst = labelFirst;
        }

        public string Value { get; }
        public string Label { get; }
        public bool LabelFirst { get; }
    }
}
