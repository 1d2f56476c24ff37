using System;
using System.Collections.Concurrent;
using System.Globalization;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Diagnostics;

using Rhino;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// A mouse dwell record identifies mouse dwell happening within a control at some specified point.
  /// Dwell is simply when the mouse does not move for long enough.
  /// Most controls treat this as a request to show some tooltip data, but it could also be a pop-up
  /// panel, or a rich data display of some sort.
  ///
  /// It is really a private implementation detail.
  /// </summary>
  internal class MouseDwellRecord
  {
    readonly UITimer _timer;
    readonly Action _callback;

    /// <param name="point">Point that was dwelled on.</param>
    /// <param name="wait">Time to wait before detecting mouse dwell.</param>
    /// <param name="callback">Action to invoke on the UI thread once dwell is confirmed.</param>
    public MouseDwellRecord(PointF point, TimeSpan wait, Action callback)
    {
      this.Point = point;
      this.Start = DateTime.UtcNow;
      this.MouseAtStart = Mouse.Position;

      this._callback = callback;

      // UITimer takes its interval in seconds, hence TotalSeconds rather than milliseconds.
      this._timer = new UITimer {Interval = wait.TotalSeconds};
      this._timer.Elapsed += this.TimerElapsed;
      this._timer.Start();
    }

    /// <summary>
    /// Gets the control-space point where mouse dwell was detected.
    /// </summary>
    public PointF Point { get; }

    /// <summary>
    /// Gets the time when mouse dwell was first detected.
    /// </summary>
    public DateTime Start { get; }

    /// <summary>
    /// Gets the screen-coordinates where the mouse was when dwell was first detected.
    /// </summary>
    private PointF MouseAtStart { get; }

    /// <summary>
    /// Stops the record.
    /// You should not use this parent record afterwards.
    /// </summary>
    public void Stop()
    {
      this._timer.Stop();
      this._timer.Elapsed -= this.TimerElapsed;
    }

    private void TimerElapsed(Object sender, EventArgs e)
    {
      // Stopping first makes the record one-shot: the timer never fires a second time for the same
      // dwell.
      this.Stop();

      //Check that the mouse is still in the same place

      if (this.MouseAtStart != Mouse.Position)
      {
        var len = this.MouseAtStart.Distance(Mouse.Position);

        // Only small drifts under three pixels are logged, since larger moves are plain mouse
        // motion rather than a near-miss dwell.
        if (len < 3.0f)
        {
          Logger.Add(Level.Event,
                     "Tooltip: dwell abandoned, the mouse drifted " +
                     len.ToString("F2", CultureInfo.InvariantCulture) +
                     " pixels.");
        }

        return;
      }

      //Invoke the desired function on the main thread
      if (this._callback != null)
        RhinoApp.InvokeOnUiThread(this._callback);
    }
  }
}
