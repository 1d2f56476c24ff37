/*
 * Plays one tween function once: HasSteps stays true until the elapsed time exceeds the duration.
 */
using System;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
    internal abstract class Tween1F_Once<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
    {
        protected F m_func;

        public override bool HasSteps => Convert.ToUInt64(m_watch.ElapsedMilliseconds) <= m_func.Supremum;

        protected Tween1F_Once(F function)
        {
            m_func = function;
        }

        public override T NextStep()
        {
            var elapsed = Convert.ToUInt64(m_watch.ElapsedMilliseconds);
            if (elapsed > m_func.Supremum)
            {
                elapsed = m_func.Supremum;
                // Stopping freezes the elapsed time above the duration, so HasSteps turns false
                // and later calls keep returning Compute(duration).
                m_watch.Stop();
            }

            return m_func.Compute(elapsed);
        }
    }
}
