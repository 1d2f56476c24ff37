/*
 * Drives the PictureProcessor queue from a System.Threading.Timer. On each tick while started, it
 * posts TryDrawQueue to the Eto UI thread, so the shared instance advances pictures about every 16
 * ms.
 */
using Eto.Forms;
using System.Threading;

namespace RhinoGreet.Layers
{
  public class Animator : PictureProcessor
  {
    public static Animator Instance { get; } = new Animator(16);

    protected readonly int m_interval;
    protected readonly Timer m_timer;
    protected bool m_started = false;

    public Application? TargetApp
    { get; set; } = null;

    public Animator(int interval)
    {
      m_interval = interval;
      // Ticks arrive on a pool thread. The m_started check ignores ticks that land after
      // StopTimer, and AsyncInvoke moves the drawing onto the UI thread.
      m_timer = new Timer((_) =>
      {
        if (m_started)
        {
          var app = TargetApp ?? Application.Instance;
          app.AsyncInvoke(TryDrawQueue);
        }
      });
    }

    protected override bool IsTimerStarted()
    {
      return m_started;
    }

    protected override void StartTimer()
    {
      m_started = true;
      m_timer.Change(0, m_interval);
    }

    protected override void StopTimer()
    {
      m_timer.Change(-1, -1/* disabled */);
      m_started = false;
    }
  }
}
