/*
 * Maps an elapsed time delta to a float between min and max, either at a constant rate or along a
 * power curve that eases in or out.
 */
using System;

namespace Rhino.Runtime.Code.Editor.UI
{
    public class LinearTween : TweenFunction<float>
    {
        protected readonly float m_slope;

        public LinearTween(ulong duration, float min, float max) : base(duration, min, max)
        {
            m_slope = (max - min) / Convert.ToSingle(m_duration);
        }

        public override float Compute(ulong delta)
        {
            // Clamping delta caps the result at max: with min 0, max 10 and duration 100, delta 50
            // gives 5 and any delta from 100 up gives 10.
            delta = delta > m_duration ? m_duration : delta;
            return m_min + m_slope * delta;
        }
    }

    public class EaseTween : TweenFunction<float>
    {
        protected readonly int m_power;
        protected readonly bool m_easeOut;

        public EaseTween(int power, bool easeOut, ulong duration, float min, float max) : base(duration, min, max)
        {
            m_power = power;
            m_easeOut = easeOut;
        }

        public override float Compute(ulong delta)
        {
            delta = delta > m_duration ? m_duration : delta;
            // With power 2 at half the duration, ease-in returns a quarter of the range above min
            // and ease-out returns three quarters.
            var val = m_easeOut ?
                (1.0 - Math.Pow((1.0f - ((float)delta / ((float)m_duration * 1.0f))), m_power)) * (m_max - m_min) + m_min :
                Math.Pow(((float)delta / ((float)m_duration * 1.0f)), m_power) * (m_max - m_min) + m_min;
            return Convert.ToSingle(val);
        }
    }
}
