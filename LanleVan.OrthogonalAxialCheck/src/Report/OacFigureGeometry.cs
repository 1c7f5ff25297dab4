using System;
using System.Collections.Generic;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;

namespace LanleVan.OrthogonalAxialCheck.Report
{
    /// <summary>
    /// The geometry the SVG figures of the HTML report and the PNG figures of the Word report
    /// share: the joint sketch's member directions and the ratio bars' scale (a 260×240 figure
    /// whose plot starts at x 34, y 10 and is 220 wide).
    /// </summary>
    public static class OacFigureGeometry
    {
        public const double BarsLeft = 34, BarsTop = 10, BarsWidth = 220;
        /// <summary>The plot's height; the bar labels sit below it.</summary>
        public const double BarsPlot = 200;
        public const double BarsBarWidth = 34;

        /// <summary>
        /// The unit vector from the column towards the member, in figure coordinates (y down). A
        /// wall has no angle and lies along its axis.
        /// </summary>
        public static (double dx, double dy) Direction(JointMember m)
        {
            if (double.IsNaN(m.AngleDeg)) return m.Axis == PlanAxis.X ? (1.0, 0.0) : (0.0, -1.0);
            double a = m.AngleDeg * Math.PI / 180.0;
            return (Math.Cos(a), -Math.Sin(a));
        }

        /// <summary>The top of the scale: 15 % above the largest ratio and never below 0.3, so the 0.20 line is always inside.</summary>
        public static double BarsMax(IEnumerable<double> values)
            => Math.Max(0.3, values.Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).Max() * 1.15);

        public static double BarsY(double v, double max) => BarsTop + BarsPlot * (1 - v / max);

        /// <summary>The centre of the i-th of the four bars.</summary>
        public static double BarsCentre(int i) => BarsLeft + BarsWidth / 4 * (i + 0.5);

        /// <summary>Green under 0.16, amber up to 0.20, red from 0.20, in the chart's colours.</summary>
        public static string BarsFill(double v) => v >= TriggerResult.Cut ? "#D0463B" : v >= Ui.OacBar.NearFrom ? "#E0A000" : "#2E9E5B";
    }
}
