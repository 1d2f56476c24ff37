using Grasshopper2.UI.Canvas;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;
using Eto.Forms;
using Point2d = Rhino.Geometry.Point2d;
using Grasshopper2.Data;

namespace Grasshopper2.Parameters
{
  public sealed class DragRay
  {
    public DragRay(RhinoViewport viewport, Line ray, DragPickingMode pickMode)
    {
      Ray = ray;
      CPlane = viewport.ConstructionPlane();
      PickMode = pickMode;
      MaximumParameter = double.PositiveInfinity;

      //Extract the projection so we can always deal with pixel distances regardless of viewport orientation.
      Projection = viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
      // The projection onto world XY flattens the screen depth, so distances are measured in
      // screen pixels only.
      Projection = Transform.PlanarProjection(Plane.WorldXY) * Projection;

      //Cache the size of the display pickers
      var clientOnScreen = viewport.ClientToScreen(Point2d.Origin);
      float pixelSize = Screen.FromPoint(new global::Eto.Drawing.PointF((float)clientOnScreen.X, (float)clientOnScreen.Y)).LogicalPixelSize;
      // The pick radii scale with the screen's logical pixel size. For example, at 1.5 the curve
      // radius is 6 and the point radius is 9.
      CurveRadius = pixelSize * 4;
      PointRadius = pixelSize * 6;
    }

    public Line Ray { get; }

    public Plane CPlane { get; }

    /// <summary>
    /// The upper limit of grip search space - any AddHit parameter values will be clipped to this value.
    /// </summary>
    public double MaximumParameter { get; private set; }

    internal bool UpdateMaximum(double maximum)
    {
      double old = MaximumParameter;
      // The maximum can only shrink. The return value says whether this call lowered it.
      MaximumParameter = Math.Min(MaximumParameter, maximum);
      return MaximumParameter != old;
    }

    public DragHit CreateHitAt(IDragAware obj, Point3d pointOnShape, Site site, PointKind scale = PointKind.None)
    {
      double parameter = Ray.ClosestParameter(pointOnShape);
      var point = Ray.PointAt(parameter);
      // Separation is measured in screen pixels, not world units.
      DragHit result = new DragHit(obj, site, null, parameter, point, pointOnShape, PixelDistance(pointOnShape, point));
      result.AddPoints(scale, pointOnShape);
      return result;
    }

    public DragPickingMode PickMode { get; }

    /// <summary>
    /// Extracts the pixel distance between two points where one point if projected regardless of orientation to the other plane.
    /// </summary>
    /// <param name="a">The first point.</param>
    /// <param name="b">The second point.</param>
    /// <returns>The projected pixel distance.</returns>
    public double PixelDistance(Point3d a, Point3d b)
    {
      var xA = a; xA.Transform(Projection);
      var xB = b; xB.Transform(Projection);
      return xA.DistanceTo(xB);
    }

    public Transform Projection { get; }

    public double CurveRadius { get; set; }
    public double PointRadius { get; set; }
  }
}
