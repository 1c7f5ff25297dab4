using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Ui;

namespace LanleVan.OrthogonalAxialCheck.Report
{
    /// <summary>
    /// The PNG versions of the HTML report's joint sketch and ratio bars, for the Word report.
    /// Coordinates are CSS px as in the SVG; the bitmap is drawn 2.5 times larger.
    /// </summary>
    public static class OacFigures
    {
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        private const float Scale = 2.5f;

        public static (byte[] png, int w, int h) Sketch(IReadOnlyList<JointMember> members, string label)
        {
            const double Centre = 110, Reach = 82;
            return Draw(220, 240, g =>
            {
                Rect(g, 0, 0, 220, 220, "#FBFCFD", "#E1E6EC");
                Text(g, "X →", 212, 214, 10, "#7B8794", "end");
                Text(g, "↑ Y", 8, 14, 10, "#7B8794", "start");
                foreach (var m in members)
                {
                    var (dx, dy) = OacFigureGeometry.Direction(m);
                    double x = Centre + Reach * dx, y = Centre + Reach * dy;
                    if (m.Kind == MemberKind.Wall)
                        Line(g, Centre - Reach * dx, Centre - Reach * dy, x, y, "#9AA5B1", 10);
                    else if (m.Kind == MemberKind.Brace)
                    {
                        double ox = -dy * 3, oy = dx * 3;
                        Line(g, Centre + ox, Centre + oy, x + ox, y + oy, "#1BA1E2", 2);
                        Line(g, Centre - ox, Centre - oy, x - ox, y - oy, "#1BA1E2", 2);
                    }
                    else if (m.MomentReleasedHere)
                    {
                        Line(g, Centre + 18 * dx, Centre + 18 * dy, x, y, "#7B8794", 2, new[] { 6.0, 4.0 });
                        using (var b = new SolidBrush(Color.White)) g.FillEllipse(b, (float)(Centre + 14 * dx - 4), (float)(Centre + 14 * dy - 4), 8, 8);
                        using (var p = new Pen(C("#7B8794"), 1.5f)) g.DrawEllipse(p, (float)(Centre + 14 * dx - 4), (float)(Centre + 14 * dy - 4), 8, 8);
                    }
                    else Line(g, Centre, Centre, x, y, "#2F3640", 3.5);
                    Text(g, m.Name, Centre + 92 * dx, Centre + 92 * dy + 3, 9.5, "#5F6B7A", "middle");
                }
                Rect(g, 102, 102, 16, 16, "#404A57", null);
                Text(g, label, 110, 236, 10, "#5F6B7A", "middle");
            });
        }

        public static (byte[] png, int w, int h) Bars(OacRow r)
        {
            double left = OacFigureGeometry.BarsLeft, top = OacFigureGeometry.BarsTop, width = OacFigureGeometry.BarsWidth, plot = OacFigureGeometry.BarsPlot;
            var values = new[] { r.RatioXcValue, r.RatioXtValue, r.RatioYcValue, r.RatioYtValue };
            double max = OacFigureGeometry.BarsMax(values);
            double Y(double v) => OacFigureGeometry.BarsY(v, max);
            return Draw(260, 240, g =>
            {
                Rect(g, left, top, width, Y(0.2) - top, "#FDF0EE", null);
                Line(g, left, Y(0.2), left + width, Y(0.2), "#B03A2E", 1.4, new[] { 5.0, 3.0 });
                Text(g, "0.20", left - 4, Y(0.2) + 3, 9.5, "#B03A2E", "end");
                Line(g, left, top + plot, left + width, top + plot, "#AEB7C2", 1);
                double bw = OacFigureGeometry.BarsBarWidth;
                for (int i = 0; i < values.Length; i++)
                {
                    double centre = OacFigureGeometry.BarsCentre(i), v = values[i];
                    if (!double.IsNaN(v))
                    {
                        double barTop = Y(Math.Min(v, max));
                        Rect(g, centre - bw / 2, barTop, bw, top + plot - barTop, OacFigureGeometry.BarsFill(v), null);
                        Text(g, v.ToString("0.000", IC), centre, barTop - 3, 9.5, "#2F3640", "middle");
                    }
                    else Text(g, "—", centre, top + plot - 4, 10, "#9AA5B1", "middle");
                    Text(g, OacReportText.BarLabels[i], centre, top + plot + 15, 10, "#5F6B7A", "middle", "Tahoma", rtl: true);
                }
            });
        }

        private static (byte[] png, int w, int h) Draw(int w, int h, Action<Graphics> paint)
        {
            using (var bmp = new Bitmap((int)Math.Ceiling(w * Scale), (int)Math.Ceiling(h * Scale)))
            {
                // The resolution grows with the scale, so the picture keeps its CSS size.
                bmp.SetResolution(96 * Scale, 96 * Scale);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    g.PageUnit = GraphicsUnit.Pixel;
                    g.ScaleTransform(Scale, Scale);
                    g.Clear(Color.White);
                    paint(g);
                }
                using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); return (ms.ToArray(), w, h); }
            }
        }

        private static void Rect(Graphics g, double x, double y, double w, double h, string fill, string stroke)
        {
            using (var b = new SolidBrush(C(fill))) g.FillRectangle(b, (float)x, (float)y, (float)w, (float)h);
            if (stroke != null) using (var p = new Pen(C(stroke), 1)) g.DrawRectangle(p, (float)x, (float)y, (float)w, (float)h);
        }

        private static void Line(Graphics g, double x1, double y1, double x2, double y2, string color, double width, double[] dash = null)
        {
            using (var p = new Pen(C(color), (float)width))
            {
                // GDI+ dashes are multiples of the pen width; SVG dashes are px.
                if (dash != null) p.DashPattern = dash.Select(d => (float)(d / width)).ToArray();
                g.DrawLine(p, (float)x1, (float)y1, (float)x2, (float)y2);
            }
        }

        // y is the baseline, as in SVG.
        private static void Text(Graphics g, string text, double x, double y, double size, string color, string anchor, string family = "Segoe UI", bool rtl = false)
        {
            if (string.IsNullOrEmpty(text)) return;
            using (var font = new Font(family, (float)size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var b = new SolidBrush(C(color)))
            using (var fmt = new StringFormat(StringFormat.GenericTypographic))
            {
                if (rtl) fmt.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                float w = g.MeasureString(text, font, PointF.Empty, fmt).Width;
                float ascent = (float)size * font.FontFamily.GetCellAscent(FontStyle.Regular) / font.FontFamily.GetEmHeight(FontStyle.Regular);
                float x0 = anchor == "middle" ? (float)x - w / 2 : anchor == "end" ? (float)x - w : (float)x;
                // A right-to-left format lays the text out leftwards from its origin.
                g.DrawString(text, font, b, rtl ? x0 + w : x0, (float)y - ascent, fmt);
            }
        }

        private static Color C(string hex)
        {
            string h = hex.TrimStart('#');
            return Color.FromArgb(int.Parse(h.Substring(0, 2), NumberStyles.HexNumber),
                int.Parse(h.Substring(2, 2), NumberStyles.HexNumber), int.Parse(h.Substring(4, 2), NumberStyles.HexNumber));
        }
    }
}
