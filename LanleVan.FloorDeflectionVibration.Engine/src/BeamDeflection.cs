/*
 * Computes beam deflection shapes from a sampled moment diagram by integrating the curvature −M/EI
 * twice. Between nodes the moment is taken as linear, or as a cubic Hermite curve when slopes S
 * are given. Particular does the integration from the first node, starting at zero deflection and
 * a chosen rotation. Span then subtracts a piecewise-linear chord through the support values, so
 * deflection is zero at both ends and at each kept interior support. Cantilever integrates from
 * the root, mirroring the diagram when the root is at the end. Shear adds a V/GA term built from
 * moment differences with the same support correction, and SubSpans supplies the support bounds
 * that Span, Shear and callers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    public static class BeamDeflection
    {
        /// <summary>تعداد زیربازه‌های نمونه‌برداری در هر بازهٔ نمودار لنگر.</summary>
        public const int SubPoints = 16;


        /// <summary>تیر دوسرمفصل؛ انتگرال دوگانه منهای خط واصل مقادیر تکیه‌گاه‌ها در هر زیربازه.</summary>
        public static DeflectionShape Span(MomentDiagram m, double ei, IReadOnlyList<double> interiorSupports = null)
        {
            if (m == null) throw new ArgumentNullException("m");
            // The negated test also rejects NaN, not only zero and negative stiffness.
            if (!(ei > 0)) throw new ArgumentOutOfRangeException("ei");
            // Start rotation 0 is enough because a start rotation only adds a straight line θx,
            // which the chord subtraction below removes anyway.
            var p0 = Particular(m.X, m.M, m.S, ei, 0);
            var x = p0.Item1; var w = p0.Item2;
            double x0 = m.X[0];
            // Bounds from SubSpans are distances from X[0], so positions are converted to relative
            // form with x0 before lookup.
            double length = m.X[m.X.Length - 1] - x0;
            List<double> bounds = SubSpans(length, interiorSupports);
            // Particular deflection at each support bound; these are the values the chord must
            // cancel.
            double[] at = bounds.Select(b => At(x, w, x0 + b)).ToArray();
            for (int i = 0; i < w.Length; i++)
            {
                double rel = x[i] - x0;
                // Find the subspan holding this point. A point up to 1e-9 past a bound stays in
                // the left subspan, and the last subspan takes anything beyond its end.
                int seg = 0;
                while (seg < bounds.Count - 2 && rel > bounds[seg + 1] + 1e-9) seg++;
                double a0 = bounds[seg]; double a1 = bounds[seg + 1];
                // Subtract the straight line through the two bound values, which makes w zero at
                // every bound. Example: bounds [0, 3000, 6000] with at = [0, 4, 10]; a point at
                // rel 4500 lies in subspan 1 and loses 4 + 6·1500/3000 = 7.
                w[i] -= at[seg] + (at[seg + 1] - at[seg]) * (rel - a0) / (a1 - a0);
            }
            return new DeflectionShape(x, w);
        }


        /// <summary>بازه‌های انتگرال‌گیری شامل تکیه‌گاه‌های میانی.</summary>
        public static List<double> SubSpans(double length, IReadOnlyList<double> interiorSupports)
        {
            // A support is kept only if it lies more than 1 beyond the last kept bound and more
            // than 1 short of length, so duplicates and points at the ends drop out. Example:
            // length 6000 with supports {3000.5, 0.5, 3000, 5999.5} gives [0, 3000, 6000]; null
            // gives [0, length].
            var bounds = new List<double> { 0 };
            if (interiorSupports != null)
            {
                foreach (double v in interiorSupports.OrderBy(v => v))
                    if (v > bounds[bounds.Count - 1] + 1 && v < length - 1) bounds.Add(v);
            }
            bounds.Add(length);
            return bounds;
        }


        /// <summary>
        /// Linear interpolation in the sampled shape, clamped to the end values outside its range.
        /// At a repeated x the later sample is returned to avoid dividing by a zero step.
        /// </summary>
        private static double At(double[] x, double[] w, double at)
        {
            if (at <= x[0]) return w[0];
            for (int i = 1; i < x.Length; i++)
                if (x[i] >= at)
                    return x[i] - x[i - 1] < 1e-12 ? w[i] : w[i - 1] + (w[i] - w[i - 1]) * (at - x[i - 1]) / (x[i] - x[i - 1]);
            return w[w.Length - 1];
        }


        /// <summary>کنسول با ریشه در ابتدا یا انتها و دوران ریشه θ₀.</summary>
        public static DeflectionShape Cantilever(MomentDiagram m, double ei, bool rootAtStart, double rootRotation)
        {
            if (m == null) throw new ArgumentNullException("m");
            if (!(ei > 0)) throw new ArgumentOutOfRangeException("ei");
            // Root at the start: integrate directly, so deflection is zero there and the slope
            // starts at rootRotation.
            if (rootAtStart)
            {
                var (x, w) = Particular(m.X, m.M, m.S, ei, rootRotation);
                return new DeflectionShape(x, w);
            }
            int n = m.X.Length;
            double length = m.X[n - 1];
            // Reversing the diagram puts the root at x = 0 so Particular can start there. Moment
            // values keep their sign, but slopes are negated because dM/dx flips under reflection.
            double[] mirroredX = new double[n]; double[] mirroredM = new double[n];
            double[] mirroredS = m.S == null ? null : new double[n];
            for (int i = 0; i < n; i++)
            {
                mirroredX[i] = length - m.X[n - 1 - i];
                mirroredM[i] = m.M[n - 1 - i];
                if (mirroredS != null) mirroredS[i] = -m.S[n - 1 - i];
            }
            // rootRotation is passed unchanged into the mirrored frame.
            var p0 = Particular(mirroredX, mirroredM, mirroredS, ei, rootRotation);
            var xA = p0.Item1; var wA = p0.Item2;
            double[] rx = new double[xA.Length]; double[] rw = new double[wA.Length];
            // Mirror the samples back so the returned shape runs in the original direction, with
            // zero deflection at the end root.
            for (int i = 0; i < xA.Length; i++)
            {
                rx[i] = length - xA[xA.Length - 1 - i];
                rw[i] = wA[wA.Length - 1 - i];
            }
            return new DeflectionShape(rx, rw);
        }


        /// <summary>خیز برشی V/GA روی نقاط خیز خمشی؛ بدون سختی برشی مثبت خیز صفر است.</summary>
        public static DeflectionShape Shear(
            DeflectionShape flexure, MomentDiagram m, double gAs,
            double rigidStart, double rigidEnd, IReadOnlyList<double> interiorSupports,
            bool cantilever, bool rootAtStart)
        {
            if (flexure == null) throw new ArgumentNullException("flexure");
            if (m == null) throw new ArgumentNullException("m");
            var x = flexure.X;
            var w = new double[x.Length];
            // Without positive shear stiffness (NaN included) the result is all zeros on the
            // flexure grid.
            if (!(gAs > 0)) return new DeflectionShape(x, w);
            double x0 = m.X[0];
            double full = m.X[m.X.Length - 1];
            // Rigid zones at each end are excluded, so shear deflection accumulates only between
            // e0 and e1; negative zone lengths count as zero.
            double e0 = x0 + Math.Max(0, rigidStart);
            double e1 = full - Math.Max(0, rigidEnd);
            // Rigid zones that meet or overlap leave no flexible length, so the shear deflection
            // is zero.
            if (e1 <= e0) return new DeflectionShape(x, w);
            double ShearIntegralAt(double pos) => ShearIntegral(m, e0, e1, pos);
            // کنسول با ریشه در انتها: خیز برشی در ریشه صفر می‌شود.
            double u0 = cantilever && !rootAtStart ? ShearIntegralAt(full) : 0;
            // Each point gets the integral of V from e0 up to min(x, e1), divided by GA. Points
            // before e0 get 0, and points after e1 keep the value at e1.
            for (int i = 0; i < x.Length; i++)
                w[i] = (ShearIntegralAt(x[i]) - u0) / gAs;
            if (cantilever) return new DeflectionShape(x, w);
            // تیر سراسری: خیز برشی در تکیه‌گاه‌ها صفر می‌شود.
            double length = full - x0;
            List<double> bounds = SubSpans(length, interiorSupports);
            // Shear values at the support bounds. Subtracting their chord below pins shear
            // deflection to zero at each support, as Span does for flexure.
            double[] at = bounds.Select(b => ShearIntegralAt(x0 + b) / gAs).ToArray();
            for (int i = 0; i < w.Length; i++)
            {
                double rel = x[i] - x0;
                int seg = 0;
                while (seg < bounds.Count - 2 && rel > bounds[seg + 1] + 1e-9) seg++;
                double a0 = bounds[seg]; double a1 = bounds[seg + 1];
                w[i] -= at[seg] + (at[seg + 1] - at[seg]) * (rel - a0) / (a1 - a0);
            }
            return new DeflectionShape(x, w);
        }


        /// <summary>انتگرال برش V=dM/dx از from تا min(at, to) روی منحنی مکعبی لنگر.</summary>
        public static double ShearIntegral(MomentDiagram m, double from, double to, double at)
        {
            // Because V = dM/dx, the integral on each segment is the moment difference between its
            // clipped ends, read from OnSegment. Zero-length segments are skipped, so a step in M
            // at a repeated x adds nothing. Example: M rising linearly 0→10 over 0..1000, from 0
            // with at 500, gives 5.
            double[] x = m.X;
            double hi = Math.Min(at, to);
            double integral = 0;
            for (int i = 0; i + 1 < x.Length; i++)
            {
                double hLeft = x[i + 1] - x[i];
                if (hLeft <= 1e-9) continue;
                double a = Math.Max(x[i], from);
                double b = Math.Min(x[i + 1], hi);
                if (b <= a) continue;
                integral += OnSegment(m, i, b) - OnSegment(m, i, a);
            }
            return integral;
        }


        /// <summary>
        /// Moment at position at on segment i. Without slopes it is linear; otherwise it is the
        /// cubic Hermite curve matching M and S at both nodes, which returns M[i+1] at t = h.
        /// </summary>
        private static double OnSegment(MomentDiagram m, int i, double at)
        {
            double h = m.X[i + 1] - m.X[i];
            double t = at - m.X[i];
            double m0 = m.M[i]; double m1 = m.M[i + 1];
            if (m.S == null) return m0 + (m1 - m0) * t / h;
            double s0 = m.S[i]; double s1 = m.S[i + 1];
            double c2 = (m1 - m0) / h;
            double c3 = (3 * c2 - 2 * s0 - s1) / h;
            double c4 = (s0 + s1 - 2 * c2) / (h * h);
            return m0 + s0 * t + c3 * t * t + c4 * t * t * t;
        }


        /// <summary>لنگر در نقطهٔ at؛ right=true بازهٔ سمت راست گره و در غیر این صورت بازهٔ سمت چپ را برمی‌گزیند.</summary>
        public static double MomentAt(MomentDiagram m, double at, bool right)
        {
            double[] x = m.X;
            double[] M = m.M;
            double[] S = m.S;
            for (int i = 0; i + 1 < x.Length; i++)
            {
                double dx = x[i + 1] - x[i];
                if (dx <= 1e-9) continue;
                // right=true takes [x_i, x_{i+1}) and false takes (x_i, x_{i+1}], each with 1e-9
                // tolerance. At a repeated x where M jumps, the two settings therefore return the
                // values on either side of the jump.
                bool within = right ? at >= x[i] - 1e-9 && at < x[i + 1] - 1e-9 : at > x[i] + 1e-9 && at <= x[i + 1] + 1e-9;
                if (!within) continue;
                double t = at - x[i];
                double m0 = M[i]; double m1 = M[i + 1];
                if (S == null) return m0 + (m1 - m0) * t / dx;
                double s0 = S[i]; double s1 = S[i + 1];
                double c2 = (m1 - m0) / dx;
                double c3 = (3 * c2 - 2 * s0 - s1) / dx;
                double c4 = (s0 + s1 - 2 * c2) / (dx * dx);
                return m0 + s0 * t + c3 * t * t + c4 * t * t * t;
            }
            // When no segment matches, the result is the first moment for at at or before the
            // start, otherwise the last moment. This also covers at equal to the last node with
            // right=true.
            return at <= x[0] ? M[0] : M[M.Length - 1];
        }


        /// <summary>
        /// Integrates w'' = −M/EI segment by segment, starting from w = 0 and slope theta0 at X[0]
        /// and carrying v and theta across nodes. Each segment's moment is m0 + s1 t + s2 t² + s3
        /// t³, which gives the t²/2, t³/6, t⁴/12 and t⁵/20 terms. Each non-zero segment adds
        /// SubPoints samples after X[0], so three distinct nodes yield 1 + 2·16 = 33 points.
        /// </summary>
        private static (double[] X, double[] W) Particular(double[] X, double[] M, double[] S, double ei, double theta0)
        {
            var xs = new List<double>();
            var ws = new List<double>();
            double v = 0;
            double theta = theta0;
            double invEi = 1.0 / ei;
            xs.Add(X[0]);
            ws.Add(0);
            for (int i = 0; i + 1 < X.Length; i++)
            {
                double h = X[i + 1] - X[i];
                // Repeated x values add no samples and leave v and theta unchanged.
                if (h <= 1e-9) continue;
                double m0 = M[i]; double m1 = M[i + 1];
                double m2 = m0, s1, s2, s3;
                if (S != null)
                {
                    double ms0 = S[i]; double ms1 = S[i + 1];
                    double d2 = (m1 - m0) / h;
                    s1 = ms0;
                    s2 = (3 * d2 - 2 * ms0 - ms1) / h;
                    s3 = (ms0 + ms1 - 2 * d2) / (h * h);
                }
                else
                {
                    s1 = (m1 - m0) / h;
                    s2 = 0;
                    s3 = 0;
                }
                for (int k = 1; k <= SubPoints; k++)
                {
                    double t = h * k / SubPoints;
                    xs.Add(X[i] + t);
                    ws.Add(v + theta * t - invEi * (m2 * t * t / 2
                        + s1 * t * t * t / 6
                        + s2 * Math.Pow(t, 4) / 12
                        + s3 * Math.Pow(t, 5) / 20));
                }
                // Carry the end deflection and slope into the next segment, so the curve stays
                // continuous in value and slope across nodes.
                v = v + theta * h - invEi * (m2 * h * h / 2 + s1 * h * h * h / 6 + s2 * Math.Pow(h, 4) / 12 + s3 * Math.Pow(h, 5) / 20);
                theta = theta - invEi * (m2 * h + s1 * h * h / 2 + s2 * h * h * h / 3 + s3 * Math.Pow(h, 4) / 4);
            }
            return (xs.ToArray(), ws.ToArray());
        }
    }
}
