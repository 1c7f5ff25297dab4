using System;
using System.Collections.Generic;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The log scale of the f–Δis chart, shared by the window's chart (<see cref="FdvChartView"/>) and the
    /// report's figure (FdvReportSvg), so both end their axes on the same values and draw the same grid.
    /// It holds no WPF type: the reports are built without one.
    /// </summary>
    public static class FdvChart
    {
        // The values an axis may end on within a decade.
        private static readonly double[] Nice = { 1, 2, 5, 10 };

        /// <summary>The largest of 1, 2, 5 × 10ⁿ not above <paramref name="v"/>: 0.8 gives 0.5.</summary>
        public static double Down(double v)
        {
            if (!(v > 0)) return 1;
            double e = Math.Floor(Math.Log10(v)), m = v / Math.Pow(10, e), pick = 1;
            foreach (var n in Nice) if (n <= m * (1 + 1e-9)) pick = n;
            return Round(pick * Math.Pow(10, e));
        }

        /// <summary>The smallest of 1, 2, 5 × 10ⁿ not below <paramref name="v"/>: 12.5 gives 20.</summary>
        public static double Up(double v)
        {
            if (!(v > 0)) return 1;
            double e = Math.Floor(Math.Log10(v)), m = v / Math.Pow(10, e);
            foreach (var n in Nice) if (n >= m * (1 - 1e-9)) return Round(n * Math.Pow(10, e));
            return Round(10 * Math.Pow(10, e));
        }

        /// <summary>
        /// The grid of a log axis from <paramref name="lo"/> to <paramref name="hi"/>: 1, 2, … 9 × 10ⁿ in every
        /// decade, both ends included. Which of them get a label is the drawing's choice.
        /// </summary>
        public static IEnumerable<double> Ticks(double lo, double hi)
        {
            if (!(lo > 0) || !(hi > lo)) yield break;
            for (double e = Math.Floor(Math.Log10(lo)); Math.Pow(10, e) <= hi * (1 + 1e-9); e++)
                for (int m = 1; m <= 9; m++)
                {
                    double t = Round(m * Math.Pow(10, e));
                    if (t >= lo * (1 - 1e-9) && t <= hi * (1 + 1e-9)) yield return t;
                }
        }

        // 0.1 × 3 is 0.30000000000000004; twelve significant digits give the tick its printed value.
        private static double Round(double v) => double.Parse(v.ToString("G12", System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
    }
}
