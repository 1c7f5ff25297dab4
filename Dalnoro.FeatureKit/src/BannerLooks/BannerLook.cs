using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Dalnoro.FeatureKit.Ui.BannerLooks
{
    /// <summary>
    /// One style of the "please wait" banner. A look is a vector drawing made in code, so it
    /// stays sharp at any display scaling.
    /// </summary>
    internal abstract class BannerLook
    {
        public FrameworkElement Root { get; private set; }
        public TextBlock        Text { get; protected set; }

        /// <summary>
        /// The element that fades in when the banner enters and fades out when it leaves.
        /// </summary>
        public UIElement EnterTarget { get; protected set; }

        /// <summary>
        /// The sideways offset the entering and leaving element slides along. Every look has one.
        /// </summary>
        public TranslateTransform EnterShift { get; } = new TranslateTransform();

        /// <summary>The current offset of the sweeping track; NaN for a look without one.</summary>
        public double MotionX                                                => Motion?.X ?? double.NaN;
        /// <summary>The spinner's current angle, in degrees; NaN for a look without one.</summary>
        public double MotionAngle                                            => Turn?.Angle ?? double.NaN;

        /// <summary>
        /// Id names the look; each look returns a fixed lower-case word.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>False for a look drawn opaque over <see cref="OpaqueBackground"/>.</summary>
        public virtual bool      NeedsTransparency                                 => true;
        /// <summary>
        /// Used only when NeedsTransparency is false; transparent otherwise.
        /// </summary>
        public virtual Color     OpaqueBackground                                  => Colors.Transparent;

        /// <summary>
        /// Replaces Root on each call; Motion and Turn are set inside Compose, so they are only
        /// valid after Build.
        /// </summary>
        public void Build(string text, double width, double height) { Root = Compose(text, width, height); }

        /// <summary>Builds the look's element tree.</summary>
        protected abstract FrameworkElement Compose(string text, double width, double height);

        protected System.Windows.Media.TranslateTransform Motion { get; set; }
        protected System.Windows.Media.RotateTransform    Turn   { get; set; }

        /// <summary>
        /// Adds an animation to play while the look runs. The animation is frozen here and
        /// started on its target by <see cref="Start"/>.
        /// </summary>
        protected void Anim(IAnimatable target, DependencyProperty prop, AnimationTimeline anim)
        {
            // Frozen so the same timeline can be started and cleared any number of times without
            // copies.
            anim.Freeze();
            _anims.Add((target, prop, anim));
        }

        public void Start()
        {
            // Start and Stop each run once per change of state, so repeated calls neither restart
            // animations nor clear them twice.
            if (_running) return;
            _running = true;
            foreach (var a in _anims) a.Target.BeginAnimation(a.Prop, a.Anim);
        }

        public void Stop()
        {
            if (!_running) return;
            _running = false;
            // A null animation removes it and puts the property back to its base value.
            foreach (var a in _anims) a.Target.BeginAnimation(a.Prop, null);
        }

        private bool _running;

        private readonly List<(IAnimatable Target, DependencyProperty Prop, AnimationTimeline Anim)> _anims
            = new List<(IAnimatable, DependencyProperty, AnimationTimeline)>();

        // ---- Drawing helpers shared by the looks ----

        protected static Color Rgb(string hex) => (Color)ColorConverter.ConvertFromString(hex);
        /// <summary>
        /// Brushes are frozen so they can be shared and cost nothing to track for changes.
        /// </summary>
        protected static SolidColorBrush Solid(string hex) => Frozen(new SolidColorBrush(Rgb(hex)));

        protected static LinearGradientBrush Linear(string a, string b, double angle = 0)
            => Frozen(new LinearGradientBrush(Rgb(a), Rgb(b), angle));

        protected static T Frozen<T>(T f) where T : Freezable { f.Freeze(); return f; }

        /// <summary>
        /// An animation which repeats forever; <paramref name="begin"/> delays its start.
        /// </summary>
        protected static DoubleAnimation Loop(double from, double to, double seconds,
                                              IEasingFunction ease = null, bool reverse = false, double begin = 0)
            => new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds))) {
                   // Without BeginTime set, a zero delay is still explicit, so every loop starts
                   // together unless begin is given.
                   RepeatBehavior = RepeatBehavior.Forever, EasingFunction = ease, AutoReverse = reverse,
                   BeginTime      = TimeSpan.FromSeconds(begin) };

        /// <summary>A row which runs from right to left however the window direction is set.</summary>
        protected static Grid RtlRow(params double[] cols)
        {
            // Column order is reversed: the first width given lands at the right edge.
            var g = new Grid { FlowDirection = FlowDirection.RightToLeft };
            // A negative width means one star share of what is left; zero or more is a fixed width
            // in pixels.
            foreach (double c in cols) g.ColumnDefinitions.Add(new ColumnDefinition { Width = c < 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(c) });
            return g;
        }

        protected static T At<T>(T e, int col) where T : UIElement
        { Grid.SetColumn(e, col); return e; }

        /// <summary>The status text, in a Persian font falling back to Tahoma.</summary>
        protected TextBlock Sentence(string text, string colour, double size = 13.5)
        {
            var t = new TextBlock
            {
                Text = text, FontFamily = new FontFamily("IRANSans, Tahoma"), FontSize = size,
                Foreground = Solid(colour), VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                // Display formatting keeps the glyphs on whole pixels, so the text's last letter
                // is not clipped by a column a fraction of a pixel short.
                TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(4, 0, 4, 1)
            };
            TextOptions.SetTextFormattingMode(t, TextFormattingMode.Display);
            // Records the last sentence made, so Text points at the status line for later updates.
            Text = t;
            return t;
        }

        /// <summary>The embedded logo, scaled with high quality.</summary>
        protected static Image Logo(double size)
        {
            var img = new System.Windows.Controls.Image {
                Width = size, Height = size, Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var src = LoadLogo();
            // With the resource missing the image stays blank, keeping its size so the layout
            // holds.
            if (src != null) img.Source = src;
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            return img;
        }

        protected Ellipse Ripple(double size, Brush stroke, double thickness, double seconds, double grow = 1.25)
        {
            // Scaled about the centre, so the ring grows outward evenly rather than from its top
            // left.
            var scale = new ScaleTransform(1, 1, size / 2, size / 2);
            var r = new Ellipse { Width = size, Height = size, Stroke = stroke, StrokeThickness = thickness, Opacity = 0, RenderTransform = scale };
            // Starts at 0.85 and ends at grow; 1.25 means the ring swells from 85% to 125% of
            // size.
            var swell = Loop(0.85, grow, seconds, new QuadraticEase { EasingMode = EasingMode.EaseOut });
            Anim(scale, ScaleTransform.ScaleXProperty, swell);
            // The Y axis gets its own copy so each property has its own timeline.
            Anim(scale, ScaleTransform.ScaleYProperty, swell.Clone());
            // Fades from 0.8 to nothing over the same time, so the ring vanishes as it reaches
            // full size.
            Anim(r,    UIElement.OpacityProperty,     Loop(0.8, 0,    seconds));
            return r;
        }

        /// <summary>An open arc, clockwise from the top, as a frozen geometry.</summary>
        protected static Geometry Arc(double box, double r, double sweepDeg)
        {
            // Angles run clockwise from the top: a sweep of 90 ends at 0 radians, the right-hand
            // side.
            double c = box / 2, start = -Math.PI / 2, end = (sweepDeg - 90) * Math.PI / 180;
            var fig = new PathFigure { StartPoint = new Point(c + r * Math.Cos(start), c + r * Math.Sin(start)) };
            fig.Segments.Add(new ArcSegment(new Point(c + r * Math.Cos(end), c + r * Math.Sin(end)),
                                            new Size(r, r), 0, sweepDeg > 180, SweepDirection.Clockwise, true));
            var g = new PathGeometry(); g.Figures.Add(fig); g.Freeze();
            return g;
        }

        /// <summary>
        /// A capsule which fades in at its head and out through its tail, moved by
        /// <paramref name="move"/>.
        /// </summary>
        protected static Rectangle Streak(double width, double height,
                                          Color head, Color tail, TranslateTransform move, double opacity = 1)
            => new Rectangle
            {
                Width = width, Height = height, RadiusX = height / 2, RadiusY = height / 2,
                Opacity = opacity, RenderTransform = move,
                Fill = Frozen(new LinearGradientBrush(new GradientStopCollection {
                            new GradientStop(Color.FromArgb(0, head.R, head.G, head.B), 0.00),
                            new GradientStop(head,                                      0.12),
                            new GradientStop(tail,                                      0.55),
                            new GradientStop(Color.FromArgb(0, tail.R, tail.G, tail.B), 1.00) }, new Point(0, .5), new Point(1, .5)))
            };

        private static byte[] sLogo;

        private static BitmapSource LoadLogo()
        {
            // The bytes are read once and kept; each call still decodes a fresh frozen bitmap from
            // them.
            if (sLogo == null)
            {
                using (Stream s = typeof(BannerLook).Assembly.GetManifestResourceStream(LogoResource))
                {
                    // With no resource nothing is cached, so every later call tries the stream
                    // again.
                    if (s == null) return null;
                    using (var ms = new MemoryStream()) { s.CopyTo(ms); sLogo = ms.ToArray(); }
                }
            }
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.CacheOption       = BitmapCacheOption.OnLoad;
            // Decoded at 96 pixels wide, which is enough for the largest logo drawn here, 23
            // units, even at 4x scaling.
            bmp.DecodePixelWidth  = 96;
            bmp.StreamSource      = new MemoryStream(sLogo);
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        internal const string LogoResource = "Dalnoro.FeatureKit.BusyBannerLogo.png";
    }
}
