using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;

namespace LanleVan.OrthogonalAxialCheck.Harvest
{
    /// <summary>An earthquake load case with its horizontal demand in kN.</summary>
    public sealed class EarthquakeCase
    {
        public EarthquakeCase(string name, CaseDirection direction, double baseFxKn, double baseFyKn, bool finished, CaseSource source = CaseSource.Static, double angleDeg = 0)
        {
            Name = name; Direction = direction; BaseFxKn = baseFxKn; BaseFyKn = baseFyKn; Finished = finished; Source = source; AngleDeg = angleDeg;
        }
        public string Name { get; }
        public CaseDirection Direction { get; }
        public double BaseFxKn { get; }
        public double BaseFyKn { get; }
        public bool Finished { get; }
        /// <summary>Whether the case is static or a response spectrum.</summary>
        public CaseSource Source { get; }
        /// <summary>Degrees from +X of a horizontal spectral load (0 when aligned).</summary>
        public double AngleDeg { get; }
    }

    public static class CaseSelection
    {
        /// <summary>
        /// Every finished earthquake case in the requested direction. Static
        /// cases are used when there are any; otherwise the spectral ones.
        /// </summary>
        public static IReadOnlyList<EarthquakeCase> Used(IEnumerable<EarthquakeCase> cases, CaseDirection direction)
        {
            // Unfinished cases are left out, since they have no results to read.
            var finished = cases.Where(c => c.Finished && c.Direction == direction).ToList();
            var statics = finished.Where(c => c.Source == CaseSource.Static).ToList();
            // Static cases take precedence; spectral cases are used only when the direction has no
            // finished static case at all.
            return statics.Count > 0 ? statics : finished.Where(c => c.Source == CaseSource.Spectral).ToList();
        }

        /// <summary>
        /// Used, minus the excluded cases. Falls back to the full Used list
        /// when excluding would empty it, so something is always left.
        /// </summary>
        public static IReadOnlyList<EarthquakeCase> Used(IEnumerable<EarthquakeCase> cases, CaseDirection direction, ICollection<string> excluded)
        {
            var all = Used(cases, direction);
            if (excluded == null || excluded.Count == 0) return all;
            // Matching on excluded names follows the collection's own comparer.
            var kept = all.Where(c => !excluded.Contains(c.Name)).ToList();
            // Excluding every used case would leave nothing to check, so the exclusions are
            // ignored in that case.
            return kept.Count > 0 ? kept : all;
        }

        /// <summary>True when the direction's used cases are all spectral.</summary>
        public static bool IsSpectral(IEnumerable<EarthquakeCase> cases, CaseDirection direction)
        {
            var used = Used(cases, direction);
            // An empty used list is not spectral, so a direction with no cases reports false.
            return used.Count > 0 && used.All(c => c.Source == CaseSource.Spectral);
        }
    }

    public static class CaseNotes
    {
        public const int MaxNames = 12;

        public static void Add(List<string> notes, IReadOnlyList<string> names, string one, string many)
        {
            var note = Text(names, one, many);
            if (note != null) notes.Add(note);
        }

        /// <summary>
        /// One note shape for every case list that names itself. A model
        /// can carry more cases than the note lists, so the note says how
        /// many more there are.
        /// </summary>
        public static string Text(IReadOnlyList<string> names, string one, string many)
        {
            // Returns null for no names, so Add then leaves the notes unchanged.
            if (names == null || names.Count == 0) return null;
            if (names.Count == 1) return string.Format(CultureInfo.InvariantCulture, one, names[0]);
            // With 15 names, the first 12 are listed and the note adds that 3 more exist.
            var listed = string.Join(", ", names.Take(MaxNames)) +
                (names.Count > MaxNames ? " و " + (names.Count - MaxNames).ToString(CultureInfo.InvariantCulture) + " حالت دیگر" : "");
            return string.Format(CultureInfo.InvariantCulture, many, listed);
        }
    }

    /// <summary>A load case's direction as its spectral loads define it.</summary>
    public static class SpectrumDirection
    {
        /// <summary>How far from an axis a horizontal load vector may sit and still name that axis.</summary>
        public const double ToleranceDeg = 1.0;

        /// <summary>
        /// The analysis direction of an earthquake case, read from its loads
        /// rather than its name.
        ///
        /// <c>U1</c> lies along the coordinate system's X and <c>U2</c> along
        /// its Y; a load's angle turns either to any bearing.
        ///
        /// Returns <see cref="CaseDirection.Unknown"/> with <paramref name="problem"/>
        /// set for anything that is not one horizontal direction in the global
        /// system: a vertical component, another load, a non-global system, both
        /// directions, or an angle that names neither X nor Y.
        /// </summary>
        public static CaseDirection Of(System.Collections.Generic.IReadOnlyList<string> loadNames, System.Collections.Generic.IReadOnlyList<string> cSys, System.Collections.Generic.IReadOnlyList<double> angles, out double angleDeg, out string problem)
        {
            angleDeg = 0;
            problem = null;
            // Without spectral loads the direction cannot be read, so it is Unknown with a reason.
            if (loadNames == null || loadNames.Count == 0) { problem = "بار طیفی ندارد"; return CaseDirection.Unknown; }

            CaseDirection? found = null;
            for (int i = 0; i < loadNames.Count; i++)
            {
                var name = (loadNames[i] ?? "").Trim().ToUpperInvariant();
                // A missing or blank coordinate system is taken as global, and a missing angle as
                // 0.
                var sys = i < cSys.Count ? (cSys[i] ?? "").Trim() : "";
                var angle = i < angles.Count ? angles[i] : 0;

                // A vertical load makes the case Unknown.
                if (name == "U3") { problem = "مؤلفه قائم دارد"; return CaseDirection.Unknown; }
                // Any load other than U1 or U2 makes the case Unknown.
                if (name != "U1" && name != "U2") { problem = "بار " + name + " دارد"; return CaseDirection.Unknown; }
                if (sys.Length > 0 && !string.Equals(sys, "Global", StringComparison.OrdinalIgnoreCase))
                { problem = "در دستگاه مختصات " + sys + " تعریف شده است"; return CaseDirection.Unknown; }

                // U1 lies along the SYSTEM X, U2 along its Y; the load's angle
                // carries it to any bearing. A negative angle reads as the
                // equivalent positive bearing.
                var globalAngle = Normalize(angle + (name == "U2" ? 90 : 0));

                CaseDirection got;
                // Bearings near 0 or 180 lie along the same axis, so both count as X.
                if (globalAngle <= ToleranceDeg || globalAngle >= 180 - ToleranceDeg) got = CaseDirection.X;
                else if (Math.Abs(globalAngle - 90) <= ToleranceDeg) got = CaseDirection.Y;
                else
                {
                    angleDeg = globalAngle;
                    problem = "طیف زاویه‌دار است (" + globalAngle.ToString("0.#", CultureInfo.InvariantCulture) + " درجه)";
                    return CaseDirection.Unknown;
                }

                // Loads that resolve to different axes make the case Unknown rather than taking
                // the last one.
                if (found != null && found != got) { problem = "هر دو امتداد افقی را با هم دارد"; return CaseDirection.Unknown; }
                found = got;
                angleDeg = globalAngle;
            }
            // Only reachable with a found direction, since the empty list returned earlier.
            return found ?? CaseDirection.Unknown;
        }

        /// <summary>True for a spectral case whose horizontal angle names neither X nor Y.</summary>
        public static bool IsAngled(EarthquakeCase c) => c.Source == CaseSource.Spectral && c.Direction == CaseDirection.Unknown && c.AngleDeg > ToleranceDeg && c.AngleDeg < 180 - ToleranceDeg && Math.Abs(c.AngleDeg - 90) > ToleranceDeg;

        public static double Normalize(double deg)
        {
            // C# % keeps the sign of the dividend, so -30 % 180 is -30 and becomes 150; the result
            // is always in [0, 180).
            var a = deg % 180; if (a < 0) a += 180; return a;
        }
    }

    public sealed class ColumnObjectData
    {
        public ColumnObjectData(string name, string label, string story, string sectionName)
        { Name = name; Label = label; Story = story; SectionName = sectionName; }
        public string Name { get; }
        public string Label { get; }
        public string Story { get; }
        public string SectionName { get; }
        public List<List<JointMember>> Ends { get; } = new List<List<JointMember>>();
        public SteelColumnSection Steel { get; set; }
        public ConcreteColumnSection Concrete { get; set; }
        public IntersectionProposal Proposal { get; set; }
        public string CapacityProblem { get; set; }
        public double? DeadExtremePKn { get; set; }

        /// <summary>Extreme axial demand per case in kN.</summary>
        public Dictionary<string, double> ExtremePByCaseKn { get; } = new Dictionary<string, double>();

        public double LengthMm { get; set; }
        /// <summary>Top elevation of the column in mm.</summary>
        public double TopZMm { get; set; }
    }

    /// <summary>What the harvest read, and what it had to give up on.</summary>
    public sealed class HarvestResult
    {
        public HarvestResult(string modelFile) { ModelFile = modelFile; }
        public string ModelFile { get; }
        public List<EarthquakeCase> Cases { get; } = new List<EarthquakeCase>();
        public List<ColumnObjectData> Columns { get; } = new List<ColumnObjectData>();
        public string DeadCase { get; set; }
        public List<string> Notes { get; } = new List<string>();
    }

    /// <summary>
    /// The cases and combos selected for output, captured so the selection
    /// can be put back after a read changes it.
    /// </summary>
    public sealed class OutputSelection
    {
        private readonly List<string> _cases = new List<string>();
        private readonly List<string> _combos = new List<string>();

        public IReadOnlyList<string> Cases => _cases;
        public IReadOnlyList<string> Combos => _combos;

        /// <summary>Reads the current selection; a model that cannot report it yields what was read so far.</summary>
        public static OutputSelection Capture(ETABSv1.cSapModel sm)
        {
            var selection = new OutputSelection();
            try
            {
                int caseCount = 0;
                string[] caseNames = Array.Empty<string>();
                int[] status = Array.Empty<int>();
                sm.Analyze.GetCaseStatus(ref caseCount, ref caseNames, ref status);
                foreach (var name in caseNames ?? Array.Empty<string>())
                {
                    bool selected = false;
                    // Only cases read with a zero return and reported as selected are kept; the
                    // others are skipped without error.
                    if (sm.Results.Setup.GetCaseSelectedForOutput(name, ref selected) == 0 && selected) selection._cases.Add(name);
                }

                int comboCount = 0;
                string[] comboNames = Array.Empty<string>();
                sm.RespCombo.GetNameList(ref comboCount, ref comboNames);
                foreach (var name in comboNames ?? Array.Empty<string>())
                {
                    bool selected = false;
                    if (sm.Results.Setup.GetComboSelectedForOutput(name, ref selected) == 0 && selected) selection._combos.Add(name);
                }
            }
            catch (Exception) { }
            return selection;
        }

        /// <summary>Selects exactly the captured cases and combos for output again.</summary>
        public void Restore(ETABSv1.cSapModel sm)
        {
            try
            {
                // Clearing everything first makes the selection exactly the captured one, not a
                // union with whatever a read selected.
                sm.Results.Setup.DeselectAllCasesAndCombosForOutput();
                foreach (var name in _cases) sm.Results.Setup.SetCaseSelectedForOutput(name, true);
                foreach (var name in _combos) sm.Results.Setup.SetComboSelectedForOutput(name, true);
            }
            catch (Exception) { }
        }
    }
}
