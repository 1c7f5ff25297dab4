using System;

// ─────────────────────────────────────────────────────────────────────────────
// تیر مرکب ارتجاعی: مقطع فولادی + دال بتنی روی عرشه با شکاف کنگره.
// اگر محور خنثی زیر دال باشد تمام دال مؤثر است؛ در غیر این صورت بتن زیر
// محور خنثی حذف و محور خنثی از تعادل (b/2n)(top−c)² = A_s(c−y_s) یافته می‌شود.
// ─────────────────────────────────────────────────────────────────────────────
namespace LanleVan.FloorDeflectionVibration.Engine
{
    public static class CompositeSection
    {
        /// <param name="aS">سطح مقطع فولادی mm²</param>
        /// <param name="iS">ممان اینرسی فولادی حول محور خنثی فولادی mm⁴</param>
        /// <param name="d">تا زبرهٔ تیر فولادی mm</param>
        /// <param name="yS">از فولاد تا محور خنثی فولادی mm</param>
        /// <param name="be">پهنای دال روی عرشه mm</param>
        /// <param name="tc">ضخامت دال روی عرشه mm</param>
        /// <param name="gap">شکاف بین کنگره و دال روی عرشه mm</param>
        /// <param name="n">نسبت مدول تغییرات شکل فولاد به بتن حالت زود</param>
        public static (double i, double c) Positive(double aS, double iS, double d, double yS, double be, double tc, double gap, double n)
        {
            // Zero width or zero topping is allowed and returns the bare steel values.
            if (!(aS > 0 && iS > 0 && d > 0 && n > 0 && !(be < 0) && !(tc < 0)) || gap < 0) throw new ArgumentOutOfRangeException("aS");
            double w = be / n;
            double topOfGap = d + gap;
            double slabTop = topOfGap + tc;
            bool hasSlab = w > 0 && tc > 0;
            if (!hasSlab) return (iS, yS);
            double slabArea = w * tc;
            double slabCentroid = topOfGap + tc / 2.0;
            // محور خنثی زیر دال: تمام دال در فشار
            double cFullSlab = (aS * yS + slabArea * slabCentroid) / (aS + slabArea);
            // All-uncracked centroid; if it lies at or below the slab soffit the whole slab is in
            // compression.
            if (cFullSlab <= topOfGap)
            {
                double i = iS + aS * (cFullSlab - yS) * (cFullSlab - yS) + w * Math.Pow(tc, 3) / 12.0 + slabArea * (slabCentroid - cFullSlab) * (slabCentroid - cFullSlab);
                return (i, cFullSlab);
            }
            // محور خنثی داخل دال: بتن زیر آن ترک‌خورده فرض و محور خنثی با تنصیف یافته می‌شود
            double lo = topOfGap;
            double hi = slabTop;
            // 200 halvings shrink the slab-thickness bracket far below any length in mm.
            for (int k = 0; k < 200; k++)
            {
                double mid = (lo + hi) / 2.0;
                // Concrete moment about c above it minus steel moment below it; a positive value
                // means c is still too low.
                if (w / 2.0 * (slabTop - mid) * (slabTop - mid) - aS * (mid - yS) > 0) lo = mid; else hi = mid;
            }
            double c = (lo + hi) / 2.0;
            double depth = slabTop - c;
            // Cracked inertia: the rectangle above c about its base is w·depth³/3.
            return (iS + aS * (c - yS) * (c - yS) + w * depth * depth * depth / 3.0, c);
        }

        /// <summary>اینرسی معادل: ۰٫۷۵ برابر اینرسی مثبت برای تیر ساده، وگرنه ۰٫۷۵ برابر (۰٫۶ اینرسی مثبت + ۰٫۴ اینرسی منفی).</summary>
        public static double Equivalent(bool simple, double iPos, double iNeg)
        {
            // Example: iPos 400e6 and iNeg 200e6 give 0.75·(240e6+80e6) = 240e6 for a continuous
            // beam.
            return 0.75 * (simple ? iPos : 0.6 * iPos + 0.4 * iNeg);
        }
    }
}
