/*
 * Plain settable holders that carry one harvested steel beam toward design: BeamSettings keeps the
 * user's choices, CompositeData keeps composite-section values, and BeamMapping wraps a SteelBeam
 * together with its design input, reason, notes, properties and composite data.
 */
using System.Collections.Generic;

using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// تنظیماتی که کاربر برای یک تیرِ فولادی تعیین می‌کند.
    /// </summary>
    public sealed class BeamSettings
    {
        /// <summary>
        /// Each nullable setting starts as null until assigned.
        /// </summary>
        public double? Psi { get; set; }

        /// <summary>نوع کاربری.</summary>
        public Occupancy? Occupancy { get; set; }

        /// <summary>دیوار پارتیشن تمامقد.</summary>
        public bool FullHeightPartitions { get; set; }

        /// <summary>ساخت با شمع.</summary>
        public bool Shored { get; set; }

        /// <summary>بارِ زمانِ ساخت، kPa.</summary>
        public double? ConstructionKPa { get; set; }
    }

    /// <summary>داده‌های مقطعِ مختلط.</summary>
    public sealed class CompositeData
    {
        public bool SolidSlab { get; set; }
        public double Tc { get; set; }
        public double Gap { get; set; }
        public bool RibsPerpendicular { get; set; }
        public double FcMpa { get; set; }
        public double UnitWeightKgM3 { get; set; }
        public EcRule EcRule { get; set; }
        public double Ec { get; set; }
        public double N { get; set; }
        public double BeLeft { get; set; }
        public double BeRight { get; set; }
        /// <summary>
        /// Derived, not stored: set BeLeft and BeRight instead, e.g. 900 and 1100 give 2000.
        /// </summary>
        public double Be { get => BeLeft + BeRight; }
        public double IPos { get; set; }
        public double YBar { get; set; }
        public bool Simple { get; set; }
        public double IEq { get; set; }
        public double QDeadAreaKPa { get; set; }

        public double? ConstructionFactor { get; set; }

        /// <summary>
        /// These three text fields start as empty strings rather than null.
        /// </summary>
        public string DeckProperty { get; set; } = "";
        public string LeftRule { get; set; } = "";
        public string RightRule { get; set; } = "";
    }

    /// <summary>یک تیر فولادیِ برداشته‌شده، به‌همراه هر آنچه برای طراحی بدان نیاز است.</summary>
    public sealed class BeamMapping
    {
        /// <summary>
        /// Beam is fixed at construction, and DisplayName reads through to it.
        /// </summary>
        public BeamMapping(SteelBeam beam) => Beam = beam;
        public SteelBeam Beam { get; }

        /// <summary>نام نمایشیِ تیر.</summary>
        public string DisplayName => Beam.DisplayName;

        /// <summary>
        /// Stays null until assigned; while it is null, KindText falls back to the beam's own
        /// composite flag, and once set it follows Input's Composite and Shored flags instead.
        /// </summary>
        public Engine.SteelBeamInput Input { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Getter-only lists created with the object; callers add to them rather than replace them.
        /// </summary>
        public List<string> Notes { get; } = new List<string>();

        public List<string> Properties { get; } = new List<string>();

        public CompositeData Composite { get; set; }

        /// <summary>متنِ نوعِ تیر.</summary>
        public string KindText => Input is null ? (Beam.CompositeDesign ? "مختلط" : "فولادی")
            : !Input.Composite ? "فولادی" : Input.Shored ? "مختلط، با شمع" : "مختلط، بدون شمع";
    }
}
