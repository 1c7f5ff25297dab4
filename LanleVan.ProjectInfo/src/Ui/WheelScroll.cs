using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LanleVan.ProjectInfo.Ui
{
    /// Smooth mouse wheel scrolling for a ScrollViewer.
    ///
    /// Each wheel notch moves the target of the motion, and on every rendering
    /// frame the offset covers part of the remaining distance, easing out
    /// exponentially. The motion ends by itself once less than half a pixel is
    /// left. The target accumulates while the motion runs, and reversal is
    /// immediate. If something else moves the offset, the motion gives in.
    public static class WheelScroll
    {
        /// Pixels per logical wheel line.
        public const double PixelsPerLine = 20.0;

        /// Time constant in milliseconds of the exponential ease-out. Four time
        /// constants, about 220 ms, cover nearly the whole distance.
        public const double TimeConstantMs = 55.0;

        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// A weak table, so a scroll viewer that goes away drops its motion with it instead of
        /// being kept alive by it.
        /// </summary>
        static readonly ConditionalWeakTable<ScrollViewer, Motion> Motions = new ConditionalWeakTable<ScrollViewer, Motion>();

        sealed class Motion
        {
            public double Target;
            public double Expected;
            public bool Running;
            public EventHandler Tick;
            public Stopwatch Clock = new Stopwatch();
        }

        /// Subscribes to the PreviewMouseWheel of root, usually a whole window.
        public static void Attach(UIElement root)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            root.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Enabled || e.Handled || e.Delta == 0)
                return;
            // Routing runs before Handled is set, so a drop-down, popup or text box keeps the
            // event untouched and gets its native wheel.
            var sv = Route(e.OriginalSource as DependencyObject, e.Delta, out var native);
            if (native)
                return;
            // Handled is set even when no viewer can move, so the wheel never falls back to native
            // scrolling and moves an outer viewer in plain steps.
            e.Handled = true;
            if (sv != null)
                Scroll(sv, e.Delta);
        }

        /// Decides which scroll viewer a wheel event aimed at `source` goes to. An
        /// open combo box drop-down or a popup anywhere up the chain leaves the wheel
        /// native. Otherwise the nearest scroll viewer that can move in the wheel's
        /// direction takes it, unless it belongs to a text box, which keeps its
        /// native wheel. Returns null when nothing can move.
        public static ScrollViewer Route(DependencyObject source, int delta, out bool native)
        {
            native = false;
            for (var chain = source; chain != null; chain = Parent(chain))
            {
                if (chain is ComboBox combo && combo.IsDropDownOpen)
                {
                    native = true;                                   // The list has its own wheel.
                    return null;
                }
                // PopupRoot is matched by type name because a popup's visual root is not a Popup,
                // and its content can still reach outer viewers through the logical parent.
                if (chain is Popup || chain.GetType().Name == "PopupRoot")
                {
                    native = true;
                    return null;
                }
            }
            // This second pass runs only after the whole chain has been checked for drop-downs and
            // popups, so an inner viewer never takes the wheel from an open list.
            for (var chain = source; chain != null; chain = Parent(chain))
            {
                if (!(chain is ScrollViewer sv) || !CanMove(sv, delta))
                    continue;
                // A text box is checked only once its viewer can move; a text box at its end lets
                // the wheel go on to the outer viewer.
                if (sv.TemplatedParent is TextBoxBase)
                {
                    native = true;
                    return null;
                }
                return sv;
            }
            return null;
        }

        /// There is room to move in that wheel direction, counting also where the
        /// motion still in flight is heading.
        public static bool CanMove(ScrollViewer sv, int delta)
        {
            // Half a pixel of slack keeps layout rounding from counting as room to scroll.
            if (sv.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled || sv.ScrollableHeight <= 0.5)
                return false;
            // While a motion runs, the target rather than the current offset decides, so a further
            // notch towards an edge already reached is passed on outward.
            var at = Motions.TryGetValue(sv, out var m) && m != null && m.Running ? m.Target : sv.VerticalOffset;
            return delta > 0 ? at > 0.5 : at < sv.ScrollableHeight - 0.5;
        }

        /// Moves the scroll by wheel passes: the destination accumulates by the
        /// system's wheel lines per notch and the motion runs or continues towards it.
        public static void Scroll(ScrollViewer sv, int delta)
        {
            var m = Motions.GetValue(sv, _ => new Motion());
            if (!m.Running)
                m.Target = sv.VerticalOffset;
            int lines = SystemParameters.WheelScrollLines;
            // A non-positive WheelScrollLines falls back to 90% of the viewport, at least 40 px.
            // With 3 lines, one 120 delta notch gives 3 * 20 = 60 px.
            double unit = UnitPixels(sv);
            double linePixels = lines > 0 ? lines * PixelsPerLine : Math.Max(40.0, sv.ViewportHeight * unit * 0.9);
            // Delta is in units of 120 per notch; positive delta means up, hence the subtraction.
            // The pixels are converted to offset units and the target is clamped to the scrollable range.
            m.Target = Math.Max(0.0, Math.Min(sv.ScrollableHeight, m.Target - delta / 120.0 * linePixels / unit));
            // A viewer that scrolls by items keeps its offset on whole items, so there is nothing to
            // ease through: it moves at once, as its native wheel does.
            if (unit != 1.0)
            {
                sv.ScrollToVerticalOffset(m.Target);
                return;
            }
            // A running motion picks up the new target on its next frame, so no second Rendering
            // handler is added.
            if (m.Running)
                return;
            m.Running = true;
            // Expected starts at the real offset so the first frame does not see a change and
            // stop.
            m.Expected = sv.VerticalOffset;
            m.Clock.Restart();
            m.Tick = (_, __) =>
            {
                double current = sv.VerticalOffset;
                // Expected holds the offset this motion last set; a gap over 1.5 px means
                // scrollbar, keyboard or code moved it.
                bool moved = Math.Abs(current - m.Expected) > 1.5;   // Someone else scrolled: give in.
                double dt = m.Clock.Elapsed.TotalMilliseconds;
                m.Clock.Restart();
                double remaining = m.Target - current;
                // An unloaded viewer also stops the motion, because the Rendering handler would
                // otherwise stay attached.
                if (moved || Math.Abs(remaining) < 0.5 || !sv.IsLoaded)
                {
                    if (!moved && sv.IsLoaded)
                        sv.ScrollToVerticalOffset(m.Target);             // Lands on the exact target.
                    Stop(m);
                }
                else
                {
                    // The step covers 1 - exp(-dt/55) of the remaining distance. At 16.7 ms that
                    // is about 26%. dt is capped at 50 ms, so a stalled frame moves at most about
                    // 60% and does not jump.
                    double next = current + remaining * (1.0 - Math.Exp(-Math.Min(dt, 50.0) / TimeConstantMs));
                    m.Expected = next;
                    sv.ScrollToVerticalOffset(next);
                }
            };
            CompositionTarget.Rendering += m.Tick;
        }

        /// Pixels per offset unit: a stack panel that scrolls its own items counts one wheel line
        /// per item; any other content, a wrap panel's list too, scrolls in pixels.
        static double UnitPixels(ScrollViewer sv)
        {
            var host = sv.Content is ItemsPresenter ip && VisualTreeHelper.GetChildrenCount(ip) > 0
                ? VisualTreeHelper.GetChild(ip, 0) : sv.Content as DependencyObject;
            if (!sv.CanContentScroll || !(host is StackPanel || host is VirtualizingStackPanel))
                return 1.0;
            var owner = ItemsControl.GetItemsOwner(host) ?? host;
            return host is VirtualizingStackPanel && VirtualizingPanel.GetScrollUnit(owner) == ScrollUnit.Pixel ? 1.0 : PixelsPerLine;
        }

        /// Removes the frame handler and resets the running state.
        static void Stop(Motion m)
        {
            // The handler is kept in Tick so the same delegate instance can be removed from the
            // static Rendering event.
            if (m.Tick != null)
                CompositionTarget.Rendering -= m.Tick;
            m.Tick = null;
            m.Running = false;
        }

        /// Visual parent for Visual and Visual3D, otherwise or when there is none
        /// the logical parent.
        static DependencyObject Parent(DependencyObject d)
        {
            // Visual parent first because template parts such as a text box's viewer are reached
            // only through the visual tree. Logical parent covers content elements and popup
            // content.
            if (d is Visual || d is Visual3D)
            {
                var p = VisualTreeHelper.GetParent(d);
                if (p != null)
                    return p;
            }
            var logical = LogicalTreeHelper.GetParent(d);
            return logical ?? (d as FrameworkElement)?.Parent;
        }
    }
}
