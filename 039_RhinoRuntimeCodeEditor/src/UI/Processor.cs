/*
 * Drives frame-by-frame work on queued targets. Pictures are queued without duplicates and
 * advanced on a timer supplied by subclasses. A picture leaves the queue when drawing throws or it
 * runs out of frames, and the timer stops once the queue is empty. Bodies go to one shared physics
 * processor, which runs a background thread that steps every queued body at a fixed interval and
 * ends when no body has moves left. A lock guards the body queue because callers add bodies while
 * the thread steps them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Rhino.Runtime.Code.Editor.UI
{
    public abstract class Processor<TTarget>
    {
        protected readonly List<TTarget> m_queue = new List<TTarget>();
    }

    public abstract class PictureProcessor : Processor<IPicture>
    {
        public void Draw(IPicture picture)
        {
            if (picture is null) { return; }
            if (!m_queue.Contains(picture))
            {
                m_queue.Add(picture);
                RefreshTimer(m_queue.Count > 0);
            }
        }
        /// <summary>
        /// Iterates a snapshot so that removal is safe during the loop. A picture whose NextFrame
        /// throws is dropped silently, the same as one with no frames left.
        /// </summary>
        protected void TryDrawQueue()
        {
            foreach (var picture in m_queue.ToArray())
            {
                if (!TryDraw(picture) || !picture.HasFrames)
                {
                    m_queue.Remove(picture);
                }
            }
            RefreshTimer(m_queue.Count > 0);
        }
        protected void RefreshTimer(bool keepDrawing)
        {
            if (keepDrawing)
            {
                if (!IsTimerStarted())
                {
                    StartTimer();
                }
            }
            else if (IsTimerStarted())
            {
                StopTimer();
            }
        }
        protected static bool TryDraw(IPicture picture)
        {
            try
            {
                picture.NextFrame();
                return true;
            }
            catch { }
            return false;
        }

        protected abstract bool IsTimerStarted();
        protected abstract void StartTimer();
        protected abstract void StopTimer();
    }

    public class PhysicsProcessor : Processor<IBody>
    {
        protected readonly Stopwatch m_timer;
        protected readonly double m_interval;
        protected Thread m_physThread;
        protected volatile bool m_isMoving;
        protected readonly object m_lock = new object();

        /// <summary>
        /// The interval is 0.00833... seconds expressed in milliseconds: about 8.33 ms, or 120
        /// steps per second.
        /// </summary>
        public static PhysicsProcessor Instance { get; } = new PhysicsProcessor(0.008333333333333333 * 1000d);

        protected PhysicsProcessor(double interval)
        {
            m_physThread = null;
            m_interval = interval;
            m_timer = new Stopwatch();
        }

        public void Move(IBody body)
        {
            if (body is null) { return; }
            lock (m_lock)
            {
                // A body already queued is not added twice. Adding one starts the loop thread if
                // it is not already moving.
                if (!m_queue.Contains(body))
                {
                    m_queue.Add(body);
                    RefreshLoop(m_queue);
                }
            }
        }
        protected void TryMoveQueue()
        {
            lock (m_lock)
            {
                foreach (var body in m_queue.ToArray())
                {
                    TryMove(body);
                    if (!body.HasMoves)
                    {
                        m_queue.Remove(body);
                    }
                }
                RefreshLoop(m_queue);
            }
        }
        protected void RefreshLoop(IEnumerable<IBody> bodies) => RefreshLoop(bodies.Any());
        /// <summary>
        /// Begins moving only when not already moving. Stopping is requested each time the queue is
        /// empty, which does nothing harmful when the loop is already stopped.
        /// </summary>
        protected void RefreshLoop(bool keepMoving)
        {
            if (keepMoving)
            {
                if (!m_isMoving)
                {
                    BeginMoving();
                }
            }
            else
            {
                StopMoving();
            }
        }

        protected static void TryMove(IBody body)
        {
            try
            {
                body.NextMove();
            }
            catch { }
        }

        /// <summary>
        /// Fixed-step loop: elapsed time builds up, and each whole interval runs one pass over the
        /// queue. With 8.33 ms steps, 20 ms since the last pass runs two passes and carries about
        /// 3.33 ms forward. The thread check makes an older loop exit once BeginMoving has started
        /// a newer thread. Thread.Sleep(0) yields without pausing for a set time.
        /// </summary>
        protected void MoveLoop()
        {
            StartTimer();
            var lastElapsed = GetTimerElapsed().TotalMilliseconds;
            var accumulator = 0d;
            while (m_isMoving && m_physThread == Thread.CurrentThread)
            {
                var elapsedTotal = GetTimerElapsed().TotalMilliseconds;
                var elapsedFrame = elapsedTotal - lastElapsed;
                lastElapsed = elapsedTotal;
                accumulator += elapsedFrame;
                while (accumulator >= m_interval)
                {
                    lock (m_lock)
                    {
                        // Checked again under the lock because another thread may have replaced
                        // m_physThread while this one waited.
                        if (m_physThread != Thread.CurrentThread) { return; }
                        TryMoveQueue();
                    }
                    accumulator -= m_interval;
                }
                Thread.Sleep(0);
            }
        }
        protected void BeginMoving()
        {
            m_isMoving = true;
            m_physThread = new Thread(MoveLoop) { IsBackground = true };
            m_physThread.Start();
        }
        /// <summary>
        /// When called from the loop thread itself, as TryMoveQueue does when the queue empties,
        /// this only clears the flag, and the loop ends at its next check. Joining there would make
        /// the thread wait on itself.
        /// </summary>
        protected void StopMoving()
        {
            m_isMoving = false;
            if (m_physThread != null && m_physThread != Thread.CurrentThread)
            {
                m_physThread.Join();
            }
        }
        protected TimeSpan GetTimerElapsed() => m_timer.Elapsed;
        protected void StartTimer() => m_timer.Start();
        protected void StopTimer() => m_timer.Stop();
    }
}
