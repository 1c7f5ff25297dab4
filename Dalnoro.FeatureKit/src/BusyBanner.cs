/*
 * Shows a small topmost banner window that hosts a swappable look, places it near the top right of
 * the anchor's work area, and animates its entry and exit. The constructor builds the look, puts
 * it on a transparent surface inside a borderless WPF window, and sets Win32 extended styles on
 * the handle before any show. ShowAt, BeginHide and HideNow share _hideGeneration: each show or
 * hard hide bumps it, so a fade that completes later finds a different number and does nothing,
 * unless the NoFadeGuard variant is set. Per-frame motion values are copied into Interlocked
 * fields so other threads can read them.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>
    /// The busy banner: a look-agnostic frame around a swappable
    /// <see cref="BannerLooks.BannerLook"/>.
    /// </summary>
    internal sealed class BusyBannerView
    {
        /// <summary>
        /// Design size of the band. OldFormSize raises it to the system minimum tracking size if
        /// that is larger, so the real band can exceed these numbers.
        /// </summary>
        internal const int DesignWidth = 468;
        internal const int DesignHeight = 30;
        internal const int TopGapAfterHeight = 10;

        /// <summary>
        /// Enter and exit durations. Enter is 240 ms and exit is 170 ms, so a hide finishes faster
        /// than a show.
        /// </summary>
        internal static readonly Duration EnterTime = new Duration(TimeSpan.FromMilliseconds(240));
        internal static readonly Duration ExitTime = new Duration(TimeSpan.FromMilliseconds(170));

        private readonly BusyBannerEngine _engine;
        private readonly BannerLooks.BannerLook _look;
        private readonly Window _window;
        private readonly System.Windows.Controls.Grid _surface;
        /// <summary>
        /// Native handle, created in the constructor through EnsureHandle before the window is ever
        /// shown.
        /// </summary>
        private IntPtr _hwnd;

        /// <summary>
        /// True between StartAnimations and StopAnimations. It gates OnRendering and makes start
        /// and stop idempotent.
        /// </summary>
        private bool _animating;
        /// <summary>
        /// Bumped by every ShowAt and HideNow, and by each BeginHide that starts a fade. A fade
        /// captures the value it set and only acts if it is still current when it finishes.
        /// </summary>
        private int _hideGeneration;

        // Read from other threads, so stored as 64-bit values through Interlocked.
        private long _frames, _cometBits, _spinBits;

        /// <summary>
        /// The look is built at OldFormSize before the window exists, so its layout already matches
        /// the band. The window starts parked at -32000, -32000 until ShowAt positions it.
        /// </summary>
        internal BusyBannerView(BusyBannerEngine engine, string styleId)
        {
            _engine = engine;
            // Unknown or empty style ids fall back to the default look through Normalize.
            _look = BusyBannerStyles.CreateLook(styleId);
            var size = Native.OldFormSize();
            _look.Build(engine.Text, size.Width, size.Height);

            // The look's root sits on a transparent surface sized to the band.
            _surface = new System.Windows.Controls.Grid
            {
                Width = size.Width,
                Height = size.Height,
                Background = Brushes.Transparent,
            };
            _surface.Children.Add(_look.Root);

            // The window is transparent only when the look asks for it. Otherwise the look's
            // opaque colour fills the window background, frozen through Frozen.
            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = _look.NeedsTransparency,
                Background = _look.NeedsTransparency ? Brushes.Transparent
                    : Frozen(new SolidColorBrush(_look.OpaqueBackground)),
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = (engine.Variant & BusyBannerVariant.ActivateOnShow) != 0,
                Topmost = true,
                Width = size.Width,
                Height = size.Height,
                Left = -32000,
                Top = -32000,
                Title = "DalnoroMohaseb",
                // Uniform Viewbox: if the banner is ever larger than the design, it scales as a
                // whole instead of clipping.
                Content = new System.Windows.Controls.Viewbox
                {
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    Child = _surface,
                },
            };
            // EnsureHandle creates the HWND without showing the window, so the extended styles
            // below are in place before the first frame.
            _hwnd = new WindowInteropHelper(_window).EnsureHandle();

            // The Accessibility-safety contract: tool + noactivate + (unless the variant opts
            // in) no-activation at creation, so the first frame can never steal foreground.
            int ex = Native.GetWindowLong(_hwnd, Native.GWL_EXSTYLE);
            // WS_EX_TOOLWINDOW is always added. WS_EX_NOACTIVATE is added only when the variant
            // does not request activation.
            ex |= Native.WS_EX_TOOLWINDOW;
            if ((engine.Variant & BusyBannerVariant.ActivateOnShow) == 0) ex |= Native.WS_EX_NOACTIVATE;
            Native.SetWindowLong(_hwnd, Native.GWL_EXSTYLE, ex);
            // Only opaque looks get rounded corners.
            if (!_look.NeedsTransparency) Native.RoundCorners(_hwnd);
            // The handler stays subscribed until CloseNow removes it. While the banner is not
            // animating, it returns at once.
            CompositionTarget.Rendering += OnRendering;
        }

        internal string StyleId => _look.Id;
        internal IntPtr Hwnd => _hwnd;
        internal UIElement Surface => _surface;
        internal string ShownText => _look.Text.Text;

        /// <summary>True while the banner window is active.</summary>
        internal bool IsActive => _window.IsActive || Native.GetActiveWindow() == _hwnd;
        internal bool IsVisible => _window.IsVisible;

        /// <summary>How far the text's natural width exceeds the width it was given; a positive
        /// value means the shown text is cut.</summary>
        internal double TextOverflow
        {
            get
            {
                // UpdateLayout first, so text.ActualWidth reflects the current band size and not a
                // stale layout.
                _window.UpdateLayout();
                var text = _look.Text;
                // An unattached TextBlock copies the shown text's font, weight, right-to-left flow
                // and formatting mode, then measures with no width limit to get the text's natural
                // width.
                var probe = new System.Windows.Controls.TextBlock
                {
                    Text = text.Text,
                    FontFamily = text.FontFamily,
                    FontSize = text.FontSize,
                    FontWeight = text.FontWeight,
                    FlowDirection = FlowDirection.RightToLeft,
                };
                System.Windows.Media.TextOptions.SetTextFormattingMode(
                    probe, System.Windows.Media.TextOptions.GetTextFormattingMode(text));
                probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // For example, a natural width of 520 shown in 440 gives 80, meaning 80 units are
                // cut. A zero or negative result means the text fits.
                return probe.DesiredSize.Width - text.ActualWidth;
            }
        }

        internal long Frames => Interlocked.Read(ref _frames);
        internal double CometX => BitConverter.Int64BitsToDouble(Interlocked.Read(ref _cometBits));
        internal double SpinAngle => BitConverter.Int64BitsToDouble(Interlocked.Read(ref _spinBits));

        /// <summary>
        /// Runs on the UI thread once per WPF frame. It counts frames and snapshots the look's
        /// motion values.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            if (!_animating) return;
            Interlocked.Increment(ref _frames);
            // A double is stored as its 64-bit pattern because Interlocked.Read and Exchange work
            // on long. CometX and SpinAngle convert it back, so readers never see a torn value.
            Interlocked.Exchange(ref _cometBits, BitConverter.DoubleToInt64Bits(_look.MotionX));
            Interlocked.Exchange(ref _spinBits, BitConverter.DoubleToInt64Bits(_look.MotionAngle));
        }

        // ---- Placement --------------------------------------------------------------------

        /// <summary>The band sits against the right edge of the work area containing
        /// <paramref name="anchor"/>, one band height plus <see cref="TopGapAfterHeight"/> below
        /// its top.</summary>
        internal static Native.RECT TargetRect(IntPtr anchor)
        {
            // An anchor that is zero or not a window falls back to the primary monitor's work
            // area, as WorkAreaOf shows.
            var wa = Native.WorkAreaOf(anchor);
            var size = Native.OldFormSize();
            // With a work area whose top is 0 and right edge is 1920 and a 468 by 30 band, top is
            // 0 + 30 + 10 = 40. The rect runs from 1452,40 to 1920,70.
            var top = wa.Top + size.Height + TopGapAfterHeight;
            return new Native.RECT { Left = wa.Right - size.Width, Top = top, Right = wa.Right, Bottom = top + size.Height };
        }

        /// <summary>First show runs the look's entry motion. Re-shows — including the re-show
        /// that cancels a pending exit — stop any exit in flight and restore full opacity.</summary>
        internal void ShowAt(IntPtr anchor)
        {
            // Cancel any pending fade-out.
            _hideGeneration++;
            // Captured before anything changes, because it decides between playing the entry
            // motion and cancelling an exit.
            bool wasHidden = !_window.IsVisible;
            var rect = TargetRect(anchor);
            // An exact placement from the engine replaces the computed rect entirely, including
            // its size.
            if (_engine.Placement is System.Drawing.Rectangle exact)
                rect = new Native.RECT { Left = exact.Left, Top = exact.Top, Right = exact.Right, Bottom = exact.Bottom };
            // The surface, the window and SetWindowPos all get the same pixel size, so the Viewbox
            // does not rescale the look.
            _surface.Width = rect.Right - rect.Left;
            _surface.Height = rect.Bottom - rect.Top;
            _window.Width = _surface.Width;
            _window.Height = _surface.Height;
            // Position before showing, so the first frame appears in place.
            Native.SetWindowPos(_hwnd, Native.HWND_TOPMOST, rect.Left, rect.Top,
                rect.Right - rect.Left, rect.Bottom - rect.Top, Native.SWP_NOACTIVATE);
            // A first show fades in from zero. A re-show, which may interrupt a running fade-out,
            // jumps straight back to full opacity and no shift.
            if (wasHidden) PlayEnter();
            else StopExit();

            // Show is skipped when the window is already visible, so a re-show only moves and
            // re-pins it.
            if (!_window.IsVisible) _window.Show();

            // Pin again once shown.
            Native.SetWindowPos(_hwnd, Native.HWND_TOPMOST, rect.Left, rect.Top,
                rect.Right - rect.Left, rect.Bottom - rect.Top,
                Native.SWP_NOACTIVATE | Native.SWP_SHOWWINDOW);

            // Activation happens only for the opt-in variant. Otherwise both flags set in the
            // constructor keep focus where it was.
            if ((_engine.Variant & BusyBannerVariant.ActivateOnShow) != 0)
                _window.Activate();
            // Safe to call on every show, because StartAnimations returns early when already
            // animating.
            StartAnimations();
        }

        /// <summary>
        /// Hides the banner and calls hidden once it is gone. The call is synchronous when there is
        /// nothing to fade, and otherwise comes from the fade's Completed event.
        /// </summary>
        internal void BeginHide(Action hidden)
        {
            var entered = _look.EnterTarget;
            // A window that is not visible, or a look with no enter target, has nothing to fade.
            // It hides at once and calls back immediately.
            if (!_window.IsVisible || entered == null)
            {
                HideNow();
                hidden();
                return;
            }
            // The generation this fade owns. Any later ShowAt or HideNow changes _hideGeneration,
            // which tells the completion handler it is stale.
            int gen = ++_hideGeneration;
            var fade = new DoubleAnimation(0d, ExitTime) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn } };
            fade.Completed += (s, e) =>
            {
                // A stale completion normally returns without hiding or calling back, so a banner
                // re-shown mid-fade stays up. With the NoFadeGuard variant, it hides and calls
                // back regardless of generation.
                if (gen != _hideGeneration && (_engine.Variant & BusyBannerVariant.NoFadeGuard) == 0) return;
                HideNow();
                hidden();
            };
            // The enter animations hold their end values, so the exit starts from the current
            // value.
            entered.BeginAnimation(UIElement.OpacityProperty, fade);
            // The exit also slides the content from its current X to -10 over the same exit time.
            _look.EnterShift.BeginAnimation(TranslateTransform.XProperty,
                new DoubleAnimation(-10d, ExitTime));
        }

        /// <summary>
        /// Immediate hide with no fade. Bumping the generation makes any fade still running ignore
        /// its completion (unless NoFadeGuard is set).
        /// </summary>
        internal void HideNow()
        {
            _hideGeneration++;
            StopAnimations();
            if (_window.IsVisible) _window.Hide();
        }

        internal void CloseNow()
        {
            // Unsubscribes first, so OnRendering no longer runs for a closed window. Exceptions
            // from Close are swallowed.
            CompositionTarget.Rendering -= OnRendering;
            StopAnimations();
            try { _window.Close(); } catch { }
        }

        // ---- Animation --------------------------------------------------------------------

        private void PlayEnter()
        {
            // Looks without an enter target skip the entry motion entirely.
            var target = _look.EnterTarget;
            if (target == null) return;
            // Opacity rises from 0 to 1 while the content slides from 18 to 0, both over 240 ms
            // with a cubic ease-out, so it decelerates into place.
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            target.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0d, 1d, EnterTime) { EasingFunction = ease });
            _look.EnterShift.BeginAnimation(TranslateTransform.XProperty,
                new DoubleAnimation(18d, 0d, EnterTime) { EasingFunction = ease });
        }

        private void StopExit()
        {
            var target = _look.EnterTarget;
            if (target != null)
            {
                // Passing null removes the animation clock so the local value becomes effective
                // again. The values are then set explicitly to 1 and 0, because the finished exit
                // animation was holding 0 and -10.
                target.BeginAnimation(UIElement.OpacityProperty, null);
                target.Opacity = 1d;
            }
            _look.EnterShift.BeginAnimation(TranslateTransform.XProperty, null);
            _look.EnterShift.X = 0d;
        }

        /// <summary>
        /// Idempotent. The look's Start is called only on the transition from not animating to
        /// animating.
        /// </summary>
        private void StartAnimations()
        {
            if (_animating) return;
            _animating = true;
            _look.Start();
        }

        /// <summary>
        /// Idempotent in the same way as StartAnimations. It also resets the exit values, so a
        /// later show does not begin from a faded state.
        /// </summary>
        private void StopAnimations()
        {
            if (!_animating) return;
            _animating = false;
            _look.Stop();
            StopExit();   // a stopped banner must not keep a finished exit's end values
        }

        // ---- Proof --------------------------------------------------------------------

        /// <summary>Renders the banner's surface to a bitmap at the given scale. Opaque looks
        /// draw the window's own background first, so antialiased edge pixels composite against
        /// it rather than against black.</summary>
        internal BitmapSource Render(double scale)
        {
            // Layout is flushed so the surface renders at its current size.
            _window.UpdateLayout();
            double w = _surface.Width, h = _surface.Height;
            // Pixel size is the logical size times scale, and DPI is 96 times scale. For example,
            // scale 2 on a 468 by 30 surface gives a 936 by 60 bitmap at 192 DPI, which draws the
            // same logical layout.
            var bitmap = new RenderTargetBitmap((int)Math.Round(w * scale), (int)Math.Round(h * scale),
                96d * scale, 96d * scale, System.Windows.Media.PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            // An absolute viewbox covering exactly the surface bounds, stretched to fill, maps the
            // surface one-to-one onto the bitmap.
            var frame = new VisualBrush(_surface) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new System.Windows.Rect(0, 0, w, h), Stretch = Stretch.Fill };
            using (var dc = visual.RenderOpen())
            {
                if (!_look.NeedsTransparency) dc.DrawRectangle(_window.Background, null, new System.Windows.Rect(0, 0, w, h));
                dc.DrawRectangle(frame, null, new System.Windows.Rect(0, 0, w, h));
            }
            bitmap.Render(visual);
            // Frozen so the returned bitmap can be used from other threads.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Freezes a freezable and returns it, so it can be used inline in an initializer.
        /// </summary>
        private static T Frozen<T>(T f) where T : System.Windows.Freezable { f.Freeze(); return f; }
    }

    /// <summary>Win32 surface the view needs beyond WPF.</summary>
    internal static class Native
    {
        internal const int GWL_EXSTYLE = -20;
        internal const int WS_EX_TOOLWINDOW = 0x00000080;
        internal const int WS_EX_NOACTIVATE = 0x08000000;
        internal const int WS_EX_TOPMOST = 0x00000008;
        internal static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        internal const uint SWP_NOACTIVATE = 0x0010;
        internal const uint SWP_SHOWWINDOW = 0x0040;
        private const int SM_CXMINTRACK = 34, SM_CYMINTRACK = 35;
        private const uint MONITOR_DEFAULTTOPRIMARY = 1;

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        internal struct RECT { public int Left, Top, Right, Bottom; }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct POINT { public int X, Y; }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor, rcWork; public uint dwFlags; }

        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern int GetSystemMetrics(int i);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern int GetWindowLong(IntPtr h, int i);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern int SetWindowLong(IntPtr h, int i, int v);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int cx, int cy, uint flags);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr h, out RECT r);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern bool IsWindowVisible(IntPtr h);
        [System.Runtime.InteropServices.DllImport("user32.dll")] internal static extern IntPtr GetActiveWindow();
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr MonitorFromWindow(IntPtr h, uint flags);
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern IntPtr MonitorFromPoint(POINT p, uint flags);
        [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern bool GetMonitorInfo(IntPtr m, ref MONITORINFO mi);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)] internal static extern bool SetThreadDesktop(IntPtr d);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetAwarenessFromDpiAwarenessContext")]
        internal static extern int GetAwarenessFromDpiAwarenessContext(IntPtr ctx);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool IsWindow(IntPtr h);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetThreadDpiAwarenessContext")]
        internal static extern IntPtr GetThreadDpiAwarenessContext();
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetThreadDpiAwarenessContext")]
        internal static extern IntPtr SetThreadDpiAwarenessContext(IntPtr ctx);

        /// <summary>
        /// Never smaller than the design size, and never smaller than the system's minimum tracking
        /// width and height.
        /// </summary>
        internal static System.Drawing.Size OldFormSize()
        {
            return new System.Drawing.Size(Math.Max(BusyBannerView.DesignWidth, GetSystemMetrics(SM_CXMINTRACK)),
                Math.Max(BusyBannerView.DesignHeight, GetSystemMetrics(SM_CYMINTRACK)));
        }

        /// <summary>Pins the calling thread to DPI-unaware, recording on the engine the awareness
        /// the thread had before; a refused pin is logged.</summary>
        internal static void PinThreadUnaware(BusyBannerEngine engine)
        {
            try
            {
                // The awareness is read before the pin is attempted, so the engine keeps the
                // thread's starting value even when the pin is refused.
                engine.ThreadStartAwareness = GetAwarenessFromDpiAwarenessContext(GetThreadDpiAwarenessContext());
                // A zero return means the change was refused. That case is logged through the
                // engine, not thrown.
                if (SetThreadDpiAwarenessContext(new IntPtr(-1)) == IntPtr.Zero)
                    engine.SafeLog(new InvalidOperationException("SetThreadDpiAwarenessContext(UNAWARE) refused"), "pin");
            }
            catch (EntryPointNotFoundException) { /* Windows without per-thread awareness: nothing to pin */ }
        }

        /// <summary>Which work area the banner belongs to: the one containing the anchor (the
        /// window the user is working in), falling back to the primary monitor.</summary>
        internal static RECT WorkAreaOf(IntPtr anchor)
        {
            // A valid anchor picks the monitor it is on. Otherwise the point (0,0) is used, and
            // both calls default to the primary monitor.
            IntPtr mon = (anchor != IntPtr.Zero && IsWindow(anchor))
                ? MonitorFromWindow(anchor, MONITOR_DEFAULTTOPRIMARY)
                : MonitorFromPoint(new POINT(), MONITOR_DEFAULTTOPRIMARY);
            // cbSize must hold the struct size, or GetMonitorInfo does not fill it.
            var info = new MONITORINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MONITORINFO)) };
            if (mon != IntPtr.Zero && GetMonitorInfo(mon, ref info)) return info.rcWork;
            // When no monitor info can be read, the result is a fixed 1024 by 768 area at the
            // origin.
            return new RECT { Left = 0, Top = 0, Right = 1024, Bottom = 768 };
        }

        /// <summary>Fully-rounded corners on Windows 11; harmless no-op elsewhere.</summary>
        internal static void RoundCorners(IntPtr h)
        {
            // Any exception from the DWM call is swallowed, so a failed call does not break banner
            // creation.
            try
            {
                int pref = 3; // DWMWCP_ROUND
                DwmSetWindowAttribute(h, 33, ref pref, 4); // DWMWA_WINDOW_CORNER_PREFERENCE
            }
            catch { }
        }

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr h, int attr, ref int value, int size);
    }
}
