using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// اندازه‌ی کلاینتِ فرم میزبان را با محتوای واقعیِ بدنه‌ی WPF آن هماهنگ می‌کند.
    /// بدنه در چند گذر چیده می‌شود. هر جا یک ScrollViewer نوار اسکرول لازم داشته باشد،
    /// کلاینت‌سایز به همان اندازه بزرگ می‌شود. این رشد حداکثر تا مساحت کاری مانیتورِ فرم ادامه دارد.
    /// </summary>
    public static class HostedWindowFit
    {
        /// <summary>
        /// Upper bound on layout passes in NeededClient. Each pass can widen a viewer's content and
        /// reveal new scroll demand, so the loop stops here even if it has not converged.
        /// </summary>
        public const int MaxPasses = 4;

        /// <summary>
        /// کوچک‌ترین کلاینت‌سایزی را برمی‌گرداند که بدنه در آن بدون نوار اسکرول جا می‌گیرد.
        /// کار از start شروع می‌شود و رشد حداکثر تا maxClient و در MaxPasses گذر ادامه دارد.
        /// اندازه‌ی اصلی بدنه در پایان بازگردانده می‌شود.
        /// </summary>
        public static System.Drawing.Size NeededClient(FrameworkElement? body, System.Drawing.Size start, System.Drawing.Size maxClient)
        {
            // The start size is clamped first, so a form already larger than the monitor's working
            // area is pulled back to it even when nothing scrolls.
            int curW = Math.Min(start.Width, maxClient.Width);
            int curH = Math.Min(start.Height, maxClient.Height);
            if (body == null)
                return new System.Drawing.Size(curW, curH);

            // Width and Height are saved before passes overwrite them with fixed pixel sizes. The
            // finally block restores them, including NaN for auto sizing, so the body returns to
            // its normal sizing.
            double w = body.Width, h = body.Height;
            try
            {
                for (int pass = 1; pass <= MaxPasses; pass++)
                {
                    LayOut(body, curW, curH);
                    var viewers = SizingViewers(body);
                    double needX = 0, needY = 0;
                    foreach (var sv in viewers)
                    {
                        // The largest overflow among all viewers is taken, not the sum. One growth
                        // step must cover the most demanding viewer, and viewers side by side
                        // share that extra space.
                        needX = Math.Max(needX, sv.ScrollableWidth);
                        needY = Math.Max(needY, sv.ScrollableHeight);
                    }
                    // Overflow of one pixel or less is treated as rounding noise. Example: curW
                    // 800 with ScrollableWidth 120.4 gives 921, capped at maxClient.Width.
                    int nw = needX > 1 ? Math.Min(maxClient.Width, curW + (int)Math.Ceiling(needX)) : curW;
                    int nh = needY > 1 ? Math.Min(maxClient.Height, curH + (int)Math.Ceiling(needY)) : curH;
                    if (nw == curW && nh == curH) break;   // همگرا: چیزی رشد نمی‌کند
                    curW = nw; curH = nh;
                }
            }
            finally
            {
                body.Width = w; body.Height = h;
                // Forces a fresh measure so the restored sizes take effect on the next layout pass
                // instead of the last pinned pass.
                body.InvalidateMeasure();
            }
            return new System.Drawing.Size(curW, curH);
        }

        private static void LayOut(FrameworkElement body, int w, int h)
        {
            body.Width = w; body.Height = h;
            // Measure, Arrange and UpdateLayout run synchronously here so ScrollableWidth and
            // ScrollableHeight reflect this size before they are read.
            body.Measure(new Size(w, h));
            body.Arrange(new Rect(0, 0, w, h));
            body.UpdateLayout();
        }

        /// <summary>
        /// ScrollViewerهای قابل‌مشاهده‌ی درخت بصری را برمی‌گرداند.
        /// داخلِ TextBox، PasswordBox و ComboBox جست‌وجو نمی‌شود.
        /// عناصر پنهان یا بی‌اندازه هم کنار گذاشته می‌شوند.
        /// </summary>
        public static List<ScrollViewer> SizingViewers(DependencyObject? root)
        {
            var result = new List<ScrollViewer>();
            if (root == null)
                return result;

            var stack = new Stack<DependencyObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var cur = stack.Pop();
                // Editors carry their own internal ScrollViewers whose overflow is text scrolling,
                // not window space; growing the form for them would be wrong.
                if (cur is TextBoxBase || cur is PasswordBox || cur is ComboBox)
                    continue;
                // Collapsed or zero-sized elements are skipped along with their whole subtree, so
                // hidden panels never ask for room.
                if (cur is FrameworkElement fe && (fe.Visibility != Visibility.Visible || fe.ActualWidth <= 0 || fe.ActualHeight <= 0))
                    continue;
                if (cur is ScrollViewer sv)
                    result.Add(sv);
                // VisualTreeHelper only accepts Visual and Visual3D; other DependencyObjects are
                // leaves here.
                if (cur is Visual || cur is Visual3D)
                {
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(cur); i++)
                        stack.Push(VisualTreeHelper.GetChild(cur, i));
                }
            }
            return result;
        }

        /// <summary>
        /// اندازه‌ی فرم میزبان را برابر کلاینت‌سایز لازم به‌علاوه‌ی حاشیه‌ی فرم (عنوان و لبه) می‌کند.
        /// این اندازه به محدوده‌ی کاری مانیتورِ فرم محدود است.
        /// فرم حول همان مرکز و درون همان مانیتور نگه داشته می‌شود.
        /// در حالت بیشینه یا کمینه کاری انجام نمی‌شود.
        /// </summary>
        public static void Fit(System.Windows.Forms.Form? form, FrameworkElement? body)
        {
            if (form == null || body == null || form.WindowState != System.Windows.Forms.FormWindowState.Normal)
                return;

            var wa = System.Windows.Forms.Screen.FromControl(form).WorkingArea;
            // Chrome is the title bar and border, taken as the difference between outer size and
            // client size. Subtracting it from the working area keeps the outer form inside the
            // monitor.
            int chromeW = form.Width - form.ClientSize.Width;
            int chromeH = form.Height - form.ClientSize.Height;
            var wanted = NeededClient(body, form.ClientSize,
                new System.Drawing.Size(wa.Width - chromeW, wa.Height - chromeH));

            // The centre is taken before ClientSize changes, so the form grows around its old
            // centre instead of from its top-left corner.
            int cx = form.Left + form.Width / 2, cy = form.Top + form.Height / 2;
            if (wanted != form.ClientSize)
                form.ClientSize = wanted;
            // Clamps the left edge to the working area. If the form is wider than the area,
            // Math.Max keeps the left edge visible.
            int x = Math.Max(wa.Left, Math.Min(cx - form.Width / 2, wa.Right - form.Width));
            int y = Math.Max(wa.Top, Math.Min(cy - form.Height / 2, wa.Bottom - form.Height));
            form.Location = new System.Drawing.Point(x, y);
        }
    }
}
