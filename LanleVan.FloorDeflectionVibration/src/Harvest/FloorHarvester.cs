/*
 * Reads the floor area objects of an open ETABS model through its API and turns each one into a
 * FloorPanel. Each panel records its floor system, section sizes, concrete data, supporting beams,
 * span and surface loads. Harvest switches the model to N, mm, C units for the whole run and
 * restores the previous units in a finally block, so every length here is in millimetres. It first
 * builds lookup tables for pattern types, uniform load sets, their assignments and one-way flags,
 * then runs ReadCorners, ReadProperty, ReadGeometry and ReadLoads in that order on each
 * Floor-oriented area. Panels that cannot be handled are still returned, with NotHarvestedReason
 * set, and a per-story beam cache is shared across panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETABSv1;

namespace LanleVan.FloorDeflectionVibration.Harvest
{
    public static class FloorHarvester
    {
        /// <summary>
        /// Distance tolerance in mm, used for the on-edge tests, for merging nearby cuts and for
        /// ignoring crossings close to the span ends.
        /// </summary>
        public const double Tol = 30.0;

        /// <summary>
        /// With includeLoadSets false, both set lookups are empty, so only loads assigned directly
        /// to an area are read; a null options falls back to default HarvestOptions.
        /// </summary>
        public static List<FloorPanel> Harvest(cSapModel sap, bool includeLoadSets = true, HarvestOptions options = null)
        {
            if (sap == null) throw new ArgumentNullException("sap");
            if (options == null) options = new HarvestOptions();
            // The current units are read before they are changed so the finally block can restore
            // them even if a read throws.
            eUnits oldU = sap.GetPresentUnits();
            sap.SetPresentUnits(eUnits.N_mm_C);
            try
            {
                Dictionary<string, int> ptype = PatternTypes(sap);
                double selfMul = 0;
                // Sums the self-weight multipliers of every pattern whose type equals the Dead
                // code; for example, two dead patterns with multipliers 1 and 0 give 1, and that
                // one total is stored on every panel.
                foreach (var kv in ptype) if (kv.Value == Engine.PanelLoadPattern.Dead) { double m = 0; sap.LoadPatterns.GetSelfWTMultiplier(kv.Key, ref m); selfMul += m; }
                // Both set maps are keyed with ordinal comparison, matching the dictionaries built
                // by LoadSets and SetAssignments.
                var sets = includeLoadSets ? LoadSets(sap) : new Dictionary<string, List<(string, double)>>(StringComparer.Ordinal);
                var setOfArea = includeLoadSets ? SetAssignments(sap) : new Dictionary<string, string>(StringComparer.Ordinal);
                var oneWay = OneWayFlags(sap);

                var panels = new List<FloorPanel>();
                var storyBeams = new Dictionary<string, List<StoryBeam>>(StringComparer.Ordinal);
                int n = 0; string[] names = Array.Empty<string>();
                sap.AreaObj.GetNameList(ref n, ref names);
                for (int i = 0; i < n; i++)
                {
                    var od = eAreaDesignOrientation.Other;
                    sap.AreaObj.GetDesignOrientation(names[i], ref od);
                    // Areas whose design orientation is not Floor are skipped entirely and do not
                    // appear in the result.
                    if (od != eAreaDesignOrientation.Floor) continue;
                    var p = new FloorPanel { Name = names[i], SelfWeightMultiplier = selfMul };
                    string lab = "", story = "", prop = "";
                    sap.AreaObj.GetLabelFromName(names[i], ref lab, ref story); sap.AreaObj.GetProperty(names[i], ref prop);
                    p.Label = lab; p.Story = story; p.Property = prop;
                    // Corners must be read first because ReadGeometry works from CornersX and
                    // CornersY.
                    ReadCorners(sap, p);
                    ReadProperty(sap, p, oneWay, options);
                    // Geometry is read only for panels still harvestable after ReadProperty; steel
                    // deck panels skip it because ReadSteelDeck records their local angle itself.
                    if (p.NotHarvestedReason == null && p.System != FloorSystem.SteelDeck) ReadGeometry(sap, p, options, storyBeams);
                    // Loads are read even for panels that were not harvested.
                    ReadLoads(sap, p, ptype, sets, setOfArea);
                    panels.Add(p);
                }
                return panels;
            }
            finally { sap.SetPresentUnits(oldU); }
        }

        /// <summary>
        /// Reason texts stored in NotHarvestedReason by the readers below; other reasons are
        /// written inline.
        /// </summary>
        public const string DeckMaterialUnknown = "مصالح عرشه در این نسخه ایتبس خوانده نشد";
        public const string GhostMembrane = "دال غشایی بدون وزن: فقط برای توزیع بار";
        public const string SteelDeck = "عرشه فولادی یا مختلط: در نسخه بعد";
        public const string SteelDeckUnfilled = "عرشه فولادی بدون بتن در مدل: بررسی نمی\u200Cشود";
        public const string SteelDeckStandIn = "دال عرشه کمتر از 50 میلی\u200Cمتر (دالی که فقط برای مدل\u200Cسازی گذاشته شده): بررسی نمی\u200Cشود";

        /// <summary>
        /// All bounds are inclusive: a rib depth of 200 with a spacing of 600 passes, while a
        /// spacing of 1000 or a depth of 120 fails.
        /// </summary>
        public static bool IsJoistLike(double ribDepth, double ribSpacing)
            => ribDepth >= 150.0 && ribSpacing >= 350.0 && ribSpacing <= 900.0;

        /// <summary>
        /// Tries the property as a deck first, where DeckReader.Read returning 0 means success;
        /// otherwise it reads it as a slab. Each path sets Kind and then either a System or a
        /// NotHarvestedReason.
        /// </summary>
        static void ReadProperty(cSapModel sap, FloorPanel p, Dictionary<string, string> oneWay, HarvestOptions o)
        {
            string note = "", guid = "";
            int color = 0;
            DeckRead d;
            if (DeckReader.Read(sap, p.Property, out d) == 0)
            {
                var dt = d.Type;
                string smat = d.SlabMaterial; double sd = d.SlabDepth, rd = d.RibDepth, wt = d.RibWidthTop, wb = d.RibWidthBottom, rs = d.RibSpacing, duw = d.DeckUnitWeight;
                // A joist-like deck also needs a positive top rib width.
                bool joist = IsJoistLike(rd, rs) && wt > 0;
                // Filled and unfilled decks split into joist-like and general kinds; any other
                // deck type becomes DeckSolid.
                p.Kind = dt == eDeckType.Filled ? (joist ? FloorKind.FilledJoistLike : FloorKind.FilledGeneral)
                       : dt == eDeckType.Unfilled ? (joist ? FloorKind.UnfilledJoistLike : FloorKind.UnfilledGeneral)
                       : FloorKind.DeckSolid;
                if (!joist)
                {
                    // A ribbed filled or unfilled deck whose deck material could not be read stops
                    // here.
                    if ((dt == eDeckType.Filled || dt == eDeckType.Unfilled) && rs > 0 && d.DeckMaterial == null)
                    { p.NotHarvestedReason = DeckMaterialUnknown; return; }
                    string dm = d.DeckMaterial ?? "";
                    bool concrete = (dt == eDeckType.Filled || dt == eDeckType.Unfilled) && IsConcrete(sap, dm);
                    // A non-joist deck goes down the steel deck path unless it is a filled or
                    // unfilled deck with a concrete deck material and a positive rib spacing.
                    if (!concrete || rs <= 0) { ReadSteelDeck(sap, p, dt, smat, sd, rd, wt, wb, rs, duw); return; }
                    // The remaining case is a concrete-ribbed deck that did not meet the joist
                    // thresholds, so its rib sizes are taken as given and a same-named rectangular
                    // frame section is looked up.
                    p.JoistFromEngineer = true;
                    ReadSameNameFrame(sap, p);
                }
                // Slab depth is kept only for filled decks and is 0 for unfilled ones; a
                // non-positive bottom rib width falls back to the top width.
                p.SlabDepth = dt == eDeckType.Filled ? sd : 0; p.RibDepth = rd; p.RibWidthTop = wt; p.RibWidthBottom = wb > 0 ? wb : wt; p.RibSpacing = rs; p.DeckUnitWeight = duw;
                // Only filled decks need a concrete slab material, so an unfilled joist deck gets
                // no concrete properties from this method.
                if (dt == eDeckType.Filled)
                {
                    if (!IsConcrete(sap, smat)) { p.NotHarvestedReason = "مصالح دال بتن نیست"; return; }
                    ReadConcrete(sap, p, smat);
                }
                p.System = FloorSystem.JoistDeck; return;
            }

            // The slab path: a nonzero return from GetSlab means the property is neither a
            // readable deck nor a slab.
            eSlabType st = eSlabType.Slab; eShellType sty = 0; double thick = 0;
            string matA = "";
            if (sap.PropArea.GetSlab(p.Property, ref st, ref sty, ref matA, ref thick, ref color, ref note, ref guid) != 0)
            { p.NotHarvestedReason = "مقطع سقف شناخته نشد"; return; }

            // Slab type is tested before shell type, so a ribbed, waffle or drop slab is rejected
            // whatever its shell type.
            if (st == eSlabType.Ribbed) { p.Kind = FloorKind.Ribbed; p.NotHarvestedReason = "دال مجوف یا وافل: در نسخه بعد"; return; }
            if (st == eSlabType.Waffle) { p.Kind = FloorKind.Waffle; p.NotHarvestedReason = "دال مجوف یا وافل: در نسخه بعد"; return; }
            if (st == eSlabType.Drop) { p.Kind = FloorKind.Drop; p.NotHarvestedReason = "کتیبه ستون: بررسی نمی\u200Cشود"; return; }
            // Thin and thick shells are rejected here; of the remaining shell types only Membrane
            // continues.
            if (sty == eShellType.ShellThin || sty == eShellType.ShellThick) { p.Kind = sty == eShellType.ShellThin ? FloorKind.ShellThin : FloorKind.ShellThick; p.NotHarvestedReason = "دال دوطرفه: در نسخه بعد"; return; }
            if (sty != eShellType.Membrane) { p.NotHarvestedReason = "مقطع سقف شناخته نشد"; return; }

            // A property counts as one-way only when its OneWayLoad column reads Yes in any letter
            // case; a property missing from the table is two-way.
            bool isOneWay = oneWay.TryGetValue(p.Property, out var flag) && flag.Equals("Yes", StringComparison.OrdinalIgnoreCase);
            p.Kind = isOneWay ? FloorKind.ShellOneWay : FloorKind.ShellTwoWay;
            if (!isOneWay) { p.NotHarvestedReason = "دال دوطرفه: در نسخه بعد"; return; }
            if (!IsConcrete(sap, matA)) { p.NotHarvestedReason = "مصالح دال بتن نیست"; return; }
            ReadConcrete(sap, p, matA);
            // A concrete with zero or negative weight per volume marks the membrane as
            // load-distribution-only, unless IgnoreWeightlessMembrane lets it through.
            if (p.WeightPerVolume <= 0 && !o.IgnoreWeightlessMembrane) { p.NotHarvestedReason = GhostMembrane; return; }
            // The thickness from GetSlab becomes the strip depth.
            p.SlabDepth = thick;
            p.System = FloorSystem.OneWayStrip;
        }

        /// <summary>
        /// Rib depth is kept only for filled and unfilled decks, and the bottom rib width falls
        /// back to the top width as in the joist path.
        /// </summary>
        static void ReadSteelDeck(cSapModel sap, FloorPanel p, eDeckType dt, string slabMat, double sd, double rd, double wt, double wb, double rs, double duw)
        {
            p.SlabDepth = sd; p.RibDepth = dt == eDeckType.Filled || dt == eDeckType.Unfilled ? rd : 0; p.RibWidthTop = wt; p.RibWidthBottom = wb > 0 ? wb : wt; p.RibSpacing = rs; p.DeckUnitWeight = duw;
            // An unfilled deck is rejected before any concrete is read.
            if (dt == eDeckType.Unfilled) { p.NotHarvestedReason = SteelDeckUnfilled; return; }
            if (!IsConcrete(sap, slabMat)) { p.NotHarvestedReason = "مصالح دال بتن نیست"; return; }
            ReadConcrete(sap, p, slabMat);
            // The 50 mm check runs after ReadConcrete, so a rejected thin slab still carries its
            // concrete data.
            if (sd < 50.0) { p.NotHarvestedReason = SteelDeckStandIn; return; }
            p.System = FloorSystem.SteelDeck;
            // The local angle is stored here because ReadGeometry is not run for steel decks.
            double la = 0; bool flip = false; sap.AreaObj.GetLocalAxes(p.Name, ref la, ref flip);
            p.LocalAngleDeg = la;
        }

        /// <summary>
        /// Returns false whenever GetTypeOAPI reports failure, as well as for any non-concrete
        /// material.
        /// </summary>
        static bool IsConcrete(cSapModel sap, string mat)
        {
            eMatType mt = eMatType.Steel; int c = 0;
            return sap.PropMaterial.GetTypeOAPI(mat, ref mt, ref c) == 0 && mt == eMatType.Concrete;
        }

        /// <summary>
        /// Looks for a rectangular frame section named like the area property and stores its width
        /// and depth only when it is concrete and both sizes are positive; otherwise SameNameFrameB
        /// and SameNameFrameD are left as they were.
        /// </summary>
        static void ReadSameNameFrame(cSapModel sap, FloorPanel p)
        {
            string file = "", mat = "", note = "", guid = "";
            double t3 = 0, t2 = 0;
            int c = 0;
            // براى مقطع مستطيلى ايتبس t3 همان عمق مقطع است
            if (sap.PropFrame.GetRectangle(p.Property, ref file, ref mat, ref t3, ref t2, ref c, ref note, ref guid) != 0) return;
            if (!IsConcrete(sap, mat) || t2 <= 0 || t3 <= 0) return;
            p.SameNameFrameB = t2; p.SameNameFrameD = t3;
        }

        /// <summary>
        /// Return codes are not checked, so any value whose call fails stays 0. In N and mm units,
        /// fc and E come out in MPa and the weight in N/mm³.
        /// </summary>
        static void ReadConcrete(cSapModel sap, FloorPanel p, string mat)
        {
            p.ConcreteMaterial = mat;
            double fc = 0, fcs = 0, strainFc = 0, strainU = 0, finalSlope = 0, friction = 0, dilation = 0;
            bool light = false; int ssType = 0, ssHys = 0;
            sap.PropMaterial.GetOConcrete_1(mat, ref fc, ref light, ref fcs, ref ssType, ref ssHys, ref strainFc, ref strainU, ref finalSlope, ref friction, ref dilation, 0);
            p.FcMpa = fc;
            double weight = 0, mass = 0;
            sap.PropMaterial.GetWeightAndMass(mat, ref weight, ref mass, 0);
            p.WeightPerVolume = weight;
            double E = 0, u12 = 0, A = 0, G = 0; sap.PropMaterial.GetMPIsotropic(mat, ref E, ref u12, ref A, ref G, 0);
            p.ModelEMpa = E;
        }

        /// <summary>
        /// Maps slab property name to its OneWayLoad column; if a name repeats, the later row wins.
        /// </summary>
        static Dictionary<string, string> OneWayFlags(cSapModel sap)
        {
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var r in Table.Read(sap, "Slab Property Definitions", true)) d[r.Get("Name")] = r.Get("OneWayLoad");
            return d;
        }

        /// <summary>
        /// Elevation is the mean Z of the corner points: four corners at 3000 give 3000, and an
        /// area with no points gets 0.
        /// </summary>
        static void ReadCorners(cSapModel sap, FloorPanel p)
        {
            int n = 0; string[] pts = Array.Empty<string>();
            sap.AreaObj.GetPoints(p.Name, ref n, ref pts);
            double z = 0;
            for (int i = 0; i < n; i++)
            {
                double x = 0, y = 0, zz = 0;
                sap.PointObj.GetCoordCartesian(pts[i], ref x, ref y, ref zz, "Global");
                p.CornersX.Add(x); p.CornersY.Add(y); z += zz;
            }
            p.Elevation = n > 0 ? z / n : 0;
        }

        /// <summary>
        /// A beam's end coordinates in the global X-Y plane, with Z dropped, together with its
        /// flange width and label.
        /// </summary>
        readonly struct StoryBeam
        {
            public StoryBeam(string frame, double xi, double yi, double xj, double yj, double flange, string label) { Frame = frame; Xi = xi; Yi = yi; Xj = xj; Yj = yj; Flange = flange; Label = label; }
            public string Frame { get; } public double Xi { get; } public double Yi { get; } public double Xj { get; } public double Yj { get; } public double Flange { get; }
            public string Label { get; }
        }

        /// <summary>
        /// Reads a story's beams once and caches the list by story name, so later panels on that
        /// story reuse it; only frames with Beam design orientation are kept.
        /// </summary>
        static List<StoryBeam> BeamsOfStory(cSapModel sap, string story, Dictionary<string, List<StoryBeam>> cache)
        {
            if (cache.TryGetValue(story, out var cached)) return cached;
            var list = new List<StoryBeam>();
            int n = 0; string[] nm = Array.Empty<string>();
            sap.FrameObj.GetNameListOnStory(story, ref n, ref nm);
            for (int i = 0; i < n; i++)
            {
                var od = eFrameDesignOrientation.Other; sap.FrameObj.GetDesignOrientation(nm[i], ref od);
                if (od != eFrameDesignOrientation.Beam) continue;
                string pi = "", pj = "";
                sap.FrameObj.GetPoints(nm[i], ref pi, ref pj);
                double xi = 0, yi = 0, zi = 0, xj = 0, yj = 0, zj = 0;
                sap.PointObj.GetCoordCartesian(pi, ref xi, ref yi, ref zi, "Global");
                sap.PointObj.GetCoordCartesian(pj, ref xj, ref yj, ref zj, "Global");
                string lab = "", ss = "";
                sap.FrameObj.GetLabelFromName(nm[i], ref lab, ref ss);
                list.Add(new StoryBeam(nm[i], xi, yi, xj, yj, FlangeWidth(sap, nm[i]), lab));
            }
            cache[story] = list;
            return list;
        }

        /// <summary>
        /// Rotates the corners and the story's beams into the panel's local frame, where U runs
        /// along local axis 1 and V across it. It takes the longest chord along U, collects beams
        /// crossing that chord, and keeps the longest sub-span between consecutive cuts as the
        /// design span.
        /// </summary>
        static void ReadGeometry(cSapModel sap, FloorPanel p, HarvestOptions o, Dictionary<string, List<StoryBeam>> storyBeams)
        {
            double la = 0; bool flip = false;
            // LocalAngleDeg keeps the model angle even when IgnoreLocalAxis later zeroes the angle
            // used for the rotation.
            sap.AreaObj.GetLocalAxes(p.Name, ref la, ref flip); p.LocalAngleDeg = la;
            if (o.IgnoreLocalAxis) la = 0;
            int n = p.CornersX.Count;
            if (n < 3) { Drop(p, "شکل پانل شناخته نشد"); return; }
            double th = la * Math.PI / 180.0;
            double ux = Math.Cos(th), uy = Math.Sin(th);
            double[] U = new double[n], V = new double[n];
            // Rotates by minus the local angle; with an angle of 90, the corner (0, 1000) maps to
            // U = 1000 and V = 0.
            for (int i = 0; i < n; i++) { U[i] = p.CornersX[i] * ux + p.CornersY[i] * uy; V[i] = -p.CornersX[i] * uy + p.CornersY[i] * ux; }
            // ExtentMm is the size along local axis 1 and WidthMm the size across it.
            p.ExtentMm = U.Max() - U.Min();
            p.WidthMm = V.Max() - V.Min();

            // طول‌ترین برش موازی محور محلى یک
            var ch = Geometry.LongestChord(U, V);
            // When LongestChord returns null the panel is dropped; i1 and i2 are used below as the
            // start indices of the edges at the chord's two ends.
            if (ch is null) { Drop(p, "دهانه پانل در جهت محور محلی یک تعیین نشد"); return; }
            (double v, double u1, double u2, int i1, int i2) = ch.Value;

            // Beam ends go through the same rotation as the corners, so all tests below run in U
            // and V.
            var beams = new List<(string frame, double xi, double yi, double xj, double yj, double flange, string label)>();
            foreach (var sb in BeamsOfStory(sap, p.Story, storyBeams))
                beams.Add((sb.Frame, sb.Xi * ux + sb.Yi * uy, -sb.Xi * uy + sb.Yi * ux, sb.Xj * ux + sb.Yj * uy, -sb.Xj * uy + sb.Yj * ux, sb.Flange, sb.Label));

            // Inverse rotation from U, V back to global X, Y, returned as x1, y1, x2, y2.
            double[] Seg(double a1, double b1, double a2, double b2) =>
                new[] { a1 * ux - b1 * uy, a1 * uy + b1 * ux, a2 * ux - b2 * uy, a2 * uy + b2 * ux };
            // Edge e runs from corner e to corner e+1, wrapping to corner 0. A beam lies on it
            // when both ends are within Tol of its line and the overlap along the edge exceeds
            // Tol.
            bool OnEdge((string frame, double xi, double yi, double xj, double yj, double flange, string label) b, int e) =>
                Geometry.OnSegmentLine(b.xi, b.yi, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n], Tol)
                && Geometry.OnSegmentLine(b.xj, b.yj, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n], Tol)
                && Geometry.Overlap(b.xi, b.yi, b.xj, b.yj, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n]) > Tol;
            // An interior beam has both ends on the panel boundary but lies along no edge, so it
            // spans across the panel.
            bool Interior((string frame, double xi, double yi, double xj, double yj, double flange, string label) b) =>
                Geometry.OnBoundary(b.xi, b.yi, U, V, Tol) && Geometry.OnBoundary(b.xj, b.yj, U, V, Tol)
                && !Enumerable.Range(0, n).Any(e => OnEdge(b, e));

            // The chord ends start as the two outer cuts, with no beams yet.
            var cuts = new List<(double s, List<int> ids)> { (u1, new List<int>()), (u2, new List<int>()) };
            for (int k = 0; k < beams.Count; k++)
            {
                var b = beams[k];
                if (!Interior(b)) continue;
                // Skips beams with both ends on the same side of the line V = v, and beams nearly
                // parallel to it; an end lying exactly on the line gives a product of 0 and is
                // kept.
                if ((b.yi - v) * (b.yj - v) > 0 || Math.Abs(b.yj - b.yi) < 1e-9) continue;
                // Linear interpolation of the crossing: a beam from (2000, -500) to (2000, 1500)
                // with v = 500 gives uc = 2000.
                double uc = b.xi + (v - b.yi) / (b.yj - b.yi) * (b.xj - b.xi);
                // Crossings within Tol of either chord end are ignored, so they never form a
                // sliver sub-span.
                if (uc <= u1 + Tol || uc >= u2 - Tol) continue;
                // Crossings within Tol of an existing cut share that cut instead of making a new
                // one.
                int at = cuts.FindIndex(c => Near(c.s, uc));
                if (at >= 0) cuts[at].ids.Add(k); else cuts.Add((uc, new List<int> { k }));
            }
            // Beams lying along the chord's end edges are attached to the two outer cuts; this
            // runs before the sort, while index 0 is still u1 and index 1 is still u2.
            for (int k = 0; k < beams.Count; k++) { if (OnEdge(beams[k], i1)) cuts[0].ids.Add(k); if (OnEdge(beams[k], i2)) cuts[1].ids.Add(k); }
            cuts.Sort((a, b) => a.s.CompareTo(b.s));
            // One interior crossing gives three cuts and so two sub-spans.
            p.SubSpans = cuts.Count - 1;
            int use = 0;
            // Picks the longest interval, and a tie keeps the earlier one: cuts at 0, 4000 and
            // 10000 give intervals of 4000 and 6000, so use = 1.
            for (int k = 1; k + 1 < cuts.Count; k++) if (cuts[k + 1].s - cuts[k].s > cuts[use + 1].s - cuts[use].s) use = k;
            var L = cuts[use].ids; var R = cuts[use + 1].ids;
            // An outer cut with no beam along its edge has an empty list, so a span end without a
            // support beam drops the panel.
            if (L.Count == 0 || R.Count == 0) { Drop(p, "تیر تکیه\u200Cگاهی در دو سر دهانه یافت نشد"); return; }
            foreach (int k in L) { p.SupportBeamsStart.Add(beams[k].frame); p.SupportLabels.Add(beams[k].label); }
            foreach (int k in R) { p.SupportBeamsEnd.Add(beams[k].frame); p.SupportLabels.Add(beams[k].label); }
            // An edge beam's support segment is clipped to the part that overlaps its edge, while
            // an interior beam uses its full length.
            foreach (int k in L.Concat(R))
            {
                var b0 = beams[k];
                // FirstOrDefault returns 0 when no edge matches, which is why the edge test is
                // repeated before it is used.
                int e = Enumerable.Range(0, n).FirstOrDefault(t => OnEdge(b0, t));
                if (OnEdge(b0, e))
                {
                    double du = U[(e + 1) % n] - U[e], dv = V[(e + 1) % n] - V[e], dd = du * du + dv * dv;
                    // Projects both beam ends onto the edge as fractions of its length. An edge
                    // from (0,0) to (6000,0) and a beam from -1000 to 3000 give t1 = -1/6 and t2 =
                    // 0.5, which clamp to a segment from 0 to 3000.
                    double t1 = ((b0.xi - U[e]) * du + (b0.yi - V[e]) * dv) / dd, t2 = ((b0.xj - U[e]) * du + (b0.yj - V[e]) * dv) / dd;
                    double a = Math.Max(0, Math.Min(t1, t2)), c = Math.Min(1, Math.Max(t1, t2));
                    p.SupportSegments.Add(Seg(U[e] + a * du, V[e] + a * dv, U[e] + c * du, V[e] + c * dv));
                }
                else p.SupportSegments.Add(Seg(b0.xi, b0.yi, b0.xj, b0.yj));
            }
            p.SpanLine = Seg(cuts[use].s, v, cuts[use + 1].s, v);
            p.SpanMm = cuts[use + 1].s - cuts[use].s;
            // Subtracts half of the widest flange at each end: a span of 6000 with flanges of 150
            // and 200 gives 6000 - 75 - 100 = 5825. Non-I sections count as flange 0.
            p.ClearSpanMm = p.SpanMm - L.Max(k => beams[k].flange) / 2.0 - R.Max(k => beams[k].flange) / 2.0;
        }

        /// <summary>
        /// Marks a panel whose geometry cannot be resolved; the System and reason it sets replace
        /// any earlier ones.
        /// </summary>
        static void Drop(FloorPanel p, string reason) { p.System = FloorSystem.NotInFirstRelease; p.NotHarvestedReason = reason; }

        static double FlangeWidth(cSapModel sap, string frame)
        {
            string s = "", ff = "";
            sap.FrameObj.GetSection(frame, ref s, ref ff);
            string fileName = "", m = "", notes = "", guid = "";
            double h = 0, b = 0, tf = 0, tw = 0, t2b = 0, tfb = 0;
            int c = 0;
            if (sap.PropFrame.GetISection(s, ref fileName, ref m, ref h, ref b, ref tf, ref tw, ref t2b, ref tfb, ref c, ref notes, ref guid) != 0) return 0;
            return Math.Max(b, t2b);
        }

        static void ReadLoads(cSapModel sap, FloorPanel p, Dictionary<string, int> patternType, Dictionary<string, List<(string pattern, double fraction)>> sets, Dictionary<string, string> setOfArea)
        {
            int n = 0; string[] items = Array.Empty<string>(), pats = Array.Empty<string>(), csys = Array.Empty<string>();
            int[] dirs = Array.Empty<int>();
            double[] vals = Array.Empty<double>();
            if (sap.AreaObj.GetLoadUniform(p.Name, ref n, ref items, ref pats, ref csys, ref dirs, ref vals, eItemType.Objects) == 0)
                for (int i = 0; i < n; i++)
                {
                    // Direction codes 10 and 11 keep their sign, while codes 3 and 6 are negated;
                    // any other direction yields NaN.
                    double mag = dirs[i] == 10 || dirs[i] == 11 ? vals[i] : dirs[i] == 3 || dirs[i] == 6 ? -vals[i] : double.NaN;
                    // A load in another direction is left out, and the reason is set only when
                    // none exists yet, so it can mark a panel that was otherwise harvested.
                    if (double.IsNaN(mag)) { if (p.NotHarvestedReason == null) p.NotHarvestedReason = "بار سطحی با جهت غیرثقلی"; }
                    else p.Loads.Add(new PanelLoad(pats[i], TypeOf(patternType, pats[i]), mag, "direct"));
                }
            // Set loads are added only when the area's assigned set exists in the set table, and
            // each row's LoadValue is passed as the load value tagged with the set name.
            if (setOfArea.TryGetValue(p.Name, out string set) && sets.TryGetValue(set, out var rows))
                foreach (var (pat, frac) in rows) p.Loads.Add(new PanelLoad(pat, TypeOf(patternType, pat), frac, "set:" + set));
        }

        /// <summary>
        /// A pattern missing from the type map gets type code 0.
        /// </summary>
        static int TypeOf(Dictionary<string, int> types, string pattern) { return types.TryGetValue(pattern, out int v) ? v : 0; }

        static Dictionary<string, int> PatternTypes(cSapModel sap)
        {
            var d = new Dictionary<string, int>(StringComparer.Ordinal);
            int n = 0; string[] names = Array.Empty<string>();
            sap.LoadPatterns.GetNameList(ref n, ref names);
            for (int i = 0; i < n; i++)
            {
                var t = eLoadPatternType.Other;
                sap.LoadPatterns.GetLoadType(names[i], ref t);
                d[names[i]] = (int)t;
            }
            return d;
        }

        /// <summary>
        /// A row with a blank Name continues the previous set; blank rows before the first named
        /// one are skipped.
        /// </summary>
        static Dictionary<string, List<(string pattern, double fraction)>> LoadSets(cSapModel sap)
        {
            var d = new Dictionary<string, List<(string, double)>>(StringComparer.Ordinal);
            var rows = Table.Read(sap, "Shell Uniform Load Sets", true);
            string current = "";
            foreach (var r in rows)
            {
                string name = r.Get("Name"); if (name.Length == 0) name = current; current = name;
                if (name.Length == 0) continue;
                if (!d.TryGetValue(name, out var list)) d[name] = list = new List<(string, double)>();
                list.Add((r.Get("LoadPattern"), Table.Num(r.Get("LoadValue"))));
            }
            return d;
        }

        /// <summary>
        /// Maps an area's unique name to its load set; rows with either field blank are skipped,
        /// and a later row for the same area overwrites the earlier one.
        /// </summary>
        static Dictionary<string, string> SetAssignments(cSapModel sap)
        {
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var r in Table.Read(sap, "Area Load Assignments - Uniform Load Sets", false))
            {
                string a = r.Get("UniqueName"), s = r.Get("LoadSet");
                if (a.Length > 0 && s.Length > 0) d[a] = s;
            }
            return d;
        }

        /// <summary>
        /// The comparison is inclusive, so two cuts exactly Tol apart still merge.
        /// </summary>
        static bool Near(double a, double b) => Math.Abs(a - b) <= Tol;
    }
}
