/*
 * Finds the smallest client size, within a limit, at which a WPF body needs no scrolling. It then
 * resizes and clamps a WinForms form to that size. NeededClient lays the body out at a trial size
 * and reads the scroll extents from SizingViewers. It grows the size by that amount and repeats
 * until nothing scrolls, the limit is reached or MaxPasses passes have run. Fit supplies the
 * form's screen work area as the limit and keeps the form centred where it was.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FormsScreen = System.Windows.Forms.Screen;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>Fit a hosted WinForms window to a WPF root's unscrolled requirement.</summary>
    public static class HostedWindowFit
    {
        public const int MaxPasses = 4;

        public static System.Drawing.Size NeededClient(
            FrameworkElement body,
            System.Drawing.Size start,
            System.Drawing.Size maxClient)
        {
            // The start size is first clamped to the limit. A null body returns that clamped size
            // unchanged.
            int w = Math.Min(start.Width, maxClient.Width), h = Math.Min(start.Height, maxClient.Height);
            if (body == null) return new System.Drawing.Size(w, h);
            // The body's own Width and Height are saved so the fixed sizes LayOut sets can be
            // restored in finally.
            double oldW = body.Width, oldH = body.Height;
            try
            {
                for (int pass = 1; pass <= MaxPasses; pass++)
                {
                    LayOut(body, w, h);
                    double extraW = 0, extraH = 0;
                    foreach (var v in SizingViewers(body))
                    {
                        extraW = Math.Max(extraW, v.ScrollableWidth);
                        extraH = Math.Max(extraH, v.ScrollableHeight);
                    }
                    // Overflow of 1 or less is ignored as rounding. For example, at 800 by 600
                    // with a limit of 1000 by 700, a ScrollableHeight of 150.4 gives a height of
                    // min(700, 600 + 151) = 700.
                    int nextW = extraW > 1 ? Math.Min(maxClient.Width, w + (int)Math.Ceiling(extraW)) : w;
                    int nextH = extraH > 1 ? Math.Min(maxClient.Height, h + (int)Math.Ceiling(extraH)) : h;
                    // The loop stops once a pass leaves both sizes unchanged, whether because
                    // nothing scrolls or because the limit is hit.
                    if (nextW == w && nextH == h) break;
                    w = nextW; h = nextH;
                }
            }
            finally { body.Width = oldW; body.Height = oldH; body.InvalidateMeasure(); }
            return new System.Drawing.Size(w, h);
        }

        private static void LayOut(FrameworkElement body, int w, int h)
        {
            body.Width = w; body.Height = h;
            body.Measure(new Size(w, h));
            body.Arrange(new Rect(0, 0, w, h));
            body.UpdateLayout();
        }

        /// <summary>
        /// Walks the visual tree depth-first with an explicit stack and collects visible
        /// ScrollViewers with a non-zero size.
        /// </summary>
        public static List<ScrollViewer> SizingViewers(DependencyObject root)
        {
            var found = new List<ScrollViewer>();
            if (root == null) return found;
            var stack = new Stack<DependencyObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // Text boxes, password boxes and combo boxes are skipped together with their
                // subtrees, so their internal scroll viewers never count toward the needed size.
                if (node is System.Windows.Controls.Primitives.TextBoxBase || node is PasswordBox || node is ComboBox) continue;
                var e = node as FrameworkElement;
                // Hidden or zero-size elements are skipped with their subtrees, since they take no
                // part in the current layout.
                if (e != null && (e.Visibility != Visibility.Visible || e.ActualWidth <= 0 || e.ActualHeight <= 0)) continue;
                var sv = node as ScrollViewer;
                if (sv != null) found.Add(sv);
                if (node is System.Windows.Media.Visual || node is System.Windows.Media.Media3D.Visual3D)
                    for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(node); i++)
                        stack.Push(System.Windows.Media.VisualTreeHelper.GetChild(node, i));
            }
            return found;
        }

        public static void Fit(System.Windows.Forms.Form form, FrameworkElement body)
        {
            // Maximized or minimized forms are left alone.
            if (form == null || body == null || form.WindowState != System.Windows.Forms.FormWindowState.Normal) return;
            var work = FormsScreen.FromControl(form).WorkingArea;
            int frameW = form.Width - form.ClientSize.Width;
            int frameH = form.Height - form.ClientSize.Height;
            var needed = NeededClient(body, form.ClientSize,
                new System.Drawing.Size(work.Width - frameW, work.Height - frameH));
            // The centre is taken before resizing, so the form grows around the same point.
            int cx = form.Left + form.Width / 2, cy = form.Top + form.Height / 2;
            if (needed != form.ClientSize) form.ClientSize = needed;
            // The new position is clamped to the work area. For example, a 900 wide form centred
            // at x 1800 on a 1920 wide area would start at 1350, so it is moved to 1020, which
            // keeps its right edge on screen.
            int x = Math.Max(work.Left, Math.Min(cx - form.Width / 2, work.Right - form.Width));
            int y = Math.Max(work.Top, Math.Min(cy - form.Height / 2, work.Bottom - form.Height));
            form.Location = new System.Drawing.Point(x, y);
        }
    }
}
