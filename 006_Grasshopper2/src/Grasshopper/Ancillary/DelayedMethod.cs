/*
 * Defers an Action until calls to Kick stop arriving, then runs it once on the Eto UI thread. A
 * threading timer fires every Delay period. Each time, Tick checks the current time against two
 * values: a deadline that Kick pushes back, and a hard limit that Kick never moves. Repeated kicks
 * can therefore postpone the call, but not beyond MaximumDelay.
 */
using System;
using System.Threading;

using Eto.Forms;

using Grasshopper.Extensions;

namespace Grasshopper.Ancillary
{
  public sealed class DelayedMethod
  {
    public static int _countDelayedKicks = 0;
    public static int _countIgnoredKicks = 0;
    public static int _countStartedKicks = 0;

    private readonly Timer _timer;

    public DelayedMethod(Action method) : this(method, 100, -1) { }

    public DelayedMethod(Action action, int millisecondDelay, int allowedConsecutiveDelays = -1) : this(action, TimeSpan.FromMilliseconds(Math.Max(1, millisecondDelay)), allowedConsecutiveDelays) { }

    public DelayedMethod(Action method, TimeSpan delay, int allowedConsecutiveDelays = -1)
    {
      if (delay.TotalMilliseconds < 1d)
        delay = TimeSpan.FromMilliseconds(1d);

      Delay = delay;
      // A non-positive count means practically unlimited postponement (two days). Otherwise, for
      // example, a 100 ms delay with 5 allowed delays gives a 500 ms limit.
      if (allowedConsecutiveDelays <= 0)
        MaximumDelay = TimeSpan.FromDays(2d);
      else
        MaximumDelay = TimeSpan.FromTicks(delay.Ticks * allowedConsecutiveDelays.Clip(1, 10000));

      Method = method ?? throw new ArgumentNullException(nameof(method));

      // The countdown starts at construction, so Ticking is already true before any Kick.
      _timeStart = DateTime.UtcNow.Ticks;
      _timeDelay = _timeStart + delay.Ticks;
      _timeLimit = _timeStart + MaximumDelay.Ticks;

      _timer = new Timer(Tick, null, delay, delay);
    }

    public TimeSpan Delay { get; }

    public TimeSpan MaximumDelay { get; }

    public Action Method { get; }

    private long _timeStart;

    private long _timeDelay;

    private long _timeLimit;

    public bool Ticking => _timeStart != 0L;

    public void Kick()
    {
      long now = DateTime.UtcNow.Ticks;

      if (Ticking)
      {
        // Only kicks arriving within one Delay of the deadline extend it. Example with Delay 100:
        // the deadline is 100, a kick at 30 moves it to 200, and a kick at 50 is then ignored
        // because 50 is not past 100.
        if (now > _timeDelay - Delay.Ticks)
        {
          _timeDelay += Delay.Ticks;
          _countDelayedKicks++;
        }
        else
        {
          _countIgnoredKicks++;
        }

        return;
      }

      _timeStart = now;
      _timeDelay = now + Delay.Ticks;
      _timeLimit = now + MaximumDelay.Ticks;
      _timer.Change(Delay, Delay);

      _countStartedKicks++;
    }

    public void Stop()
    {
      _timeStart = 0L;
      _timeDelay = 0L;
      _timeLimit = 0L;

      // Infinite due time and period park the timer until the next starting Kick re-arms it.
      _timer.Change(-1, -1);
    }

    private void Tick(object _)
    {
      if (_timeStart == 0L)
        return;

      long now = DateTime.UtcNow.Ticks;

      if (now >= _timeLimit)
      {
        Stop();
        // Invoke marshals to the UI thread. Without an Application instance the method is skipped,
        // but the countdown is still stopped.
        Application.Instance?.Invoke(Method);
        return;
      }

      if (now >= _timeDelay)
      {
        Stop();
        Application.Instance?.Invoke(Method);
      }
    }
  }
}
