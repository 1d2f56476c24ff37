/*
 * Tracks running in-place sub commands in one process-wide static counter: constructing an
 * instance increments it and Dispose decrements it, so a using block keeps IsCommandRunning true.
 */
using System;

namespace BlockEdit
{
    internal class InPlaceEditSubCommandFlag : IDisposable
    {
        static int g_sub_command_running_count;

        public InPlaceEditSubCommandFlag()
        {
            g_sub_command_running_count++;
        }

        public void Dispose()
        {
            // Clamped at zero, so an extra Dispose cannot push the count negative.
            g_sub_command_running_count = Math.Max(0, g_sub_command_running_count - 1);
        }

        public static bool IsCommandRunning { get { return g_sub_command_running_count > 0; } }

        public static int CommandRunningCount { get { return g_sub_command_running_count; } }
    }
}
