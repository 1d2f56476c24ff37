/*
 * Waits a set time after a hover at a point, then runs a callback on the UI thread, but only if
 * the screen mouse position is the same as when the record was made. The timer fires at most once
 * because its handler stops it, and Stop cancels it early.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;

namespace Grasshopper2.UI.Flex;

internal class MouseHoverRecord
{
  private readonly UITimer _timer;
  private readonly Action? _callback;
  
  public MouseHoverRecord(PointF point, TimeSpan wait, Action? callback)
  {
    Point = point;
    Start = DateTime.UtcNow;
    MouseAtStart = Mouse.Position;
    _callback = callback;

    _timer = new UITimer();
    _timer.Interval = wait.TotalSeconds;
    _timer.Elapsed += TimerElapsed;
    _timer.Start();
  }

  public PointF Point { get; }
  public DateTime Start { get; }
  private PointF MouseAtStart { get; }

  public void Stop()
  {
    _timer.Stop();
    _timer.Elapsed -= TimerElapsed;
  }

  private void TimerElapsed(object? sender, EventArgs e)
  {
    Stop();

    if (MouseAtStart != Mouse.Position)
      return;

    if (_callback is not null)
      RhinoApp.InvokeOnUiThread(_callback);
  }
}
