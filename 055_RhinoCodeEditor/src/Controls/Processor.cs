/*
 * Base for processors driven at a frame rate: it holds a timer, a queue of targets and the time
 * per frame in seconds.
 */
using System.Collections.Generic;

namespace RhinoCodeEditor.Controls
{
    internal abstract class Processor<TTimer, TTarget>
    {
        protected readonly TTimer m_timer;
        protected readonly int m_fps;
        protected readonly double m_interval;

        protected readonly List<TTarget> m_queue = new();

        protected Processor(TTimer timer, int fps)
        {
            m_timer = timer;
            m_fps = fps;
            // e.g. 60 fps gives 1/60 ≈ 0.0167 s, and zero fps would give infinity.
            m_interval = 1.0 / m_fps;
        }
    }
}
