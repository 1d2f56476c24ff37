/*
 * Creates two Windows performance counters when Running turns true: one for processor time and one
 * for this process's elapsed time.
 */
using System.Diagnostics;

namespace Grasshopper2.Framework
{
    public sealed class Performance
    {
        private bool _running;
        private PerformanceCounter _processorTime;
        private PerformanceCounter _elapsedTime;

        public bool Running
        {
            get => _running;
            set
            {
                // Setting the current value again does nothing, so the counters are not recreated.
                if (value == _running)
                    return;
                _running = value;
                if (value)
                    CreateCounters();
                else
                    ClearCounters();
            }
        }

        private void CreateCounters()
        {
            _processorTime = new PerformanceCounter("Processor Information", "% Processor Time");
            // The counter instance is picked by the current process name.
            _elapsedTime = new PerformanceCounter("Process", "Elapsed Time", Process.GetCurrentProcess().ProcessName);
        }

        private void ClearCounters()
        {
        }
    }
}
