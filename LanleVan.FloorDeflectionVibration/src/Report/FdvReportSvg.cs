/*
 * Draws the report's figures: the deflection-versus-frequency chart, the floor plan, a beam's
 * deflected shape, a bay sketch, a section sketch and a load bar. Each figure has one private Draw
 * method that paints onto an IFigureCanvas, so the SVG string, the PNG bytes and the window's own
 * canvas all get the same drawing. The public methods wrap that drawer in an SvgCanvas or a
 * PngCanvas, or paint onto a caller's canvas and return the layout. Layout (the chart axes or the
 * plan frame) is computed once per call and handed to the drawer. The SVG forms also carry data-*
 * attributes with round-trip numbers that match what was drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;
using LanleVan.FloorDeflectionVibration.Harvest;
using LanleVan.FloorDeflectionVibration.Ui;

namespace LanleVan.FloorDeflectionVibration.Report
{
    /// <summary>
    /// The one contract that makes "the figure on screen" and "the figure in the report" the same — both
    /// read from the same FdvChart/Ui model. SVG is the primary form (static, vector, clickable).
    /// </summary>
    public static class FdvReportSvg
    {
        /// <summary>
        /// Every number-to-text conversion goes through this culture, so decimal points do not
        /// change with the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>The bar and full-bar background colour of a band.</summary>
        public static string BandColor(string band) => band switch
        {
            "low" => "#CFEAD8", "ok" => "#6DBE8A", "near" => "#F2C14E", "over" => "#E8826F", "far" => "#C0392B", _ => "#D5DCE3"
        };

        /// <summary>
        /// "outOfScope" shares the amber of "near"; any other kind, "ok" included, falls to green.
        /// </summary>
        private static string PointColor(string kind) => kind switch { "over" => "#D0463B", "near" => "#E0A000", "outOfScope" => "#E0A000", _ => "#2E9E5B" };

        // ---- emission helpers ----
        private static string Svg(double w, double h, string cls, string id, Dictionary<string, string> data, Action<IFigureCanvas> draw)
        {
            // The drawer fills the canvas first; Finish then yields the finished markup for the
            // whole figure.
            var c = new SvgCanvas(w, h, cls, id, data);
            draw(c);
            return c.Finish();
        }

        /// <summary>
        /// Display text with at most two decimals: 3.456 gives "3.46" and 2.0 gives "2".
        /// </summary>
        private static string N(double v) => v.ToString("0.##", IC);
        /// <summary>
        /// Round-trip format, so a data-* value parses back to exactly the double that was drawn.
        /// </summary>
        private static string R(double v) => v.ToString("R", IC);
        /// <summary>
        /// ToDictionary throws on a repeated key, so each attribute name may appear only once per
        /// call.
        /// </summary>
        private static Dictionary<string, string> D(params (string, string)[] kv) => kv.ToDictionary(x => x.Item1, x => x.Item2);

        private static byte[] Png(double w, double h, Action<IFigureCanvas> draw)
        {
            // The bytes are taken inside the using block, before the canvas is disposed.
            using (var c = new PngCanvas(w, h, 2.5)) { draw(c); return c.Png(); }
        }

        /// <summary>
        /// Plot box in px (left, top, width, height) and the ends of both logarithmic axes.
        /// </summary>
        private sealed class ChartAxes
        {
            public double L, T, W, H, X0, X1, Y0, Y1;
            /// <summary>
            /// Clamps the deflection into [X0, X1], so points outside land on the edge; then it
            /// places it by its fraction of the log range. With X0=1, X1=100 and W=200, d=10 is
            /// halfway and maps to L+100.
            /// </summary>
            public double X(double d) => L + (Math.Log10(Math.Min(Math.Max(d, X0), X1)) - Math.Log10(X0)) / (Math.Log10(X1) - Math.Log10(X0)) * W;
            /// <summary>
            /// Inverted, because screen y grows downward: Y1 maps to T and Y0 maps to T+H.
            /// </summary>
            public double Y(double f) => T + H - (Math.Log10(Math.Min(Math.Max(f, Y0), Y1)) - Math.Log10(Y0)) / (Math.Log10(Y1) - Math.Log10(Y0)) * H;
        }

        private static ChartAxes Axes(IReadOnlyList<FdvChartPoint> all, double width, double height)
        {
            // With no points the defaults 1 and 30 stand in for the data range.
            double dMin = all.Select(p => p.DeltaIs).DefaultIfEmpty(1).Min();
            double dMax = all.Select(p => p.DeltaIs).DefaultIfEmpty(30).Max();
            // Required minimum frequencies are included, so every limit line stays inside the
            // plot.
            double fMin = Math.Min(all.Select(p => p.F).DefaultIfEmpty(3).Min(), all.Select(p => p.FMin).DefaultIfEmpty(4).Min());
            double fMax = Math.Max(all.Select(p => p.F).DefaultIfEmpty(12).Max(), all.Select(p => p.FMin).DefaultIfEmpty(4).Max());
            // Margins are 46 px left for y labels, 22 px top, 62 px right for the "Hz" limit
            // labels and 34 px bottom. The ranges always span at least 1–10 mm and 2–12 Hz, padded
            // by 0.8 and 1.25 before FdvChart.Down and Up round them. For example, dMin=2 and
            // dMax=20 give Down(1) and Up(25).
            return new ChartAxes
            {
                L = 46, T = 22, W = width - 46 - 62, H = height - 22 - 34,
                X0 = Ui.FdvChart.Down(Math.Min(dMin * 0.8, 1)), X1 = Ui.FdvChart.Up(Math.Max(dMax * 1.25, 10)),
                Y0 = Ui.FdvChart.Down(Math.Min(fMin * 0.8, 2)), Y1 = Ui.FdvChart.Up(Math.Max(fMax * 1.25, 12)),
            };
        }

        /// <summary>The chart's SVG — plain XML (fixed data-* and ids), comparable character for character.</summary>
        public static string Chart(IReadOnlyList<FdvChartPoint> points, double width, double height, FdvChartPoint only = null, string id = "chart")
        {
            // One ChartAxes feeds both the attributes and the drawing, so the two cannot disagree.
            var a = Axes(points, width, height);
            // With the plot box and axis ends in the markup, a consumer can turn a pixel position
            // back into Δis and f using the same log mapping.
            return Svg(width, height, "chart", id,
                D(("data-l", R(a.L)), ("data-t", R(a.T)), ("data-w", R(a.W)), ("data-h", R(a.H)), ("data-x0", R(a.X0)), ("data-x1", R(a.X1)), ("data-y0", R(a.Y0)), ("data-y1", R(a.Y1))),
                c => DrawChart(c, a, points, width, height, only));
        }

        /// <summary>
        /// Same axes and drawing as Chart, but without the attributes around it.
        /// </summary>
        public static byte[] ChartPng(IReadOnlyList<FdvChartPoint> points, double width, double height, FdvChartPoint only = null)
            => Png(width, height, c => DrawChart(c, Axes(points, width, height), points, width, height, only));

        /// <summary>The window's chart draws through this onto its own canvas, and gets back the plot box and the axis ends.</summary>
        public static (double L, double T, double W, double H, double X0, double X1, double Y0, double Y1) ChartOn(IFigureCanvas c, IReadOnlyList<FdvChartPoint> points, double width, double height)
        {
            // The returned box and axis ends let the window map mouse positions with the same
            // formulas.
            var a = Axes(points, width, height);
            DrawChart(c, a, points, width, height, null);
            return (a.L, a.T, a.W, a.H, a.X0, a.X1, a.Y0, a.Y1);
        }

        private static void DrawChart(IFigureCanvas c, ChartAxes a, IReadOnlyList<FdvChartPoint> points, double width, double height, FdvChartPoint only)
        {
            // With a single point, only that point and its own FMin line are drawn, at radius 5.5
            // instead of 4. The axes and the steel-curve test still come from the full list.
            var pts = only != null ? new[] { only } : points.ToArray();
            c.Rect(0, 0, width, height, "#FFFFFF");
            var ticks = Ui.FdvChart.Ticks(a.X0, a.X1).ToList();
            var xTicks = new List<double>();
            // Greedy label thinning. Ticks on exact powers of ten (log10 an integer within 1e-9)
            // are tried first, so 1, 10 and 100 keep their labels. Other ticks are labelled only
            // if they stay clear of every label already chosen.
            foreach (var t in ticks.OrderBy(t => Math.Abs(Math.Log10(t) - Math.Round(Math.Log10(t))) < 1e-9 ? 0 : 1))
            {
                var lbl = t.ToString("0.##", IC);
                // The gap needed grows with both labels' lengths: "2" next to "3" needs
                // (1+1)*2.9+6 = 11.8 px.
                if (xTicks.All(o => Math.Abs(a.X(o) - a.X(t)) >= (lbl.Length + o.ToString("0.##", IC).Length) * 2.9 + 6)) xTicks.Add(t);
            }
            // Every tick keeps its grid line; only the thinned set gets text.
            foreach (var t in ticks)
            {
                c.Line(a.X(t), a.T, a.X(t), a.T + a.H, "#E3E7EC");
                if (xTicks.Contains(t)) c.Text(a.X(t), a.T + a.H + 13, t.ToString("0.##", IC), 9.5, "#2F3640", "middle");
            }
            // Y ticks are all labelled, with no thinning.
            foreach (var t in Ui.FdvChart.Ticks(a.Y0, a.Y1))
            {
                c.Line(a.L, a.Y(t), a.L + a.W, a.Y(t), "#E3E7EC");
                c.Text(a.L - 5, a.Y(t) + 3, t.ToString("0.##", IC), 9.5, "#2F3640", "end");
            }
            // The axes are drawn after the grid so they lie over it.
            c.Line(a.L, a.T + a.H, a.L + a.W, a.T + a.H, "#5F6B7A");
            c.Line(a.L, a.T, a.L, a.T + a.H, "#5F6B7A");
            c.Text(a.L + a.W / 2, height - 4, "Δis (mm), log", 10.5, "#2F3640", "middle");
            c.Text(4, a.T - 9, "f (Hz)", 10.5, "#2F3640", "start");
            // The curve f = 18/√Δis stays inside the plot only for Δis from (18/Y1)² to (18/Y0)²,
            // clipped to X0..X1. For Y1=20 it starts at 0.81 mm. On log-log axes the curve is a
            // straight line of slope −1/2, so one segment between the two ends draws it exactly.
            double xa = Math.Max(a.X0, Math.Pow(18 / a.Y1, 2)), xb = Math.Min(a.X1, Math.Pow(18 / a.Y0, 2));
            c.Line(a.X(xa), a.Y(18 / Math.Sqrt(xa)), a.X(xb), a.Y(18 / Math.Sqrt(xb)), "#1BA1E2", 2, null, false, D(("data-curve", "18")));
            c.Text(a.X(xb) + 3, a.Y(18 / Math.Sqrt(xb)) - 3, "f = 18 / √Δis", 9.5, "#1591D0", "start");
            // Tested on the full list, so the steel curve also shows when a single non-steel point
            // is drawn among steel rows.
            if (points.Any(p => p.Steel))
            {
                // g in mm/s² (9810) because Δis is in mm. That turns 0.18√(g/Δis) into sk/√Δis
                // with sk ≈ 17.83.
                double sk = 0.18 * Math.Sqrt(9.81e3);
                // The same clipping as the 18 curve, using sk.
                double xa2 = Math.Max(a.X0, Math.Pow(sk / a.Y1, 2)), xb2 = Math.Min(a.X1, Math.Pow(sk / a.Y0, 2));
                c.Line(a.X(xa2), a.Y(sk / Math.Sqrt(xa2)), a.X(xb2), a.Y(sk / Math.Sqrt(xb2)), "#6B4FA0", 1.6, new[] { 6.0, 3.0 }, false, D(("data-curve", "steel")));
                c.Text(a.X(xa2) + 6, a.Y(sk / Math.Sqrt(xa2)) + 12, "f = 0.18 √(g / Δis)", 9.5, "#6B4FA0", "start");
            }
            // One dashed line per distinct required frequency among the drawn points, labelled in
            // the right margin with one decimal.
            foreach (var fm in pts.Select(p => p.FMin).Distinct().OrderBy(v => v))
            {
                c.Line(a.L, a.Y(fm), a.L + a.W, a.Y(fm), "#B03A2E", 1.3, new[] { 5.0, 3.0 });
                c.Text(a.L + a.W + 3, a.Y(fm) + 3, fm.ToString("0.0", IC) + " Hz", 9.5, "#B03A2E", "start");
            }
            // Draw order is "ok" first, then the rest, then "over". A stable sort keeps row order
            // within each group, and failing points end up on top where markers overlap.
            foreach (var p in pts.OrderBy(p => p.Kind == "over" ? 3 : p.Kind == "ok" ? 1 : 2))
                c.Circle(a.X(p.DeltaIs), a.Y(p.F), only != null ? 5.5 : 4, PointColor(p.Kind), "#FFFFFF", 1.2,
                    D(("data-dis", R(p.DeltaIs)), ("data-f", R(p.F)), ("data-row", p.Label)));
        }

        // ---------------- Plan / Panel ----------------

        private static (double minX, double maxY, double k, double pad, double h) PlanFrame(IReadOnlyList<PlanPanel> panels, double width, double maxHeight)
        {
            // Min and Max throw on an empty list. Plan and PlanPng return early when no panel
            // has vertices.
            var xs = panels.SelectMany(p => p.Xs).ToList();
            var ys = panels.SelectMany(p => p.Ys).ToList();
            double minX = xs.Min(), maxX = xs.Max(), minY = ys.Min(), maxY = ys.Max();
            // The scale fits the bounding box into both limits less 14 px padding per side, taking
            // the tighter one. Max(...,1) keeps a zero extent from dividing by zero. A 10000×5000
            // extent in 600×400 gives min(572/10000, 372/5000) = 0.0572.
            double pad = 14, k = Math.Min((width - 2 * pad) / Math.Max(maxX - minX, 1), (maxHeight - 2 * pad) / Math.Max(maxY - minY, 1));
            // The height is only what the scaled plan needs: 5000·0.0572+28 ≈ 314 px. minX and
            // maxY are returned because y is flipped about maxY.
            return (minX, maxY, k, pad, (maxY - minY) * k + 2 * pad);
        }

        /// <summary>The SVG of the plan and its panels.</summary>
        public static string Plan(string story, IReadOnlyList<PlanPanel> panels, double width, double maxHeight, IReadOnlyList<PlanBeam> beams = null)
        {
            // The caller gets an empty string rather than an empty SVG element.
            if (!panels.Any(p => p.Xs.Length > 0)) return "";
            var f = PlanFrame(panels, width, maxHeight);
            return Svg(width, f.h, "plan", null, D(("data-story", story)), c => DrawPlan(c, panels, f, beams));
        }

        public static (byte[] png, double w, double h) PlanPng(IReadOnlyList<PlanPanel> panels, double width, double maxHeight, IReadOnlyList<PlanBeam> beams = null)
        {
            // The PNG form reports empty bytes and a height of 0 for the same case.
            if (!panels.Any(p => p.Xs.Length > 0)) return (Array.Empty<byte>(), width, 0);
            var f = PlanFrame(panels, width, maxHeight);
            return (Png(width, f.h, c => DrawPlan(c, panels, f, beams)), width, f.h);
        }

        /// <summary>The window's plan draws through this; it gets back the drawing's height and the model-to-px mapping.</summary>
        public static (double h, Func<double, double, (double X, double Y)> at) PlanOn(IFigureCanvas c, IReadOnlyList<PlanPanel> panels, double width, double maxHeight, IReadOnlyList<PlanBeam> beams = null)
        {
            // No vertex check here, so callers must pass at least one panel with vertices.
            var f = PlanFrame(panels, width, maxHeight);
            DrawPlan(c, panels, f, beams);
            // The same mapping as P in DrawPlan: x shifted by minX, y flipped about maxY, both
            // scaled by k.
            return (f.h, (x, y) => (f.pad + (x - f.minX) * f.k, f.pad + (f.maxY - y) * f.k));
        }

        /// <summary>The pale form of a band colour (65% white), shared by SVG, PDF and DOCX.</summary>
        public static string Pale(string hex)
        {
            // Expects "#RRGGBB"; a shorter string makes Substring throw.
            int r = Convert.ToInt32(hex.Substring(1, 2), 16), g = Convert.ToInt32(hex.Substring(3, 2), 16), b = Convert.ToInt32(hex.Substring(5, 2), 16);
            // Moves each channel 65% of the way toward 255 and truncates. 0x6D = 109 becomes
            // 109+146·0.65 = 203.9, which gives 203 (CB).
            static int lift(int v) => (int)(v + (255 - v) * 0.65);
            return "#" + lift(r).ToString("X2", IC) + lift(g).ToString("X2", IC) + lift(b).ToString("X2", IC);
        }

        /// <summary>
        /// Layers go fills, beams, supports, then arrows and text, so labels always sit on top.
        /// </summary>
        private static void DrawPlan(IFigureCanvas c, IReadOnlyList<PlanPanel> panels, (double minX, double maxY, double k, double pad, double h) f, IReadOnlyList<PlanBeam> beams = null)
        {
            (double, double) P(double x, double y) => (f.pad + (x - f.minX) * f.k, f.pad + (f.maxY - y) * f.k);

            // Steel-formula panels get the pale form of their band colour.
            foreach (var p in panels)
                c.Polygon(p.Xs.Select((x, i) => P(x, p.Ys[i])).ToList(),
                    p.Row.SteelFormula ? Pale(BandColor(p.Band)) : BandColor(p.Band),
                    "#FFFFFF", 1.5, D(("data-row", p.Row.Name), ("data-band", p.Band)));
            // Each beam is stroked twice, first 5.5 px dark and then 3 px in band colour, which
            // gives a dark outline. Only the top stroke carries the data attributes.
            foreach (var b in beams ?? Array.Empty<PlanBeam>())
            {
                var (ax, ay) = P(b.X1, b.Y1);
                var (bx, by) = P(b.X2, b.Y2);
                c.Line(ax, ay, bx, by, "#2F3640", 5.5);
                c.Line(ax, ay, bx, by, BandColor(b.Band), 3, null, false, D(("data-beam", b.Row.Name), ("data-band", b.Band)));
            }
            // Support entries without exactly four coordinates are skipped.
            foreach (var p in panels)
                foreach (var s in p.Supports)
                    if (s.Length == 4) c.Polyline(new[] { P(s[0], s[1]), P(s[2], s[3]) }, "#404A57", 3, true);
            foreach (var p in panels)
            {
                // The span arrow is trimmed by 10% at each end and has two heads; Arrow drops it
                // when shorter than 20 px.
                if (p.Span != null && p.Span.Length == 4)
                {
                    var (ax, ay) = P(p.Span[0], p.Span[1]);
                    var (bx, by) = P(p.Span[2], p.Span[3]);
                    Arrow(c, ax, ay, bx, by, 0.10, "#2F3640", 1.1);
                }
                // Panels narrower than 22 px in either direction get no text, and the ratio line
                // needs 34 px.
                double bw = (p.Xs.Max() - p.Xs.Min()) * f.k, bh = (p.Ys.Max() - p.Ys.Min()) * f.k;
                if (Math.Min(bw, bh) < 22) continue;
                // Text is centred on the average of the vertices, not the area centroid.
                var (mx, my) = P(p.Xs.Average(), p.Ys.Average());
                // White text on the dark "far" fill. A steel panel's "far" is paled, so it keeps
                // dark text.
                string fill = p.Band == "far" && !p.Row.SteelFormula ? "#FFFFFF" : "#2F3640";
                c.Text(mx, my - 2, p.Row.Label, 9.5, fill, "middle", true);
                if (p.RatioText.Length > 0 && Math.Min(bw, bh) >= 34)
                    c.Text(mx, my + 10, p.RatioText, 9, fill, "middle");
            }
        }

        // ---------------- Beam shape ----------------

        public static string BeamShape(FdvBeamRow row, double width, double height)
        {
            // Without a result, data-max falls back to 0.
            var shape = row.Result?.TotalShape;
            return Svg(width, height, "beam", null, D(("data-beam", row.Name), ("data-max", R(shape?.Max ?? 0))), c => DrawBeamShape(c, row, width, height));
        }

        public static byte[] BeamShapePng(FdvBeamRow row, double width, double height) => Png(width, height, c => DrawBeamShape(c, row, width, height));

        private static void DrawBeamShape(IFigureCanvas c, FdvBeamRow row, double width, double height)
        {
            c.Rect(0, 0, width, height, "#FFFFFF");
            var r = row.Result;
            var beam = row.Mapping.Beam;
            var shape = r?.TotalShape;
            // The beam is a horizontal line at y=46 with 30 px side margins; deflection is drawn
            // downward from it.
            double x0 = 30, x1 = width - 30, y0 = 46;
            double L = beam.LengthMm;

            c.Line(x0, y0, x1, y0, "#404A57", 3);
            void Tri(double x)
            {
                c.Polygon(new[] { (x, y0 + 2), (x - 7, y0 + 13), (x + 7, y0 + 13) }, "#FFFFFF", "#404A57", 1.2);
            }
            // A fixed end at the root has five hatch strokes on the side away from the beam. dir=1
            // at the start, so the strokes lean left of x0.
            if (beam.Cantilever) // fixed — hatch
            {
                double wx = beam.RootAtStart ? x0 : x1;
                int dir = beam.RootAtStart ? 1 : -1;
                c.Line(wx, y0 - 14, wx, y0 + 14, "#404A57", 2);
                for (int i = -2; i <= 2; i++) c.Line(wx, y0 + i * 6, wx - dir * 7, y0 + i * 6 + 5, "#404A57");
            }
            else
            {
                Tri(x0); Tri(x1);
            }
            // Each value is placed as a distance from the start, and the first and last are
            // dropped. [0, 4000, 9000] with L=9000 gives one inner support at 4000.
            if (r != null && !beam.Cantilever)
                foreach (var cum in r.SubSpansMm.Skip(1).Take(Math.Max(0, r.SubSpansMm.Count - 2)))
                    Tri(x0 + cum / Math.Max(L, 1) * (x1 - x0));

            c.Text((x0 + x1) / 2, 18, "L = " + N(L / 1000) + " m", 10.5, "#2F3640", "middle");

            // Without a result or a shape, only the beam, supports and span are drawn.
            if (shape == null || r == null) return;
            // A near-zero maximum would make k enormous, so a text replaces the curve.
            if (shape.Max < 0.005)
            {
                c.Text((x0 + x1) / 2, y0 + 30, "Δ ≈ 0 mm", 10, "#2F3640", "middle", false, D(("data-dmax", R(shape.Max))));
                return;
            }
            double depth = height - y0 - 34;
            // The maximum deflection fills the free depth: height 180 gives depth 100, and Max=2
            // mm gives 50 px/mm.
            double k = depth / Math.Max(shape.Max, 1e-9);
            // Positions are measured from the first sample and scaled over the beam length.
            double X(double x) => x0 + (x - shape.X[0]) / Math.Max(L, 1) * (x1 - x0);
            // Upward (negative) ordinates are clipped to 0, so the curve never rises above the
            // beam line.
            var pts = shape.X.Select((x, i) => (X(x), y0 + Math.Max(0, shape.W[i]) * k)).ToList();
            c.Polyline(pts, "#1BA1E2", 2);
            // The limit comes from the first floor-mode or deflection check; with none, the label
            // shows only Δ.
            var crit = r.Rows.FirstOrDefault(z => z.Check == SteelCheck.FloorMode || z.Check == SteelCheck.Deflection);
            double xm = X(shape.AtMax);
            c.Line(xm, y0, xm, y0 + shape.Max * k, "#5F6B7A", 1, new[] { 3.0, 2.0 });
            string dtxt = "Δ = " + N(shape.Max) + " mm" + (crit == null ? "" : " / " + N(crit.Limit) + " mm");
            string anchor;
            double tx;
            // Within 90 px of an end the label hangs inward to stay on the canvas. For width 400
            // (x1=370), xm=300 is past 280, so the text ends at min(304, 396).
            if (xm < x0 + 90) { tx = Math.Max(xm - 4, 4); anchor = "start"; }
            else if (xm > x1 - 90) { tx = Math.Min(xm + 4, width - 4); anchor = "end"; }
            else { tx = xm; anchor = "middle"; }
            c.Text(tx, y0 + shape.Max * k + 14, dtxt, 10, "#2F3640", anchor, false, D(("data-dmax", R(shape.Max))));
        }

        // ---------------- Bay sketch ----------------

        public static string Bay(FloorPanel p, double width, double height)
            => p.CornersX.Count < 3 ? "" : Svg(width, height, "bay", null, D(("data-span", R(p.SpanMm))), c => DrawBay(c, p, width, height));

        /// <summary>
        /// Unlike Bay, this has no check for fewer than three corners.
        /// </summary>
        public static byte[] BayPng(FloorPanel p, double width, double height) => Png(width, height, c => DrawBay(c, p, width, height));

        private static void DrawBay(IFigureCanvas c, FloorPanel p, double width, double height)
        {
            // Support ends count toward the extent, so supports reaching past the outline stay in
            // view.
            double minX = Enumerable.Concat(p.CornersX, p.SupportSegments.SelectMany(s => new[] { s[0], s[2] })).Min();
            double maxX = Enumerable.Concat(p.CornersX, p.SupportSegments.SelectMany(s => new[] { s[0], s[2] })).Max();
            double minY = Enumerable.Concat(p.CornersY, p.SupportSegments.SelectMany(s => new[] { s[1], s[3] })).Min();
            double maxY = Enumerable.Concat(p.CornersY, p.SupportSegments.SelectMany(s => new[] { s[1], s[3] })).Max();
            double pad = 44;
            // The 44 px padding leaves room for support labels and the local-axis arrow.
            double k = Math.Min((width - 2 * pad) / Math.Max(maxX - minX, 1), (height - 2 * pad) / Math.Max(maxY - minY, 1));
            // The drawing is centred along whichever axis has slack after fitting.
            double ox = pad + (width - 2 * pad - (maxX - minX) * k) / 2;
            double oy = pad + (height - 2 * pad - (maxY - minY) * k) / 2;
            double X(double x) => ox + (x - minX) * k;
            double Y(double y) => oy + (maxY - y) * k;

            c.Rect(0, 0, width, height, "#FFFFFF");
            c.Polygon(p.CornersX.Select((x, i) => (X(x), Y(p.CornersY[i]))).ToList(), "#EEF1F4", "#9AA5B1");
            // Support ids pair with SupportSegments by index, start list then end list. Missing
            // labels fall back to the id, and missing ids to "".
            var supportBeams = p.SupportBeamsStart.Concat(p.SupportBeamsEnd).ToList();
            var labels = p.SupportLabels.ToList();
            for (int i = 0; i < p.SupportSegments.Count; i++)
            {
                var s = p.SupportSegments[i];
                if (s.Length != 4) continue;
                string beamId = i < supportBeams.Count ? supportBeams[i] : "";
                string label = i < labels.Count ? labels[i] : beamId;
                c.Line(X(s[0]), Y(s[1]), X(s[2]), Y(s[3]), "#404A57", 4, null, true, D(("data-support", beamId)));
                double cx = (X(s[0]) + X(s[2])) / 2, cy = (Y(s[1]) + Y(s[3])) / 2;
                double dx = X(s[2]) - X(s[0]), dy = Y(s[3]) - Y(s[1]);
                double llen = Math.Max(Math.Sqrt(dx * dx + dy * dy), 1e-9);
                // Unit normal of the segment in screen space; the 1e-9 floor avoids dividing by
                // zero.
                double nx = -dy / llen, ny = dx / llen;
                double ccx = X(p.CornersX.Average()), ccy = Y(p.CornersY.Average());
                // A positive dot product with the direction to the panel centre means the normal
                // points inward. It is flipped so labels sit outside the outline.
                if ((ccx - cx) * nx + (ccy - cy) * ny > 0) { nx = -nx; ny = -ny; }
                // A mostly vertical normal (a horizontal support) centres the text; otherwise the
                // text grows away from the segment.
                string anchor = Math.Abs(nx) < 0.5 ? "middle" : (nx > 0 ? "start" : "end");
                // Labels below a horizontal support drop 6 px more so their glyphs clear the thick
                // line.
                c.Text(cx + nx * 10, cy + ny * 10 + 3.5 + (Math.Abs(nx) < 0.5 && ny > 0 ? 6 : 0), label, 10, "#404A57", anchor, true);
            }
            if (p.SpanLine != null && p.SpanLine.Length == 4)
            {
                var (ax, ay) = (X(p.SpanLine[0]), Y(p.SpanLine[1]));
                var (bx, by) = (X(p.SpanLine[2]), Y(p.SpanLine[3]));
                Arrow(c, ax, ay, bx, by, 0.02, "#1591D0", 1.6);
                string txt = "L = " + (p.SpanMm / 1000).ToString("0.00", IC) + " m";
                double lx = (ax + bx) / 2, ly = (ay + by) / 2;
                // Estimated at 6.2 px per character: "L = 4.50 m" is about 62 px.
                double txtW = txt.Length * 6.2;
                // A horizontal arrow gets its label below. A vertical one gets it on the left when
                // at least 2 px of room remains, else on the right.
                bool vertical = Math.Abs(by - ay) > Math.Abs(bx - ax);
                if (!vertical)
                    c.Text(lx, ly + 14, txt, 11, "#1591D0", "middle", true, D(("data-l", R(p.SpanMm / 1000))));
                else if (lx - 6 - txtW >= 2)
                    c.Text(lx - 6, ly + 4, txt, 11, "#1591D0", "end", true, D(("data-l", R(p.SpanMm / 1000))));
                else
                    c.Text(lx + 6, ly + 4, txt, 11, "#1591D0", "start", true, D(("data-l", R(p.SpanMm / 1000))));
            }
            // Local axis 1 at LocalAngleDeg counter-clockwise from +X, drawn from (16, height−16).
            // Sin is subtracted because screen y grows downward, so 90° points straight up. At 22
            // px it passes Arrow's 20 px minimum.
            double ang = p.LocalAngleDeg * Math.PI / 180;
            double lx1 = 16 + 22 * Math.Cos(ang), ly1 = height - 16 - 22 * Math.Sin(ang);
            Arrow(c, 16, height - 16, lx1, ly1, 0.0, "#2F3640", 1.2, true);
            c.Text(lx1 + 3, ly1 - 2, "1", 9.5, "#2F3640", "start");
            c.Text(width - 4, height - 4, "X →, Y ↑", 9, "#5F6B7A", "end");
        }

        // ---------------- Section sketch ----------------

        public static string Section(SketchModel s, double ribSpacing, double width, double height)
            => Svg(width, height, "section", null, D(("data-bf", R(s.Bf)), ("data-h", R(s.H)), ("data-d", R(s.D)), ("data-as", R(s.As))), c => DrawSection(c, s, ribSpacing, width, height));

        public static byte[] SectionPng(SketchModel s, double ribSpacing, double width, double height) => Png(width, height, c => DrawSection(c, s, ribSpacing, width, height));

        /// <summary>The property card's sketch draws through this.</summary>
        public static void SectionOn(IFigureCanvas c, SketchModel s, double ribSpacing, double width, double height) => DrawSection(c, s, ribSpacing, width, height);

        private static void DrawSection(IFigureCanvas c, SketchModel s, double ribSpacing, double width, double height)
        {
            // The scale fits Bf across and H down, keeping 10 px extra at the bottom for the As
            // text. Width 300, height 200, Bf 1000 and H 300 give min(0.24, 0.433) = 0.24.
            double pad = 30, k = Math.Min((width - 2 * pad) / s.Bf, (height - 2 * pad - 10) / s.H);
            double ox = (width - s.Bf * k) / 2, oy = pad;
            c.Rect(0, 0, width, height, "#FFFFFF");
            List<(double X, double Y)> pts;
            // A strip, or a web as wide as the flange within 1e-6, is drawn as a plain rectangle;
            // otherwise as a T.
            if (s.IsStrip || s.Bw >= s.Bf - 1e-6)
                pts = new() { (ox, oy), (ox + s.Bf * k, oy), (ox + s.Bf * k, oy + s.H * k), (ox, oy + s.H * k) };
            else
            {
                double rx = ox + (s.Bf - s.Bw) / 2 * k, rx2 = rx + s.Bw * k;
                // Eight vertices around the T: flange top, down to the flange underside, in to the
                // web, down its sides and back.
                pts = new() { (ox, oy), (ox + s.Bf * k, oy), (ox + s.Bf * k, oy + s.Tf * k), (rx2, oy + s.Tf * k), (rx2, oy + s.H * k), (rx, oy + s.H * k), (rx, oy + s.Tf * k), (ox, oy + s.Tf * k) };
            }
            c.Polygon(pts, "#E3E7EC", "#5F6B7A");
            c.Text(width / 2, oy - 8, (s.IsStrip ? "b = " : "bf = ") + N(s.Bf) + " mm", 10, "#2F3640", "middle");
            c.Text(ox - 4, oy + s.H * k / 2, "h " + N(s.H), 10, "#2F3640", "end");
            if (!s.IsStrip)
            {
                c.Text(ox + s.Bf * k + 4, oy + s.Tf * k - 1, "tf " + N(s.Tf), 9.5, "#5F6B7A", "start");
                c.Text(width / 2, oy + s.H * k + 13, "bw " + N(s.Bw) + (ribSpacing > 0 ? ",  s = " + N(ribSpacing) : ""), 9.5, "#5F6B7A", "middle");
            }
            // Bars are shown only with positive As and an effective depth inside the section.
            if (s.As > 0 && s.D > 0 && s.D < s.H)
            {
                double ry = oy + s.D * k, mx = width / 2;
                // A strip gets six bars at (i+0.5)/6 of its width. A rib gets two bars a quarter
                // web width either side of the centre, at least 2.5 px.
                if (s.IsStrip)
                    for (int i = 0; i < 6; i++)
                        c.Circle(ox + (i + 0.5) * s.Bf * k / 6, ry, 2.2, "#D0463B");
                else
                {
                    double off = Math.Max(s.Bw * k / 4, 2.5);
                    c.Circle(mx - off, ry, 2.8, "#D0463B"); c.Circle(mx + off, ry, 2.8, "#D0463B");
                }
                c.Text(width - 4, ry + 3, "d " + N(s.D), 9.5, "#D0463B", "end");
                c.Text(width / 2, height - 3, "As = " + s.As.ToString("0.#", IC) + " mm²", 10, "#D0463B", "middle");
            }
        }

        // ---------------- load bar ----------------

        public static string LoadBar(LoadGroup g, double width)
            => Svg(width, 20, "loadbar", null, D(("data-own", R(g.Loads.OwnKPa)), ("data-dead", R(g.Loads.DeadKPa)), ("data-live", R(g.Loads.LiveKPa))), c => DrawLoadBar(c, g, width));

        public static byte[] LoadBarPng(LoadGroup g, double width) => Png(width, 20, c => DrawLoadBar(c, g, width));

        private static void DrawLoadBar(IFigureCanvas c, LoadGroup g, double width)
        {
            var l = g.Loads;
            {
                // 70 px on the right are kept for the total text.
                double barW = width - 70, x = 0;
                c.Rect(0, 0, width, 20, "#FFFFFF");
                // Segments stack left to right: own weight, dead, permanent live, transient live.
                // The pale last segment takes dark text.
                foreach (var (v, col, whiteText) in new[] { (l.OwnKPa, "#5F6B7A", true), (l.DeadKPa, "#9AA5B1", true), (l.PermanentLiveKPa, "#1591D0", true), (l.TransientLiveKPa, "#A9D6F0", false) })
                {
                    // Width is the value's share of ScaleKPa: with ScaleKPa 10 and barW 300, 2.5
                    // kPa is 75 px. Negative values count as 0, and ScaleKPa ≤ 0 draws no
                    // segments.
                    double bw = g.ScaleKPa > 0 ? Math.Max(v, 0) / g.ScaleKPa * barW : 0;
                    if (bw > 0) c.Rect(x, 2, bw, 16, col, "#FFFFFF");
                    // Values are printed only in segments at least 30 px wide.
                    if (bw >= 30) c.Text(x + bw / 2, 14, v.ToString("0.00", IC), 9.5, whiteText ? "#FFFFFF" : "#2F3640", "middle");
                    x += bw;
                }
                // The total sits just past the end of the drawn segments.
                c.Text(x + 5, 14, l.TotalKPa.ToString("0.00", IC) + " kPa", 10, "#2F3640", "start");
            }
        }

        // ---------------- helpers ----------------

        private static void Arrow(IFigureCanvas c, double ax, double ay, double bx, double by, double inset,
            string color = "#2F3640", double w = 1.1, bool oneWay = false)
        {
            double dx = bx - ax, dy = by - ay, len = Math.Sqrt(dx * dx + dy * dy);
            // Arrows under 20 px are dropped entirely, heads included.
            if (len < 20) return;
            dx /= len; dy /= len;
            // inset is the fraction cut from each end: 0.10 on 200 px leaves 20 px gaps.
            double ax2 = ax + dx * len * inset, ay2 = ay + dy * len * inset;
            double bx2 = bx - dx * len * inset, by2 = by - dy * len * inset;
            c.Line(ax2, ay2, bx2, by2, color, w);
            void Head(double tx, double ty, double ux, double uy)
            {
                // Each head is two strokes reaching 7 px back along the line and 3.5 px to either
                // side, meeting at the tip.
                c.Polyline(new[] { (tx - ux * 7 - uy * 3.5, ty - uy * 7 + ux * 3.5), (tx, ty), (tx - ux * 7 + uy * 3.5, ty - uy * 7 - ux * 3.5) }, color, w);
            }
            Head(bx2, by2, dx, dy);
            // Double-headed unless oneWay is set.
            if (!oneWay) Head(ax2, ay2, -dx, -dy);
        }
    }
}
