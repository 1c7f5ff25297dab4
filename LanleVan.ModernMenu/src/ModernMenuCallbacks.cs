/*
 * Bundles four settable delegate properties into one sealed object; none has a default value, so
 * each stays null until assigned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

#pragma warning disable 67
#pragma warning disable 168
#pragma warning disable 414
#pragma warning disable 169

namespace LanleVan.ModernMenu {
public sealed class ModernMenuCallbacks {
	public Action BeforeOpen { get; set; }
	public Action SwitchToClassic { get; set; }
	public Action<string> Note { get; set; }
	/// <summary>
	/// Unlike Note, this receives an exception alongside its string.
	/// </summary>
	public Action<Exception, string> Log { get; set; }
}
} // namespace
