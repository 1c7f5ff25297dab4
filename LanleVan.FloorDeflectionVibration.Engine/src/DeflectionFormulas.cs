using System;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    /// <summary>Moments of one span: simple-span moment M0, support (hogging) moments and the
    /// midspan moment.</summary>
    public readonly struct SpanMoments
    {
        public SpanMoments(double m0, double left, double right, double mid)
        {
            M0 = m0;
            HogLeft = left;
            HogRight = right;
            Mid = mid;
        }

        public double M0 { get; }
        public double HogLeft { get; }
        public double HogRight { get; }
        public double Mid { get; }

        /// <summary>Moments for a uniform load w over one span, by support condition.
        /// Unit-agnostic.</summary>
        public static SpanMoments Uniform(double w, double span, Continuity c)
        {
            if (w < 0 || !(span > 0)) throw new ArgumentOutOfRangeException(nameof(span));
            double m0 = w * span * span / 8.0;
            switch (c)
            {
                case Continuity.SimplySupported: return new SpanMoments(m0, 0, 0, m0);
                case Continuity.OneEndContinuous:
                    // For a propped span (w l^2 / 8) the hogging moment happens to equal M0.
                    double hogOne = w * span * span / 8.0; // at the fixed end
                    // The midspan moment is taken as M0 less half the end moment, so it equals M0
                    // / 2 here.
                    return new SpanMoments(m0, 0, hogOne, m0 - hogOne / 2.0);
                case Continuity.BothEndsContinuous:
                    double hog = w * span * span / 12.0;
                    return new SpanMoments(m0, hog, hog, m0 - hog);
                // For a cantilever only the root moment w l^2 / 2 matters; M0 is returned but is
                // not the governing value.
                case Continuity.Cantilever: return new SpanMoments(m0, 0, w * span * span / 2.0, 0);
                default: throw new ArgumentOutOfRangeException(nameof(c));
            }
        }
    }

    /// <summary>Elastic deflections from span moments.</summary>
    public static class ElasticDeflection
    {
        /// <param name="m0">simple-span midspan moment under the load.</param>
        public static double Midspan(double m0, double hogLeft, double hogRight, double span, double e, double i)
        {
            if (!(e > 0 && i > 0) || !(span > 0)) throw new ArgumentOutOfRangeException(nameof(i));
            // The 5 M0 - 3(sum of end hogs) form is exact for a uniform load with end moments. For
            // a fixed-fixed span it gives (5/8 - 3/6) w l^4 / 48EI = w l^4 / 384EI.
            return (5.0 * m0 - 3.0 * (hogLeft + hogRight)) * span * span / (48.0 * e * i);
        }

        /// <param name="supportMoment">M at the fixed support.</param>
        public static double CantileverTip(double supportMoment, double span, double e, double i)
        {
            if (!(e > 0 && i > 0) || !(span > 0)) throw new ArgumentOutOfRangeException(nameof(i));
            // This form is exact for the tip of a uniformly loaded cantilever, since M l^2 / 4EI =
            // w l^4 / 8EI.
            return supportMoment * span * span / (4.0 * e * i);
        }

        public static double ForMember(Continuity c, SpanMoments m, double span, double e, double i)
            => c == Continuity.Cantilever ? CantileverTip(m.HogRight, span, e, i)
                                          : Midspan(m.M0, m.HogLeft, m.HogRight, span, e, i);
    }

    /// <summary>I = 1.4 * fraction * Ig, capped at Ig.</summary>
    public static class ShortcutInertia
    {
        public const double Factor = 1.4;
        /// <summary>
        /// Any row other than Joist gets 0.25.
        /// </summary>
        public static double TableFraction(ShortcutMemberRow row) => row == ShortcutMemberRow.Joist ? 0.35 : 0.25;
        public static double I(ShortcutMemberRow row, double ig)
        {
            if (!(ig > 0)) throw new ArgumentOutOfRangeException(nameof(ig));
            // With Joist, 1.4 * 0.35 = 0.49 Ig. The cap at Ig can only bind if Factor or the
            // fractions change.
            return Math.Min(Factor * TableFraction(row) * ig, ig);
        }
    }

    /// <summary>Support moments of a line of continuous spans.</summary>
    public static class ContinuousLine
    {
        /// <summary>Three-moment method for one chain. spans[i] joins support[i] and support[i+1],
        /// so n spans give n+1 support moments (hogging, positive; the end supports stay 0).
        /// Uniform load per span. Two equal spans give wl^2/8.</summary>
        public static double[] SupportMoments(System.Collections.Generic.IReadOnlyList<double> spans,
            System.Collections.Generic.IReadOnlyList<double> w)
        {
            if (spans == null || w == null || spans.Count != w.Count || spans.Count == 0) throw new ArgumentException("one load per span");
            // The q < 0 test alone would let a NaN load through, so NaN is checked separately.
            if (System.Linq.Enumerable.Any(spans, l => !(l > 0)) || System.Linq.Enumerable.Any(w, q => q < 0 || double.IsNaN(q))) throw new ArgumentOutOfRangeException(nameof(spans));
            int n = spans.Count, interior = n - 1;
            var m = new double[n + 1];
            // A single span has no interior supports, so both end moments stay 0.
            if (interior == 0) return m;
            // One three-moment equation per interior support, solved with the Thomas algorithm.
            var lower = new double[interior]; var diag = new double[interior]; var upper = new double[interior]; var rhs = new double[interior];
            for (int i = 0; i < interior; i++)
            {
                double l = spans[i], r = spans[i + 1];
                // This is the tridiagonal row for support i+1: M_i l + 2 M_{i+1}(l + r) + M_{i+2}
                // r = (w_l l^3 + w_r r^3) / 4. The terms for the outer supports are dropped
                // because those moments are 0.
                lower[i] = i > 0 ? l : 0; diag[i] = 2*(l + r); upper[i] = i < interior - 1 ? r : 0;
                // Two equal spans give diag = 4l and rhs = w l^3 / 2, so M = w l^2 / 8.
                rhs[i] = (w[i] * l*l*l + w[i+1] * r*r*r) / 4.0;
            }
            // Forward elimination without pivoting. It is stable here because every diagonal 2(l +
            // r) exceeds the sum of its off-diagonals.
            for (int i = 1; i < interior; i++) { var f = lower[i] / diag[i-1]; diag[i] -= f * upper[i-1]; rhs[i] -= f * rhs[i-1]; }
            var x = new double[interior]; x[interior-1] = rhs[interior-1] / diag[interior-1];
            for (int i = interior-2; i >= 0; i--) x[i] = (rhs[i] - upper[i] * x[i+1]) / diag[i];
            for (int i = 0; i < interior; i++) m[i+1] = x[i];
            return m;
        }
    }

    /// <summary>One span (Index) of a continuous joist line, with live load on alternate spans
    /// starting from the span itself.</summary>
    public sealed class JoistLine
    {
        public JoistLine(System.Collections.Generic.IReadOnlyList<double> spans, System.Collections.Generic.IReadOnlyList<double> wDead,
            System.Collections.Generic.IReadOnlyList<double> wLive, int index)
        {
            if (spans == null || wDead == null || wLive == null) throw new ArgumentNullException(nameof(spans));
            if (spans.Count < 2 || wDead.Count != spans.Count || wLive.Count != spans.Count)
                throw new ArgumentException("a line has two or more spans, one load each");
            if (index < 0 || index >= spans.Count) throw new ArgumentOutOfRangeException(nameof(index));
            // The inputs are copied into arrays, so later changes by the caller do not reach this
            // line.
            Spans = System.Linq.Enumerable.ToArray(spans); WDead = System.Linq.Enumerable.ToArray(wDead); WLive = System.Linq.Enumerable.ToArray(wLive); Index = index;
        }

        public System.Collections.Generic.IReadOnlyList<double> Spans { get; }
        public System.Collections.Generic.IReadOnlyList<double> WDead { get; }
        public System.Collections.Generic.IReadOnlyList<double> WLive { get; }
        public int Index { get; }
        public int Count => Spans.Count;

        /// <summary>Whether the span has a neighbouring span on the given side.</summary>
        public bool ContinuousStart => Index > 0;
        public bool ContinuousEnd => Index < Count - 1;
        /// <summary>
        /// Count &gt;= 2 guarantees at least one neighbour, so SimplySupported never arises here.
        /// </summary>
        public Continuity Continuity => ContinuousStart && ContinuousEnd ? Continuity.BothEndsContinuous : Continuity.OneEndContinuous;

        /// <summary>True when the span carries live: same parity as Index, giving alternate
        /// spans live.</summary>
        public bool CarriesLive(int span) => (span - Index) % 2 == 0;

        /// <summary>Factored load on every span, moments of span Index.</summary>
        public SpanMoments Moments(double deadFactor, double liveFactor)
        {
            var w = new double[Count];
            // Live load goes on span Index and every second span from it, which is the pattern
            // that maximises its midspan moment.
            for (int i = 0; i < Count; i++) w[i] = deadFactor * WDead[i] + (CarriesLive(i) ? liveFactor * WLive[i] : 0);
            var m = ContinuousLine.SupportMoments(Spans, w);
            double span = Spans[Index], left = m[Index], right = m[Index+1];
            double q = w[Index];
            double m0 = q * span * span / 8.0;
            // Support moments come from the whole line, while M0 comes from this span's own
            // factored load.
            return new SpanMoments(m0, left, right, m0 - (left + right) / 2.0);
        }
    }

    /// <summary>Deflection limits as divisors of the span.</summary>
    public static class DeflectionLimits
    {
        public static double Divisor(LimitRow row)
        {
            switch (row)
            {
                case LimitRow.Row1RoofLive: return 180;
                case LimitRow.Row2FloorLive: return 360;
                case LimitRow.Row3AfterAttachmentDamageable: return 480;
                case LimitRow.Row4AfterAttachment: return 240;
                default: throw new ArgumentOutOfRangeException(nameof(row));
            }
        }

        /// <summary>True for the live-load rows (1 and 2).</summary>
        public static bool IsLiveRow(LimitRow row) => row == LimitRow.Row1RoofLive || row == LimitRow.Row2FloorLive;

        /// <summary>The limit rows for a member: Rows 2 and 4 under the ordinary-building
        /// shortcut; otherwise by attachment: none gives Row 1 (flat roof) or Row 2, "Not likely
        /// damaged" Row 4, "Likely damaged" Row 3.</summary>
        public static System.Collections.Generic.IReadOnlyList<LimitRow> Applicable(MemberKind kind, Attachment attachment, bool ordinaryBuildingShortcut)
        {
            System.Collections.Generic.IReadOnlyList<LimitRow> rows;
            // The shortcut ignores attachment and kind entirely.
            if (ordinaryBuildingShortcut) rows = new[] { LimitRow.Row2FloorLive, LimitRow.Row4AfterAttachment };
            else switch (attachment)
            {
                // A flat roof with nothing attached uses Row 1; every other member kind uses Row
                // 2.
                case Attachment.None: rows = new[] { kind == MemberKind.FlatRoof ? LimitRow.Row1RoofLive : LimitRow.Row2FloorLive }; break;
                case Attachment.NotLikelyDamaged: rows = new[] { LimitRow.Row4AfterAttachment }; break;
                case Attachment.LikelyDamaged: rows = new[] { LimitRow.Row3AfterAttachmentDamageable }; break;
                default: throw new ArgumentOutOfRangeException(nameof(attachment));
            }
            return rows;
        }
    }

    /// <summary>Minimum thickness as a divisor of the span.</summary>
    public static class MinimumThickness
    {
        public static double Divisor(ThicknessTable t, Continuity c)
        {
            bool slab = t == ThicknessTable.OneWaySolidSlab;
            switch (c)
            {
                case Continuity.SimplySupported: return slab ? 20.0 : 16.0;
                // The non-slab divisor of 18.5 stands as written and is not rounded.
                case Continuity.OneEndContinuous: return slab ? 24.0 : 18.5;
                case Continuity.BothEndsContinuous: return slab ? 28.0 : 21.0;
                case Continuity.Cantilever: return slab ? 10.0 : 8.0;
                default: throw new ArgumentOutOfRangeException(nameof(c));
            }
        }

        /// <param name="fyMpa">only 420 is tabulated; other grades multiply by (0.4 + fy/700).</param>
        /// <param name="unitWeightKgM3">the lightweight factor applies for 1440..1840 only.</param>
        public static double HMin(ThicknessTable t, Continuity c, double span, double fyMpa,
            double unitWeightKgM3 = 2400)
        {
            if (!(span > 0) || !(fyMpa > 0)) throw new ArgumentOutOfRangeException(nameof(span));
            double h = span / Divisor(t, c);
            // The tolerance keeps the exact-420 case unchanged. Example: 550 MPa gives a factor of
            // 0.4 + 0.786 = 1.186.
            if (Math.Abs(fyMpa - 420) > 1e-9) h *= 0.4 + fyMpa / 700.0;
            if (unitWeightKgM3 >= 1440 && unitWeightKgM3 <= 1840)
                h *= Math.Max(1.65 - 0.0003 * unitWeightKgM3, 1.09);
            return h;
        }
    }

    public static class MinimumReinforcement
    {
        /// <summary>rho = 0.0018 of the gross section.</summary>
        public static double OneWaySlab(double width, double height) => 0.0018 * width * height;

        /// <summary>As,min = max(0.25*sqrt(f'c)/fy, 1.4/fy) * bw * d, with fy capped at 550.</summary>
        public static double BeamOrJoist(double fcMpa, double fyMpa, double bw, double d)
        {
            if (!(fcMpa > 0) || !(fyMpa > 0) || !(bw > 0) || !(d > 0)) throw new ArgumentOutOfRangeException(nameof(fyMpa));
            double fyCapped = Math.Min(fyMpa, 550.0);
            // The 1.4/fy term governs when f'c < 31.36 MPa.
            double rhoMin = Math.Max(0.25 * Math.Sqrt(fcMpa) / fyCapped, 1.4 / fyCapped);
            return rhoMin * bw * d;
        }
    }

    /// <summary>Flanged (T) section; a rectangle is a T whose flange is the whole section.</summary>
    public sealed class TSection
    {
        public double FlangeWidth { get; }
        public double FlangeThickness { get; }
        public double WebWidth { get; }
        public double Height { get; }

        public TSection(double flangeWidth, double flangeThickness, double webWidth, double height)
        {
            if (!(webWidth > 0) || !(height > 0))
                throw new ArgumentOutOfRangeException(nameof(height), "web width and height must be positive");
            // Written as !(a >= b) so that NaN widths are rejected.
            if (!(flangeWidth >= webWidth))
                throw new ArgumentOutOfRangeException(nameof(flangeWidth), "flange width must be >= web width");
            if (!(flangeThickness > 0) || flangeThickness > height)
                throw new ArgumentOutOfRangeException(nameof(flangeThickness), "0 < flange thickness <= height");
            FlangeWidth = flangeWidth; FlangeThickness = flangeThickness; WebWidth = webWidth; Height = height;
        }

        /// <summary>
        /// The flange takes the full height, so the web depth is 0 and the web terms vanish.
        /// </summary>
        public static TSection Rectangle(double width, double height) => new TSection(width, height, width, height);

        private double WebDepth => Height - FlangeThickness;

        public double Area => FlangeWidth * FlangeThickness + WebWidth * WebDepth;

        /// <summary>Distance from the top extreme fiber to the centroid.</summary>
        public double CentroidFromTop => (FlangeWidth * FlangeThickness * FlangeThickness / 2.0
            + WebWidth * WebDepth * (FlangeThickness + WebDepth / 2.0)) / Area;

        /// <summary>Moment of inertia of the gross section about its centroid.</summary>
        public double Ig
        {
            get
            {
                double yc = CentroidFromTop;
                double a1 = FlangeWidth * FlangeThickness; double d1 = FlangeThickness / 2.0;
                double a2 = WebWidth * WebDepth; double d2 = FlangeThickness + WebDepth / 2.0;
                // This is the parallel-axis sum of the flange and web rectangles about the
                // section's centroid.
                return FlangeWidth * Math.Pow(FlangeThickness, 3) / 12.0 + a1 * (yc - d1) * (yc - d1)
                     + WebWidth * Math.Pow(WebDepth, 3) / 12.0 + a2 * (d2 - yc) * (d2 - yc);
            }
        }

        public double YtBottom => Height - CentroidFromTop;
        public double YtTop => CentroidFromTop;

        /// <summary>Sagging cracking moment with the tensile fiber at the bottom: Mcr = fr * Ig/yt.</summary>
        public double McrSagging(double frMpa) => frMpa * Ig / YtBottom;

        /// <summary>Hogging cracking moment with the tensile fiber at the top.</summary>
        public double McrHogging(double frMpa) => frMpa * Ig / YtTop;
    }

    /// <summary>Reinforcement of a section. Compression steel may be zero; when present,
    /// 0 &lt; DPrime &lt; D.</summary>
    public sealed class CrackedInput
    {
        public double As { get; set; }
        public double D { get; set; }
        public double AsPrime { get; set; }
        public double DPrime { get; set; }
    }

    public sealed class CrackedResult
    {
        public CrackedResult(double neutralAxisDepth, double icr, bool inFlange)
        {
            NeutralAxisDepth = neutralAxisDepth; Icr = icr; InFlange = inFlange;
        }

        /// <summary>Depth of the neutral axis below the extreme compression fiber.</summary>
        public double NeutralAxisDepth { get; }

        public double Icr { get; }
        /// <summary>True if the section acts as a rectangle (neutral axis in the flange or no
        /// flange overhang), false for the T-section case.</summary>
        public bool InFlange { get; }
    }

    /// <summary>Cracked transformed section. D and DPrime are measured from the extreme
    /// compression fiber; hogging ignores the flange.</summary>
    public static class CrackedSection
    {
        public static CrackedResult Sagging(TSection s, CrackedInput r, double n)
        {
            Validate(s.Height, r, n);
            double b = s.FlangeWidth, hf = s.FlangeThickness, bw = s.WebWidth;
            double asPrime = r.AsPrime, dPrime = r.DPrime;
            // Rectangular section of width b first.
            double f = PositiveRoot(b / 2.0, (n - 1) * asPrime + n * r.As, -((n - 1) * asPrime * dPrime + n * r.As * r.D));
            double qa, qb, qc, icrT;
            // If the trial axis lies within the flange, or there is no overhang, the rectangular
            // result stands.
            if (f <= hf || b == bw)
            {
                // solid rectangle of width b
                double icr = b * f * f * f / 3 + n * r.As * Sq(r.D - f) + (n - 1) * asPrime * Sq(f - dPrime);
                return new CrackedResult(f, icr, true);
            }
            // T-section
            qa = bw / 2.0;
            qb = b * hf - bw * hf + (n - 1) * asPrime + n * r.As;
            // This subtracts the overhang's moment hf / 2 about the top from the same first moment
            // balance.
            qc = -b * hf * hf / 2.0 + bw * hf * hf / 2.0 - (n - 1) * asPrime * dPrime - n * r.As * r.D;
            f = PositiveRoot(qa, qb, qc);
            // The overhang's own term b hf^3 / 12 + b hf (f - hf/2)^2 uses the full width b, and
            // the web strip below the flange adds bw (f - hf)^3 / 3. The overhang is therefore
            // counted over b across the flange depth and the web over bw below it.
            icrT = b * hf * hf * hf / 12.0 + b * hf * Sq(f - hf / 2.0) + bw * Math.Pow(f - hf, 3) / 3.0
                + n * r.As * Sq(r.D - f) + (n - 1) * asPrime * Sq(f - dPrime);
            return new CrackedResult(f, icrT, false);
        }

        public static CrackedResult Hogging(TSection s, CrackedInput r, double n)
        {
            Validate(s.Height, r, n);
            double bw = s.WebWidth;
            // The flange does not count in hogging.
            double t = PositiveRoot(bw / 2.0, (n - 1) * r.AsPrime + n * r.As, -((n - 1) * r.AsPrime * r.DPrime + n * r.As * r.D));
            if (s.FlangeWidth > bw)
            {
                // The compression zone would reach the flange.
                if (t > s.Height - s.FlangeThickness)
                    throw new InvalidOperationException("hogging compression zone reaches the flange: outside this engine");
            }
            double icr = bw * t * t * t / 3.0 + n * r.As * Sq(r.D - t) + (n - 1) * r.AsPrime * Sq(t - r.DPrime);
            return new CrackedResult(t, icr, false);
        }

        private static void Validate(double h, CrackedInput r, double n)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            if (!(r.As > 0)) throw new ArgumentOutOfRangeException(nameof(r), "tension steel area must be positive");
            if (!(r.D > 0) || r.D > h) throw new ArgumentOutOfRangeException(nameof(r), "0 < d <= h");
            // When AsPrime is zero, DPrime is not checked and its terms vanish.
            if (r.AsPrime < 0 || (r.AsPrime > 0 && (!(r.DPrime > 0) || !(r.DPrime < r.D))))
                throw new ArgumentOutOfRangeException(nameof(r), "compression steel: area >= 0 and 0 < d' < d");
            if (!(n > 1)) throw new ArgumentOutOfRangeException(nameof(n), "modular ratio must exceed 1");
        }

        /// <summary>Positive root of a*x^2 + b*x + c = 0.</summary>
        private static double PositiveRoot(double a, double b, double c)
        {
            double disc = b * b - 4 * a * c;
            if (disc < 0) throw new InvalidOperationException("no real neutral axis");
            // Every caller passes a > 0 and c <= 0, so this root is the non-negative one.
            return (-b + Math.Sqrt(disc)) / (2 * a);
        }

        private static double Sq(double x) => x * x;
    }

    /// <summary>Effective flange width of a T-beam.</summary>
    public static class EffectiveFlangeWidth
    {
        /// <summary>Flange on both sides of the web: bw + 2*min(8*hf, s_w/2, l_n/8).</summary>
        public static double BothSides(double webWidth, double slabThickness, double clearDistanceToNextWeb, double clearSpan)
        {
            Check(webWidth, slabThickness, clearDistanceToNextWeb, clearSpan);
            // Example: hf = 100, s_w = 1000, l_n = 6000 give min(800, 500, 750) = 500, so the
            // width is bw + 1000.
            double overhang = Math.Min(8 * slabThickness, Math.Min(clearDistanceToNextWeb / 2.0, clearSpan / 8.0));
            return webWidth + 2 * overhang;
        }

        /// <summary>Flange on one side of the web: bw + min(6*hf, s_w/2, l_n/12).</summary>
        public static double OneSide(double webWidth, double slabThickness, double clearDistanceToNextWeb, double clearSpan)
        {
            Check(webWidth, slabThickness, clearDistanceToNextWeb, clearSpan);
            double overhang = Math.Min(6 * slabThickness, Math.Min(clearDistanceToNextWeb / 2.0, clearSpan / 12.0));
            return webWidth + overhang;
        }

        private static void Check(double bw, double hf, double sw, double ln)
        {
            // A clear distance of 0 is allowed and results in no overhang.
            if (!(bw > 0) || !(hf > 0) || sw < 0 || !(ln > 0)) throw new ArgumentOutOfRangeException(nameof(bw), "invalid flange-width input");
        }
    }
}
