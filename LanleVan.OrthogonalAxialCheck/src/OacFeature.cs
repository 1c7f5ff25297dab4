using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using LanleVan.OrthogonalAxialCheck.Harvest;
using LanleVan.OrthogonalAxialCheck.Report;
using LanleVan.OrthogonalAxialCheck.Ui;
using Dalnoro.FeatureKit.Host;
using Dalnoro.FeatureKit.Report;
using Dalnoro.FeatureKit.Report.Word;
using Dalnoro.FeatureKit.Ui;

namespace LanleVan.OrthogonalAxialCheck
{
    /// <summary>کنترل ستون‌های محل تقاطع سیستم‌ها (100-30)</summary>
    public sealed class OacFeature : IDalnoroFeature
    {
        public const string Caption = OacVerdictLine.TipTitle;

        // The title of every report and of every notice about one.
        const string ReportCaption = "گزارش " + Caption;

        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        // Names the report files and the folder they are saved in.
        public const string ReportTag = "OrthogonalAxialCheck";

        public void Open(IFeatureHost host, IWin32Window owner)
        {
            var shell = BuildShell(host, theme: host.ReportTheme, owner: owner);
            if (owner != null) shell.Show(owner); else shell.Show();
        }

        /// <summary>Reads the model and builds the window with its recompute, report, Word and group commands.</summary>
        public static HostShell BuildShell(IFeatureHost host, WordTheme theme, IWin32Window owner = null,
            bool openFiles = true, string proofDir = null)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            var vm = CreateViewModel(host);
            // The model is read once before the window exists, so the first view already shows the columns.
            Harvest(vm, host);

            var body = new OacBody { ViewModel = vm };
            var shell = new HostShell(body, Caption, new Size(1400, 800), proofDir, null);
            shell.MinimumSize = new Size(1000, 560);
            body.CloseRequested += (s, e) => shell.Close();
            vm.RecomputeRequested += (s, e) => Harvest(vm, host);
            vm.ReportRequested += (s, e) => OpenReport(vm, host, shell);
            vm.WordReportRequested += (s, e) => SaveWord(vm, host, theme, openFiles);
            vm.GroupRequested += (s, e) => WriteGroup(vm, host);
            return shell;
        }

        /// <summary>The view model over the project record, in the project's edition.</summary>
        public static OacViewModel CreateViewModel(IFeatureHost host)
            => new OacViewModel(new HostStore(host), host.ProjectBehavesAsEd5);

        /// <summary>The status line of the last recorded run.</summary>
        public static OacVerdictLine VerdictLine(IFeatureHost host) => OacVerdictLine.From(host.GetValue("V5_OAC_Verdict"));

        /// <summary>The project record as this check's store; every write is flushed to disk.</summary>
        private sealed class HostStore : IOacProjectStore
        {
            private readonly IFeatureHost _host;
            public HostStore(IFeatureHost host) { _host = host; }
            public string Read(string key) => _host.GetValue(key);
            public void Write(string key, string value) { _host.SetValue(key, value); _host.Flush("OAC"); }
        }

        public static void Harvest(OacViewModel vm, IFeatureHost host)
        {
            if (host.Model == null)
            {
                host.Notify(Caption, "مدلی از ایتبس در دسترس نیست؛ ایتبس را با مدل باز کنید و پنجره را دوباره باز کنید.", true);
                return;
            }
            // Reading a big model takes a while: the wait cursor shows meanwhile.
            var cursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                vm.Load(EtabsColumnHarvester.Harvest(host.Model));
            }
            catch (Exception ex)
            {
                host.LogError(ex, "OrthogonalAxialCheck harvest");
                host.Notify(Caption, "خواندن ستون\u200Cها از مدل ناموفق بود: " + ex.Message, true);
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }

        // Beside the model under the report folder pattern; without a saved model, as if a model
        // called model.EDB sat in the host's report folder. When that path is too long, as in
        // FdvFeature: the engineer is asked where the Word report goes (null: cancelled), and the
        // HTML goes under the temp folder.
        internal static string Target(IFeatureHost host, string ext, DateTime now, Func<string, string, string> askPath = null)
        {
            var edb = string.IsNullOrEmpty(host.ModelPath)
                ? Path.Combine(host.ReportFolder, "model.EDB") : host.ModelPath;
            var path = ReportPath.TryBuild(edb, ReportTag, ext, now);
            if (path != null) return path;
            if (ext != "html")
                return (askPath ?? AskPath)(Path.GetFileNameWithoutExtension(edb) + "_" +
                    now.ToString("yyyy-MM-dd_HH-mm-ss", IC) + "_" + ReportTag + "." + ext, ext);
            path = Path.Combine(Path.GetTempPath(), "DalnoroReport", now.ToString("yyyyMMdd-HHmmss", IC), ReportTag + "." + ext);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        static string AskPath(string suggested, string ext)
        {
            using (var dialog = new SaveFileDialog
            {
                Title = "مسیر پوشه مدل برای ویندوز بیش از حد طولانی است؛ گزارش را کجا ذخیره کنیم؟",
                FileName = suggested, DefaultExt = ext, AddExtension = true,
                Filter = "Word (*.docx)|*.docx", RestoreDirectory = true
            })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        public static string SaveWord(OacViewModel vm, IFeatureHost host, WordTheme theme = null, bool open = true,
            Func<string, string, string> askPath = null)
        {
            try
            {
                var now = DateTime.Now;
                var target = Target(host, "docx", now, askPath);
                // The engineer closed the dialog: nothing is saved and nothing said.
                if (target == null) return null;
                OacWordReport.Save(vm, now, theme ?? new WordTheme(), target);
                host.Notify(ReportCaption, "گزارش Word ذخیره شد: " + target, false);
                if (open && (host.OpenWordReportUnasked || host.Confirm(ReportCaption, "گزارش Word باز شود؟")))
                    Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
                return target;
            }
            catch (Exception ex)
            {
                host.LogError(ex, "OrthogonalAxialCheck Word report");
                host.Notify(ReportCaption, "ساخت گزارش Word ناموفق بود: " + ex.Message, true);
                return null;
            }
        }

        public static ReportWindow OpenReport(OacViewModel vm, IFeatureHost host, IWin32Window owner = null)
        {
            var now = DateTime.Now;
            string html;
            try { html = Target(host, "html", now); }
            catch (Exception ex)
            {
                host.LogError(ex, "OrthogonalAxialCheck report");
                host.Notify(ReportCaption, "نمایش گزارش ناموفق بود: " + ex.Message, true);
                return null;
            }
            // The PDF goes beside the report, so it never overwrites the HTML on screen.
            string pdf = Path.ChangeExtension(html, ".pdf");
            var report = new ReportWindow(OacReport.Build(vm, now), html, pdf, ReportCaption);
            report.PdfSaved += (s, ok) => host.Notify(ReportCaption, ok ? "گزارش PDF ذخیره شد: " + pdf
                                                     : "ذخیره PDF گزارش ناموفق بود؛ فایل HTML کنار مدل است.", !ok);
            report.Failed += (s, ex) =>
            {
                host.LogError(ex, "OrthogonalAxialCheck report");
                host.Notify(ReportCaption, "نمایش گزارش ناموفق بود: " + ex.Message, true);
            };
            if (owner != null) report.Show(owner); else report.Show();
            return report;
        }

        /// <summary>Writes the required columns into the model's "Columns-100-30" group; -1 when it could not.</summary>
        public static int WriteGroup(OacViewModel vm, IFeatureHost host)
        {
            if (host.Model == null)
            {
                host.Notify(Caption, "مدلی از ایتبس در دسترس نیست.", true);
                return -1;
            }
            try
            {
                int n = EtabsGroupWriter.Write(host.Model, vm.RequiredObjectNames);
                host.Notify(Caption, "گروه «" + EtabsGroupWriter.GroupName + "» در مدل نوشته شد: " + n.ToString(IC) + " عضو ستون.", false);
                return n;
            }
            catch (Exception ex)
            {
                host.LogError(ex, "OrthogonalAxialCheck group");
                host.Notify(Caption, "نوشتن گروه در مدل ناموفق بود: " + ex.Message, true);
                return -1;
            }
        }
    }
}
