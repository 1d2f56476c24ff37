// Stand-in for the host SDK: Rhino.UI.MouseState, the mouse over a view as viewport controls see it.
using System.Drawing;
using Rhino.Display;

namespace Rhino.UI
{
  public class MouseState
  {
    /// <summary>Hook for the host example: the mouse at a location in a view, with a button down or none.</summary>
    public MouseState(RhinoView view, PointF location, MouseButton button)
    {
      View = view;
      Location = location;
      Button = button;
    }

    public RhinoView View { get; }
    public PointF Location { get; }
    public MouseButton Button { get; }

    /// <summary>The line from the near to the far plane of the view under the mouse.</summary>
    public Rhino.Geometry.Line FrustumLine =>
      View.ActiveViewport.GetFrustumLine(Location.X, Location.Y, out var line) ? line : Rhino.Geometry.Line.Unset;

    /// <summary>The point is drawn within the pick radius of the mouse.</summary>
    public bool IsMouseOver(Rhino.Geometry.Point3d point) =>
      View.ActiveViewport.WorldToClient(point).DistanceTo(new Rhino.Geometry.Point2d(Location.X, Location.Y)) <= PickRadius;

    /// <summary>The curve is drawn within the pick radius of the mouse; t is the parameter of its point nearest the line of sight.</summary>
    public bool IsMouseOver(Rhino.Geometry.Curve curve, out double t)
    {
      t = double.NaN;
      var sight = FrustumLine;
      if (curve == null || !sight.IsValid || !curve.ClosestPoints(new Rhino.Geometry.LineCurve(sight), out var onCurve, out _))
        return false;
      return curve.ClosestPoint(onCurve, out t) && IsMouseOver(curve.PointAt(t));
    }

    /// <summary>How near the mouse, in pixels, a point or curve is under it.</summary>
    const double PickRadius = 5.0;
  }
}
