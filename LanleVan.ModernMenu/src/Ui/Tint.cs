/*
 * Shared colors, fonts, durations and animation helpers for the menu UI. Colors are parsed once
 * from hex strings, and brushes and easing are frozen. Animation helpers run a cubic ease-out to a
 * target value; when Instant is set, they cancel any running animation and assign the value
 * directly.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LanleVan.ModernMenu.Ui;

internal static class Tint
{
	/// <summary>
	/// Durations and delays in milliseconds, passed to To and ColorTo.
	/// </summary>
	public const double OpenMs = 130.0;

	public const double CloseMs = 100.0;

	public const double RiseMs = 150.0;

	public const double RiseStepMs = 5.0;

	public const double RiseMaxDelayMs = 60.0;

	public const double MorphMs = 190.0;

	public const double PageInMs = 150.0;

	public const double PageInDelayMs = 20.0;

	public const double PageOutMs = 110.0;

	public const double InkMs = 180.0;

	public const double InkFadeMs = 120.0;

	public static readonly Color White = Colors.White;

	public static readonly Color Ink = Hex("#2F3640");

	public static readonly Color Hint = Hex("#5F6B7A");

	public static readonly Color Muted = Hex("#9AA5B1");

	public static readonly Color Line = Hex("#E3E7EC");

	public static readonly Color FooterBack = Hex("#F8FAFC");

	public static readonly Color Dark = Hex("#0B1220");

	public static readonly Color Slate = Hex("#1E293B");

	public static readonly Color TagBack = Hex("#FFE08A");

	public static readonly Color TagInk = Hex("#6B4A00");

	public static readonly Color DangerBack = Hex("#FEF3F2");

	public static readonly Color DangerTile = Hex("#FEE4E2");

	public static readonly Color DangerInk = Hex("#B42318");

	public static readonly Color KbdBorder = Hex("#D5DCE5");

	public static readonly Color SegBack = Hex("#E9EEF4");

	public static readonly Color Shadow = Hex("#0F172A");

	public static readonly FontFamily Persian = new FontFamily("IRANSans, Tahoma");

	public static readonly FontFamily Latin = new FontFamily("Segoe UI");

	public static readonly IEasingFunction Ease = FrozenEase();

	/// <summary>
	/// Turns every helper's animation into an immediate assignment.
	/// </summary>
	public static bool Instant { get; set; }

	/// <summary>
	/// Accepts exactly six hex digits after trimming whitespace and a leading '#'; any other length
	/// or a non-hex digit returns the fixed fallback color instead of throwing.
	/// </summary>
	public static Color Hex(string s)
	{
		try
		{
			string hex = s.Trim().TrimStart('#');
			if (hex.Length == 6)
			{
				return Color.FromRgb(Byte(hex, 0), Byte(hex, 2), Byte(hex, 4));
			}
		}
		catch (FormatException)
		{
		}
		return Color.FromRgb(27, 161, 226);
	}

	private static byte Byte(string h, int at) => byte.Parse(h.Substring(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

	/// <summary>
	/// share weights a, so 1 gives a and 0 gives b, e.g. share 0.25 between 200 and 0 gives 50.
	/// </summary>
	public static Color Mix(Color a, Color b, double share)
	{
		byte Blend(byte x, byte y) => (byte)Math.Round(x * share + y * (1.0 - share));
		return Color.FromRgb(Blend(a.R, b.R), Blend(a.G, b.G), Blend(a.B, b.B));
	}

	/// <summary>
	/// a is opacity from 0 to 1, e.g. 0.5 gives alpha 128.
	/// </summary>
	public static Color Alpha(Color c, double a) => Color.FromArgb((byte)Math.Round(255.0 * a), c.R, c.G, c.B);

	/// <summary>
	/// A frozen brush is read-only and can be shared across threads, but it can't be animated by
	/// ColorTo.
	/// </summary>
	public static SolidColorBrush Frozen(Color c)
	{
		SolidColorBrush brush = new SolidColorBrush(c);
		brush.Freeze();
		return brush;
	}

	private static IEasingFunction FrozenEase()
	{
		CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseOut };
		ease.Freeze();
		return ease;
	}

	public static Duration Ms(double ms) => new Duration(TimeSpan.FromMilliseconds(ms));

	/// <summary>
	/// Replaces any running animation on p; with a delay the property keeps its current value until
	/// the animation begins. In Instant mode, passing null removes the animation so the assigned
	/// base value shows.
	/// </summary>
	public static void To(Animatable target, DependencyProperty p, double to, double ms, double delayMs = 0.0)
	{
		if (Instant)
		{
			target.BeginAnimation(p, null);
			target.SetValue(p, to);
		}
		else
		{
			target.BeginAnimation(p, new DoubleAnimation(to, Ms(ms))
			{
				EasingFunction = Ease,
				BeginTime = TimeSpan.FromMilliseconds(delayMs)
			});
		}
	}

	/// <summary>
	/// Same behavior for UIElement targets, which are not Animatable.
	/// </summary>
	public static void To(UIElement target, DependencyProperty p, double to, double ms, double delayMs = 0.0)
	{
		if (Instant)
		{
			target.BeginAnimation(p, null);
			target.SetValue(p, to);
		}
		else
		{
			target.BeginAnimation(p, new DoubleAnimation(to, Ms(ms))
			{
				EasingFunction = Ease,
				BeginTime = TimeSpan.FromMilliseconds(delayMs)
			});
		}
	}

	/// <summary>
	/// Takes no delay; the brush must be unfrozen, since BeginAnimation on a frozen brush throws.
	/// </summary>
	public static void ColorTo(SolidColorBrush brush, Color to, double ms)
	{
		if (Instant)
		{
			brush.BeginAnimation(SolidColorBrush.ColorProperty, null);
			brush.Color = to;
		}
		else
		{
			brush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(to, Ms(ms))
			{
				EasingFunction = Ease
			});
		}
	}
}
