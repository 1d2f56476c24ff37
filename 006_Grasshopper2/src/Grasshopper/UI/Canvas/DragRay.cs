using System;

using Eto.Forms;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point3d;

using Grasshopper.Data;

namespace Grasshopper.UI.Canvas
{
  /// <summary>
  /// A drag picking ray describes a straight line along which objects may be picked.
  /// </summary>
  public sealed class DragRay
  {
    #region construction
    /// <summary>
    /// Constructs a new drag ray from a Rhino viewport.
    /// </summary>
    /// <param name="viewport">Viewport through which to view.</param>
    /// <param name="ray">Unit direction picking ray.</param>
    /// <param name="pickMode">Picking mode.</param>
    public DragRay(RhinoViewport viewport, Line ray, DragPickingMode pickMode)
    {
      Ray = ray;
      CPlane = viewport.ConstructionPlane();
      PickMode = pickMode;

      MaximumParameter = double.PositiveInfinity;

      // Projection from Three-space to World XY Plane
      Projection = viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
      // Flattening onto World XY drops the screen depth, so PixelDistance measures only on-screen
      // separation.
      Projection = Transform.PlanarProjection(Plane.WorldXY) * Projection;

      // Get screen DPI adapted pick radius
      var pos = viewport.ClientToScreen(Point2d.Origin);
      // The screen is looked up from the viewport's client origin, so pick radii follow that
      // monitor's pixel scale.
      var screen = Screen.FromPoint(new Eto.Drawing.PointF(pos.X, pos.Y));
      
      // Radii are in logical pixels; with a pixel size of 2, CurveRadius is 8 and PointRadius is
      // 12.
      CurveRadius = screen.LogicalPixelSize * 4f;
      PointRadius = screen.LogicalPixelSize * 6f;
    }
    #endregion

    #region properties
    /// <summary>
    /// The pick ray is given in world coordinates.
    /// </summary>
    public Line Ray { get; }

    /// <summary>
    /// The construction plane is given in world coordinates.
    /// </summary>
    public Plane CPlane { get; }

    /// <summary>
    /// Number of view pixels for curve geometry detection.
    /// </summary>
    public double CurveRadius { get; set; }

    /// <summary>
    /// Number of view pixels for point geometry detection.
    /// </summary>
    public double PointRadius { get; set; }
    #endregion

    #region geometry
    /// <summary>
    /// Gets the maximum parameter along the ray.
    /// </summary>
    public double MaximumParameter { get; private set; }

    /// <summary>
    /// Synchronously updates the maximum parameter along a ray.
    /// </summary>
    internal bool UpdateMaximum(double maximum)
    {
      double old = MaximumParameter;
      // The maximum only ever shrinks; the return value is true only if this call lowered it.
      MaximumParameter = Math.Min(MaximumParameter, maximum);

      return MaximumParameter != old;
    }
    #endregion

    #region pick
    /// <summary>
    /// Construct a drag hit at the closest point along <see cref="Ray"/> from <paramref name="pointOnShape"/>.
    /// </summary>
    public DragHit CreateHitAt(IDragAware obj, Point pointOnShape, Site site, object tag = null)
    {
      // The point is projected onto the infinite line; the parameter is not clamped to the ray's
      // segment or to MaximumParameter.
      double parameter = Ray.ClosestParameter(pointOnShape);
      var pointOnRay = Ray.PointAt(parameter);
      var separation = PixelDistance(pointOnShape, pointOnRay);

      return new DragHit(obj, site, tag, parameter, pointOnRay, pointOnShape, separation);
    }

    /// <summary>
    /// Picking mode enables us to track interactions.
    /// </summary>
    public DragPickingMode PickMode { get; }
    #endregion

    #region convenience
    /// <summary>
    /// Safe access to the projection.
    /// </summary>
    public Transform Projection { get; }

    /// <summary>
    /// Determines the screen-distance in pixels between points (a) and (b).
    /// This method uses <see cref="Projection"/>.
    /// </summary>
    public double PixelDistance(Point a, Point b)
    {
      // a and b are value-type copies, so transforming them here does not change the caller's
      // points.
      a.Transform(Projection);
      b.Transform(Projection);

      return a.DistanceTo(b);
    }
    #endregion
  }
}
