using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Dalnoro.FeatureKit.Ui.BannerLooks
{
    // -- Liquid: a wave of water rolling along the foot of a light card ----
    internal sealed class LiquidLook : BannerLook
    {
        public override string Id => "liquid";

        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var root = new Grid();

            var panel = new Border
            {
                Margin = new Thickness(4, 2, 4, 3),
                CornerRadius = new CornerRadius(12),
                Background = Linear("#F7FBFF", "#E6F2FC", 90),
                BorderBrush = Solid("#B5D8F2"),
                BorderThickness = new Thickness(1),
                ClipToBounds = true,
                RenderTransform = EnterShift,
            };
            var inside = new Grid();

            // The wave is twice the band wide, so sliding it one band length to the left loops
            // without a seam.
            Motion = new TranslateTransform(0, 0);
            var water = new Canvas { ClipToBounds = true, FlowDirection = FlowDirection.LeftToRight, IsHitTestVisible = false };
            water.Children.Add(new Path
            {
                Data = Wave(w, h, 0.62, 3.2),
                Fill = Frozen(new LinearGradientBrush(Rgb("#551BA1E2"), Rgb("#2214B8A6"), 90)),
                RenderTransform = Motion,
            });
            // A second, slower and paler wave behind the first gives the water depth.
            var under = new TranslateTransform(-w, 0);
            water.Children.Add(new Path
            {
                Data = Wave(w, h, 0.55, 2.2),
                Fill = Solid("#221BA1E2"),
                RenderTransform = under,
            });
            inside.Children.Add(water);

            // Logo on the right, the sentence taking the rest, a bubble spinner on the left.
            var grid = RtlRow(34, -1, 32);
            grid.Children.Add(At(Logo(20), 0));
            grid.Children.Add(At(Sentence(text, "#1F3A56", 13.5), 1));

            Turn = new RotateTransform(0, 7, 7);
            var bubble = new Grid { Width = 14, Height = 14, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            bubble.Children.Add(new Ellipse { Width = 14, Height = 14, StrokeThickness = 1.6, Stroke = Solid("#331BA1E2") });
            bubble.Children.Add(new Path
            {
                Width = 14, Height = 14, StrokeThickness = 1.6, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                Stroke = Solid("#1BA1E2"), Data = Arc(14, 6.2, 110), RenderTransform = Turn,
            });
            grid.Children.Add(At(bubble, 2));
            inside.Children.Add(grid);

            panel.Child = inside;
            root.Children.Add(panel);
            EnterTarget = panel;

            Anim(Motion, TranslateTransform.XProperty, Loop(0, -w, 2.4));
            Anim(under, TranslateTransform.XProperty, Loop(-w, 0, 3.8));
            Anim(Turn, RotateTransform.AngleProperty, Loop(0, -360, 1.2));
            return root;
        }

        /// <summary>A filled sine band two widths long: <paramref name="level"/> is the still
        /// water line as a share of the height, <paramref name="swell"/> the crest height.</summary>
        private static Geometry Wave(double w, double h, double level, double swell)
        {
            double y = h * level;
            var fig = new PathFigure { StartPoint = new Point(0, y), IsClosed = true, IsFilled = true };
            // Four crests a band: each bezier is half a wavelength, alternately up and down.
            double half = w / 8;
            for (int i = 0; i < 16; i++)
            {
                double x0 = i * half, dy = (i % 2 == 0 ? -swell : swell) * 1.33;
                fig.Segments.Add(new BezierSegment(new Point(x0 + half / 3, y + dy), new Point(x0 + 2 * half / 3, y + dy),
                    new Point(x0 + half, y), true));
            }
            fig.Segments.Add(new LineSegment(new Point(2 * w, h), true));
            fig.Segments.Add(new LineSegment(new Point(0, h), true));
            var g = new PathGeometry();
            g.Figures.Add(fig);
            g.Freeze();
            return g;
        }
    }
}
