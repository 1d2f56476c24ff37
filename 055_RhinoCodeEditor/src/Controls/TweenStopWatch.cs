/*
 * Base for tweens driven by a stopwatch that starts at construction; subclasses read its time in
 * NextStep and report through HasSteps whether more steps follow.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Helper class for <see cref="TweenFunction{T}"/>.
    /// </summary>
    internal abstract class TweenStopWatch<T>
    {
        protected readonly Stopwatch m_watch;

        public abstract bool HasSteps { get; }

        protected TweenStopWatch()
        {
            m_watch = Stopwatch.StartNew();
        }

        public abstract T NextStep();
    }
}
