/*
 * Saves a BeamHarvest to a UTF-8 text file and rebuilds it from that file. Write emits one header
 * line tagged #harvest, then one semicolon-joined line of key=value pairs per beam. Read turns
 * each non-blank line back into a key map and fills a fresh BeamHarvest. Escaping and invariant
 * number formats keep ';', '=', ',' and '|' purely structural, and both methods must agree on
 * every key name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// تبادلِ تیرهای برداشته‌شده از راهِ پرونده‌ای متنی: خطِ نخست سرآیندِ برداشت و هر خطِ دیگر یک تیر
    /// با جفت‌های کلید=مقدار است. متن‌ها URI-escape و عددها با فرهنگِ ثابت نوشته می‌شوند؛ «~» یعنی تهی.
    /// </summary>
    public static class BeamFile
    {
        /// <summary>
        /// Invariant culture keeps the decimal point a '.', so a number never contains the ',' that
        /// separates list items.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        /// <summary>
        /// The "R" format writes enough digits for Read to parse back the identical double, e.g.
        /// 0.1 stays "0.1" and NaN becomes "NaN".
        /// </summary>
        static string N(double v) => v.ToString("R", IC);
        /// <summary>
        /// A null string is written as empty, so fields whose null must survive the round trip
        /// spell out "~" instead; escaping turns ';', '=', ',' and '|' into %-codes.
        /// </summary>
        static string E(string s) => Uri.EscapeDataString(s ?? "");

        /// <summary>
        /// Overwrites the file at path; the header line comes first and the beams follow in list
        /// order.
        /// </summary>
        public static void Write(string path, BeamHarvest h)
        {
            if (h is null) throw new ArgumentNullException(nameof(h));
            var lines = new List<string>();
            // The "#harvest" token has no '=', so Read drops it from the key map and knows the
            // line by its prefix; an empty list is written as a bare "cases=" and reads back as no
            // items.
            lines.Add(string.Join(";",
                "#harvest",
                "reason=" + (h.ResultsReason is null ? "~" : E(h.ResultsReason)),
                "table=" + (h.CompositeTable is null ? "~" : E(h.CompositeTable)),
                "cases=" + string.Join(",", h.CasesUsed.Select(E)),
                "unused=" + string.Join(",", h.PatternsNotUsed.Select(E))));
            // Each beam line carries every key; keys are case-sensitive, so "d" (depth) and "D"
            // (dead diagram) stay distinct, and a new field needs a matching key in Read.
            foreach (var e in h.Beams)
            {
                lines.Add(string.Join(";",
                    "name=" + E(e.Name), "label=" + E(e.Label), "story=" + E(e.Story),
                    "sec=" + E(e.Section), "shape=" + E(e.ShapeType), "mat=" + E(e.Material),
                    "xi=" + N(e.Xi), "yi=" + N(e.Yi), "zi=" + N(e.Zi),
                    "xj=" + N(e.Xj), "yj=" + N(e.Yj), "zj=" + N(e.Zj), "L=" + N(e.LengthMm),
                    "relI=" + (e.ReleasedI ? "1" : "0"), "relJ=" + (e.ReleasedJ ? "1" : "0"),
                    "proc=" + e.DesignProcedure.ToString(IC),
                    "shored=" + (e.ShoredInEtabs is null ? "~" : E(e.ShoredInEtabs)),
                    "A=" + N(e.AreaMm2), "I33=" + N(e.I33), "d=" + N(e.DepthMm), "yc=" + N(e.CentroidMm),
                    "e=" + N(e.ModelEMpa), "wpv=" + N(e.SteelWeightPerVolume),
                    "on=" + string.Join(",", e.PanelsOn.Select(E)),
                    "in=" + string.Join(",", e.PanelsIn.Select(E)),
                    "nl=" + Opt(e.NeighbourLeft), "nr=" + Opt(e.NeighbourRight),
                    "nln=" + (e.NeighbourLeftName is null ? "~" : E(e.NeighbourLeftName)),
                    "nrn=" + (e.NeighbourRightName is null ? "~" : E(e.NeighbourRightName)),
                    "fl=" + N(e.FreeEdgeLeft), "fr=" + N(e.FreeEdgeRight),
                    "reason=" + (e.ResultsReason is null ? "~" : E(e.ResultsReason)),
                    "D=" + Diagram(e.Dead), "SD=" + Diagram(e.SuperDead),
                    "LL=" + Diagram(e.Live), "S=" + Diagram(e.Snow),
                    "rz=" + N(e.RigidZoneFactor), "r0=" + N(e.RigidStartMm), "r1=" + N(e.RigidEndMm), "as2=" + N(e.ShearAreaMm2),
                    "sup=" + (e.InteriorSupportsMm.Count == 0 ? "~" : string.Join(",", e.InteriorSupportsMm.Select(v => N(v)))),
                    "carry=" + (e.CarriedBeams.Count == 0 ? "~" : string.Join(",", e.CarriedBeams.Select(Uri.EscapeDataString))),
                    "cant=" + (e.Cantilever ? "1" : "0"), "rootI=" + (e.RootAtStart ? "1" : "0"),
                    "rD=" + N(e.RootRotationDead), "rSD=" + N(e.RootRotationSuperDead), "rL=" + N(e.RootRotationLive), "rS=" + N(e.RootRotationSnow)));
            }
            File.WriteAllLines(path, lines, new UTF8Encoding(false));
        }

        static string Opt(double? v) => v.HasValue ? N(v.Value) : "~";

        /// <summary>
        /// Layout is the X list, a bar, the M list, a bar, then the optional S list; e.g. X {0,
        /// 6000}, M {0, 12.5} and no S give "0,6000|0,12.5|", and the trailing bar keeps three
        /// parts for the reader.
        /// </summary>
        static string Diagram(MomentDiagram m) => m is null ? "~"
            : string.Join(",", m.X.Select(v => N(v))) + "|" + string.Join(",", m.M.Select(v => N(v))) + "|"
            + (m.S is null ? "" : string.Join(",", m.S.Select(v => N(v))));

        /// <summary>
        /// Blank lines are skipped, a #harvest line fills the harvest fields and every other line
        /// becomes one SteelBeam; a missing required key or a malformed number throws.
        /// </summary>
        public static BeamHarvest Read(string path)
        {
            var h = new BeamHarvest();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (line.Trim().Length == 0) continue;
                // Each item is cut at its first '=' only; items without '=' are dropped, and a key
                // repeated on one line makes ToDictionary throw.
                var d = line.Split(';').Select(x => x.Split(new[] { '=' }, 2))
                    .Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1], StringComparer.Ordinal);

                string Get(string k) => Uri.UnescapeDataString(d[k]);
                // An absent key and "~" both give null, whereas Get throws when the key is absent.
                string GetOpt(string k) => d.TryGetValue(k, out string s) && s != "~" ? Uri.UnescapeDataString(s) : null;
                double GetNum(string k) => double.Parse(d[k], NumberStyles.Float, IC);
                double? GetOptNum(string k) => d[k] == "~" ? (double?)null : GetNum(k);
                IEnumerable<string> GetList(string k) =>
                    d.TryGetValue(k, out string s) && s.Length > 0
                        ? s.Split(',').Select(Uri.UnescapeDataString)
                        : Enumerable.Empty<string>();

                // Handled before the beam initialiser, which would fail on the header's missing
                // name key.
                if (line.StartsWith("#harvest", StringComparison.Ordinal))
                {
                    h.ResultsReason = GetOpt("reason");
                    h.CompositeTable = GetOpt("table");
                    h.CasesUsed.AddRange(GetList("cases"));
                    h.PatternsNotUsed.AddRange(GetList("unused"));
                    continue;
                }
                // Every key read in this initialiser is required, and each flag is true only for
                // the exact text "1".
                var b = new SteelBeam
                {
                    Name = Get("name"), Label = Get("label"), Story = Get("story"),
                    Section = Get("sec"), ShapeType = Get("shape"), Material = Get("mat"),
                    Xi = GetNum("xi"), Yi = GetNum("yi"), Zi = GetNum("zi"),
                    Xj = GetNum("xj"), Yj = GetNum("yj"), Zj = GetNum("zj"), LengthMm = GetNum("L"),
                    ReleasedI = d["relI"] == "1", ReleasedJ = d["relJ"] == "1",
                    DesignProcedure = int.Parse(d["proc"], IC),
                    ShoredInEtabs = GetOpt("shored"), AreaMm2 = GetNum("A"), I33 = GetNum("I33"),
                    DepthMm = GetNum("d"), CentroidMm = GetNum("yc"), ModelEMpa = GetNum("e"),
                    SteelWeightPerVolume = GetNum("wpv"),
                    NeighbourLeft = GetOptNum("nl"), NeighbourRight = GetOptNum("nr"),
                    NeighbourLeftName = GetOpt("nln"), NeighbourRightName = GetOpt("nrn"),
                    FreeEdgeLeft = GetNum("fl"), FreeEdgeRight = GetNum("fr"),
                    ResultsReason = GetOpt("reason"),
                    Dead = Diagram(d["D"]), SuperDead = Diagram(d["SD"]), Live = Diagram(d["LL"]), Snow = Diagram(d["S"]),
                    Cantilever = d["cant"] == "1", RootAtStart = d["rootI"] == "1",
                    RootRotationDead = GetNum("rD"), RootRotationSuperDead = GetNum("rSD"),
                    RootRotationLive = GetNum("rL"), RootRotationSnow = GetNum("rS"),
                };
                b.PanelsOn.AddRange(GetList("on"));
                b.PanelsIn.AddRange(GetList("in"));
                // When absent, these four keep the SteelBeam defaults of zero.
                if (d.ContainsKey("rz")) b.RigidZoneFactor = GetNum("rz");
                if (d.ContainsKey("r0")) b.RigidStartMm = GetNum("r0");
                if (d.ContainsKey("r1")) b.RigidEndMm = GetNum("r1");
                if (d.ContainsKey("as2")) b.ShearAreaMm2 = GetNum("as2");
                // Write stores an empty list as "~", so without this check the reader would add a
                // carried beam literally named "~"; interior supports below follow the same rule.
                if (d.TryGetValue("carry", out string c) && c != "~" && c.Length > 0)
                    b.CarriedBeams.AddRange(c.Split(',').Select(Uri.UnescapeDataString));
                if (d.TryGetValue("sup", out string su) && su != "~" && su.Length > 0)
                    b.InteriorSupportsMm.AddRange(su.Split(',').Select(v => double.Parse(v, IC)));
                h.Beams.Add(b);
            }
            return h;
        }

        /// <summary>
        /// "~" gives null; otherwise the text must split into at least three '|' parts, and an
        /// empty third part becomes a null S, so an S written as an empty array comes back null.
        /// </summary>
        static MomentDiagram Diagram(string s)
        {
            if (s == "~") return null;
            var p = s.Split('|');
            var rot = Ary(p[2]);
            return new MomentDiagram(Ary(p[0]), Ary(p[1]), rot.Length == 0 ? (IReadOnlyList<double>)null : rot);
        }

        /// <summary>
        /// Empty text gives an empty array rather than a failed parse of ""; e.g. "0,1.5e3" gives
        /// {0, 1500}.
        /// </summary>
        internal static double[] Ary(string t) => t.Length == 0 ? Array.Empty<double>()
            : t.Split(',').Select(x => double.Parse(x, NumberStyles.Float, IC)).ToArray();
    }
}
