using System;

namespace Dalnoro.FeatureKit.Host
{
    /// <summary>What a feature window gets from the program that opens it: the open ETABS model,
    /// the per-model key/value store, notices and the error log.</summary>
    public interface IFeatureHost
    {
        /// <summary>The live model; null when no model is open.</summary>
        ETABSv1.cSapModel Model { get; }

        /// <summary>The model's full file path; "" when the model is not saved.</summary>
        string ModelPath { get; }

        /// <summary>The project follows edition 5 of Standard 2800.</summary>
        bool ProjectBehavesAsEd5 { get; }

        /// <summary>Where reports go when the model has no path.</summary>
        string ReportFolder { get; }

        string GetValue(string key);

        void SetValue(string key, string value);

        /// <summary>Writes the store to disk.</summary>
        void Flush(string context);

        void Notify(string title, string body, bool warn);

        bool Confirm(string title, string message);

        void LogError(Exception ex, string context);

        /// <summary>The Word reports' shades, header and footer, from the user's settings.</summary>
        Report.Word.WordTheme ReportTheme { get; }

        /// <summary>A saved Word report opens without asking first.</summary>
        bool OpenWordReportUnasked { get; }
    }
}
