using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// Captures the proof pack for one window. It writes a PNG of the assembled window
    /// body and the words on it. It lists the clipped or cut words, the grid's rows and
    /// a set of layout facts. The body is rendered through its own visual.
    /// <i>Dispatcher.Invoke at ApplicationIdle</i> lets the pending layout settle before
    /// the tree is measured.
    /// </summary>
    public static class OacProof
    {
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// Writes body.png, words.txt, clipped.txt, rows.txt, facts.txt and, when raw is given,
        /// fixture.txt into dir, which is created if missing. Files already there are overwritten.
        /// </summary>
        public static void Capture(System.Windows.Forms.Form shell, OacBody body, OacViewModel vm, string dir, IEnumerable<string>? raw = null)
        {
            Directory.CreateDirectory(dir);
            Idle(body);

            // Widen the window first if the body will not fit it, within the working area.
            var wa = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The maximum client size is the working area less the frame, which is the outer size
            // minus the client size. With a 1920 wide area and a 16 px frame the client can reach
            // 1904.
            shell.ClientSize = HostedWindowFit.NeededClient(
                body, shell.ClientSize,
                new System.Drawing.Size(wa.Width - (shell.Width - shell.ClientSize.Width),
                                        wa.Height - (shell.Height - shell.ClientSize.Height)));
            // The resize queues a fresh layout pass. Without this second idle wait, ActualWidth
            // and ActualHeight would still hold the old size.
            Idle(body);
            body.UpdateLayout();

            // Ceiling keeps the bitmap from cutting off a fractional last pixel. A body 800.4 wide
            // gives an 801 px image.
            int w = (int)Math.Ceiling(body.ActualWidth), h = (int)Math.Ceiling(body.ActualHeight);

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // RTL body: mirror horizontally so the window reads left to right in the bitmap.
                dc.PushTransform(new MatrixTransform(-1, 0, 0, 1, w, 0));
                // The Viewbox is absolute and Stretch is None, so the body paints at 1:1 from its
                // top left corner and is not scaled to the rectangle.
                var rtl = new VisualBrush(body)
                {
                    Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(0, 0, w, h)
                };
                dc.DrawRectangle(rtl, null, new Rect(0, 0, w, h));
                // Pop ends the mirror transform pushed above. It must stay inside the using block,
                // because RenderOpen's context is closed on dispose.
                dc.Pop();
            }
            // At 96 DPI, one device-independent unit is one pixel, so w and h are the pixel size.
            var bmp = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(dv);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));
            using (var fs = File.Create(Path.Combine(dir, "body.png"))) png.Save(fs);

            // The words and the cuts, for reading without the image
            var words = new List<string>();
            var clipped = new List<string>();
            Collect(body, words, clipped);
            File.WriteAllLines(Path.Combine(dir, "words.txt"), words, new UTF8Encoding(false));
            File.WriteAllLines(Path.Combine(dir, "clipped.txt"), clipped, new UTF8Encoding(false));

            // The input the window was filled from, when the caller passes it
            if (raw != null) File.WriteAllLines(Path.Combine(dir, "fixture.txt"), raw, new UTF8Encoding(false));

            // The shipped values, one pipe-joined line per grid row.
            File.WriteAllLines(Path.Combine(dir, "rows.txt"), RowLines(vm),
                new UTF8Encoding(false));

            // The fit, in fact lines: the column widths as painted against their minimums,
            // and the largest scrollable room left after the fit.
            var grid = (DataGrid)body.FindName("ResultGrid");
            // Each entry reads "heading=actual/min" in whole units, for example "Ratio=120/90".
            var cw = grid.Columns.Select(c => CapText(c) + "=" + c.ActualWidth.ToString("0", IC) + "/" + c.MinWidth.ToString("0", IC)).ToList();
            // DefaultIfEmpty(0) makes the figure 0 when there are no sizing scrollers. Max on an
            // empty sequence would throw.
            var fitSpare = HostedWindowFit.SizingViewers(body)
                .Select(sv => Math.Max(sv.ScrollableHeight, sv.ScrollableWidth))
                .DefaultIfEmpty(0).Max();
            var facts = new List<string>
            {
                "client=" + shell.ClientSize.Width + "x" + shell.ClientSize.Height + " body=" + w + "x" + h,
                "state=" + vm.State + " badge=" + vm.BadgeKind + " rows=" + vm.Rows.Count + " notices=" + vm.Notices.Count,
                "summary=stacks:" + vm.StackCount + " checked:" + vm.CheckedCount + " unticked:" + (vm.StackCount - vm.ConfirmedCount) + " confirmed:" + vm.ConfirmedCount + " required:" + vm.RequiredCount + " max:" + vm.LargestRatio,
                "fit: largest scrollable left after the fit = " + fitSpare.ToString("0.0", IC) + " px",
                "maxClient=" + (wa.Width - (shell.Width - shell.ClientSize.Width)) + "x" + (wa.Height - (shell.Height - shell.ClientSize.Height)),
                "columns (actual/min): " + string.Join("; ", cw),
                "clipped text blocks: " + clipped.Count + " (horizontal cuts: " + clipped.Count(c => c.Contains("CUT by")) + "; own box: " + clipped.Count(c => c.Contains(" need ") && !c.Contains("tooltip")) + "; ellipsis with tooltip: " + clipped.Count(c => c.Contains("tooltip")) + "; below the fold: " + clipped.Count(c => c.Contains("fold")) + ")",
                "rho=" + vm.RhoX.ToString("0.###", IC) + "/" + vm.RhoY.ToString("0.###", IC) + " needsInput=" + vm.RhoNeedsInput + " wholeBuilding=" + vm.WholeBuilding + " margin=" + vm.MarginCount + " chart=" + vm.ShowChart,
                "badgeText=" + vm.BadgeText,
                "perStorey=" + vm.PerStorey + " secondColumn=" + (((DataGridColumn)body.FindName("StoreyCol"))!.Visibility == Visibility.Visible ? "storey" : "count") + " countColumn=" + ((DataGridColumn)body.FindName("CountCol"))!.Visibility + " gridRows=" + vm.GridRows.Count(),
                "shell=" + shell.GetType().FullName + " caption=" + shell.Text,
            };
            File.WriteAllLines(Path.Combine(dir, "facts.txt"), facts, new UTF8Encoding(false));
        }

        /// <summary>The grid's row cells, one pipe-joined line per row.</summary>
        public static IEnumerable<string> RowLines(OacViewModel vm) => vm.Rows
            .Select(r => string.Join("|", r.Label, r.PhiPnc, r.PhiPnt, r.RatioXc, r.RatioXt, r.RatioYc, r.RatioYt, r.VerdictKind, r.IsMargin ? "margin" : "", r.IsProposed ? "proposed" : ""))
            .ToList();

        public static void Idle(OacBody body)
        {
            // An empty action at ApplicationIdle returns only after every queued job of higher
            // priority has run, layout and render included.
            body.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
        }

        /// <summary>True where any visual ancestor of the element carries a ToolTip.</summary>
        private static bool HasAncestorToolTip(DependencyObject d)
        {
            for (var p = VisualTreeHelper.GetParent(d); p != null; p = VisualTreeHelper.GetParent(p))
                if (p is FrameworkElement f && f.ToolTip != null) return true;
            return false;
        }

        private static void Collect(DependencyObject d, List<string> words, List<string> clipped)
        {
            // Collapsed or hidden elements and all their descendants are skipped, so their text is
            // neither listed nor checked.
            if (d is FrameworkElement fe && fe.Visibility != Visibility.Visible) return;
            if (d is TextBlock tb && !string.IsNullOrWhiteSpace(tb.Text))
            {
                words.Add(tb.Text);
                // Only single-line blocks are measured. A wrapping block grows taller instead of
                // being cut, and a zero width means it was never laid out.
                if (tb.TextWrapping == TextWrapping.NoWrap && tb.ActualWidth > 0)
                {
                    // The pixels-per-dip value of 1 matches the 96 DPI unit space of ActualWidth.
                    var ft = new FormattedText(tb.Text, CultureInfo.CurrentUICulture, tb.FlowDirection,
                        new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch), tb.FontSize,
                        Brushes.Black, 1);
                    // Own-box check: the width the text needs against the width the TextBlock has.
                    double need = ft.WidthIncludingTrailingWhitespace + tb.Padding.Left + tb.Padding.Right;
                    // An ellipsis only counts as readable when a tooltip on the block or an
                    // ancestor can show the full text. It is still listed, but tagged.
                    bool ellipsis = tb.TextTrimming != TextTrimming.None && (tb.ToolTip != null || HasAncestorToolTip(tb));
                    // The 1 unit of slack keeps sub-pixel rounding from being reported as a cut.
                    if (need > tb.ActualWidth + 1)
                        clipped.Add((tb.Text ?? "") + " | need " + need.ToString("0", IC) + " has " + tb.ActualWidth.ToString("0", IC) + (ellipsis ? " (ellipsis + tooltip)" : ""));
                }
                // Scrollers between this block and the window body can cut it even when the inner box is wide enough;
                // the part outside the scroller's content presenter is not seen. Horizontal cuts are checked for every
                // scroller, vertical ones where the block sits inside the scroller's content.
                if (tb.ActualWidth > 0)
                {
                    for (var parent = VisualTreeHelper.GetParent(tb); parent != null; parent = VisualTreeHelper.GetParent(parent))
                    {
                        // Scrollers that are not laid out, or whose template has no content
                        // presenter, are passed over. Every scroller ancestor is tested, so one
                        // block can give several lines.
                        if (parent is ScrollViewer sp && sp.ViewportWidth > 0
                            && sp.Template?.FindName("PART_ScrollContentPresenter", sp) is FrameworkElement spc && spc.ActualWidth > 0)
                        {
                            Rect cb = spc.TransformToAncestor(sp).TransformBounds(new Rect(0, 0, spc.ActualWidth, spc.ActualHeight));
                            Rect tbb = tb.TransformToAncestor(sp).TransformBounds(new Rect(0, 0, tb.ActualWidth, tb.ActualHeight));
                            // A block in the scroller's own chrome, such as a header outside the
                            // presenter, is checked only for horizontal cuts.
                            bool insideContent = IsDescendant(tb, spc);
                            if (tbb.Left < cb.Left - 1 || tbb.Right > cb.Right + 1)
                                clipped.Add((tb.Text ?? "") + " | CUT by its scroller horizontally (" + tbb.Left.ToString("0", IC) + ".." + tbb.Right.ToString("0", IC) + " of " + cb.Left.ToString("0", IC) + ".." + cb.Right.ToString("0", IC) + ")");
                            else if (insideContent && (tbb.Top < cb.Top - 1 || tbb.Bottom > cb.Bottom + 1))
                                clipped.Add((tb.Text ?? "") + " | below or above the fold (vertical scroll)");
                        }
                    }
                }
            }
            // Depth-first in visual child order, so words.txt follows the tree order and not
            // necessarily the reading order.
            for (int i = 0, n = VisualTreeHelper.GetChildrenCount(d); i < n; i++) Collect(VisualTreeHelper.GetChild(d, i), words, clipped);
        }

        private static bool IsDescendant(DependencyObject d, DependencyObject ancestor)
        {
            for (var p = VisualTreeHelper.GetParent(d); p != null; p = VisualTreeHelper.GetParent(p))
                if (p == ancestor) return true;
            return false;
        }

        /// <summary>The column heading as text. A string header is returned as it is,
        /// and a panel header as the text of its TextBlocks joined. Any other header
        /// gives "?".</summary>
        internal static string CapText(DataGridColumn c)
        {
            // The pattern fails on a null header, which then gives "?".
            if (c.Header as string is string s) return s;
            return c.Header is Panel p
                ? string.Concat(p.Children.OfType<TextBlock>().Select(t => t.Text))
                : "?";
        }
    }
}
