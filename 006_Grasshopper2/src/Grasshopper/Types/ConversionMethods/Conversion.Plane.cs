/*
 * Turns numbers, angles, complex numbers, vectors, points, curves, primitives, surfaces and meshes
 * into a Rhino Plane, returning a Merit and setting a message through out parameters. Numeric
 * inputs set the elevation or Z rotation of a plane parallel to world XY. Primitives hand over
 * their own plane, sometimes re-centred. Freeform curves and surfaces are first asked for an exact
 * plane, then for one within a tolerance equal to their bounding-box diagonal. Polylines and
 * meshes go through plane fitting, whose three outcomes map to Zilch, Fair and Plausible; failures
 * set Plane.Unset with Zilch.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Numerics;

namespace Grasshopper.Types.ConversionMethods
{
  public class PlaneConversions : ConversionRepository
  {
    private static readonly string NumberMessage = FormatMessage("Number", "Plane", "The numeric value is transferred to XY plane elevation.");
    public static Merit Convert(int from, out Plane to, out string message)
    {
      return Convert((double)from, out to, out message);
    }

    public static Merit Convert(BigInteger from, out Plane to, out string message)
    {
      // A BigInteger beyond the double range casts to infinity and so ends as Zilch; large values
      // within range lose precision.
      return Convert((double)from, out to, out message);
    }

    public static Merit Convert(double from, out Plane to, out string message)
    {
      // Infinity and NaN have no elevation, so both return Plane.Unset with Zilch and the matching
      // warning.
      if (double.IsInfinity(from))
      {
        to = Plane.Unset;
        message = InfinityWarning();
        return Merit.Zilch;
      }

      if (double.IsNaN(from))
      {
        to = Plane.Unset;
        message = NaNWarning();
        return Merit.Zilch;
      }

      message = NumberMessage;
      // The value 3.5 gives a plane with origin (0,0,3.5) and world X and Y axes.
      to = new Plane(new Point3d(0, 0, from), Vector3d.XAxis, Vector3d.YAxis);
      return Merit.Plausible;
    }

    private static readonly string AngleMessage = FormatMessage("Angle", "Plane", "The angle value is transferred to rotation around Z of the XY plane.");
    private static readonly string ComplexMessage = FormatMessage("Complex", "Plane", "The complex coordinate is transferred the plane origin, while the complex phase is transferred to the plane rotation.");
    private static readonly string IntervalMessage = FormatMessage("Interval", "Plane", "The interval length is transferred to XY plane elevation.");
    public static Merit Convert(Interval from, out Plane to, out string message)
    {
      // The double overload validates the length; on failure its warning message is kept. The
      // signed length is used, so [2,7] gives elevation 5 and [7,2] gives −5, both reported as
      // Strange.
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = IntervalMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Angle from, out Plane to, out string message)
    {
      // World XY is rotated about Z by the angle; 90° makes the plane X axis point along world Y.
      to = Plane.WorldXY;
      to.Rotate(from.Radians, Vector3d.ZAxis);

      message = AngleMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Complex from, out Plane to, out string message)
    {
      // 1+1i gives origin (1,1,0), rotated by its phase of π/4 about the Z direction.
      var pt = new Point3d(from.Real, from.Imaginary, 0);
      to = new Plane(pt, Vector3d.XAxis, Vector3d.YAxis);
      to.Rotate(from.Phase, Vector3d.ZAxis);

      message = ComplexMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Vector2d from, out Plane to, out string message)
    {
      return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
    }

    private static readonly string PointMessage = FormatMessage("Point", "Plane", "***A plane parallel to XY is constructed with its origin on the point.");
    private static readonly string VectorMessage = FormatMessage("Vector", "Plane", "The vector direction is transferred to the plane Z axis.");
    public static Merit Convert(Vector3d from, out Plane to, out string message)
    {
      // A zero vector has no direction to become a normal, so world XY is returned instead, still
      // as Direct.
      if (from.IsZero)
        to = Plane.WorldXY;
      else
        to = new Plane(Point3d.Origin, from);

      message = VectorMessage;
      return Merit.Direct;
    }

    public static Merit Convert(Point2d from, out Plane to, out string message)
    {
      return Convert(new Point3d(from.X, from.Y, 0), out to, out message);
    }

    public static Merit Convert(Point3d from, out Plane to, out string message)
    {
      to = new Plane(from, Vector3d.XAxis, Vector3d.YAxis);

      message = PointMessage;
      return Merit.Direct;
    }

    private static readonly string PlanarCurveMessage = FormatMessage("Curve", "Plane", "The plane is taken to be the curve plane.");
    public static Merit Convert(Line from, out Plane to, out string message)
    {
      // A zero-length line has no usable tangent, so it falls back to the point overload at From,
      // giving a plane parallel to XY with the point message.
      var dir = from.UnitTangent;
      if (!dir.IsValid || dir.IsZero)
        return Convert(from.From, out to, out message);

      // The plane sits at the midpoint and contains the line as its X axis; which perpendicular
      // becomes Y is left to CreatePerpendicular.
      var perp = dir.CreatePerpendicular();
      to = new Plane(from.PointAt(0.5), dir, perp);

      message = PlanarCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Circle from, out Plane to, out string message)
    {
      to = from.Plane;

      message = PlanarCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Ellipse from, out Plane to, out string message)
    {
      to = from.Plane;

      message = PlanarCurveMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Arc from, out Plane to, out string message)
    {
      to = from.Plane;

      message = PlanarCurveMessage;
      return Merit.Fair;
    }

    private static readonly string NonPlanarMessage = "Shape did not have any planarity that could be measured.";
    public static Merit Convert(Polyline from, out Plane to, out string message)
    {
      // Failure becomes Unset with Zilch, Success is Fair, and Inconclusive is Plausible with the
      // approximate-plane message; any other value throws.
      var result = Rhino.Geometry.Plane.FitPlaneToPoints(from, out to);
      switch (result)
      {
        case PlaneFitResult.Failure:
          to = Rhino.Geometry.Plane.Unset;

          message = NonPlanarMessage;
          return Merit.Zilch;

        case PlaneFitResult.Success:
          message = PlanarCurveMessage;
          return Merit.Fair;

        case PlaneFitResult.Inconclusive:
          message = NonPlanarCurveMessage;
          return Merit.Plausible;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public static Merit Convert(Rectangle3d from, out Plane to, out string message)
    {
      // The rectangle keeps its plane orientation, but the origin is moved to the centre.
      to = from.Plane;
      to.Origin = from.Center;

      message = PlanarCurveMessage;
      return Merit.Strange;
    }

    public static Merit Convert(Curve from, out Plane to, out string message)
    {
      // Attempt to find a construct
      if (from.IsLinear())
        return Convert(new Line(from.PointAtStart, from.PointAtEnd), out to, out message);
      // TryGetPlane's return value is not checked here, because IsPlanar already held.
      if (from.IsPlanar())
      {
        from.TryGetPlane(out to);

        message = PlanarCurveMessage;
        return Merit.Fair;
      }

      var bbox = from.GetBoundingBox(false);
      // The tolerance is the full bounding-box diagonal, so the fit is very loose; a curve inside
      // a 10×10×10 box is allowed about 17.32 units of deviation.
      var tolerance = bbox.Diagonal.Length;
      if (!from.TryGetPlane(out to, tolerance))
      {
        to = Plane.Unset;

        message = NonPlanarMessage;
        return Merit.Zilch;
      }

      message = NonPlanarCurveMessage;
      return Merit.Plausible;
    }

    private static readonly string NonPlanarCurveMessage = FormatMessage("Curve", "Plane", "The plane is taken to be the approximate curve plane.");
    private static readonly string PlanarShapeMessage = FormatMessage("Shape", "Plane", "The plane is taken to be the shape plane.");
    private static readonly string NonPlanarShapeMessage = FormatMessage("Shape", "Plane", "The plane is taken to be the approximate shape plane.");
    public static Merit Convert(Sphere from, out Plane to, out string message)
    {
      // The equatorial plane passes through the sphere centre.
      to = from.EquatorialPlane;

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Box from, out Plane to, out string message)
    {
      to = from.Plane;

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(BoundingBox from, out Plane to, out string message)
    {
      // A bounding box is axis-aligned, so a world-aligned plane at its centre is used.
      to = new Plane(from.Center, Vector3d.XAxis, Vector3d.YAxis);

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Cone from, out Plane to, out string message)
    {
      to = from.Plane;

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Cylinder from, out Plane to, out string message)
    {
      to = from.BasePlane;

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Torus from, out Plane to, out string message)
    {
      to = from.Plane;

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Surface from, out Plane to, out string message)
    {
      // Attempt to find a construct
      if (from.IsPlanar())
      {
        // TryGetPlane's return value is not checked here, because IsPlanar already held.
        from.TryGetPlane(out to);

        message = PlanarShapeMessage;
        return Merit.Fair;
      }

      var bbox = from.GetBoundingBox(false);
      // The same loose tolerance as for curves applies: the bounding-box diagonal of the untrimmed
      // surface.
      var tolerance = bbox.Diagonal.Length;
      if (!from.TryGetPlane(out to, tolerance))
      {
        to = Plane.Unset;

        message = NonPlanarMessage;
        return Merit.Zilch;
      }

      message = NonPlanarShapeMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Mesh from, out Plane to, out string message)
    {
      // Only mesh vertices are fitted, and the outcomes are mapped as for polylines but with the
      // shape messages.
      var result = Rhino.Geometry.Plane.FitPlaneToPoints(from.Vertices.ToPoint3dArray(), out to);
      switch (result)
      {
        case PlaneFitResult.Failure:
          to = Rhino.Geometry.Plane.Unset;

          message = NonPlanarMessage;
          return Merit.Zilch;

        case PlaneFitResult.Success:
          message = PlanarShapeMessage;
          return Merit.Fair;

        case PlaneFitResult.Inconclusive:
          message = NonPlanarShapeMessage;
          return Merit.Plausible;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
