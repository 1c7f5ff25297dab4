/*
 * Draws report figures into an in-memory bitmap that can then be encoded as PNG bytes. The
 * constructor sizes the bitmap to the figure times the scale and sets a transform, so every
 * drawing call afterwards works in unscaled CSS-pixel coordinates. Each shape method creates its
 * own brush or pen, uses it once and disposes it. Colour strings go through one hex parser. Png
 * can be called at any point before Dispose to encode what has been drawn so far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace LanleVan.FloorDeflectionVibration.Report
{
    // PNG backend: rasterizes the IFigureCanvas commands with System.Drawing.
    // Coordinates are in CSS px; the bitmap is scaled by `scale`.
    public sealed class PngCanvas : IFigureCanvas, IDisposable
    {
        private readonly Bitmap _bmp;
        private readonly Graphics _g;
        private readonly float _s;

        public PngCanvas(double width, double height, double scale = 2.5)
        {
            _s = (float)scale;
            // Pixel size is rounded up and kept at least 1; for example, width 400 at scale 2.5
            // gives a bitmap 1000 pixels wide.
            _bmp = new Bitmap(Math.Max(1, (int)Math.Ceiling(width * scale)), Math.Max(1, (int)Math.Ceiling(height * scale)));
            // Raising the DPI by the same factor keeps the image's physical size equal to the
            // unscaled figure at 96 DPI.
            _bmp.SetResolution(96 * _s, 96 * _s);
            _g = Graphics.FromImage(_bmp);
            _g.SmoothingMode = SmoothingMode.AntiAlias;
            _g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            _g.PageUnit = GraphicsUnit.Pixel;
            // After this transform, callers pass CSS px and GDI+ multiplies every coordinate and
            // pen width by the scale.
            _g.ScaleTransform(_s, _s);
            // Clearing to white gives the PNG an opaque background instead of transparent pixels.
            _g.Clear(Color.White);
        }

        public byte[] Png() { using (var ms = new MemoryStream()) { _bmp.Save(ms, ImageFormat.Png); return ms.ToArray(); } }
        /// <summary>
        /// The Graphics is disposed before the bitmap it draws into.
        /// </summary>
        public void Dispose() { _g.Dispose(); _bmp.Dispose(); }

        public void Rect(double x, double y, double w, double h, string fill, string stroke = null, double strokeWidth = 1, IDictionary<string, string> data = null)
        {
            // The fill colour is always parsed and must be a hex string; only the stroke may be
            // null, which skips the outline.
            using (var b = new SolidBrush(C(fill))) _g.FillRectangle(b, (float)x, (float)y, (float)w, (float)h);
            if (stroke != null) using (var p = new Pen(C(stroke), (float)strokeWidth)) _g.DrawRectangle(p, (float)x, (float)y, (float)w, (float)h);
        }

        public void Line(double x1, double y1, double x2, double y2, string color, double width, double[] dash = null, bool round = false, IDictionary<string, string> data = null)
        {
            using (var p = MakePen(color, width, round))
            {
                // GDI+ measures dash lengths in multiples of the pen width, so lengths are divided
                // by it; for example, a dash of 6,3 at width 2 becomes 3,1.5.
                if (dash != null) p.DashPattern = dash.Select(d => (float)(d / width)).ToArray();
                _g.DrawLine(p, (float)x1, (float)y1, (float)x2, (float)y2);
            }
        }

        public void Polyline(IReadOnlyList<(double X, double Y)> points, string color, double width, bool round = false)
        {
            // A path with fewer than two points is skipped silently.
            if (points.Count < 2) return;
            using (var p = MakePen(color, width, round)) _g.DrawLines(p, Pts(points));
        }

        public void Polygon(IReadOnlyList<(double X, double Y)> points, string fill, string stroke, double strokeWidth, IDictionary<string, string> data = null)
        {
            // Fewer than three points cannot enclose an area, so nothing is drawn.
            if (points.Count < 3) return;
            var pts = Pts(points);
            using (var b = new SolidBrush(C(fill))) _g.FillPolygon(b, pts);
            if (stroke != null) using (var p = new Pen(C(stroke), (float)strokeWidth)) _g.DrawPolygon(p, pts);
        }

        public void Circle(double cx, double cy, double r, string fill, string stroke, double strokeWidth, IDictionary<string, string> data = null)
        {
            // GDI+ draws an ellipse from its bounding box, so a centre of 10 with radius 3 becomes
            // a box from 7 that is 6 wide.
            using (var b = new SolidBrush(C(fill))) _g.FillEllipse(b, (float)(cx - r), (float)(cy - r), (float)(2 * r), (float)(2 * r));
            if (stroke != null) using (var p = new Pen(C(stroke), (float)strokeWidth)) _g.DrawEllipse(p, (float)(cx - r), (float)(cy - r), (float)(2 * r), (float)(2 * r));
        }

        public void Text(double x, double y, string text, double size, string color, string anchor, bool bold = false, IDictionary<string, string> data = null)
        {
            if (string.IsNullOrEmpty(text)) return;
            var style = bold ? FontStyle.Bold : FontStyle.Regular;
            using (var font = new Font("Segoe UI", (float)size, style, GraphicsUnit.Pixel))
            using (var b = new SolidBrush(C(color)))
            {
                // The typographic format leaves out GDI+'s default padding, so the measured width
                // fits the glyphs and the anchor offsets line up.
                var fmt = StringFormat.GenericTypographic;
                float w = _g.MeasureString(text, font, PointF.Empty, fmt).Width;
                // The y value is treated as the text baseline, but DrawString places the top of
                // the line there, so the text is moved up by the ascent; for example, an ascent of
                // 0.9 em at size 10 is 9 px.
                float ascent = (float)size * font.FontFamily.GetCellAscent(style) / font.FontFamily.GetEmHeight(style);
                // Any anchor other than "middle" or "end" is drawn left-aligned at x.
                float left = anchor == "middle" ? (float)x - w / 2 : anchor == "end" ? (float)x - w : (float)x;
                _g.DrawString(text, font, b, left, (float)y - ascent, fmt);
            }
        }

        private static Pen MakePen(string color, double width, bool round)
        {
            // The caller owns the returned pen and must dispose it.
            var p = new Pen(C(color), (float)width);
            if (round) { p.StartCap = LineCap.Round; p.EndCap = LineCap.Round; }
            return p;
        }
        private static PointF[] Pts(IReadOnlyList<(double X, double Y)> p) => p.Select(q => new PointF((float)q.X, (float)q.Y)).ToArray();
        private static Color C(string hex)
        {
            // Only the first six hex digits after an optional '#' are read, and alpha is always
            // 255, so the colour is always opaque.
            string h = hex.TrimStart('#');
            return Color.FromArgb(
                int.Parse(h.Substring(0, 2), NumberStyles.HexNumber),
                int.Parse(h.Substring(2, 2), NumberStyles.HexNumber),
                int.Parse(h.Substring(4, 2), NumberStyles.HexNumber));
        }
    }
}
