using System.Collections.Generic;

// ─────────────────────────────────────────────────────────────────────────────
// حدود عرشهٔ فولادی: ارتفاع کنگره، پهنای متوسط کنگره و ضخامت دال روی عرشه.
// ─────────────────────────────────────────────────────────────────────────────
namespace LanleVan.FloorDeflectionVibration.Engine
{
    public static class DeckLimits
    {
        /// <summary>
        /// Ribs up to this height pass; a tolerance of 1e-9 mm keeps boundary values passing.
        /// </summary>
        public const double MaxRibHeight = 75;       // میلی‌متر
        public const double MinRibWidth = 50;        // میلی‌متر
        public const double MinTopping = 55;         // میلی‌متر
        public const double MinSolidSlab = 80;       // میلی‌متر

        /// <summary>فهرست تخطی‌ها از حدود عرشه.</summary>
        public static IReadOnlyList<string> Violations(double ribHeight, double meanRibWidth, double topping)
        {
            var list = new List<string>();
            // Messages hard-code 75, 50 and 55 and must change with these constants.
            if (ribHeight > MaxRibHeight + 1e-9) list.Add("ارتفاع کنگره بیش از 75 میلی‌متر");
            if (meanRibWidth < MinRibWidth - 1e-9) list.Add("پهنای متوسط کنگره کمتر از 50 میلی‌متر");
            if (topping < MinTopping - 1e-9) list.Add("ضخامت دال روی عرشه کمتر از 55 میلی‌متر");
            return list;
        }
    }
}
