using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>
    /// Reads the colour of the host's bar, so the strip paints itself the same. Safe on any thread;
    /// it touches no WPF.
    /// </summary>
    public static class BarSampler
    {
        private const uint PW_CLIENTONLY = 1, PW_RENDERFULLCONTENT = 2;
        private const int COLOR_MENUBAR = 30;

        /// <summary>
        /// Captures the frame's client area with PrintWindow and reads one column of pixels over
        /// the rows of <paramref name="rect"/> (frame client coordinates). When the capture fails or
        /// the frame's thread does not answer within <paramref name="timeoutMs"/>, the system menu-bar
        /// colour is returned with the source "SystemColor".
        /// </summary>
        public static BarColumn Sample(nint frame, Rectangle rect, int timeoutMs)
        {
            Color[] rows = null;
            try
            {
                uint pid;
                // On the frame's own thread PrintWindow paints straight away; from another thread it
                // waits for that thread, which may be busy, so it runs on a thread of its own that is
                // given up after the timeout.
                if (Native.GetWindowThreadProcessId(frame, out pid) == Native.GetCurrentThreadId())
                    rows = Capture(frame, rect);
                else
                {
                    Color[] got = null;
                    var worker = new Thread(() => { try { got = Capture(frame, rect); } catch (Exception) { } }) { IsBackground = true };
                    worker.Start();
                    if (worker.Join(timeoutMs)) rows = got;
                }
            }
            catch (Exception) { rows = null; }
            if (rows != null) return new BarColumn(rows, "PrintWindow");

            Color bar = ColorTranslator.FromWin32(Native.GetSysColor(COLOR_MENUBAR));
            var flat = new Color[Math.Max(1, rect.Height)];
            for (int i = 0; i < flat.Length; i++) flat[i] = bar;
            return new BarColumn(flat, "SystemColor");
        }

        private static Color[] Capture(IntPtr frame, Rectangle rect)
        {
            Native.RECT client;
            if (!Native.GetClientRect(frame, out client) || client.R <= 0 || client.B <= 0 || rect.Height <= 0) return null;
            using (var bmp = new Bitmap(client.R, client.B, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    IntPtr hdc = g.GetHdc();
                    bool ok;
                    try { ok = Native.PrintWindow(frame, hdc, PW_CLIENTONLY | PW_RENDERFULLCONTENT); }
                    finally { g.ReleaseHdc(hdc); }
                    if (!ok) return null;
                }
                // The column just left of the strip: the bar itself, never the strip's own paint
                // read back on a resample.
                int x = Math.Max(0, Math.Min(bmp.Width - 1, rect.Left - 1));
                var rows = new Color[rect.Height];
                for (int i = 0; i < rows.Length; i++)
                {
                    int y = Math.Max(0, Math.Min(bmp.Height - 1, rect.Top + i));
                    rows[i] = Color.FromArgb(255, bmp.GetPixel(x, y));
                }
                return rows;
            }
        }
    }
}
