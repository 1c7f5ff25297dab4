using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace LanleVan.ModernMenu.Ui
{
    /// <summary>
    /// The menu strip row: bold captions on a band colour, with a single
    /// underline that glides to the open tab.
    /// </summary>
    public partial class MenuStripBody : UserControl
    {
        /// <summary>
        /// The embedded logo as a WPF image source, loaded once and cached.
        /// </summary>
        public static ImageSource Logo() => Embedded(".logo-32.png");

        public static ImageSource LogoLarge() => Embedded(".logo-64.png");

        private static readonly Dictionary<string, ImageSource> s_images =
            new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        private static ImageSource Embedded(string suffix)
        {
            // The lock guards the shared cache, because the static accessors can be called from
            // any thread.
            lock (s_images)
            {
                if (s_images.TryGetValue(suffix, out ImageSource cached))
                    return cached;

                ImageSource result = null;
                try
                {
                    System.Reflection.Assembly assembly = typeof(MenuStripBody).Assembly;
                    // The first resource whose name ends with the suffix wins, compared
                    // case-insensitively.
                    string name = Array.Find(assembly.GetManifestResourceNames(),
                        n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
                    if (name != null)
                    {
                        using (System.IO.Stream stream = assembly.GetManifestResourceStream(name))
                        if (stream != null)
                        {
                            var bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad decodes the whole image during EndInit, so the bitmap stays
                            // valid after the using block disposes the stream.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.StreamSource = stream;
                            bmp.EndInit();
                            // Freezing makes the cached image usable from any thread and shareable
                            // across every strip.
                            bmp.Freeze();
                            result = bmp;
                        }
                    }
                }
                catch (Exception)
                {
                    result = null;
                }

                // A failed or missing lookup is cached as null too, so later calls return null
                // without searching the resources again.
                s_images[suffix] = result;
                return result;
            }
        }

        private enum EntryKind { Brand, Tab, More }

        private readonly List<Border> _entries = new List<Border>();
        private int _open = -1;

        /// <summary>
        /// Whether captions are drawn in their normal colours or in the
        /// muted disabled look.
        /// </summary>
        private bool _enabledLook = true;

        /// <summary>Accent of the open tab, tinting its caption and the ink
        /// when set.</summary>
        private Color? _accent;

        /// <summary>
        /// The tracked ink segment for the open tab -- one element that
        /// glides through layout coordinates (Canvas.Left/Width animate).
        /// Topmost sibling in the strip grid; hit-test invisible and
        /// repositioned from the open tab's measured bounds.
        /// </summary>
        private readonly Canvas _inkLayer;
        private readonly Border _ink;
        private readonly SolidColorBrush _inkBrush;

        public event EventHandler<int> EntryPressed;
        public event EventHandler<int> EntryHovered;
        public event EventHandler StripEntered;

        public MenuStripBody()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(Stage.MenuStage.Theme);

            // Root the whole subtree in the band font so every caption
            // draws in the same family.
            FontFamily = (FontFamily)FindResource("PersianFont");

            Frame.Child = null;

            // Frame.Child was cleared above so that Entries has no parent. An element can only
            // have one parent, so it could not be added here otherwise.
            var grid = new Grid();
            grid.Children.Add(Entries);

            // Ink sits on top of the captions, IsHitTestVisible=false so the
            // tabs keep receiving hover and clicks.
            _inkLayer = new Canvas
            {
                IsHitTestVisible = false,
                FlowDirection = FlowDirection.LeftToRight // measure physically
            };
            _inkBrush = new SolidColorBrush(Stage.MenuStage.Accent);
            _ink = new Border
            {
                Height = 2,
                Width = 0,
                CornerRadius = new CornerRadius(1),
                Background = _inkBrush,
                Opacity = 0
            };
            _inkLayer.Children.Add(_ink);
            // The ink layer is added after Entries, so it draws above the captions.
            grid.Children.Add(_inkLayer);

            Frame.Child = grid;

            MouseEnter += delegate
            {
                if (StripEntered != null) StripEntered(this, EventArgs.Empty);
            };
        }

        public int Count { get { return _entries.Count; } }
        public int OpenIndex { get { return _open; } }

        public void SetEntries(IReadOnlyList<string> captions)
        {
            Entries.Children.Clear();
            _entries.Clear();
            // The new entries carry no open state, so the open index is reset. The ink is not
            // moved here and keeps its last placement until the next SetOpen.
            _open = -1;

            for (int i = 0; i < captions.Count; i++)
                Add(captions[i], i == 0 ? EntryKind.Brand : EntryKind.Tab);

            // The overflow entry is always appended last. Paint recognises the brand and overflow
            // entries purely by position: first and last.
            Add("⋯", EntryKind.More);
        }

        private void Add(string caption, EntryKind kind)
        {
            // Bold brand caption, normal tab captions, and a hint-coloured
            // overflow entry.
            var text = new TextBlock
            {
                Text = caption,
                Foreground = kind == EntryKind.Brand ? Brush("Band")
                           : kind == EntryKind.More ? Brush("Hint")
                           : Brush("Ink"),
                FontWeight = kind == EntryKind.Brand ? FontWeights.Bold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center
            };
            if (kind == EntryKind.More)
            {
                // The overflow control is a latin glyph -- keep it in the latin
                // font.
                text.FontFamily = (FontFamily)FindResource("LatinFont");
                text.FontSize = 14;
                text.FontWeight = FontWeights.Bold;
            }

            UIElement content = text;
            if (kind == EntryKind.Brand)
            {
                // Real logo when embedded; styled "ک" tile otherwise.
                ImageSource logo = Logo();
                FrameworkElement mark;
                if (logo != null)
                {
                    var raster = new Image
                    {
                        Source = logo,
                        Width = 16,
                        Height = 16,
                        Margin = new Thickness(0, 0, 6, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        Tag = "logo"
                    };
                    RenderOptions.SetBitmapScalingMode(raster, BitmapScalingMode.HighQuality);
                    mark = raster;
                }
                else
                {
                    mark = new Border
                {
                    Width = 14,
                    Height = 14,
                    CornerRadius = new CornerRadius(4),
                    Background = Brush("Accent"),
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "ک",
                        Foreground = Brush("White"),
                        FontSize = 10,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, -1, 0, 0)
                    }
                };
                }

                var box = new StackPanel { Orientation = Orientation.Horizontal };
                box.Children.Add(mark);
                box.Children.Add(text);
                content = box;
            }

            // The active tab is marked by the single ink bar in its own
            // layer, so this rail stays hidden.
            var rail = new Border
            {
                Height = 2,
                CornerRadius = new CornerRadius(1),
                Background = Brush("Accent"),
                Margin = new Thickness(10, 0, 10, 1),
                VerticalAlignment = VerticalAlignment.Bottom,
                Visibility = Visibility.Hidden
            };

            // Grid wrapper stacks the rail at the bottom line.
            var cell = new Grid();
            cell.Children.Add(content);
            cell.Children.Add(rail);

            var segment = new Border
            {
                Child = cell,
                CornerRadius = new CornerRadius(5),
                Background = Brushes.Transparent,
                Cursor = Cursors.Hand,
                Padding = kind == EntryKind.Brand
                    ? new Thickness(10, 0, 8, 0)
                    : kind == EntryKind.More
                        ? new Thickness(6, 0, 6, 0)
                        : new Thickness(10, 0, 10, 0),
                Margin = new Thickness(1, 1, 1, 1),
                VerticalAlignment = VerticalAlignment.Stretch,
                Tag = text
            };

            // The captured index equals this entry's position in _entries, which holds because
            // SetEntries always clears the list before rebuilding it.
            int index = _entries.Count;
            segment.MouseEnter += (s, e) => Hovered(index);
            segment.MouseLeave += (s, e) => Paint(index, false);
            segment.MouseLeftButtonDown += (s, e) =>
            {
                // Handling the press stops it bubbling to the strip or its host.
                e.Handled = true;
                if (EntryPressed != null) EntryPressed(this, index);
            };

            _entries.Add(segment);
            Entries.Children.Add(segment);
        }

        /// <summary>
        /// Raises <see cref="StripEntered"/> without a mouse move, for when
        /// the pointer is already over the strip.
        /// </summary>
        public void EnterStrip()
        {
            if (StripEntered != null) StripEntered(this, EventArgs.Empty);
        }

        private void Hovered(int index)
        {
            Paint(index, true);
            if (EntryHovered != null) EntryHovered(this, index);
        }

        /// <summary>Synthetic hover on one entry, driven without a mouse.</summary>
        public void HoverEntry(int index)
        {
            // Synthetic calls are range-checked, whereas mouse-driven calls always carry valid
            // captured indices.
            if (index < 0 || index >= _entries.Count) throw new ArgumentOutOfRangeException("index");
            Hovered(index);
        }

        /// <summary>Synthetic press on one entry, driven without a mouse.</summary>
        public void PressEntry(int index)
        {
            if (index < 0 || index >= _entries.Count) throw new ArgumentOutOfRangeException("index");
            if (EntryPressed != null) EntryPressed(this, index);
        }

        public void SetOpen(int index)
        {
            SetOpen(index, null);
        }

        public void SetOpen(int index, Color? accent)
        {
            // Any index is stored, including -1 or an out-of-range value. Such an index marks no
            // tab as open and hides the ink.
            _open = index;
            _accent = accent;
            for (int i = 0; i < _entries.Count; i++)
                Paint(i, _entries[i].IsMouseOver);
            MoveInk(index);
        }

        /// <summary>
        /// Moves the single ink segment to the open tab's measured bounds
        /// (layout coordinates of the ink layer), or hides it. A first open
        /// places it directly without gliding.
        /// </summary>
        private void MoveInk(int index)
        {
            try
            {
                Color c = _accent ?? Stage.MenuStage.Accent;

                // Before load the layout bounds are meaningless, so the ink just fades out.
                if (index < 0 || index >= _entries.Count || !IsLoaded)
                {
                    Tint.To(_ink, UIElement.OpacityProperty, 0, Tint.InkFadeMs);
                    return;
                }

                Border segment = _entries[index];
                // TransformToVisual throws InvalidOperationException when the tab and the layer
                // share no visual ancestor. The catch below covers that case.
                Rect bounds = segment.TransformToVisual(_inkLayer)
                    .TransformBounds(new Rect(0, 0, segment.ActualWidth, segment.ActualHeight));
                // The ink is inset 8 on each side, with a minimum width of 8. A tab 60 wide gets
                // ink 44 wide starting 8 in; a tab 20 wide gets ink 8 wide.
                double left = bounds.Left + 8;
                double width = Math.Max(8, bounds.Width - 16);

                // The 2-high ink ends 1 above the tab's bottom edge.
                Canvas.SetTop(_ink, bounds.Bottom - 3);

                // A nearly invisible ink counts as hidden, so the ink snaps into place instead of
                // gliding in from a stale position. The running animations are cleared first,
                // because otherwise they would override the local values set here.
                if (_ink.Opacity < 0.05)
                {
                    // First open: jump straight to the tab.
                    _ink.BeginAnimation(Canvas.LeftProperty, null);
                    _ink.BeginAnimation(WidthProperty, null);
                    Canvas.SetLeft(_ink, left);
                    _ink.Width = width;
                    _inkBrush.Color = c;
                }
                else
                {
                    Tint.To(_ink, Canvas.LeftProperty, left, Tint.InkMs);
                    Tint.To(_ink, WidthProperty, width, Tint.InkMs);
                    Tint.ColorTo(_inkBrush, c, Tint.InkMs);
                }
                // Opacity fades in on both paths, which also completes a reveal after a snap.
                Tint.To(_ink, UIElement.OpacityProperty, 1, Tint.InkFadeMs);
            }
            catch (InvalidOperationException)
            {
                // The tab is not connected to the ink layer; leave the ink as it is.
            }
        }

        /// <summary>The whole strip in screen space.</summary>
        public System.Drawing.Rectangle StripScreenRect()
        {
            return ScreenSpace.LogicalRectOf(this);
        }

        private void Paint(int i, bool hover)
        {
            Border seg = _entries[i];
            bool active = hover || i == _open;
            var text = (TextBlock)seg.Tag;
            // Position alone decides the brand and overflow looks, matching the order SetEntries
            // builds.
            bool brand = i == 0;
            bool more = i == _entries.Count - 1;

            // The per-tab rail always stays hidden; the ink bar marks the
            // open tab.
            var cell = (Grid)seg.Child;
            ((Border)cell.Children[1]).Visibility = Visibility.Hidden;

            // Disabled: flat muted captions, no hover, no open fill.
            if (!_enabledLook)
            {
                seg.Background = Brushes.Transparent;
                text.Foreground = Brush("Muted");
                return;
            }

            // Open tab with an accent: a light accent fill behind a darkened
            // accent caption.
            if (i == _open && _accent != null)
            {
                // A 10% alpha accent behind a caption mixed 75% with Tint.Dark.
                seg.Background = Tint.Frozen(Tint.Alpha(_accent.Value, 0.10));
                text.Foreground = Tint.Frozen(Tint.Mix(_accent.Value, Tint.Dark, 0.75));
                return;
            }

            // Without an accent, hover and open share the same soft fill.
            seg.Background = active ? Brush("AccentSoft") : Brushes.Transparent;
            text.Foreground = active ? Brush("AccentInk")
                            : brand ? Brush("Band")
                            : more ? Brush("Hint")
                            : Brush("Ink");
        }

        /// <summary>
        /// Solid band colour.
        /// </summary>
        public void SetBackground(System.Drawing.Color color)
        {
            var solid = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
            solid.Freeze();
            ApplyBackground(solid);
        }

        /// <summary>
        /// Graded band: one colour per row, drawn top to bottom.
        /// A single colour repeated across the rows paints as a solid band
        /// instead of a gradient.
        /// </summary>
        public void SetBackground(System.Drawing.Color[] rows)
        {
            if (rows == null || rows.Length == 0) return;
            bool flat = true;
            // Flatness compares full ARGB, alpha included, yet the brushes below keep only RGB.
            foreach (System.Drawing.Color c in rows) if (c.ToArgb() != rows[0].ToArgb()) { flat = false; break; }
            if (flat) { SetBackground(rows[0]); return; }

            var stops = new GradientStopCollection();
            for (int i = 0; i < rows.Length; i++)
                stops.Add(new GradientStop(Color.FromRgb(rows[i].R, rows[i].G, rows[i].B),
                                           (i + 0.5) / rows.Length));
            var brush = new LinearGradientBrush(stops, new Point(0, 0), new Point(0, 1))
            {
                MappingMode = BrushMappingMode.RelativeToBoundingBox
            };
            brush.Freeze();
            ApplyBackground(brush);
        }

        /// <summary>The band's current brush.</summary>
        public Brush StripBrush { get { return Frame.Background; } }

        /// <summary>
        /// Both the control and the frame get the brush, so the strip shows the band colour edge to
        /// edge.
        /// </summary>
        private void ApplyBackground(Brush brush)
        {
            // Bare canvas colour: no frame border, no corners.
            Background = brush;
            Frame.Background = brush;
            Frame.BorderThickness = new Thickness(0);
            Frame.CornerRadius = new CornerRadius(0);
        }

        /// <summary>
        /// Switches between the normal look and the disabled look: muted
        /// captions, no hover, no accent, a dimmed logo, and no hit testing.
        /// </summary>
        public void SetEnabledLook(bool enabled)
        {
            _enabledLook = enabled;
            // Only the captions and the logo dim. The strip itself stays fully opaque.
            Opacity = 1.0;
            // With hit testing off, no mouse enter, leave or press reaches the entries. The
            // synthetic Hover and Press calls still work.
            IsHitTestVisible = enabled;
            for (int i = 0; i < _entries.Count; i++)
                Paint(i, false);
            // The brand logo image dims along with the captions.
            foreach (Border seg in _entries)
            {
                var cell = seg.Child as Grid;
                // Only the brand entry holds a StackPanel, and its logo is found through the
                // "logo" tag. The fallback tile has no such tag, so it does not dim.
                if (cell != null && cell.Children.Count > 0
                    && cell.Children[0] is StackPanel box)
                    foreach (UIElement child in box.Children)
                        if (child is Image logo && logo.Tag is string tag && tag == "logo")
                            logo.Opacity = enabled ? 1.0 : 0.40;
            }
        }

        public bool EnabledLook { get { return _enabledLook; } }

        /// <summary>A caption's rect in screen space.</summary>
        public System.Drawing.Rectangle EntryScreenRect(int index)
        {
            // The index is not range-checked, so an invalid value throws from the list indexer.
            return ScreenSpace.LogicalRectOf(_entries[index]);
        }

        private Brush Brush(string key)
        {
            return (Brush)FindResource(key);
        }
    }

    /// <summary>
    /// Screen fitting for floating cards: a shrink-only scale with a floor,
    /// and a left edge that keeps a card inside the work area.
    /// </summary>
    public static class ScreenFit
    {
        /// <summary>The gap kept between a card and the work area edges.</summary>
        public const double Gap = 8.0;

        public const double MinScale = 0.55;

        /// <param name="cardWidth">Unscaled card width.</param>
        /// <param name="cardHeight">Unscaled card height.</param>
        /// <param name="workWidth">Work area width in DIPs.</param>
        /// <param name="workHeight">Work area height in DIPs.</param>
        /// <returns>A LayoutTransform scale in [MinScale, 1].</returns>
        public static double ScaleFor(double cardWidth, double cardHeight, double workWidth, double workHeight)
        {
            return ScaleFor(cardWidth, cardHeight, workWidth, workHeight, 1.0);
        }

        /// <summary>As above, with the floor multiplied by
        /// <paramref name="unitRatio"/> when it lies between 0 and 1.</summary>
        public static double ScaleFor(
            double cardWidth, double cardHeight,
            double workWidth, double workHeight, double unitRatio)
        {
            // Each axis only lowers the scale. With card 1000 wide on a work area 800 wide, (800 -
            // 16) / 1000 = 0.784. A zero or negative card size, or an infinite work size, leaves
            // that axis unconstrained.
            double scale = 1.0;
            if (cardWidth > 0 && !double.IsInfinity(workWidth))
                scale = Math.Min(scale, (workWidth - 2 * Gap) / cardWidth);
            if (cardHeight > 0 && !double.IsInfinity(workHeight))
                scale = Math.Min(scale, (workHeight - 2 * Gap) / cardHeight);

            // Shrink-only: never above 1, and never below the floor.
            double floor = MinScale * (unitRatio > 0 && unitRatio < 1 ? unitRatio : 1.0);
            // The result is clamped into [floor, 1]. A work area smaller than the two gaps gives a
            // negative raw scale, which then lands on the floor.
            return Math.Max(floor, Math.Min(1.0, scale));
        }

        /// <summary>Left edge (DIPs) for a card of <paramref name="width"/>
        /// growing leftward from a right edge, shifted just enough to keep
        /// both visible corners inside the work area.</summary>
        /// <param name="inset">Visible inset of the window's content from its
        /// own rect (shadow margin) -- corners are judged visually, not by
        /// the transparent rect edge.</param>
        public static double LeftFor(double right, double width, double inset,
            double workLeft, double workRight)
        {
            // The card's right visual edge stays at right: left = right + inset - width. With
            // right 500, inset 10 and width 300, left is 210. Each clamp below then shifts the
            // card by whole amounts, so its visible corners land exactly on the work-area edges.
            double left = right + inset - width;
            // The visible left corner is left + inset. If it falls before workLeft, the card is
            // pushed right until that corner touches workLeft.
            if (left + inset < workLeft) left = workLeft - inset;
            // The right clamp runs last, so on a work area narrower than the card the right corner
            // wins and the left corner may still fall outside.
            if (left + width - inset > workRight) left = workRight - width + inset;
            return left;
        }

        /// <summary>Work-area room left after a shadow margin on both sides.</summary>
        public static double WindowRoom(double work, double shadow)
        {
            // With a work size of 1000 and a shadow of 12, the room left is 976.
            return work - 2 * shadow;
        }

        /// <summary>Applies the fit transform to a root layout element.</summary>
        public static void Apply(FrameworkElement e, double scale)
        {
            // At a scale of 1 or more the identity transform is set, so a card is never enlarged.
            e.LayoutTransform = scale < 1.0
                ? new System.Windows.Media.ScaleTransform(scale, scale)
                : System.Windows.Media.Transform.Identity;
        }
    }
}
