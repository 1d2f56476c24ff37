/*
 * Turns elapsed wall-clock milliseconds into an interpolated value. A TweenStopWatch starts its
 * Stopwatch when it is constructed, Tween1F_Once passes the clamped elapsed time to a
 * TweenFunction, and LinearRange moves a float from min to max over the duration.
 */
using System;
using System.Diagnostics;

namespace RhinoGreet.Layers
{
  public abstract class TweenStopWatch<T>
  {
    protected readonly Stopwatch m_watch;

    public abstract T NextStep();
    public abstract bool HasSteps { get; }

    protected TweenStopWatch()
    {
      m_watch = Stopwatch.StartNew();
    }

    protected ulong GetElapsed()
    {
      return Convert.ToUInt64(m_watch.ElapsedMilliseconds);
    }
  }

  public abstract class Tween1F_Once<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
  {
    protected F m_func;

    public override bool HasSteps => GetElapsed() <= m_func.Supremum;

    protected Tween1F_Once(F function)
    {
      m_func = function;
    }

    public override T NextStep()
    {
      ulong elapsed = GetElapsed();
      // Past the duration, the elapsed time is pinned to Supremum and the watch is stopped, so
      // later calls keep returning the final value.
      if (elapsed > m_func.Supremum)
      {
        elapsed = m_func.Supremum;
        m_watch.Stop();
      }

      return m_func.Compute(elapsed);
    }
  }

  public abstract class TweenFunction<T>
  {
    protected ulong m_duration;
    protected T m_min;
    protected T m_max;

    public ulong Supremum => m_duration;

    protected TweenFunction(ulong duration, T min, T max)
    {
      m_duration = duration;
      m_min = min;
      m_max = max;
    }

    public abstract T Compute(ulong delta);
  }

  public class LinearRange : TweenFunction<float>
  {
    protected readonly float m_slope;

    public LinearRange(ulong duration, float min, float max)
    : base(duration, min, max)
    {
      // For example, duration 200, min 0 and max 1 give a slope of 0.005, so Compute(100) returns
      // 0.5 and Compute(300) clamps to 1.
      m_slope = (max - min) / Convert.ToSingle(m_duration);
    }

    public override float Compute(ulong delta)
    {
      delta = delta > m_duration
        ? m_duration : delta;
      return m_min + (m_slope * delta);
    }
  }
}
