/*
 * Zooms a control's projection by dragging from the press point. The result is always computed
 * from the projection captured at the press, so Escape can restore it. When the control also
 * allows panning, a dolly zoom is used, otherwise a plain zoom; both are given the control's
 * minimum and maximum zoom.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Extensions.Syntax;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Interactions;

public class ZoomInteraction : AbstractInteraction
{
  private readonly Projection _projection;
  private readonly PointF _mouseDown;

  public ZoomInteraction(IFlexControl control, MouseEventArgs e)
  : base("Navigation.Mouse.Zoom//Canvas zooming")
  {
    if (e is null) throw new ArgumentNullException(nameof(e));

    _projection = control.Projection;
    _mouseDown  = e.Location;
  }

  public override bool IsInterruptable => true;

  public override Response RespondToMouseMove(MouseEventArgs e)
  {
    if (!Control.AllowZoom)
      return Response.Release;

    // Focus is claimed only once the cursor has moved off the press point.
    if (e.Location != _mouseDown)
      HasFocus = true;

    if (Control.AllowPan)
      Control.Projection = _projection.PerformDollyZoom(_mouseDown, e.Location, Control.MinimumZoom, Control.MaximumZoom);
    else
      Control.Projection = _projection.PerformZoom(_mouseDown, e.Location, Control.MinimumZoom, Control.MaximumZoom);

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
