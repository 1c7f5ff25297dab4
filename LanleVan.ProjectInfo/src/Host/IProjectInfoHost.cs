using KMDataBase;
using LanleVan.ProjectInfo.Model;

namespace LanleVan.ProjectInfo.Host
{
    /// <summary>What to import from a file: everything, the plug-in's fields, or the user rows.</summary>
    public enum ImportScope
    {
        All,
        PluginFields,
        UserRows,
    }

    /// <summary>How a sub-window closed: with nothing, with a value, or having changed the store.</summary>
    public enum SubWindowResult
    {
        None,
        Value,
        StoreChanged,
    }

    /// <summary>The answer to the unsaved-changes question.</summary>
    public enum SaveChoice
    {
        Save,
        Discard,
        Stay,
    }

    /// <summary>
    /// The classic program behind the window: the project store, the model's lists, the dialogs
    /// and every action that reaches the model.
    /// </summary>
    public interface IProjectInfoHost
    {
        /// <summary>Name of the open model, for the header.</summary>
        string ModelName { get; }

        /// <summary>The file the store lives in, for the header.</summary>
        string ProjectFileName { get; }

        /// <summary>The live project store; Save writes into it.</summary>
        KMData Store { get; }

        /// <summary>The model's storeys (top first, base last) and the lateral systems.</summary>
        ClassicLists Lists { get; }

        /// <summary>The edition 5 design rows; null when the soil class needs a site-specific spectrum.</summary>
        DesignRows DesignSpectrum(double ss, double s1, string soilClass, int importanceGroup);

        void Notify(string title, string text, bool isError);

        bool Confirm(string title, string question);

        /// <summary>The field's value read from the model, or null; note is never null.</summary>
        string ReadFromEtabs(string key, ProjectInfoRecord record, out string note);

        /// <summary>Opens "v4A", "period" or "storeyDimensions".</summary>
        SubWindowResult OpenSubWindow(string which, out string value);

        /// <summary>Re-reads the store from the project file; false when it failed.</summary>
        bool ReloadFromModel();

        /// <summary>Loads a chosen file into the store; false when cancelled or failed.</summary>
        bool ImportFromFile(ImportScope scope);

        void ExportToFile(ProjectInfoRecord record);

        /// <summary>Chooses the cover image into Store.ImagePath; true when it changed.</summary>
        bool PickImage();

        /// <summary>True when Word is there; otherwise the host tells the user.</summary>
        bool WordInstalled();

        /// <summary>The booklet's options; true when the report files changed.</summary>
        bool ShowReportOptions();

        /// <summary>Writes the record into the store and keeps it; false when it failed.</summary>
        bool Save(ProjectInfoRecord record);

        SaveChoice AskSaveChanges();

        /// <summary>A warning when the model's designed members disagree with the chosen type, or null.</summary>
        string StructureTypeWarning(string structureType);
    }
}
