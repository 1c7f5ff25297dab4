using System.Collections.Generic;

namespace LanleVan.FloorDeflectionVibration.Report
{
    /// <summary>
    /// The drawing commands every figure is written in, so the SVG of the HTML report and the PNG of
    /// the Word report come from the same drawing code. Coordinates are CSS px, colours "#RRGGBB";
    /// <c>data</c> entries are kept only where the backend can carry them (SVG attributes).
    /// </summary>
    public interface IFigureCanvas
    {
        void Rect(double x, double y, double w, double h, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null);

        void Line(double x1, double y1, double x2, double y2, string color, double width = 1, double[] dash = null, bool round = false, IDictionary<string, string> data = null);

        void Polyline(IReadOnlyList<(double X, double Y)> points, string color, double width, bool round = false);

        void Polygon(IReadOnlyList<(double X, double Y)> points, string fill, string stroke, double strokeWidth = 1, IDictionary<string, string> data = null);

        void Circle(double cx, double cy, double r, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null);

        void Text(double x, double y, string text, double size, string color, string anchor, bool bold = false, IDictionary<string, string> data = null);
    }
}
