using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using LanleVan.ModernMenu.Ui;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>
    /// The window that carries the strip: a child window of the host's main frame, placed over
    /// the empty end of the host's bar, with the WPF strip inside it.
    /// </summary>
    public sealed class StripHost : Control
    {
        private readonly ElementHost _host;

        public StripHost(MenuStripBody body)
        {
            // The captions run right to left, as the key handling and the ink layer expect.
            body.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            _host = new ElementHost { Dock = DockStyle.Fill, Child = body };
            Controls.Add(_host);
        }

        /// <summary>
        /// The right end of the frame's top row, where a menu bar leaves its empty end: up to 360
        /// pixels wide, a menu row high, in the frame's client coordinates.
        /// </summary>
        public static Rectangle DefaultStripRect(nint frame)
        {
            Native.RECT client;
            Native.GetClientRect(frame, out client);
            int width = Math.Min(client.R / 2, 360);
            return new Rectangle(client.R - width, 0, width, SystemInformation.MenuHeight + 5);
        }

        /// <summary>Makes the strip a child of <paramref name="frame"/> at <paramref name="stripRect"/> (frame client coordinates).</summary>
        public void AttachTo(nint frame, Rectangle stripRect)
        {
            // Without a parent the handle is made under the Windows Forms parking window; it is then
            // moved onto the host's frame.
            IntPtr h = Handle;
            Native.SetWindowLong(h, Native.GWL_STYLE, Native.GetWindowLong(h, Native.GWL_STYLE) | Native.WS_CHILD | Native.WS_CLIPSIBLINGS);
            Native.SetParent(h, frame);
            Place(stripRect);
            RaiseToTop();
        }

        public void Place(Rectangle stripRect)
        {
            Native.SetWindowPos(Handle, IntPtr.Zero, stripRect.X, stripRect.Y, stripRect.Width, stripRect.Height,
                Native.SWP_NOZORDER | Native.SWP_NOACTIVATE | Native.SWP_SHOWWINDOW);
        }

        /// <summary>Gives the body back, so another host can take it.</summary>
        public void DetachBody(MenuStripBody body)
        {
            if (_host.Child == body) _host.Child = null;
        }

        /// <summary>Puts the strip above the host's other child windows.</summary>
        public void RaiseToTop()
        {
            Native.SetWindowPos(Handle, Native.HWND_TOP, 0, 0, 0, 0, Native.SWP_NOMOVE | Native.SWP_NOSIZE | Native.SWP_NOACTIVATE);
        }
    }
}
