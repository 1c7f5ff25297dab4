/*
 * Writes the same figure-drawing calls as SVG markup into a string buffer, one element per call,
 * in call order, so later elements paint over earlier ones. The constructor opens the root
 * element, and Finish returns the buffer with the closing tag added. Numbers are written in
 * invariant culture, and text and attribute values are HTML-encoded, while colour strings are
 * copied as given.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace LanleVan.FloorDeflectionVibration.Report
{
    // SVG backend: builds the markup as text; `data` entries become attributes.
    public sealed class SvgCanvas : IFigureCanvas
    {
        private readonly double _w, _h;
        private readonly StringBuilder _sb = new StringBuilder();

        public SvgCanvas(double width, double height, string cssClass, string id = null, IDictionary<string, string> data = null)
        {
            _w = width; _h = height;
            _sb.Append("<svg class=\"").Append(cssClass).Append("\"");
            if (id != null) _sb.Append(" id=\"").Append(H(id)).Append("\"");
            // With the viewBox equal to the width and height, one user unit is one CSS px, which
            // matches the coordinates the PNG backend uses.
            _sb.Append(" xmlns=\"http://www.w3.org/2000/svg\" width=\"").Append(N(width))
               .Append("\" height=\"").Append(N(height)).Append("\" viewBox=\"0 0 ")
               .Append(N(width)).Append(' ').Append(N(height))
               .Append("\" direction=\"ltr\" font-family=\"Segoe UI, Arial\"")
               .Append(Attrs(data)).Append(">");
        }

        /// <summary>
        /// Finish leaves the buffer unchanged, so shapes drawn afterwards show up in a later Finish
        /// call.
        /// </summary>
        public string Finish() => _sb.ToString() + "</svg>";

        public void Rect(double x, double y, double w, double h, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null) =>
            _sb.Append("<rect").Append(Attrs(data)).Append(" x=\"").Append(N(x)).Append("\" y=\"").Append(N(y))
               .Append("\" width=\"").Append(N(w)).Append("\" height=\"").Append(N(h))
               .Append("\" fill=\"").Append(fill).Append("\"").Append(Stroke(stroke, strokeWidth)).Append("/>");

        public void Line(double x1, double y1, double x2, double y2, string color, double width, double[] dash = null, bool round = false, IDictionary<string, string> data = null) =>
            _sb.Append("<line").Append(Attrs(data))
               .Append(" x1=\"").Append(N(x1)).Append("\" y1=\"").Append(N(y1)).Append("\" x2=\"").Append(N(x2)).Append("\" y2=\"").Append(N(y2))
               .Append("\" stroke=\"").Append(color).Append("\" stroke-width=\"").Append(N(width)).Append("\"")
               .Append(dash != null ? " stroke-dasharray=\"" + string.Join(" ", dash.Select(N)) + "\"" : "")
               .Append(round ? " stroke-linecap=\"round\"" : "").Append("/>");

        /// <summary>
        /// There is no minimum point count here, and fill="none" keeps the open path from being
        /// filled.
        /// </summary>
        public void Polyline(IReadOnlyList<(double X, double Y)> points, string color, double width, bool round = false) =>
            _sb.Append("<polyline points=\"").Append(Pts(points)).Append("\" fill=\"none\" stroke=\"").Append(color)
               .Append("\" stroke-width=\"").Append(N(width)).Append("\"").Append(round ? " stroke-linecap=\"round\"" : "").Append("/>");

        public void Polygon(IReadOnlyList<(double X, double Y)> points, string fill, string stroke, double strokeWidth, IDictionary<string, string> data = null) =>
            _sb.Append("<polygon").Append(Attrs(data)).Append(" points=\"").Append(Pts(points))
               .Append("\" fill=\"").Append(fill).Append("\"").Append(Stroke(stroke, strokeWidth)).Append("/>");

        public void Circle(double cx, double cy, double r, string fill, string stroke, double strokeWidth, IDictionary<string, string> data = null) =>
            _sb.Append("<circle").Append(Attrs(data)).Append(" cx=\"").Append(R(cx)).Append("\" cy=\"").Append(R(cy))
               .Append("\" r=\"").Append(N(r)).Append("\" fill=\"").Append(fill).Append("\"").Append(Stroke(stroke, strokeWidth)).Append("/>");

        public void Text(double x, double y, string text, double size, string color, string anchor, bool bold = false, IDictionary<string, string> data = null) =>
            _sb.Append("<text").Append(Attrs(data)).Append(" x=\"").Append(N(x)).Append("\" y=\"").Append(N(y))
               .Append("\" font-size=\"").Append(N(size)).Append("\" fill=\"").Append(color)
               .Append("\" text-anchor=\"").Append(anchor).Append("\"")
               .Append(bold ? " font-weight=\"bold\"" : "").Append(">").Append(H(text)).Append("</text>");

        /// <summary>
        /// With a null stroke, no stroke attributes are written and SVG's default of no outline
        /// applies.
        /// </summary>
        private static string Stroke(string s, double w) => s == null ? "" : " stroke=\"" + s + "\" stroke-width=\"" + N(w) + "\"";
        private static string Pts(IReadOnlyList<(double X, double Y)> p) => string.Join(" ", p.Select(q => N(q.X) + "," + N(q.Y)));
        /// <summary>
        /// Keys are written as given and values are HTML-encoded, in the dictionary's enumeration
        /// order.
        /// </summary>
        private static string Attrs(IDictionary<string, string> d) => d == null ? "" : string.Concat(d.Select(kv => " " + kv.Key + "=\"" + H(kv.Value) + "\""));
        /// <summary>
        /// At most two decimals are kept and trailing zeros are dropped, so 12.345 gives "12.35"
        /// and 3.0 gives "3"; invariant culture makes the decimal separator always '.'.
        /// </summary>
        private static string N(double v) => v.ToString("0.##", IC);
        private static string R(double v) => v.ToString("R", IC);
        /// <summary>
        /// Null text becomes an empty string before encoding.
        /// </summary>
        private static string H(string s) => WebUtility.HtmlEncode(s ?? "");
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;
    }
}
