using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace RhinoCodeEditor.Controls
{
    internal class PhysicsProcessor : Processor<Stopwatch, IBody>
    {
        /// <summary>
        /// A shared instance moves bodies on a background thread at a fixed 60 steps per second.
        /// </summary>
        public static PhysicsProcessor Instance { get; } = new PhysicsProcessor(fps: 60);

        protected Thread? m_physThread;
        protected volatile bool m_isMoving; // flag for whether we should be running
        protected readonly object m_lock = new(); // to protect access to the queue

        protected PhysicsProcessor(int fps) : base(new Stopwatch(), fps) { }

        /// <summary>
        /// Begins the <see cref="IBody.NextMove"/> movement on the given body's positions.
        /// <para>
        /// You need to use this method when you have a target for that body and is
        /// moving towards it. More specifically, you should call this from the interaction
        /// creating the target and only if the body isn't the target of another interaction too.
        /// </para>
        /// </summary>
        public void Move(IBody body)
        {
            lock (m_lock)
            {
                if (!m_queue.Contains(body))
                {
                    m_queue.Add(body);
                    // Runs under the lock, so the loop start and the queue change are seen
                    // together.
                    RefreshLoop(m_queue);
                }
            }
        }

        protected void TryMoveQueue()
        {
            lock (m_lock)
            {
                foreach (var item in m_queue.ToArray())
                {
                    TryMove(item);

                    // Bodies leave the queue once they have no moves left. When the queue empties,
                    // the loop is stopped.
                    if (!item.HasMoves)
                        m_queue.Remove(item);
                }

                RefreshLoop(m_queue);
            }
        }

        protected void RefreshLoop(IEnumerable<IBody> bodies) => RefreshLoop(bodies.Any());
        /// <summary>
        /// Stopping from inside the loop thread skips the Join, because that thread cannot wait on
        /// itself.
        /// </summary>
        protected void RefreshLoop(bool keepMoving)
        {
            if (keepMoving)
            {
                if (!m_isMoving)
                    BeginMoving();
            }
            else StopMoving();
        }

        protected static void TryMove(IBody body)
        {
            try { body.NextMove(); }
            catch { }
        }

        protected void MoveLoop()
        {
            m_timer.Start();

            double lastTime = m_timer.Elapsed.TotalSeconds;
            double accumulator = 0.0;

            // A fixed-step accumulator. With a 1/60 s interval, a 50 ms gap runs three steps and
            // carries the remaining 0.0167 s forward.
            while (m_isMoving && m_physThread == Thread.CurrentThread)
            {
                double now = m_timer.Elapsed.TotalSeconds;
                double frameTime = now - lastTime;
                lastTime = now;

                accumulator += frameTime;

                //Note: Costs huge CPU, if move interval is less than our movement to execution speed
                while (accumulator >= m_interval)
                {
                    lock (m_lock)
                    {
                        // A newer movement thread owns the queue once this one has been replaced.
                        if (m_physThread != Thread.CurrentThread) { return; }
                        TryMoveQueue();
                    }
                    accumulator -= m_interval;
                }

                //Cooperative scheduling: give other threads a chance
                Thread.Sleep(0);
            }
        }

        protected void BeginMoving()
        {
            m_isMoving = true;
            m_physThread = new Thread(MoveLoop)
            {
                IsBackground = true,
            };
            m_physThread.Start();
        }
        protected void StopMoving()
        {
            m_isMoving = false;
            // Waiting on the loop thread prevents two loops from running when movement is
            // restarted.
            if (m_physThread is not null && m_physThread != Thread.CurrentThread)
                m_physThread.Join(); // wait for the loop to exit cleanly
        }
    }
}
