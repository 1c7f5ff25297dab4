using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml.Packaging;
using Dalnoro.FeatureKit.Host;
using DalnoroMohaseb;
using ETABSv1;
using LanleVan.OrthogonalAxialCheck;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Harvest;
using LanleVan.OrthogonalAxialCheck.Report;
using LanleVan.OrthogonalAxialCheck.Ui;
using Xunit;

namespace Tests.Oac
{
    /// <summary>The check run on tests/Oac/oac-model.json: five column lines, two storeys, EX and EY analysed.</summary>
    public class OacModelTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "oac-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _model;
        private readonly SapModelFile _sap = new SapModelFile();

        public OacModelTests()
        {
            Directory.CreateDirectory(_dir);
            _model = Path.Combine(_dir, "oac-model.json");
            File.Copy(ModelFile(), _model);
            Assert.Equal(0, _sap.File.OpenFile(_model));
            // The section catalogue goes where the harvest looks for it: beside the ETABSv1 assembly as loaded.
            var lib = Path.Combine(Path.GetDirectoryName(typeof(cSapModel).Assembly.Location), "Property Libraries");
            Directory.CreateDirectory(lib);
            File.Copy(Path.Combine(Path.GetDirectoryName(ModelFile()), "Property Libraries", "oac-sections.xml"), Path.Combine(lib, "oac-sections.xml"), true);
        }

        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        private static string ModelFile([CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "oac-model.json");

        /// <summary>The project record the start keeps, here as a dictionary.</summary>
        private sealed class Host : IFeatureHost
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public readonly List<string> Notices = new List<string>();
            public int Flushes;
            public cSapModel Model { get; set; }
            public string ModelPath { get; set; } = "";
            public bool ProjectBehavesAsEd5 { get; set; } = true;
            public string ReportFolder { get; set; }
            public string GetValue(string key) => Values.TryGetValue(key, out var v) ? v : null;
            public void SetValue(string key, string value) => Values[key] = value;
            public void Flush(string context) => Flushes++;
            public void Notify(string title, string body, bool warn) => Notices.Add((warn ? "! " : "") + body);
            public bool Confirm(string title, string message) => true;
            public void LogError(Exception ex, string context) => Notices.Add("log " + context + ": " + ex);
            public Dalnoro.FeatureKit.Report.Word.WordTheme ReportTheme => null;
            public bool OpenWordReportUnasked => false;
        }

        private Host NewHost() => new Host
        {
            Model = _sap, ModelPath = _model, ReportFolder = _dir,
            Values = { ["PhroXCbx"] = "1", ["PhroYCbx"] = "1.2" },
        };

        private OacViewModel Checked(Host host)
        {
            var vm = OacFeature.CreateViewModel(host);
            OacFeature.Harvest(vm, host);
            return vm;
        }

        [Fact]
        public void TheHarvestReadsCasesSectionsFramingAndForces()
        {
            _sap.SetPresentUnits(eUnits.kgf_cm_C);
            var h = EtabsColumnHarvester.Harvest(_sap);
            Assert.Equal(eUnits.kgf_cm_C, _sap.GetPresentUnits());

            Assert.Equal(new[] { "EX:X", "EY:Y" }, h.Cases.Select(c => c.Name + ":" + c.Direction));
            Assert.All(h.Cases, c => Assert.True(c.Finished));
            Assert.Equal("Dead", h.DeadCase);
            var cols = h.Columns.ToDictionary(c => c.Name);
            Assert.Equal(10, cols.Count);

            var concrete = cols["C1-1"].Concrete;
            Assert.Equal(160000, concrete.AgMm2, 3);
            Assert.Equal(8 * 314, concrete.AstMm2, 3);
            Assert.Equal(30, concrete.FcMpa, 6);
            Assert.Equal(Transverse.Tie, concrete.Transverse);

            var tube = cols["C2-1"].Steel;
            Assert.Equal(SteelShape.SquareTube, tube.Shape);
            Assert.Equal(300 - 3 * 12, tube.FlatWidthMm, 6);
            Assert.Equal(3000, tube.L22Mm, 6);
            Assert.Equal(SteelShape.Pipe, cols["C4-1"].Steel.Shape);
            Assert.Equal(300, cols["C4-1"].Steel.OutsideDiameterMm, 6);
            // The four-plate Section Designer box: 230 mm between the walls, 10 mm thick.
            var box = cols["C5-1"].Steel;
            Assert.Equal(SteelShape.RectTube, box.Shape);
            Assert.Equal(230, box.FlatWidthMm, 6);
            Assert.Equal(10, box.ThicknessMm, 6);
            // The same box with a 200 × 8 cover plate on its top and bottom faces.
            var covered = cols["C5-2"].Steel;
            Assert.True(covered.HasCover);
            Assert.Equal(200, covered.CoverWidthMm, 6);
            Assert.Equal(8, covered.CoverThicknessMm, 6);
            Assert.Equal(12800, covered.AgMm2, 3);
            // The I-shape is found in the catalogue beside the ETABSv1 assembly and keeps its label;
            // the one above it has unequal flanges and is not checked.
            var i = cols["C3-1"].Steel;
            Assert.True(i.IsI);
            Assert.Equal("IPE300 (oac-sections.xml)", i.CatalogueLabel);
            Assert.Equal(3000, i.LzMm, 6);
            Assert.Equal(201200, i.JEtabsMm4, 0);
            Assert.Null(cols["C3-2"].Steel);
            Assert.Contains("بال\u200Cهای نامساوی", cols["C3-2"].CapacityProblem);

            Assert.Equal(-700, cols["C2-1"].ExtremePByCaseKn["EX"], 6);
            Assert.Equal(-900, cols["C2-1"].DeadExtremePKn.Value, 6);
            Assert.Equal("Story2", cols["C2-2"].Story);
            Assert.Equal(6000, cols["C2-2"].TopZMm, 6);

            // C1 meets moment beams along X and Y; at C2 the Y beam is pinned.
            Assert.True(cols["C1-1"].Proposal.IsProposed);
            Assert.False(cols["C2-1"].Proposal.IsProposed);
            // The column's j end is its top, where the beams frame in; the proposal names the end.
            Assert.Contains(cols["C2-1"].Ends[1], m => m.Axis == PlanAxis.Y && m.MomentReleasedHere && !m.ResistsLateral);
            Assert.Same(cols["C1-1"].Ends[1], OacReport.GoverningEnd(cols["C1-1"]));
            Assert.Contains("انتهای j", cols["C1-1"].Proposal.Reasons[0]);
        }

        [Fact]
        public void TheFeatureGivesStackVerdictsAndRecordsTheVerdictLine()
        {
            var host = NewHost();
            var vm = Checked(host);
            Assert.Equal("ok", vm.State);
            Assert.Equal(1.2, vm.RhoY);
            Assert.Equal(new[] { "C1:notRequired", "C2:required", "C3:notChecked", "C4:notRequired", "C5:notRequired" },
                vm.Rows.Select(r => r.Label + ":" + r.VerdictKind));
            Assert.Equal("fail", vm.BadgeKind);
            Assert.True(host.Flushes > 0);

            var line = OacFeature.VerdictLine(host);
            Assert.Equal("fail", line.Kind);
            Assert.Contains("برای 1 ستون الزامی است", line.Text);
            Assert.StartsWith("1|5|5|0|", host.Values["V5_OAC_Verdict"]);

            // Unticking C2 and C3 leaves a complete check that does not require 100-30.
            vm.Rows.Single(r => r.Label == "C2").IsConfirmed = false;
            vm.Rows.Single(r => r.Label == "C3").IsConfirmed = false;
            Assert.Equal("pass", OacFeature.VerdictLine(host).Kind);
            Assert.Equal("C2|C3", host.Values["V5_OAC_Unticked"]);
            Assert.Equal("none", OacVerdictLine.From(null).Kind);
            Assert.Equal("fail", OacVerdictLine.From("-1|0|0|0|—|2026-01-01 10:00").Kind);
            Assert.Equal("none", OacVerdictLine.From("1|2|3|yes|0.1|d").Kind);
        }

        [Fact]
        public void TheHtmlReportShowsEveryStackAndDetailsTheRequiredOne()
        {
            var vm = Checked(NewHost());
            var html = OacReport.Build(vm, new DateTime(2026, 1, 2, 3, 4, 5));
            foreach (var label in new[] { "C1", "C2", "C3", "C4", "C5" })
                Assert.Contains("data-row=\"" + label + "\"", html);
            Assert.Contains("<tr class=\"required\" data-row=\"C2\"", html);
            // Only the required stack is detailed by default, with its sketch and its bars.
            Assert.Contains("data-block=\"C2\"", html);
            Assert.DoesNotContain("data-block=\"C1\"", html);
            Assert.Contains("data-sketch=\"C2\"", html);
            Assert.Contains("<svg class=\"bars\"", html);
            Assert.Contains("oac-model.json", html);
            Assert.Contains("2026/01/02 03:04", html);

            // A file stands where the report folder goes: no window, and the engineer is told.
            var host = NewHost();
            File.WriteAllText(Path.Combine(_dir, "oac-model (Reports)"), "");
            Assert.Null(OacFeature.OpenReport(vm, host));
            Assert.Contains(host.Notices, n => n.StartsWith("! نمایش گزارش ناموفق بود"));
        }

        [Fact]
        public void TheWordReportIsSavedBesideTheModel()
        {
            var host = NewHost();
            var vm = Checked(host);
            vm.Rows.Single(r => r.Label == "C5").DetailInReport = true;
            var path = OacFeature.SaveWord(vm, host, open: false);
            Assert.NotNull(path);
            Assert.StartsWith(Path.Combine(_dir, "oac-model (Reports)", "oac-model (OrthogonalAxialCheck)"), path);
            using (var doc = WordprocessingDocument.Open(path, false))
            {
                var text = doc.MainDocumentPart.Document.Body.InnerText;
                Assert.Contains("C2", text);
                Assert.Contains("الزامی", text);
                // Two detail pages (C2 required, C5 ticked), a sketch and bars each.
                Assert.Equal(4, doc.MainDocumentPart.ImageParts.Count());
            }
            Assert.Contains(host.Notices, n => n.Contains(path) && !n.StartsWith("!"));

            // An unsaved model's report goes under the host's report folder as model.EDB's would.
            host.ModelPath = "";
            Assert.StartsWith(Path.Combine(_dir, "model (Reports)"), OacFeature.SaveWord(vm, host, open: false));

            // A model folder too long for the report folder: the engineer is asked, as in FdvFeature; closing
            // the dialog saves nothing.
            host.ModelPath = Path.Combine(_dir, new string('d', 250), "Tower.EDB");
            string asked = null;
            var chosen = OacFeature.SaveWord(vm, host, open: false, askPath: (name, ext) => Path.Combine(_dir, asked = name));
            Assert.Matches(@"^Tower_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_OrthogonalAxialCheck\.docx$", asked);
            Assert.True(File.Exists(chosen));
            int notices = host.Notices.Count;
            Assert.Null(OacFeature.SaveWord(vm, host, open: false, askPath: (name, ext) => null));
            Assert.Equal(notices, host.Notices.Count);
        }

        [Fact]
        public void TheGroupHoldsTheRequiredColumnsAndIsRewrittenWhole()
        {
            var host = NewHost();
            var vm = Checked(host);
            Assert.Equal(2, OacFeature.WriteGroup(vm, host));
            Assert.Equal(new[] { "C2-1", "C2-2" }, EtabsGroupWriter.Members(_sap).OrderBy(n => n));

            vm.Rows.Single(r => r.Label == "C2").IsConfirmed = false;
            Assert.Equal(0, OacFeature.WriteGroup(vm, host));
            Assert.Empty(EtabsGroupWriter.Members(_sap));

            Assert.Equal(-1, OacFeature.WriteGroup(vm, new Host()));
        }

        [Fact]
        public void WithTheStartsHostTheRecordBesideTheModelCarriesRhoEditionAndVerdict()
        {
            // The keys ProjectInfo writes for ρ, in the one project record.
            var store = ProjectStore.Open(_model);
            store.SetValue("PhroXCbx", "1");
            store.SetValue("PhroYCbx", "1.2");
            var host = new FeatureHost(_sap, store, new SettingsFile(Path.Combine(_dir, "settings.json")));
            var vm = OacFeature.CreateViewModel(host);
            Assert.True(vm.IsEd5);
            Assert.Equal(RhoSource.Project, vm.RhoYValue.Source);
            OacFeature.Harvest(vm, host);
            Assert.Equal(1.2, vm.RhoYValue.Value);

            // The verdict was flushed to the record's file and reads back as the status line.
            var line = OacVerdictLine.From(ProjectStore.Open(_model).GetValue("V5_OAC_Verdict"));
            Assert.Equal("fail", line.Kind);
            Assert.Contains("برای 1 ستون الزامی است", line.Text);

            store.SetValue("Eq2800RevisionNoCbx", "استاندارد 2800 - ویرایش 4");
            Assert.False(OacFeature.CreateViewModel(host).IsEd5);

            // The start's menu command for the check opens this feature.
            var command = Commands.All.Single(c => c.Id == "oac");
            Assert.Equal(OacFeature.Caption, command.Caption);
            Assert.IsType<OacFeature>(command.Create());
        }
    }
}
