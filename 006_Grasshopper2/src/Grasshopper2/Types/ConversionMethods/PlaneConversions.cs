/*
 * Builds Rhino planes from numbers, vectors, points and shapes. Numeric inputs become XY-parallel
 * planes at that elevation, points set the origin, and shapes yield a plane they already carry.
 * Surfaces, single-face polysurfaces and meshes convert only when flat; otherwise a CustomError
 * exception is thrown. TryGetMeshPlane both tests mesh flatness and orients the result to the
 * faces.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable ArrangeTypeModifiers
// ReSharper disable EqualExpressionComparison
// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable MergeConditionalExpression
// ReSharper disable MergeIntoLogicalPattern
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable ConvertIfStatementToReturnStatement
// ReSharper disable PossibleUnintendedReferenceComparison

namespace Grasshopper2.Types.ConversionMethods {
  public class PlaneConversions : ConversionRepository {
    [Merit(Merit.Plausible)]
    [Explanation("Creates a plane parallel to XY at the specified elevation.")]
    public static void Convert(int from, out Plane to)=> Convert((double)from, out to);

    [Merit(Merit.Plausible)]
    [Explanation("Creates a plane parallel to XY at the specified elevation.")]
    public static void Convert(System.Numerics.BigInteger from, out Plane to)=> Convert((double)from, out to);

    [Merit(Merit.Plausible)]
    [Explanation("Creates a plane parallel to XY at the specified elevation.")]
    public static void Convert(double from, out Plane to) {
      // Infinite and NaN elevations are rejected separately so the message names the case. Any
      // finite value, say 2.5, gives a plane with origin (0, 0, 2.5) and the world X and Y axes.
      if (double.IsInfinity(from))
        throw CustomError(typeof(double), typeof(Plane), "Planes cannot be created at infinity.");
      if (double.IsNaN(from))
        throw CustomError(typeof(double), typeof(Plane), "Planes cannot be created at unset coordinates.");
      to = new Plane(new Point3d(0, 0, from), Vector3d.XAxis, Vector3d.YAxis);
    }

    [Merit(Merit.Fair)]
    [Explanation("Creates a plane with the vector as the Z-axis direction.")]
    public static void Convert(Vector3d from, out Plane to) {
      // A zero vector has no direction, so world XY is returned instead of building a plane from
      // it.
      if (from.IsZero)
        to = Plane.WorldXY;
      else
        to = new Plane(Point3d.Origin, from);
    }

    [Merit(Merit.Plausible)]
    [Explanation("Creates a plane parallel to XY at the point location.")]
    public static void Convert(Point2d from, out Plane to)=> Convert(new Point3d(from.X, from.Y, 0), out to);

    [Merit(Merit.Plausible)]
    [Explanation("Creates a plane parallel to XY at the point location.")]
    public static void Convert(Point3d from, out Plane to)=> to = new Plane(from, Vector3d.XAxis, Vector3d.YAxis);

    [Merit(Merit.Fair)]
    [Explanation("Extracts the equatorial plane of the sphere.")]
    public static void Convert(Sphere from, out Plane to)=> to = from.EquatorialPlane;

    [Merit(Merit.Fair)]
    [Explanation("Extracts the base plane of the box.")]
    public static void Convert(Box from, out Plane to) {
      // Plane is a value type, so moving the origin only changes the output copy; the result keeps
      // the box's orientation but sits at the box centre.
      to = from.Plane;
      to.Origin = from.Center;
    }

    [Merit(Merit.Fair)]
    [Explanation("Extracts the base plane of the tube.")]
    public static void Convert(Tube from, out Plane to)=> to = from.Plane;

    [Merit(Merit.Fair)]
    [Explanation("Extracts the plane of a flat surface.")]
    public static void Convert(Surface from, out Plane to) {
      if (from.TryGetPlane(out to, 1e-6))
        return;
      throw CustomError(typeof(Surface), typeof(Plane), "Only flat surfaces can be converted into planes.");
    }

    [Merit(Merit.Fair)]
    [Explanation("Extracts the plane of a flat, single-face polysurface.")]
    public static void Convert(Brep from, out Plane to) {
      // Multi-face breps are refused even when every face is coplanar. The && short-circuit keeps
      // Faces[0] from being read when there are no faces.
      if (from.Faces.Count == 1 && from.Faces[0].TryGetPlane(out to, 1e-6))
        return;
      throw CustomError(typeof(Brep), typeof(Plane), "Only polysurfaces consisting of a single flat face can be converted into planes.");
    }

    [Merit(Merit.Fair)]
    [Explanation("Extracts the plane of a flat mesh.")]
    public static void Convert(Mesh from, out Plane to) {
      if (TryGetMeshPlane(from, out to))
        return;
      throw CustomError(typeof(Mesh), typeof(Plane), "Only flat meshes can be converted into planes.");
    }

    /// <summary>
    /// Returns false for fewer than three vertices, no faces, a failed fit, or a fit whose largest
    /// deviation exceeds the tolerance; plane is Unset on the first of these exits.
    /// </summary>
    internal static bool TryGetMeshPlane(Mesh mesh, out Plane plane) {
      plane = Plane.Unset;
      
      if (mesh.Vertices.Count < 3 || mesh.Faces.Count == 0)
        return false;

      // Fit a plane
      var result = Plane.FitPlaneToPoints(mesh.Vertices.ToPoint3dArray(), out plane, out var maxError);
      if (result != PlaneFitResult.Success)
        return false;

      // Is the plane a fit?
      var tolerance = Math.Max(1e-6, 1e-6 * mesh.GetBoundingBox(false).Diagonal.Length);
      if (maxError > tolerance)
        return false;

      // The summed cross products give an area-weighted mesh normal. Triangles use two edges and
      // quads use the two diagonals, and both yield twice the face's area vector, so the two face
      // types are weighted alike.
      var n = Vector3d.Zero;
      foreach (var face in mesh.Faces) {
        var a = mesh.Vertices.Point3dAt(face.A);
        var b = mesh.Vertices.Point3dAt(face.B);
        var c = mesh.Vertices.Point3dAt(face.C);
        if (face.IsQuad) {
          var d = mesh.Vertices.Point3dAt(face.D);
          n += Vector3d.CrossProduct(c - a, d - b);
        } else {
          n += Vector3d.CrossProduct(b - a, c - a);
        }
      }

      // If that normal points against the fitted Z axis, the plane is flipped so its Z follows the
      // face winding.
      if (n * plane.ZAxis < 0)
        plane.Flip();

      return true;
    }
  }
}
