using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    /// <summary>Section moment M(x) and, optionally, slope dM/dx at stations along one member.
    /// Unit-agnostic. Built from a uniform load with end moments (Uniform) or by superposition
    /// of diagrams on the same stations (Combine).</summary>
    public sealed class MomentDiagram
    {
        public MomentDiagram(IReadOnlyList<double> x, IReadOnlyList<double> m, IReadOnlyList<double> slope = null)
        {
            if (x == null) throw new ArgumentNullException(nameof(x));
            if (m == null) throw new ArgumentNullException(nameof(m));
            if (x.Count < 2 || m.Count != x.Count || (slope != null && slope.Count != x.Count))
                throw new ArgumentException("stations, moments and slopes must match (at least two)");
            // The 1e-9 tolerance lets stations that are equal or that drift by rounding pass.
            for (int i = 1; i < x.Count; i++)
                if (x[i] < x[i - 1] - 1e-9) throw new ArgumentException("stations must not decrease");
            X = x.ToArray();
            M = m.ToArray();
            S = slope?.ToArray();
        }

        /// <summary>Stations along the member axis.</summary>
        public double[] X { get; }
        /// <summary>Moment at each station.</summary>
        public double[] M { get; }
        /// <summary>Slope dM/dx at each station, or null.</summary>
        public double[] S { get; }

        /// <summary>
        /// This keeps the same stations and slope presence, so the result can be combined with its
        /// source.
        /// </summary>
        public MomentDiagram ZeroLike() => new MomentDiagram(X, new double[X.Length], S == null ? null : new double[X.Length]);

        /// <summary>Sum of factor * diagram; the slope is kept only when every part has one.</summary>
        public static MomentDiagram Combine(params (double Factor, MomentDiagram Diagram)[] parts)
        {
            if (parts == null || parts.Length == 0) throw new ArgumentException("nothing to combine");
            var x = parts[0].Diagram.X;
            foreach (var part in parts)
            {
                var diagram = part.Diagram;
                // Stations only need to match within 1e-6. The first part's stations are the ones
                // kept.
                if (diagram.X.Length != x.Length || diagram.X.Where((v, i) => Math.Abs(v - x[i]) > 1e-6).Any())
                    throw new ArgumentException("diagrams on different stations");
            }
            // If a single part lacks a slope, the slope is dropped for the whole sum.
            bool withSlope = parts.All(p => p.Diagram.S != null);
            var m = new double[x.Length];
            var s = withSlope ? new double[x.Length] : null;
            foreach (var part in parts)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    m[i] += part.Factor * part.Diagram.M[i];
                    if (s != null) s[i] += part.Factor * part.Diagram.S[i];
                }
            }
            return new MomentDiagram(x, m, s);
        }

        /// <summary>Uniform load w over a span of the given length with end moments mA and mB,
        /// sampled at n + 1 evenly spaced stations.</summary>
        public static MomentDiagram Uniform(double w, double length, int n, double mA = 0, double mB = 0)
        {
            var x = new double[n + 1];
            var m = new double[n + 1];
            var s = new double[n + 1];
            for (int k = 0; k <= n; k++)
            {
                // n must be at least 1. n = 0 yields NaN stations, and the constructor then
                // rejects the single station.
                double xk = length * k / n;
                x[k] = xk;
                // Hogging end moments enter here with their sign as given. Uniform passes mA and
                // mB straight in, so the caller picks the sign convention.
                m[k] = w * xk * (length - xk) / 2.0 + mA * (1.0 - xk / length) + mB * xk / length;
                s[k] = w * (length / 2.0 - xk) + (mB - mA) / length;
            }
            return new MomentDiagram(x, m, s);
        }
    }

    /// <summary>Deflection at stations along a member.</summary>
    public sealed class DeflectionShape
    {
        public DeflectionShape(double[] x, double[] w) { X = x; W = w; }

        /// <summary>Stations along the member axis.</summary>
        public double[] X { get; }
        /// <summary>Deflection at each station (same length as X).</summary>
        public double[] W { get; }
        /// <summary>
        /// Negative (upward) deflections report 0, while AtMax still returns the station of the
        /// largest value even when it is negative.
        /// </summary>
        public double Max => Math.Max(0, W.Max());
        public double AtMax
        {
            get { int i = 0; for (int k = 1; k < W.Length; k++) if (W[k] > W[i]) i = k; return X[i]; }
        }
        public DeflectionShape Scale(double f)
        {
            var w = new double[W.Length];
            for (int i = 0; i < W.Length; i++) w[i] = W[i] * f;
            return new DeflectionShape(X, w);
        }
        public static DeflectionShape Sum(params DeflectionShape[] shapes)
        {
            if (shapes == null || shapes.Length == 0) throw new ArgumentException("nothing to add");
            var w = new double[shapes[0].W.Length];
            foreach (var s in shapes)
            {
                if (s.W.Length != w.Length) throw new ArgumentException("shapes on different points");
                for (int i = 0; i < w.Length; i++) w[i] += s.W[i];
            }
            // Only the lengths of W are compared, and the stations are taken from the first shape.
            return new DeflectionShape(shapes[0].X, w);
        }
    }
}
