using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dalnoro.FeatureKit.Host;
using Dalnoro.FeatureKit.Report.Word;
using ETABSv1;
using LanleVan.SettingsCenter.Model;

namespace DalnoroMohaseb
{
    /// <summary>
    /// What every feature reaches of the program: the open model, the project record beside it, the
    /// user's settings, notices, questions and the error log.
    /// </summary>
    public sealed class FeatureHost : IFeatureHost
    {
        // The edition text that ProjectInfo stores for Standard 2800 edition 4; anything else, blank included,
        // is edition 5, as ProjectInfo reads it.
        const string EditionKey = "Eq2800RevisionNoCbx";
        const string Edition4Text = "استاندارد 2800 - ویرایش 4";

        public FeatureHost(cSapModel model, ProjectStore store, SettingsFile settings)
        {
            Model = model;
            Store = store;
            Settings = settings;
        }

        public cSapModel Model { get; }
        public ProjectStore Store { get; }
        public SettingsFile Settings { get; }

        /// <summary>The host's main window, owner of notices and questions; null shows them unowned.</summary>
        public IWin32Window Owner { get; set; }

        public string ModelPath => Model?.GetModelFilename(true) ?? "";

        public bool ProjectBehavesAsEd5 => (Store.GetValue(EditionKey) ?? "").Trim() != Edition4Text;

        /// <summary>Where reports go when the model is not saved yet.</summary>
        public string ReportFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DalnoroMohaseb");

        /// <summary>The error log, beside the settings file.</summary>
        public string LogPath => Path.Combine(Path.GetDirectoryName(Settings.FilePath), "errors.log");

        public string GetValue(string key) => Store.GetValue(key);

        public void SetValue(string key, string value) => Store.SetValue(key, value);

        public void Flush(string context)
        {
            try { Store.Save(); }
            catch (Exception ex) { LogError(ex, context); Notify("DalnoroMohaseb", "ذخیره اطلاعات پروژه ناموفق بود: " + ex.Message, true); }
        }

        public void Notify(string title, string body, bool warn) =>
            Toast.Show(Owner, title, body, warn, Settings.Read("ToastCorner", Toast.DefaultCorner), Settings.Read("ToastScale", 1.0));

        public bool Confirm(string title, string message) =>
            MessageBox.Show(Owner, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign) == DialogResult.Yes;

        /// <summary>Read as the settings window reads the page "گزارش‌ها", so the report shows what the page shows.</summary>
        public WordTheme ReportTheme
        {
            get
            {
                var session = new SettingsSession(Settings);
                return new WordTheme
                {
                    Shades = ((PaletteValue)session.Get("palette")).Effective.ToArray(),
                    ShowHeader = (bool)session.Get("ShowHeader"),
                    ShowFooter = (bool)session.Get("showFooter"),
                    FooterText = (string)session.Get("TextBoxFooter"),
                };
            }
        }

        /// <summary>The row "باز شدن خودکار فایل Word": the store keeps whether to ask, the session reads its inverse.</summary>
        public bool OpenWordReportUnasked => (bool)new SettingsSession(Settings).Get("AskForOpeningMSwodReport");

        public void LogError(Exception ex, string context)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + context + Environment.NewLine + ex + Environment.NewLine);
            }
            catch (IOException) { }
        }
    }
}
