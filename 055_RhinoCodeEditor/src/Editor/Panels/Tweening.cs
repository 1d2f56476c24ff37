// System
// Package
using Rhino.Runtime.Code.Editor.UI;
// Rhino
// Eto

namespace RhinoCodeEditor.Editor.Panels
{
    /// <summary>
    /// Produces a 0 to 1 ramp over a duration, which the Loop and Pong tweens wrap. With direction
    /// +1, m_min is 1 so Compute returns rising values, e.g. duration 100 at delta 50 gives 0.5.
    /// Otherwise Compute returns m_max - dv, a falling ramp.
    /// </summary>
    internal sealed class Linear : TweenFunction<float>
    {
        private readonly float _slope;

        public Linear(ulong duration, int direction) : base(duration, direction, 1f)
        {
            _slope = 1f / Convert.ToSingle(m_duration);
        }

        public override float Compute(ulong delta)
        {
            delta = delta > m_duration ? m_duration : delta;
            var dv = _slope * (float)delta;
            return m_min > 0f ? dv : m_max - dv;
        }
    }

    internal sealed class Loop : Tween1F_Loop<float, Linear>
    {
        public Loop(ulong duration) : base(new Linear(duration, +1)) { }
    }

    internal sealed class Pong : Tween1F_Pong<float, Linear>
    {
        public Pong(ulong duration) : base(new Linear(duration, +1)) { }
    }
}
