using System;
using System.Runtime.InteropServices;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>The user32 calls the strip makes on the host's windows.</summary>
    public static class Native
    {
        internal const int GWL_STYLE = -16;
        internal const int WS_CHILD = 0x40000000;
        internal const int WS_CLIPSIBLINGS = 0x04000000;
        internal const uint GA_PARENT = 1;
        internal const uint GW_OWNER = 4;
        internal const uint GW_HWNDPREV = 3;
        internal const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010, SWP_SHOWWINDOW = 0x0040;
        internal static readonly IntPtr HWND_TOP = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT { public int L, T, R, B; }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT { public int X, Y; }

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindowCore(IntPtr h);

        [DllImport("user32.dll")] internal static extern IntPtr SetParent(IntPtr child, IntPtr parent);
        [DllImport("user32.dll")] internal static extern IntPtr GetParent(IntPtr h);
        [DllImport("user32.dll")] internal static extern IntPtr GetAncestor(IntPtr h, uint flags);
        [DllImport("user32.dll")] internal static extern IntPtr GetWindow(IntPtr h, uint cmd);
        [DllImport("user32.dll")] internal static extern bool IsWindow(IntPtr h);
        [DllImport("user32.dll")] internal static extern int GetWindowLong(IntPtr h, int index);
        [DllImport("user32.dll")] internal static extern int SetWindowLong(IntPtr h, int index, int value);
        [DllImport("user32.dll")] internal static extern bool SetWindowPos(IntPtr h, IntPtr after, int x, int y, int cx, int cy, uint flags);
        [DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr h, out RECT r);
        [DllImport("user32.dll")] internal static extern bool GetClientRect(IntPtr h, out RECT r);
        [DllImport("user32.dll")] internal static extern bool MapWindowPoints(IntPtr from, IntPtr to, ref RECT r, int count);
        [DllImport("user32.dll")] internal static extern IntPtr WindowFromPoint(POINT p);
        [DllImport("user32.dll")] internal static extern bool PrintWindow(IntPtr h, IntPtr hdc, uint flags);
        [DllImport("user32.dll")] internal static extern int GetSysColor(int index);
        [DllImport("user32.dll")] internal static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
        [DllImport("kernel32.dll")] internal static extern uint GetCurrentThreadId();
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] internal static extern IntPtr GetModuleHandle(string name);

        internal delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)] internal static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr hMod, uint threadId);
        [DllImport("user32.dll")] internal static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll")] internal static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        /// <summary>Gives <paramref name="h"/> the foreground and the keyboard back.</summary>
        public static void SetForegroundWindow(nint h)
        {
            SetForegroundWindowCore(h);
        }

        /// <summary>
        /// True when <paramref name="h"/> is one of <paramref name="roots"/>, or a child or an owned
        /// window of one of them. It walks up from h: a child to its parent, a top-level window to
        /// its owner. It never compares root windows, since the strip is itself a child of the host
        /// frame and every click on the host would then count as one of ours.
        /// </summary>
        public static bool IsWithin(IntPtr h, IntPtr[] roots)
        {
            // 64 steps is far deeper than any real window chain; it only stops a loop.
            for (int step = 0; h != IntPtr.Zero && step < 64; step++)
            {
                if (Array.IndexOf(roots, h) >= 0) return true;
                h = (GetWindowLong(h, GWL_STYLE) & WS_CHILD) != 0 ? GetAncestor(h, GA_PARENT) : GetWindow(h, GW_OWNER);
            }
            return false;
        }
    }
}
