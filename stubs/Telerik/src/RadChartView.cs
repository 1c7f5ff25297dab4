// Stand-in for Telerik UI for WinForms' RadChartView (Telerik.WinControls.ChartView): the chart
// control with its area, grid, palette, axes and bar series that CynoVo calls. A series added to the
// chart gets one DataPointElement child per data point; the control draws the bars plainly.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.Charting;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Only the drawing differs from Telerik's control: OnPaint shows each categorical point as a
    /// bar, one band per distinct category split among its points, scaled to the largest value with
    /// a floor of 1, and draws grid lines only for a horizontal area. ShowTrackBall,
    /// ShowSmartLabels, ShowPanZoom, ShowTitle and the grid's stripe flags are only stored, whereas
    /// Telerik acts on them.
    /// </summary>
    public class RadChartView : Control
    {
        public RadChartView()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Area = new CartesianArea();
            Series = new ChartSeriesCollection(this);
        }

        public List<CartesianAxis> Axes { get; } = new List<CartesianAxis>();
        public ChartArea Area { get; }
        public ChartSeriesCollection Series { get; }
        public bool ShowTrackBall { get; set; }
        public bool ShowSmartLabels { get; set; }
        public bool ShowPanZoom { get; set; }
        public bool ShowTitle { get; set; }

        public T GetArea<T>() where T : ChartArea => (T)Area;

        public T GetSeries<T>(int index) where T : ChartSeries => (T)Series[index];

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var area = Area as CartesianArea;
            bool horizontal = area != null && area.Orientation == Orientation.Horizontal;
            var points = Series.SelectMany((s, i) => s.DataPoints.OfType<CategoricalDataPoint>().Select((p, k) => (s, i, p, k))).ToList();
            var cats = points.Select(x => x.p.Category).Distinct().ToList();
            if (cats.Count == 0) return;
            var g = e.Graphics;
            var plot = new Rectangle(90, 10, Width - 110, Height - 50);
            double max = points.Max(x => x.p.Value);
            if (max <= 0) max = 1;
            var colors = (Area.View.Palette ?? KnownPalette.Natural).Colors;
            using (var pen = new Pen(Color.Gray))
            {
                for (int t = 0; t <= 4; t++)
                {
                    int v = (int)(plot.Width * t / 4.0);
                    if (horizontal && area.ShowGrid) g.DrawLine(pen, plot.Left + v, plot.Top, plot.Left + v, plot.Bottom);
                    string tick = (max * t / 4).ToString("0.##");
                    g.DrawString(tick, Font, Brushes.Black, horizontal ? plot.Left + v - 10 : 5, horizontal ? plot.Bottom + 2 : plot.Bottom - (int)(plot.Height * t / 4.0));
                }
                g.DrawRectangle(pen, plot);
            }
            string title = Series.Select(s => s.VerticalAxis?.Title).FirstOrDefault(t => t != null);
            if (title != null) g.DrawString(title, Font, Brushes.Black, plot.Left, plot.Bottom + 20);
            float band = (float)(horizontal ? plot.Height : plot.Width) / cats.Count;
            foreach (var cat in cats)
            {
                int c = cats.IndexOf(cat);
                var inCat = points.Where(x => Equals(x.p.Category, cat)).ToList();
                float thick = band * 0.8f / inCat.Count;
                float start = band * c + band * 0.1f;
                var lab = cat?.ToString() ?? "";
                if (horizontal) g.DrawString(lab, Font, Brushes.Black, 5, plot.Bottom - start - band * 0.6f);
                else g.DrawString(lab, Font, Brushes.Black, plot.Left + start, plot.Bottom + 2);
                for (int j = 0; j < inCat.Count; j++)
                {
                    var (s, i, p, k) = inCat[j];
                    float len = (float)(p.Value / max * (horizontal ? plot.Width : plot.Height));
                    var r = horizontal
                        ? new RectangleF(plot.Left, plot.Bottom - start - thick * (j + 1), len, thick)
                        : new RectangleF(plot.Left + start + thick * j, plot.Bottom - len, thick, len);
                    using (var brush = new SolidBrush(colors[i % colors.Length])) g.FillRectangle(brush, r);
                    var el = k < s.Children.Count ? s.Children[k] : null;
                    if (el != null && el.BorderWidth > 0)
                        using (var pen = new Pen(Color.DimGray, el.BorderWidth)) g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                }
            }
        }
    }

    public class ChartSeriesCollection : Collection<ChartSeries>
    {
        private readonly RadChartView owner;

        internal ChartSeriesCollection(RadChartView owner) => this.owner = owner;

        /// <summary>
        /// A series gets its DataPointElement children only here, one per point it holds when it is
        /// added, so points added to a series already in the chart get no element, unlike in
        /// Telerik.
        /// </summary>
        protected override void InsertItem(int index, ChartSeries item)
        {
            item.Children.Clear();
            foreach (var point in item.DataPoints) item.Children.Add(new DataPointElement());
            foreach (var axis in new[] { item.HorizontalAxis, item.VerticalAxis })
                if (axis != null && !owner.Axes.Contains(axis)) owner.Axes.Add(axis);
            base.InsertItem(index, item);
            owner.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.Invalidate();
        }
    }

    public class ChartPalette
    {
        public ChartPalette(params Color[] colors) => Colors = colors;

        public Color[] Colors { get; }
    }

    public static class KnownPalette
    {
        public static ChartPalette Natural { get; } = new ChartPalette(
            Color.FromArgb(243, 180, 82), Color.FromArgb(140, 176, 94), Color.FromArgb(110, 155, 196),
            Color.FromArgb(214, 106, 84), Color.FromArgb(170, 130, 180), Color.FromArgb(120, 190, 180));
    }

    public class ChartView
    {
        public ChartPalette Palette { get; set; }
    }

    public class ChartArea
    {
        public ChartView View { get; } = new ChartView();
    }

    public class CartesianArea : ChartArea
    {
        private readonly CartesianGrid grid = new CartesianGrid();

        public bool ShowGrid { get; set; }
        public Orientation Orientation { get; set; } = Orientation.Vertical;

        public T GetGrid<T>() => (T)(object)grid;
    }

    public class CartesianGrid
    {
        public bool DrawVerticalStripes { get; set; }
        public bool DrawHorizontalStripes { get; set; }
    }

    public class CartesianAxis
    {
        public string Title { get; set; }
    }

    public class LinearAxis : CartesianAxis
    {
        public AxisType AxisType { get; set; }
    }

    public class CategoricalAxis : CartesianAxis { }

    public class DataPointElement
    {
        public float BorderWidth { get; set; } = 1;
        public BorderBoxStyle BorderBoxStyle { get; set; }
    }

    public class ChartSeries
    {
        public string Name { get; set; }
        public Collection<DataPoint> DataPoints { get; } = new Collection<DataPoint>();
        public List<DataPointElement> Children { get; } = new List<DataPointElement>();
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
    }

    public class BarSeries : ChartSeries
    {
        // CynoVo passes display text here, not bound members; nothing reads them back.
        public BarSeries(string valueMember, string categoryMember) { }

        public ChartSeriesCombineMode CombineMode { get; set; }
    }
}
