/*
 * Turns each figure command into a DrawingContext call. Every stroke gets a frozen pen from P,
 * every fill a frozen brush from B, and polylines and polygons a frozen StreamGeometry from Path.
 * The canvas holds only the context and the DPI scale it was given and keeps nothing between
 * calls, so later commands paint over earlier ones in call order.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The window's backend of the figure commands: draws on a WPF DrawingContext what the SVG and PNG
    /// backends write for the reports. Data entries are dropped, as in the PNG.
    /// </summary>
    internal sealed class DrawingCanvas : IFigureCanvas
    {
        private readonly DrawingContext _dc;
        /// <summary>
        /// Passed to FormattedText so text is measured and laid out for the display's DPI.
        /// </summary>
        private readonly double _pixelsPerDip;

        public DrawingCanvas(DrawingContext dc, double pixelsPerDip)
        {
            _dc = dc;
            _pixelsPerDip = pixelsPerDip;
        }

        /// <summary>
        /// A negative width or height is clamped to zero because the WPF Rect constructor rejects a
        /// negative size; w = -5 draws nothing visible. A null stroke means the shape is filled but
        /// not outlined.
        /// </summary>
        public void Rect(double x, double y, double w, double h, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null)
            => _dc.DrawRectangle(B(fill), stroke == null ? null : P(stroke, strokeWidth), new System.Windows.Rect(x, y, System.Math.Max(w, 0), System.Math.Max(h, 0)));

        public void Line(double x1, double y1, double x2, double y2, string color, double width = 1, double[] dash = null, bool round = false, IDictionary<string, string> data = null)
            => _dc.DrawLine(P(color, width, dash, round), new Point(x1, y1), new Point(x2, y2));

        public void Polyline(IReadOnlyList<(double X, double Y)> points, string color, double width, bool round = false)
        {
            // Path reads points[0] and draws segments from it, so a line needs at least two
            // points; fewer draw nothing.
            if (points.Count < 2) return;
            _dc.DrawGeometry(null, P(color, width, null, round), Path(points, false));
        }

        public void Polygon(IReadOnlyList<(double X, double Y)> points, string fill, string stroke, double strokeWidth = 1, IDictionary<string, string> data = null)
        {
            // Fewer than three corners enclose no area, so nothing is drawn.
            if (points.Count < 3) return;
            _dc.DrawGeometry(B(fill), stroke == null ? null : P(stroke, strokeWidth), Path(points, true));
        }

        public void Circle(double cx, double cy, double r, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null)
            => _dc.DrawEllipse(B(fill), stroke == null ? null : P(stroke, strokeWidth), new Point(cx, cy), r, r);

        public void Text(double x, double y, string text, double size, string color, string anchor, bool bold = false, IDictionary<string, string> data = null)
        {
            if (string.IsNullOrEmpty(text)) return;
            var ft = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
                size, B(color), _pixelsPerDip);
            // As in SVG, y is the baseline and the anchor says which end of the text sits at x.
            double left = anchor == "middle" ? x - ft.Width / 2 : anchor == "end" ? x - ft.Width : x;
            // DrawText places the top-left corner of the text box, so subtracting Baseline puts
            // the baseline on y. With anchor "middle", x = 100 and a width of 40, the text starts
            // at 80.
            _dc.DrawText(ft, new Point(left, y - ft.Baseline));
        }

        /// <summary>
        /// ColorConverter also reads "#AARRGGBB", which FdvPlan uses for its transparent fill.
        /// Freezing makes the brush immutable, so it can be shared and rendered without change
        /// tracking.
        /// </summary>
        internal static Brush B(string hex)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            b.Freeze();
            return b;
        }

        private static Pen P(string hex, double width, double[] dash = null, bool round = false)
        {
            var p = new Pen(B(hex), width);
            // WPF dash lengths are multiples of the pen width; the figures give them in px.
            if (dash != null) p.DashStyle = new DashStyle(dash.Select(d => d / width), 0);
            if (round) p.StartLineCap = p.EndLineCap = PenLineCap.Round;
            p.Freeze();
            return p;
        }

        private static StreamGeometry Path(IReadOnlyList<(double X, double Y)> points, bool closed)
        {
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                // Polylines are neither filled nor closed; polygons are both, so their last corner
                // is joined back to the first.
                ctx.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                // Every segment is stroked with smooth joins between segments.
                ctx.PolyLineTo(points.Skip(1).Select(q => new Point(q.X, q.Y)).ToList(), true, true);
            }
            g.Freeze();
            return g;
        }
    }
}
