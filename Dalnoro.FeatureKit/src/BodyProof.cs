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

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>
    /// Captures the proof pack for one feature window: a PNG of the body, the words on it, the
    /// clipped or cut words, and a set of layout facts with the feature's own fact lines.
    /// <i>Dispatcher.Invoke at ApplicationIdle</i> lets the pending layout settle before the tree
    /// is measured.
    /// </summary>
    public static class BodyProof
    {
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// Writes body.png, words.txt, clipped.txt and facts.txt into dir, which is created if
        /// missing. Files already there are overwritten; all text is UTF-8 without a BOM.
        /// </summary>
        public static void Capture(System.Windows.Forms.Form shell, FrameworkElement body, string dir, IEnumerable<string> extraFacts)
        {
            Directory.CreateDirectory(dir);
            Idle(body);

            // Widen the window first if the body will not fit it, within the working area.
            var wa = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var maxClient = new System.Drawing.Size(wa.Width - (shell.Width - shell.ClientSize.Width),
                                                    wa.Height - (shell.Height - shell.ClientSize.Height));
            shell.ClientSize = HostedWindowFit.NeededClient(body, shell.ClientSize, maxClient);
            // The resize queues a fresh layout pass; without this second wait ActualWidth and
            // ActualHeight would still hold the old size.
            Idle(body);
            body.UpdateLayout();

            // Ceiling keeps the bitmap from cutting off a fractional last pixel.
            int w = (int)Math.Ceiling(body.ActualWidth), h = (int)Math.Ceiling(body.ActualHeight);
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // RTL body: mirror horizontally so the window reads left to right in the bitmap.
                dc.PushTransform(new MatrixTransform(-1, 0, 0, 1, w, 0));
                var rtl = new VisualBrush(body)
                {
                    Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(0, 0, w, h)
                };
                dc.DrawRectangle(rtl, null, new Rect(0, 0, w, h));
                dc.Pop();
            }
            var bmp = new RenderTargetBitmap(Math.Max(1, w), Math.Max(1, h), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(dv);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bmp));
            using (var fs = File.Create(Path.Combine(dir, "body.png"))) png.Save(fs);

            var words = new List<string>();
            var clipped = new List<string>();
            Collect(body, words, clipped);
            File.WriteAllLines(Path.Combine(dir, "words.txt"), words, new UTF8Encoding(false));
            File.WriteAllLines(Path.Combine(dir, "clipped.txt"), clipped, new UTF8Encoding(false));

            var fitSpare = HostedWindowFit.SizingViewers(body)
                .Select(sv => Math.Max(sv.ScrollableHeight, sv.ScrollableWidth))
                .DefaultIfEmpty(0).Max();
            var facts = new List<string>
            {
                "client=" + shell.ClientSize.Width + "x" + shell.ClientSize.Height + " body=" + w + "x" + h,
                "maxClient=" + maxClient.Width + "x" + maxClient.Height,
                "fit: largest scrollable left after the fit = " + fitSpare.ToString("0.0", IC) + " px",
                "clipped text blocks: " + clipped.Count,
                "shell=" + shell.GetType().FullName + " caption=" + shell.Text,
            };
            if (extraFacts != null) facts.AddRange(extraFacts);
            File.WriteAllLines(Path.Combine(dir, "facts.txt"), facts, new UTF8Encoding(false));
        }

        public static void Idle(FrameworkElement body)
        {
            // An empty action at ApplicationIdle returns only after every queued job of higher
            // priority has run, layout and render included.
            body.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
        }

        /// <summary>Lists every visible TextBlock's text, and those whose text needs more width
        /// than their box has.</summary>
        public static void Collect(DependencyObject d, List<string> words, List<string> clipped)
        {
            // Collapsed or hidden elements and all their descendants are skipped.
            if (d is FrameworkElement fe && fe.Visibility != Visibility.Visible) return;
            if (d is TextBlock tb && !string.IsNullOrWhiteSpace(tb.Text))
            {
                words.Add(tb.Text);
                // Only single-line blocks are measured; a wrapping block grows instead of being
                // cut, and a zero width means it was never laid out.
                if (tb.TextWrapping == TextWrapping.NoWrap && tb.ActualWidth > 0)
                {
                    var ft = new FormattedText(tb.Text, CultureInfo.CurrentUICulture, tb.FlowDirection,
                        new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch), tb.FontSize,
                        Brushes.Black, 1);
                    double need = ft.WidthIncludingTrailingWhitespace + tb.Padding.Left + tb.Padding.Right;
                    // The 1 unit of slack keeps sub-pixel rounding from being reported as a cut.
                    if (need > tb.ActualWidth + 1)
                        clipped.Add(tb.Text + " | need " + need.ToString("0", IC) + " has " + tb.ActualWidth.ToString("0", IC)
                                    + (tb.TextTrimming != TextTrimming.None && tb.ToolTip != null ? " (ellipsis + tooltip)" : ""));
                }
            }
            for (int i = 0, n = VisualTreeHelper.GetChildrenCount(d); i < n; i++) Collect(VisualTreeHelper.GetChild(d, i), words, clipped);
        }
    }
}
