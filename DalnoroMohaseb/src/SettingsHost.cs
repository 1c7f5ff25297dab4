using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanleVan.SettingsCenter.Model;
using LanleVan.SettingsCenter.Ui;

namespace DalnoroMohaseb
{
    /// <summary>
    /// What the settings window asks of the program: its version, the folders it uses, the tile cache,
    /// the lock request (no lock is found here), the update check through ZGetLastUpdate, settings export and
    /// import, and a sample notice.
    /// </summary>
    public sealed class SettingsHost : ISettingsHost
    {
        const string Caption = "تنظیمات";
        public const string Website = "https://vendor.example";

        readonly FeatureHost host;

        public SettingsHost(FeatureHost host)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public string Version => typeof(SettingsHost).Assembly.GetName().Version.ToString();

        /// <summary>No lock tells the user type, so every user sees the beta options (the modern menu among them).</summary>
        public bool IsBetaUser => true;

        /// <summary>The settings file lives in the user's application data, outside the installed files.</summary>
        public bool SettingsSurviveUpdates => true;

        /// <summary>The settings file holds every catalogue key, tier B included.</summary>
        public bool Offers(string key) =>
            key == "cache.tiles" || key == "settings.io" || key == "update.check" || SettingsCatalog.Find(key) != null;

        public string EtabsVersion
        {
            get
            {
                string version = "";
                double number = 0;
                return host.Model != null && host.Model.GetVersion(ref version, ref number) == 0 ? version ?? "" : "";
            }
        }

        string SettingsDir => Path.GetDirectoryName(host.Settings.FilePath);

        /// <summary>The hazard map's tiles, beside the settings file.</summary>
        public string TileCacheDir => Path.Combine(SettingsDir, "tiles");

        public string TileCacheSize => Size(Directory.Exists(TileCacheDir)
            ? new DirectoryInfo(TileCacheDir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0);

        public string ClearTileCache()
        {
            if (Directory.Exists(TileCacheDir)) Directory.Delete(TileCacheDir, true);
            return TileCacheSize;
        }

        /// <summary>No lock is found on this machine.</summary>
        public string Hid => null;

        public string Email => "support@vendor.example";

        public void MakeKmKeyRequest() =>
            host.Notify(Caption, "قفل پیدا نشد؛ فایل درخواست ساخته نشد.", true);

        public void OpenWebsite() => Process.Start(new ProcessStartInfo(Website) { UseShellExecute = true });

        /// <summary>Asks ZGetLastUpdate for the latest version and tells whether it is newer than this one.</summary>
        public void CheckForUpdate()
        {
            string latest = ZGetLastUpdate.GetLastUpdate.GetTxt().Result;
            if (!System.Version.TryParse(latest, out var v))
                host.Notify(Caption, "بررسی به‌روزرسانی ممکن نشد.", true);
            else if (v > typeof(SettingsHost).Assembly.GetName().Version)
                host.Notify(Caption, "نسخه جدید " + v + " آماده دریافت است.", false);
            else
                host.Notify(Caption, "نسخه نصب‌شده آخرین نسخه است.", false);
        }

        /// <summary>The store keys of every catalogue setting (the palette's ten shades in its place).</summary>
        static readonly string[] StoreKeys = SettingsCatalog.All.Where(d => d.Kind != SettingKind.Palette).Select(d => d.Key)
            .Concat(SettingsCatalog.ShadeKeys).Concat(SettingsCatalog.CustomShadeKeys).ToArray();

        public void ExportSettings()
        {
            using (var dialog = new SaveFileDialog { Filter = "JSON|*.json", FileName = "settings.json" })
                if (dialog.ShowDialog(host.Owner) == DialogResult.OK) Export(dialog.FileName);
        }

        public void ImportSettings()
        {
            using (var dialog = new OpenFileDialog { Filter = "JSON|*.json" })
                if (dialog.ShowDialog(host.Owner) == DialogResult.OK) Import(dialog.FileName);
        }

        /// <summary>Writes the saved settings to a file of their own.</summary>
        public void Export(string path)
        {
            var file = new SettingsFile(path);
            foreach (var key in StoreKeys.Where(host.Settings.Contains))
                file.Set(key, host.Settings.Get(key));
            file.Save();
        }

        /// <summary>
        /// Takes the settings an exported file holds and saves them; the window shows them when opened again. A file
        /// that cannot be read, or holds no setting, is told and changes nothing.
        /// </summary>
        public void Import(string path)
        {
            SettingsFile file = null;
            try { file = new SettingsFile(path); }
            catch (Exception ex) { host.LogError(ex, Caption); }
            var keys = file == null ? new string[0] : StoreKeys.Where(file.Contains).ToArray();
            if (keys.Length == 0)
            {
                host.Notify(Caption, "این فایل تنظیماتی ندارد؛ تنظیمات تغییری نکرد.", true);
                return;
            }
            foreach (var key in keys)
                host.Settings.Set(key, file.Get(key));
            host.Settings.Save();
            host.Notify(Caption, "تنظیمات وارد شد؛ پنجره تنظیمات را دوباره باز کنید تا آن‌ها را ببینید.", false);
        }

        public void ShowSampleToast(double scale, string corner) =>
            Toast.Show(host.Owner, Caption, "این یک اعلان نمونه است.", false, corner, scale);

        /// <summary>Backups are kept beside the model.</summary>
        public FolderFacts BackupFolder => host.ModelPath.Length == 0 ? null : Facts(Path.GetDirectoryName(host.ModelPath));

        /// <summary>The model's reports folder, as the kit's ReportPath names it.</summary>
        public FolderFacts ReportsFolder => host.ModelPath.Length == 0 ? null
            : Facts(Path.Combine(Path.GetDirectoryName(host.ModelPath), Path.GetFileNameWithoutExtension(host.ModelPath) + " (Reports)"));

        public FolderFacts LogsFolder => Facts(Path.GetDirectoryName(host.LogPath));

        public FolderFacts SettingsFolder => Facts(SettingsDir);

        public string ReportExampleName => host.ModelPath.Length == 0 ? null
            : Path.GetFileNameWithoutExtension(host.ModelPath) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture)
              + "_FloorDeflectionVibration.docx";

        public void OpenFolder(string path)
        {
            Directory.CreateDirectory(path);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>The folder with how many files it holds and their size.</summary>
        static FolderFacts Facts(string path)
        {
            var files = Directory.Exists(path) ? new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories) : new FileInfo[0];
            return new FolderFacts(path, new[]
            {
                new FolderStat(files.Length.ToString(CultureInfo.InvariantCulture), "فایل"),
                new FolderStat(Size(files.Sum(f => f.Length)), "حجم", true),
            });
        }

        static string Size(long bytes) =>
            bytes < 1024 ? bytes.ToString(CultureInfo.InvariantCulture) + " B"
            : bytes < 1024 * 1024 ? (bytes / 1024.0).ToString("0.#", CultureInfo.InvariantCulture) + " KB"
            : (bytes / (1024.0 * 1024)).ToString("0.#", CultureInfo.InvariantCulture) + " MB";
    }
}
