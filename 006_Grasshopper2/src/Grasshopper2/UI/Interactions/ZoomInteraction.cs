/*
 * Zooms the view by mouse drag: the responder saves the control's projection and mouse-down point,
 * and every drag rebuilds the projection from that saved state rather than adding to the last one.
 * When panning is allowed it uses a dolly zoom, otherwise a plain zoom, both limited by the
 * control's zoom range; a near-click on release or the H key puts back the saved projection.
 */
using Grasshopper2.UI.Flex;
using System;
using MouseEventArgs = Eto.Forms.MouseEventArgs;

namespace Grasshopper2.UI.Interactions
{
  /// <summary>
  /// Represents an interaction that changes the projection.
  /// </summary>
  public class ZoomInteraction : IResponsive
  {
    public ZoomInteraction(IFlexControl control, MouseEventArgs e)
    {
      Responder = new ZoomResponsive(control, e);
    }

    public Responses Responder { get; }

    sealed class ZoomResponsive : Responses
    {
      private readonly IFlexControl _control;
      /// <summary>
      /// The projection at mouse-down, which each drag, click check and H press returns to or
      /// builds from.
      /// </summary>
      private readonly Projection _projection;
      private readonly global::Eto.Drawing.PointF _mouseDown;
      private const float ClickThreshold = 5f;

      /// <inheritdoc/>
      public override bool HadEffect => _hadEffect;
      private bool _hadEffect;

      public ZoomResponsive(IFlexControl control, MouseEventArgs e) : base(CoordinateSystem.Control)
      {
        _control = control ?? throw new ArgumentNullException(nameof(control));

        _projection = control.Projection;
        _mouseDown = e.Location;
      }

      // ReSharper disable once UnusedParameter.Local
      public override Response MouseDrag(ResponseMouseArgs e)
      {
        if (!_control.AllowZoom)
          return Response.Release;

        // Focus is only taken once the pointer has left the exact mouse-down point.
        if (e.ControlLocation != _mouseDown)
          HasFocus = true;


        if (_control.AllowPan)
          _control.Projection = _projection.PerformDollyZoom(_mouseDown,
            e.ControlLocation, _control.MinimumZoom, _control.MaximumZoom);
        else
          _control.Projection = _projection.PerformZoom(_mouseDown,
            e.ControlLocation, _control.MinimumZoom, _control.MaximumZoom);

        _hadEffect = true;
        return Response.Handled;
      }

      // ReSharper disable once UnusedParameter.Local
      public override Response MouseDown(ResponseMouseArgs e)
      {
        return Response.Release;
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        // Example: down at (10,10), up at (14,7) gives offsets 4 and 3, both under 5, so it counts
        // as a click and the zoom is undone.
        var location = e.ControlLocation;
        // if the user just clicked rather than dragged, then take the opportunity to prevent an unnecessary 
        // MouseEventArgs here.
        if (Math.Abs(location.X - _mouseDown.X) < ClickThreshold)
          if (Math.Abs(location.Y - _mouseDown.Y) < ClickThreshold)
          {
            _control.Projection = _projection;
            _hadEffect = false;
          }

        return Response.Release;
      }

      public override Response KeyDown(global::Eto.Forms.KeyEventArgs e)
      {
        // Any key other than H returns Ignored and leaves the zoom running.
        if (e.Key == global::Eto.Forms.Keys.H)
        {
          _control.Projection = _projection;
          return Response.Release;
        }

        return Response.Ignored;
      }
    }
  }
}
