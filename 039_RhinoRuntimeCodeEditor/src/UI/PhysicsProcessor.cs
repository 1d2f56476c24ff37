/*
 * Steps queued bodies on a background thread at a fixed interval. Move adds a body and starts the
 * loop. MoveLoop adds up elapsed timer time and runs TryMoveQueue once for each full interval.
 * Bodies whose HasMoves is false are dropped, and the loop stops once the queue is empty. All
 * queue access goes through m_lock, and m_physThread marks which loop thread currently owns the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Rhino.Runtime.Code.Editor.UI;

public abstract class PhysicsProcessor<TTimer> : Processor<IBody>
{
    protected readonly TTimer m_timer;
    protected readonly object m_lock = new();
    protected Thread m_physThread;
    protected volatile bool m_isMoving;

    protected abstract TimeSpan GetTimerElapsed();
    protected abstract void StartTimer();
    protected abstract void StopTimer();

    protected PhysicsProcessor(TTimer timer, int fps)
        : base(fps)
    {
        m_timer = timer;
        m_physThread = null;
    }

    public void Move(IBody body)
    {
        lock (m_lock)
        {
            // A body already queued is not added again, so each body gets exactly one step per
            // tick.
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
            // ToArray copies the queue first, so finished bodies can be removed during the loop.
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

    protected void RefreshLoop(IEnumerable<IBody> bodies)
    {
        RefreshLoop(bodies.Any());
    }

    protected void RefreshLoop(bool keepMoving)
    {
        if (keepMoving)
        {
            // A new thread is started only when no loop is flagged as running.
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
        // Exceptions from a body are swallowed, so one failing body cannot end the loop or block
        // the other bodies.
        try
        {
            body.NextMove();
        }
        catch
        {
            // NOTE: Occasionally exceptions can slip past.
        }
    }

    protected void MoveLoop()
    {
        StartTimer();

        var time1 = GetTimerElapsed().TotalSeconds;
        var carry = 0d;
        // The loop ends when the moving flag clears or when m_physThread no longer points at this
        // thread.
        while (m_isMoving && m_physThread == Thread.CurrentThread)
        {
            var time2 = GetTimerElapsed().TotalSeconds;
            var delta = time2 - time1;
            time1 = time2;
            carry += delta;
            // For example, with m_interval 0.02 and 0.05 s elapsed, the queue steps twice and 0.01
            // s carries into the next pass.
            for (; carry >= m_interval; carry -= m_interval)
            {
                lock (m_lock)
                {
                    // A newer movement thread owns the queue once this one has been replaced.
                    if (m_physThread != Thread.CurrentThread)
                    {
                        break;
                    }
                    TryMoveQueue();
                }
            }
            // Sleep(0) yields the processor to other ready threads between passes.
            Thread.Sleep(0);
        }
    }

    protected void BeginMoving()
    {
        m_isMoving = true;
        m_physThread = new Thread(MoveLoop);
        m_physThread.IsBackground = true;
        m_physThread.Start();
    }

    protected void StopMoving()
    {
        m_isMoving = false;
        // Join is skipped on the loop thread itself. TryMoveQueue can stop the loop from inside
        // MoveLoop, and a thread waiting on itself would never return.
        if (m_physThread != null && m_physThread != Thread.CurrentThread)
        {
            m_physThread.Join();
        }
    }
}
