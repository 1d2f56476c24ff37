/*
 * Pans a control's projection while a mouse button is dragged, and restores the starting view on
 * Escape. The constructor captures the projection, the press point and a wrapping rectangle. Each
 * move event computes the pan from that captured state rather than adding up small steps. When the
 * cursor leaves the rectangle, it is jumped to the opposite side and the press point is shifted by
 * the same amount, so the drag carries on without a jump in the view.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Extensions.Syntax;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Interactions;

public class PanInteraction : AbstractInteraction
{
  /// <summary>
  /// Projection at press time; every pan is derived from it, and Escape puts it back.
  /// </summary>
  private readonly Projection _projection;
  private readonly RectangleF _mouseWrap;

  private PointF _mouseDown;

  public PanInteraction(IFlexControl control, MouseEventArgs e)
  : base("Navigation.Mouse.Pan//Pan the contents of a control")
  {
    if (control is null) throw new ArgumentNullException(nameof(control));
    if (e is null) throw new ArgumentNullException(nameof(e));

    _projection   = control.Projection;
    _mouseDown    = e.Location;
    _mouseWrap    = control.ComputeWrappingBounds(e.Location);
  }

  public override bool IsInterruptable => true;

  public override Response RespondToMouseMove(MouseEventArgs e)
  {
    if (!Control.AllowPan)
      return Response.Release;

    if (e.Buttons == MouseButtons.None)
      return Response.Release;

    // Focus is claimed only once the cursor has moved away from the press point.
    if (e.Location != _mouseDown)
      HasFocus = true;

    // Example: with a rectangle 800 wide, a cursor past the left edge gives dx = +800. Moving both
    // the cursor and _mouseDown right by 800 keeps their difference, and so the pan, unchanged.
    if (!_mouseWrap.Contains(e.Location, 0f))
    {
      float dx = 0, dy = 0;

      if (e.Location.X < _mouseWrap.Left)
        dx += _mouseWrap.Width;
      else if (e.Location.X > _mouseWrap.Right)
        dx -= _mouseWrap.Width;

      if (e.Location.Y < _mouseWrap.Top)
        dy += _mouseWrap.Height;
      else if (e.Location.Y > _mouseWrap.Bottom)
        dy -= _mouseWrap.Height;

      // Wrap cursor inside the mouse interaction shell.
      _mouseDown += new SizeF(dx, dy);
      Mouse.Position = new PointF(Mouse.Position.X + dx, Mouse.Position.Y + dy);

      // Just skip this event so we don't get a spurious "mouse-move".
      return Response.Handled;
    }

    var proj  = _projection.PerformPan(_mouseDown, e.Location);
    Control.Projection  = proj;
    return Response.Handled;
  }

  public override Response RespondToMouseDown(MouseEventArgs e) => Response.Release;
  public override Response RespondToMouseUp(MouseEventArgs e) => Response.Release;

  public override Response RespondToKeyDown(KeyEventArgs e)
  {
    if (e.Key is Keys.Escape)
    {
      Control.Projection = _projection;
      return Response.Release;
    }

    return base.RespondToKeyDown(e);
  }
}
