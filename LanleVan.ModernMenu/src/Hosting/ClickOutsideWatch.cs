using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>
    /// A low-level mouse hook while a menu is open. On any button press it takes the window under
    /// the pointer; when that is not one of the menu's windows, <c>outside</c> is called with it. The
    /// click itself is never swallowed: it still reaches the window it was meant for.
    /// </summary>
    public sealed class ClickOutsideWatch : IDisposable
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x0201, WM_RBUTTONDOWN = 0x0204, WM_MBUTTONDOWN = 0x0207, WM_XBUTTONDOWN = 0x020B;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT { public Native.POINT Pt; public int MouseData, Flags, Time; public IntPtr Extra; }

        private readonly Func<nint, bool> _isOurs;
        private readonly Action<nint> _outside;
        private readonly SynchronizationContext _ui;
        private readonly Native.HookProc _proc;
        private IntPtr _hook;

        public ClickOutsideWatch(Func<nint, bool> isOurs, Action<nint> outside)
        {
            _isOurs = isOurs;
            _outside = outside;
            _ui = SynchronizationContext.Current;
            _proc = Proc;
            // A low-level hook runs on this thread's message loop; it needs a module handle but no thread.
            _hook = Native.SetWindowsHookEx(WH_MOUSE_LL, _proc, Native.GetModuleHandle(null), 0);
        }

        private IntPtr Proc(int code, IntPtr wParam, IntPtr lParam)
        {
            int msg = wParam.ToInt32();
            if (code >= 0 && _hook != IntPtr.Zero
                && (msg == WM_LBUTTONDOWN || msg == WM_RBUTTONDOWN || msg == WM_MBUTTONDOWN || msg == WM_XBUTTONDOWN))
            {
                var info = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                IntPtr under = Native.WindowFromPoint(info.Pt);
                if (!_isOurs(under))
                {
                    // The hook must return quickly, and the callback closes windows and removes
                    // this hook, so it runs after the hook has returned.
                    if (_ui != null) _ui.Post(delegate { if (_hook != IntPtr.Zero) _outside(under); }, null);
                    else _outside(under);
                }
            }
            return Native.CallNextHookEx(_hook, code, wParam, lParam);
        }

        public void Dispose()
        {
            if (_hook == IntPtr.Zero) return;
            Native.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }
    }
}
