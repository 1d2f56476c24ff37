/*
 * Interprets numbers, angles, complex numbers, vectors, points and planes as Rhino transforms.
 * Integer and BigInteger inputs widen to double and follow its rules, and 2D vectors and points
 * are lifted to z = 0. Each remaining case maps to a translation, a rotation about the origin or a
 * plane-to-plane orientation.
 */
using System;
using System.Numerics;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using Maths;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  public class TransformConversions : ConversionRepository
  {
    private static readonly string NumberMessage = FormatMessage("Number", "Transform", "Numbers define movement along the z-axis.");
    private static readonly string AngleMessage = FormatMessage("Angle", "Transform", "Angles define counter-clockwise rotation around the world origin.");
    private static readonly string ComplexMessage = FormatMessage("Complex", "Transform", "The real and imaginary complex components define XY translation.");
    private static readonly string VectorMessage = FormatMessage("Vector", "Transform", "The vector is interpreted as a translation motion.");
    private static readonly string PointMessage = FormatMessage("Point", "Transform", "The point is interpreted as a move-to point.");
    private static readonly string PlaneMessage = FormatMessage("Plane", "Transform", "An orientation from world XY to the plane is created.");

    public static Merit Convert(int from, out Transform to, out string message)
    {
      return Convert((double)from, out to, out message);
    }

    public static Merit Convert(BigInteger from, out Transform to, out string message)
    {
      // A BigInteger beyond the double range becomes an infinity, which the double overload then
      // rejects.
      return Convert((double)from, out to, out message);
    }

    public static Merit Convert(double from, out Transform to, out string message)
    {
      // Non-finite values return the identity transform with Merit.Zilch, while any finite value,
      // such as 3, becomes a move of (0, 0, 3).
      switch (from)
      {
        case double.PositiveInfinity or double.NegativeInfinity:
          to = Transform.Identity;
          message = InfinityWarning();
          return Merit.Zilch;
        case double.NaN:
          to = Transform.Identity;
          message = NaNWarning();
          return Merit.Zilch;
        default:
          message = NumberMessage;
          to = Transform.Translation(0, 0, from);
          return Merit.Fair;
      }
    }

    public static Merit Convert(Angle from, out Transform to, out string message)
    {
      // Transform.Rotation with a center point turns about the world Z axis through that point, so
      // 90 degrees maps (1, 0, 0) to (0, 1, 0).
      to = Transform.Rotation(from.Radians, Point3d.Origin);
      message = AngleMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Complex from, out Transform to, out string message)
    {
      // For example 2 + 3i moves geometry by (2, 3, 0).
      to = Transform.Translation(from.Real, from.Imaginary, 0);
      message = ComplexMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Vector2d from, out Transform to, out string message)
    {
      return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
    }
    
    public static Merit Convert(Vector3d from, out Transform to, out string message)
    {
      to = Transform.Translation(from);
      message = VectorMessage;
      return Merit.Fair;
    }

    public static Merit Convert(Point2d from, out Transform to, out string message)
    {
      return Convert(new Point3d(from.X, from.Y, 0.0), out to, out message);
    }

    public static Merit Convert(Point3d from, out Transform to, out string message)
    {
      // The point is the destination of a move from the world origin, so (1, 2, 3) gives the same
      // transform as the vector (1, 2, 3), but graded Plausible.
      to = Transform.Translation(from.X, from.Y, from.Z);
      message = PointMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Plane from, out Transform to, out string message)
    {
      // Maps world XY onto the plane: the world origin goes to the plane's origin, and the world X
      // and Y axes go to the plane's axes.
      to = Transform.PlaneToPlane(Plane.WorldXY, from);
      message = PlaneMessage;
      return Merit.Fair;
    }
  }
}
