/*
 * Converts screen rectangles between physical pixels and the logical units of the calling thread's
 * DPI awareness, one monitor at a time. Physical runs native queries under a temporarily switched
 * per-monitor thread context and then restores the previous one. MapAt finds the monitor under a
 * physical rectangle and returns a linear Map, either from a per-thread cache or fitted by
 * Calibrate, which moves a hidden window and reads back its physical rect. The cache is dropped
 * when the thread's awareness changes or a display-settings change bumps the shared generation.
 * ToLogical, LogicalRectOf, WorkAreaAt and UnitRatioAt build on these maps and fall back to WPF
 * PointToScreen or Windows Forms Screen when legacy flags are set or contexts are unavailable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using Rectangle = System.Drawing.Rectangle;

namespace LanleVan.ModernMenu.Ui;

public static class ScreenSpace
{
	/// <summary>
	/// Win32 flag asking for the nearest monitor when the window or rectangle touches none.
	/// </summary>
	private const int MONITOR_DEFAULTTONEAREST = 2;

	/// <summary>
	/// Logical size of the calibration window; Calibrate divides the measured physical width by
	/// CalWidth to get K.
	/// </summary>
	private const double CalWidth = 400.0;

	private const double CalHeight = 200.0;

	/// <summary>
	/// Requested by Physical through SetThreadDpiAwarenessContext while its callback runs.
	/// </summary>
	private static readonly IntPtr PerMonitorV2 = new IntPtr(-4);

	/// <summary>
	/// Shared by all threads; it starts at 1 and the display-change handler increments it, and each
	/// thread compares its s_mapsGeneration to it to detect a stale cache.
	/// </summary>
	private static int s_generation = 1;

	/// <summary>
	/// Process-wide and never cleared: once the context API is missing or refuses a switch,
	/// Physical, MapAt and CurrentAwareness short-circuit and callers take their fallback paths.
	/// </summary>
	private static bool s_noContexts;

	private static bool s_displayHooked;

	/// <summary>
	/// Per-thread cache of calibrated maps keyed by monitor handle; read it through Maps so the
	/// generation check runs.
	/// </summary>
	[ThreadStatic]
	private static Dictionary<IntPtr, Map> s_maps;

	/// <summary>
	/// Awareness the cached maps were built under; int.MinValue means none is recorded, which
	/// forces the next MapAt to reset and record the current value.
	/// </summary>
	[ThreadStatic]
	private static int s_mapsAwareness;

	[ThreadStatic]
	private static int s_mapsGeneration;

	/// <summary>
	/// Per-thread hidden calibration window, reused between calibrations and closed by Reset.
	/// </summary>
	[ThreadStatic]
	private static Window s_cal;

	[DllImport("user32.dll", EntryPoint = "SetThreadDpiAwarenessContext")]
	private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr c);

	[DllImport("user32.dll", EntryPoint = "GetThreadDpiAwarenessContext")]
	private static extern IntPtr GetThreadDpiAwarenessContext();

	[DllImport("user32.dll", EntryPoint = "GetAwarenessFromDpiAwarenessContext")]
	private static extern int GetAwarenessFromDpiAwarenessContext(IntPtr c);

	[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
	private static extern bool GetWindowRect(IntPtr h, out RECT r);

	[DllImport("user32.dll", EntryPoint = "IsWindow")]
	private static extern bool IsWindow(IntPtr h);

	[DllImport("user32.dll", EntryPoint = "MonitorFromRect")]
	private static extern IntPtr MonitorFromRect(ref RECT r, int flags);

	[DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
	private static extern IntPtr MonitorFromWindow(IntPtr h, int flags);

	[DllImport("user32.dll", EntryPoint = "GetMonitorInfo", CharSet = CharSet.Unicode)]
	private static extern bool GetMonitorInfo(IntPtr m, ref MONITORINFOEX i);

	[DllImport("shcore.dll", EntryPoint = "GetDpiForMonitor")]
	private static extern int GetDpiForMonitor(IntPtr m, int type, out uint dpiX, out uint dpiY);

	/// <summary>
	/// When set, LogicalRectOf uses PointToScreen only, KeepInside does nothing, and WorkAreaAt and
	/// UnitRatioAt take their legacy results.
	/// </summary>
	public static bool UseOldPointToScreen { get; set; }

	public static bool UseScreenLogical { get; set; }

	/// <summary>
	/// When set, MonitorOf reports this as every monitor's work area and SimulatedBounds, or this
	/// same rect, as its bounds; handle and scale stay real.
	/// </summary>
	public static Rectangle? SimulatedWork { get; set; }

	public static Rectangle? SimulatedBounds { get; set; }

	private static bool Legacy => UseOldPointToScreen || UseScreenLogical;

	/// <summary>
	/// Returns null when contexts are unavailable. A missing entry point or a zero previous context
	/// (the switch failed) sets s_noContexts so later calls skip the attempt. The finally restores
	/// the previous context even if f throws.
	/// </summary>
	private static T? Physical<T>(Func<T> f) where T : struct
	{
		if (s_noContexts)
		{
			return null;
		}
		IntPtr previous;
		try
		{
			previous = SetThreadDpiAwarenessContext(PerMonitorV2);
		}
		catch (EntryPointNotFoundException)
		{
			s_noContexts = true;
			return null;
		}
		if (previous == IntPtr.Zero)
		{
			s_noContexts = true;
			return null;
		}
		try
		{
			return f();
		}
		finally
		{
			SetThreadDpiAwarenessContext(previous);
		}
	}

	/// <summary>
	/// Awareness value of the thread's current context, or -1 without context support; maps are
	/// only reused for a matching value.
	/// </summary>
	public static int CurrentAwareness
	{
		get
		{
			if (s_noContexts)
			{
				return -1;
			}
			try
			{
				return GetAwarenessFromDpiAwarenessContext(GetThreadDpiAwarenessContext());
			}
			catch (EntryPointNotFoundException)
			{
				s_noContexts = true;
				return -1;
			}
		}
	}

	/// <summary>
	/// A failed GetWindowRect yields Rectangle.Empty inside the callback, so a failed query and
	/// missing contexts both end as null.
	/// </summary>
	public static Rectangle? PhysicalWindowRect(IntPtr h)
	{
		if (h == IntPtr.Zero)
		{
			return null;
		}
		Rectangle? rect = Physical(() => GetWindowRect(h, out RECT r) ? Rectangle.FromLTRB(r.L, r.T, r.R, r.B) : Rectangle.Empty);
		if (rect.HasValue && !rect.Value.IsEmpty)
		{
			return rect.Value;
		}
		return null;
	}

	/// <summary>
	/// Scales the element's root-relative bounds by the window's physical size over the root's
	/// render size. E.g. a root 200 units wide in a 300-pixel window at left 1000 gives scale 1.5,
	/// so an element spanning 40 to 100 lands at 1060 to 1150.
	/// </summary>
	public static Rectangle? PhysicalRectOf(FrameworkElement e)
	{
		HwndSource source = PresentationSource.FromVisual(e) as HwndSource;
		if (source == null || source.Handle == IntPtr.Zero)
		{
			return null;
		}
		UIElement root = source.RootVisual as UIElement;
		if (root == null)
		{
			return null;
		}
		Size size = root.RenderSize;
		Rectangle? window = PhysicalWindowRect(source.Handle);
		// A zero render size would make the scale division infinite, so such windows give null.
		if (!(window.HasValue && size.Width > 0.0) || !(size.Height > 0.0))
		{
			return null;
		}
		Rect bounds = e.TransformToAncestor(root).TransformBounds(new Rect(0.0, 0.0, e.ActualWidth, e.ActualHeight));
		double scaleX = window.Value.Width / size.Width;
		double scaleY = window.Value.Height / size.Height;
		int left = (int)Math.Round(window.Value.Left + bounds.Left * scaleX);
		int top = (int)Math.Round(window.Value.Top + bounds.Top * scaleY);
		int right = (int)Math.Round(window.Value.Left + bounds.Right * scaleX);
		int bottom = (int)Math.Round(window.Value.Top + bounds.Bottom * scaleY);
		return Rectangle.FromLTRB(left, top, right, bottom);
	}

	/// <summary>
	/// Creates the thread's dictionary lazily and replaces it whenever the shared generation has
	/// moved, also resetting s_mapsAwareness so MapAt records the awareness again.
	/// </summary>
	private static Dictionary<IntPtr, Map> Maps
	{
		get
		{
			if (s_maps == null || s_mapsGeneration != Volatile.Read(ref s_generation))
			{
				s_maps = new Dictionary<IntPtr, Map>();
				s_mapsGeneration = Volatile.Read(ref s_generation);
				s_mapsAwareness = int.MinValue;
			}
			return s_maps;
		}
	}

	/// <summary>
	/// Acts only on the calling thread's cache and window. The window is detached from s_cal before
	/// Close, so the field is null even if Close throws InvalidOperationException, which is
	/// swallowed.
	/// </summary>
	public static void Reset()
	{
		Maps.Clear();
		s_mapsAwareness = int.MinValue;
		Window calibration = s_cal;
		s_cal = null;
		if (calibration != null)
		{
			try
			{
				calibration.Close();
			}
			catch (InvalidOperationException)
			{
			}
		}
	}

	/// <summary>
	/// Reads the monitor chosen by pick, its rectangles and its horizontal effective DPI inside the
	/// physical context. Scale is DPI/96, e.g. 144 gives 1.5; 0 means unknown, either because the
	/// DPI query failed or shcore is absent. Returns null when contexts are unavailable, pick finds
	/// no monitor or GetMonitorInfo fails.
	/// </summary>
	private static MonitorInfo MonitorOf(Func<IntPtr> pick)
	{
		MONITORINFOEX info = default(MONITORINFOEX);
		uint dpiX = 0u;
		IntPtr monitor = IntPtr.Zero;
		bool found = Physical(() =>
		{
			monitor = pick();
			// Size must be set before the call so the API fills the extended structure, including
			// the device name.
			info = new MONITORINFOEX { Size = Marshal.SizeOf(typeof(MONITORINFOEX)) };
			if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref info))
			{
				return false;
			}
			try
			{
				if (GetDpiForMonitor(monitor, 0, out dpiX, out uint _) != 0)
				{
					dpiX = 0u;
				}
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return true;
		}).GetValueOrDefault();
		if (!found)
		{
			return null;
		}
		Rectangle? simulatedWork = SimulatedWork;
		if (simulatedWork.HasValue)
		{
			Rectangle work = simulatedWork.Value;
			return new MonitorInfo
			{
				Handle = monitor,
				Bounds = SimulatedBounds.GetValueOrDefault(work),
				Work = work,
				Scale = dpiX > 0u ? dpiX / 96.0 : 0.0
			};
		}
		return new MonitorInfo
		{
			Handle = monitor,
			Bounds = Rectangle.FromLTRB(info.Monitor.L, info.Monitor.T, info.Monitor.R, info.Monitor.B),
			Work = Rectangle.FromLTRB(info.Work.L, info.Work.T, info.Work.R, info.Work.B),
			Scale = dpiX > 0u ? dpiX / 96.0 : 0.0
		};
	}

	/// <summary>
	/// Widens an empty or inverted rect to at least one pixel, e.g. (10,10) with size 0 becomes
	/// 10,10 to 11,11, so MonitorFromRect always gets an area.
	/// </summary>
	private static MonitorInfo MonitorAt(Rectangle phys)
	{
		RECT r = new RECT
		{
			L = phys.Left,
			T = phys.Top,
			R = Math.Max(phys.Right, phys.Left + 1),
			B = Math.Max(phys.Bottom, phys.Top + 1)
		};
		return MonitorOf(() => MonitorFromRect(ref r, MONITOR_DEFAULTTONEAREST));
	}

	/// <summary>
	/// Returns null when contexts are unsupported, the monitor can't be resolved or calibration
	/// fails. Failed calibrations are not cached, so the next call retries them.
	/// </summary>
	public static Map MapAt(Rectangle phys)
	{
		if (s_noContexts)
		{
			return null;
		}
		MonitorInfo monitor = MonitorAt(phys);
		if (monitor == null)
		{
			return null;
		}
		int awareness = CurrentAwareness;
		// Reading Maps first applies any pending generation reset, which sets s_mapsAwareness to
		// int.MinValue and so triggers the branch below; Reset clears this same dictionary, so the
		// local stays valid.
		Dictionary<IntPtr, Map> maps = Maps;
		if (awareness != s_mapsAwareness)
		{
			Reset();
			s_mapsAwareness = awareness;
		}
		// Subscribes once per process; the flag is set before subscribing, so a subscription that
		// throws is not retried.
		HookDisplayChanges();
		if (maps.TryGetValue(monitor.Handle, out Map map))
		{
			return map;
		}
		Map calibrated = Calibrate(monitor, awareness);
		if (calibrated != null)
		{
			maps[monitor.Handle] = calibrated;
		}
		return calibrated;
	}

	private static void HookDisplayChanges()
	{
		if (s_displayHooked)
		{
			return;
		}
		s_displayHooked = true;
		try
		{
			SystemEvents.DisplaySettingsChanged += (s, e) => Interlocked.Increment(ref s_generation);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Fits phys = A + logical * K for monitor mi. It places the window at a logical position,
	/// reads its physical rect, and takes K as the physical width over CalWidth and A as the
	/// physical origin minus position times K. If the window landed on another monitor, it retries
	/// up to four times. Any exception, an unreadable rect or running out of tries gives null.
	/// </summary>
	private static Map Calibrate(MonitorInfo mi, int awareness)
	{
		try
		{
			// A window owned by another thread can't be reused, and one whose handle was destroyed
			// is recreated; EnsureHandle creates the native window without showing it.
			if (!(s_cal != null && s_cal.CheckAccess()) || !IsWindow(new WindowInteropHelper(s_cal).Handle))
			{
				s_cal = new Window
				{
					WindowStyle = WindowStyle.None,
					ResizeMode = ResizeMode.NoResize,
					ShowInTaskbar = false,
					ShowActivated = false,
					Width = CalWidth,
					Height = CalHeight,
					Left = 0.0,
					Top = 0.0,
					Title = "DalnoroModernMenuCalibration",
					SizeToContent = SizeToContent.Manual
				};
				new WindowInteropHelper(s_cal).EnsureHandle();
			}
			IntPtr handle = new WindowInteropHelper(s_cal).Handle;
			double left = 0.0;
			double top = 0.0;
			for (int attempt = 0; attempt < 4; attempt++)
			{
				s_cal.Left = left;
				s_cal.Top = top;
				Rectangle? rect = PhysicalWindowRect(handle);
				if (!rect.HasValue || rect.Value.Width <= 0 || rect.Value.Height <= 0)
				{
					return null;
				}
				// E.g. a 600-pixel-wide rect for the 400-unit window gives K 1.5, and at logical 0
				// with physical left -1920, AX is -1920.
				double k = rect.Value.Width / CalWidth;
				double ax = rect.Value.Left - left * k;
				double ay = rect.Value.Top - top * k;
				MonitorInfo found = MonitorAt(rect.Value);
				if (found != null && found.Handle == mi.Handle)
				{
					// After snapping K, A is recomputed. Monitor-origin offsets within 0.05 of a
					// whole logical cell are rounded so the monitor edge maps to an integer, e.g.
					// cellsX 1279.97 becomes 1280 and AX becomes Bounds.Left minus 1280 * K.
					k = Snap(k, mi.Scale);
					ax = rect.Value.Left - left * k;
					ay = rect.Value.Top - top * k;
					double cellsX = (mi.Bounds.Left - ax) / k;
					double cellsY = (mi.Bounds.Top - ay) / k;
					if (Math.Abs(cellsX - Math.Round(cellsX)) < 0.05)
					{
						ax = mi.Bounds.Left - Math.Round(cellsX) * k;
					}
					if (Math.Abs(cellsY - Math.Round(cellsY)) < 0.05)
					{
						ay = mi.Bounds.Top - Math.Round(cellsY) * k;
					}
					return new Map
					{
						Monitor = mi.Handle,
						PhysBounds = mi.Bounds,
						PhysWork = mi.Work,
						K = k,
						AX = ax,
						AY = ay,
						Awareness = awareness,
						MonitorScale = mi.Scale
					};
				}
				// The next try aims a quarter of the way into mi using the current fit, e.g.
				// bounds left 1920 and width 2560 with AX 0 and K 1 move the window to logical
				// left 2560.
				left = Math.Round((mi.Bounds.Left + mi.Bounds.Width / 4.0 - ax) / k);
				top = Math.Round((mi.Bounds.Top + mi.Bounds.Height / 4.0 - ay) / k);
			}
		}
		catch (Exception)
		{
		}
		return null;
	}

	/// <summary>
	/// Replaces K with the monitor scale, 1 or the scale squared, checked in that order, when
	/// within 1% of it; an unknown scale (0) keeps K. E.g. measured 1.4985 with scale 1.5 returns
	/// 1.5.
	/// </summary>
	private static double Snap(double k, double scale)
	{
		if (scale > 0.0)
		{
			foreach (double candidate in new double[] { scale, 1.0, scale * scale })
			{
				if (Math.Abs(k - candidate) <= 0.01 * candidate)
				{
					return candidate;
				}
			}
		}
		return k;
	}

	public static Rectangle? ToLogical(Rectangle phys)
	{
		if (UseScreenLogical)
		{
			return ToLogicalViaScreen(phys);
		}
		return MapAt(phys)?.Dip(phys);
	}

	/// <summary>
	/// Prefers the physical rect converted through the monitor's map. The fallback takes min and
	/// max of two PointToScreen corners, so a flipped transform still gives a positive size, and
	/// truncates them to int.
	/// </summary>
	public static Rectangle LogicalRectOf(FrameworkElement e)
	{
		if (!UseOldPointToScreen)
		{
			Rectangle? physical = PhysicalRectOf(e);
			if (physical.HasValue)
			{
				Rectangle? logical = ToLogical(physical.Value);
				if (logical.HasValue)
				{
					return logical.Value;
				}
			}
		}
		Point topLeft = e.PointToScreen(new Point(0.0, 0.0));
		Point bottomRight = e.PointToScreen(new Point(e.ActualWidth, e.ActualHeight));
		int left = (int)Math.Min(topLeft.X, bottomRight.X);
		int top = (int)Math.Min(topLeft.Y, bottomRight.Y);
		int right = (int)Math.Max(topLeft.X, bottomRight.X);
		int bottom = (int)Math.Max(topLeft.Y, bottomRight.Y);
		return new Rectangle(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// First it looks for a cached map for the current awareness whose logical bounds contain p.
	/// Otherwise any such map, or one calibrated at the origin, extrapolates p into physical space
	/// to find and calibrate the right monitor. Legacy mode, missing contexts or no usable map fall
	/// back to Screen.FromPoint.
	/// </summary>
	public static Rectangle WorkAreaAt(System.Drawing.Point p)
	{
		if (!Legacy && !s_noContexts)
		{
			foreach (Map map in Maps.Values)
			{
				if (map.Awareness == CurrentAwareness && map.BoundsDip.Contains(p))
				{
					return map.WorkDip;
				}
			}
			Map any = null;
			foreach (Map map in Maps.Values)
			{
				if (map.Awareness == CurrentAwareness)
				{
					any = map;
					break;
				}
			}
			if (any == null)
			{
				any = MapAt(new Rectangle(0, 0, 1, 1));
			}
			if (any != null)
			{
				// The probe pixel only selects the monitor; the work area then comes from that
				// monitor's own map.
				Rectangle probe = new Rectangle((int)Math.Round(any.PhysX(p.X)), (int)Math.Round(any.PhysY(p.Y)), 1, 1);
				Map target = MapAt(probe);
				if (target != null)
				{
					return target.WorkDip;
				}
			}
		}
		return System.Windows.Forms.Screen.FromPoint(p).WorkingArea;
	}

	/// <summary>
	/// Monitor scale over measured K for the cached map containing p, e.g. scale 1.5 with K 1.0
	/// gives 1.5. It never calibrates: legacy mode, no contexts, no cached match or an unknown
	/// value give 1.
	/// </summary>
	public static double UnitRatioAt(System.Drawing.Point p)
	{
		if (Legacy || s_noContexts)
		{
			return 1.0;
		}
		foreach (Map map in Maps.Values)
		{
			if (map.Awareness == CurrentAwareness && map.BoundsDip.Contains(p))
			{
				return (map.K > 0.0 && map.MonitorScale > 0.0) ? map.MonitorScale / map.K : 1.0;
			}
		}
		return 1.0;
	}

	/// <summary>
	/// Finds the Screen with the native monitor's device name and scales offsets from the monitor
	/// origin by physical over Screen size on each axis, snapping either ratio to the monitor scale
	/// within 0.02. E.g. 3840 physical against a 2560 Screen gives 1.5, so 300 pixels right of the
	/// origin becomes 200 units.
	/// </summary>
	private static Rectangle? ToLogicalViaScreen(Rectangle phys)
	{
		MonitorInfo mi = MonitorAt(phys);
		if (mi == null)
		{
			return null;
		}
		// device stays null if the switch or GetMonitorInfo fails; no Screen name then matches and
		// the result is null.
		string device = null;
		Physical(() =>
		{
			MONITORINFOEX info = new MONITORINFOEX { Size = Marshal.SizeOf(typeof(MONITORINFOEX)) };
			if (GetMonitorInfo(mi.Handle, ref info))
			{
				device = info.Device;
			}
			return true;
		});
		foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
		{
			if (!string.Equals(screen.DeviceName, device, StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			if (mi.Bounds.Width <= 0 || screen.Bounds.Width <= 0)
			{
				return null;
			}
			double kx = (double)mi.Bounds.Width / screen.Bounds.Width;
			double ky = (double)mi.Bounds.Height / screen.Bounds.Height;
			if (mi.Scale > 0.0 && Math.Abs(mi.Scale - kx) < 0.02)
			{
				kx = mi.Scale;
			}
			if (mi.Scale > 0.0 && Math.Abs(mi.Scale - ky) < 0.02)
			{
				ky = mi.Scale;
			}
			double ToX(double x) => screen.Bounds.Left + (x - mi.Bounds.Left) / kx;
			double ToY(double y) => screen.Bounds.Top + (y - mi.Bounds.Top) / ky;
			return Rectangle.FromLTRB((int)Math.Round(ToX(phys.Left)), (int)Math.Round(ToY(phys.Top)), (int)Math.Round(ToX(phys.Right)), (int)Math.Round(ToY(phys.Bottom)));
		}
		return null;
	}

	/// <summary>
	/// Converts cardInWindow to physical pixels using the window's physical over logical size, then
	/// shifts it into its monitor's work area. Horizontal always; vertical only when vertical is
	/// set and the card overruns the bottom, moving up but never past the work top. Returns the
	/// physical shift, or Empty when disabled, unmeasurable or under half a pixel.
	/// </summary>
	public static System.Drawing.Point KeepInside(Window w, Rect cardInWindow, bool vertical)
	{
		if (UseOldPointToScreen)
		{
			return System.Drawing.Point.Empty;
		}
		IntPtr h = new WindowInteropHelper(w).Handle;
		Rectangle? windowRect = PhysicalWindowRect(h);
		double width = w.ActualWidth > 0.0 ? w.ActualWidth : w.Width;
		double height = w.ActualHeight > 0.0 ? w.ActualHeight : w.Height;
		if (!(windowRect.HasValue && width > 0.0) || !(height > 0.0))
		{
			return System.Drawing.Point.Empty;
		}
		MonitorInfo monitor = MonitorOf(() => MonitorFromWindow(h, MONITOR_DEFAULTTONEAREST));
		if (monitor == null)
		{
			return System.Drawing.Point.Empty;
		}
		double scaleX = windowRect.Value.Width / width;
		double scaleY = windowRect.Value.Height / height;
		double left = windowRect.Value.Left + cardInWindow.Left * scaleX;
		double right = windowRect.Value.Left + cardInWindow.Right * scaleX;
		double top = windowRect.Value.Top + cardInWindow.Top * scaleY;
		double bottom = windowRect.Value.Top + cardInWindow.Bottom * scaleY;
		Rectangle work = monitor.Work;
		double dx = Shift(left, right, work.Left, work.Right, true);
		double dy = (vertical && bottom > work.Bottom) ? Math.Max(work.Bottom - bottom, work.Top - top) : 0.0;
		if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5)
		{
			return System.Drawing.Point.Empty;
		}
		// Units are rounded away from zero, e.g. dx -45 at scaleX 1.5 moves Left by -30, and dx 10
		// moves it by ceil(6.67) = 7.
		w.Left = Math.Round(w.Left) + (dx < 0.0 ? Math.Floor(dx / scaleX) : Math.Ceiling(dx / scaleX));
		if (Math.Abs(dy) >= 0.5)
		{
			w.Top = Math.Round(w.Top) + (dy < 0.0 ? Math.Floor(dy / scaleY) : Math.Ceiling(dy / scaleY));
		}
		return new System.Drawing.Point((int)Math.Round(dx), (int)Math.Round(dy));
	}

	/// <summary>
	/// When the span is wider than the range, the check applied last wins: keepHigh aligns hi to
	/// max, otherwise lo to min. E.g. lo 0 and hi 500 in 100..400 give -100 with keepHigh and 100
	/// without.
	/// </summary>
	public static double Shift(double lo, double hi, double min, double max, bool keepHigh)
	{
		double shift = 0.0;
		if (keepHigh)
		{
			if (lo + shift < min)
			{
				shift = min - lo;
			}
			if (hi + shift > max)
			{
				shift = max - hi;
			}
		}
		else
		{
			if (hi + shift > max)
			{
				shift = max - hi;
			}
			if (lo + shift < min)
			{
				shift = min - lo;
			}
		}
		return shift;
	}

	/// <summary>
	/// One linear relation per monitor with a single K for both axes; DipX/DipY and PhysX/PhysY are
	/// inverses, and Dip rounds each edge separately.
	/// </summary>
	public sealed class Map
	{
		public IntPtr Monitor { get; internal set; }

		public Rectangle PhysBounds { get; internal set; }

		public Rectangle PhysWork { get; internal set; }

		public double K { get; internal set; }

		public double AX { get; internal set; }

		public double AY { get; internal set; }

		/// <summary>
		/// Thread awareness at calibration; lookups reuse a map only when this equals
		/// CurrentAwareness.
		/// </summary>
		public int Awareness { get; internal set; }

		public double MonitorScale { get; internal set; }

		public Rectangle BoundsDip => Dip(PhysBounds);

		public Rectangle WorkDip => Dip(PhysWork);

		public double DipX(double px) => (px - AX) / K;

		public double DipY(double py) => (py - AY) / K;

		public double PhysX(double d) => AX + d * K;

		public double PhysY(double d) => AY + d * K;

		public Rectangle Dip(Rectangle p) => Rectangle.FromLTRB((int)Math.Round(DipX(p.Left)), (int)Math.Round(DipY(p.Top)), (int)Math.Round(DipX(p.Right)), (int)Math.Round(DipY(p.Bottom)));

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "monitor {0} work {1}, K {2:0.####}, A ({3:0.##}, {4:0.##}), awareness {5}", PhysBounds, PhysWork, K, AX, AY, Awareness);
	}

	/// <summary>
	/// Scale 0 means the monitor DPI was unknown.
	/// </summary>
	private sealed class MonitorInfo
	{
		public IntPtr Handle;

		public Rectangle Bounds;

		public Rectangle Work;

		public double Scale;
	}

	/// <summary>
	/// Sequential Unicode layout for GetMonitorInfo; Device holds up to 32 characters and is
	/// compared with Screen.DeviceName.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct MONITORINFOEX
	{
		public int Size;

		public RECT Monitor;

		public RECT Work;

		public int Flags;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string Device;
	}

	private struct RECT
	{
		public int L;

		public int T;

		public int R;

		public int B;
	}
}
