/*
 * Records where and when a hover began, and runs a callback once after the wait unless Stop is
 * called first.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino;

namespace Grasshopper.UI.Flex
{
    internal class MouseHoverRecord
    {
        private readonly UITimer _timer;
        private readonly Action _callback;

        public MouseHoverRecord(PointF point, TimeSpan wait, Action callback)
        {
            Point = point;
            Start = DateTime.UtcNow;
            _callback = callback;

            _timer = new UITimer();
            _timer.Interval = wait.TotalSeconds;
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        public PointF Point { get; }
        public DateTime Start { get; }

        public void Stop()
        {
            _timer.Stop();
            _timer.Elapsed -= TimerElapsed;
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            // The timer is stopped and unhooked before the callback so that it fires only once.
            // The callback itself is run on the UI thread.
            _timer.Stop();
            _timer.Elapsed -= TimerElapsed;

            if (!(_callback is null))
                RhinoApp.InvokeOnUiThread(_callback);
        }
    }
}
