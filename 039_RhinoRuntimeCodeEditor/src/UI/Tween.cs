/*
 * Produces animated values over time. Each tween reads milliseconds from a stopwatch started at
 * construction and maps them through a tween function. The one-shot tween runs once and holds its
 * end value, the loop starts again from the start, and the pong tweens change direction, either by
 * reversing one function or by switching between two. Tween functions clamp elapsed time to their
 * duration and map it linearly, across a range, or along a power curve.
 */
using System;
using System.Diagnostics;

namespace Rhino.Runtime.Code.Editor.UI
{
    public abstract class TweenStopWatch<T>
    {
        protected readonly Stopwatch m_watch;

        public abstract bool HasSteps { get; }

        protected TweenStopWatch()
        {
            m_watch = Stopwatch.StartNew();
        }

        public abstract T NextStep();

        protected ulong GetElapsed() => Convert.ToUInt64(m_watch.ElapsedMilliseconds);
    }
    public abstract class Tween1F_Once<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        /// <summary>
        /// True until the elapsed time passes the duration. Once NextStep stops the watch past that
        /// point, it stays false.
        /// </summary>
        public override bool HasSteps => GetElapsed() <= m_func.Supremum;

        protected Tween1F_Once(F function)
        {
            m_func = function;
        }
        /// <summary>
        /// Past the duration, the time is clamped and the watch stopped, so later calls keep
        /// returning the end value.
        /// </summary>
        public override T NextStep()
        {
            var delta = GetElapsed();
            if (delta > m_func.Supremum)
            {
                delta = m_func.Supremum;
                m_watch.Stop();
            }
            return m_func.Compute(delta);
        }
    }
    public abstract class Tween1F_Loop<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        public override bool HasSteps => true;

        protected Tween1F_Loop(F function)
        {
            m_func = function;
        }
        public override T NextStep()
        {
            var delta = GetElapsed();
            // The step that overruns returns the end value and restarts the watch, so the next
            // step begins near the start value. OnLooped fires once per cycle.
            if (delta > m_func.Supremum)
            {
                delta = m_func.Supremum;
                m_watch.Restart();
                OnLooped();
            }
            return m_func.Compute(delta);
        }
        protected virtual void OnLooped() { }
    }
    public abstract class Tween1F_Pong<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        public override bool HasSteps => true;
        protected bool m_ping = true;

        public Tween1F_Pong(F func)
        {
            m_func = func;
        }

        /// <summary>
        /// At each flip, time resets to 0 and the direction toggles. The pong half evaluates at the
        /// duration minus elapsed time, so flipping into pong returns the end value and the curve
        /// runs back toward the start without a jump.
        /// </summary>
        public override T NextStep()
        {
            var delta = GetElapsed();
            if (delta > m_func.Supremum)
            {
                delta = 0u;
                m_ping = !m_ping;
                m_watch.Restart();
                if (m_ping) { OnPinged(); }
                else { OnPonged(); }
            }
            return m_func.Compute(m_ping ? delta : m_func.Supremum - delta);
        }

        protected virtual void OnPinged() { }
        protected virtual void OnPonged() { }
    }
    public abstract class Tween2F_Pong<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_funcPing;
        protected F m_funcPong;

        public override bool HasSteps => true;
        protected bool m_ping = true;

        public Tween2F_Pong(F funcPing, F funcPong)
        {
            m_funcPing = funcPing;
            m_funcPong = funcPong;
        }

        public override T NextStep()
        {
            // The function is chosen before the overrun check, so the step that flips direction
            // evaluates the outgoing function at time 0.
            var func = (TweenFunction<T>)(m_ping ? m_funcPing : m_funcPong);
            var delta = GetElapsed();
            if (delta > func.Supremum)
            {
                delta = 0u;
                m_ping = !m_ping;
                m_watch.Restart();
                if (m_ping) { OnPinged(); }
                else { OnPonged(); }
            }
            return func.Compute(delta);
        }

        protected virtual void OnPinged() { }
        protected virtual void OnPonged() { }
    }

    public abstract class TweenFunction<T>
    {
        protected UInt64 m_duration;
        protected T m_min;
        protected T m_max;

        public UInt64 Supremum => m_duration;

        protected TweenFunction(UInt64 duration, T min, T max)
        {
            m_duration = duration;
            m_min = min;
            m_max = max;
        }

        public abstract T Compute(UInt64 delta);
    }
    public class Linear : TweenFunction<Single>
    {
        protected readonly Single m_slope;

        /// <summary>
        /// The direction becomes the minimum and 1 the maximum; Compute uses only whether that
        /// minimum is above zero.
        /// </summary>
        public Linear(UInt64 duration, int direction) : base(duration, direction, 1f)
        {
            m_slope = 1f / Convert.ToSingle(m_duration);
        }

        /// <summary>
        /// Rises from 0 to 1 when the direction is positive, otherwise falls from 1 to 0. With a
        /// 200 ms duration, 50 ms gives 0.25 rising or 0.75 falling.
        /// </summary>
        public override Single Compute(UInt64 delta)
        {
            delta = delta > m_duration ? m_duration : delta;
            var frac = m_slope * delta;
            return m_min > 0 ? frac : m_max - frac;
        }
    }
    public class LinearRange : TweenFunction<Single>
    {
        protected readonly Single m_slope;

        public LinearRange(UInt64 duration, Single min, Single max) : base(duration, min, max)
        {
            m_slope = (max - min) / Convert.ToSingle(m_duration);
        }

        /// <summary>
        /// Example: 100 ms from 10 to 30 gives a slope of 0.2 per ms, so 25 ms returns 15.
        /// </summary>
        public override Single Compute(UInt64 delta)
        {
            delta = delta > m_duration ? m_duration : delta;
            return m_min + (m_slope * delta);
        }
    }
    public class Ease : TweenFunction<Single>
    {
        protected readonly int m_power;
        protected readonly bool m_easeOut;

        public Ease(int power, bool easeOut, UInt64 duration, Single min, Single max) : base(duration, min, max)
        {
            m_power = power;
            m_easeOut = easeOut;
        }

        /// <summary>
        /// t is elapsed time over duration. Easing in returns t to the power, times the range, plus
        /// min; easing out uses one minus (1 minus t) to the power. With power 2 at t = 0.5 over 0
        /// to 1, that is 0.25 in and 0.75 out.
        /// </summary>
        public override Single Compute(UInt64 delta)
        {
            delta = delta > m_duration ? m_duration : delta;
            double value;
            if (m_easeOut)
            {
                value = (1 - Math.Pow(1 - (delta) / (m_duration * 1f), m_power)) * (m_max - m_min) + m_min;
            }
            else
            {
                value = ((Math.Pow((delta) / (m_duration * 1f), m_power)) * (m_max - m_min)) + m_min;
            }
            return Convert.ToSingle(value);
        }
    }

    /// <summary>
    /// A repeating ramp from 0 to 1 over the duration.
    /// </summary>
    public class Loop : Tween1F_Loop<Single, Linear>
    {
        public Loop(UInt64 duration) : base(new Linear(duration, 1)) { }
    }
    /// <summary>
    /// Rises from 0 to 1 and falls back over equal durations, again and again.
    /// </summary>
    public class Pong : Tween1F_Pong<Single, Linear>
    {
        public Pong(UInt64 duration) : base(new Linear(duration, 1)) { }
    }
}
