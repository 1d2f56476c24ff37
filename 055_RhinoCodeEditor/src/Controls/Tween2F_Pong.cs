/*
 * Alternates between two tween functions, each run forward from zero: when the current one's
 * duration passes, it switches to the other and restarts the watch.
 */
using System;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
    internal abstract class Tween2F_Pong<T, F> : TweenStopWatch<T> where F : TweenFunction<T>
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
            // The function is picked before the check, so the switching step still uses the
            // finished function, with a delta of 0.
            var func = m_ping ? m_funcPing : m_funcPong;
            var elapsed = Convert.ToUInt64(m_watch.ElapsedMilliseconds);
            if (elapsed > func.Supremum)
            {
                elapsed = 0;
                m_ping = !m_ping;
                m_watch.Restart();
            }

            return func.Compute(delta: elapsed);
        }
    }
}
