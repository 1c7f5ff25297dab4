/*
 * Creates the WinForms control behind a WindowsFormsHost while a newly made parking window sits
 * first in the current thread context's parkingWindows list. It reads the container through a
 * private property, stops if it is missing or already has a handle, finds the private thread
 * context and parking window types, inserts a parking window whose handle already exists, creates
 * the container handle, then moves the parking window to the end.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace LanleVan.ProjectInfo.Ui
{
    /// Creates the window handle of a WindowsFormsHost's host container while a
    /// fresh parking window is first in the current WinForms thread context's list
    /// of parking windows. Uses private WinForms members through reflection; every
    /// failure leaves the container as it was, and LastResult tells what happened.
    internal static class WinFormsHostDpi
    {
        /// <summary>
        /// Set on every return path, the catch included, so it describes only the most recent call.
        /// </summary>
        internal static string LastResult { get; private set; } = "";

        internal static void CreateContainerInThreadContext(WindowsFormsHost host)
        {
            try
            {
                if (host == null)
                {
                    LastResult = "no host";
                    return;
                }
                var container = typeof(WindowsFormsHost)
                    .GetProperty("HostContainerInternal", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.GetValue(host, null) as Control;
                if (container == null)
                {
                    LastResult = "no container";
                    return;
                }
                if (container.IsHandleCreated)
                {
                    LastResult = "already created";
                    return;
                }
                Type ctx = typeof(Application).GetNestedType("ThreadContext", BindingFlags.NonPublic);
                Type parking = typeof(Application).GetNestedType("ParkingWindow", BindingFlags.NonPublic);
                object current = ctx
                    ?.GetMethod("FromCurrent", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(null, null);
                IList list = ctx != null
                    ? ctx.GetField("parkingWindows", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(current) as IList
                    : null;
                if (list == null || parking == null)
                {
                    LastResult = "WinForms internals not found: old behaviour";
                    return;
                }
                var pw = (Control)Activator.CreateInstance(parking, true);
                // Read only so that the parking window has its handle before joining the list.
                var createForce = pw.Handle;             // forces the parking window's handle
                list.Insert(0, pw);
                try
                {
                    var handle = container.Handle;
                }
                finally
                {
                    // Moved to the end rather than dropped, so the new parking window stays in the
                    // list after the call.
                    list.Remove(pw);
                    list.Add(pw);
                }
                LastResult = "created";
            }
            catch (Exception ex)
            {
                LastResult = "failed: " + ex.GetType().Name + " " + ex.Message;
            }
        }
    }
}
