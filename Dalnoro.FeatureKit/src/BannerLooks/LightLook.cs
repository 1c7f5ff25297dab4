/*
 * Builds the light banner: a pale card holding, from right to left, a logo badge inside a
 * repeating ripple, the status text, a short capsule sweeping through a channel, and a turning arc
 * spinner. Compose only creates the element tree and stores Motion and Turn; the sweep and the
 * spin are registered through Anim and play only after Start is called. The card carries
 * EnterShift and is the EnterTarget, so the entering and leaving slide and fade move the card
 * while its shadow margin stays in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Dalnoro.FeatureKit.Ui.BannerLooks
{
    /// <summary>
    /// Pale card with a rippling logo badge, the status text, a capsule sweeping a channel and
    /// a spinner.
    /// </summary>
    internal sealed class LightLook : BannerLook
    {
        public override string Id => "light";

        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var shell = new Grid();

            // The card, rounded and lifted off the window by a soft shadow.
            var card = new Border
            {
                Margin = new Thickness(4, 2, 4, 4), CornerRadius = new CornerRadius(16.5),
                Background    = Frozen(new LinearGradientBrush(Colors.White, Rgb("#EEF3F9"), 90)),
                BorderBrush   = Solid("#DCE5EF"), BorderThickness = new Thickness(0.8),
                Effect        = Frozen(new System.Windows.Media.Effects.DropShadowEffect { Color = Rgb("#1E3A5F"), BlurRadius = 9, ShadowDepth = 1.6, Direction = 270, Opacity = 0.28 }),
                RenderTransform = EnterShift
            };

            // Column 0 sits at the right edge: a 38 px badge, the star-sized text, a 104 px column
            // holding the 92 px channel, and a 34 px spinner at the left edge.
            var row = RtlRow(38, -1, 104, 34);

            var badge = new Grid { Width = 28, Height = 28, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // A 28 px ring with a 1.6 px stroke scales from 0.85 to 1.25 while fading from 0.8 to
            // 0 every 1.8 s; it is added first so the disc and logo cover it.
            badge.Children.Add(Ripple(28, Frozen(new LinearGradientBrush(Rgb("#14B8A6"), Rgb("#1BA1E2"), 45)), 1.6, 1.8, 1.25));
            badge.Children.Add(new Ellipse
            {
                Width = 25, Height = 25, Fill = Linear("#0B7A72", "#125EA8", 45),
                Effect = Frozen(new System.Windows.Media.Effects.DropShadowEffect { Color = Rgb("#14B8A6"), BlurRadius = 6, ShadowDepth = 0, Opacity = 0.45 })
            });
            // The logo is 23 px on a 25 px disc, leaving a 1 px rim of gradient visible around it.
            badge.Children.Add(Logo(23));
            row.Children.Add(At(badge, 0));

            row.Children.Add(At(Sentence(text, "#1F2D3D"), 1));

            // A pale channel with a capsule sweeping through it, clipped at the channel's bounds.
            Motion = new TranslateTransform(92, 0);
            // LeftToRight undoes the row's mirroring, so a falling X moves the capsule leftwards
            // on screen.
            var channel = new Border
            {
                Width = 92, Height = 6, CornerRadius = new CornerRadius(3), ClipToBounds = true,
                Background = Solid("#E3EAF2"), VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = FlowDirection.LeftToRight
            };
            var chase = new Border
            {
                Width = 38, Height = 6, CornerRadius = new CornerRadius(3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = Linear("#1BA1E2", "#14B8A6"), RenderTransform = Motion
            };
            channel.Child = new Grid { Children = { chase } };
            row.Children.Add(At(channel, 2));

            // The pivot (11, 11) is the centre of the 22 px spinner, so the arc turns in place.
            Turn = new RotateTransform(0, 11, 11);
            var spinner = new Grid { Width = 22, Height = 22,
                                     FlowDirection = FlowDirection.LeftToRight, 
                                     HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            spinner.Children.Add(new Ellipse { Width = 19, Height = 19, StrokeThickness = 3, Stroke = Solid("#E3EAF2"), 
                                               HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            // Arc(22, 9.5, 110) draws a 110° stroke that starts at the top. With round caps, the 3
            // px stroke reaches slightly past the arc's ends.
            spinner.Children.Add(new System.Windows.Shapes.Path
            {
                Width = 22, Height = 22, StrokeThickness = 3,
                Stroke = Frozen(new LinearGradientBrush(Rgb("#14B8A6"), Rgb("#1BA1E2"), 45)),
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                Data = Arc(22, 9.5, 110),
                Effect = Frozen(new DropShadowEffect { Color = Rgb("#14B8A6"), BlurRadius = 7, ShadowDepth = 0, Opacity = 0.75 }),
                RenderTransform = Turn
            });
            row.Children.Add(At(spinner, 3));

            card.Child = row;
            shell.Children.Add(card);
            // The card, not the shell, is revealed, so the shadow's margin stays out of the fade.
            EnterTarget = card;

            // The capsule goes from x = 92, past the right edge, to x = -38, its own width past
            // the left edge, so every 1.5 s cycle shows it enter and leave completely.
            Anim(Motion, TranslateTransform.XProperty,  Loop(92, -38, 1.5, new CubicEase { EasingMode = EasingMode.EaseInOut }));
            // Going from 0 to -360 turns the arc counter-clockwise, one turn every 1.1 s.
            Anim(Turn,   RotateTransform.AngleProperty, Loop(0,  -360, 1.1));

            return shell;
        }
    }
}
