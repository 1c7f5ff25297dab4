/*
 * Supplies the fixed lead text and legend rows for the chart and the per-storey table. Each row's
 * Kind uses the same strings that OacBar.Kind returns ("ok", "near", "over", "none"), so the
 * legend and the bars can share styling. The 0.16 and 0.20 bounds in the texts match
 * OacBar.NearFrom and the trigger cut. The last Items row reuses "ok" at opacity 0.4 to show faded
 * bars, and StoreyItems adds an "empty" kind for cells.
 */
using System.Collections.Generic;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>One row of the chart legend.</summary>
    public sealed class OacLegendItem
    {
        /// <summary>
        /// Opacity is 1 for a full-strength swatch and 0.4 for the faded one.
        /// </summary>
        public OacLegendItem(string kind, string text, double opacity) { Kind = kind; Text = text; Opacity = opacity; }
        public string Kind { get; }
        public string Text { get; }
        public double Opacity { get; }
    }

    public static class OacChartLegend
    {
        public const string Lead = "ارتفاع هر میله بیشترین نسبت آن ستون در همه طبقات است؛ خط\u200Cچین قرمز حد 0.20 است.";
        public const string StoreyLead = "هر خانه نسبت آن ستون در آن طبقه است؛ طبقات از بالا به پایین.";

        /// <summary>The bar colours and what each means.</summary>
        public static IReadOnlyList<OacLegendItem> Items { get; } = new[]
        {
            new OacLegendItem("ok", "کمتر از 0.16", 1),
            new OacLegendItem("near", "0.16 تا 0.20: نزدیک به حد، الزامی نیست", 1),
            new OacLegendItem("over", "0.20 و بیشتر: الزامی، برای ستونی که «در تقاطع» علامت دارد", 1),
            new OacLegendItem("none", "بررسی نشد", 1),
            new OacLegendItem("ok", "کم\u200Cرنگ: ستونی که تیک «در تقاطع» آن برداشته شده", 0.4),
        };

        /// <summary>The per-storey table's extra row.</summary>
        public static IReadOnlyList<OacLegendItem> StoreyItems { get; } = new[]
        {
            new OacLegendItem("empty", "خانه خالی: ستون در این طبقه نیست", 1),
        };
    }
}
