using System;

namespace LanleVan.OrthogonalAxialCheck.Engine
{
    /// <summary>The buckling figures of an I-shaped steel column, as the report lists them.</summary>
    public sealed class SteelBreakdown
    {
        public double FlangeRatio { get; set; }
        public double FlangeLimit { get; set; }
        public double WebHeightMm { get; set; }
        public double WebRatio { get; set; }
        public double WebLimit { get; set; }
        public double Fe22 { get; set; }
        public double Fe33 { get; set; }
        public double JDimsMm4 { get; set; }
        public double JEtabsMm4 { get; set; }
        public double JUsedMm4 { get; set; }
        public double CwMm6 { get; set; }
        public double FeZ { get; set; }
        public double Fcr { get; set; }
        /// <summary>The governing buckling mode: "22", "33" or "z".</summary>
        public string Mode { get; set; }
    }

    /// <summary>
    /// A column's design axial capacity in compression and in tension, in newtons; when it could
    /// not be computed, the reason.
    /// </summary>
    public sealed class AxialCapacity
    {
        /// <summary>Steel: φc = φt = 0.9 (Mabhas 10, 10-2-4 and 10-2-3-4).</summary>
        public const double PhiSteel = 0.9;
        /// <summary>Elastic modulus of steel in MPa unless the section overrides it.</summary>
        public const double SteelE = 2.0e5;

        private AxialCapacity(double phiPncN, double phiPntN, SteelBreakdown steel, string notComputed)
        { PhiPncN = phiPncN; PhiPntN = phiPntN; Steel = steel; NotComputed = notComputed; }

        public bool IsComputed => NotComputed == null;
        public string NotComputed { get; }
        public double PhiPncN { get; }
        public double PhiPntN { get; }
        /// <summary>The I-shape breakdown; null for other sections.</summary>
        public SteelBreakdown Steel { get; }

        public static AxialCapacity Missing(string reason)
            => new AxialCapacity(double.NaN, double.NaN, null, string.IsNullOrEmpty(reason) ? "مقطع ستون خوانده نشد" : reason);

        /// <summary>Mabhas 9: P0 with fy at most 550 MPa, φ 0.65 for ties and 0.75 for spirals, tension φ 0.9.</summary>
        public static AxialCapacity ForConcrete(ConcreteColumnSection s)
        {
            double fy = Math.Min(s.FyMpa, 550);
            double p0 = 0.85 * s.FcMpa * (s.AgMm2 - s.AstMm2) + fy * s.AstMm2;
            bool spiral = s.Transverse == Transverse.Spiral;
            double phiPnc = (spiral ? 0.75 : 0.65) * (spiral ? 0.85 : 0.80) * p0;
            // Pure tension is carried by the bars alone and is tension-controlled.
            double phiPnt = 0.9 * fy * s.AstMm2;
            return new AxialCapacity(phiPnc, phiPnt, null, null);
        }

        /// <summary>
        /// Mabhas 10 (AISC 360-10): flexural buckling with the section's K and L, torsional
        /// buckling for I-shapes, and the width-to-thickness limits of nonslender elements.
        /// </summary>
        public static AxialCapacity ForSteel(SteelColumnSection s)
        {
            double e = s.EOverrideMpa ?? SteelE;
            double fy = s.FyMpa;
            double root = Math.Sqrt(e / fy);
            double phiPnt = PhiSteel * fy * s.AgMm2;
            double fe22 = Euler(e, s.K22 * s.L22Mm / s.R22Mm);
            double fe33 = Euler(e, s.K33 * s.L33Mm / s.R33Mm);

            if (!s.IsI)
            {
                string slender = null;
                if (s.Shape == SteelShape.Pipe)
                {
                    if (s.OutsideDiameterMm / s.ThicknessMm > 0.11 * e / fy) slender = "نسبت قطر به ضخامت لوله";
                }
                else if (s.FlatWidthMm / s.ThicknessMm > (s.Shape == SteelShape.SquareTube ? 1.40 : 1.49) * root)
                    slender = "نسبت پهنا به ضخامت دیواره";
                if (slender == null && s.HasCover && s.CoverWidthMm / s.CoverThicknessMm > 1.40 * root)
                    slender = "نسبت پهنا به ضخامت ورق تقویتی";
                if (slender != null) return Missing(SlenderText(slender));
                double fcr = Critical(fy, Math.Min(fe22, fe33));
                return new AxialCapacity(PhiSteel * fcr * s.AgMm2, phiPnt, null, null);
            }

            var b = new SteelBreakdown
            {
                FlangeRatio = s.FlangeWidthMm / 2 / s.FlangeThicknessMm,
                FlangeLimit = 0.56 * root,
                WebHeightMm = s.DepthMm - 2 * s.FlangeThicknessMm,
                WebLimit = 1.49 * root,
                Fe22 = fe22,
                Fe33 = fe33,
                JEtabsMm4 = s.JEtabsMm4,
            };
            b.WebRatio = b.WebHeightMm / s.WebThicknessMm;
            b.JDimsMm4 = (2 * s.FlangeWidthMm * Math.Pow(s.FlangeThicknessMm, 3) + b.WebHeightMm * Math.Pow(s.WebThicknessMm, 3)) / 3;
            // The smaller J is the safer one; a J the model does not give is not used.
            b.JUsedMm4 = s.JEtabsMm4 > 0 ? Math.Min(b.JDimsMm4, s.JEtabsMm4) : b.JDimsMm4;
            double ho = s.DepthMm - s.FlangeThicknessMm;
            b.CwMm6 = s.IyMm4 * ho * ho / 4;
            double g = e / 2.6;
            double kzl = s.Kz * s.LzMm;
            b.FeZ = (Math.PI * Math.PI * e * b.CwMm6 / (kzl * kzl) + g * b.JUsedMm4) / (s.IxMm4 + s.IyMm4);
            double fe = Math.Min(fe22, Math.Min(fe33, b.FeZ));
            b.Mode = fe == b.FeZ && b.FeZ < Math.Min(fe22, fe33) ? "z" : fe33 < fe22 ? "33" : "22";
            b.Fcr = Critical(fy, fe);
            if (b.FlangeRatio > b.FlangeLimit || b.WebRatio > b.WebLimit)
                return new AxialCapacity(double.NaN, phiPnt, b, SlenderText(b.FlangeRatio > b.FlangeLimit ? "نسبت پهنا به ضخامت بال" : "نسبت ارتفاع به ضخامت جان"));
            return new AxialCapacity(PhiSteel * b.Fcr * s.AgMm2, phiPnt, b, null);
        }

        private static string SlenderText(string what)
            => what + " از حد اجزای غیرلاغر بیشتر است (عضو با اجزای لاغر، بند ۱۰-۲-۴-۷)؛ هنوز در این کنترل پشتیبانی نمی\u200Cشود";

        /// <summary>Elastic buckling stress π²E/(KL/r)².</summary>
        public static double Euler(double e, double slenderness) => Math.PI * Math.PI * e / (slenderness * slenderness);

        /// <summary>Fcr: 0.658^(Fy/Fe)·Fy while Fy/Fe ≤ 2.25, else 0.877·Fe.</summary>
        public static double Critical(double fy, double fe) => fy / fe <= 2.25 ? Math.Pow(0.658, fy / fe) * fy : 0.877 * fe;
    }
}
