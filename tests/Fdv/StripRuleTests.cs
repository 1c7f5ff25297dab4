using System;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using Xunit;

namespace Tests.Fdv
{
    public class StripRuleTests
    {
        // A 200 mm slab strip on 3 m: under these loads it stays uncracked, so Ie = Ig.
        private static StripInput Slab(Action<StripInput> edit = null)
        {
            var x = new StripInput
            {
                Section = TSection.Rectangle(1000, 200), MemberRow = ShortcutMemberRow.Panel, ThicknessTable = ThicknessTable.OneWaySolidSlab,
                AsBottom = 393, DBottomFromTop = 175, AsTopSupport = 393, DTopFromTop = 25, FcMpa = 25, FyMpa = 400,
                SpanMm = 3000, ClearSpanMm = 2800, WDead = 5, WLive = 2, Psi = 0.25, Occupancy = Occupancy.Residential,
            };
            edit?.Invoke(x);
            return x;
        }

        [Fact]
        public void EachLimitRowIsTheSpanOverItsDivisorAndJudgesItsDeflection()
        {
            (int Row, double Limit, bool Live)[] Rows(Action<StripInput> edit)
            {
                var r = StripCheck.Run(Slab(edit));
                return r.Rows.Select(x => ((int)x.Row, x.Limit, x.Deflection == r.DeltaLive)).ToArray();
            }
            // The ordinary-building shortcut gives rows 2 and 4; otherwise the attachment decides.
            Assert.Equal(new[] { (2, 3000 / 360.0, true), (4, 3000 / 240.0, false) }, Rows(null));
            Assert.Equal(new[] { (1, 3000 / 180.0, true) }, Rows(x => { x.OrdinaryBuildingShortcut = false; x.Attachment = Attachment.Free; x.MemberKind = MemberKind.FlatRoof; }));
            Assert.Equal(new[] { (2, 3000 / 360.0, true) }, Rows(x => { x.OrdinaryBuildingShortcut = false; x.Attachment = Attachment.Free; x.MemberKind = MemberKind.GeneralFloor; }));
            Assert.Equal(new[] { (3, 3000 / 480.0, false) }, Rows(x => { x.OrdinaryBuildingShortcut = false; x.Attachment = Attachment.NonStructuralFragile; }));
            Assert.Equal(new[] { (4, 3000 / 240.0, false) }, Rows(x => { x.OrdinaryBuildingShortcut = false; x.Attachment = Attachment.NonStructural; }));

            // A thin long strip fails its after-attachment row, and a failed row fails the strip.
            var thin = StripCheck.Run(Slab(x => { x.Section = TSection.Rectangle(1000, 120); x.DBottomFromTop = 95; x.SpanMm = 4500; }));
            Assert.True(thin.Checked);
            Assert.Equal(RowStatus.Fails, thin.Rows.Single(r => r.Row == LimitRow.Row4AfterAttachment).Status);
            Assert.False(thin.Passes);
        }

        [Fact]
        public void DeflectionsFollowTheLoadLevelsAndTheLongTermFactor()
        {
            var x = Slab();
            var r = StripCheck.Run(x);
            double ec = 4700 * Math.Sqrt(25), ig = 1000 * Math.Pow(200, 3) / 12;
            Assert.Equal(ig, r.Dead.IeMember, 6);
            Assert.Equal(5 * 5 * Math.Pow(3000, 4) / (384 * ec * ig), r.Dead.Deflection, 6);
            Assert.Equal(5 * 7 * Math.Pow(3000, 4) / (384 * ec * ig), r.Total.Deflection, 6);
            Assert.Equal(r.Total.Deflection - r.Dead.Deflection, r.DeltaLive, 9);
            // λΔ = 2.0 for five years or more without compression steel.
            Assert.Equal(2.0, r.LambdaDelta, 9);
            Assert.Equal(2.0 * r.Sustained.Deflection + r.Total.Deflection - r.Sustained.Deflection, r.DeltaAfterAttachment, 9);
            // h_min = l/20 × (0.4 + fy/700) for a simply supported slab; As,min = 0.0018 b h.
            Assert.Equal(3000 / 20.0 * (0.4 + 400 / 700.0), r.HMin, 6);
            Assert.Equal(0.0018 * 1000 * 200, r.AsMin, 6);
        }

        [Fact]
        public void TheFrequencyIsJudgedAgainstTheOccupancyMinimum()
        {
            var r = StripCheck.Run(Slab());
            // Δis under D + ψL on 1.25 Ec; f = 18/√Δis.
            double ig = 1000 * Math.Pow(200, 3) / 12, ecd = 1.25 * 4700 * Math.Sqrt(25);
            Assert.Equal(5 * 5.5 * Math.Pow(3000, 4) / (384 * ecd * ig), r.DeltaIs, 6);
            Assert.Equal(18 / Math.Sqrt(r.DeltaIs), r.Frequency, 9);
            Assert.Equal(FloorFrequency.MinimumHz(Occupancy.Residential), r.FrequencyMinimum);
            Assert.Equal(FrequencyStatus.Pass, r.FrequencyStatus);

            // A long thin strip is below the minimum: it fails, or is out of the clause's scope
            // with full-height partitions; without an occupancy it is not judged at all.
            Action<StripInput> soft = x => { x.Section = TSection.Rectangle(1000, 120); x.DBottomFromTop = 95; x.SpanMm = 5000; };
            var low = StripCheck.Run(Slab(soft));
            Assert.True(low.Frequency < low.FrequencyMinimum);
            Assert.Equal(FrequencyStatus.Fail, low.FrequencyStatus);
            Assert.Equal(FrequencyStatus.OutOfScope, StripCheck.Run(Slab(x => { soft(x); x.FullHeightPartitions = true; })).FrequencyStatus);
            var none = StripCheck.Run(Slab(x => { soft(x); x.Occupancy = null; }));
            Assert.True(none.Checked);
            Assert.Equal(FrequencyStatus.NotEvaluated, none.FrequencyStatus);

            // On a joist line the lowest frequency governs and names its panel; the governing
            // panel itself names none.
            StripCheck.ApplyLineFrequency(r, low.FrequencyOwn, "Story1 F2", false);
            Assert.Equal(low.FrequencyOwn, r.Frequency);
            Assert.Equal("Story1 F2", r.FrequencyGovernedBy);
            Assert.Equal(FrequencyStatus.Fail, r.FrequencyStatus);
            StripCheck.ApplyLineFrequency(low, low.FrequencyOwn, "Story1 F2", true);
            Assert.Null(low.FrequencyGovernedBy);
            Assert.Equal(FrequencyStatus.OutOfScope, low.FrequencyStatus);
        }

        [Fact]
        public void ContinuityDecidesTheMomentsAndTheBarsAsked()
        {
            double ec = 4700 * Math.Sqrt(25), ig = 1000 * Math.Pow(200, 3) / 12;
            var fixedFixed = StripCheck.Run(Slab(x => x.Continuity = Continuity.FixedFixed));
            Assert.Equal(5 * Math.Pow(3000, 4) / (384 * ec * ig), fixedFixed.Dead.Deflection, 6);
            Assert.Equal(5 * 3000.0 * 3000 / 12, fixedFixed.Dead.Moments.HogLeft, 6);
            Assert.NotNull(fixedFixed.CrackedHogging);
            Assert.Null(StripCheck.Run(Slab()).CrackedHogging);

            // A continuous or cantilever strip needs its top bars; a simple one does not.
            Assert.Equal(NotCheckedReason.TopReinforcementMissing, StripCheck.Run(Slab(x => { x.Continuity = Continuity.OneContinuousEnd; x.AsTopSupport = 0; })).Reason);
            Assert.Equal(NotCheckedReason.TopReinforcementMissing, StripCheck.Run(Slab(x => { x.Continuity = Continuity.Cantilever; x.AsTopSupport = 0; })).Reason);
            Assert.True(StripCheck.Run(Slab(x => x.AsTopSupport = 0)).Checked);
            Assert.Equal(NotCheckedReason.SustainedLiveShareMissing, StripCheck.Run(Slab(x => x.Psi = null)).Reason);
            Assert.Equal(NotCheckedReason.BottomReinforcementMissing, StripCheck.Run(Slab(x => x.AsBottom = 0)).Reason);
            Assert.Equal(NotCheckedReason.InvalidInput, StripCheck.Run(Slab(x => x.DBottomFromTop = 250)).Reason);

            // On a joist line the line decides: an end span is continuous at one end, and its
            // frequency is that of a simple span.
            var line = Slab(x => x.Line = new JoistLine(new[] { 3000.0, 3000 }, new[] { 5.0, 5 }, new[] { 2.0, 2 }, 0));
            Assert.Equal(Continuity.OneEndContinuous, StripCheck.Effective(line));
            var onLine = StripCheck.Run(line);
            Assert.Equal(5 * 3000.0 * 3000 / 8, onLine.Dead.Moments.HogRight, 6);
            Assert.Equal(StripCheck.Run(Slab()).DeltaIs, onLine.DeltaIs, 9);
        }
    }
}
