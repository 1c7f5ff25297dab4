/*
 * Forces the handle of a WindowsFormsHost's inner container to be created while a fresh WinForms
 * parking window is at the front of the current thread's parking list, then moves that parking
 * window to the end of the list. It uses reflection to reach the non-public HostContainerInternal
 * property and the Application's nested ThreadContext and ParkingWindow types. Each outcome,
 * including any caught exception, is written to LastResult as a short text, so a failure never
 * propagates to the caller. This must run on the host's UI thread, because the thread context is
 * looked up from the current thread.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>
    /// Creates the Win Forms host's container window on the current thread before it is first
    /// shown, through the `Application` class's own parking window mechanism, so that the
    /// container is created under the thread's parking window rather than under a default one.
    /// </summary>
    public static class WinFormsHostDpi
    {
        /// <summary>
        /// Holds the outcome text of the most recent call, with the same value shared by every
        /// host.
        /// </summary>
        static public string LastResult { get; private set; } = "";

        static public void CreateContainerInThreadContext(WindowsFormsHost host)
        {
            try
            {
                if (host == null)
                {
                    LastResult = "no host";
                    return;
                }
                Control container = typeof(WindowsFormsHost).GetProperty("HostContainerInternal", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(host, null) as Control;
                if (container == null)
                {
                    LastResult = "no container";
                    return;
                }
                // Once the container has a handle, its parent has already been chosen, so nothing
                // is changed.
                if (container.IsHandleCreated)
                {
                    LastResult = "already created";
                    return;
                }
                Type thread_context_type = typeof(Application).GetNestedType("ThreadContext", BindingFlags.NonPublic);
                Type parking_type = typeof(Application).GetNestedType("ParkingWindow", BindingFlags.NonPublic);
                object thread_context = thread_context_type?.GetMethod("FromCurrent", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public)?.Invoke(null, null);
                IList parking_list = thread_context_type?.GetField("parkingWindows", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(thread_context) as IList;
                // If either internal member is missing, the method does nothing and the container
                // is created later in the usual way.
                if (parking_list == null || parking_type == null)
                {
                    LastResult = "WinForms internals not found: old behaviour";
                    return;
                }
                var parking = (Control)Activator.CreateInstance(parking_type, true);
                // Reading Handle creates the parking window's own native window before it is
                // offered as a parent.
                IntPtr parking_handle = parking.Handle;
                // At the front of the list, this parking window comes before any existing ones
                // while the container's handle is being made.
                parking_list.Insert(0, parking);
                // Reading the container's Handle forces its creation now, inside this window of
                // time.
                try { IntPtr container_handle = container.Handle; }
                finally
                {
                    // The finally block runs even if handle creation throws, so the list never
                    // keeps the new window at its front.
                    parking_list.Remove(parking);
                    parking_list.Add(parking);
                }
                LastResult = "created";
            }
            catch (Exception exception) { LastResult = "failed: " + exception.GetType().Name + " " + exception.Message; }
        }
    }
}
