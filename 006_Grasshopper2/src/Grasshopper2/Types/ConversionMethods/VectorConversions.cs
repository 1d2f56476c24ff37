/*
 * Converts scalars, angles, complex values, tuples, points and geometry into Rhino Vector3d.
 * Scalars become vectors along Z, while angles and complex values lie in the XY plane. Points copy
 * their coordinates, and planes, spheres, tubes and boxes give their axis direction. Flat
 * surfaces, single-face polysurfaces and meshes yield a normal. Flatness is checked first, and a
 * conversion error is thrown if the shape is not flat.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods;

public class VectorConversions : ConversionRepository
{
    [Merit(Merit.Strange), Explanation("Converts false to zero vector, true to unit Z vector.")]
    public static void Convert(bool from, out Vector3d to)
    {
        // true gives (0, 0, 1) and false gives the zero vector.
        to = from ? Vector3d.ZAxis : Vector3d.Zero;
    }

    [Merit(Merit.Plausible), Explanation("Creates a vertical vector whose signed magnitude equals the number.")]
    public static void Convert(int from, out Vector3d to)
    {
        // The sign is kept, so -3 gives (0, 0, -3), pointing down.
        to = new Vector3d(0.0, 0.0, from);
    }

    [Merit(Merit.Plausible), Explanation("Creates a vertical vector whose signed magnitude equals the number.")]
    public static void Convert(double from, out Vector3d to)
    {
        to = new Vector3d(0.0, 0.0, from);
    }

    [Merit(Merit.Plausible), Explanation("Creates a vertical vector whose signed magnitude equals the number.")]
    public static void Convert(BigInteger from, out Vector3d to)
    {
        // Large values lose precision, and values outside the double range become infinite
        // components.
        Convert((double)from, out to);
    }

    [Merit(Merit.Strange), Explanation("Creates a vector with the interval length as Z component.")]
    public static void Convert(Interval from, out Vector3d to)
    {
        // Interval.Length is T1 - T0, so a reversed interval from 5 to 2 gives (0, 0, -3).
        Convert(from.Length, out to);
    }

    [Merit(Merit.Plausible), Explanation("Creates a counter-clockwise vector in XY plane at the specified angle.")]
    public static void Convert(Angle from, out Vector3d to)
    {
        // Builds a unit vector in the XY plane. An angle of 90° gives about (0, 1, 0), with a tiny
        // X left over from the floating-point cosine.
        double radians = from.Radians;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        to = new Vector3d(cos, sin, 0.0);
    }

    [Merit(Merit.Direct), Explanation("Maps real and imaginary components to X and Y vector components.")]
    public static void Convert(Complex from, out Vector3d to)
    {
        to = new Vector3d(from.Real, from.Imaginary, 0.0);
    }

    [Merit(Merit.Fair), Explanation("Convert coordinate tuples to vectors.")]
    public static void Convert(ITuple from, out Vector3d to)
    {
        // The element count is checked first so the indexers below stay in range. Only double and
        // int elements pass, so (1, 2.5, 3) becomes a vector, while a float or long element
        // throws.
        if (from.Length != 3)
            throw new ConversionException(from.GetType(), typeof(Vector3d), "Only tuples with three elements can be converted to vectors.");

        double x;
        if (from[0] is double xd) x = xd;
        else if (from[0] is int xi) x = xi;
        else throw new ConversionException(from.GetType(), typeof(Vector3d), "Only tuples with numeric elements can be converted to vectors.");

        double y;
        if (from[1] is double yd) y = yd;
        else if (from[1] is int yi) y = yi;
        else throw new ConversionException(from.GetType(), typeof(Vector3d), "Only tuples with numeric elements can be converted to vectors.");

        double z;
        if (from[2] is double zd) z = zd;
        else if (from[2] is int zi) z = zi;
        else throw new ConversionException(from.GetType(), typeof(Vector3d), "Only tuples with numeric elements can be converted to vectors.");

        to = new Vector3d(x, y, z);
    }

    [Merit(Merit.Direct), Explanation("Converts the point coordinates into vector components.")]
    public static void Convert(Point2d from, out Vector3d to)
    {
        // Lifts the point to 3D and reuses the Point3d overload.
        Convert(from.To3d(), out to);
    }

    [Merit(Merit.Direct), Explanation("Converts the point coordinates into vector components.")]
    public static void Convert(Point3d from, out Vector3d to)
    {
        to = new Vector3d(from.X, from.Y, from.Z);
    }

    [Merit(Merit.Fair), Explanation("Extracts the Z-axis direction vector of the plane.")]
    public static void Convert(Plane from, out Vector3d to)
    {
        to = from.ZAxis;
    }

    [Merit(Merit.Strange), Explanation("Extracts the axis direction vector of the sphere.")]
    public static void Convert(Sphere from, out Vector3d to)
    {
        // The normal of the equatorial plane is the sphere's polar axis.
        to = from.EquatorialPlane.Normal;
    }

    [Merit(Merit.Strange), Explanation("Extracts the axis direction vector of the tube.")]
    public static void Convert(Tube from, out Vector3d to)
    {
        to = from.Plane.ZAxis;
    }

    [Merit(Merit.Strange), Explanation("Extracts the normal vector of the box plane.")]
    public static void Convert(Box from, out Vector3d to)
    {
        to = from.Plane.ZAxis;
    }

    [Merit(Merit.Fair), Explanation("Extracts the normal vector of a flat surface.")]
    public static void Convert(Surface from, out Vector3d to)
    {
        // The plane found is discarded. It only confirms flatness within 1e-6 before the normal is
        // read at the domain midpoint.
        if (!from.TryGetPlane(out _, 1e-6))
            throw CustomError(typeof(Surface), typeof(Vector3d), "Only flat surfaces can be converted into vectors.", null, null);

        to = from.NormalAt(from.Domain(0).Mid, from.Domain(1).Mid);
    }

    [Merit(Merit.Fair), Explanation("Extracts the normal vector of a flat, single-face polysurface.")]
    public static void Convert(Brep from, out Vector3d to)
    {
        if (from.Faces.Count != 1 || !from.Faces[0].TryGetPlane(out _, 1e-6))
            throw CustomError(typeof(Brep), typeof(Vector3d), "Only polysurfaces consisting of a single flat face can be converted into vectors.", null, null);

        BrepFace face = from.Faces[0];
        to = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
        // Face normals follow the underlying surface, so a reversed face flips the result to match
        // the Brep's orientation.
        if (face.OrientationIsReversed)
            to.Reverse();
    }

    [Merit(Merit.Fair), Explanation("Extracts the normal vector of a flat mesh.")]
    public static void Convert(Mesh from, out Vector3d to)
    {
        // The flatness test and plane fitting are shared with PlaneConversions, and the fitted
        // plane's Z axis is returned.
        if (!PlaneConversions.TryGetMeshPlane(from, out Plane plane))
            throw CustomError(typeof(Mesh), typeof(Vector3d), "Only flat meshes can be converted into vectors.", null, null);

        to = plane.ZAxis;
    }

    private static Vector3d AverageNormal(Surface from, Func<double, double, bool> filterUV)
    {
        if (from.IsPlanar())
            return from.NormalAt(from.Domain(0).Mid, from.Domain(1).Mid);

        Vector3d normal = Vector3d.Zero;

        int spansU = from.SpanCount(0);
        int spansV = from.SpanCount(1);

        Interval domainU = from.Domain(0);
        Interval domainV = from.Domain(1);
        double[] u = domainU.Min.ArrayTo(domainU.Max, 2 * spansU);
        double[] v = domainV.Min.ArrayTo(domainV.Max, 2 * spansV);

        foreach (double x in u)
        {
            foreach (double y in v)
            {
                if (filterUV(x, y))
                    normal += from.NormalAt(x, y);
            }
        }

        normal.Unitize();

        return normal;
    }
}
