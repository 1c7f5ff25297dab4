/*
 * Builds the slate banner as an opaque dark bar: logo, status text and spinner run from right to
 * left, with a faint rule on top and a blue-and-green comet sweeping along the bottom edge. It
 * reports NeedsTransparency as false, and its OpaqueBackground equals the bar gradient's starting
 * colour. Unlike the light look, the comet's travel is scaled by the width passed to Compose. The
 * sweep and spin are only registered here and play once Start is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Dalnoro.FeatureKit.Ui.BannerLooks
{
    /// <summary>Dark slate bar with a logo, a spinner and a green and blue sweep along its bottom edge.</summary>
    internal sealed class SlateLook : BannerLook
    {
        public override string  Id                 => "slate";
        /// <summary>
        /// Drawn without transparency; the host is expected to fill behind it with
        /// OpaqueBackground.
        /// </summary>
        public override bool    NeedsTransparency  => false;
        public override Color   OpaqueBackground   => Color.FromRgb(31, 42, 54);

        protected override FrameworkElement Compose(string text, double w, double h)
        {
            // Column 0 holds a 36 px logo at the right, then the star-sized text, then a 34 px
            // spinner at the left.
            var root = RtlRow(36, -1, 34);
            root.Background = Linear("#1F2A36", "#2A3746");
            root.ClipToBounds = true;

            // A faint lighter hairline along the top edge.
            var topRule = new Border
            {
                Height = 1, VerticalAlignment = VerticalAlignment.Top,
                Background = Solid("#22FFFFFF")
            };
            // The rule and the bottom track span all three columns, so each runs the full width of
            // the bar.
            Grid.SetColumnSpan(topRule, 3);
            root.Children.Add(topRule);

            var mark = Logo(21);
            mark.Margin = new Thickness(4, 0, 0, 1);
            root.Children.Add(At(mark, 0));
            var sentence = Sentence(text, "#F2FFFFFF", 13);
            sentence.Margin = new Thickness(2, 0, 0, 2);
            root.Children.Add(At(sentence, 1));

            // The pivot (8, 8) is the centre of the 16 px spinner.
            Turn = new RotateTransform(0, 8, 8);
            var spinner = new Grid { Width = 16, Height = 16,
                                     HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                                     FlowDirection = FlowDirection.LeftToRight };
            spinner.Children.Add(new Ellipse { Width = 16, Height = 16, StrokeThickness = 2, Stroke = Solid("#26FFFFFF") });
            // The path starts at the top (8, 1) and takes the large clockwise arc of radius 7 to
            // the left point (1, 8), a 270° stroke that is always rotating.
            spinner.Children.Add(new System.Windows.Shapes.Path
            {
                Width = 16, Height = 16, StrokeThickness = 2, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                Stroke = Frozen(new LinearGradientBrush(Rgb("#8CBF26"), Rgb("#1BA1E2"), 45)),
                Data = Geometry.Parse("M 8,1 A 7,7 0 1 1 1,8"),
                RenderTransform = Turn
            });
            root.Children.Add(At(spinner, 2));

            // Starting at x = w places the comet just past the bar's right edge.
            Motion = new TranslateTransform(w, 0);
            var track = new Canvas
            {
                Height = 2, VerticalAlignment = VerticalAlignment.Bottom,
                ClipToBounds = true, FlowDirection = FlowDirection.LeftToRight
            };
            track.Children.Add(new Rectangle { Width = w, Height = 2, Fill = Solid("#18FFFFFF") });
            // One comet sweeps the track from right to left.
            track.Children.Add(Streak(150, 2, Rgb("#1BA1E2"), Rgb("#8CBF26"), Motion));
            Grid.SetColumnSpan(track, 3);
            root.Children.Add(track);

            // The comet goes from x = w to x = -150, its own length past the left edge. For w =
            // 400 that is 550 px in each 1.7 s cycle, eased at both ends.
            Anim(Motion, TranslateTransform.XProperty,  Loop(w, -150, 1.7, new SineEase { EasingMode = EasingMode.EaseInOut }));
            Anim(Turn,   RotateTransform.AngleProperty, Loop(0, -360, 1.1));

            return root;
        }
    }
}
