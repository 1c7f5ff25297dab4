using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The storey plan of the window: the report's plan figure (FdvReportSvg) drawn at the element's
    /// width, the selected panel outlined, and a click on a panel reported as its row.
    /// </summary>
    public sealed class FdvPlan : FrameworkElement
    {
        public static readonly DependencyProperty PanelsProperty = DependencyProperty.Register(
            nameof(Panels), typeof(IReadOnlyList<PlanPanel>), typeof(FdvPlan),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BeamsProperty = DependencyProperty.Register(
            nameof(Beams), typeof(IReadOnlyList<PlanBeam>), typeof(FdvPlan),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
            nameof(Selected), typeof(FdvRow), typeof(FdvPlan),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public IReadOnlyList<PlanPanel> Panels
        {
            get => (IReadOnlyList<PlanPanel>)GetValue(PanelsProperty);
            set => SetValue(PanelsProperty, value);
        }

        public IReadOnlyList<PlanBeam> Beams
        {
            get => (IReadOnlyList<PlanBeam>)GetValue(BeamsProperty);
            set => SetValue(BeamsProperty, value);
        }

        public FdvRow Selected
        {
            get => (FdvRow)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        public event EventHandler<FdvRow> PanelClicked;

        // The model-to-px mapping of the last drawing; null until a plan was drawn.
        private Func<double, double, (double X, double Y)> _at;

        public FdvPlan()
        {
            Cursor = Cursors.Hand;
        }

        protected override void OnRender(DrawingContext dc)
        {
            _at = null;
            // A transparent background makes the whole element hit-testable, not only its strokes.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            var panels = Panels;
            if (panels == null || !panels.Any(p => p.Xs.Length > 0) || ActualWidth < 60 || ActualHeight < 60) return;
            var canvas = new DrawingCanvas(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            _at = FdvReportSvg.PlanOn(canvas, panels, ActualWidth, ActualHeight, Beams).at;
            var chosen = panels.FirstOrDefault(p => ReferenceEquals(p.Row, Selected) || (Selected != null && p.Row.Name == Selected.Name));
            if (chosen != null)
                canvas.Polygon(Corners(chosen), "#00000000", "#1BA1E2", 3);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_at == null || Panels == null) return;
            var at = e.GetPosition(this);
            var hit = Panels.LastOrDefault(p => Inside(Corners(p), at.X, at.Y));
            if (hit != null) PanelClicked?.Invoke(this, hit.Row);
        }

        /// <summary>A point inside the panel's drawn polygon, in this element's coordinates; null when the plan does not show it.</summary>
        public Point? SamplePoint(FdvRow row)
        {
            var p = _at == null || Panels == null ? null : Panels.FirstOrDefault(q => ReferenceEquals(q.Row, row));
            if (p == null) return null;
            var c = Corners(p);
            // The centroid of the corners, or for a non-convex outline the centroid of the first fan
            // triangle that falls inside it.
            var candidates = new[] { (c.Average(q => q.X), c.Average(q => q.Y)) }
                .Concat(Enumerable.Range(1, c.Count - 2).Select(i => ((c[0].X + c[i].X + c[i + 1].X) / 3, (c[0].Y + c[i].Y + c[i + 1].Y) / 3)));
            foreach (var (x, y) in candidates)
                if (Inside(c, x, y)) return new Point(x, y);
            return null;
        }

        /// <summary>The middle of the beam's drawn line; null when the plan does not show it.</summary>
        public Point? BeamSamplePoint(PlanBeam beam)
        {
            if (_at == null || beam == null || Beams == null || !Beams.Contains(beam)) return null;
            var a = _at(beam.X1, beam.Y1);
            var b = _at(beam.X2, beam.Y2);
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }

        private List<(double X, double Y)> Corners(PlanPanel p) => p.Xs.Select((x, i) => _at(x, p.Ys[i])).ToList();

        // Even–odd ray casting.
        private static bool Inside(IReadOnlyList<(double X, double Y)> poly, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > y) != (poly[j].Y > y) &&
                    x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }
    }
}
