using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Harvest
{
    /// <summary>
    /// هندسهٔ صفحه: بزرگ‌ترین میانبُر و ترازِ کناره‌های تیر با کناره‌های پنل.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// بلندترین پاره‌خطِ درونِ پنل در ترازهای ثابتِ <c>V</c>. هر تراز 0.001 از رئوس فاصله می‌گیرد.
        /// برخوردهای هر تراز با لبه‌ها به ترتیب صعودیِ <c>U</c> جفت‌جفت می‌شوند؛ بلندترین جفت برگزیده می‌شود.
        /// </summary>
        public static (double v, double u0, double u1, int i, int j)? LongestChord(double[] U, double[] V)
        {
            int n = U.Length;
            double vMin = V.Min(), vMax = V.Max();
            // Needs more than 0.002 of V extent, since every level sits 0.001 inside vMin and
            // vMax; a flatter panel has no level strictly inside it and gives null.
            if (vMax - vMin <= 0.002) return null;

            var levels = new List<double>();
            foreach (double v in V)
            {
                // Levels are nudged 0.001 off each vertex and clamped inside the range, so no
                // level passes exactly through a vertex, where a crossing would be counted twice
                // or not at all.
                levels.Add(Math.Max(v - 0.001, vMin + 0.001));
                levels.Add(Math.Min(v + 0.001, vMax - 0.001));
            }
            (double v, double u0, double u1, int i, int j)? best = null;
            foreach (double vq in levels.Distinct())
            {
                var xs = new List<(double u, int edge)>();
                for (int k = 0; k < n; k++)
                {
                    double a = V[k], b = V[(k + 1) % n];
                    // A product of zero or more means both ends are on one side of the level or
                    // one end touches it; such edges give no crossing.
                    if ((a - vq) * (b - vq) >= 0.0) continue;
                    double s = (vq - a) / (b - a);
                    xs.Add((U[k] + s * (U[(k + 1) % n] - U[k]), k));
                }
                // Sorting by U lets consecutive crossings pair into inside spans; this holds for a
                // simple polygon, where each level meets the boundary an even number of times.
                xs.Sort((x, y) => x.u.CompareTo(y.u));
                // Stepping by two pairs entry with exit; an odd leftover crossing is ignored.
                for (int k = 0; k + 1 < xs.Count; k += 2)
                    if (best is null || xs[k + 1].u - xs[k].u > best.Value.u1 - best.Value.u0)
                        best = (vq, xs[k].u, xs[k + 1].u, xs[k].edge, xs[k + 1].edge);
            }
            // The tuple holds the level first, then the two U ends, then the indices of the edges
            // they lie on; null when no level crosses.
            return best;
        }

        /// <summary>
        /// آیا نقطه در فاصلهٔ <c>tol</c> از خطِ گذرنده از a و b است. پاره‌خطِ بی‌طول پذیرفته نمی‌شود.
        /// </summary>
        public static bool OnSegmentLine(double pu, double pv,double au, double av, double bu, double bv, double tol)
        {
            double dx = bu - au, dy = bv - av, n = Math.Sqrt(dx * dx + dy * dy);
            // Below 1e-9 the direction is undefined, so a degenerate segment matches no point.
            if (n < 1e-9) return false;
            return Math.Abs((pu - au) * dy - (pv - av) * dx) / n <= tol;
        }

        /// <summary>
        /// طولِ همپوشانیِ تصویرِ پاره‌خطِ p1p2 بر پاره‌خطِ ab؛ بی‌همپوشانی، منفی است.
        /// </summary>
        public static double Overlap(
            double p1u, double p1v, double p2u, double p2v,
            double au, double av, double bu, double bv)
        {
            double dx = bu - au, dy = bv - av, n = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length ab gives zero, not negative, so it reads as touching rather than
            // disjoint.
            if (n < 1e-9) return 0.0;
            double a = ((p1u - au) * dx + (p1v - av) * dy) / n;
            double b = ((p2u - au) * dx + (p2v - av) * dy) / n;
            // Both projections are clamped to 0..n along ab. Example: ab of length 10, projections
            // 8 and 14 give min(14,10) minus max(8,0) = 2.
            return Math.Min(Math.Max(a, b), n) - Math.Max(Math.Min(a, b), 0.0);
        }

        /// <summary>
        /// True when the point is within tol of any edge, the closing edge from the last vertex
        /// back to the first included.
        /// </summary>
        public static bool OnBoundary(double pu, double pv, double[] U, double[] V, double tol)
        {
            int n = U.Length;
            for (int k = 0; k < n; k++)
            {
                double ax = U[k], ay = V[k];
                double bx = U[(k + 1) % n], by = V[(k + 1) % n];
                double dx = bx - ax, dy = by - ay;
                double len2 = dx * dx + dy * dy;
                // A zero-length edge is measured from its first vertex; otherwise t is clamped to
                // 0..1 so the nearest point stays on the edge, not its extension.
                double t = len2 < 1e-12 ? 0.0
                    : Math.Max(0.0, Math.Min(1.0, ((pu - ax) * dx + (pv - ay) * dy) / len2));
                double ex = ax + t * dx - pu, ey = ay + t * dy - pv;
                if (Math.Sqrt(ex * ex + ey * ey) <= tol) return true;
            }
            return false;
        }
    }
}
