/*
 * Holds the raw data taken from an ETABS model and the helper that reads its database tables.
 * Table.Read asks the API for one table and reshapes the flat field and value arrays into Row
 * maps, and Num parses their text leniently. FloorPanel with its PanelLoad entries and SteelBeam
 * hold what was gathered, and BeamHarvest collects the beams with harvest-wide results information
 * in the form that BeamFile saves and loads. List members are created once and filled in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ETABSv1;

using LanleVan.FloorDeflectionVibration.Engine;

namespace LanleVan.FloorDeflectionVibration.Harvest
{
    /// <summary>گزینه‌های برداشت.</summary>
    public sealed class HarvestOptions
    {
        public bool IgnoreWeightlessMembrane { get; set; }

        public bool IgnoreLocalAxis { get; set; }
    }

    public static class Table
    {
        /// <summary>
        /// یک جدولِ ETABS را می‌خواند؛ هر ردیف نگاشتی از کلیدِ ستون به مقدار است.
        /// با <c>editing</c> از <c>GetTableForEditingArray</c> و گرنه از <c>GetTableForDisplayArray</c>.
        /// </summary>
        public static List<Row> Read(cSapModel sap, string key, bool editing = false)
        {
            var rows = new List<Row>();
            // Initialised because the API takes them by ref and fills them.
            string[] fields = Array.Empty<string>(), data = Array.Empty<string>(), type = Array.Empty<string>();
            int n = 0, records = 0;
            // A non-zero return code counts as failure.
            int r = editing
                ? sap.DatabaseTables.GetTableForEditingArray(key, "", ref n, ref fields, ref records, ref data)
                : sap.DatabaseTables.GetTableForDisplayArray(key, ref type, "", ref n, ref fields, ref records, ref data);
            // A failure, or arrays left null, yields an empty list instead of an exception, so
            // callers see a failed read the same way as an empty table.
            if (r != 0 || fields is null || data is null) return rows;
            // The column count comes from fields.Length, not from the count n reported by the API.
            int width = fields.Length;
            // Each record the API counts in records is width consecutive entries of data.
            for (int i = 0; i < records; i++)
            {
                // Keys compare ordinally, so column names are case-sensitive.
                var map = new Dictionary<string, string>(StringComparer.Ordinal);
                // For example, fields {A, B}, data {1, 2, 3, 4} and records 2 give rows {A=1, B=2}
                // and {A=3, B=4}; a repeated field name keeps the later value.
                for (int k = 0; k < width; k++) map[fields[k]] = data[i * width + k];
                rows.Add(new Row(map));
            }
            return rows;
        }

        /// <summary>عدد با فرهنگِ ثابت؛ متنِ نامعتبر صفر است.</summary>
        public static double Num(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0.0;

        /// <summary>یک ردیفِ جدول؛ کلیدِ ناموجود یا مقدارِ تهی رشتهٔ خالی می‌دهد.</summary>
        public sealed class Row
        {
            private readonly Dictionary<string, string> _v;
            internal Row(Dictionary<string, string> v) => _v = v;
            /// <summary>
            /// Returns "" for both a missing column and a null value, so callers need no null
            /// checks.
            /// </summary>
            public string Get(string key) => _v.TryGetValue(key, out string v) ? v ?? "" : "";
        }
    }

    /// <summary>بارِ ثبت‌شدهٔ روی یک پنل، به زبان خام.</summary>
    public sealed class PanelLoad
    {
        /// <summary>
        /// All four values are fixed at construction, and the class has no setters.
        /// </summary>
        public PanelLoad(string pattern, int patternType, double value, string route)
        {
            Pattern = pattern;
            PatternType = patternType;
            Value = value;
            Route = route;
        }

        public string Pattern { get; }
        public int PatternType { get; }
        public double Value { get; }
        public string Route { get; }
    }

    /// <summary>
    /// یک سطح از مدل: یک پنل طبقه یا بام، با بارها و تکیه‌گاه‌هایش به زبان خام.
    /// </summary>
    public sealed class FloorPanel
    {
        public string Name { get; set; } = "";
        public string Story { get; set; } = "";

        /// <summary>
        /// برچسبِ پنل در مدل.
        /// </summary>
        public string Label { get; set; } = "";
        public string Property { get; set; } = "";
        /// <summary>
        /// New panels start as the Unknown kind and the NotInFirstRelease system until these are
        /// set.
        /// </summary>
        public FloorKind Kind { get; set; } = FloorKind.Unknown;
        public FloorSystem System { get; set; } = FloorSystem.NotInFirstRelease;

        public string NotHarvestedReason { get; set; }
        public string ConcreteMaterial { get; set; } = "";
        public double SlabDepth { get; set; }
        public double RibDepth { get; set; }
        public double RibWidthTop { get; set; }
        public double RibWidthBottom { get; set; }
        public double RibSpacing { get; set; }
        public double DeckUnitWeight { get; set; }
        public bool JoistFromEngineer { get; set; }
        public double SameNameFrameB { get; set; }
        public double SameNameFrameD { get; set; }

        public double FcMpa { get; set; }
        public double WeightPerVolume { get; set; }
        /// <summary>
        /// Divides by 9.80665e-9, which is standard gravity 9.80665 scaled by 1e-9; this turns a
        /// weight per volume in N/mm³ into kg/m³, e.g. 2.4e-5 gives about 2447.
        /// </summary>
        public double UnitWeightKgM3 => WeightPerVolume / 9.80665e-9;
        public double ModelEMpa { get; set; }

        public double LocalAngleDeg { get; set; }
        public double SpanMm { get; set; }
        public int SubSpans { get; set; } = 1;

        public List<string> SupportBeamsStart { get; } = new List<string>();
        public List<string> SupportBeamsEnd { get; } = new List<string>();

        public List<string> SupportLabels { get; } = new List<string>();

        /// <summary>
        /// رئوس پنل.
        /// </summary>
        public List<double> CornersX { get; } = new List<double>();
        public List<double> CornersY { get; } = new List<double>();

        public List<double[]> SupportSegments { get; } = new List<double[]>();
        public double ClearSpanMm { get; set; }
        public double WidthMm { get; set; }
        public double ExtentMm { get; set; }
        public double Elevation { get; set; }
        public double[] SpanLine { get; set; }

        public double SelfWeightMultiplier { get; set; }

        public List<PanelLoad> Loads { get; } = new List<PanelLoad>();
    }

    /// <summary>تیر فولادیِ برداشته‌شده با نمودارهای لنگرِ ETABS برای هر دستهٔ بار.</summary>
    public sealed class SteelBeam
    {
        public string Name { get; set; } = "";
        public string Label { get; set; } = "";
        public string Story { get; set; } = "";
        public string Section { get; set; } = "";
        public string ShapeType { get; set; } = "";
        public double Xi { get; set; }
        public double Yi { get; set; }
        public double Zi { get; set; }
        public double Xj { get; set; }
        public double Yj { get; set; }
        public double Zj { get; set; }
        public double LengthMm { get; set; }

        public double FreeEdgeLeft { get; set; }
        public double FreeEdgeRight { get; set; }
        /// <summary>
        /// NaN marks an unset centroid so that it differs from a real 0; BeamFile writes it as
        /// "NaN" and parses it back unchanged.
        /// </summary>
        public double CentroidMm { get; set; } = double.NaN;
        public bool ReleasedI { get; set; }
        public bool ReleasedJ { get; set; }
        public List<string> PanelsOn { get; } = new List<string>();
        public List<string> PanelsIn { get; } = new List<string>();

        public List<string> CarriedBeams { get; } = new List<string>();

        public List<double> InteriorSupportsMm { get; } = new List<double>();

        /// <summary>
        /// Null when there is no value; BeamFile stores null as "~".
        /// </summary>
        public double? NeighbourLeft { get; set; }
        public double? NeighbourRight { get; set; }
        public string NeighbourLeftName { get; set; }
        public string NeighbourRightName { get; set; }

        public string Material { get; set; } = "";
        public double AreaMm2 { get; set; }
        public double I33 { get; set; }
        public double DepthMm { get; set; }
        public double ModelEMpa { get; set; }
        public double SteelWeightPerVolume { get; set; }
        public int DesignProcedure { get; set; }

        /// <summary>روشِ طراحیِ ETABS برای این تیر، طراحیِ مختلط است.</summary>
        public bool CompositeDesign => DesignProcedure == 3;
        public string ShoredInEtabs { get; set; }

        /// <summary>
        /// تیری که تیرهای دیگری را حمل می‌کند.
        /// </summary>
        public bool IsGirder => CarriedBeams.Count > 0;

        /// <summary>
        /// These four stay zero when a saved line lacks rz, r0, r1 or as2.
        /// </summary>
        public double RigidZoneFactor { get; set; }

        public double RigidStartMm { get; set; }
        public double RigidEndMm { get; set; }

        public double ShearAreaMm2 { get; set; }

        /// <summary>
        /// Defaults to true; BeamFile restores it from the rootI key.
        /// </summary>
        public bool RootAtStart { get; set; } = true;

        public double RootRotationDead { get; set; }

        public double RootRotationSuperDead { get; set; }
        public double RootRotationLive { get; set; }
        public double RootRotationSnow { get; set; }

        public bool Cantilever { get; set; }

        /// <summary>
        /// Any of the four diagrams may be null, which BeamFile writes as "~"; Of returns them by
        /// load class.
        /// </summary>
        public MomentDiagram Dead { get; set; }
        public MomentDiagram SuperDead { get; set; }
        public MomentDiagram Live { get; set; }
        public MomentDiagram Snow { get; set; }

        public string ResultsReason { get; set; }

        /// <summary>
        /// Story and Label are joined by one space, e.g. "Story2" and "B12" give "Story2 B12"; an
        /// empty story leaves a leading space.
        /// </summary>
        public string DisplayName => Story + " " + Label;

        /// <summary>
        /// Any class other than Dead, SuperDead or Live, including an undefined enum value, returns
        /// Snow.
        /// </summary>
        public MomentDiagram Of(BeamLoadClass c) => c switch
        {
            BeamLoadClass.Dead => Dead,
            BeamLoadClass.SuperDead => SuperDead,
            BeamLoadClass.Live => Live,
            _ => Snow
        };
    }

    /// <summary>نتیجهٔ یک برداشت.</summary>
    public sealed class BeamHarvest
    {
        /// <summary>
        /// Getter-only lists filled in place; BeamFile.Read appends header names and beams to them.
        /// </summary>
        public List<string> PatternsNotUsed { get; } = new List<string>();
        public List<SteelBeam> Beams { get; } = new List<SteelBeam>();
        public List<string> CasesUsed { get; } = new List<string>();
        /// <summary>
        /// Null when unset; BeamFile saves null as "~" so that it survives the round trip.
        /// </summary>
        public string ResultsReason { get; set; }
        public string CompositeTable { get; set; }
    }
}
