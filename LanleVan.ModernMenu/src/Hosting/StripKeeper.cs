using System;
using System.Drawing;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>
    /// Keeps the strip on the host's frame. A timer on the UI thread checks that the strip window
    /// still lives on the frame (the host may rebuild its frame), that it sits where it should and
    /// that nothing covers it; a colour or theme change makes it sample the bar again.
    /// </summary>
    public sealed class StripKeeper : IDisposable
    {
        public const int CheckMs = 400;

        private readonly Func<nint> _host;
        private readonly Func<nint> _strip;
        private readonly Func<Rectangle?> _rect;
        private readonly Action _reattach;
        private readonly Action _repaint;
        private readonly Action<string> _note;
        private readonly Action _resample;
        private readonly Timer _timer;
        private Native.RECT _hostRect;

        public StripKeeper(Func<nint> host, Func<nint> strip, Func<Rectangle?> rect, Action reattach,
            Action repaint, Action<string> note, Action resample)
        {
            _host = host; _strip = strip; _rect = rect;
            _reattach = reattach; _repaint = repaint; _note = note; _resample = resample;
            _timer = new Timer { Interval = CheckMs };
            _timer.Tick += (s, e) => Check();
            _timer.Start();
            SystemEvents.UserPreferenceChanged += OnPreference;
        }

        /// <summary>Checks the strip's place now, e.g. right after it was given a new rectangle.</summary>
        public void Rehome()
        {
            Check();
        }

        private void Check()
        {
            IntPtr host = _host(), strip = _strip();
            // With the host gone there is nothing to keep the strip on.
            if (host == IntPtr.Zero || !Native.IsWindow(host)) return;
            if (strip == IntPtr.Zero || !Native.IsWindow(strip) || Native.GetParent(strip) != host)
            {
                _note("strip is no longer on the host frame; attaching it again");
                _reattach();
                return;
            }
            Rectangle? want = _rect();
            if (want != null && PlaceOf(strip, host) != want.Value)
            {
                _note("strip moved off " + want.Value + "; placed again");
                Native.SetWindowPos(strip, IntPtr.Zero, want.Value.X, want.Value.Y, want.Value.Width, want.Value.Height,
                    Native.SWP_NOZORDER | Native.SWP_NOACTIVATE);
            }
            // A sibling above the strip in the z-order may cover it.
            if (Native.GetWindow(strip, Native.GW_HWNDPREV) != IntPtr.Zero)
            {
                Native.SetWindowPos(strip, Native.HWND_TOP, 0, 0, 0, 0, Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOACTIVATE);
                _repaint();
            }
            Native.RECT r;
            if (Native.GetWindowRect(host, out r) && (r.L != _hostRect.L || r.T != _hostRect.T || r.R != _hostRect.R || r.B != _hostRect.B))
            {
                _hostRect = r;
                _repaint();
            }
        }

        private static Rectangle PlaceOf(IntPtr strip, IntPtr host)
        {
            Native.RECT r;
            Native.GetWindowRect(strip, out r);
            Native.MapWindowPoints(IntPtr.Zero, host, ref r, 2);
            return Rectangle.FromLTRB(r.L, r.T, r.R, r.B);
        }

        private void OnPreference(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category != UserPreferenceCategory.Color && e.Category != UserPreferenceCategory.VisualStyle
                && e.Category != UserPreferenceCategory.General) return;
            _note("system colours changed (" + e.Category + "); sampling the bar again");
            _resample();
        }

        public void Dispose()
        {
            SystemEvents.UserPreferenceChanged -= OnPreference;
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
