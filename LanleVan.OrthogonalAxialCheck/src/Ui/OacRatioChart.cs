using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// Bar chart of one ratio per stack against the limit. The colours are ok #2E9E5B,
    /// near #E0A000, over #D0463B, none #9AA5B1, ink #2F3640 and ticks #7B8794. Bars keep
    /// the order of the items they are given. A bar without a ratio shows as a short stub
    /// on the baseline, never as 0.00. The limit is a dashed redline at 0.2, with the
    /// over-limit zone shaded above it.
    ///
    /// <para>The kind stays a string. A spelling outside the known ones draws in the dim
    /// none colour.</para>
    /// </summary>
    public sealed class OacRatioChart : FrameworkElement
    {
        public static readonly DependencyProperty BarsProperty =
            DependencyProperty.Register(nameof(Bars), typeof(IEnumerable), typeof(OacRatioChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBarsChanged));

        public IEnumerable Bars
        {
            get => (IEnumerable)GetValue(BarsProperty);
            set => SetValue(BarsProperty, value);
        }

        private static readonly Brush Ok = Frozen("#2E9E5B");
        private static readonly Brush Near = Frozen("#E0A000");
        private static readonly Brush Over = Frozen("#D0463B");
        private static readonly Brush None = Frozen("#9AA5B1");
        private static readonly Brush Empty = HatchBrush();
        private static readonly Brush Zone = Frozen("#FDF0EE");
        private static readonly Brush Ink = Frozen("#2F3640");
        private static readonly Brush TickInk = Frozen("#7B8794");
        private static readonly Brush Grid = Frozen("#E6EAEF");
        private static readonly Pen LimitPen = FrozenPen("#B03A2E", 1.4, dashed: true);
        private static readonly Pen GridPen = FrozenPen("#E6EAEF", 1.0, dashed: false);
        private static readonly Pen AxisPen = FrozenPen("#AEB7C2", 1.0, dashed: false);

        /// <summary>The brush for a bar's kind. It is exposed so the legend swatch draws
        /// from the same table. Unknown spellings fall through to <see cref="None"/>.</summary>
        public static Brush BrushFor(string kind) => kind switch
        {
            "over" => Over, "near" => Near, "ok" => Ok, "empty" => Empty, _ => None,
        };

        public OacRatioChart()
        {
        }

        private static Brush HatchBrush()
        {
            var d = new DrawingGroup();
            d.Children.Add(new GeometryDrawing(Frozen("#F6F7F9"), null, new RectangleGeometry(new Rect(0, 0, 6, 6))));
            var g = new GeometryGroup();
            g.Children.Add(new LineGeometry(new Point(0, 6), new Point(6, 0)));
            d.Children.Add(new GeometryDrawing(null, new Pen(Frozen("#C9D0D8"), 1), g));
            var b = new DrawingBrush(d)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 6, 6),
                ViewportUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None,
            };
            b.Freeze();
            return b;
        }

        private static void OnBarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (OacRatioChart)d;
            // The chart moves its handler from the old collection to the new one, so an old list
            // cannot keep redrawing it after a swap.
            if (e.OldValue is INotifyCollectionChanged oldC) oldC.CollectionChanged -= c.OnItems;
            // Only observable collections redraw on add or remove. A plain list needs a new Bars
            // value to repaint.
            if (e.NewValue is INotifyCollectionChanged newC) newC.CollectionChanged += c.OnItems;
        }

        private void OnItems(object? sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

        /// <summary>
        /// With no bound on space, the chart asks for 600 by 320. Otherwise it takes the full width
        /// and at most 420 of the height.
        /// </summary>
        protected override Size MeasureOverride(Size available) => new(
            double.IsInfinity(available.Width) ? 600 : available.Width,
            double.IsInfinity(available.Height) ? 320 : Math.Min(available.Height, 420));

        protected override void OnRender(DrawingContext dc)
        {
            double W = ActualWidth, H = ActualHeight;
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, W, H));
            // Items that are not OacBar are dropped silently. A null Bars value draws an empty
            // chart with its axis and redline.
            var bars = (Bars ?? Array.Empty<OacBar>()).OfType<OacBar>().ToList();
            const double padL = 46, padR = 12;
            double padT = 14, padB = 34, plotW = Math.Max(10, W - padL - padR), plotH = Math.Max(10, H - padT - padB);
            // The top of the scale is 15% above the largest ratio, but never below 0.3, so the 0.2
            // line always sits inside the plot. A ratio of 0.5 gives a top of 0.575. NaN ratios
            // are left out of this.
            double max = Math.Max(0.3, bars.Where(b => !double.IsNaN(b.Ratio)).Select(b => b.Ratio).DefaultIfEmpty(0).Max() * 1.15);
            double Y(double r) => padT + plotH * (1 - r / max);

            // The over-limit zone above the 0.2 redline, so a bar's excess reads against the marker
            dc.DrawRectangle(Zone, null, new Rect(padL, padT, plotW, Math.Max(0, Y(0.2) - padT)));
            // Ticks go every 0.05 up to a top of 0.6 and every 0.2 above it. Both steps land on
            // 0.2, which is drawn in the over colour.
            double step = max > 0.6 ? 0.2 : 0.05;
            // The 1e-9 tolerance keeps a tick that adding floating-point steps puts just past max.
            // Equality against 0.2 uses the same tolerance.
            for (double g = 0; g <= max + 1e-9; g += step)
            {
                dc.DrawLine(GridPen, new Point(padL, Y(g)), new Point(padL + plotW, Y(g)));
                Text(dc, g.ToString("0.00", CultureInfo.InvariantCulture), padL - 6, Y(g), 10.5, Math.Abs(g - 0.2) < 1e-9 ? Over : TickInk, anchorRight: true, middle: true);
            }
            dc.DrawLine(AxisPen, new Point(padL, padT + plotH), new Point(padL + plotW, padT + plotH));
            dc.DrawLine(LimitPen, new Point(padL, Y(0.2)), new Point(padL + plotW, Y(0.2))); // the 0.2 redline on top of the grid and the axis

            if (bars.Count == 0) return;

            double slot = plotW / bars.Count;
            // Bars fill 62% of their slot, kept between 3 and 36 units wide. A 100 unit slot gives
            // 36, and a 20 unit slot gives 12.4.
            double bw = Math.Max(3, Math.Min(36, slot * 0.62));
            // A 22 unit slot is about the width of one "0.00" label at 10 pt.
            bool showLabels = slot >= 22; // narrow slots keep their axis and lose their labels

            for (int i = 0; i < bars.Count; i++)
            {
                var b = bars[i];
                double cx = padL + slot * (i + 0.5);
                var brush = BrushFor(b.Kind);
                // Only the bar, its value and its stub are faded. Pop comes before the label, so
                // axis labels stay at full strength.
                dc.PushOpacity(b.Confirmed ? 1.0 : 0.40); // unticked bars faded to 40%, the limit stays at full strength
                if (double.IsNaN(b.Ratio))
                {
                    // A short stub on the baseline: a blank column would read as 0.00
                    dc.DrawRectangle(None, null, new Rect(cx - bw / 2, padT + plotH - 3, bw, 3));
                }
                else
                {
                    // Ratios above the scale are clamped to its top. Because max is at least 15%
                    // above the largest ratio, this clamp does not come into play for non-NaN
                    // values.
                    double barTop = Y(Math.Min(b.Ratio, max));
                    dc.DrawRectangle(brush, null, new Rect(cx - bw / 2, barTop, bw, padT + plotH - barTop));
                    if (showLabels)
                        Text(dc, b.Ratio.ToString("0.00", CultureInfo.InvariantCulture), cx, barTop - 13, 10, Ink, anchorRight: false, middle: false, centre: true);
                }
                dc.Pop();
                if (showLabels)
                    Text(dc, b.Label, cx, padT + plotH + 6, 10.5, Ink, anchorRight: false, middle: false, centre: true);
            }
        }

        private void Text(DrawingContext dc, string s, double x, double y, double size, Brush fg,
            bool anchorRight, bool middle, bool centre = false)
        {
            var ft = new FormattedText(s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, fg, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            double x0 = centre ? x - ft.Width / 2 : anchorRight ? x - ft.Width : x;
            double y0 = middle ? y - ft.Height / 2 : y;
            dc.DrawText(ft, new Point(x0, y0));
        }

        private static Brush Frozen(string hex)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); b.Freeze(); return b;
        }

        private static Pen FrozenPen(string hex, double t, bool dashed)
        {
            var p = new Pen(Frozen(hex), t);
            // The dash lengths 5 and 3 are in multiples of the pen thickness.
            if (dashed) p.DashStyle = new DashStyle(new double[] { 5, 3 }, 0);
            p.Freeze();
            return p;
        }
    }

    /// <summary>
    /// Turns a kind string into its legend swatch brush. A null or non-string value maps to the
    /// none colour.
    /// </summary>
    public sealed class OacLegendBrush : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => OacRatioChart.BrushFor(value as string ?? "");
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
