/*
 * Loops one tween function over its duration: each step computes from the stopwatch time. Once
 * that time passes the duration, the step is clamped to the end and the watch restarts.
 */
using System;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
    internal abstract class Tween1F_Loop<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        public override bool HasSteps => true;

        protected Tween1F_Loop(F function)
        {
            m_func = function;
        }

        public override T NextStep()
        {
            var elapsed = Convert.ToUInt64(m_watch.ElapsedMilliseconds);
            // e.g. duration 500 with 520 ms elapsed yields Compute(500) and restarts the watch.
            if (elapsed > m_func.Supremum)
            {
                elapsed = m_func.Supremum;
                m_watch.Restart();
            }

            return m_func.Compute(delta: elapsed);
        }
    }
}
