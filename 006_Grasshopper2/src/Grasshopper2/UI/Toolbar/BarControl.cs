/*
 * A drawable Eto control hosts a Bar. It registers itself as the bar's Host, and whenever the bar
 * raises Invalidated it matches the bar's height and repaints. Mouse, key and text input are
 * forwarded to Bar.Responder, and painting lays the bar out to the control's size before rendering
 * it. Moving the mouse with no buttons held arms a repeating dwell timer whose callback asks the
 * bar for a tooltip at the last hover point; pressing a button or leaving the control cancels that
 * timer. Losing focus clears key selection and text-field focus.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using System;

namespace Grasshopper2.UI.Toolbar
{
  public class BarControl : Drawable
  {
    /// <summary>
    /// Created on the first buttonless move, then set back to null when a button is held or the
    /// mouse leaves, so the next hover builds a fresh timer.
    /// </summary>
    private DelayedMethod _dwell;

    /// <summary>
    /// Last buttonless mouse location handed to ShowTooltipAt; both coordinates are NaN while no
    /// hover is active.
    /// </summary>
    private PointF _dwellPoint;

    public BarControl(Bar bar)
    {
      Height = bar.Height;
      Width = bar.MinimumWidth;
      BackgroundColor = OsColours.WindowBackground;
      Bar = bar ?? throw new ArgumentNullException(nameof(bar));

      Bar.Host = this;
      Bar.Invalidated += (_, __) =>
      {
        if (Bar.Height != Height)
        {
          Height = Bar.Height;
        }
        Invalidate();
      };

      CanFocus = true;
      Paint += DrawHandler;
      MouseMove += MouseMoveHandler;
      MouseDown += MouseDownHandler;
      MouseUp += MouseUpHandler;
      MouseDoubleClick += MouseDoubleClickHandler;
      MouseLeave += MouseLeaveHandler;
      KeyDown += KeyDownHandler;
      KeyUp += KeyUpHandler;
      TextInput += TextInputHandler;
      EnabledChanged += (sender, e) =>
      {
        Bar.Enabled = Enabled;
        Invalidate();
      };
      LostFocus += LostFocusHandler;

      // The close request is honoured only when the host window is a borderless form; a bar in any
      // other window ignores it.
      bar.CloseRequested += (_, __) =>
      {
        if (ParentWindow is Form form && form.WindowStyle == WindowStyle.None)
        {
          form.Close();
        }
      };
    }

    public Bar Bar { get; }

    private void MouseMoveHandler(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None)
      {
        _dwellPoint = e.Location;
        if (_dwell is null)
        {
          _dwell = new DelayedMethod(MouseDwellHandler, FlexControl.DefaultDwellDelay, int.MaxValue, true);
        }
        else
        {
          // Later buttonless moves call Kick on the existing timer instead of creating another
          // one.
          _dwell.Kick();
        }
      }
      else
      {
        _dwellPoint = new PointF(float.NaN, float.NaN);
        _dwell?.Stop();
        _dwell = null;
      }

      var args = new ResponseMouseArgs(e, this);
      if (e.Buttons != MouseButtons.None)
      {
        Bar.Responder.MouseDrag(args);
      }
      else
      {
        Bar.Responder.MouseOver(args);
      }
    }

    private void MouseDownHandler(object? sender, MouseEventArgs e)
    {
      // Taking focus on press lets later KeyDown, KeyUp and TextInput events reach the responder.
      Focus();
      Bar.Responder.MouseDown(new ResponseMouseArgs(e, this));
    }

    private void MouseUpHandler(object? sender, MouseEventArgs e)
    {
      Bar.Responder.MouseUp(new ResponseMouseArgs(e, this));
    }

    private void MouseDoubleClickHandler(object? sender, MouseEventArgs e)
    {
      Focus();
      Bar.Responder.MouseDoubleClick(new ResponseMouseArgs(e, this));
    }

    private void MouseLeaveHandler(object? sender, MouseEventArgs e)
    {
      _dwellPoint = new PointF(float.NaN, float.NaN);
      _dwell?.Stop();
      _dwell = null;

      Bar.Responder.MouseLeave();
    }

    private void KeyDownHandler(object? sender, KeyEventArgs e) => Bar.Responder.KeyDown(e);
    private void KeyUpHandler(object? sender, KeyEventArgs e) => Bar.Responder.KeyUp(e);
    private void TextInputHandler(object? sender, TextInputEventArgs e) => Bar.Responder.TextInput(e);

    private void MouseDwellHandler()
    {
      if (!Enabled) return;

      Bar.ShowTooltipAt(_dwellPoint);
    }

    private void DrawHandler(object? sender, PaintEventArgs e)
    {
      var bar = Bar;
      if (bar.Height != Height)
      {
        Height = bar.Height;
        bar.Layout(); // Because the bounds may well have changed after the above.
      }

      // Bounds are one pixel smaller than the control, so a 2x24 control yields width 1 and
      // painting stops at the next check.
      var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
      if (bounds.Width <= 1 || bounds.Height <= 1) return;
      bar.Bounds = bounds;
      bar.Layout();

      var context = Context.CreateFromGraphics(e.Graphics, BackgroundColor);
      bar.Render(context);

      // The render pass can ask for another frame, which queues a further paint.
      if (context.RedrawRequired)
      {
        Invalidate();
      }
    }

    private void LostFocusHandler(object? sender, EventArgs e)
    {
      // Without focus no item stays key-selected, and any focused TextField keeps its hover state
      // but loses focus; the control repaints only if such a field existed.
      Bar.SetKeySelected(null);
      var redraw = false;
      foreach (var item in Bar.Elements)
      {
        if (item is TextField && item.Focus)
        {
          redraw = true;
          item.SetHoverFocus(item.Hover, false);
        }
      }
      if (redraw)
      {
        Invalidate();
      }
    }
  }
}
