/*
 * Turns scalars, complex values, angles, vectors, points and planes into Rhino Transform values.
 * Numbers become moves along Z, and complex values and points become moves in XY or to the point.
 * Angles become rotations about the world origin, and planes become a mapping from world XY onto
 * the plane. Integer and 2D inputs go through the double and Point3d overloads, so they share
 * those checks.
 */
using System.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods;

public class TransformConversions : ConversionRepository
{
    [Merit(Merit.Plausible), Explanation("Creates a translation along the Z-axis by the integer value.")]
    public static void Convert(int from, out Transform to)
    {
        // Widening int to double is exact, and it reuses the infinity and NaN checks below.
        Convert((double)from, out to);
    }

    [Merit(Merit.Plausible), Explanation("Creates a translation along the Z-axis by the integer value.")]
    public static void Convert(BigInteger from, out Transform to)
    {
        // A BigInteger beyond the double range casts to infinity, which the double overload then
        // rejects.
        Convert((double)from, out to);
    }

    [Merit(Merit.Plausible), Explanation("Creates a translation along the Z-axis by the number value.")]
    public static void Convert(double from, out Transform to)
    {
        // Infinite and NaN values are rejected, so the matrix only carries finite moves. For
        // example, 2.5 gives a move of (0, 0, 2.5).
        if (double.IsInfinity(from))
            throw CustomError(typeof(double), typeof(Transform), "Infinite movement is not valid.", null, null);

        if (double.IsNaN(from))
            throw CustomError(typeof(double), typeof(Transform), "Unset movement is not valid.", null, null);

        to = Transform.Translation(0.0, 0.0, from);
    }

    [Merit(Merit.Strange), Explanation("Creates a translation using real and imaginary components as X and Y motion.")]
    public static void Convert(Complex from, out Transform to)
    {
        // The complex value 3+4i moves geometry by (3, 4, 0).
        to = Transform.Translation(from.Real, from.Imaginary, 0.0);
    }

    [Merit(Merit.Plausible), Explanation("Creates a counter-clockwise rotation around the origin.")]
    public static void Convert(Angle from, out Transform to)
    {
        // Turns by the angle in radians about the Z axis through the origin. A quarter turn maps
        // (1, 0, 0) to (0, 1, 0).
        to = Transform.Rotation(from.Radians, Point3d.Origin);
    }

    [Merit(Merit.Direct), Explanation("Creates a translation transformation using the vector.")]
    public static void Convert(Vector3d from, out Transform to)
    {
        to = Transform.Translation(from);
    }

    [Merit(Merit.Plausible), Explanation("Creates a translation transformation to the point location.")]
    public static void Convert(Point2d from, out Transform to)
    {
        Convert(new Point3d(from.X, from.Y, 0.0), out to);
    }

    [Merit(Merit.Plausible), Explanation("Creates a translation transformation to the point location.")]
    public static void Convert(Point3d from, out Transform to)
    {
        to = Transform.Translation(from.X, from.Y, from.Z);
    }

    [Merit(Merit.Direct), Explanation("Creates an orientation transformation from world XY to the plane.")]
    public static void Convert(Plane from, out Transform to)
    {
        // Maps the world origin and axes onto the plane's origin and axes, so geometry at world XY
        // lands on the plane.
        to = Transform.PlaneToPlane(Plane.WorldXY, from);
    }
}
