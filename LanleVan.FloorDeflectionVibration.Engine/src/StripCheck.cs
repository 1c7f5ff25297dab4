using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    /// <summary>Floor frequency (Eq. 9-19-6, Eq. 10-2-10-1) and its minimum (Tables 9-19-4, 10-2-10-1).</summary>
    public static class FloorFrequency
    {
        /// <summary>f = 0.18 √(g/Δ) with g = 9810 mm/s².</summary>
        public static double SteelOrComposite(double deltaMm) => 0.18 * Math.Sqrt(9810.0 / deltaMm);

        /// <summary>f = 18/√Δ, Δ in mm.</summary>
        public static double Concrete(double deltaMm) => 18.0 / Math.Sqrt(deltaMm);

        /// <summary>Minimum natural frequency of the floor for an occupancy, Hz. The project's files do
        /// not print the table; check these values against Table 9-19-4 (and 10-2-10-1).</summary>
        public static double MinimumHz(Occupancy o)
        {
            switch (o)
            {
                case Occupancy.Residential: return 5;
                case Occupancy.Commercial: return 6;
                case Occupancy.AssemblyFixedSeats: return 5;
                case Occupancy.AssemblyNoFixedSeats: return 7;
                case Occupancy.WorkshopGymnasiumSport: return 9;
                case Occupancy.Parking: return 4;
                default: throw new ArgumentOutOfRangeException(nameof(o));
            }
        }
    }

    /// <summary>The one-way strip or joist check: what was computed at each step and the verdicts.</summary>
    public sealed class StripResult
    {
        public bool Checked { get; set; }
        public NotCheckedReason Reason { get; set; }
        public IList<RowResult> Rows { get; } = new List<RowResult>();
        public LevelResult Dead { get; set; }
        public LevelResult Sustained { get; set; }
        public LevelResult Total { get; set; }
        public double Ec { get; set; }
        public double N { get; set; }
        public double Fr { get; set; }
        public double Ig { get; set; }
        public double McrSagging { get; set; }
        public double McrHogging { get; set; }
        public CrackedResult CrackedSagging { get; set; }
        /// <summary>Null for a simply supported member.</summary>
        public CrackedResult CrackedHogging { get; set; }
        public double LambdaDelta { get; set; }
        public double RhoPrime { get; set; }
        public double DeltaLive { get; set; }
        public double DeltaAfterAttachment { get; set; }
        public double IShortcut { get; set; }
        public double DeltaLiveShortcut { get; set; }
        public double EcDynamic { get; set; }
        public double IeVibration { get; set; }
        public double DeltaIs { get; set; }
        /// <summary>The frequency judged: the strip's own, or its joist line's lowest.</summary>
        public double Frequency { get; set; }
        public double FrequencyOwn { get; set; }
        public double FrequencyMinimum { get; set; }
        /// <summary>The panel whose frequency governs the joist line; null when this one does.</summary>
        public string FrequencyGovernedBy { get; set; }
        public FrequencyStatus FrequencyStatus { get; set; } = FrequencyStatus.NotChecked;
        public double HMin { get; set; }
        public bool HMinMet { get; set; }
        public double AsMin { get; set; }
        public bool BelowMinimumSteel { get; set; }
        public bool Passes { get { return Checked && Rows.All(r => r.Status != RowStatus.Fail) && FrequencyStatus != FrequencyStatus.Fail; } }
    }

    public static class StripCheck
    {
        /// <summary>The support condition the check uses: the joist line's when the strip lies on one.</summary>
        public static Continuity Effective(StripInput x) => x.Line?.Continuity ?? x.Continuity;

        public static StripResult Run(StripInput x)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            var r = new StripResult();
            Continuity c = Effective(x);
            bool hogging = c != Continuity.SimplySupported;
            if (!x.Psi.HasValue) { r.Reason = NotCheckedReason.SustainedLiveShareMissing; return r; }
            if (!(x.AsBottom > 0)) { r.Reason = NotCheckedReason.BottomReinforcementMissing; return r; }
            if (hogging && !(x.AsTopSupport > 0)) { r.Reason = NotCheckedReason.TopReinforcementMissing; return r; }
            double psi = x.Psi.Value, span = x.SpanMm;
            if (psi < 0 || psi > 1 || !(span > 0) || !(x.WDead > 0) || x.WLive < 0 || x.Section == null)
            { r.Reason = NotCheckedReason.InvalidInput; return r; }
            try { Compute(x, r, c, hogging, psi, span); }
            // The formula library rejects what it cannot compute (a d beyond h, a hogging
            // compression zone reaching the flange, ...): the strip is then not checked.
            catch (ArgumentException) { return new StripResult { Reason = NotCheckedReason.InvalidInput }; }
            catch (InvalidOperationException) { return new StripResult { Reason = NotCheckedReason.InvalidInput }; }
            return r;
        }

        static void Compute(StripInput x, StripResult r, Continuity c, bool hogging, double psi, double span)
        {
            TSection s = x.Section;
            double h = s.Height;
            r.Ec = ConcreteMaterial.Ec(x.FcMpa, x.EcRule, x.UnitWeightKgM3);
            r.N = ConcreteMaterial.ModularRatio(x.EsMpa, r.Ec);
            r.Fr = ConcreteMaterial.ModulusOfRupture(x.FcMpa);
            r.Ig = s.Ig;
            r.McrSagging = s.McrSagging(r.Fr);
            r.McrHogging = s.McrHogging(r.Fr);
            r.CrackedSagging = CrackedSection.Sagging(s, new CrackedInput { As = x.AsBottom, D = x.DBottomFromTop, AsPrime = x.AsTopMid, DPrime = x.DTopFromTop }, r.N);
            // Over a support the top bars are in tension and depths run from the bottom face.
            if (hogging)
                r.CrackedHogging = CrackedSection.Hogging(s, new CrackedInput { As = x.AsTopSupport, D = h - x.DTopFromTop, AsPrime = x.AsBottom, DPrime = h - x.DBottomFromTop }, r.N);

            LevelResult Level(string name, double liveFactor)
            {
                double w = x.WDead + liveFactor * x.WLive;
                SpanMoments m = x.Line != null ? x.Line.Moments(1, liveFactor) : SpanMoments.Uniform(w, span, c);
                var lv = new LevelResult { Name = name, W = w, Moments = m };
                lv.IeMid = EffectiveInertia.Ie(m.Mid, r.McrSagging, r.Ig, r.CrackedSagging.Icr);
                lv.IeLeft = m.HogLeft > 0 ? EffectiveInertia.Ie(m.HogLeft, r.McrHogging, r.Ig, r.CrackedHogging.Icr) : r.Ig;
                lv.IeRight = m.HogRight > 0 ? EffectiveInertia.Ie(m.HogRight, r.McrHogging, r.Ig, r.CrackedHogging.Icr) : r.Ig;
                lv.IeMember = EffectiveInertia.ForMember(c, x.Weighting, lv.IeLeft, lv.IeMid, lv.IeRight);
                lv.Deflection = ElasticDeflection.ForMember(c, m, span, r.Ec, lv.IeMember);
                return lv;
            }
            r.Dead = Level("D", 0);
            r.Sustained = Level("D + ψL", psi);
            r.Total = Level("D + L", 1);

            // ρ′ at midspan, and at the support for a cantilever (where the bottom bars are compressed).
            r.RhoPrime = c == Continuity.Cantilever
                ? x.AsBottom / (s.WebWidth * (h - x.DTopFromTop))
                : x.AsTopMid / (s.FlangeWidth * x.DBottomFromTop);
            r.LambdaDelta = LongTerm.LambdaDelta(x.Duration, r.RhoPrime);
            r.DeltaLive = r.Total.Deflection - r.Dead.Deflection;
            double sustained = x.Line != null ? Math.Max(0, r.Sustained.Deflection) : r.Sustained.Deflection;
            r.DeltaAfterAttachment = r.LambdaDelta * sustained + r.Total.Deflection - r.Sustained.Deflection;

            foreach (LimitRow row in DeflectionLimits.Applicable(x.MemberKind, x.Attachment, x.OrdinaryBuildingShortcut))
            {
                double d = DeflectionLimits.IsLiveRow(row) ? r.DeltaLive : r.DeltaAfterAttachment;
                double limit = span / DeflectionLimits.Divisor(row);
                r.Rows.Add(new RowResult { Row = row, Deflection = d, Limit = limit, Status = d <= limit ? RowStatus.Pass : RowStatus.Fail, ByShortcut = x.OrdinaryBuildingShortcut });
            }

            // The alternative route: the same live load on 1.4 times the tabulated fraction of Ig.
            r.IShortcut = ShortcutInertia.I(x.MemberRow, r.Ig);
            r.DeltaLiveShortcut = ElasticDeflection.ForMember(c, r.Total.Moments, span, r.Ec, r.IShortcut)
                                - ElasticDeflection.ForMember(c, r.Dead.Moments, span, r.Ec, r.IShortcut);

            r.HMin = MinimumThickness.HMin(x.ThicknessTable, c, span, x.FyMpa, x.UnitWeightKgM3);
            r.HMinMet = h >= r.HMin;
            r.AsMin = x.ThicknessTable == ThicknessTable.OneWaySolidSlab
                ? MinimumReinforcement.OneWaySlab(s.FlangeWidth, h)
                : MinimumReinforcement.BeamOrJoist(x.FcMpa, x.FyMpa, s.WebWidth, x.DBottomFromTop);
            r.BelowMinimumSteel = x.AsBottom < r.AsMin;

            // Vibration: Δis under D + ψL on the dynamic modulus; a span of a joist line as a simple span.
            r.EcDynamic = ConcreteMaterial.DynamicModulusFactor * r.Ec;
            r.IeVibration = r.Total.IeMember;
            Continuity vc = x.Line != null ? Continuity.SimplySupported : c;
            r.DeltaIs = ElasticDeflection.ForMember(vc, SpanMoments.Uniform(r.Sustained.W, span, vc), span, r.EcDynamic, r.IeVibration);
            r.FrequencyOwn = r.Frequency = FloorFrequency.Concrete(r.DeltaIs);
            r.Checked = true;
            if (!x.Occupancy.HasValue) { r.FrequencyStatus = FrequencyStatus.NotEvaluated; return; }
            r.FrequencyMinimum = FloorFrequency.MinimumHz(x.Occupancy.Value);
            r.FrequencyStatus = Status(r.Frequency, r.FrequencyMinimum, x.FullHeightPartitions);
        }

        /// <summary>Judges the strip at its joist line's lowest frequency.</summary>
        public static void ApplyLineFrequency(StripResult r, double lineFrequency, string governedBy, bool fullHeightPartitions)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            r.Frequency = lineFrequency;
            r.FrequencyGovernedBy = lineFrequency < r.FrequencyOwn ? governedBy : null;
            if (r.FrequencyStatus != FrequencyStatus.NotEvaluated)
                r.FrequencyStatus = Status(r.Frequency, r.FrequencyMinimum, fullHeightPartitions);
        }

        static FrequencyStatus Status(double f, double minimum, bool partitions)
            => f >= minimum ? FrequencyStatus.Pass : partitions ? FrequencyStatus.OutOfScope : FrequencyStatus.Fail;
    }
}
