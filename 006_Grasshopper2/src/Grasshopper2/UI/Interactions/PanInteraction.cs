using System;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using MouseEventArgs = Eto.Forms.MouseEventArgs;
using Rhino.Runtime;

namespace Grasshopper2.UI.Interactions
{
  /// <summary>
  /// Represents an interactive method to pan.
  /// </summary>
  public class PanInteraction : IResponsive
  {
    /// <summary>
    /// WORKAROUND:
    /// Rhino 7 on macOS suppressed the cursor for some reason.
    /// On Windows it's working fine.
    /// This behavior is caused by DrawResponsive.cs in the Rhino SDK,
    /// so scenario specific code is needed here.
    /// </summary>
    public static bool UnsuppressOSXWarp = HostUtils.RunningOnOSX;
    /// <summary>
    /// Constructing the interaction snapshots the current projection, so the view can be restored
    /// later.
    /// </summary>
    public PanInteraction(IFlexControl control, MouseEventArgs e)
    {
      Responder = new PanResponsive(control, e);
    }

    public Responses Responder { get; }

    /// <summary>
    /// Re-enables cursor warping on macOS.
    /// </summary>
    private static class OsxCursorUtils
    {
      const string Lib = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";

      [DllImport(Lib, EntryPoint = "CGAssociateMouseAndMouseCursorPosition")]
      private static extern int CGAssociateMouseAndMouseCursorPosition(int connected);

      /// <summary>
      /// Any failure of the native call, such as a missing library, is swallowed, and panning goes
      /// on without the re-association.
      /// </summary>
      public static void CancelWarpSuppression()
      {
        if (HostUtils.RunningOnOSX)
        {
          try
          {
            CGAssociateMouseAndMouseCursorPosition(1);
          }
          catch {  }
        }
      }
    }

    sealed class PanResponsive : Responses
    {
      private readonly IFlexControl _control;
      private readonly Projection _projection;
      private readonly RectangleF _boundary;
      private const float ClickThreshold = 5f;

      /// <inheritdoc/>
      public override bool HadEffect => _hadEffect;
      private PointF _mouseDown;
      private bool _hadEffect;

      public PanResponsive(IFlexControl control, MouseEventArgs e) : base(CoordinateSystem.Control)
      {
        _control = control;
        _projection = control.Projection;
        _mouseDown = e.Location;
        // Computed once at mouse-down; crossing it triggers the cursor wrap.
        _boundary = control.ComputeWrappingBounds(e.Location);
      }

      

      public override Response MouseDrag(ResponseMouseArgs e)
      {
        if (!_control.AllowPan)
          return Response.Release;

        // Any movement at all, even below the click threshold, claims focus.
        if (e.ControlLocation != _mouseDown)
          HasFocus = true;

        if (!_boundary.Contains(e.ControlLocation, 0f))
        {
          // cursor position should be warped when outside the boundary.
          var projection = _projection.PerformPan(_mouseDown, e.ControlLocation);
          _control.Projection = projection;
          _hadEffect = true;


          float offsetX = 0f;
          if (e.ControlLocation.X < _boundary.Left)
          {
            offsetX += _boundary.Width;
          }
          else if (e.ControlLocation.X > _boundary.Right)
          {
            offsetX -= _boundary.Width;
          }
          float offsetY = 0f;
          if (e.ControlLocation.Y < _boundary.Top)
          {
            offsetY += _boundary.Height;
          }
          else if (e.ControlLocation.Y > _boundary.Bottom)
          {
            offsetY -= _boundary.Height;
          }
          // The anchor and the cursor move by the same width or height, so the pan stays
          // continuous after the jump. With a boundary 800 wide, leaving on the left moves both
          // 800 to the right.
          _mouseDown += new SizeF(offsetX, offsetY);
          Mouse.Position = new PointF(Mouse.Position.X + offsetX, Mouse.Position.Y + offsetY);
          if (UnsuppressOSXWarp)
          {
            OsxCursorUtils.CancelWarpSuppression();
          }
          return Response.Handled;
        }

        var newProjection = _projection.PerformPan(_mouseDown, e.ControlLocation);
        _control.Projection = newProjection;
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
        var location = e.ControlLocation;
        // if the user just clicked rather than dragged, then take the opportunity to prevent an unnecessary 
        // MouseEventArgs here.
        if (Math.Abs(location.X - _mouseDown.X) < ClickThreshold)
          if (Math.Abs(location.Y - _mouseDown.Y) < ClickThreshold)
          {
            _control.Projection = _projection;
            _hadEffect = false;
          }

        // MouseDown may get picked up by something else to begin a
        // different responder, so it must stop.
        return Response.Release;
      }

      public override Response KeyDown(KeyEventArgs e)
      {
        switch( e.Key )
        {
          // G releases the pan and keeps the current view; H restores the starting view before
          // releasing.
          case Keys.G:
            return Response.Release;

          case Keys.H:
            _control.Projection = _projection;
            return Response.Release;

          default:
            return Response.Ignored;
        }
      }
    }

  }
}
