/*
 * Collects, for each story that holds floor panels, the steel I-section beams lying on a panel
 * edge or running inside a panel, and fills a BeamHarvest with their geometry, section, material,
 * end releases, rigid offsets and their relations to nearby frames. Harvest switches the model to
 * N, mm, °C and walks the stories. On each story it places every beam frame against that story's
 * panels, reads the kept ones with ReadBeam and then relates each to the other beams and frames.
 * Shoring flags come next, from a composite overwrite table, and last the moment diagrams and
 * cantilever root rotations per load class, which need the beams and their end joints gathered
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ETABSv1;
using LanleVan.FloorDeflectionVibration.Engine;

namespace LanleVan.FloorDeflectionVibration.Harvest
{
    /// <summary>
    /// Reads the steel beams on the edges of and inside the floor panels: geometry, section, ends,
    /// what stands along them and beside them, and the moment diagrams of the last analysis summed
    /// per load class from the linear static cases of single load patterns. The model is not changed.
    /// </summary>
    public static class BeamHarvester
    {
        /// <summary>
        /// Coordinates are read in millimetres during Harvest, so this tolerance is a distance in
        /// millimetres for every point, line and overlap test below.
        /// </summary>
        public const double Tol = FloorHarvester.Tol;
        /// <summary>The reason FdvFeature compares to run the analysis once.</summary>
        public const string NotAnalysed = "مدل تحلیل نشده؛ مدل را تحلیل کنید";
        /// <summary>
        /// Set on the harvest and on every beam when no gravity pattern has a linear static case
        /// applying it alone.
        /// </summary>
        public const string NoCases = "حالت بار خطی استاتیکی برای الگوهای بار ثقلی در مدل نیست";
        /// <summary>
        /// Set on a beam when combining its diagrams of one load class throws ArgumentException.
        /// </summary>
        public const string StationsDiffer = "ایستگاه‌های نتایج حالت‌های بار این تیر یکسان نیست";
        /// <summary>Composite-beam overwrite tables tried, in order, for the "Shored" field.</summary>
        public static readonly string[] CompositeTables =
        {
            "Composite Beam Design Overwrites - AISC 360-16", "Composite Beam Design Overwrites - AISC 360-10",
        };
        /// <summary>
        /// Formats the scale factor shown in CasesUsed with a dot decimal whatever the machine's
        /// culture.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        public static BeamHarvest Harvest(cSapModel sap, List<FloorPanel> panels)
        {
            if (sap == null) throw new ArgumentNullException(nameof(sap));
            if (panels == null) throw new ArgumentNullException(nameof(panels));
            var h = new BeamHarvest();
            // Units are switched here and restored in the finally block, so every length, force
            // and moment read below is in N and mm whatever the model's own units are, and the old
            // units come back even if a read throws.
            eUnits oldU = sap.GetPresentUnits();
            sap.SetPresentUnits(eUnits.N_mm_C);
            try
            {
                // End joint names are kept per beam so ReadResults can find the root joint of a
                // cantilever once every story is done.
                var ends = new Dictionary<SteelBeam, (string I, string J)>();
                foreach (string story in panels.Select(p => p.Story).Distinct(StringComparer.Ordinal))
                {
                    // Panels with fewer than three corners are left out of every geometric test on
                    // this story.
                    var onStory = panels.Where(p => p.Story == story && p.CornersX.Count >= 3).ToList();
                    var frames = StoryFrames(sap, story);
                    var beams = new List<SteelBeam>();
                    foreach (var f in frames.Where(f => f.Beam))
                    {
                        (f.On, f.In) = Place(f, onStory);
                        // Frames touching no panel of the story are dropped before any section is
                        // read.
                        if (f.On.Count + f.In.Count == 0) continue;
                        var b = ReadBeam(sap, f.Name, f);
                        if (b == null) continue;
                        b.PanelsOn.AddRange(f.On); b.PanelsIn.AddRange(f.In);
                        beams.Add(b); ends[b] = (f.I, f.J);
                    }
                    // Relate runs only after the whole story's beams are read, since it looks at
                    // the other kept beams and at On and In of every beam frame.
                    foreach (var b in beams) Relate(b, beams, frames, onStory);
                    h.Beams.AddRange(beams);
                }
                // ReadShoring needs h.Beams complete to match table rows by name.
                ReadShoring(sap, h);
                ReadResults(sap, h, ends);
            }
            finally { sap.SetPresentUnits(oldU); }
            return h;
        }

        /// <summary>A frame of a story as a line in space.</summary>
        sealed class Frame
        {
            public string Name, I, J; public bool Beam, Support;
            public double Xi, Yi, Zi, Xj, Yj, Zj;
            /// <summary>Panels the beam lies on the edge of, or inside.</summary>
            public List<string> On, In;
        }

        static List<Frame> StoryFrames(cSapModel sap, string story)
        {
            var list = new List<Frame>();
            int n = 0; string[] names = Array.Empty<string>();
            sap.FrameObj.GetNameListOnStory(story, ref n, ref names);
            for (int i = 0; i < n; i++)
            {
                var od = eFrameDesignOrientation.Other; sap.FrameObj.GetDesignOrientation(names[i], ref od);
                // od starts as Other, so a frame whose orientation cannot be read is neither beam
                // nor support; columns and braces are supports.
                var f = new Frame { Name = names[i], Beam = od == eFrameDesignOrientation.Beam, Support = od == eFrameDesignOrientation.Column || od == eFrameDesignOrientation.Brace };
                sap.FrameObj.GetPoints(names[i], ref f.I, ref f.J);
                // End coordinates are taken in the Global system so all frames share one
                // coordinate system.
                sap.PointObj.GetCoordCartesian(f.I, ref f.Xi, ref f.Yi, ref f.Zi, "Global");
                sap.PointObj.GetCoordCartesian(f.J, ref f.Xj, ref f.Yj, ref f.Zj, "Global");
                list.Add(f);
            }
            return list;
        }

        /// <summary>A steel beam's own data; null when its section is not steel.</summary>
        static SteelBeam ReadBeam(cSapModel sap, string name, Frame f)
        {
            string sec = "", auto = "", mat = "";
            sap.FrameObj.GetSection(name, ref sec, ref auto);
            // Floor beams are I sections; the section gives the material, its depth and flanges.
            string file = "", note = "", guid = ""; int color = 0;
            double t3 = 0, t2 = 0, tf = 0, tw = 0, t2b = 0, tfb = 0;
            if (sap.PropFrame.GetISection(sec, ref file, ref mat, ref t3, ref t2, ref tf, ref tw, ref t2b, ref tfb, ref color, ref note, ref guid) != 0) return null;
            eMatType mt = eMatType.Concrete; int sym = 0;
            // mt starts as Concrete so a failed read cannot pass as steel; only a steel material
            // is kept.
            if (sap.PropMaterial.GetTypeOAPI(mat, ref mt, ref sym) != 0 || mt != eMatType.Steel) return null;
            string label = "", story = "";
            sap.FrameObj.GetLabelFromName(name, ref label, ref story);
            var b = new SteelBeam
            {
                Name = name, Label = label, Story = story, Section = sec, Material = mat,
                Xi = f.Xi, Yi = f.Yi, Zi = f.Zi, Xj = f.Xj, Yj = f.Yj, Zj = f.Zj,
                LengthMm = Math.Sqrt(Sq(f.Xj - f.Xi) + Sq(f.Yj - f.Yi) + Sq(f.Zj - f.Zi)),
            };
            double area = 0, as2 = 0, as3 = 0, tor = 0, i22 = 0, i33 = 0, s22 = 0, s33 = 0, z22 = 0, z33 = 0, r22 = 0, r33 = 0;
            sap.PropFrame.GetSectProps(sec, ref area, ref as2, ref as3, ref tor, ref i22, ref i33, ref s22, ref s33, ref z22, ref z33, ref r22, ref r33);
            // Only area, I33 and the shear area As2 are kept from the section properties.
            b.AreaMm2 = area; b.I33 = i33; b.ShearAreaMm2 = as2;
            // The centroid above the bottom, from the flanges and the web.
            b.ShapeType = "I"; b.DepthMm = t3;
            // Each part's area is weighted by the height of its own centroid: top flange at t3 −
            // tf/2, bottom flange at tfb/2, web at tfb + hw/2. For t3 = 300, tf = tfb = 10, tw =
            // 6, a 150 top and 200 bottom flange, the areas 1500, 2000 and 1680 give 704500 / 5180
            // ≈ 136 mm above the bottom. With zero depth or zero total area the centroid is left
            // unset.
            double aT = t2 * tf, aB = t2b * tfb, hw = t3 - tf - tfb, aW = tw * hw;
            if (t3 > 0 && aT + aB + aW > 0) b.CentroidMm = (aT * (t3 - tf / 2) + aB * tfb / 2 + aW * (tfb + hw / 2)) / (aT + aB + aW);
            double e = 0, u = 0, a = 0, g = 0, w = 0, mass = 0;
            // Modulus and weight per volume are read at temperature 0, in N and mm.
            sap.PropMaterial.GetMPIsotropic(mat, ref e, ref u, ref a, ref g, 0);
            sap.PropMaterial.GetWeightAndMass(mat, ref w, ref mass, 0);
            b.ModelEMpa = e; b.SteelWeightPerVolume = w;
            bool[] ri = Array.Empty<bool>(), rj = Array.Empty<bool>(); double[] si = Array.Empty<double>(), sj = Array.Empty<double>();
            // Index 5 is the M3 release.
            if (sap.FrameObj.GetReleases(name, ref ri, ref rj, ref si, ref sj) == 0 && ri.Length > 5 && rj.Length > 5) { b.ReleasedI = ri[5]; b.ReleasedJ = rj[5]; }
            bool autoOffset = false; double l1 = 0, l2 = 0, rz = 0;
            // The rigid lengths are the end offsets scaled by the rigid zone factor, so a factor
            // of 0.5 on a 200 mm offset gives 100 mm; when the call fails all three keep their
            // defaults.
            if (sap.FrameObj.GetEndLengthOffset(name, ref autoOffset, ref l1, ref l2, ref rz) == 0)
            { b.RigidZoneFactor = rz; b.RigidStartMm = rz * l1; b.RigidEndMm = rz * l2; }
            // The design procedure code is stored as the raw integer returned.
            int proc = 0; sap.FrameObj.GetDesignProcedure(name, ref proc); b.DesignProcedure = proc;
            return b;
        }

        /// <summary>Panels whose edge the frame lies on, and panels it runs inside.</summary>
        static (List<string> On, List<string> In) Place(Frame b, List<FloorPanel> panels)
        {
            var on = new List<string>(); var inside = new List<string>();
            // Only the beam's plan midpoint is tested for lying inside a panel, so its ends may
            // sit on that panel's boundary.
            double mx = (b.Xi + b.Xj) / 2, my = (b.Yi + b.Yj) / 2;
            foreach (var p in panels)
            {
                double[] U = p.CornersX.ToArray(), V = p.CornersY.ToArray();
                int n = U.Length;
                // A beam is on an edge when both its ends lie on the line of one edge and its
                // overlap with that edge exceeds Tol; touching an edge at a single point does not
                // count.
                bool edge = Enumerable.Range(0, n).Any(e =>
                    Geometry.OnSegmentLine(b.Xi, b.Yi, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n], Tol)
                    && Geometry.OnSegmentLine(b.Xj, b.Yj, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n], Tol)
                    && Geometry.Overlap(b.Xi, b.Yi, b.Xj, b.Yj, U[e], V[e], U[(e + 1) % n], V[(e + 1) % n]) > Tol);
                // On and inside are exclusive per panel: a beam on an edge of a panel is not
                // tested as inside it, and a midpoint on the boundary makes it neither.
                if (edge) on.Add(p.Name);
                else if (Inside(mx, my, U, V) && !Geometry.OnBoundary(mx, my, U, V, Tol)) inside.Add(p.Name);
            }
            return (on, inside);
        }

        /// <summary>Beams framing into it, supports along it, the cantilever end, the nearest parallel
        /// beams beside it and the slab edge where there is none.</summary>
        static void Relate(SteelBeam b, List<SteelBeam> beams, List<Frame> frames, List<FloorPanel> panels)
        {
            // Plan length only; a vertical or zero-length frame returns here with no relations,
            // which also guards the division below.
            double dx = b.Xj - b.Xi, dy = b.Yj - b.Yi, len = Math.Sqrt(dx * dx + dy * dy);
            if (!(len > Tol)) return;
            double ux = dx / len, uy = dy / len;
            // Station along the beam of a point lying on its line between its ends, or null.
            double? Along(double x, double y, double z)
            {
                // A point counts only at the beam's mean elevation within Tol, on its line, and
                // more than Tol inside both ends, so frames meeting the beam exactly at an end
                // give no station.
                if (Math.Abs(z - (b.Zi + b.Zj) / 2) > Tol || !Geometry.OnSegmentLine(x, y, b.Xi, b.Yi, b.Xj, b.Yj, Tol)) return null;
                double s = (x - b.Xi) * ux + (y - b.Yi) * uy;
                return s > Tol && s < len - Tol ? s : (double?)null;
            }
            foreach (var o in beams.Where(o => o != b))
                if (Along(o.Xi, o.Yi, o.Zi) != null || Along(o.Xj, o.Yj, o.Zj) != null) b.CarriedBeams.Add(o.Name);
            foreach (var f in frames.Where(f => f.Support))
            {
                double? s = Along(f.Xi, f.Yi, f.Zi) ?? Along(f.Xj, f.Yj, f.Zj);
                if (s != null && !b.InteriorSupportsMm.Any(v => Math.Abs(v - s.Value) <= Tol)) b.InteriorSupportsMm.Add(s.Value);
            }
            b.InteriorSupportsMm.Sort();
            // An end that meets no other frame is free: with the other end held, a cantilever.
            bool Free(double x, double y, double z) => !frames.Any(f => f.Name != b.Name &&
                (Near(f.Xi, f.Yi, f.Zi, x, y, z) || Near(f.Xj, f.Yj, f.Zj, x, y, z)
                 || (f.Beam && Math.Abs(z - (f.Zi + f.Zj) / 2) <= Tol && Geometry.OnSegmentLine(x, y, f.Xi, f.Yi, f.Xj, f.Yj, Tol)
                     && Geometry.Overlap(x, y, x, y, f.Xi, f.Yi, f.Xj, f.Yj) >= 0)));
            // An end is free when no other frame has an end within Tol on each axis and no beam at
            // that level passes through it. Exactly one free end makes a cantilever rooted at the
            // held end, so a free J end gives RootAtStart true; both free or both held leaves
            // Cantilever unset.
            bool freeI = Free(b.Xi, b.Yi, b.Zi), freeJ = Free(b.Xj, b.Yj, b.Zj);
            if (freeI != freeJ) { b.Cantilever = true; b.RootAtStart = freeJ; }

            // The beam's own panels; only beams sharing one of them are candidate neighbours.
            var mine = new HashSet<string>(b.PanelsOn.Concat(b.PanelsIn), StringComparer.Ordinal);
            double mx = (b.Xi + b.Xj) / 2, my = (b.Yi + b.Yj) / 2;
            // Any beam of the slab beside it counts, of whatever material.
            foreach (var o in frames.Where(o => o.Beam && o.Name != b.Name && o.On.Concat(o.In).Any(mine.Contains)))
            {
                double ox = o.Xj - o.Xi, oy = o.Yj - o.Yi, ol = Math.Sqrt(ox * ox + oy * oy);
                // |ux·oy − uy·ox| / ol is the sine of the angle between the two beams, so beams
                // more than about 2.9 degrees off parallel are skipped, as are those whose
                // projections overlap by Tol or less.
                if (!(ol > Tol) || Math.Abs(ux * oy - uy * ox) / ol > 0.05
                    || Geometry.Overlap(o.Xi, o.Yi, o.Xj, o.Yj, b.Xi, b.Yi, b.Xj, b.Yj) <= Tol) continue;
                // Centre-to-centre distance, positive to the left of the I→J direction.
                double d = (o.Xi + o.Xj - 2 * mx) / 2 * -uy + (o.Yi + o.Yj - 2 * my) / 2 * ux;
                // For a beam running along +X, (−uy, ux) is (0, 1), so a parallel beam whose
                // midpoint is 2000 mm higher in Y gives d = 2000 and becomes the left neighbour
                // unless a nearer one is found; each side keeps the smallest distance and its
                // frame name.
                if (d > Tol && (b.NeighbourLeft == null || d < b.NeighbourLeft)) { b.NeighbourLeft = d; b.NeighbourLeftName = o.Name; }
                if (d < -Tol && (b.NeighbourRight == null || -d < b.NeighbourRight)) { b.NeighbourRight = -d; b.NeighbourRightName = o.Name; }
            }
            // Where a side has no neighbour, the slab's reach on that side is measured from the
            // beam's midpoint along the unit normal, over the beam's own panels only.
            var around = panels.Where(p => mine.Contains(p.Name)).ToList();
            if (b.NeighbourLeft == null) b.FreeEdgeLeft = EdgeDistance(mx, my, -uy, ux, around);
            if (b.NeighbourRight == null) b.FreeEdgeRight = EdgeDistance(mx, my, uy, -ux, around);
        }

        /// <summary>How far the slab reaches from the point in the direction given; 0 when it does not.</summary>
        static double EdgeDistance(double x, double y, double nx, double ny, List<FloorPanel> panels)
        {
            double best = 0;
            foreach (var p in panels)
            {
                double[] U = p.CornersX.ToArray(), V = p.CornersY.ToArray();
                int n = U.Length;
                // The direction has unit length, so a panel counts only if the point one
                // millimetre along it lies inside, which skips panels on the other side of the
                // beam.
                if (!Inside(x + nx, y + ny, U, V)) continue;
                double far = double.MaxValue;
                for (int e = 0; e < n; e++)
                {
                    double ax = U[e], ay = V[e], ex = U[(e + 1) % n] - ax, ey = V[(e + 1) % n] - ay;
                    // An edge parallel to the direction has no crossing.
                    double den = nx * ey - ny * ex;
                    if (Math.Abs(den) < 1e-12) continue;
                    // Solving point + t·n = edge start + s·edge by cross products: t is the
                    // distance in millimetres along the direction, s the fraction along the edge.
                    // Crossings within the first millimetre are ignored.
                    double t = ((ax - x) * ey - (ay - y) * ex) / den, s = ((ax - x) * ny - (ay - y) * nx) / den;
                    if (t > 1 && s >= 0 && s <= 1) far = Math.Min(far, t);
                }
                // Each panel contributes its nearest crossing and the largest over all panels is
                // kept; with no panel on that side the result stays 0.
                if (far < double.MaxValue) best = Math.Max(best, far);
            }
            return best;
        }

        static void ReadShoring(cSapModel sap, BeamHarvest h)
        {
            // The first table in CompositeTables that returns any rows is used and later ones are
            // not read, even if that table holds no row for these beams.
            foreach (string key in CompositeTables)
            {
                var rows = Table.Read(sap, key);
                if (rows.Count == 0) continue;
                h.CompositeTable = key;
                var byName = h.Beams.ToDictionary(b => b.Name, StringComparer.Ordinal);
                foreach (var r in rows)
                    if (byName.TryGetValue(r.Get("UniqueName"), out var b) && r.Get("Shored").Length > 0) b.ShoredInEtabs = r.Get("Shored");
                return;
            }
        }

        /// <summary>
        /// Any class other than Dead, SuperDead and Live is written as S.
        /// </summary>
        static string ClassText(BeamLoadClass c) => c == BeamLoadClass.Dead ? "D" : c == BeamLoadClass.SuperDead ? "SD" : c == BeamLoadClass.Live ? "L" : "S";

        /// <summary>
        /// The pattern type arrives as an integer matched against PanelLoadPattern values; any
        /// other type returns null and the pattern goes to PatternsNotUsed.
        /// </summary>
        static BeamLoadClass? ClassOf(int patternType)
        {
            switch (patternType)
            {
                case PanelLoadPattern.Dead: return BeamLoadClass.Dead;
                case PanelLoadPattern.SuperDead: return BeamLoadClass.SuperDead;
                case PanelLoadPattern.Live: case PanelLoadPattern.ReduceLive: case PanelLoadPattern.RoofLive: return BeamLoadClass.Live;
                case PanelLoadPattern.Snow: return BeamLoadClass.Snow;
                default: return null;
            }
        }

        static void ReadResults(cSapModel sap, BeamHarvest h, Dictionary<SteelBeam, (string I, string J)> ends)
        {
            // For each gravity pattern, the linear static case that applies it alone, preferring
            // the case of the same name; its results are divided by the case's scale factor.
            int np = 0; string[] pats = Array.Empty<string>();
            sap.LoadPatterns.GetNameList(ref np, ref pats);
            int nc = 0; string[] cases = Array.Empty<string>();
            sap.LoadCases.GetNameList(ref nc, ref cases);
            var single = new List<(string Case, string Pattern, double Sf)>();
            for (int i = 0; i < nc; i++)
            {
                int nl = 0; string[] lt = Array.Empty<string>(), ln = Array.Empty<string>(); double[] sf = Array.Empty<double>();
                // A case qualifies when the static linear call succeeds and it applies exactly one
                // load, of type Load, with a nonzero scale; other cases are passed over.
                if (sap.LoadCases.StaticLinear.GetLoads(cases[i], ref nl, ref lt, ref ln, ref sf) == 0 && nl == 1 && lt[0] == "Load" && sf[0] != 0)
                    single.Add((cases[i], ln[0], sf[0]));
            }
            var used = new List<(string Case, BeamLoadClass Class, double Factor)>();
            for (int i = 0; i < np; i++)
            {
                var t = eLoadPatternType.Other;
                sap.LoadPatterns.GetLoadType(pats[i], ref t);
                var cls = ClassOf((int)t);
                // Among qualifying cases for this pattern, one named like the pattern comes first;
                // otherwise the first in the model's case order is taken.
                var c = single.Where(s => s.Pattern == pats[i]).OrderBy(s => s.Case == pats[i] ? 0 : 1).Select(s => ((string, string, double)?)s).FirstOrDefault();
                if (cls == null || c == null) { h.PatternsNotUsed.Add(pats[i]); continue; }
                // A case applying a dead pattern at scale 1.25 gets factor 0.8, so its results are
                // brought back to one times the pattern, and CasesUsed shows its name followed by
                // "→ D × 0.8".
                used.Add((c.Value.Item1, cls.Value, 1 / c.Value.Item3));
                h.CasesUsed.Add(c.Value.Item1 + " → " + ClassText(cls.Value) + (c.Value.Item3 == 1 ? "" : " × " + (1 / c.Value.Item3).ToString("0.###", IC)));
            }
            if (used.Count == 0)
            {
                h.ResultsReason = NoCases;
                foreach (var b in h.Beams) b.ResultsReason = NoCases;
                return;
            }
            // Output selection is cleared first so FrameForce and JointDispl return rows only for
            // the chosen cases.
            sap.Results.Setup.DeselectAllCasesAndCombosForOutput();
            foreach (string c in used.Select(u => u.Case).Distinct()) sap.Results.Setup.SetCaseSelectedForOutput(c, true);
            foreach (var b in h.Beams) BeamResults(sap, b, ends[b], used);
            // The harvest-wide reason is set only when every beam lacks results for that reason; a
            // mix of read and unread beams leaves it unset.
            if (h.Beams.Count > 0 && h.Beams.All(b => b.ResultsReason == NotAnalysed)) h.ResultsReason = NotAnalysed;
        }

        static void BeamResults(cSapModel sap, SteelBeam b, (string I, string J) ends, List<(string Case, BeamLoadClass Class, double Factor)> used)
        {
            int n = 0; string[] obj = Array.Empty<string>(), elm = Array.Empty<string>(), lc = Array.Empty<string>(), st = Array.Empty<string>();
            double[] sta = Array.Empty<double>(), esta = Array.Empty<double>(), num = Array.Empty<double>(), p = Array.Empty<double>(), v2 = Array.Empty<double>(),
                v3 = Array.Empty<double>(), t = Array.Empty<double>(), m2 = Array.Empty<double>(), m3 = Array.Empty<double>();
            // A failed call or no rows means the model has no results for this beam, reported as
            // NotAnalysed.
            if (sap.Results.FrameForce(b.Name, eItemTypeElm.ObjectElm, ref n, ref obj, ref sta, ref elm, ref esta, ref lc, ref st, ref num, ref p, ref v2, ref v3, ref t, ref m2, ref m3) != 0 || n == 0)
            { b.ResultsReason = NotAnalysed; return; }
            var parts = new Dictionary<BeamLoadClass, List<(double, MomentDiagram)>>();
            foreach (var u in used)
            {
                var rows = Enumerable.Range(0, n).Where(k => lc[k] == u.Case).ToList();
                // Fewer than two stations for any used case marks the whole beam NotAnalysed and
                // leaves all its classes unset.
                if (rows.Count < 2) { b.ResultsReason = NotAnalysed; return; }
                // Sagging positive; dM3/dx = −V2 along the I→J axis.
                var d = new MomentDiagram(rows.Select(k => sta[k]).ToList(), rows.Select(k => m3[k]).ToList(), rows.Select(k => -v2[k]).ToList());
                // Diagrams are grouped by class with their factors, so two dead patterns with
                // factors 1 and 0.8 end in one dead diagram.
                if (!parts.TryGetValue(u.Class, out var list)) parts[u.Class] = list = new List<(double, MomentDiagram)>();
                list.Add((u.Factor, d));
            }
            try
            {
                // A class with no used case stays null.
                MomentDiagram Sum(BeamLoadClass c) => parts.TryGetValue(c, out var l) ? MomentDiagram.Combine(l.ToArray()) : null;
                b.Dead = Sum(BeamLoadClass.Dead); b.SuperDead = Sum(BeamLoadClass.SuperDead);
                b.Live = Sum(BeamLoadClass.Live); b.Snow = Sum(BeamLoadClass.Snow);
            }
            catch (ArgumentException) { b.ResultsReason = StationsDiffer; return; }
            if (b.Cantilever) RootRotations(sap, b, b.RootAtStart ? ends.I : ends.J, used);
        }

        /// <summary>The root's rotation as the downward slope from the root toward the tip, per class.</summary>
        static void RootRotations(cSapModel sap, SteelBeam b, string root, List<(string Case, BeamLoadClass Class, double Factor)> used)
        {
            int n = 0; string[] obj = Array.Empty<string>(), elm = Array.Empty<string>(), lc = Array.Empty<string>(), st = Array.Empty<string>();
            double[] num = Array.Empty<double>(), u1 = Array.Empty<double>(), u2 = Array.Empty<double>(), u3 = Array.Empty<double>(),
                r1 = Array.Empty<double>(), r2 = Array.Empty<double>(), r3 = Array.Empty<double>();
            // On failure the root rotations keep whatever values they had.
            if (sap.Results.JointDispl(root, eItemTypeElm.ObjectElm, ref n, ref obj, ref elm, ref lc, ref st, ref num, ref u1, ref u2, ref u3, ref r1, ref r2, ref r3) != 0) return;
            double dx = b.Xj - b.Xi, dy = b.Yj - b.Yi, len = Math.Sqrt(dx * dx + dy * dy);
            // The plan direction is turned to run from the root toward the tip.
            if (!b.RootAtStart) { dx = -dx; dy = -dy; }
            for (int k = 0; k < n; k++)
                foreach (var u in used.Where(u => u.Case == lc[k]))
                {
                    double th = u.Factor * (r2[k] * dx - r1[k] * dy) / len;
                    if (u.Class == BeamLoadClass.Dead) b.RootRotationDead += th;
                    else if (u.Class == BeamLoadClass.SuperDead) b.RootRotationSuperDead += th;
                    else if (u.Class == BeamLoadClass.Live) b.RootRotationLive += th;
                    else b.RootRotationSnow += th;
                }
        }

        static bool Inside(double x, double y, double[] U, double[] V)
        {
            bool inside = false;
            // Even-odd ray casting: each edge crossing the horizontal line through y to the right
            // of x flips the result. Edges with both ends on one side of y, horizontal ones
            // included, are skipped before the division; points on the boundary may land either
            // way, which is why Place also tests OnBoundary.
            for (int i = 0, j = U.Length - 1; i < U.Length; j = i++)
                if ((V[i] > y) != (V[j] > y) && x < (U[j] - U[i]) * (y - V[i]) / (V[j] - V[i]) + U[i]) inside = !inside;
            return inside;
        }

        /// <summary>
        /// A per-axis box of half-width Tol, not a spherical distance.
        /// </summary>
        static bool Near(double x1, double y1, double z1, double x2, double y2, double z2) => Math.Abs(x1 - x2) <= Tol && Math.Abs(y1 - y2) <= Tol && Math.Abs(z1 - z2) <= Tol;

        static double Sq(double v) => v * v;
    }
}
