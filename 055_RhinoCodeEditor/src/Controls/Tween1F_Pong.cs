/*
 * Runs one tween function forward and then backward: each time the duration passes, the direction
 * flips and the watch restarts.
 */
using System;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
    internal abstract class Tween1F_Pong<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        public override bool HasSteps => true;

        protected bool m_ping = true;
        public Tween1F_Pong(F func)
        {
            m_func = func;
        }

        public override T NextStep()
        {
            var elapsed = Convert.ToUInt64(m_watch.ElapsedMilliseconds);
            if (elapsed > m_func.Supremum)
            {
                // Resetting to 0 makes the switching step compute the start of the new leg: 0
                // going forward, or the full duration going backward.
                elapsed = 0;
                m_ping = !m_ping;
                m_watch.Restart();
            }

            // Backward legs mirror the time, e.g. duration 400 and 100 ms into the backward leg
            // computes 300.
            return m_func.Compute(delta: m_ping ? elapsed : m_func.Supremum - elapsed);
        }
    }
}
