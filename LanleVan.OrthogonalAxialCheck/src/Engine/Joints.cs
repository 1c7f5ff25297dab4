using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Engine
{
    /// <summary>What frames into a column's end. <c>FramingWall</c> is the harvester's name for <c>Wall</c>.</summary>
    public enum MemberKind
    {
        Beam,
        Brace,
        Wall,
        FramingWall = Wall,
    }

    /// <summary>A plan direction of the building.</summary>
    public enum PlanAxis { X, Y }

    /// <summary>A beam, brace or wall meeting a column at one of its ends.</summary>
    public sealed class JointMember
    {
        public JointMember(string name, MemberKind kind, PlanAxis axis, bool momentReleasedHere, double angleDeg)
        { Name = name; Kind = kind; Axis = axis; MomentReleasedHere = momentReleasedHere; AngleDeg = angleDeg; }
        public string Name { get; }
        public MemberKind Kind { get; }
        public PlanAxis Axis { get; }
        /// <summary>True when the beam's M3 is released at this joint.</summary>
        public bool MomentReleasedHere { get; }
        /// <summary>Plan angle from the joint towards the member's far end, in degrees from +X; NaN for walls.</summary>
        public double AngleDeg { get; }
        /// <summary>A moment-connected beam, a brace or a wall takes part in a lateral system.</summary>
        public bool ResistsLateral => Kind != MemberKind.Beam || !MomentReleasedHere;
    }

    /// <summary>Why a column is, or is not, proposed as standing where two lateral systems cross.</summary>
    public sealed class IntersectionProposal
    {
        public IntersectionProposal(bool isProposed, IReadOnlyList<string> reasons) { IsProposed = isProposed; Reasons = reasons; }
        public bool IsProposed { get; }
        public IReadOnlyList<string> Reasons { get; }
    }

    public static class IntersectionProposer
    {
        private const string Clause = "بند ۳-۶-۲ الف";

        /// <summary>
        /// Proposed when one end of the column has lateral-resisting members along both plan axes.
        /// </summary>
        public static IntersectionProposal Propose(List<List<JointMember>> ends)
        {
            for (int i = 0; i < ends.Count; i++)
            {
                var lateral = ends[i].Where(m => m.ResistsLateral).ToList();
                if (lateral.Select(m => m.Axis).Distinct().Count() < 2) continue;
                string Along(PlanAxis a) => string.Join("، ", lateral.Where(m => m.Axis == a).Select(m => Word(m.Kind) + " " + m.Name));
                return new IntersectionProposal(true, new[]
                {
                    "در انتهای " + (i == 0 ? "i" : "j") + " ستون اعضای مقاوم جانبی در هر دو امتداد می\u200Cرسند (X: " + Along(PlanAxis.X)
                    + "؛ Y: " + Along(PlanAxis.Y) + ")؛ ستون در محل تقاطع دو سیستم است (" + Clause + ")",
                });
            }
            return new IntersectionProposal(false, new[]
            {
                "در هیچ انتهای ستون اعضای مقاوم جانبی هر دو امتداد به هم نمی\u200Cرسند؛ اگر ستون در تقاطع نیست، تیک «در تقاطع» آن را بردارید (" + Clause + ")",
            });
        }

        private static string Word(MemberKind k) => k == MemberKind.Beam ? "تیر گیردار" : k == MemberKind.Brace ? "مهاربند" : "دیوار";

        /// <summary>X or Y when the plan direction lies within the tolerance of that axis; null when skewed or of no length.</summary>
        public static PlanAxis? AxisOf(double dx, double dy, double toleranceDeg)
        {
            if (dx == 0 && dy == 0) return null;
            double a = Math.Atan2(dy, dx) * 180.0 / Math.PI % 180;
            if (a < 0) a += 180;
            if (a <= toleranceDeg || a >= 180 - toleranceDeg) return PlanAxis.X;
            if (Math.Abs(a - 90) <= toleranceDeg) return PlanAxis.Y;
            return null;
        }
    }
}
