/*
 * Holds off actions until events go quiet. The timed debouncer restarts a one-shot timer on each
 * event and runs its action when the timer elapses. The async debouncer waits a fixed delay before
 * it runs an action and shows the wait through CanInvoke.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Rhino.Runtime.Code.Editor.UI
{
    public abstract class EventDebouncer : IDisposable
    {
        protected bool m_disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_disposed = true;
            }
        }
    }
    public class EventDebouncerByDelay : EventDebouncer
    {
        protected readonly Action m_action;
        protected readonly int m_delay;
        protected System.Timers.Timer m_timer;

        public EventDebouncerByDelay(Action action, int delay = 250)
        {
            m_action = action;
            m_delay = delay;
            m_timer = new System.Timers.Timer(m_delay) { AutoReset = false };
            m_timer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// Stopping and then starting restarts the countdown. With the default 250 ms, events at 0,
        /// 100 and 200 ms run the action once, near 450 ms. After disposal, events are ignored.
        /// </summary>
        public void OnEventOccured()
        {
            if (m_disposed)
            {
                return;
            }
            m_timer.Stop();
            m_timer.Start();
        }

        protected virtual void InvokeAction() => m_action();

        /// <summary>
        /// Runs on a thread-pool thread, since the timer has no synchronising object. Exceptions
        /// from the action are logged instead of escaping the timer.
        /// </summary>
        protected void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (m_disposed)
                {
                    return;
                }
                m_timer.Stop();
                m_action();
            }
            catch (Exception err)
            {
                RhinoCode.Logger.Error($"Error calling event debouncer action | {err}");
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
    public class EasyDebouncer
    {
        protected readonly int m_delay;
        protected bool m_busy;

        public bool CanInvoke => !m_busy;

        public EasyDebouncer(int delay = 250)
        {
            m_delay = delay;
        }

        /// <summary>
        /// Invoke does not check the busy flag itself. Callers read CanInvoke, which is false for
        /// the length of the delay, before they call it.
        /// </summary>
        public async Task Invoke(Func<Task> action)
        {
            m_busy = true;
            await Task.Delay(m_delay);
            m_busy = false;
            await action();
        }
    }
}
