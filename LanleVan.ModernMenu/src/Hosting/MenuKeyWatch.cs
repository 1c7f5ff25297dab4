using System;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>
    /// A keyboard hook on the calling (host UI) thread while a menu is open. The popups never take
    /// the focus, so the host keeps the keyboard; this hook sees its keys first. A key the callback
    /// handles is swallowed; every other key goes on to the host.
    /// </summary>
    public sealed class MenuKeyWatch : IDisposable
    {
        private const int WH_KEYBOARD = 2;
        private const int HC_ACTION = 0;

        private readonly Func<MenuKey, bool> _onKey;
        // Kept in a field so the collector does not free the delegate the hook calls.
        private readonly Native.HookProc _proc;
        private IntPtr _hook;

        public MenuKeyWatch(Func<MenuKey, bool> onKey)
        {
            _onKey = onKey;
            _proc = Proc;
            _hook = Native.SetWindowsHookEx(WH_KEYBOARD, _proc, IntPtr.Zero, Native.GetCurrentThreadId());
        }

        private IntPtr Proc(int code, IntPtr wParam, IntPtr lParam)
        {
            // Bit 31 of lParam is the transition state: clear on key-down, set on key-up.
            if (code == HC_ACTION && (lParam.ToInt64() & 0x80000000L) == 0)
            {
                MenuKey? key = Map(wParam.ToInt32());
                if (key != null && _onKey(key.Value)) return (IntPtr)1;
            }
            return Native.CallNextHookEx(_hook, code, wParam, lParam);
        }

        private static MenuKey? Map(int vk)
        {
            switch (vk)
            {
                case 0x1B: return MenuKey.Escape;
                case 0x26: return MenuKey.Up;
                case 0x28: return MenuKey.Down;
                case 0x25: return MenuKey.Left;
                case 0x27: return MenuKey.Right;
                case 0x0D: return MenuKey.Enter;
            }
            return null;
        }

        public void Dispose()
        {
            if (_hook == IntPtr.Zero) return;
            Native.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }
    }
}
