using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The window's f–Δis chart: the report's figure (FdvReportSvg) drawn at the element's size, with the
    /// axis ends and the plot box it used kept for the proof facts.
    /// </summary>
    public sealed class FdvChartView : FrameworkElement
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            nameof(Points), typeof(IReadOnlyList<FdvChartPoint>), typeof(FdvChartView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public IReadOnlyList<FdvChartPoint> Points
        {
            get => (IReadOnlyList<FdvChartPoint>)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public double XMin { get; private set; }
        public double XMax { get; private set; }
        public double YMin { get; private set; }
        public double YMax { get; private set; }

        /// <summary>The plot box inside the axes, in the element's coordinates.</summary>
        public Rect Plot { get; private set; }

        protected override void OnRender(DrawingContext dc)
        {
            // The figure needs room for its margins (46 + 62 px across, 22 + 34 px down).
            if (ActualWidth < 140 || ActualHeight < 90) return;
            var canvas = new DrawingCanvas(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            var a = FdvReportSvg.ChartOn(canvas, Points ?? Array.Empty<FdvChartPoint>(), ActualWidth, ActualHeight);
            XMin = a.X0; XMax = a.X1; YMin = a.Y0; YMax = a.Y1;
            Plot = new Rect(a.L, a.T, a.W, a.H);
        }
    }
}
