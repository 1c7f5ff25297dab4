namespace LanleVan.FloorDeflectionVibration.Engine
{
    // The engine, the window and the reports name the same choices differently; every other
    // spelling is an alias of the engine's value, so switches and stored names all agree.

    /// <summary>Eq. 9-3-2(b) normal weight, or 9-3-2(a) by unit weight.</summary>
    public enum EcRule { NormalWeight, ByUnitWeight, ByWeight = ByUnitWeight }

    /// <summary>Occupancies of Table 9-19-4.</summary>
    public enum Occupancy { Residential, Commercial, AssemblyFixedSeats, AssemblyNoFixedSeats, WorkshopGymnasiumSport, Parking }

    /// <summary>Table 9-19-2.</summary>
    public enum SustainedDuration { Months3, Months6, Months12, Months60OrMore, Over5Years = Months60OrMore }

    public enum Continuity
    {
        SimplySupported, OneEndContinuous, BothEndsContinuous, Cantilever,
        SimpleSimple = SimplySupported, FixedSimple = OneEndContinuous, OneContinuousEnd = OneEndContinuous,
        FixedFixed = BothEndsContinuous, BothContinuousEnds = BothEndsContinuous
    }

    public enum ContinuityWeighting { Governing, Midspan, QuarterRule }

    public enum ThicknessTable { BeamOrJoist, OneWaySolidSlab }

    /// <summary>Table 9-19-3; the value is the printed row number.</summary>
    public enum LimitRow { Row1RoofLive = 1, Row2FloorLive = 2, Row3AfterAttachmentDamageable = 3, Row4AfterAttachment = 4 }

    public enum RowStatus { Pass, Fail, Fails = Fail }

    /// <summary>Row of Table 9-6-2(a): beams and joists (0.35) or slabs (0.25).</summary>
    public enum ShortcutMemberRow { BeamOrJoist, Panel, Joist = BeamOrJoist, JoistJoint = BeamOrJoist }

    public enum MemberKind { Floor, FlatRoof, GeneralFloor = Floor }

    public enum Attachment
    {
        None, NotLikelyDamaged, LikelyDamaged,
        Free = None, NonStructural = NotLikelyDamaged, NonStructuralFragile = LikelyDamaged
    }

    public enum ImmediateRoute { Chapter19 }

    /// <summary>DL: the effective inertia of dead plus live load.</summary>
    public enum IeLevelForVibration { DL }

    public enum SteelCheck
    {
        Total, Live, Stage1, StagesTotal, Stage3,
        Deflection = Total, LiveStage = Live, LiveImmediate = Live, Phase1 = Stage1,
        PhasesSummed = StagesTotal, StageGroup = StagesTotal, Total2 = StagesTotal, FloorMode = StagesTotal,
        StageLive = Stage3, LiveStage2 = Stage3
    }

    public enum SteelRowStatus { Pass, Fail, NotChecked, Waiting = NotChecked, NotEvaluated = NotChecked, NotApplicable = NotChecked }

    public enum SteelNotChecked
    {
        None, PsiNotSet, InvalidInput, ConstructionLoadMissing,
        UnspecifiedLiveFraction = PsiNotSet, UnspecifiedConstructionLoad = ConstructionLoadMissing
    }

    public enum NotCheckedReason
    {
        None, OccupancyNotSet, NoDeflection, SustainedLiveShareMissing, BottomReinforcementMissing,
        TopReinforcementMissing, InvalidInput,
        OccupancyMissing = OccupancyNotSet, NegligibleBeamDeflection = NoDeflection
    }

    /// <summary>With partitions: a frequency below the minimum is outside the clause's scope.</summary>
    public enum FrequencyStatus
    {
        NotChecked, Pass, Fail, PassWithPartitions, FailWithPartitions, OutOfScopeResidualLowFrequency, NotCheckedStiff,
        NotEvaluated = NotChecked, NotApplicable = NotChecked, NotComputed = NotChecked, Fails = Fail,
        CaseLimit = PassWithPartitions, OutOfScope = FailWithPartitions
    }

    /// <summary>ETABS load pattern type numbers (eLoadPatternType) as the harvest stores them.</summary>
    public static class PanelLoadPattern
    {
        public const int Dead = 1;
        public const int SuperDead = 2;
        public const int Live = 3;
        public const int ReduceLive = 4;
        public const int Snow = 7;
        public const int RoofLive = 11;
    }
}
