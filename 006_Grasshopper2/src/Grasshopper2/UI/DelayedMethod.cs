/*
 * Debounces an action on the UI thread. Each Kick is posted to the UI thread and restarts a timer,
 * so the action runs once, Delay after the last accepted kick. Tick stops and disposes the timer,
 * resets the kick count and then runs the action, logging any exception. A static set holds each
 * pending instance so that it stays alive until it stops.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Diagnostics;
using Eto.Forms;

namespace Grasshopper2.UI
{
  /// <summary>
  /// A delegated method invoked on a short timer.
  /// </summary>
  public sealed class DelayedMethod
  {
    /// <summary>
    /// Defaults to a 100 ms delay with no practical kick limit.
    /// </summary>
    public DelayedMethod(Action action) : this(action, TimeSpan.FromMilliseconds(100), int.MaxValue, true) { }

    public DelayedMethod(Action action, TimeSpan delay, int consecutiveKickLimit = int.MaxValue, bool startImmediately = true)
    {
      Method = action ?? throw new ArgumentNullException(nameof(action));

      // Delays under 1 ms are raised to 1 ms; a limit of 0 or less becomes 1.
      if (delay.TotalMilliseconds < 1) delay = TimeSpan.FromMilliseconds(1);
      Delay = delay;
      _kickLimit = Math.Max(consecutiveKickLimit, 1);
      if (startImmediately) Kick();
    }

    public TimeSpan Delay { get; }

    private Action Method { get; }

    /// <summary>
    /// Requests that the delegate is invoked, possibly after a short delay.
    /// </summary>
    public void Kick()
    {
      Application.Instance?.AsyncInvoke(KickInternal);
    }

    private void KickInternal()
    {
      // Once the limit is reached, further kicks no longer push the timer back, so the action
      // fires Delay after the last counted kick.
      if (_kickCount >= _kickLimit) return; // Stop Kicking Me!

      _kickCount++;

      lock (_keepAliveList) _keepAliveList.Add(this);

      if (_timer is null)
      {
        // UITimer takes seconds, so 100 ms becomes 0.1.
        _timer = new UITimer(Tick) { Interval = Delay.TotalSeconds, };
        _timer.Start();
      }
      else
      {
        // Restarting resets the countdown to the full Delay.
        _timer.Stop();
        _timer.Start();
      }
    }

    public void Stop()
    {
      Application.Instance?.AsyncInvoke(StopInternal);
    }

    private void StopInternal()
    {
      _kickCount = 0;
      if (!(_timer is null))
      {
        _timer.Stop();
        _timer.Dispose();
        _timer = null;
      }

      lock (_keepAliveList) _keepAliveList.Remove(this);
    }

    private UITimer _timer;

    private int _kickCount;
    private readonly int _kickLimit;

    private void Tick(object sende, EventArgs e)
    {
      // Stopping first resets the count, so kicks made by the action start a new cycle.
      StopInternal();
      InvokeAction();
    }

    private void InvokeAction()
    {
      try
      {
        Method();
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DelayedMethod)}.{nameof(InvokeAction)}()");
      }
    }

    /// <summary>
    /// Ensures that throug-reference Kicked objects are not garbage-collected.
    /// </summary>
    private static readonly HashSet<DelayedMethod> _keepAliveList = new HashSet<DelayedMethod>();
  }
}
