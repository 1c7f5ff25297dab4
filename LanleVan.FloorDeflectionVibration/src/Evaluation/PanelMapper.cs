using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// Turns a harvested panel and its property's answers into the strip the engine checks: a one
    /// metre slab strip, or one joist with its effective flange over the rib spacing. Loads are the
    /// service loads by pattern type: dead and super dead as dead; live, reducible live and roof live
    /// as live; the rest unused.
    /// </summary>
    public static class PanelMapper
    {
        public const double StripWidthMm = 1000;
        /// <summary>Below this unit weight Ec follows Eq. 9-3-2(a).</summary>
        public const double ByWeightBelowKgM3 = 2155;

        public static EcRule EcRuleFor(double unitWeightKgM3)
            => unitWeightKgM3 >= ConcreteMaterial.MinUnitWeight && unitWeightKgM3 < ByWeightBelowKgM3 ? EcRule.ByUnitWeight : EcRule.NormalWeight;

        public static PanelMapping Map(FloorPanel panel, FloorSettings s)
        {
            if (panel == null) throw new System.ArgumentNullException(nameof(panel));
            if (s == null) throw new System.ArgumentNullException(nameof(s));
            if (panel.NotHarvestedReason != null || panel.System == FloorSystem.NotInFirstRelease)
                return new PanelMapping(panel, null, panel.NotHarvestedReason ?? "در نسخه بعد");
            // A steel deck is checked through the beams under it.
            if (panel.System == FloorSystem.SteelDeck) return new PanelMapping(panel, null, null);

            bool joist = panel.System == FloorSystem.JoistDeck;
            bool unfilled = joist && (panel.Kind == FloorKind.DeckUnfilledJoist || (panel.JoistFromEngineer && panel.Kind == FloorKind.DeckUnfilled));
            double fc = unfilled ? s.ConcreteFcMpa : panel.FcMpa;
            double wc = unfilled ? s.ConcreteUnitWeightKgM3 : panel.UnitWeightKgM3;
            TSection section;
            double width, self;
            if (!joist)
            {
                if (!(panel.SlabDepth > 0)) return new PanelMapping(panel, null, "ضخامت دال خوانده نشد");
                width = StripWidthMm;
                section = TSection.Rectangle(width, panel.SlabDepth);
                self = panel.WeightPerVolume * panel.SlabDepth * width;
            }
            else
            {
                if (panel.JoistFromEngineer && (!(s.JoistDepthMm > 0) || !(s.JoistWidthMm > 0)))
                    return new PanelMapping(panel, null, "تعیین نشده: ارتفاع و عرض جان تیرچه");
                if (unfilled && (!(s.ToppingMm > 0) || !(s.ConcreteFcMpa > 0)))
                    return new PanelMapping(panel, null, "تعیین نشده: ضخامت دال رویه و مقاومت بتن");
                double bw = panel.JoistFromEngineer ? s.JoistWidthMm : (panel.RibWidthTop + panel.RibWidthBottom) / 2.0;
                double rib = panel.JoistFromEngineer ? s.JoistDepthMm : panel.RibDepth;
                double tf = unfilled ? s.ToppingMm : panel.SlabDepth;
                if (!(bw > 0) || !(tf > 0) || !(panel.RibSpacing > bw) || !(panel.ClearSpanMm > 0))
                    return new PanelMapping(panel, null, "هندسه تیرچه از مدل خوانده نشد");
                width = panel.RibSpacing;
                double bf = EffectiveFlangeWidth.BothSides(bw, tf, panel.RibSpacing - bw, panel.ClearSpanMm);
                section = new TSection(bf, tf, bw, tf + rib);
                // Own weight from the model's deck geometry, or from the topping and the joist the
                // engineer gave when that joist's concrete is not already in the model's dead load.
                double perArea = panel.JoistFromEngineer && !unfilled && !s.RibWeightInDeadLoad
                    ? panel.WeightPerVolume * (panel.SlabDepth + s.JoistDepthMm * s.JoistWidthMm / panel.RibSpacing)
                    : panel.WeightPerVolume * (panel.SlabDepth + panel.RibDepth * (panel.RibWidthTop + panel.RibWidthBottom) / 2.0 / panel.RibSpacing) + panel.DeckUnitWeight;
                self = perArea * width;
            }
            if (!(fc > 0)) return new PanelMapping(panel, null, "مقاومت بتن خوانده نشد");
            self *= panel.SelfWeightMultiplier;
            double dead = panel.Loads.Where(l => l.PatternType == PanelLoadPattern.Dead || l.PatternType == PanelLoadPattern.SuperDead).Sum(l => l.Value);
            double live = panel.Loads.Where(l => l.PatternType == PanelLoadPattern.Live || l.PatternType == PanelLoadPattern.ReduceLive || l.PatternType == PanelLoadPattern.RoofLive).Sum(l => l.Value);
            var input = new StripInput
            {
                Section = section,
                MemberRow = joist ? ShortcutMemberRow.Joist : ShortcutMemberRow.Panel,
                ThicknessTable = joist ? ThicknessTable.BeamOrJoist : ThicknessTable.OneWaySolidSlab,
                AsBottom = s.AsBottom, DBottomFromTop = s.DBottomFromTop,
                AsTopSupport = s.AsTopSupport, DTopFromTop = s.DTopFromTop,
                FcMpa = fc, FyMpa = s.FyMpa, EcRule = EcRuleFor(wc), UnitWeightKgM3 = wc,
                SpanMm = panel.SpanMm, ClearSpanMm = panel.ClearSpanMm,
                Continuity = s.Continuity, Duration = s.Duration, MemberKind = s.MemberKind, Attachment = s.Attachment,
                WDead = self + dead * width, WLive = live * width,
                OrdinaryBuildingShortcut = s.OrdinaryBuildingShortcut, Psi = s.Psi, Occupancy = s.Occupancy,
                FullHeightPartitions = s.FullHeightPartitions,
            };
            return new PanelMapping(panel, input, null) { SelfWeightLine = self, DeadAreaLoad = dead, LiveAreaLoad = live, Width = width };
        }
    }
}
