/*
 * Reads and writes two line-based UTF-8 text formats. Write and Read store mapping results, one
 * per line, as three tab-separated fields: display name, reason, and a StripInput packed by Encode
 * into semicolon-separated key=value pairs. Read returns plain tuples rather than PanelMapping
 * objects, because the source FloorPanel is not stored. WriteFloors and ReadFloors store
 * FloorPanel records as key=value pairs. In those records, text is percent-encoded and numbers use
 * invariant round-trip form, so the separators ';', '=', ',', '/' and '|' stay unambiguous. Both
 * readers look fields up by key, so the order of pairs in a line does not matter.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// The mapping result as a file — one mapped panel per line, tab-separated — and the floor
    /// panel list as a file, one panel per line with percent-encoded fields.
    /// </summary>
    public static class PanelFile
    {
        /// <summary>
        /// A null Input is written as an empty third field, which Read turns back into null.
        /// UTF8Encoding(false) writes no byte-order mark; Read accepts a file with or without one.
        /// </summary>
        public static void Write(string path, IEnumerable<PanelMapping> maps) =>
            File.WriteAllLines(path, maps.Select(m => m.DisplayName + "\t" + m.Reason + "\t" + (m.Input == null ? "" : Encode(m.Input))), new System.Text.UTF8Encoding(false));

        /// <summary>Display name, reason, input; an empty reason or input reads back as null.</summary>
        public static List<(string Name, string Reason, StripInput Input)> Read(string path)
        {
            var list = new List<(string, string, StripInput)>();
            foreach (var line in File.ReadAllLines(path, System.Text.Encoding.UTF8))
            {
                var f = line.Split('\t');
                // A blank line splits into a single field, so it is skipped here along with any
                // other short line. Fields after the third are ignored.
                if (f.Length < 3) continue;
                list.Add((f[0], f[1].Length == 0 ? null : f[1], f[2].Length == 0 ? null : Decode(f[2])));
            }
            return list;
        }

        /// <summary>
        /// Each pair is written in a fixed order, but Decode finds values by key. A null Psi or
        /// Occupancy becomes an empty value, and bools become "1" or "0". For example, a span of
        /// 6000 with no Psi gives "...;L=6000;...;psi=;...".
        /// </summary>
        static string Encode(StripInput x)
        {
            var t = x.Section;
            var kv = new[]
            {
                ("bf", N(t.FlangeWidth)), ("tf", N(t.FlangeThickness)), ("bw", N(t.WebWidth)), ("h", N(t.Height)),
                ("row", x.MemberRow.ToString()), ("table", x.ThicknessTable.ToString()),
                ("As", N(x.AsBottom)), ("d", N(x.DBottomFromTop)), ("AsTopMid", N(x.AsTopMid)), ("dTop", N(x.DTopFromTop)), ("AsTopSup", N(x.AsTopSupport)),
                ("fc", N(x.FcMpa)), ("fy", N(x.FyMpa)), ("ec", x.EcRule.ToString()), ("wc", N(x.UnitWeightKgM3)), ("es", N(x.EsMpa)),
                ("L", N(x.SpanMm)), ("ln", N(x.ClearSpanMm)), ("cont", x.Continuity.ToString()), ("weight", x.Weighting.ToString()), ("wD", N(x.WDead)), ("wL", N(x.WLive)),
                ("psi", x.Psi.HasValue ? N(x.Psi.Value) : ""), ("dur", x.Duration.ToString()), ("kind", x.MemberKind.ToString()), ("att", x.Attachment.ToString()),
                ("ord", x.OrdinaryBuildingShortcut ? "1" : "0"), ("route", x.ImmediateRoute.ToString()), ("occ", x.Occupancy?.ToString() ?? ""),
                ("part", x.FullHeightPartitions ? "1" : "0"), ("ielev", x.IeLevelForVibration.ToString()),
            };
            // No escaping is applied here. Invariant round-trip numbers and enum member names
            // contain neither ';' nor '='.
            return string.Join(";", kv.Select(p => p.Item1 + "=" + p.Item2));
        }

        static StripInput Decode(string s)
        {
            // Each pair is split only at its first '=', and pieces without '=' are dropped. Keys
            // are case-sensitive, so "As" and "as" are different keys. A repeated key makes
            // ToDictionary throw.
            var d = s.Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1], System.StringComparer.Ordinal);
            // Every key Decode reads is required; a missing one throws KeyNotFoundException.
            // NumberStyles.Float accepts exponent forms such as "1E-05".
            double num(string k) => double.Parse(d[k], NumberStyles.Float, IC);
            // Enum.Parse accepts a member name or a numeric string and matches names
            // case-sensitively.
            T enm<T>(string k) where T : struct => (T)System.Enum.Parse(typeof(T), d[k]);
            return new StripInput
            {
                Section = new TSection(num("bf"), num("tf"), num("bw"), num("h")),
                MemberRow = enm<ShortcutMemberRow>("row"),
                ThicknessTable = enm<ThicknessTable>("table"),
                AsBottom = num("As"), DBottomFromTop = num("d"),
                AsTopMid = num("AsTopMid"), DTopFromTop = num("dTop"), AsTopSupport = num("AsTopSup"),
                FcMpa = num("fc"), FyMpa = num("fy"), EcRule = enm<EcRule>("ec"), UnitWeightKgM3 = num("wc"), EsMpa = num("es"),
                SpanMm = num("L"), ClearSpanMm = num("ln"),
                Continuity = enm<Continuity>("cont"), Weighting = enm<ContinuityWeighting>("weight"), WDead = num("wD"), WLive = num("wL"),
                Psi = d["psi"].Length == 0 ? (double?)null : num("psi"), Duration = enm<SustainedDuration>("dur"), MemberKind = enm<MemberKind>("kind"), Attachment = enm<Attachment>("att"),
                OrdinaryBuildingShortcut = d["ord"] == "1", ImmediateRoute = enm<ImmediateRoute>("route"), Occupancy = d["occ"].Length == 0 ? (Occupancy?)null : enm<Occupancy>("occ"),
                FullHeightPartitions = d["part"] == "1",
                IeLevelForVibration = enm<IeLevelForVibration>("ielev")
            };
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal point on any machine. A comma-decimal locale
        /// would otherwise clash with the ',' list separator in the floor format.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// "R" writes enough digits for double.Parse to restore the exact same value; for example,
        /// 0.1 is written as "0.1".
        /// </summary>
        static string N(double v) => v.ToString("R", IC);

        /// <summary>
        /// A null reason is written as "~" so the reader can restore it as null. Each load's four
        /// parts are joined with '|' and the whole load is then escaped, so the ',' between loads
        /// cannot collide with its text. Support segments are separated by '/', with their numbers
        /// separated by ','.
        /// </summary>
        public static void WriteFloors(string path, IEnumerable<FloorPanel> panels) =>
            File.WriteAllLines(path, panels.Select(p => string.Join(";", new[]
            {
                "name=" + Esc(p.Name), "story=" + Esc(p.Story), "label=" + Esc(p.Label), "prop=" + Esc(p.Property),
                "kind=" + p.Kind, "system=" + p.System, "reason=" + (p.NotHarvestedReason == null ? "~" : Esc(p.NotHarvestedReason)),
                "slab=" + N(p.SlabDepth), "rib=" + N(p.RibDepth), "ribTop=" + N(p.RibWidthTop), "ribBot=" + N(p.RibWidthBottom), "spacing=" + N(p.RibSpacing),
                "deckWt=" + N(p.DeckUnitWeight), "mat=" + Esc(p.ConcreteMaterial), "fc=" + N(p.FcMpa), "wpv=" + N(p.WeightPerVolume), "e=" + N(p.ModelEMpa), "angle=" + N(p.LocalAngleDeg),
                "L=" + N(p.SpanMm), "ln=" + N(p.ClearSpanMm), "width=" + N(p.WidthMm), "extent=" + N(p.ExtentMm), "sub=" + p.SubSpans.ToString(IC),
                "supA=" + Pack(p.SupportBeamsStart), "supB=" + Pack(p.SupportBeamsEnd),
                "supL=" + Pack(p.SupportLabels),
                "loads=" + string.Join(",", p.Loads.Select(l => Esc(l.Pattern + "|" + l.PatternType.ToString(IC) + "|" + N(l.Value) + "|" + l.Route))),
                "swm=" + N(p.SelfWeightMultiplier),
                "jfe=" + (p.JoistFromEngineer ? "1" : "0"),
                "frameB=" + N(p.SameNameFrameB), "frameD=" + N(p.SameNameFrameD),
                "cx=" + string.Join(",", p.CornersX.Select(N)), "cy=" + string.Join(",", p.CornersY.Select(N)), "z=" + N(p.Elevation),
                "sups=" + string.Join("/", p.SupportSegments.Select(s => string.Join(",", s.Select(N)))),
                "spanLine=" + (p.SpanLine == null ? "~" : string.Join(",", p.SpanLine.Select(N))),
            })), new System.Text.UTF8Encoding(false));

        /// <summary>
        /// Blank or whitespace-only lines are skipped. Most keys are required, but cx/cy, z, jfe,
        /// frameB/frameD, sups and spanLine may be absent, and the matching properties then keep
        /// their FloorPanel defaults.
        /// </summary>
        public static List<FloorPanel> ReadFloors(string path)
        {
            var panels = new List<FloorPanel>();
            foreach (var line in File.ReadAllLines(path, System.Text.Encoding.UTF8))
            {
                if (line.Trim().Length == 0) continue;
                var d = line.Split(';').Select(x => x.Split(new[] { '=' }, 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1], System.StringComparer.Ordinal);
                string str(string k) => System.Uri.UnescapeDataString(d[k]);
                double num(string k) => double.Parse(d[k], NumberStyles.Float, IC);
                // The value is split on ',' before unescaping, so an item that contained an
                // escaped comma comes back whole. An empty value yields no items.
                IEnumerable<string> csv(string k) => d[k].Length == 0 ? Enumerable.Empty<string>() : d[k].Split(',').Select(System.Uri.UnescapeDataString);
                var p = new FloorPanel
                {
                    Name = str("name"), Story = str("story"), Label = str("label"), Property = str("prop"),
                    Kind = (FloorKind)System.Enum.Parse(typeof(FloorKind), d["kind"]),
                    System = (FloorSystem)System.Enum.Parse(typeof(FloorSystem), d["system"]),
                    NotHarvestedReason = d["reason"] == "~" ? null : str("reason"),
                    SlabDepth = num("slab"), RibDepth = num("rib"), RibWidthTop = num("ribTop"), RibWidthBottom = num("ribBot"), RibSpacing = num("spacing"),
                    DeckUnitWeight = num("deckWt"), ConcreteMaterial = str("mat"), FcMpa = num("fc"), WeightPerVolume = num("wpv"), ModelEMpa = num("e"), LocalAngleDeg = num("angle"),
                    SpanMm = num("L"), ClearSpanMm = num("ln"), WidthMm = num("width"), ExtentMm = num("extent"),
                    SubSpans = int.Parse(d["sub"], IC),
                    SelfWeightMultiplier = num("swm"),
                };
                // The corners are loaded only when both coordinate lists are present.
                if (d.TryGetValue("cx", out var cx) && d.TryGetValue("cy", out var cy))
                {
                    p.CornersX.AddRange(dbls(cx));
                    p.CornersY.AddRange(dbls(cy));
                }
                if (d.ContainsKey("z")) p.Elevation = num("z");
                // The flag is false when the key is absent or its value is anything other than
                // "1".
                p.JoistFromEngineer = d.TryGetValue("jfe", out var jfe) && jfe == "1";
                // frameD is read only when frameB exists; in that case it is required.
                if (d.ContainsKey("frameB")) { p.SameNameFrameB = num("frameB"); p.SameNameFrameD = num("frameD"); }
                // For example, "1,2//3" gives the segments [1,2], [] and [3].
                if (d.TryGetValue("sups", out var sups) && sups.Length > 0)
                    foreach (var seg in sups.Split('/')) p.SupportSegments.Add(dbls(seg));
                // "~" keeps SpanLine null, while an empty value yields an empty array. This
                // matches how WriteFloors writes a null list and an empty list.
                if (d.TryGetValue("spanLine", out var sl) && sl != "~") p.SpanLine = dbls(sl);
                p.SupportBeamsStart.AddRange(csv("supA"));
                p.SupportBeamsEnd.AddRange(csv("supB"));
                p.SupportLabels.AddRange(csv("supL"));
                foreach (var l in csv("loads"))
                {
                    var f = l.Split('|');
                    // The parts are the pattern, an integer pattern type, the value and the route;
                    // "A|1|2.5|R" becomes PanelLoad("A", 1, 2.5, "R").
                    p.Loads.Add(new PanelLoad(f[0], int.Parse(f[1], IC), double.Parse(f[2], NumberStyles.Float, IC), f[3]));
                }
                panels.Add(p);
            }
            return panels;
        }

        /// <summary>
        /// A null string is written as empty, so it reads back as "" rather than null.
        /// </summary>
        internal static string Esc(string s) => System.Uri.EscapeDataString(s ?? "");
        internal static string Pack(IEnumerable<string> xs) => string.Join(",", xs.Select(Esc));
        /// <summary>
        /// An empty string gives an empty array instead of reaching double.Parse with "".
        /// </summary>
        internal static double[] dbls(string s) => s.Length == 0 ? System.Array.Empty<double>() : s.Split(',').Select(x => double.Parse(x, NumberStyles.Float, IC)).ToArray();
    }
}
