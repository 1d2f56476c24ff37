/*
 * Base for a value curve between min and max over a duration; Compute maps an elapsed delta, in
 * the tweens' milliseconds, to a value.
 */
namespace RhinoCodeEditor.Controls
{
    internal abstract class TweenFunction<T>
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
}
