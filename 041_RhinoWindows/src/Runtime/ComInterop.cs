using System;
using System.Runtime.InteropServices;
using System.Threading;

using Rhino;
using Rhino.Runtime;

using RhinoWindows.Runtime;

namespace RhinoWindows.Runtime
{
    internal static class ComInterop
    {
        // Once-per-process guard.
        private static bool _deferred;

        // We want to defer all COM object cleanup to the main UI thread of our application
        // This needs to be done as early as possible, otherwise COM objects might get released
        // on the worker thread. This happens often enough in a timer loop. 
        // It will cause the RCW to live forever as it can not release the COM object from the wrong thread
        public static void DeferUiThreadComCleanupToIdle(bool headless)
        {
            // Not locked, so it assumes the first call comes from the UI thread before any other.
            if (_deferred) return;
            if (headless) return;                       // no UI message loop to pump Idle on
            if (Rhino.Runtime.HostUtils.RunningAsRhinoInside) return;
            _deferred = true;

            // Stop .NET from annoying us with COM cleanup on finalizer thread
            Thread.CurrentThread.DisableComObjectEagerCleanup();

            // Now we need to make sure the cleanup happens: do it whenever Rhino is idle.
            RhinoApp.Idle += OnIdle;
        }

        private static void OnIdle(object sender, EventArgs e)
        {
            // Cleanup runs on the UI thread's own COM context, where those objects can actually be
            // released.
            if (Marshal.AreComObjectsAvailableForCleanup())
                Marshal.CleanupUnusedObjectsInCurrentContext();
        }
    }
}
