using System.Windows;
using System.Windows.Media;
using LanleVan.FloorDeflectionVibration.Report;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>The property card's section sketch: the report's section figure at the element's size.</summary>
    public sealed class FdvSketchView : FrameworkElement
    {
        public static readonly DependencyProperty SketchProperty = DependencyProperty.Register(
            nameof(Sketch), typeof(SketchModel), typeof(FdvSketchView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public SketchModel Sketch
        {
            get => (SketchModel)GetValue(SketchProperty);
            set => SetValue(SketchProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var s = Sketch;
            // The figure scales by bf and h, so a sketch without them draws nothing.
            if (s == null || !(s.Bf > 0) || !(s.H > 0) || ActualWidth < 80 || ActualHeight < 80) return;
            FdvReportSvg.SectionOn(new DrawingCanvas(dc, VisualTreeHelper.GetDpi(this).PixelsPerDip), s, 0, ActualWidth, ActualHeight);
        }
    }
}
