/*
 * A borderless, transparent, non-activating window that shows one page inside a white rounded
 * card, with a small caret triangle above the card. ShowAt measures the page, widens the window if
 * needed, places it against the given right edge and top, then fades and scales the card in.
 * MorphTo slides a new page in from one side while the old one slides out, and the card's size
 * animates to fit the new page. CloseAnimated either closes the window or, when keep is set, hides
 * it, resets it and raises Hidden so it can be shown again. The fields _cardTop, _page, _closing
 * and _hidden are shared across these calls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace LanleVan.ModernMenu.Ui
{
    /// <summary>Text of one row in a mega-menu page.</summary>
    public sealed class MegaRowText
    {
        public MegaRowText(string id, string title, string desc, bool clipped, string kind)
        {
            Id = id; Title = title; Desc = desc; Clipped = clipped; Kind = kind;
        }

        public string Id { get; }
        public string Title { get; }
        public string Desc { get; }
        public bool Clipped { get; }
        public string Kind { get; }
    }

    /// <summary>Top panel: a page shown in a card inside a borderless transparent window.
    /// Pages swap with a directional tween while the card resizes to the new page.</summary>
    public sealed class MegaPanelWindow : Window
    {
        public const int Shadow = 24;
        public const int CaretSpace = 8;

        private readonly Border _card;
        private readonly Path _caret;
        private MegaPageView _page;
        private int _cardRight;
        private bool _closing;
        /// <summary>
        /// Frame height rounded up; with _cardTop and Shadow it sets the window height in ShowAt.
        /// </summary>
        private readonly double _frameHeight;
        private bool _caretShown;
        /// <summary>
        /// Set by CloseAnimated: when true, Finish parks the window for reuse instead of closing
        /// it.
        /// </summary>
        private bool _keep;
        /// <summary>
        /// True while the window has a handle but is parked or not yet shown; ShowAt clears it and
        /// Prepare and Finish set it.
        /// </summary>
        private bool _hidden;
        private readonly Grid _root = new Grid();
        private readonly Grid _stage = new Grid { ClipToBounds = false };
        private readonly ScaleTransform _scale = new ScaleTransform(1, 1);
        private readonly TranslateTransform _drop = new TranslateTransform(0, 0);
        /// <summary>
        /// Distance from the window top to the card top: 32 by default, less when ShowAt meets a
        /// floor.
        /// </summary>
        private double _cardTop = MegaPanelWindow.Shadow + CaretSpace;

        public MegaPanelWindow(Size frame)
        {
            WindowStyle = WindowStyle.None; AllowsTransparency = true; Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize; ShowInTaskbar = false; ShowActivated = false; Topmost = false;
            SizeToContent = SizeToContent.Manual; FlowDirection = FlowDirection.LeftToRight;
            UseLayoutRounding = true; SnapsToDevicePixels = true; Title = "DalnoroModernMenuMega";
            // Example: a 300 by 200.4 frame gives _frameHeight 201, Width 348 and Height 201 + 48
            // + 8 = 257.
            _frameHeight = Math.Ceiling(frame.Height);
            Width = Math.Ceiling(frame.Width) + Shadow * 2; Height = _frameHeight + Shadow * 2 + CaretSpace;

            // The card is right-aligned, so its right edge stays Shadow from the window's right
            // edge. A transform origin of (1,0) makes the open scale grow from the card's
            // top-right corner.
            _card = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(Shadow, Shadow + CaretSpace, Shadow, Shadow),
                Background = Brushes.White, CornerRadius = new CornerRadius(14), BorderThickness = new Thickness(1),
                BorderBrush = Tint.Frozen(Tint.Alpha(Tint.Shadow, 0.08)),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                    { BlurRadius = 40, ShadowDepth = 10, Direction = 270, Opacity = 0.22, Color = Tint.Shadow },
                RenderTransformOrigin = new Point(1, 0),
                RenderTransform = new TransformGroup { Children = { _scale, _drop } },
                Child = _stage,
            };
            _root.Children.Add(_card);
            // An open triangle 18 wide and 11 high pointing up; its stroke covers only the two
            // slanted sides. It is right-aligned, so PlaceCaret sets its position through the
            // right margin.
            _caret = new Path
            {
                Data = Geometry.Parse("M0,10 L9,1 L18,10"),
                Fill = Brushes.White,
                Stroke = Tint.Frozen(Tint.Alpha(Tint.Shadow, 0.10)), StrokeThickness = 1,
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
                Width = 18, Height = 11,
            };
            _root.Children.Add(_caret);
            Content = _root;
        }

        /// <summary>
        /// A new helper is made on each call; the handle is IntPtr.Zero until the window has one
        /// (after Prepare or Show).
        /// </summary>
        public IntPtr Hwnd => new System.Windows.Interop.WindowInteropHelper(this).Handle;
        public MegaPageView Page => _page;
        public bool IsClosing => _closing;
        public System.Drawing.Rectangle CardScreenRect() => ScreenSpace.LogicalRectOf(_card);

        /// <summary>
        /// Uses the explicit card size when one is set, else the laid-out size. Example: Width 348
        /// and card width 302 give x = 348 - 24 - 302 = 22.
        /// </summary>
        public Rect CardInWindow()
        {
            double cw = double.IsNaN(_card.Width) ? _card.ActualWidth : _card.Width;
            double ch = double.IsNaN(_card.Height) ? _card.ActualHeight : _card.Height;
            return new Rect(Width - Shadow - cw, _cardTop, cw, ch);
        }

        /// <summary>The offset the card was last moved by, for the caller to shift what is anchored to it.</summary>
        public System.Drawing.Point LastKeepInside { get; private set; }

        private static Size Measure(MegaPageView v)
        {
            // Measuring with infinite space gives the page's natural size and does not clip it.
            v.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return v.DesiredSize;
        }

        /// <summary>Place so the card's right edge ends at <paramref name="right"/> and its top edge at
        /// <paramref name="top"/> (the row it belongs to).</summary>
        public void ShowAt(IntPtr owner, MegaPageView page, int right, int top, int caretX,
            int floor = int.MinValue)
        {
            var interop = new System.Windows.Interop.WindowInteropHelper(this);
            // The owner is reassigned only when it changes.
            if (owner != IntPtr.Zero && interop.Owner != owner) interop.Owner = owner;
            _hidden = false;
            System.Drawing.Rectangle area = ScreenSpace.WorkAreaAt(new System.Drawing.Point(right, top));
            Size measured = Measure(page);
            // The 2 added here and below makes room for the card's 1-pixel border on each side.
            HoldCard(Math.Ceiling(measured.Width) + 2);
            double left = ScreenFit.LeftFor(right, Width, Shadow, area.Left, area.Right);
            Left = left;
            // the band may not climb above the floor: rather the card sits below the band's top
            double topClip = Math.Min(top, Math.Max(top - Shadow - CaretSpace, floor));
            _cardTop = top - topClip;
            Top = topClip;
            // The window grows or shrinks with _cardTop, so the space below the card stays Shadow.
            Height = _frameHeight + _cardTop + Shadow;
            _card.Margin = new Thickness(Shadow, _cardTop, Shadow, Shadow);
            _cardRight = (int)Math.Round(left + Width - Shadow);
            _card.Width = Math.Ceiling(measured.Width) + 2;
            _card.Height = Math.Ceiling(measured.Height) + 2;
            page.HorizontalAlignment = HorizontalAlignment.Right; page.VerticalAlignment = VerticalAlignment.Top;
            _stage.Children.Add(page);
            _page = page;
            PlaceCaret(caretX, false);

            // Start state for the open animation: invisible, at 97.5% scale and 8 pixels higher.
            _card.Opacity = 0; _scale.ScaleX = _scale.ScaleY = 0.975; _drop.Y = -8;
            Show();
            // KeepInside is called after Show and checks the card's in-window rect. If it moved
            // the window, the caret is placed again against the new Left.
            LastKeepInside = ScreenSpace.KeepInside(this, CardInWindow(), false);
            if (!LastKeepInside.IsEmpty) { _cardRight = (int)Math.Round(Left + Width - Shadow); PlaceCaret(caretX, false); }
            Tint.To(_card, UIElement.OpacityProperty, 1, Tint.OpenMs, 0);
            Tint.To(_scale, ScaleTransform.ScaleXProperty, 1, Tint.OpenMs, 0);
            Tint.To(_scale, ScaleTransform.ScaleYProperty, 1, Tint.OpenMs, 0);
            Tint.To(_drop, TranslateTransform.YProperty, 0, Tint.OpenMs, 0);
            // The caret fades in only if PlaceCaret found caretX within the card's usable width.
            Tint.To(_caret, UIElement.OpacityProperty, _caretShown ? 1 : 0, Tint.OpenMs, 0);
            page.PlayRise();
        }

        /// <summary>Directional page swap.</summary>
        public void MorphTo(MegaPageView page, int caretX, bool fromLeft)
        {
            // A window that is closing or being parked ignores swaps.
            if (_closing) return;
            MegaPageView old = _page;
            Size m = Measure(page);
            page.HorizontalAlignment = HorizontalAlignment.Right; page.VerticalAlignment = VerticalAlignment.Top;
            // The new page starts 18 pixels toward the side it comes from, is transparent, and is
            // added above the old page.
            var t = new TranslateTransform(fromLeft ? -18 : 18, 0);
            page.RenderTransform = t; page.Opacity = 0;
            _stage.Children.Add(page);
            _page = page;
            double cw = Math.Ceiling(m.Width) + 2, ch = Math.Ceiling(m.Height) + 2;
            // The window is widened first, so the card can grow to the new width without being cut
            // off.
            HoldCard(cw);
            Tint.To(_card, FrameworkElement.WidthProperty, cw, Tint.MorphMs, 0);
            Tint.To(_card, FrameworkElement.HeightProperty, ch, Tint.MorphMs, 0);
            // Checked against the card's target size, not its size now, because the size animation
            // has only just begun.
            LastKeepInside = ScreenSpace.KeepInside(this, new Rect(Width - Shadow - cw, _cardTop, cw, ch), false);
            if (!LastKeepInside.IsEmpty) _cardRight = (int)Math.Round(Left + Width - Shadow);
            Tint.To(page, UIElement.OpacityProperty, 1, Tint.PageInMs, Tint.PageInDelayMs);
            Tint.To(t, TranslateTransform.XProperty, 0, 170, Tint.PageInDelayMs);
            if (old != null)
            {
                var o = new TranslateTransform(0, 0);
                // The old page stops taking hits at once, so clicks go to the new page while the
                // old one fades out.
                old.RenderTransform = o; old.IsHitTestVisible = false;
                Tint.To(old, UIElement.OpacityProperty, 0, Tint.PageOutMs, 0);
                Tint.To(o, TranslateTransform.XProperty, fromLeft ? 18 : -18, 130, 0);
                // The old page is removed from the stage after 190 ms, once its 130 ms slide has
                // ended.
                After(190, () => _stage.Children.Remove(old));
            }
            PlaceCaret(caretX, true);
        }

        /// <summary>Widen the window (on the left) so it can cover a wider page until the card grows to it.</summary>
        private void HoldCard(double cardWidth)
        {
            // Only grows: a narrower page leaves the window as it is. Example: Width 348 and card
            // width 330 give extra 30, so Width becomes 378 and a visible window moves 30 left,
            // keeping its right edge still.
            double extra = cardWidth + Shadow * 2 - Width;
            if (extra <= 0) return;
            if (IsVisible) Left -= extra;
            Width += extra;
        }

        private void PlaceCaret(int caretX, bool animate)
        {
            double windowRight = Left + Width;
            // x is the caret's right margin, chosen so its 18-pixel width is centred on screen x
            // caretX. Example: Left 1000, Width 348 and caretX 1200 give x = 139. That lies
            // between lo 38 and hi 292, so the caret is shown.
            double x = windowRight - caretX - 9;
            double lo = Shadow + 14, hi = Width - Shadow - 32;
            _caretShown = x >= lo && x <= hi;
            double cl = Math.Max(lo, Math.Min(hi, x));
            // The caret starts 10 pixels above the card top. Being 11 high, it overlaps the card's
            // 1-pixel top border.
            var margin = new Thickness(0, _cardTop - 10, cl, 0);
            if (animate)
            {
                _caret.BeginAnimation(FrameworkElement.MarginProperty,
                    new ThicknessAnimation(margin, Tint.Ms(Tint.MorphMs)) { EasingFunction = Tint.Ease });
                Tint.To(_caret, UIElement.OpacityProperty, _caretShown ? 1 : 0, 150, 0);
            }
            else
            {
                // Removes any running margin animation so the direct value takes effect. Opacity
                // starts at 0 because ShowAt fades it in.
                _caret.BeginAnimation(FrameworkElement.MarginProperty, null);
                _caret.Margin = margin; _caret.Opacity = 0;
            }
        }

        public bool CaretShown => _caretShown;

        public void CloseAnimated(bool instant, bool keep = false)
        {
            // Repeat calls do nothing until Finish resets _closing, which happens only for kept
            // windows.
            if (_closing) return;
            _closing = true; _keep = keep;
            if (instant) { Finish(); return; }
            Tint.To(_card, UIElement.OpacityProperty, 0, Tint.CloseMs, 0);
            Tint.To(_caret, UIElement.OpacityProperty, 0, Tint.CloseMs, 0);
            Tint.To(_drop, TranslateTransform.YProperty, -6, Tint.CloseMs, 0);
            // Finish runs after 110 ms, whether or not the fades have ended.
            After(110, Finish);
        }

        /// <summary>Raised when a kept (retained) instance is parked.</summary>
        public event Action<MegaPanelWindow> Hidden;
        public bool IsHiddenForReuse => _hidden;

        /// <summary>Create the window handle under its owner without showing it.</summary>
        public void Prepare(IntPtr owner)
        {
            var interop = new System.Windows.Interop.WindowInteropHelper(this);
            if (owner != IntPtr.Zero) interop.Owner = owner;
            // Creates the native handle without showing the window, so it can be shown later under
            // the owner.
            interop.EnsureHandle();
            _hidden = true;
        }

        private void Finish()
        {
            if (!_keep)
            {
                SafeClose();
                return;
            }
            // If Hide throws InvalidOperationException, the window is closed instead of parked.
            try { Hide(); }
            catch (InvalidOperationException) { SafeClose(); return; }
            // Setting each animation to null lets these properties return to their base values, so
            // the next ShowAt starts from values it sets itself.
            _card.BeginAnimation(UIElement.OpacityProperty, null);
            _card.BeginAnimation(FrameworkElement.WidthProperty, null);
            _card.BeginAnimation(FrameworkElement.HeightProperty, null);
            _scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            _drop.BeginAnimation(TranslateTransform.YProperty, null);
            _caret.BeginAnimation(UIElement.OpacityProperty, null);
            _caret.BeginAnimation(FrameworkElement.MarginProperty, null);
            _stage.Children.Clear();
            _page = null;
            // Clearing _closing and setting _hidden lets the parked window be shown again with
            // ShowAt.
            _closing = false;
            _hidden = true;
            Hidden?.Invoke(this);
        }

        private void SafeClose()
        {
            // An InvalidOperationException from Close is swallowed, so it is not raised from the
            // timer callback.
            try { Close(); } catch (InvalidOperationException) { }
        }

        private void After(int ms, Action a)
        {
            // A one-shot timer on the window's dispatcher: it stops on its first tick, then runs
            // the action once.
            var t = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromMilliseconds(ms) };
            t.Tick += (s, e) => { t.Stop(); a(); };
            t.Start();
        }

        /// <summary>Max page bounds so the window is stable across the chain.</summary>
        public static Size FrameFor(IEnumerable<MegaPageView> pages)
        {
            // An empty sequence gives 0 by 0. Each page adds 2 for the card border, as in ShowAt.
            double w = 0, h = 0;
            foreach (MegaPageView p in pages)
            {
                Size s = Measure(p);
                w = Math.Max(w, s.Width + 2);
                h = Math.Max(h, s.Height + 2);
            }
            return new Size(w, h);
        }
    }
}
