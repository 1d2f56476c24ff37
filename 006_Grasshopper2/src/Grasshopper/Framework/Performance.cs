/*
 * Turns Windows performance counters on or off through Running: total processor time and this
 * process's elapsed time. Setting the current value does nothing, and switching on creates both
 * counters.
 */
using System.Diagnostics;

namespace Grasshopper.Framework
{
  public sealed class Performance
  {
    private bool _running;

    private PerformanceCounter _processorTime;
    private PerformanceCounter _elapsedTime;

    /// <summary>
    /// Gets or sets a value indicating whether Performance Counters are being read.
    /// </summary>
    public bool Running
    {
      get { return _running; }
      set
      {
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
      _processorTime = new PerformanceCounter("Processor Information", @"% Processor Time");
      // The instance name is the current process name, so this counter reads this process only.
      _elapsedTime = new PerformanceCounter("Process", "Elapsed Time", Process.GetCurrentProcess().ProcessName);
    }

    private void ClearCounters()
    {
    }
  }
}
