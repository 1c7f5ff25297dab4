/*
 * Drives the floor-check pipeline on the example model file. It opens the model, harvests the
 * floor panels and then the steel beams, which need those panels. It maps them with the engineer's
 * answers, which are kept in an in-memory host, and runs the strip and steel-beam checks. It also
 * writes and reads back the exchange files. Answers must be written to the host before mapping,
 * and beam results exist only once the model has been analysed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dalnoro.FeatureKit.Host;
using ETABSv1;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;
using LanleVan.FloorDeflectionVibration.Harvest;
using Xunit;

namespace Tests.Fdv
{
    // examples/models/fdv-floors.json: one storey with a one-way slab F1 (4 m), a joist deck F2 (5 m), a steel deck F3
    // and a solid-slab deck F4 on steel beams S1..S5 (6 m, composite) and girders G1..G4.
    public class FloorCheckTests
    {
        /// <summary>
        /// CallerFilePath gives this source file's path at compile time, so the example is found
        /// two folders up whatever the working directory is.
        /// </summary>
        private static string Example([CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here), "..", "..", "examples", "models", "fdv-floors.json");

        /// <summary>
        /// A return of 0 from OpenFile and RunAnalysis means success. Passing analysed false leaves
        /// the model without results for the test that expects a request to analyse.
        /// </summary>
        private static SapModelFile Open(bool analysed = true)
        {
            var sap = new SapModelFile();
            Assert.Equal(0, sap.File.OpenFile(Example()));
            if (analysed) Assert.Equal(0, sap.Analyze.RunAnalysis());
            return sap;
        }

        /// <summary>The project store the window writes the engineer's answers to.</summary>
        private sealed class Store : IFeatureHost
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public cSapModel Model => null;
            public string ModelPath => "";
            public bool ProjectBehavesAsEd5 => false;
            public string ReportFolder => "";
            /// <summary>
            /// A missing key returns null, which FdvProject.Read takes as unanswered and fills with
            /// a default, as the last test shows.
            /// </summary>
            public string GetValue(string key) => Values.TryGetValue(key, out var v) ? v : null;
            public void SetValue(string key, string value) => Values[key] = value;
            public void Flush(string context) { }
            public void Notify(string title, string body, bool warn) { }
            public bool Confirm(string title, string message) => true;
            public void LogError(Exception ex, string context) { }
            public Dalnoro.FeatureKit.Report.Word.WordTheme ReportTheme => null;
            public bool OpenWordReportUnasked => false;
        }

        /// <summary>
        /// Writes the project-wide values, 0.25 and the over-five-years duration, plus bottom steel
        /// and depth for Slab150 and Joist300 only. The deck properties stay unanswered, so Read
        /// defaults them.
        /// </summary>
        private static Store Answered()
        {
            var host = new Store();
            FdvProject.WriteProject(host, 0.25, SustainedDuration.Over5Years);
            FdvProject.Write(host, "Slab150", new FloorSettings { AsBottom = 523.6, DBottomFromTop = 125, Occupancy = Occupancy.Residential });
            FdvProject.Write(host, "Joist300", new FloorSettings { AsBottom = 226.2, DBottomFromTop = 270, Occupancy = Occupancy.Residential });
            return host;
        }

        [Fact]
        public void TheHarvestReadsTheFloorPanelsAndTheSteelBeams()
        {
            var sap = Open();
            var panels = FloorHarvester.Harvest(sap);
            // Harvesting leaves the model in kN, m and °C.
            Assert.Equal(eUnits.kN_m_C, sap.GetPresentUnits());
            Assert.Equal(new[] { (FloorSystem.OneWayStrip, FloorKind.MembraneOneWay), (FloorSystem.JoistDeck, FloorKind.DeckFilledJoist),
                                 (FloorSystem.SteelDeck, FloorKind.DeckFilled), (FloorSystem.SteelDeck, FloorKind.DeckSolid) },
                         panels.Select(p => (p.System, p.Kind)));
            var slab = panels[0];
            Assert.Equal((4000.0, 150.0, 25.0), (slab.SpanMm, slab.SlabDepth, slab.FcMpa));
            // Loads are area pressures in N/mm²: 1.5 kPa reads as 0.0015 and 2 kPa as 0.002.
            // Rounding to 9 places absorbs the floating-point error of the unit conversion.
            Assert.Equal(new[] { ("SDead", 2, 0.0015), ("Live", 3, 0.002) }, slab.Loads.Select(l => (l.Pattern, l.PatternType, Math.Round(l.Value, 9))));

            var h = BeamHarvester.Harvest(sap, panels);
            Assert.Null(h.ResultsReason);
            // Sorted by name, because harvest order is not asserted.
            Assert.Equal(new[] { "G1", "G2", "G3", "G4", "S1", "S2", "S3", "S4", "S5" }, h.Beams.Select(b => b.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Dead → D", "SDead → SD", "Live → L" }, h.CasesUsed);
            Assert.Equal(new[] { "EX" }, h.PatternsNotUsed);
            var b1 = h.Beams.Single(b => b.Name == "S1");
            Assert.True(b1.CompositeDesign && b1.ReleasedI && b1.ReleasedJ && !b1.Cantilever);
            // Lengths are in mm, and the centroid is half of the 270 mm depth, 135.
            Assert.Equal(("No", 6000.0, 270.0, 135.0), (b1.ShoredInEtabs, b1.LengthMm, b1.DepthMm, b1.CentroidMm));
            Assert.Equal(new[] { "F3" }, b1.PanelsIn);
            // The concrete beam at the deck's edge and the next steel beam bound its slab.
            Assert.Equal((2000.0, "B3", 2000.0, "S2"), (b1.NeighbourLeft.Value, b1.NeighbourLeftName, b1.NeighbourRight.Value, b1.NeighbourRightName));
            // Moments in N·mm, sagging positive: wL²/8 of the dead load 6.176 kN/m on 6 m.
            Assert.Equal(6.176 * 36 / 8, b1.Dead.M.Max() / 1e6, 2);
            var edge = h.Beams.Single(b => b.Name == "S5");
            // S5 has no beam to its right, so its neighbour is null and its free edge 0.
            Assert.Equal((null, 0.0), (edge.NeighbourRight, edge.FreeEdgeRight));
            Assert.Equal(new[] { "F3", "F4" }, h.Beams.Single(b => b.Name == "S3").PanelsOn);
            var girder = h.Beams.Single(b => b.Name == "G1");
            Assert.True(girder.IsGirder);
            Assert.Equal(new[] { "S1", "S2" }, girder.CarriedBeams);
        }

        [Fact]
        public void WithoutResultsTheBeamsAskForTheOneAnalysisAndAreReadAfterIt()
        {
            var sap = Open(analysed: false);
            var panels = FloorHarvester.Harvest(sap);
            // Panels harvested before analysis are reused later, since the panels need no results.
            var before = BeamHarvester.Harvest(sap, panels);
            // FdvFeature analyses an unlocked model once when it sees exactly this reason.
            Assert.NotEmpty(before.Beams);
            Assert.Equal("مدل تحلیل نشده؛ مدل را تحلیل کنید", before.ResultsReason);
            Assert.All(before.Beams, b => Assert.Null(b.Dead));
            var map = BeamMapper.Map(before.Beams[0], panels.ToDictionary(p => p.Name), new BeamSettings { Psi = 0.25 });
            // Without results the mapper passes on the harvest's reason and builds no input.
            Assert.Equal((before.ResultsReason, (SteelBeamInput)null), (map.Reason, map.Input));

            // Analysis is run only on an unlocked model; afterwards a second harvest finds results
            // for every beam.
            Assert.False(sap.GetModelIsLocked());
            Assert.Equal(0, sap.Analyze.RunAnalysis());
            var after = BeamHarvester.Harvest(sap, panels);
            Assert.Null(after.ResultsReason);
            Assert.All(after.Beams, b => { Assert.Null(b.ResultsReason); Assert.NotNull(b.Dead); Assert.NotNull(b.Live); });
        }

        [Fact]
        public void TheChecksGiveDeflectionsLimitsFrequenciesAndVerdicts()
        {
            var sap = Open();
            var host = Answered();
            var panels = FloorHarvester.Harvest(sap);
            // Steel-deck panels are left out here: their floors are checked through the beams
            // further down.
            var results = panels.Where(p => p.System != FloorSystem.SteelDeck)
                .Select(p => PanelMapper.Map(p, FdvProject.Read(host, p.Property, out _)))
                .ToDictionary(m => m.Panel.Name, m => (m.Input, Result: StripCheck.Run(m.Input)));

            // The slab strip: own weight 24.99 kN/m³ × 0.15 m plus 1.5 kPa over one metre; it is too
            // thin for 4 m and fails the deflection after attachment (row 4, l/240).
            var (slab, rs) = results["F1"];
            // 24.99 × 0.15 + 1.5 = 5.2485 kN/m on the one-metre strip.
            Assert.Equal(24.99 * 0.15 + 1.5, slab.WDead, 3);
            Assert.Equal(2.0, slab.WLive, 9);
            Assert.True(rs.Checked);
            var after = rs.Rows.Single(r => r.Row == LimitRow.Row4AfterAttachment);
            // 4000 / 240 ≈ 16.67 mm is the row-4 limit the deflection exceeds.
            Assert.Equal((4000 / 240.0, RowStatus.Fail), (after.Limit, after.Status));
            Assert.True(after.Deflection > after.Limit);
            Assert.Equal(FrequencyStatus.Pass, rs.FrequencyStatus);
            Assert.False(rs.Passes);

            // The joist: a 500 mm flange over the 500 mm rib spacing; it passes every row.
            var (joist, rj) = results["F2"];
            Assert.Equal((500.0, 50.0, 110.0, 300.0), (joist.Section.FlangeWidth, joist.Section.FlangeThickness, joist.Section.WebWidth, joist.Section.Height));
            Assert.True(rj.Passes);
            // Only two limit rows apply to the joist.
            Assert.Equal(2, rj.Rows.Count);

            // The steel beams: composite unshored beams in stages, girders as bare steel.
            var byName = panels.ToDictionary(p => p.Name);
            // Deck75 has no answers in the host, so Read returns its defaults.
            var deck = FdvProject.Read(host, "Deck75", out _);
            var beams = BeamHarvester.Harvest(sap, panels).Beams.ToDictionary(b => b.Name, b => BeamMapper.Map(b, byName,
                BeamMapper.SettingsFor(new[] { deck }, new[] { deck }, 0.25, 1.0)));
            var s1 = beams["S1"];
            var r1 = SteelBeamCheck.Run(s1.Input);
            Assert.True(s1.Input.Composite && !s1.Input.Shored);
            Assert.Equal(1500, s1.Composite.Be, 6);
            Assert.Equal(new[] { SteelCheck.Stage1, SteelCheck.StagesTotal, SteelCheck.Stage3 }, r1.Rows.Select(r => r.Check).ToArray());
            // Dead load on the bare steel: 5wL⁴/384EI plus the shear part M/GA.
            double bending = 5 * 6.176 * Math.Pow(6000, 4) / (384 * 200000 * s1.Beam.I33), shear = 6.176 * 36 / 8 * 1e6 / (200000 / 2.6 * s1.Beam.ShearAreaMm2);
            Assert.Equal(bending + shear, r1.DeltaDead, 2);
            // 9810 is g in mm/s², so a Δis of 10 mm gives 0.18 × √981 ≈ 5.64 Hz.
            Assert.Equal(0.18 * Math.Sqrt(9810 / r1.DeltaIs), r1.Frequency, 9);
            Assert.True(r1.Passes);
            // Under the solid-slab deck the beam acts with the whole slab, no ribs below it.
            Assert.True(beams["S4"].Input.Composite && beams["S4"].Composite.SolidSlab);
            Assert.Equal(0, beams["S4"].Composite.Gap);
            var g1 = SteelBeamCheck.Run(beams["G1"].Input);
            // Girders get only total and live rows, with no construction stages.
            Assert.Equal(new[] { SteelCheck.Total, SteelCheck.Live }, g1.Rows.Select(r => r.Check).ToArray());
            Assert.True(g1.Passes);
        }

        [Fact]
        public void TheExchangeFilesGiveBackWhatWasWritten()
        {
            var sap = Open();
            var panels = FloorHarvester.Harvest(sap);
            var beams = BeamHarvester.Harvest(sap, panels);
            var host = Answered();
            var maps = panels.Select(p => PanelMapper.Map(p, FdvProject.Read(host, p.Property, out _))).ToList();
            // A GUID-named temporary folder keeps runs apart; the finally block deletes it even
            // when an assertion fails.
            string dir = Path.Combine(Path.GetTempPath(), "fdv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                PanelFile.WriteFloors(Path.Combine(dir, "floors.txt"), panels);
                var floors = PanelFile.ReadFloors(Path.Combine(dir, "floors.txt"));
                // The support-beam lists are joined into strings because tuple equality compares
                // arrays by reference.
                Assert.Equal(panels.Select(p => (p.Name, p.Kind, p.System, p.SpanMm, p.Loads.Count, string.Join(",", p.SupportBeamsStart))),
                             floors.Select(p => (p.Name, p.Kind, p.System, p.SpanMm, p.Loads.Count, string.Join(",", p.SupportBeamsStart))));

                PanelFile.Write(Path.Combine(dir, "panels.txt"), maps);
                var read = PanelFile.Read(Path.Combine(dir, "panels.txt"));
                Assert.Equal(maps.Select(m => m.DisplayName), read.Select(r => r.Name));
                // Index 1 is the joist panel F2, which has answers; index 2 is the steel deck F3,
                // whose read-back input is null.
                var (x, y) = (maps[1].Input, read[1].Input);
                Assert.Equal((x.Section.FlangeWidth, x.WDead, x.WLive, x.Continuity, x.Duration, x.Attachment, x.MemberKind, x.MemberRow, x.Occupancy),
                             (y.Section.FlangeWidth, y.WDead, y.WLive, y.Continuity, y.Duration, y.Attachment, y.MemberKind, y.MemberRow, y.Occupancy));
                Assert.Null(read[2].Input);
                // Identical after-attachment deflections show the file keeps enough precision to
                // repeat the check exactly.
                Assert.Equal(StripCheck.Run(x).DeltaAfterAttachment, StripCheck.Run(y).DeltaAfterAttachment);

                BeamFile.Write(Path.Combine(dir, "beams.txt"), beams);
                var back = BeamFile.Read(Path.Combine(dir, "beams.txt"));
                Assert.Equal((beams.CompositeTable, beams.CasesUsed.Count), (back.CompositeTable, back.CasesUsed.Count));
                Assert.Equal(beams.Beams.Select(b => (b.Name, b.I33, b.NeighbourLeft, b.ShoredInEtabs, string.Join(",", b.PanelsIn), string.Join(",", b.CarriedBeams))),
                             back.Beams.Select(b => (b.Name, b.I33, b.NeighbourLeft, b.ShoredInEtabs, string.Join(",", b.PanelsIn), string.Join(",", b.CarriedBeams))));
                // The moment and shear arrays of the fifth harvested beam must survive the round
                // trip element by element.
                Assert.Equal(beams.Beams[4].Dead.M, back.Beams[4].Dead.M);
                Assert.Equal(beams.Beams[4].Dead.S, back.Beams[4].Dead.S);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void UnansweredChoicesAreOnesTheWindowOffersAndFromModelReadsBackAsSimple()
        {
            var host = new Store();
            // With an empty store every choice is defaulted, and defaulted names the fields that
            // were filled in.
            var s = FdvProject.Read(host, "Joist300", out var defaulted);
            // The window offers Residential…Parking, 3/6/12 months or five years, floor or flat roof,
            // and free, attached or attached-and-fragile partitions.
            Assert.Equal((Occupancy.Residential, SustainedDuration.Over5Years, MemberKind.GeneralFloor, Attachment.NonStructural, Continuity.SimpleSimple),
                         ((Occupancy)s.Occupancy, s.Duration, s.MemberKind, s.Attachment, s.Continuity));
            Assert.Contains("Occupancy", defaulted);

            // Continuity "from the model" comes back as the simple base the window set, so a
            // joist not on a line is checked without top bars.
            FdvProject.Write(host, "Joist300", new FloorSettings { AsBottom = 226.2, DBottomFromTop = 270, ContinuityFromModel = true, Continuity = Continuity.SimpleSimple });
            var back = FdvProject.Read(host, "Joist300", out _);
            Assert.True(back.ContinuityFromModel);
            Assert.Equal(Continuity.SimpleSimple, back.Continuity);
            // Open analyses the model, though only the panel harvest is used here.
            var joist = FloorHarvester.Harvest(Open()).Single(p => p.Name == "F2");
            var r = StripCheck.Run(PanelMapper.Map(joist, back).Input);
            Assert.True(r.Checked);
            Assert.Null(r.CrackedHogging);
        }
    }
}
