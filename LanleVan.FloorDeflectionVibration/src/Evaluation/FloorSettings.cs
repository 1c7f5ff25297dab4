/*
 * A plain settings holder with no logic of its own. Every property has a public getter and setter,
 * and the initializers below are the only defaults, so callers can change any value before it is
 * read.
 */
using LanleVan.FloorDeflectionVibration.Engine;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// Tool-level choices applied to every panel.
    /// </summary>
    public sealed class FloorSettings
    {
        public double AsBottom { get; set; }
        public double DBottomFromTop { get; set; }
        public double AsTopSupport { get; set; }
        public double DTopFromTop { get; set; }

        /// <summary>
        /// Starts at FdvProject.DefaultFyMpa instead of zero, so a caller that never sets it still
        /// gets that value.
        /// </summary>
        public double FyMpa { get; set; } = FdvProject.DefaultFyMpa;

        /// <summary>
        /// Null means no value was chosen; this class supplies no fallback, so code reading it must
        /// handle the null.
        /// </summary>
        public double? Psi { get; set; }

        public Occupancy? Occupancy { get; set; }
        public SustainedDuration Duration { get; set; } = SustainedDuration.Over5Years;
        public bool ContinuityFromModel { get; set; }
        /// <summary>
        /// default(Continuity) is the enum's zero-valued member, whatever that member is.
        /// </summary>
        public Continuity Continuity { get; set; } = default(Continuity);

        public Attachment Attachment { get; set; } = Attachment.NonStructural;

        public bool OrdinaryBuildingShortcut { get; set; } = true;

        public bool FullHeightPartitions { get; set; }

        public MemberKind MemberKind { get; set; } = MemberKind.GeneralFloor;
        public double ConcreteFcMpa { get; set; }
        public double ConcreteUnitWeightKgM3 { get; set; } = 2400;

        public double ToppingMm { get; set; }

        public double JoistDepthMm { get; set; }
        public double JoistWidthMm { get; set; }

        public bool RibWeightInDeadLoad { get; set; }

        /// <summary>
        /// A nullable bool, so it has three states: true, false and not chosen.
        /// </summary>
        public bool? Shored { get; set; }
    }
}
