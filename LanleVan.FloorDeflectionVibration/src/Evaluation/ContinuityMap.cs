using System;
using System.Collections.Generic;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// The model's own statement of which panels run together. For every
    /// FloorPanel it holds the panel running on through each end, so a line of spans
    /// takes one support condition instead of every segment being asked as if it stood
    /// alone. Two signals decide who continues whom. The segment must share a support
    /// beam with the other one at its start or end, and the two must run the same way.
    /// Two segments register when they run the same way over half the narrower one.
    /// </summary>
    public sealed class ContinuityMap
    {
        /// <summary>Parallel-test tolerance, 5 degrees.</summary>
        public const double ParallelToleranceDeg = 5.0;

        /// <summary>Minimum overlap across the run, as a fraction.</summary>
        public const double MinOverlap = 0.50;

        /// <summary>
        /// Each panel's chosen neighbour beyond its start; after Build, only mutual links that
        /// ended in a line of two or more panels survive here.
        /// </summary>
        private readonly Dictionary<FloorPanel, FloorPanel> _start = new Dictionary<FloorPanel, FloorPanel>();
        private readonly Dictionary<FloorPanel, FloorPanel> _end = new Dictionary<FloorPanel, FloorPanel>();
        /// <summary>
        /// For each panel in a line: the line itself and how many panels come before it along the
        /// line.
        /// </summary>
        private readonly Dictionary<FloorPanel, (IReadOnlyList<FloorPanel> line, int before)> _lineOf =
            new Dictionary<FloorPanel, (IReadOnlyList<FloorPanel>, int)>();
        private readonly List<IReadOnlyList<FloorPanel>> _lines = new List<IReadOnlyList<FloorPanel>>();

        /// <summary>The panels the model runs on as one line, in order along it.</summary>
        public IReadOnlyList<IReadOnlyList<FloorPanel>> Lines => _lines;

        public FloorPanel NeighbourAtStart(FloorPanel p) => _start.TryGetValue(p, out var n) ? n : null;
        public FloorPanel NeighbourAtEnd(FloorPanel p) => _end.TryGetValue(p, out var n) ? n : null;

        public (IReadOnlyList<FloorPanel> line, int before)? LineOf(FloorPanel p) =>
            _lineOf.TryGetValue(p, out var l) ? l : (((IReadOnlyList<FloorPanel>, int)?)null);

        public static ContinuityMap Build(IEnumerable<FloorPanel> panels)
        {
            var map = new ContinuityMap();
            // Panels without a four-value span line, or with fewer than three corners or
            // mismatched corner lists, take no part. A zero-length span gives NaN direction and is
            // dropped too.
            var spans = panels.Where(p => p.SpanLine != null && p.SpanLine.Length == 4
                                       && p.CornersX.Count >= 3 && p.CornersX.Count == p.CornersY.Count)
                           .Select(p => new PanelSpan(p)).Where(g => !double.IsNaN(g.Ux)).ToList();
            // Parallel test compares |cos| of the angle between unit directions; cos 5° ≈ 0.9962,
            // so anything lower is rejected. Opposite directions pass, since the absolute value is
            // taken.
            double cosTol = Math.Cos(ParallelToleranceDeg * Math.PI / 180.0);

            // Each panel first names the best candidate beyond each of its ends.
            foreach (var g in spans)
            {
                // Outward sign -1 means the candidate's midpoint must lie behind the start point
                // along this span's direction.
                map._start[g.P] = FindNeighbour(spans, cosTol, g, g.Start, g.Ax, g.Ay, -1);
                map._end[g.P] = FindNeighbour(spans, cosTol, g, g.End, g.Bx, g.By, +1);
            }

            // Only a pair that names each other is a link; a one-sided choice is dropped.
            var links = new Dictionary<FloorPanel, List<FloorPanel>>();
            foreach (var g in spans) links[g.P] = new List<FloorPanel>();
            // A link needs both sides to pick each other. If A's end picks B but B picks C at both
            // ends, A-B is not kept.
            foreach (var g in spans)
                foreach (var m in new[] { map._start[g.P], map._end[g.P] })
                    if (m != null && (map._start[m] == g.P || map._end[m] == g.P)
                        && !links[g.P].Contains(m))
                        links[g.P].Add(m);
            // Clear one-sided choices so the neighbour lookups agree with the mutual links.
            foreach (var g in spans)
            {
                var s = map._start[g.P];
                if (s != null && !links[g.P].Contains(s)) map._start[g.P] = null;
                var e = map._end[g.P];
                if (e != null && !links[g.P].Contains(e)) map._end[g.P] = null;
            }

            var seen = new HashSet<FloorPanel>();
            // Walks start only at line ends, panels with exactly one link. A closed ring, where
            // every panel has two links, is never walked and yields no line.
            foreach (var g in spans.Where(x => links[x.P].Count == 1))
            {
                if (seen.Contains(g.P)) continue;
                var run = new List<FloorPanel> { g.P };
                seen.Add(g.P);
                var cur = g.P;
                FloorPanel prev = null;
                while (true)
                {
                    // Step to the link that is not the panel just left. Each panel has at most two
                    // links, one per end.
                    var next = links[cur].FirstOrDefault(n => n != prev);
                    // Stopping on an already seen panel keeps a walk from looping or re-entering
                    // another line.
                    if (next == null || seen.Contains(next)) break;
                    run.Add(next);
                    seen.Add(next);
                    prev = cur;
                    cur = next;
                }

                if (run.Count < 2) continue; // a lone panel is not a line
                map._lines.Add(run);
                // Index i is the count of panels before this one, counted from the end the walk
                // began at.
                for (int i = 0; i < run.Count; i++) map._lineOf[run[i]] = (run, i);
            }

            // A panel that ended up in no line keeps no neighbour at either end.
            foreach (var g in spans.Where(x => !map._lineOf.ContainsKey(x.P)))
            {
                // Mutual links that never joined a line are cleared so neighbour lookups and
                // LineOf agree.
                map._start[g.P] = null;
                map._end[g.P] = null;
            }

            return map;
        }

        /// <summary>
        /// The panel running on through one end, or null. The candidate is on the same
        /// story, parallel within the tolerance, shares a support beam with this end, lies
        /// beyond it along the span direction, and overlaps it across the run by at least
        /// the minimum fraction of the narrower segment. Of several, the one with
        /// the largest overlap fraction wins.
        /// </summary>
        /// <param name="sup">The support set at this end.</param>
        /// <param name="px">The end point of the span line being tested, from which the
        /// candidate's offset is measured.</param>
        /// <param name="outward">-1 when the candidate must lie before the start, +1 for the end.</param>
        private static FloorPanel FindNeighbour(List<PanelSpan> spans, double cosTol, PanelSpan g, HashSet<string> sup, double px, double py, int outward)
        {
            if (sup.Count == 0) return null;
            // The normal to the span direction. Overlap is measured across the run, along this
            // normal.
            double nx = -g.Uy, ny = g.Ux;
            var across = g.Across(nx, ny);

            FloorPanel best = null;
            double bestOverlap = -1.0;
            foreach (var o in spans)
            {
                if (ReferenceEquals(o, g) || !string.Equals(o.P.Story, g.P.Story, StringComparison.Ordinal)) continue;
                // The absolute dot product lets a candidate drawn in the opposite direction still
                // count as parallel.
                if (Math.Abs(g.Ux * o.Ux + g.Uy * o.Uy) < cosTol) continue;
                // The shared beam may be at either end of the candidate, because its start and end
                // follow its own drawing direction.
                if (!sup.Overlaps(o.Start) && !sup.Overlaps(o.End)) continue;
                // Signed distance of the candidate's midpoint past this end, along the span
                // direction; positive means outward.
                double offset = ((o.Mx - px) * g.Ux + (o.My - py) * g.Uy) * outward;
                if (!(offset > 0)) continue; // not on this side of the shared end
                var oa = o.Across(nx, ny);
                double ov = Math.Min(across.hi, oa.hi) - Math.Max(across.lo, oa.lo);
                double need = Math.Min(across.hi - across.lo, oa.hi - oa.lo);
                // For widths 4 and 3 overlapping by 2: need = 3, 2 ≥ 1.5 passes, frac ≈ 0.67. A
                // zero-width projection is rejected.
                if (!(need > 0) || ov < MinOverlap * need) continue;
                double frac = ov / need;
                // Strict greater-than keeps the first of equal candidates in panel order.
                if (frac > bestOverlap) { bestOverlap = frac; best = o.P; }
            }

            return best;
        }

        private sealed class PanelSpan
        {
            public FloorPanel P;
            public double Ax, Ay, Bx, By, Ux, Uy, Mx, My;
            public HashSet<string> Start, End;

            public PanelSpan(FloorPanel p)
            {
                P = p;
                var l = p.SpanLine;
                Ax = l[0]; Ay = l[1]; Bx = l[2]; By = l[3];
                // A zero length makes the direction NaN, which Build filters out.
                double ln = Math.Sqrt((Bx - Ax) * (Bx - Ax) + (By - Ay) * (By - Ay));
                Ux = (Bx - Ax) / ln; Uy = (By - Ay) / ln;
                Mx = (Ax + Bx) / 2.0; My = (Ay + By) / 2.0;
                Start = new HashSet<string>(p.SupportBeamsStart, StringComparer.Ordinal);
                End = new HashSet<string>(p.SupportBeamsEnd, StringComparer.Ordinal);
            }

            public (double lo, double hi) Across(double tx, double ty)
            {
                // Projected extent of all corners onto (tx, ty). With no corners it would come
                // back inverted, but Build requires at least three.
                double lo = double.MaxValue, hi = double.MinValue;
                for (int k = 0; k < P.CornersX.Count; k++)
                {
                    double t = P.CornersX[k] * tx + P.CornersY[k] * ty;
                    lo = Math.Min(lo, t);
                    hi = Math.Max(hi, t);
                }

                return (lo, hi);
            }
        }
    }
}
