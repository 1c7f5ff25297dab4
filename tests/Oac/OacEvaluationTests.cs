/*
 * Tests the orthogonal axial check. ColumnEvaluation.Evaluate takes a HarvestResult of earthquake
 * cases and columns with extreme axial forces per case, and gets capacities from AxialCapacity. It
 * scales the governing force in each direction by ρ and gives a verdict against a ratio limit of
 * 0.20. OacViewModel loads the same harvest, with ρ read from a project store, and exposes stack
 * rows, storey rows, a storey map and the names of required objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Evaluation;
using LanleVan.OrthogonalAxialCheck.Harvest;
using LanleVan.OrthogonalAxialCheck.Ui;
using Xunit;

namespace Tests.Oac
{
    public class OacEvaluationTests
    {
        /// <summary>
        /// Each harvest starts with two X cases (EX, EXN) and one Y case (EY).
        /// </summary>
        private static HarvestResult Harvest(params ColumnObjectData[] columns)
        {
            var h = new HarvestResult(@"C:\m\a.EDB");
            h.Cases.Add(new EarthquakeCase("EX", CaseDirection.X, 100, 0, true));
            h.Cases.Add(new EarthquakeCase("EXN", CaseDirection.X, 100, 0, true));
            h.Cases.Add(new EarthquakeCase("EY", CaseDirection.Y, 0, 100, true));
            h.Columns.AddRange(columns);
            return h;
        }

        /// <summary>
        /// Forces are keyed by case name in kN; the evaluation works in N, so 200 kN shows up as
        /// 200000 N before ρ.
        /// </summary>
        private static ColumnObjectData Column(string name, string label, string story, double exKn, double eyKn, double exnKn = 0)
        {
            var c = new ColumnObjectData(name, label, story, "SEC");
            c.ExtremePByCaseKn["EX"] = exKn;
            c.ExtremePByCaseKn["EXN"] = exnKn;
            c.ExtremePByCaseKn["EY"] = eyKn;
            return c;
        }

        // 400×400, 3200 mm² of bars, f'c 30, fy 400, ties: φPnc = 0.65·0.80·5 278 400 N, φPnt = 0.9·400·3200 N.
        private static ConcreteColumnSection Concrete(Transverse t = Transverse.Tie) => new ConcreteColumnSection(160000, 3200, 30, 400, t);

        private static ObjectResult One(IEnumerable<StackResult> stacks) => stacks.Single().Objects.Single();

        [Fact]
        public void ConcreteCapacityAndTheTensionRatioDecideTheVerdict()
        {
            var col = Column("C1", "C1", "S1", -200, 50);
            col.Concrete = Concrete();
            // The second and third arguments are ρ; 1.2 scales the X force here.
            var o = One(ColumnEvaluation.Evaluate(Harvest(col), 1.2, 1.0, null, null));

            // 5278400 N is 0.85·30·(160000 − 3200) + 400·3200 = 3998400 + 1280000.
            Assert.Equal(0.65 * 0.80 * 5278400, o.Capacity.PhiPncN, 3);
            Assert.Equal(0.9 * 400 * 3200, o.Capacity.PhiPntN, 3);
            // 200 kN × ρ 1.2 against the tension capacity passes 0.20; compression alone would not.
            Assert.Equal(240000, o.X.MagnitudeN, 6);
            Assert.Equal("EX", o.X.GoverningCase);
            // 1152000 N is φPnt; 240000 / 1152000 ≈ 0.208, while against φPnc ≈ 2744768 N the
            // ratio is about 0.087.
            Assert.Equal(240000 / 1152000.0, o.Trigger.RatioXt, 9);
            Assert.True(o.Trigger.RatioXc < 0.2);
            Assert.Equal(Verdict.Required, o.Trigger.Verdict);

            var spiral = Column("C2", "C2", "S1", 10, 10);
            spiral.Concrete = Concrete(Transverse.Spiral);
            var s = One(ColumnEvaluation.Evaluate(Harvest(spiral), 1, 1, null, null));
            Assert.Equal(0.75 * 0.85 * 5278400, s.Capacity.PhiPncN, 3);
            Assert.Equal(Verdict.NotRequired, s.Trigger.Verdict);
        }

        [Fact]
        public void SteelCapacityFollowsFlexuralBucklingAndRefusesSlenderWalls()
        {
            // A 200 × 10 pipe, Fy 240, 3 m long.
            double ag = Math.PI / 4 * (200 * 200 - 180 * 180), r = Math.Sqrt(200 * 200 + 180 * 180) / 4;
            var pipe = Column("P1", "P1", "S1", 10, 10);
            // The section gets a 3000 mm length; ag ≈ 5969 mm² and r ≈ 67.3 mm, so L/r ≈ 44.6.
            pipe.Steel = EtabsColumnHarvester.WithLength(new SteelColumnSection(SteelShape.Pipe, ag, 240, r, r, 1, 1, 1, 1, 0, 10, 200, null, 0, 0), 3000);
            var o = One(ColumnEvaluation.Evaluate(Harvest(pipe), 1, 1, null, null));
            double fe = Math.PI * Math.PI * 2e5 / Math.Pow(3000 / r, 2);
            // Fe ≈ 992 MPa, so Fy/Fe ≈ 0.24 and Fcr ≈ 0.904·240 ≈ 217 MPa, close to Fy.
            Assert.Equal(0.9 * Math.Pow(0.658, 240 / fe) * 240 * ag, o.Capacity.PhiPncN, 3);
            Assert.Equal(0.9 * 240 * ag, o.Capacity.PhiPntN, 3);

            // Long enough for elastic buckling: Fcr = 0.877·Fe.
            var tall = Column("P2", "P2", "S1", 10, 10);
            tall.Steel = EtabsColumnHarvester.WithLength(pipe.Steel, 15000);
            // L/r ≈ 223 gives Fe ≈ 39.7 MPa, about a sixth of Fy.
            double feTall = Math.PI * Math.PI * 2e5 / Math.Pow(15000 / r, 2);
            Assert.Equal(0.9 * 0.877 * feTall * ag, One(ColumnEvaluation.Evaluate(Harvest(tall), 1, 1, null, null)).Capacity.PhiPncN, 3);

            // D/t 100 is over 0.11·E/Fy ≈ 91.7: the column is not checked and says why.
            var thin = Column("P3", "P3", "S1", 500, 500);
            thin.Steel = EtabsColumnHarvester.WithLength(new SteelColumnSection(SteelShape.Tube, 3110, 240, 70, 70, 1, 1, 1, 1, 0, 2, 200, null, 0, 0), 3000);
            var t = One(ColumnEvaluation.Evaluate(Harvest(thin), 1, 1, null, null));
            Assert.False(t.Capacity.IsComputed);
            Assert.Contains("۱۰-۲-۴-۷", t.Capacity.NotComputed);
            Assert.Equal(Verdict.NotChecked, t.Trigger.Verdict);

            // A rolled HSS wall of b/t 42 passes 1.40·√(E/Fy) ≈ 40.4 only as a sharp-cornered box (1.49 → 43.0).
            var box = new SteelColumnSection(SteelShape.RectTube, 11000, 240, 100, 100, 1, 1, 3000, 3000, 420, 10, 0, null, 0, 0);
            var hss = new SteelColumnSection(SteelShape.CRound, 11000, 240, 100, 100, 1, 1, 3000, 3000, 420, 10, 0, null, 0, 0);
            // The two sections differ only in shape, so the wall limit chosen by shape decides
            // IsComputed.
            Assert.True(AxialCapacity.ForSteel(box).IsComputed);
            Assert.False(AxialCapacity.ForSteel(hss).IsComputed);
        }

        [Fact]
        public void AnIShapeTakesTheLowestOfItsThreeBucklingStresses()
        {
            // An IPE-like 300×150×10.7×7.1, Ix 8356e4, Iy 604e4, J 20.1e4, 3 m.
            var s = new SteelColumnSection(5381, 240, 33.5, 124.6, 1, 1, 3000, 3000, 300, 150, 10.7, 7.1, 8356e4, 604e4, 20.1e4, 1, 3000, null, "IPE300");
            var c = AxialCapacity.ForSteel(s);
            var b = c.Steel;
            // Mode "22" marks Fe22 as the governing buckling stress, and the next line checks that
            // it is the lowest of the three.
            Assert.Equal("22", b.Mode);
            Assert.Equal(Math.Min(b.Fe22, Math.Min(b.Fe33, b.FeZ)), b.Fe22);
            // The J used is the smaller of the one computed from the plate sizes and the 20.1e4
            // given.
            Assert.Equal(Math.Min(b.JDimsMm4, 20.1e4), b.JUsedMm4);
            Assert.Equal(0.9 * b.Fcr * 5381, c.PhiPncN, 3);
            // Half the 150 flange width over the 10.7 flange thickness: 75 / 10.7 ≈ 7.01.
            Assert.Equal(75 / 10.7, b.FlangeRatio, 9);

            // Twice the length for twisting and little torsional stiffness: torsional buckling governs.
            var twisting = new SteelColumnSection(5381, 240, 33.5, 124.6, 1, 1, 3000, 3000, 300, 150, 10.7, 7.1, 8356e4, 604e4, 0.5e4, 2, 3000, null, "");
            var z = AxialCapacity.ForSteel(twisting);
            Assert.Equal("z", z.Steel.Mode);
            // The reduced torsional stiffness drops FeZ below Fe22, so Mode is "z" and Critical
            // turns FeZ into Fcr.
            Assert.Equal(0.9 * AxialCapacity.Critical(240, z.Steel.FeZ) * 5381, z.PhiPncN, 3);
        }

        [Fact]
        public void MarginMissingCapacityOneDirectionAndExcludedCases()
        {
            // Tension ratio 0.1995 is not required but marginal; 0.2000 is required.
            var near = Column("A", "A", "S1", 0.1995 * 1152, 0);
            near.Concrete = Concrete();
            // A ratio of exactly 0.20 counts as required.
            var at = Column("B", "B", "S1", 0.2 * 1152, 0);
            at.Concrete = Concrete();
            var none = Column("D", "D", "S1", 900, 900);
            none.CapacityProblem = "این نوع مقطع (General) هنوز پشتیبانی نمی\u200Cشود";
            // Edition 5 reads ρ from the keys the project information writes.
            var rho1 = new MemoryProjectStore();
            rho1.Write("PhroXCbx", "1");
            rho1.Write("PhroYCbx", "1");
            // The store holds ρ = 1 for both directions, so the view model reports ρ as coming
            // from the project.
            var vm = new OacViewModel(rho1, true);
            Assert.Equal(RhoSource.Project, vm.RhoXValue.Source);
            vm.Load(Harvest(near, at, none));
            var rows = vm.Rows.ToDictionary(r => r.Label);
            Assert.Equal(Verdict.NotRequired, rows["A"].StackVerdict);
            Assert.True(rows["A"].IsMargin);
            Assert.Equal("required", rows["B"].VerdictKind);
            Assert.Equal("notChecked", rows["D"].VerdictKind);
            Assert.Equal("بررسی نشد: " + none.CapacityProblem, rows["D"].VerdictText);
            Assert.True(double.IsNaN(rows["D"].MaxRatio));
            // Only B is required: the marginal A and the unchecked D stay out of the list.
            Assert.Equal(new[] { "B" }, vm.RequiredObjectNames);

            // With no Y case, a column passing 0.20 in X is required and one below it is not checked.
            var h = Harvest();
            h.Cases.RemoveAll(c => c.Direction == CaseDirection.Y);
            var high = Column("H", "H", "S1", 400, 0); high.Concrete = Concrete();
            var low = Column("L", "L", "S1", 10, 0); low.Concrete = Concrete();
            h.Columns.AddRange(new[] { high, low });
            // H gives 400000 / 1152000 ≈ 0.347 and L about 0.009 against φPnt.
            var one = ColumnEvaluation.Evaluate(h, 1, 1, null, null).ToDictionary(s => s.Label);
            Assert.Null(one["H"].Objects[0].Y);
            Assert.Equal(Verdict.Required, one["H"].Verdict);
            // With only X cases, a column under the limit is NotChecked rather than NotRequired.
            Assert.Equal(Verdict.NotChecked, one["L"].Verdict);

            // Excluding the case with the larger force makes the other govern.
            var two = Column("E", "E", "S1", 100, 10, exnKn: -150);
            two.Concrete = Concrete();
            // The last argument lists excluded case names; its case-insensitive comparer lets
            // "exn" match EXN, leaving EX at 100 kN to govern.
            var kept = One(ColumnEvaluation.Evaluate(Harvest(two), 1, 1, null, new HashSet<string>(new[] { "exn" }, StringComparer.OrdinalIgnoreCase)));
            Assert.Equal("EX", kept.X.GoverningCase);
            // Without the exclusion, EXN's 150 kN is larger in magnitude than EX's 100 kN, so it
            // governs.
            Assert.Equal("EXN", One(ColumnEvaluation.Evaluate(Harvest(two), 1, 1, null, null)).X.GoverningCase);
        }

        [Fact]
        public void AStackIsRequiredWhenAnyStoreyIsAndPerStoreyKeepsOnlyThoseInTheGroup()
        {
            // Both columns share the label C1 and so form one stack across two storeys; 300 kN
            // gives a ratio of about 0.26 in Story1, while Story2 at 10 kN stays low.
            var low = Column("C1-1", "C1", "Story1", 300, 10); low.Concrete = Concrete(); low.TopZMm = 3000;
            var high = Column("C1-2", "C1", "Story2", 10, 10); high.Concrete = Concrete(); high.TopZMm = 6000;
            var store = new MemoryProjectStore();
            var vm = new OacViewModel(store, true);
            vm.Load(Harvest(low, high));
            var row = vm.Rows.Single();
            Assert.Equal(Verdict.Required, row.StackVerdict);
            // StoreyOrCount holds the number of storeys in a stack row and the storey name in a
            // storey row.
            Assert.Equal("2", row.StoreyOrCount);
            Assert.Equal("Story1", row.GoverningStoryCell);
            Assert.Equal(new[] { "C1-1", "C1-2" }, vm.RequiredObjectNames);

            vm.PerStorey = true;
            Assert.Equal(new[] { "C1-1" }, vm.RequiredObjectNames);
            Assert.Equal(new[] { "Story2", "Story1" }, vm.StoreyRows.Select(r => r.StoreyOrCount));
            // Cell kinds follow the storey row order: "ok" for Story2 and "over" for Story1.
            Assert.Equal(new[] { "ok", "over" }, vm.StoreyMap.Columns.Single().Cells.Select(c => c.Kind));

            // Unticking the storey row unticks its stack, and the choice is saved.
            vm.StoreyRows[0].IsConfirmed = false;
            Assert.False(row.IsConfirmed);
            // The stack's label is stored under V5_OAC_Unticked in the project store.
            Assert.Equal("C1", store.Read("V5_OAC_Unticked"));
            Assert.Empty(vm.RequiredObjectNames);
        }
    }
}
