/*
 * Converts scalars, tuples, complex numbers, Rhino document references and geometric types into
 * Point3d, Point2d or NPoint values. It does this through static overloads that each write their
 * result to an out parameter and carry a Merit rating with a short Explanation. Integer,
 * BigInteger and interval inputs all funnel into the double overload, so each becomes a Z
 * elevation above the origin. Inputs that cannot yield a point throw ConversionException instead
 * of returning a default. The methods share no state and can be called in any order.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods
{
  public class PointConversions : ConversionRepository
  {
    #region from primitive types
    [Merit(Merit.Strange), Explanation("Converts false to origin, true to unit Z coordinate.")]
    public static void Convert(bool from, out Point3d to)
    {
      // true maps to (0,0,1) and false to the origin, which matches the Z-elevation rule the
      // numeric overloads apply to 1 and 0.
      to = from ? new Point3d(0.0, 0.0, 1.0) : Point3d.Origin;
    }

    [Merit(Merit.Strange), Explanation("Creates a 3D point with the integer as the Z coordinate.")]
    public static void Convert(int from, out Point3d to)
    {
      Convert((double)from, out to);
    }

    [Merit(Merit.Strange), Explanation("Creates a 3D point with the integer as the Z coordinate.")]
    public static void Convert(BigInteger from, out Point3d to)
    {
      // The explicit cast to double loses precision for magnitudes above 2^53, so neighbouring
      // huge integers can produce the same point.
      Convert((double)from, out to);
    }

    [Merit(Merit.Strange), Explanation("Creates a 3D point with the number as the Z coordinate.")]
    public static void Convert(double from, out Point3d to)
    {
      // Example: 4.5 becomes (0, 0, 4.5); X and Y are always zero.
      to = new Point3d(0.0, 0.0, from);
    }

    [Merit(Merit.Weird), Explanation("Creates a point with the interval middle as Z elevation.")]
    public static void Convert(Interval from, out Point3d to)
    {
      // Mid is the average of both ends, so the interval (2, 6) gives (0, 0, 4) and the interval's
      // width is dropped.
      Convert(from.Mid, out to);
    }

    [Merit(Merit.Plausible), Explanation("Creates a 3D point which matches the location of the referenced Rhino point object.")]
    public static void Convert(Guid from, out Point3d to)
    {
      // Documents are searched in the order OpenDocuments returns them, and the first document
      // holding the ID decides the outcome: if that object is of the wrong kind, the method throws
      // without looking in the remaining documents.
      var documents = RhinoDoc.OpenDocuments();
      foreach (var document in documents)
      {
        var mesh = document.Objects.FindId(from);
        if (mesh != null)
        {
          // Both plain point objects and text dots are accepted; for a text dot, the dot's anchor
          // point is used.
          if (mesh is PointObject point)
          {
            to = point.PointGeometry.Location;
            return;
          }

          if (mesh is TextDotObject textDot && textDot.Geometry is TextDot dot)
          {
            to = dot.Point;
            return;
          }
          throw new ConversionException(typeof(Guid), typeof(Point3d), "The object with the matching ID is not a point object.");
        }
      }
      throw new ConversionException(typeof(Guid), typeof(Point3d), "No object with a matching ID could be found in any of the open documents.");
    }
    #endregion

    #region from more complex data
    [Merit(Merit.Direct), Explanation("Maps real and imaginary components to X and Y coordinates.")]
    public static void Convert(Complex from, out Point3d to)
    {
      to = new Point3d(from.Real, from.Imaginary, 0.0);
    }

    [Merit(Merit.Direct), Explanation("Maps real and imaginary components to U and V coordinates.")]
    public static void Convert(Complex from, out Point2d to)
    {
      to = new Point2d(from.Real, from.Imaginary);
    }

    [Merit(Merit.Fair), Explanation("Convert coordinate tuples to points.")]
    public static void Convert(ITuple from, out Point2d to)
    {
      // Only elements boxed as double or int are accepted; float, long, decimal or null elements
      // reach the default branch and throw.
      if (from.Length == 2)
      {
        double x = 0.0;
        switch (from[0])
        {
          case double xd:
            x = xd;
            break;
          case int xi:
            x = xi;
            break;
          default:
            throw new ConversionException(from.GetType(), typeof(Point2d), "Only tuples with numeric elements can be converted to points.");
        }

        double y = 0.0;
        switch (from[1])
        {
          case double yd:
            y = yd;
            break;
          case int yi:
            y = yi;
            break;
          default:
            throw new ConversionException(from.GetType(), typeof(Point2d), "Only tuples with numeric elements can be converted to points.");
        }
        to = new Point2d(x, y);
      }
      else
      {
        throw new ConversionException(from.GetType(), typeof(Point2d), "Only tuples with two elements can be converted to two-dimensional points.");
      }
    }

    [Merit(Merit.Fair), Explanation("Convert coordinate tuples to points.")]
    public static void Convert(ITuple from, out Point3d to)
    {
      // Two-element tuples are accepted too and get Z = 0, so (1, 2.5) becomes (1, 2.5, 0) while
      // (1, 2, 3) keeps all three values.
      if (from.Length == 2 || from.Length == 3)
      {
        double x = 0.0;
        switch (from[0])
        {
          case double xd:
            x = xd;
            break;
          case int xi:
            x = xi;
            break;
          default:
            throw new ConversionException(from.GetType(), typeof(Point3d), "Only tuples with numeric elements can be converted to points.");
        }

        double y = 0.0;
        switch (from[1])
        {
          case double yd:
            y = yd;
            break;
          case int yi:
            y = yi;
            break;
          default:
            throw new ConversionException(from.GetType(), typeof(Point3d), "Only tuples with numeric elements can be converted to points.");
        }

        double z = 0.0;
        if (from.Length == 3)
        {
          switch (from[2])
          {
            case double zd:
              z = zd;
              break;
            case int zi:
              z = zi;
              break;
            default:
              throw new ConversionException(from.GetType(), typeof(Point3d), "Only tuples with numeric elements can be converted to points.");
          }
        }
        to = new Point3d(x, y, z);
      }
      else
      {
        throw new ConversionException(from.GetType(), typeof(Point3d), "Only tuples with two or three elements can be converted to points.");
      }
    }

    [Merit(Merit.Direct), Explanation("Maps the vector (X,Y,Z) components to (X,Y,Z) coordinates.")]
    public static void Convert(Vector3d from, out Point3d to)
    {
      to = new Point3d(from.X, from.Y, from.Z);
    }

    [Merit(Merit.Direct), Explanation("Creates a 3D point on the XY plane.")]
    public static void Convert(Point2d from, out Point3d to)
    {
      to = new Point3d(from.X, from.Y, 0.0);
    }

    [Merit(Merit.Direct), Explanation("Extracts the first three coordinates as (X,Y,Z) values.")]
    public static void Convert(NPoint from, out Point3d to)
    {
      // Missing coordinates are filled with zero and coordinates past the third are dropped, so
      // the 5D point (1,2,3,4,5) becomes (1,2,3) and a 0D point becomes the origin.
      switch (from.Dimension)
      {
        case 0:
          to = Point3d.Origin;
          break;
        case 1:
          to = new Point3d(from[0], 0.0, 0.0);
          break;
        case 2:
          to = new Point3d(from[0], from[1], 0.0);
          break;
        default:
          to = new Point3d(from[0], from[1], from[2]);
          break;
      }
    }

    [Merit(Merit.Direct), Explanation("Creates an N-dimensional point where N=3.")]
    public static void Convert(Point3d from, out NPoint to)
    {
      // The new NPoint always has dimension 3, so converting it back through the NPoint overload
      // above restores the same point.
      to = new NPoint(new double[] { from.X, from.Y, from.Z });
    }

    [Merit(Merit.Direct), Explanation("Extracts the (u,v) coordinates of a parametric surface locus.")]
    public static void Convert(SurfaceLocus from, out Point2d to)
    {
      // Only these four kinds carry parameters; UV is returned as stored for each of them, with no
      // translation between intrinsic and normalised values.
      switch (from.Kind)
      {
        case SurfaceLocusKind.IntrinsicUV:
        case SurfaceLocusKind.IntrinsicUVFace:
        case SurfaceLocusKind.NormalisedUV:
        case SurfaceLocusKind.NormalisedUVFace:
          to = from.UV;
          return;
        default:
          throw new ConversionException(typeof(SurfaceLocus), typeof(Point2d), "Only parametric (u,v) surface loci can be converted to 2D points.");
      }
    }
    #endregion

    #region from geometry
    [Merit(Merit.Direct), Explanation("Created a 2D point from the 3D point.")]
    public static void Convert(Point3d from, out Point2d to)
    {
      // The Z coordinate is discarded, which projects the point straight onto the world XY plane.
      to = new Point2d(from.X, from.Y);
    }

    [Merit(Merit.Fair), Explanation("Extracts the origin point of the plane.")]
    public static void Convert(Plane from, out Point3d to)
    {
      // Only the origin is kept; the plane's axes are lost.
      to = from.Origin;
    }

    [Merit(Merit.Plausible), Explanation("Extracts the centre point of the sphere.")]
    public static void Convert(Sphere from, out Point3d to)
    {
      // The equatorial plane is centred on the sphere, so its origin is the sphere's centre; the
      // radius is dropped.
      to = from.EquatorialPlane.Origin;
    }

    [Merit(Merit.Plausible), Explanation("Extracts the centre point of the box.")]
    public static void Convert(Box from, out Point3d to)
    {
      to = from.Center;
    }
    #endregion
  }
}
