/*
 * Four banner styles derive from BannerLook, and each overrides Id with a key string and Compose
 * to build its visual tree. Compose creates a root Grid holding one inset Border panel, whose
 * RenderTransform is EnterShift. It fills a row grid from RtlRow with a logo badge in column 0,
 * the text from Sentence in column 1, and one or two animated indicators. Each Compose assigns
 * Turn before building the element that uses it, and Aurora and Minimal also assign Motion. The
 * panel is recorded as EnterTarget, and the looping animations are started through Anim before the
 * root is returned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Dalnoro.FeatureKit.Ui.BannerLooks
{
    // Extra styles, each built around a different visual vocabulary so they
    // never read as one look with recolored decorations.

    // -- Neon: dark panel, everything emits light ------------------------
    internal sealed class NeonLook : BannerLook
    {
        public override string Id { get { return "neon"; } }

        /// <summary>
        /// Builds the neon layout and registers its looping animations; w and h are not read here.
        /// </summary>
        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var root = new Grid();

            // The panel is inset by its margin and carries EnterShift as its render transform; it
            // is recorded as EnterTarget only after its content is built. A ShadowDepth of zero
            // makes the shadow a halo on all sides rather than an offset drop, and the same
            // setting recurs on the glows below.
            var panel = new Border
            {
                Margin = new Thickness(4, 2, 4, 4),
                CornerRadius = new CornerRadius(16.5),
                Background = Linear("#0B1220", "#15223A", 0),
                BorderBrush = Frozen(new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Rgb("#9922D3EE"), 0),
                    new GradientStop(Rgb("#1022D3EE"), 0.5),
                    new GradientStop(Rgb("#883B82F6"), 1),
                }, 0)),
                BorderThickness = new Thickness(1),
                Effect = Frozen(new DropShadowEffect
                {
                    Color = Rgb("#22D3EE"),
                    BlurRadius = 10,
                    ShadowDepth = 0,
                    Opacity = 0.35,
                }),
                RenderTransform = EnterShift,
            };

            var grid = RtlRow(38, -1, 100, 36);

            // The 27-pixel stage stacks three layers in child order, so later children draw over
            // earlier ones: the ripple behind, a 24-pixel disc with a glowing stroke, then the
            // logo on top.
            var logoStage = new Grid { Width = 27, Height = 27, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            logoStage.Children.Add(Ripple(27, Solid("#22D3EE"), 1.2, 2, 1.25));
            logoStage.Children.Add(new Ellipse
            {
                Width = 24, Height = 24,
                Fill = Solid("#0F1A2E"),
                Stroke = Linear("#22D3EE", "#3B82F6", 45),
                StrokeThickness = 1.5,
                Effect = Frozen(new DropShadowEffect { Color = Rgb("#22D3EE"), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.6 }),
            });
            logoStage.Children.Add(Logo(20));
            grid.Children.Add(At(logoStage, 0));

            grid.Children.Add(At(Sentence(text, "#E8F1FF", 13.5), 1));

            // RightToLeft makes this StackPanel place dot 0 at its right end, so the staggered
            // pulse below travels from right to left.
            var dotRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = System.Windows.FlowDirection.RightToLeft,
                Effect = Frozen(new DropShadowEffect { Color = Rgb("#22D3EE"), BlurRadius = 6, ShadowDepth = 0, Opacity = 0.7 }),
            };

            // A row of dim dots that light up one after another.
            const int neonDots = 8;
            // With BeginTime i*0.12 s across eight dots, dot 7 starts 0.84 s after dot 0.
            // BeginTime delays only the first run, and each dot then repeats every 1.6 s, so the
            // offsets persist as a travelling wave.
            for (int i = 0; i < neonDots; i++)
            {
                var dot = new Ellipse
                {
                    Width = 5, Height = 5,
                    Margin = new Thickness(3, 0, 3, 0),
                    Fill = Linear("#22D3EE", "#3B82F6", 45),
                    Opacity = 0.2,
                };
                var pulse = new DoubleAnimationUsingKeyFrames
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = new Duration(TimeSpan.FromSeconds(1.6)),
                    BeginTime = TimeSpan.FromSeconds(i * 0.12),
                };
                // In each cycle the opacity starts at 0.2, eases up to 1 by 0.3 s, eases back to
                // 0.2 by 0.75 s, then holds at 0.2 until 1.6 s, so a dot is lit for less than half
                // of every cycle.
                pulse.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                pulse.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3)), new SineEase()));
                pulse.KeyFrames.Add(new EasingDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.75)), new SineEase()));
                pulse.KeyFrames.Add(new LinearDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.6))));
                Anim(dot, UIElement.OpacityProperty, pulse);
                dotRow.Children.Add(dot);
            }
            grid.Children.Add(At(dotRow, 2));

            // Forcing LeftToRight keeps the arc geometry and the rotations unmirrored when this
            // element sits under a right-to-left parent.
            var spinnerWrap = new Grid { Width = 28, Height = 28, FlowDirection = System.Windows.FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // The pivot at 13.5,13.5 is the centre of the 27-pixel dashed ellipse that this
            // transform rotates.
            var orbit = new RotateTransform(0, 13.5, 13.5);
            spinnerWrap.Children.Add(new Ellipse
            {
                Width = 27, Height = 27,
                Stroke = Solid("#3B82F6"),
                StrokeThickness = 1.4,
                StrokeDashArray = new DoubleCollection { 1.2, 2.2 },
                Opacity = 0.6,
                RenderTransform = orbit,
            });
            // This static 19-pixel ring is centred in the 28-pixel wrap and sits behind the arc,
            // which is added after it.
            spinnerWrap.Children.Add(new Ellipse
            {
                Width = 19, Height = 19,
                Stroke = Solid("#1E2B44"),
                StrokeThickness = 3,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });

            // Turn pivots at 14,14, the centre of the 28-pixel path, and it must be assigned
            // before the path that references it is built.
            Turn = new RotateTransform(0, 14, 14);
            spinnerWrap.Children.Add(new System.Windows.Shapes.Path
            {
                Width = 28, Height = 28,
                StrokeThickness = 3,
                Stroke = Linear("#22D3EE", "#3B82F6", 45),
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = Arc(28, 9.5, 120),
                Effect = Frozen(new DropShadowEffect { Color = Rgb("#22D3EE"), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.95 }),
                RenderTransform = Turn,
            });

            grid.Children.Add(At(spinnerWrap, 3));
            panel.Child = grid;
            root.Children.Add(panel);
            EnterTarget = panel;

            // The dashed orbit and the arc run on separate loops, and the arc's end angle of -360
            // turns it in the opposite direction from the orbit.
            Anim(orbit, RotateTransform.AngleProperty, Loop(0, 360, 7));
            Anim(Turn, RotateTransform.AngleProperty, Loop(0, -360, 1));
            return root;
        }
    }

    // -- Glass: light panel, filling bars, a ticking spinner --------------
    internal sealed class GlassLook : BannerLook
    {
        public override string Id { get { return "glass"; } }

        /// <summary>
        /// This style never reads w or h; every size below is a fixed pixel value.
        /// </summary>
        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var root = new Grid();

            // A non-zero ShadowDepth with Direction 270 pushes the shadow straight down, unlike
            // the centred halos used by the neon style.
            var panel = new Border
            {
                Margin = new Thickness(4, 2, 4, 4),
                CornerRadius = new CornerRadius(16.5),
                Background = Linear("#F3F7FF", "#E2EBFB", 90),
                BorderBrush = Solid("#FFFFFF"),
                BorderThickness = new Thickness(1.2),
                Effect = Frozen(new DropShadowEffect
                {
                    Color = Rgb("#2563EB"),
                    BlurRadius = 10,
                    ShadowDepth = 1.5,
                    Direction = 270,
                    Opacity = 0.25,
                }),
                RenderTransform = EnterShift,
            };

            var grid = RtlRow(38, -1, 112, 34);

            var badge = new Grid { Width = 26, Height = 26, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            badge.Children.Add(new Ellipse
            {
                Width = 25, Height = 25,
                Fill = Linear("#1D4ED8", "#0E7FBF", 45),
                Effect = Frozen(new DropShadowEffect { Color = Rgb("#2563EB"), BlurRadius = 6, ShadowDepth = 0, Opacity = 0.4 }),
            });
            badge.Children.Add(Logo(23));
            grid.Children.Add(At(badge, 0));

            grid.Children.Add(At(Sentence(text, "#1E293B", 13.5), 1));

            // Bars fill one after another, hold, then all fade out together.
            var bars = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = System.Windows.FlowDirection.RightToLeft,
            };
            // Each bar is a fixed 13 by 5 track whose child border stretches to fill it. Only the
            // child's opacity animates, so the track stays visible as an empty slot.
            for (int i = 0; i < 6; i++)
            {
                var track = new Border
                {
                    Width = 13, Height = 5,
                    CornerRadius = new CornerRadius(2.5),
                    Margin = new Thickness(2, 0, 2, 0),
                    Background = Solid("#CFDBF0"),
                };
                var fill = new Border
                {
                    CornerRadius = new CornerRadius(2.5),
                    Background = Linear("#2563EB", "#1BA1E2", 0),
                    Opacity = 0,
                };
                track.Child = fill;
                var fillIn = new DoubleAnimationUsingKeyFrames
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = new Duration(TimeSpan.FromSeconds(2.4)),
                };
                // The discrete key at zero pins every repeat to an empty bar at the start of its
                // cycle.
                fillIn.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                // Every bar's rise starts at time zero and eases to full at 0.2 + i*0.22 s: bar 0
                // arrives at 0.2 s and bar 5 at 1.3 s. The later bars therefore rise more slowly
                // rather than waiting their turn.
                fillIn.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2 + i * 0.22)), new SineEase()));
                // All bars hold at 1 until 1.9 s, fade to 0 by 2.3 s, and stay empty until the 2.4
                // s cycle restarts, so they empty together.
                fillIn.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.9))));
                fillIn.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.3)), new SineEase()));
                Anim(fill, UIElement.OpacityProperty, fillIn);
                bars.Children.Add(track);
            }
            grid.Children.Add(At(bars, 2));

            // The pivot at 11,11 is the centre of the 22-pixel canvas.
            Turn = new RotateTransform(0, 11, 11);
            var spinner = new Canvas
            {
                Width = 22,
                Height = 22,
                FlowDirection = System.Windows.FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = Turn,
            };
            const int tickCount = 12;
            for (int i = 0; i < tickCount; i++)
            {
                // Each tick rotates i*30 degrees about 1.2,11 in its own space. With the tick
                // placed at left 9.8, that point is 9.8 + 1.2 = 11 across and 11 down, the canvas
                // centre, so the 12 ticks ring the centre 30 degrees apart.
                var tick = new Rectangle
                {
                    Width = 2.4, Height = 6, RadiusX = 1.2, RadiusY = 1.2,
                    Fill = Linear("#2563EB", "#1BA1E2", 90),
                    RenderTransform = new RotateTransform(i * 30, 1.2, 11),
                };
                Canvas.SetLeft(tick, 9.8);
                Canvas.SetTop(tick, 0);
                // BeginTime i/12 - 1 is negative, running from -1 s for tick 0 to -1/12 s for tick
                // 11. Every tick therefore starts part way through its one-second fade, neighbours
                // differ by 1/12 s, and the dimming trails around the ring from the first frame.
                Anim(tick, UIElement.OpacityProperty, new DoubleAnimation(1, 0.15, new Duration(TimeSpan.FromSeconds(1)))
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                    BeginTime = TimeSpan.FromSeconds(i / (double)tickCount - 1),
                });
                spinner.Children.Add(tick);
            }
            grid.Children.Add(At(spinner, 3));

            panel.Child = grid;
            root.Children.Add(panel);
            EnterTarget = panel;

            // The rotation covers exactly one tick spacing of 30 degrees, so each restart from 0
            // puts a tick where its neighbour just was and the jump reads as a step.
            Anim(Turn, RotateTransform.AngleProperty, Loop(0, -30, 1));
            return root;
        }
    }

    // -- Aurora: liquid colour washing around the rim ---------------------
    internal sealed class AuroraLook : BannerLook
    {
        public override string Id { get { return "aurora"; } }

        /// <summary>
        /// Only w is read here, to start the sheen just past the right edge; h is not used.
        /// </summary>
        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var root = new Grid();

            // The pivot 0.5,0.5 is relative because this transform becomes a brush
            // RelativeTransform, whose coordinates span the painted box from 0 to 1, so the
            // gradient turns about the box centre.
            Turn = new RotateTransform(0, 0.5, 0.5);

            // This brush is left unfrozen because a frozen brush's transform could not be
            // animated. The same instance strokes the logo ring below, so the ring's colours
            // rotate in step with the rim.
            var liquid = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Rgb("#FF22D3EE"), 0.0),
                new GradientStop(Rgb("#FF8B5CF6"), 0.35),
                new GradientStop(Rgb("#FF14B8A6"), 0.65),
                new GradientStop(Rgb("#2222D3EE"), 1.0),
            }, new System.Windows.Point(0, 0), new System.Windows.Point(1, 1));
            liquid.RelativeTransform = Turn;

            // The liquid brush fills the whole panel, and the 1.4 padding lets it show only as a
            // rim around the dark inner border. The inner corner radius of 15.6 is 17 minus 1.4,
            // so the inner curve follows the outer one.
            var panel = new Border
            {
                Margin = new Thickness(4, 2, 4, 4),
                CornerRadius = new CornerRadius(17),
                Padding = new Thickness(1.4),
                Background = liquid,
                Effect = Frozen(new DropShadowEffect
                {
                    Color = Rgb("#8B5CF6"),
                    BlurRadius = 12,
                    ShadowDepth = 0,
                    Opacity = 0.35,
                }),
                RenderTransform = EnterShift,
            };

            // ClipToBounds keeps the sliding sheen from drawing outside this grid while it is off
            // to either side.
            var clip = new Grid { ClipToBounds = true };
            clip.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(15.6),
                Background = Linear("#0C111C", "#151C2C", 0),
            });

            // The 120-wide sheen band starts at x = w, past the right edge. The loop below carries
            // it to -130, which is 10 pixels beyond the point where its 120-pixel width has fully
            // left on the left.
            Motion = new TranslateTransform(w, 0);
            clip.Children.Add(new Border
            {
                Width = 120,
                CornerRadius = new CornerRadius(15.6),
                HorizontalAlignment = HorizontalAlignment.Left,
                RenderTransform = Motion,
                Background = Frozen(new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Rgb("#0000FFFF"), 0),
                    new GradientStop(Rgb("#1A9AE6FF"), 0.5),
                    new GradientStop(Rgb("#0000FFFF"), 1),
                }, 0)),
            });

            var grid = RtlRow(40, -1, 66);

            var ring = new Grid { Width = 26, Height = 26, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            ring.Children.Add(new Ellipse
            {
                Width = 25, Height = 25,
                Stroke = liquid,
                StrokeThickness = 1.4,
            });
            ring.Children.Add(Logo(20));
            grid.Children.Add(At(ring, 0));
            grid.Children.Add(At(Sentence(text, "#EEF2FF", 13.5), 1));

            var dots = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = System.Windows.FlowDirection.RightToLeft,
            };
            // Each dot takes its fill and its glow from the same entry, indexed by i.
            string[] colors = { "#22D3EE", "#8B5CF6", "#14B8A6" };
            for (int i = 0; i < 3; i++)
            {
                var t = new TranslateTransform();
                var dot = new Ellipse
                {
                    Width = 7, Height = 7,
                    Margin = new Thickness(3.5, 0, 3.5, 0),
                    Fill = Solid(colors[i]),
                    RenderTransform = t,
                    Effect = Frozen(new DropShadowEffect { Color = Rgb(colors[i]), BlurRadius = 8, ShadowDepth = 0, Opacity = 0.9 }),
                };
                var bounce = new DoubleAnimationUsingKeyFrames
                {
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = new Duration(TimeSpan.FromSeconds(1.2)),
                    BeginTime = TimeSpan.FromSeconds(i * 0.15),
                };
                // Each 1.2 s cycle lifts the dot 6 pixels by 0.28 s with a quadratic ease-out,
                // since negative Y is up. It drops back by 0.56 s with one bounce, then rests, and
                // the dots start 0.15 s apart.
                bounce.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                bounce.KeyFrames.Add(new EasingDoubleKeyFrame(-6, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.28)), new QuadraticEase { EasingMode = EasingMode.EaseOut }));
                bounce.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.56)), new BounceEase { Bounces = 1, Bounciness = 3, EasingMode = EasingMode.EaseOut }));
                bounce.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.2))));
                Anim(t, TranslateTransform.YProperty, bounce);
                dots.Children.Add(dot);
            }
            grid.Children.Add(At(dots, 2));

            // The row is added after the dark fill and the sheen, so it draws above both.
            clip.Children.Add(grid);
            panel.Child = clip;
            root.Children.Add(panel);
            EnterTarget = panel;

            // The rim gradient rotates on its own loop while the sheen sweeps with a sine
            // ease-in-out, so the sheen slows near both ends of its travel.
            Anim(Turn, RotateTransform.AngleProperty, Loop(0, 360, 4.5));
            Anim(Motion, TranslateTransform.XProperty, Loop(w, -130, 3.6, new SineEase { EasingMode = EasingMode.EaseInOut }));
            return root;
        }
    }

    // -- Minimal: compact pill, a hairline streak under the text ----------
    internal sealed class MinimalLook : BannerLook
    {
        public override string Id { get { return "minimal"; } }

        /// <summary>
        /// This is the only style here that sizes its panel from both w and h.
        /// </summary>
        protected override FrameworkElement Compose(string text, double w, double h)
        {
            var root = new Grid();

            // The pill is capped at 300 by 28 and otherwise shrinks with the host: w = 250 gives
            // 238 wide, and h = 30 gives 24 high. It is right-aligned with a 6-pixel right margin.
            var panel = new Border
            {
                Width = Math.Min(300, w - 12),
                Height = Math.Min(28, h - 6),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 2),
                CornerRadius = new CornerRadius(14),
                Background = Solid("#F2FFFFFF"),
                BorderBrush = Solid("#E2E8F0"),
                BorderThickness = new Thickness(1),
                Effect = Frozen(new DropShadowEffect
                {
                    Color = Rgb("#0F172A"),
                    BlurRadius = 10,
                    ShadowDepth = 1,
                    Direction = 270,
                    Opacity = 0.18,
                }),
                RenderTransform = EnterShift,
            };

            var clip = new Grid { ClipToBounds = true };
            var grid = RtlRow(32, -1, 28);

            var badge = new Grid { Width = 21, Height = 21, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            badge.Children.Add(new Ellipse
            {
                Width = 20, Height = 20,
                Fill = Linear("#0B7A72", "#125EA8", 45),
            });
            badge.Children.Add(Logo(18));
            grid.Children.Add(At(badge, 0));

            var caption = Sentence(text, "#334155", 12.5);
            // The margin trims 2 pixels at the bottom of the caption, leaving room above the
            // hairline streak.
            caption.Margin = new Thickness(2, 0, 2, 2);
            grid.Children.Add(At(caption, 1));

            // The pivot at 7,7 is the centre of the 14-pixel canvas.
            Turn = new RotateTransform(0, 7, 7);
            var spinner = new Canvas
            {
                Width = 14,
                Height = 14,
                FlowDirection = System.Windows.FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = Turn,
            };
            // Both dots are centred on x = 7: the lead at 4.5 + 2.5 and the trail at 5 + 2. The
            // lead's centre sits at y 2.5 and the trail's at 12, on opposite sides of the pivot,
            // so turning the canvas swings them around each other.
            var lead = new Ellipse { Width = 5, Height = 5, Fill = Solid("#14B8A6") };
            Canvas.SetLeft(lead, 4.5);
            Canvas.SetTop(lead, 0);
            var trail = new Ellipse { Width = 4, Height = 4, Fill = Solid("#1BA1E2") };
            Canvas.SetLeft(trail, 5);
            Canvas.SetTop(trail, 10);
            spinner.Children.Add(lead);
            spinner.Children.Add(trail);
            grid.Children.Add(At(spinner, 2));
            clip.Children.Add(grid);

            // At the full 300 width the border leaves 298 inside, and the 18-pixel margins leave a
            // 262-pixel hairline. Starting the streak at x = 270 therefore places it beyond the
            // right edge, and narrower pills only widen that gap.
            Motion = new TranslateTransform(270, 0);
            // The margins inset the 1.6-high hairline 18 pixels from each side and 3 from the
            // bottom, and its own ClipToBounds hides the streak outside that span.
            var hairline = new Canvas { Height = 1.6, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(18, 0, 18, 3), ClipToBounds = true };
            hairline.Children.Add(Streak(90, 1.6, Rgb("#1BA1E2"), Rgb("#14B8A6"), Motion, 1));
            clip.Children.Add(hairline);

            panel.Child = clip;
            root.Children.Add(panel);
            EnterTarget = panel;

            // The sine ease-in-out on every turn makes the pair speed up and slow down once per
            // revolution instead of spinning evenly.
            Anim(Turn, RotateTransform.AngleProperty, Loop(0, -360, 1.1, new SineEase { EasingMode = EasingMode.EaseInOut }));
            // The streak travels from 270 to -90, and at 90 pixels wide it has fully left the left
            // edge when the loop restarts.
            Anim(Motion, TranslateTransform.XProperty, Loop(270, -90, 1.6, new CubicEase { EasingMode = EasingMode.EaseInOut }));
            return root;
        }
    }
}
