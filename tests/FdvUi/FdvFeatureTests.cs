using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Dalnoro.FeatureKit.Report.Word;
using DalnoroMohaseb;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ETABSv1;
using LanleVan.FloorDeflectionVibration;
using LanleVan.FloorDeflectionVibration.Ui;
using Xunit;

namespace Tests.FdvUi
{
    /// <summary>
    /// The floor check as the window drives it, with the start's host over examples/models/fdv-floors.json:
    /// Story1 holds a one-way slab F1 (Slab150), a joist deck F2 (Joist300), a steel deck F3 (Deck75) and a
    /// solid slab F4 (Solid120) on composite beams S1..S5 and steel girders G1..G4. The window itself is
    /// WPF and is not built here; its view model, the reports and the feature's own calls are.
    /// </summary>
    [Collection("update settings")]
    public class FdvFeatureTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fdvui-" + Guid.NewGuid().ToString("N"));
        readonly string settingsPath;

        public FdvFeatureTests()
        {
            Directory.CreateDirectory(dir);
            settingsPath = Path.Combine(dir, "settings.json");
        }

        public void Dispose()
        {
            Launcher.Close();
            Application.DoEvents();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        static string Example([CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here), "..", "..", "examples", "models", "fdv-floors.json");

        /// <summary>The model copied into <paramref name="folder"/> as Tower.json, opened, with the start's host over it.</summary>
        FeatureHost Host(string folder = null)
        {
            folder = folder ?? dir;
            Directory.CreateDirectory(folder);
            string model = Path.Combine(folder, "Tower.json");
            if (!File.Exists(model)) File.Copy(Example(), model);
            cSapModel sap = new SapModelFile();
            Assert.Equal(0, sap.File.OpenFile(model));
            return new FeatureHost(sap, ProjectStore.Open(model), new SettingsFile(settingsPath));
        }

        static FdvViewModel Read(FeatureHost host)
        {
            var vm = new FdvViewModel(Path.GetFileName(host.ModelPath), host);
            FdvFeature.Harvest(vm, host);
            return vm;
        }

        static FdvRow Row(FdvViewModel vm, string name) => vm.Rows.Single(r => r.Name == name);

        static string[] Toasts() => Application.OpenForms.OfType<Toast>().Select(t => t.Body).ToArray();

        [Fact]
        public void TheMenuCommandReachesTheFeature()
        {
            var settings = new SettingsFile(settingsPath);
            settings.Set("CheckUpdatesOnStart", false);
            var host = Host();
            Launcher.Start(host.Model, null, settings);
            var features = (ToolStripMenuItem)Launcher.Classic.Strip.Items["features"];
            features.ShowDropDown();
            var command = features.DropDownItems["fdv"];
            Assert.Equal(FdvFeature.Caption, command.Text);
            command.PerformClick();

            // The window is WPF, which this machine lacks: the feature was opened, read the model, and
            // failed on building its window; the start tells so and logs where.
            Assert.Equal(FdvFeature.Caption, Application.OpenForms.OfType<Toast>().Single().Title);
            Assert.Contains("FdvFeature.Open", File.ReadAllText(Launcher.Host.LogPath));
        }

        [Fact]
        public void AnAnswerRecomputesAndIsKeptInTheProjectRecord()
        {
            var host = Host();
            var vm = Read(host);
            Assert.Equal("notChecked", Row(vm, "Story1 F1").VerdictKind);
            Assert.Contains("آرماتور پایین", vm.Properties.Single(p => p.Name == "Slab150").NeedText);

            // Typed on a Persian keyboard: Persian digits and the Arabic decimal mark.
            vm.Apply("P:Slab150:As=۵۲۳٫۶");
            var f1 = Row(vm, "Story1 F1");
            Assert.NotEqual("notChecked", f1.VerdictKind);
            Assert.True(f1.LiveRatio > 0);
            double after = double.Parse(f1.DeltaAfter, System.Globalization.CultureInfo.InvariantCulture);

            // A larger sustained share of the live load lengthens the long-term deflection.
            vm.Apply("Psi=0.5");
            Assert.True(double.Parse(Row(vm, "Story1 F1").DeltaAfter, System.Globalization.CultureInfo.InvariantCulture) > after);

            // The unshored composite beams under the decks wait for the construction load; given, they are checked.
            Assert.True(vm.ConstructionNeeded);
            Assert.Equal("attention", Row(vm, "Story1 F3").VerdictKind);
            vm.Apply("Construction=1");
            Assert.False(vm.ConstructionNeeded);
            Assert.Equal("pass", Row(vm, "Story1 F3").VerdictKind);
            Assert.DoesNotContain(vm.BeamRows, b => b.Label.StartsWith("S") && b.Stage1 == FdvBeamRow.Dash);

            // The answers went to the record beside the model: the next opening starts from them.
            var again = Read(Host());
            Assert.Equal("523.6", again.Properties.Single(p => p.Name == "Slab150").AsText);
            Assert.Equal(0.5, again.PsiValue);
            Assert.Equal("1", again.ConstructionText);
            Assert.Equal(Row(vm, "Story1 F1").DeltaAfter, Row(again, "Story1 F1").DeltaAfter);
        }

        [Fact]
        public void TheFilterShowsTheRowsOfOneVerdict()
        {
            var vm = Read(Host());
            vm.Apply("Filter=attention");
            Assert.Equal(new[] { "Story1 F3", "Story1 F4" }, vm.VisibleRows.Select(r => r.Name));
            Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, vm.VisibleBeamRows.Select(b => b.Label));

            vm.Apply("Filter=fail");
            Assert.True(vm.FilterIsEmpty);
            Assert.True(vm.BeamFilterIsEmpty);

            vm.Apply("Filter=notChecked");
            Assert.Equal(new[] { "Story1 F1", "Story1 F2" }, vm.VisibleRows.Select(r => r.Name));
            Assert.Empty(vm.VisibleBeamRows);
        }

        [Fact]
        public void TheChartHasAPointForEveryPanelWithAFrequency()
        {
            var vm = Read(Host());
            // The deck rows take their governing beam's frequency; the concrete panels wait for their bars.
            Assert.Equal(new[] { "Story1 F3", "Story1 F4" }, vm.ChartPoints.Select(p => p.Label));
            foreach (var p in vm.ChartPoints)
            {
                var row = Row(vm, p.Label);
                Assert.Equal(row.FrequencyValue, p.F);
                Assert.Equal(row.DeltaIsValue, p.DeltaIs);
                Assert.True(p.Steel);
                Assert.Equal(FdvRow.BarKind(row.FreqRatio), p.Kind);
            }

            vm.Apply("P:Slab150:As=523.6");
            vm.Apply("P:Joist300:As=226.2");
            Assert.Equal(4, vm.ChartPoints.Count);
            Assert.False(vm.ChartPoints.Single(p => p.Label == "Story1 F1").Steel);
        }

        [Fact]
        public void ThePlanDrawsTheStoreyAndFollowsTheChosenPanel()
        {
            var vm = Read(Host());
            Assert.Equal("Story1", vm.Story.Selected);
            Assert.Equal(new[] { "F1", "F2", "F3", "F4" }, vm.PlanPanels.Select(p => p.Row.Label));
            Assert.Equal(9, vm.PlanBeams.Count);
            // An unchecked panel has no ratio to colour it by.
            Assert.Equal("none", vm.PlanPanels[0].Band);

            vm.Apply("Metric=frequency");
            var f3 = vm.PlanPanels.Single(p => p.Row.Label == "F3");
            Assert.Equal(f3.Row.FreqRatioCounted, f3.Ratio);
            Assert.Equal(PlanPanel.BandOf(f3.Ratio), f3.Band);

            // Choosing a panel on the plan selects its row and opens its property's card.
            vm.Apply("Select=Story1 F1");
            Assert.Equal("Story1 F1", vm.SelectedRow.Name);
            Assert.Equal("Slab150", vm.Expanded.Name);
            Assert.True(vm.Expanded.IsExpanded);
        }

        [Fact]
        public void TheHtmlReportShowsThePanelsBeamsAndVerdicts()
        {
            var host = Host();
            var vm = Read(host);
            using (var window = FdvFeature.OpenReport(vm, host))
            {
                string folder = Path.Combine(dir, "Tower (Reports)", "Tower (FloorDeflectionVibration)");
                string file = Directory.GetFiles(folder, "Tower_*_FloorDeflectionVibration.html").Single();
                string html = WebUtility.HtmlDecode(File.ReadAllText(file));
                foreach (var r in vm.Rows)
                    Assert.Contains("<tr class=\"" + r.VerdictKind + "\" data-row=\"" + r.Name + "\">", html);
                foreach (var b in vm.BeamRows)
                    Assert.Contains("data-beam=\"" + b.Name + "\"", html);
                Assert.Contains("بررسی نشد: آرماتور پایین تعیین نشده", html);
                Assert.Contains("تیر Story1 S3 (حاکم از 5 تیر)", html);
                Assert.Equal(vm.ChartPoints.Count, html.Split(new[] { "<circle data-dis=" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(4, html.Split(new[] { "<polygon data-row=" }, StringSplitOptions.None).Length - 1);
                // WebView2 has no runtime here: the window says it could not show the report.
                Assert.Contains(Toasts(), t => t.StartsWith("نمایش گزارش ناموفق بود"));
            }

            // A file stands where the report folder goes: no window, and the engineer is told why.
            string blocked = Path.Combine(dir, "blocked");
            var other = Host(blocked);
            File.WriteAllText(Path.Combine(blocked, "Tower (Reports)"), "");
            Assert.Null(FdvFeature.OpenReport(Read(other), other));
            Assert.Contains(Toasts(), t => t.StartsWith("نمایش گزارش ناموفق بود: پوشه گزارش"));
        }

        [Fact]
        public void TheWordReportListsThePanelsAndBeams()
        {
            // The user's report settings: other shades, no header, a footer text, and asking before Word opens.
            var settings = new SettingsFile(settingsPath);
            string[] shades = { "102030", "203040", "304050", "405060", "506070" };
            for (int i = 0; i < 5; i++) settings.Set("ReportShade" + (i + 1), shades[i]);
            settings.Set("ShowHeader", false);
            settings.Set("TextBoxFooter", "دفتر فنی نمونه");
            settings.Set("AskForOpeningMSwodReport", true);
            settings.Save();
            var host = Host();
            Assert.False(host.OpenWordReportUnasked);
            var vm = Read(host);
            vm.Apply("P:Slab150:As=523.6");
            vm.Apply("P:Joist300:As=226.2");
            string path = FdvFeature.SaveWord(vm, host, host.ReportTheme, open: false);

            Assert.Equal(Path.Combine(dir, "Tower (Reports)", "Tower (FloorDeflectionVibration)"), Path.GetDirectoryName(path));
            Assert.Contains("گزارش Word ذخیره شد: " + path, Toasts());
            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var rows = doc.MainDocumentPart.Document.Body.Descendants<TableRow>()
                    .Select(tr => tr.Elements<TableCell>().Select(c => c.InnerText).ToList()).ToList();
                foreach (var r in vm.Rows)
                    Assert.Contains(rows, cells => cells.Contains(r.Label) && cells.Contains(r.Verdict));
                foreach (var b in vm.BeamRows)
                    Assert.Contains(rows, cells => cells.Contains(b.Label) && cells.Contains(b.Section) && cells.Contains(b.Verdict));

                // The step blocks of the slab F1 and the joist deck F2, in table order, cite the minimum
                // thickness of slabs (9-9-3-1) and of joists (9-11-2-6).
                var hmin = rows.Where(cells => cells.Count == 3 && cells[0] == "حداقل ضخامت").Select(cells => cells[2]).ToList();
                Assert.Equal(2, hmin.Count);
                Assert.Contains(WordKit.PersianDigits("9931"), hmin[0]);
                Assert.Contains(WordKit.PersianDigits("91126"), hmin[1]);

                Assert.Empty(doc.MainDocumentPart.HeaderParts);
                var footer = doc.MainDocumentPart.FooterParts.Single().Footer;
                Assert.Contains("دفتر فنی نمونه", footer.InnerText);
                Assert.Contains(footer.Descendants<Shading>(), sh => sh.Fill == "203040");
            }
        }

        [Fact]
        public void SaveWordAsksForAPlaceOnlyWhenTheFolderBesideTheModelCannotBeNamed()
        {
            // Beside a model in a folder this deep, the report's path cannot be kept within Windows' limit.
            string deep = Path.Combine(dir, new string('d', 120), new string('e', 120));
            var host = Host(deep);
            var vm = Read(host);
            string asked = null, askedExt = null;

            Assert.Null(FdvFeature.SaveWord(vm, host, open: false, askPath: (name, ext) => { asked = name; askedExt = ext; return null; }));
            Assert.Matches(@"^Tower_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_FloorDeflectionVibration\.docx$", asked);
            Assert.Equal("docx", askedExt);
            Assert.False(Directory.Exists(Path.Combine(deep, "Tower (Reports)")));
            Assert.Empty(Toasts());

            string chosen = Path.Combine(dir, asked);
            Assert.Equal(chosen, FdvFeature.SaveWord(vm, host, open: false, askPath: (name, ext) => chosen));
            Assert.True(File.Exists(chosen));

            // Beside a model with room for its folder, nobody is asked.
            var near = Host();
            Assert.NotNull(FdvFeature.SaveWord(Read(near), near, open: false, askPath: (name, ext) => throw new InvalidOperationException("asked")));
        }

        [Fact]
        public void WithoutAModelTheWindowSaysSoAndComputesNothing()
        {
            var host = new FeatureHost(null, ProjectStore.Open(""), new SettingsFile(settingsPath));
            var vm = Read(host);
            Assert.Empty(vm.Rows);
            Assert.False(vm.CanCompute);
            var notice = vm.Notices.Single();
            Assert.True(notice.IsError);
            Assert.StartsWith("مدلی از ایتبس در دسترس نیست", notice.Text);
        }
    }
}
