/*
 * Data holders for a concrete strip deflection check. StripInput gathers section, reinforcement,
 * material, span, continuity, load and vibration options with their defaults. RowResult and
 * LevelResult carry the outcome for each limit row and each load level.
 */
namespace LanleVan.FloorDeflectionVibration.Engine
{
    public sealed class RowResult
    {
        public LimitRow Row { get; set; }
        public double Deflection { get; set; }
        public double Limit { get; set; }
        public RowStatus Status { get; set; }
        public bool ByShortcut { get; set; }
    }

    public sealed class LevelResult
    {
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string Name { get; set; } = "";
        public double W { get; set; }
        public SpanMoments Moments { get; set; }
        public double IeLeft { get; set; }
        public double IeMid { get; set; }
        public double IeRight { get; set; }
        public double IeMember { get; set; }
        public double Deflection { get; set; }
    }

    public sealed class StripInput
    {
        /// <summary>
        /// Defaults are TSection.Rectangle(1000, 150), FyMpa 420, a unit weight of 2400 kg/m³,
        /// simple support with governing weighting, and a sustained duration of 60 months or more.
        /// </summary>
        public TSection Section { get; set; } = TSection.Rectangle(1000, 150);
        public double AsBottom { get; set; }
        public double DBottomFromTop { get; set; }
        public double AsTopMid { get; set; }
        public double DTopFromTop { get; set; }
        public double AsTopSupport { get; set; }
        public double FcMpa { get; set; }
        public ShortcutMemberRow MemberRow { get; set; } = ShortcutMemberRow.BeamOrJoist;
        public ThicknessTable ThicknessTable { get; set; } = ThicknessTable.BeamOrJoist;
        public double FyMpa { get; set; } = 420;
        public double SpanMm { get; set; }
        public EcRule EcRule { get; set; } = EcRule.NormalWeight;
        public double UnitWeightKgM3 { get; set; } = 2400;
        /// <summary>
        /// Shares its default with SteelBeamInput through ConcreteMaterial.DefaultEsMpa.
        /// </summary>
        public double EsMpa { get; set; } = ConcreteMaterial.DefaultEsMpa;
        public Continuity Continuity { get; set; } = Continuity.SimplySupported;
        public ContinuityWeighting Weighting { get; set; } = ContinuityWeighting.Governing;
        public double ClearSpanMm { get; set; }
        public JoistLine Line { get; set; }
        public SustainedDuration Duration { get; set; } = SustainedDuration.Months60OrMore;
        public MemberKind MemberKind { get; set; } = MemberKind.Floor;
        public Attachment Attachment { get; set; } = Attachment.NotLikelyDamaged;
        public double WDead { get; set; }
        public double WLive { get; set; }
        public bool OrdinaryBuildingShortcut { get; set; } = true;
        /// <summary>
        /// Psi and Occupancy have no default; null means not set.
        /// </summary>
        public double? Psi { get; set; }
        public Occupancy? Occupancy { get; set; }
        public bool FullHeightPartitions { get; set; }
        public ImmediateRoute ImmediateRoute { get; set; } = ImmediateRoute.Chapter19;
        public IeLevelForVibration IeLevelForVibration { get; set; } = IeLevelForVibration.DL;
    }
}
