/*
 * Runs a deflection and floor-frequency check for a steel or composite beam from moment diagrams
 * of dead, superimposed dead, live and snow loads. Run validates the input and fills absent load
 * cases from the first diagram given. It picks a flexural stiffness per load, putting dead load on
 * the bare steel when a composite beam is unshored, and builds each shape with BeamDeflection plus
 * an optional shear part. The shapes are then summed into limit rows at L/240 and L/360, governed
 * by the worst subspan when interior supports exist. A frequency is derived from the
 * sustained-load deflection, and SteelRow and SteelBeamResult carry the outcome with pass and
 * ratio summaries drawn from the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    public sealed class SteelRow
    {
        public SteelCheck Check { get; set; }
        public double Deflection { get; set; }
        public double Limit { get; set; }
        public double Divisor { get; set; }
        public double SpanMm { get; set; }
        public int SubSpan { get; set; }
        public SteelRowStatus Status { get; set; }
        public SteelNotChecked Reason { get; set; }
        /// <summary>
        /// Deflection over limit; 0 when the limit is not positive, which avoids a divide by zero.
        /// </summary>
        public double Ratio { get { return Limit > 0 ? Deflection / Limit : 0; } }
    }


    /// <summary>
    /// Lengths are in mm, stresses in MPa and areas in mm², as the names give. Any load diagram may
    /// be null if at least one is set, and ConstructionFactor is read only for unshored composite
    /// beams.
    /// </summary>
    public sealed class SteelBeamInput
    {
        public double LengthMm { get; set; }
        public bool Cantilever { get; set; }
        public MomentDiagram Dead { get; set; }
        public MomentDiagram SuperDead { get; set; }
        public MomentDiagram Live { get; set; }
        public MomentDiagram Snow { get; set; }
        public double RootRotationDead { get; set; }
        public double RootRotationSuperDead { get; set; }
        public double RootRotationLive { get; set; }
        public double RootRotationSnow { get; set; }
        public double[] InteriorSupportsMm { get; set; }
        public bool RootAtStart { get; set; } = true;
        public double EsMpa { get; set; } = ConcreteMaterial.DefaultEsMpa;
        public double Is { get; set; }
        public double ShearAreaMm2 { get; set; }
        public double ShearModulusMpa { get; set; }
        public double RigidStartMm { get; set; }
        public double RigidEndMm { get; set; }
        public bool Composite { get; set; }
        public double IEq { get; set; }
        public bool Shored { get; set; }
        public double? ConstructionFactor { get; set; }
        public double? Psi { get; set; }
        public Occupancy? Occupancy { get; set; }
        public bool FullHeightPartitions { get; set; }
    }


    public sealed class SteelBeamResult
    {
        public bool Checked { get; set; }
        public SteelNotChecked Reason { get; set; }
        public bool Staged { get; set; }
        public double DeltaDead { get; set; }
        public double DeltaSuperDead { get; set; }
        public double DeltaLive { get; set; }
        public double DeltaSnow { get; set; }
        public double DeltaConstruction { get; set; }
        public double IDead { get; set; }
        public double ILater { get; set; }
        public double DeltaIs { get; set; }
        public double Frequency { get; set; }
        public double FrequencyMinimum { get; set; }
        public double? DeltaIsAllOnIeq { get; set; }
        public double? FrequencyAllOnIeq { get; set; }
        public List<SteelRow> Rows { get; } = new List<SteelRow>();
        public double LimitFactor { get; set; } = 1;
        public List<double> SubSpansMm { get; set; } = new List<double>();
        public NotCheckedReason FrequencyReason { get; set; }
        public FrequencyStatus FrequencyStatus { get; set; } = FrequencyStatus.NotChecked;
        public DeflectionShape TotalShape { get; set; }
        public bool ShearIncluded { get; set; }
        public double ShearModulusMpa { get; set; }
        public double ShearStiffnessN { get; set; }
        public double TotalShearMm { get; set; }
        /// <summary>
        /// Only a failing row or FrequencyStatus.Fail makes this false; rows left NotChecked and
        /// the partition variants of the frequency status do not.
        /// </summary>
        public bool Passes { get { return Checked && Rows.All(r => r.Status != SteelRowStatus.Fail) && FrequencyStatus != FrequencyStatus.Fail; } }
        public bool AnyRowWaiting { get { return Rows.Any(r => r.Status == SteelRowStatus.NotChecked); } }
        /// <summary>
        /// Largest ratio among checked rows, or 0 when none is checked.
        /// </summary>
        public double MaxDeflectionRatio { get { return Rows.Where(r => r.Status != SteelRowStatus.NotChecked).Select(r => r.Ratio).DefaultIfEmpty(0).Max(); } }
    }


    public static class SteelBeamCheck
    {
        /// <summary>
        /// A sustained-load deflection below this value in mm, or NaN, skips the frequency check.
        /// </summary>
        public const double MinMovingMm = 0.01;
        public static SteelBeamResult Run(SteelBeamInput x)
        {
            if (x == null) throw new ArgumentNullException("x");
            var r = new SteelBeamResult();
            // A missing Psi stops the run before any other validation, leaving Checked false.
            if (!x.Psi.HasValue) { r.Reason = SteelNotChecked.PsiNotSet; return r; }
            double psi = x.Psi.Value;
            // The first non-null diagram serves as the template that ZeroLike uses for the absent
            // load cases.
            var basis = x.Dead ?? x.SuperDead ?? x.Live ?? x.Snow;
            if (basis == null || !(x.LengthMm > 0) || !(x.Is > 0) || !(x.EsMpa > 0) || psi < 0 || psi > 1 || (x.Composite && !(x.IEq > 0)))
            { r.Reason = SteelNotChecked.InvalidInput; return r; }
            MomentDiagram dead = x.Dead ?? basis.ZeroLike();
            MomentDiagram superDead = x.SuperDead ?? basis.ZeroLike();
            MomentDiagram live = x.Live ?? basis.ZeroLike();
            MomentDiagram snow = x.Snow ?? basis.ZeroLike();
            r.Checked = true;
            // Cantilever limits use twice the length, so L/240 becomes 2L/240.
            r.LimitFactor = x.Cantilever ? 2 : 1;
            // Unshored composite beam: dead load acts on Es·Is, while superimposed dead, live and
            // snow act on Es·IEq.
            r.Staged = x.Composite && !x.Shored;
            double earlyEi = x.EsMpa * x.Is;
            double laterEi = x.EsMpa * (x.Composite ? x.IEq : x.Is);
            double deadSelfEi = r.Staged ? earlyEi : laterEi;
            r.IDead = r.Staged ? x.Is : (x.Composite ? x.IEq : x.Is);
            r.ILater = x.Composite ? x.IEq : x.Is;
            // Interior supports are ignored for cantilevers, giving a single subspan.
            double[] sup = x.Cantilever ? null : x.InteriorSupportsMm;
            var bounds = BeamDeflection.SubSpans(x.LengthMm, sup);
            r.SubSpansMm = bounds;
            // سختی برشی: G پیش‌فرض E/2.6؛ بدون سطح برشی فقط خیز خمشی محاسبه می‌شود.
            r.ShearModulusMpa = x.ShearModulusMpa > 0 ? x.ShearModulusMpa : x.EsMpa / 2.6;
            // GA in N from MPa × mm²; a non-positive shear area gives 0 and turns shear off.
            r.ShearStiffnessN = x.ShearAreaMm2 > 0 ? r.ShearModulusMpa * x.ShearAreaMm2 : 0;
            r.ShearIncluded = r.ShearStiffnessN > 0;
            DeflectionShape Flexure(MomentDiagram m, double ei, double rot)
            {
                return x.Cantilever ? BeamDeflection.Cantilever(m, ei, x.RootAtStart, rot) : BeamDeflection.Span(m, ei, sup);
            }
            DeflectionShape ShearOf(MomentDiagram m, DeflectionShape flexure)
            {
                return BeamDeflection.Shear(flexure, m, r.ShearStiffnessN, x.RigidStartMm, x.RigidEndMm, sup, x.Cantilever, x.RootAtStart);
            }
            // Flexure plus shear, with the shear part sampled on the flexure shape's grid.
            DeflectionShape Compute(MomentDiagram m, double ei, double rot)
            {
                DeflectionShape flexure = Flexure(m, ei, rot);
                return r.ShearIncluded ? DeflectionShape.Sum(flexure, ShearOf(m, flexure)) : flexure;
            }
            var sDead = Compute(dead, deadSelfEi, x.RootRotationDead);
            var sSuper = Compute(superDead, laterEi, x.RootRotationSuperDead);
            var sLive = Compute(live, laterEi, x.RootRotationLive);
            var sSnow = Compute(snow, laterEi, x.RootRotationSnow);
            r.DeltaDead = sDead.Max;
            r.DeltaSuperDead = sSuper.Max;
            r.DeltaLive = sLive.Max;
            r.DeltaSnow = sSnow.Max;
            double len = x.LengthMm;
            double limitFactor = r.LimitFactor;
            SteelRow Row(SteelCheck c, double divisor, DeflectionShape s, SteelNotChecked waiting = SteelNotChecked.None)
            {
                // The limit starts from the whole length. A null shape leaves the row NotChecked
                // with the given waiting reason.
                var row = new SteelRow { Check = c, Divisor = divisor, Limit = limitFactor * len / divisor, SpanMm = len };
                if (s == null) { row.Status = SteelRowStatus.NotChecked; row.Reason = waiting; return row; }
                row.Deflection = s.Max;
                // With interior supports, each subspan is judged against its own length. The
                // subspan with the highest peak-to-limit ratio sets Deflection, Limit, SpanMm and
                // a 1-based SubSpan, and upward deflection is ignored because peaks start at 0.
                // Example: bounds [0, 3000, 8000] with divisor 360 give limits 8.33 and 13.89 mm;
                // peaks of 7 and 9 mm give ratios 0.84 and 0.65, so subspan 1 governs.
                if (bounds.Count > 2)
                {
                    double worst = -1;
                    for (int i = 0; i + 1 < bounds.Count; i++)
                    {
                        double p0 = bounds[i]; double p1 = bounds[i + 1]; double lseg = p1 - p0; double peak = 0;
                        for (int k = 0; k < s.X.Length; k++)
                        {
                            // Positions are taken relative to the first sample to match bounds
                            // measured from the beam start.
                            double rel = s.X[k] - s.X[0];
                            if (rel >= p0 - 1e-9 && rel <= p1 + 1e-9 && s.W[k] > peak) peak = s.W[k];
                        }
                        double ratio = peak / (limitFactor * lseg / divisor);
                        if (ratio > worst) { worst = ratio; row.Deflection = peak; row.Limit = limitFactor * lseg / divisor; row.SpanMm = lseg; row.SubSpan = i + 1; }
                    }
                }
                // An exact match of deflection and limit passes.
                row.Status = row.Deflection <= row.Limit ? SteelRowStatus.Pass : SteelRowStatus.Fail;
                return row;
            }
            // Snow is grouped with live load for the live-load rows.
            var sLiveSnow = DeflectionShape.Sum(sLive, sSnow);
            r.TotalShape = DeflectionShape.Sum(sDead, sSuper, sLiveSnow);
            if (!r.Staged)
            {
                // Shored or non-composite beam: total deflection is checked at L/240, and live
                // plus snow at L/360.
                r.Rows.Add(Row(SteelCheck.Total, 240d, r.TotalShape));
                r.Rows.Add(Row(SteelCheck.Live, 360d, sLiveSnow));
            }
            else
            {
                // Construction deflection is ConstructionFactor times the bare-steel dead shape.
                // Without a factor, the stage 1 and total-of-stages rows wait, and TotalShape
                // excludes construction load.
                DeflectionShape cons = null;
                if (x.ConstructionFactor.HasValue)
                {
                    cons = sDead.Scale(x.ConstructionFactor.Value);
                    r.DeltaConstruction = cons.Max;
                    r.TotalShape = DeflectionShape.Sum(sDead, cons, sSuper, sLiveSnow);
                }
                r.Rows.Add(Row(SteelCheck.Stage1, 360d, cons == null ? null : DeflectionShape.Sum(sDead, cons), SteelNotChecked.ConstructionLoadMissing));
                r.Rows.Add(Row(SteelCheck.StagesTotal, 240d, cons == null ? null : DeflectionShape.Sum(sDead, cons, sSuper, sLiveSnow), SteelNotChecked.ConstructionLoadMissing));
                // Stage 3 (live plus snow on Es·IEq) is checked whether or not a construction
                // factor is given.
                r.Rows.Add(Row(SteelCheck.Stage3, 360d, sLiveSnow));
            }
            // سهم برشی در نقطهٔ بیشینهٔ خیز کل: خیز کل منهای خیز خمشی همان بارها.
            if (r.ShearIncluded && r.TotalShape != null)
            {
                // Flexure-only shapes are rebuilt with the same stiffnesses and rotations as the
                // shapes in TotalShape.
                var fDead = Flexure(dead, deadSelfEi, x.RootRotationDead);
                var parts = new List<DeflectionShape>
                {
                    fDead,
                    Flexure(superDead, laterEi, x.RootRotationSuperDead),
                    Flexure(live, laterEi, x.RootRotationLive),
                    Flexure(snow, laterEi, x.RootRotationSnow)
                };
                if (r.Staged && x.ConstructionFactor.HasValue) parts.Add(fDead.Scale(x.ConstructionFactor.Value));
                var flexureOnly = DeflectionShape.Sum(parts.ToArray());
                int at = 0;
                // Index of the largest total deflection; on ties the first index is kept.
                for (int i = 1; i < r.TotalShape.W.Length; i++) if (r.TotalShape.W[i] > r.TotalShape.W[at]) at = i;
                r.TotalShearMm = r.TotalShape.W[at] - flexureOnly.W[at];
            }
            // Sustained deflection for vibration is dead plus superimposed dead plus psi times
            // live, with snow left out. In a staged beam, the dead part here stays on bare steel.
            r.DeltaIs = DeflectionShape.Sum(sDead, sSuper, sLive.Scale(psi)).Max;
            if (r.Staged)
            {
                // Alternative sustained deflection with all sustained moments on Es·IEq and root
                // rotations combined with the same weights. Its frequency is set only when that
                // deflection is positive.
                var all = MomentDiagram.Combine(new[] { (1d, dead), (1d, superDead), (psi, live) });
                var total = Compute(all, laterEi, x.RootRotationDead + x.RootRotationSuperDead + psi * x.RootRotationLive);
                r.DeltaIsAllOnIeq = total.Max;
                if (total.Max > 0) r.FrequencyAllOnIeq = FloorFrequency.SteelOrComposite(total.Max);
            }
            if (!x.Occupancy.HasValue) { r.FrequencyReason = NotCheckedReason.OccupancyNotSet; return r; }
            // The negated comparison also sends NaN here.
            if (!(r.DeltaIs >= MinMovingMm)) { r.FrequencyReason = NotCheckedReason.NoDeflection; return r; }
            r.Frequency = FloorFrequency.SteelOrComposite(r.DeltaIs); r.FrequencyMinimum = FloorFrequency.MinimumHz(x.Occupancy.Value);
            bool ok = r.Frequency >= r.FrequencyMinimum;
            // Full-height partitions switch the result to the partition variants of pass and fail.
            r.FrequencyStatus = x.FullHeightPartitions ? (ok ? FrequencyStatus.PassWithPartitions : FrequencyStatus.FailWithPartitions) : (ok ? FrequencyStatus.Pass : FrequencyStatus.Fail);
            return r;
        }
    }
}
