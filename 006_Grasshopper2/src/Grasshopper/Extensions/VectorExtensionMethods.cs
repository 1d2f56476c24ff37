using System;
using System.Numerics;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Types.Fields;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Matrix = Rhino.Geometry.Matrix;
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable IDE0060 // Remove Unused Parameter

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Contains a set of useful functions related to geometry in 
  /// the RhinoCommon API, such as <see cref="Plane"/> and
  /// <see cref="Point3d"/>.
  /// </summary>
  public static class VectorExtensionMethods
  {
    #region SIZE
    /// <summary>
    /// Convert an Eto.Drawing.SizeF instance into an integral Eto.Drawing.Size instance.
    /// </summary>
    /// <param name="point">Point to convert.</param>
    /// <returns>Equivalent integral point.</returns>
    public static Size ToSize(this SizeF point)
    {
      // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5
      // becomes 4. Values outside the int range throw OverflowException.
      var x = Convert.ToInt32(point.Width);
      var y = Convert.ToInt32(point.Height);
      return new Size(x, y);
    }
    #endregion

    #region CONVERSION
    /// <summary>
    /// Interpret the x- and y-axes of a give vector as an Eto.Drawing.SizeF in the XY plane.
    /// </summary>
    /// <param name="vector">Vector to interpret as a size.</param>
    /// <returns></returns>
    public static SizeF ToSizeF(this Vector3d vector)
    {
      // Z is dropped. The float cast keeps only about seven significant digits.
      return new SizeF((float)vector.X, (float)vector.Y);
    }

    /// <summary>
    /// Interpret the x- and y-axes of a give vector as an Eto.Drawing.SizeF in the XY plane.
    /// </summary>
    /// <param name="vector">Vector to interpret as a size.</param>
    /// <returns></returns>
    public static SizeF ToSizeF(this Vector2d vector)
    {
      return new SizeF((float)vector.X, (float)vector.Y);
    }

    /// <summary>
    /// Translate an Eto.Drawing.SizeF into an equivalent Vector2d.
    /// </summary>
    /// <param name="size">Size to convert.</param>
    /// <returns>Equivalent 2d vector.</returns>
    public static Vector2d To2d(this SizeF size)
    {
      return new Vector2d(size.Width, size.Height);
    }

    /// <summary>
    /// Translate an Eto.Drawing.SizeF into an equivalent Vector3d.
    /// </summary>
    /// <param name="size">Size to convert.</param>
    /// <returns>Equivalent 3d vector.</returns>
    public static Vector3d To3d(this SizeF size)
    {
      return new Vector3d(size.Width, size.Height, 0.0);
    }

    /// <summary>
    /// Create the equivalent 3d vector from a 2d vector.
    /// </summary>
    /// <param name="vector">Vector to upconvert.</param>
    /// <returns>A 3d vector.</returns>
    public static Vector3d To3d(this Vector2d vector)
    {
      return new Vector3d(vector.X, vector.Y, 0.0);
    }

    /// <summary>
    /// Create the equivalent 3d vector from a Vector3f.
    /// </summary>
    /// <param name="vector">Vector to upconvert.</param>
    /// <returns>A Vector3d.</returns>
    public static Vector3d To3d(this Vector3f vector)
    {
      return new Vector3d(vector.X, vector.Y, vector.Z);
    }

    /// <summary>
    /// Create the equivalent 2d vector from a 3d vector by ignoring the z-axis.
    /// </summary>
    /// <param name="vector">Vector to downconvert.</param>
    /// <returns>A 2d vector.</returns>
    public static Vector2d To2d(this Vector3d vector)
    {
      return new Vector2d(vector.X, vector.Y);
    }

    /// <summary>
    /// Create the equivalent Vector3f from a Vector3d.
    /// </summary>
    /// <param name="vector">Vector3d to convert.</param>
    /// <returns>Equivalent single-precision vector.</returns>
    public static Vector3f To3f(this Vector3d vector)
    {
      // Narrowing to single precision keeps only about seven significant digits per component.
      return new Vector3f((float)vector.X, (float)vector.Y, (float)vector.Z);
    }

    /// <summary>
    /// Create the equivalent Point3d from a Point3f.
    /// </summary>
    /// <param name="point">Point3f to convert.</param>
    /// <returns>Equivalent double-precision point.</returns>
    public static Point3d To3d(this Point3f point)
    {
      return new Point3d(point.X, point.Y, point.Z);
    }
    #endregion

    #region MISCELLANEOUS
    /// <summary>
    /// Create a perpendicular vector while assuming the x-axis 
    /// is more secondary than the z-axis.
    /// </summary>
    /// <param name="vector">Vector to establish perpendicular to.</param>
    /// <returns>A new vector perpendicular to <paramref name="vector"/>.</returns>
    public static Vector3d CreatePerpendicular(this Vector3d vector)
    {
      // This rotates the world X axis by the same rotation that carries world Z onto vector.
      return vector.CreatePerpendicular(Vector3d.ZAxis, Vector3d.XAxis);
    }

    /// <summary>
    /// Create a perpendicular vector according to the order of two additional 
    /// vectors that act as 'primary' and 'secondary' axes.
    /// </summary>
    /// <param name="vector">Vector to establish perpendicular to.</param>
    /// <param name="primary">A primary guide axis.</param>
    /// <param name="secondary">A secondary guide axis.</param>
    /// <returns>A new vector perpendicular to <paramref name="vector"/>.</returns>
    public static Vector3d CreatePerpendicular(this Vector3d vector, Vector3d primary, Vector3d secondary)
    {
      // The rotation maps primary onto vector, and the same rotation is applied to secondary. The
      // angle between primary and secondary is preserved, so a secondary perpendicular to primary
      // comes out perpendicular to vector.
      var transform = Transform.Rotation(primary, vector, Point3d.Origin);
      var perpendicular = secondary;
      perpendicular.Transform(transform);
      return perpendicular;
    }

    /// <summary>
    /// Compute the centroid position of a sequence of points.
    /// </summary>
    /// <param name="points">Sequence of points to average.</param>
    /// <returns>The average position of all points.</returns>
    public static Point3d Average(this IEnumerable<Point3d> points)
    {
      // The sequence is enumerated only once, so single-pass sources work. The count is kept
      // because the length is not known in advance.
      var i = 0;
      var sx = 0.0;
      var sy = 0.0;
      var sz = 0.0;

      foreach (var point in points)
      {
        i++;
        sx += point.X;
        sy += point.Y;
        sz += point.Z;
      }
      // Emptiness is only known after enumeration. The method throws here instead of dividing by
      // zero.
      if (i == 0) throw new ArgumentException("At least one point must be supplied.");
      
      // The reciprocal is computed once and multiplied in. With 4 points, ip is 0.25.
      var ip = 1.0 / i;
      return new Point3d(sx * ip, sy * ip, sz * ip);
    }

    /// <summary>
    /// Compute the centroid position of a sequence of points.
    /// </summary>
    /// <param name="points">Sequence of points to average.</param>
    /// <returns>The average position of all points.</returns>
    public static Point3d Average(this Point3d[] points)
    {
      // The array length is known up front, so the empty check happens before any work.
      if (points.Length == 0) throw new ArgumentException("At least one point must be supplied.");

      var sx = 0.0;
      var sy = 0.0;
      var sz = 0.0;

      for (var i = 0; i < points.Length; i++)
      {
        sx += points[i].X;
        sy += points[i].Y;
        sz += points[i].Z;
      }

      var ip = 1.0 / points.Length;
      return new Point3d(sx * ip, sy * ip, sz * ip);
    }

    /// <summary>
    /// Transform a direction vector according to a transform
    /// matrix and an anchor location for the vector.
    /// </summary>
    /// <param name="vector">Vector to transform.</param>
    /// <param name="transform">Transformation.</param>
    /// <param name="anchor">Anchor location for vector.</param>
    /// <returns>The transformed vector.</returns>
    public static Vector3d TransformDirection(this Vector3d vector, Transform transform, Point3d anchor)
    {
      // The vector becomes the normal of a plane anchored at anchor. Transforming the plane gives
      // the transformed direction, which is then unitized and rescaled to the original length. As
      // a result, any scaling in the transform never changes the length of the result.
      var plane = new Plane(anchor, vector);
      plane.Transform(transform);

      var result = plane.ZAxis;
      result.Unitize();
      return result * vector.Length;
    }

    /// <summary>
    /// Determine if a matrix has a specific size.
    /// </summary>
    /// <param name="matrix">Matrix instance to query.</param>
    /// <param name="rowCount">Required row count.</param>
    /// <param name="columnCount">Required column count.</param>
    /// <returns><c>true</c> if the supplied matrix has the supplied <c>rowCount</c> and
    /// <c>columnCount</c>; <c>false</c> otherwise.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="matrix"/> is
    /// <c>null</c>.</exception>
    public static bool IsSize(this Matrix matrix, int rowCount, int columnCount)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      return matrix.RowCount == rowCount && matrix.ColumnCount == columnCount;
    }

    /// <summary>
    /// Determine if a matrix has one of several possible sizes.
    /// </summary>
    /// <param name="matrix">Matrix instance to query.</param>
    /// <param name="sizes">List of valid sizes to test for.</param>
    /// <returns><c>true</c> if the supplied matrix has one of the
    /// supplied sizes; <c>false</c> otherwise.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="matrix"/> is
    /// <c>null</c>.</exception>
    public static bool IsSize(this Matrix matrix, params (int rowCount, int columnCount)[] sizes)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      // An empty sizes list always yields false.
      return sizes.Any(valid => matrix.IsSize(valid.rowCount, valid.columnCount));
    }

    /// <summary>
    /// Compute the minimum and maximum evaluation parameters of a 
    /// <paramref name="line"/> with respect to the geometric extents
    /// of a bounding box.
    /// </summary>
    /// <param name="line">Line to interrogate.</param>
    /// <param name="box">Bounding box whose corners should lie within the line's parameter domain.</param>
    /// <returns>The parameter interval on <paramref name="line"/> spanned by the box corners.</returns>
    public static Interval LineSpan(this Line line, BoundingBox box)
    {
      // All eight box corners are projected, so the interval covers the whole box as seen along
      // the line.
      return LineSpan(line, box.GetCorners());
    }

    /// <summary>
    /// Compute the minimum and maximum evaluation parameters of a 
    /// <paramref name="line"/> with respect to the geometric extents
    /// of a bounding box.
    /// </summary>
    /// <param name="line">Line to interrogate.</param>
    /// <param name="box">Bounding box whose corners should lie within the line's parameter domain.</param>
    /// <returns>The parameter interval on <paramref name="line"/> spanned by the box corners.</returns>
    public static Interval LineSpan(this Line line, Box box)
    {
      return LineSpan(line, box.GetCorners());
    }

    /// <summary>
    /// Compute the minimum and maximum evaluation parameters of a 
    /// <paramref name="line"/> with respect to a sequence of <paramref name="points"/>.
    /// </summary>
    /// <param name="line">Line to interrogate.</param>
    /// <param name="points">Points to sample.</param>
    /// <returns>The parameter interval on <paramref name="line"/> spanned by the points.</returns>
    public static Interval LineSpan(this Line line, params Point3d[] points)
    {
      return LineSpan(line, (IEnumerable<Point3d>) points);
    }

    /// <summary>
    /// Compute the minimum and maximum evaluation parameters of a 
    /// <paramref name="line"/> with respect to a sequence of <paramref name="points"/>.
    /// </summary>
    /// <param name="line">Line to interrogate.</param>
    /// <param name="points">Points to sample.</param>
    /// <returns>The parameter interval on <paramref name="line"/> spanned by the points.</returns>
    public static Interval LineSpan(this Line line, IEnumerable<Point3d> points)
    {
      // The bounds start at opposite infinities so the first point sets both. With no points the
      // result stays (+∞, −∞).
      var lower = double.PositiveInfinity;
      var upper = double.NegativeInfinity;

      foreach (var corner in points)
      {
        // ClosestParameter is not clamped to the segment. Points beyond the ends give t below 0 or
        // above 1.
        var t = line.ClosestParameter(corner);
        lower = Math.Min(lower, t);
        upper = Math.Max(upper, t);
      }

      return new Interval(lower, upper);
    }
    #endregion

    #region MATRIX CONVERSION
    /// <summary>
    /// Convert a vector-shaped matrix into its equivalent vector.
    /// </summary>
    /// <param name="matrix">Matrix to convert</param>
    /// <returns>A Vector3d value.</returns>
    public static Vector3d ToVector3d(this Matrix matrix)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      // Both column (3×1) and row (1×3) shapes are accepted. Every other shape throws.
      if (matrix.RowCount == 3 && matrix.ColumnCount == 1)
      {
        var x = matrix[0, 0];
        var y = matrix[1, 0];
        var z = matrix[2, 0];
        return new Vector3d(x, y, z);
      }
      else if (matrix.RowCount == 1 && matrix.ColumnCount == 3)
      {
        var x = matrix[0, 0];
        var y = matrix[0, 1];
        var z = matrix[0, 2];
        return new Vector3d(x, y, z);
      }
      else throw new ArgumentException("Only matrices with exactly three cells can be treated as vectors.");
    }

    /// <summary>
    /// Convert a vector-shaped matrix to a Point3d.
    /// </summary>
    /// <param name="matrix">Matrix to interpret as a point.</param>
    /// <returns>A Point3d instance.</returns>
    public static Point3d ToPoint3d(this Matrix matrix)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      // Same shape rules as ToVector3d: a 3×1 or 1×3 matrix, anything else throws.
      if (matrix.RowCount == 3 && matrix.ColumnCount == 1)
      {
        var x = matrix[0, 0];
        var y = matrix[1, 0];
        var z = matrix[2, 0];
        return new Point3d(x, y, z);
      }
      else if (matrix.RowCount == 1 && matrix.ColumnCount == 3)
      {
        var x = matrix[0, 0];
        var y = matrix[0, 1];
        var z = matrix[0, 2];
        return new Point3d(x, y, z);
      }
      else throw new ArgumentException("Only matrices with exactly three cells can be treated as points.");
    }

    /// <summary>
    /// Convert a vector matrix into its equivalent Complex value.
    /// </summary>
    /// <param name="matrix"></param>
    public static Complex ToComplex(this Matrix matrix)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      // The first cell is the real part and the second cell is the imaginary part, in either
      // orientation.
      if (matrix.RowCount == 2 && matrix.ColumnCount == 1)
        return new Complex(matrix[0, 0], matrix[1, 0]);
      if (matrix.RowCount == 1 && matrix.ColumnCount == 2)
        return new Complex(matrix[0, 0], matrix[0, 1]);

      throw new ArgumentException("Only matrices with exactly two cells can be treated as complex numbers.");
    }

    /// <summary>
    /// Transform a given matrix into an equivalent Transform value.
    /// </summary>
    /// <param name="matrix"></param>
    /// <returns></returns>
    public static Transform ToTransform(this Matrix matrix)
    {
      if (null == matrix) throw new ArgumentNullException("matrix");

      // The result starts from identity so that omitted cells keep identity values. A 3×3 input
      // leaves translation at zero and the bottom row at 0,0,0,1. A 3×4 input adds translation but
      // keeps that bottom row.
      var result = Transform.Identity;
      var finished = false;

      if (matrix.RowCount == 3 && matrix.ColumnCount == 3)
      {
        finished = true;
        result.M00 = matrix[0, 0];
        result.M01 = matrix[0, 1];
        result.M02 = matrix[0, 2];

        result.M10 = matrix[1, 0];
        result.M11 = matrix[1, 1];
        result.M12 = matrix[1, 2];

        result.M20 = matrix[2, 0];
        result.M21 = matrix[2, 1];
        result.M22 = matrix[2, 2];
      }
      else if (matrix.RowCount == 3 && matrix.ColumnCount == 4)
      {
        finished = true;
        result.M00 = matrix[0, 0];
        result.M01 = matrix[0, 1];
        result.M02 = matrix[0, 2];

        result.M10 = matrix[1, 0];
        result.M11 = matrix[1, 1];
        result.M12 = matrix[1, 2];

        result.M20 = matrix[2, 0];
        result.M21 = matrix[2, 1];
        result.M22 = matrix[2, 2];

        result.M03 = matrix[0, 3];
        result.M13 = matrix[1, 3];
        result.M23 = matrix[2, 3];
      }
      else if (matrix.RowCount == 4 && matrix.ColumnCount == 4)
      {
        finished = true;
        result.M00 = matrix[0, 0];
        result.M01 = matrix[0, 1];
        result.M02 = matrix[0, 2];
        result.M03 = matrix[0, 3];

        result.M10 = matrix[1, 0];
        result.M11 = matrix[1, 1];
        result.M12 = matrix[1, 2];
        result.M13 = matrix[1, 3];

        result.M20 = matrix[2, 0];
        result.M21 = matrix[2, 1];
        result.M22 = matrix[2, 2];
        result.M23 = matrix[2, 3];

        result.M30 = matrix[3, 0];
        result.M31 = matrix[3, 1];
        result.M32 = matrix[3, 2];
        result.M33 = matrix[3, 3];
      }

      // Only the 3×3, 3×4 and 4×4 shapes set finished. Every other size ends here.
      if (!finished)
        throw new ArgumentException($"{matrix.ColumnCount}×{matrix.RowCount} matrix cannot be converted into a transform.");

      return result;
    }
    #endregion

    #region PLANE EXTENSIONS
    /// <summary>
    /// Extract UV domain coordinate from a model space point.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="point"></param>
    /// <returns></returns>
    public static Point2d ProjectUV(this Plane plane, Point3d point)
    {
      // u and v are measured along the plane's own axes from its origin.
      plane.ClosestParameter(point, out var u, out var v);
      return new Point2d(u, v);
    }

    /// <summary>
    /// Extract UVW domain coordinates from a model space point.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="point"></param>
    /// <returns></returns>
    public static Point3d ProjectUVW(this Plane plane, Point3d point)
    {
      plane.ClosestParameter(point, out var u, out var v);
      // The W component is the signed distance, positive on the side the plane normal points to.
      return new Point3d(u, v, plane.DistanceTo(point));
    }

    /// <summary>
    /// Obtain a model space position from a UV domain coordinate.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="uv"></param>
    /// <returns></returns>
    public static Point3d PointAt(this Plane plane, Point2d uv)
    {
      return plane.PointAt(uv.X, uv.Y);
    }

    /// <summary>
    /// Obtain a model space position from a UVW domain coordinate.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="uvw"></param>
    /// <returns></returns>
    public static Point3d PointAt(this Plane plane, Point3d uvw)
    {
      return plane.PointAt(uvw.X, uvw.Y, uvw.Z);
    }

    /// <summary>
    /// Intersect a line with a plane and remap the intersection parameter into a domain.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="line"></param>
    /// <param name="domain0"></param>
    /// <param name="domain1"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static bool IntersectWithLine(this Plane plane, Line line, double domain0, double domain1, out double t)
    {
      // When both ends lie in the plane within 1e-12, every parameter is an intersection, and
      // domain0 is reported.
      if (Math.Abs(plane.DistanceTo(line.From)) < 1e-12 && Math.Abs(plane.DistanceTo(line.To)) < 1e-12)
      {
        t = domain0;
        return true;
      }

      // LinePlane fails when the line is parallel to the plane. t is then set to NaN.
      if (!Intersection.LinePlane(line, plane, out t))
      {
        t = double.NaN;
        return false;
      }

      // Hits outside the segment return false, and t keeps the raw unmapped line parameter.
      if (t < 0.0 || t > 1.0)
        return false;

      // Parameters within 1e-12 of an end snap exactly to the domain bounds. Otherwise the remap
      // is linear: t = 0.25 with domain 10..20 gives 12.5.
      if (t < 1e-12)
        t = domain0;
      else if (t > 1.0 - 1e-12)
        t = domain1;
      else
        t = domain0 + t * (domain1 - domain0);
      return true;
    }

    /// <summary>
    /// Compute the angle of a point around a given reference plane.
    /// </summary>
    /// <param name="plane">Reference plane around which to rotate.</param>
    /// <param name="xyz">Model space point to interrogate.</param>
    /// <returns>The angle in radians, measured from the plane x-axis towards the y-axis.</returns>
    public static double Angle(this Plane plane, Point3d xyz)
    {
      plane.ClosestParameter(xyz, out var u, out var v);
      // Atan2 returns values in (−π, π]. A point on the plane normal has u = v = 0 and yields 0.
      return Math.Atan2(v, u);
    }
    #endregion

    #region VECTOR EXTENSIONS
    /// <summary>
    /// Compute the angle that the direction of <paramref name="a"/> must
    /// be rotated to end up perfectly colinear with the direction of <paramref name="b"/>.
    /// </summary>
    /// <param name="a">First vector.</param>
    /// <param name="b">Second vector.</param>
    /// <param name="clockWise">The clockwise angle from <paramref name="a"/>
    /// to reach <paramref name="b"/>; <c>NaN</c> if angle cannot be computed or if vectors are invalid.</param>
    /// <param name="anticlockWise">The anticlockwise angle from <paramref name="a"/>
    /// to reach <paramref name="b"/>; <c>NaN</c> if angle cannot be computed or if vectors are invalid.</param>
    /// <returns>True if the angle can be computed, false otherwise.</returns>
    public static bool Angle(this Vector2d a, Vector2d b, out double clockWise, out double anticlockWise)
    {
      if (a.IsValid && b.IsValid)
      {
        // Vectors this short have no usable direction, so no angle is defined.
        if (a.IsTiny(1e-64) || b.IsTiny(1e-64))
        {
          clockWise = double.NaN;
          anticlockWise = double.NaN;
          return false;
        }

        // Raw Atan2 angles lie in (−π, π].
        var angleA = Math.Atan2(a.Y, a.X);
        var angleB = Math.Atan2(b.Y, b.X);

        // One difference gives one turning direction, and its complement to 2π gives the other, so
        // the two always sum to 2π. With a = X and b = Y: anticlockwise is π/2 and clockwise is
        // 3π/2. Equal directions give a clockwise angle of 0 and an anticlockwise angle of 2π.
        if (angleA < angleB)
        {
          anticlockWise = angleB - angleA;
          clockWise = Math.PI * 2 - anticlockWise;

        }
        else
        {
          clockWise = angleA - angleB;
          anticlockWise = Math.PI * 2 - clockWise;
        }

        return true;
      }

      clockWise = double.NaN;
      anticlockWise = double.NaN;
      return false;
    }

    /// <summary>
    /// Align one vector to another by negating the vector that is further
    /// away from the guide vector.
    /// </summary>
    /// <param name="vector">Vector to test.</param>
    /// <param name="guide">Vector to align with.</param>
    public static Vector2d Flip(this Vector2d vector, Vector2d guide)
    {
      // The closest vector already wins.
      double dx = vector.X - guide.X, dy = vector.Y - guide.Y;
      // Squared distances from vector and from −vector to guide are compared. A tie, for example
      // when vector is perpendicular to guide, keeps vector unchanged.
      double lrp = (dx * dx) + (dy * dy);
      dx = -vector.X - guide.X;
      dy = -vector.Y - guide.Y;
      double lrn = (dx * dx) + (dy * dy);
      if (lrp <= lrn) return vector;

      return new Vector2d(-vector.X, -vector.Y);
    }

    /// <summary>
    /// Align one vector to another by negating the vector that is further
    /// away from the guide vector.
    /// </summary>
    /// <param name="vector">Vector to test.</param>
    /// <param name="guide">Vector to align with.</param>
    public static Vector3d Flip(this Vector3d vector, Vector3d guide)
    {
      // The closest vector already wins.
      double dx = vector.X - guide.X, dy = vector.Y - guide.Y, dz = vector.Z - guide.Z;
      // The same squared-distance comparison as the 2D overload, with a Z term added.
      double lrp = (dx * dx) + (dy * dy) + (dz * dz);
      dx = -vector.X - guide.X;
      dy = -vector.Y - guide.Y;
      dz = -vector.Z - guide.Z;
      double lrn = (dx * dx) + (dy * dy) + (dz * dz);
      if (lrp <= lrn) return vector;

      return new Vector3d(-vector.X, -vector.Y, -vector.Z);
    }
    #endregion

    #region Plane equality
    /// <summary>
    /// Compare one plane to another. This method simply compares origins,
    /// then x-axis, then y-axis. It does not compare z-axis.
    /// </summary>
    /// <param name="plane">Plane to compare source with.</param>
    /// <param name="other">Plane to compare target against.</param>
    /// <returns></returns>
    public static int CompareTo(this Plane plane, Plane other)
    {
      // This is a lexicographic order: origin first, then X axis, then Y axis. Planes that differ
      // only in Z axis compare as 0.
      var ox = plane.Origin.CompareTo(other.Origin);
      if (ox != 0) return ox;

      var xa = plane.XAxis.CompareTo(other.XAxis);
      if (xa != 0) return xa;

      var ya = plane.YAxis.CompareTo(other.YAxis);
      if (ya != 0) return ya;

      return 0;
    }
    #endregion

    #region SUPPORT FOR MATH.NET & RHINOCOMMON
    /// <summary>
    /// Create a MathNet matrix instance from a RhinoCommon matrix instance.
    /// </summary>
    /// <param name="matrix"></param>
    /// <returns></returns>
    public static MathNet.Numerics.LinearAlgebra.Double.Matrix ToMathNetMatrix(this Matrix matrix)
    {
      // MathNet's DenseMatrix array constructor reads storage in column-major order, so cells are
      // filled column by column. The 2×2 matrix [[a,b],[c,d]] becomes {a,c,b,d}.
      var rows = matrix.RowCount;
      var columns = matrix.ColumnCount;
      var elements = new double[rows * columns];
      var index = 0;
      for (var c = 0; c < columns; c++)
      {
        for (var r = 0; r < rows; r++)
          elements[index++] = matrix[r, c];
      }

      return new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(rows, columns, elements);
    }

    /// <summary>
    /// Create a RhinoCommon matrix instance from a MathNet matrix instance.
    /// </summary>
    /// <param name="matrix"></param>
    /// <returns></returns>
    public static Matrix ToRhinoCommonMatrix(this MathNet.Numerics.LinearAlgebra.Matrix<double> matrix)
    {
      var rows = matrix.RowCount;
      var columns = matrix.ColumnCount;
      var result = new Matrix(rows, columns);
      // Cells are copied through the indexer, so the source can use any MathNet storage type.
      for (var r = 0; r < rows; r++)
      {
        for (var c = 0; c < columns; c++)
          result[r, c] = matrix[r, c];
      }

      return result;
    }
    #endregion

    #region Root-Finding
    /// <summary>
    /// Find a parameter along an axis where the field magnitude equals a target value.
    /// </summary>
    /// <param name="field">Field to sample.</param>
    /// <param name="target">Magnitude to search for.</param>
    /// <param name="axis">Line along which the field is sampled, searched within [0, 1].</param>
    /// <param name="parameter">The parameter on <paramref name="axis"/> that was found.</param>
    /// <returns>True if the target magnitude was found, false otherwise.</returns>
    public static bool FindMagnitude(this Field field, double target, Line axis, out double parameter)
    {
      // [t0,t1] is the current bracket on the axis. m0 and m1 always hold the field scalar at
      // those two parameters.
      var t0 = 0.0;
      var t1 = 1.0;
      double Middle() => t0 * 0.5 + t1 * 0.5;

      var m0 = field.ScalarAt(axis.PointAt(t0));
      var m1 = field.ScalarAt(axis.PointAt(t1));

      // The loop runs at most 99 passes before giving up.
      for (var i = 1; i < 100; ++i)
      {
        // One of the two ends is close enough to the target.
        if (FloatingPointExtensionMethods.NumbersBetween(m0, target) < 16)
        {
          parameter = t0;
          return true;
        }

        if (FloatingPointExtensionMethods.NumbersBetween(m1, target) < 16)
        {
          parameter = t1;
          return true;
        }

        // The target does not lie between the two magnitudes.
        if ((m0 < target && m1 < target) || (m0 > target && m1 > target))
        {
          parameter = Middle();
          return false;
        }

        // Interpolate linearly between the two ends.
        var unit = (target - m0) / (m1 - m0);
        unit = (1.0 - unit) * t0 + unit * t1;

        var newt = axis.PointAt(unit);
        var news = field.ScalarAt(newt);

        // The interpolated sample is close enough to the target.
        if (FloatingPointExtensionMethods.NumbersBetween(news, target) < 16)
        {
          parameter = unit;
          return true;
        }

        // The replaced end is the one whose magnitude lies on the same side of target as the new
        // sample. This keeps the target bracketed.
        if (news < target)
        {
          if (m0 < target)
          {
            t0 = unit;
            m0 = news;
          }
          else
          {
            t1 = unit;
            m1 = news;
          }
        }
        else if (news > target)
        {
          if (m0 < target)
          {
            t1 = unit;
            m1 = news;
          }
          else
          {
            t0 = unit;
            m0 = news;
          }
        }

        // We've hit the precision limit.
        if (FloatingPointExtensionMethods.NumbersBetween(t0, t1) < 16)
        {
          parameter = t0;
          return false;
        }
      }

      // Worst case scenario.
      parameter = Middle();
      return false;
    }

    #endregion

    #region RAY3D
    public static double ClosestParameter(this Ray3d ray, Point3d point)
    {
      // Line(Point3d, Vector3d) spans from Position to Position + Direction. Parameters are
      // therefore in units of Direction's length.
      var line = new Line(ray.Position, ray.Direction);
      // Clipping at 0 maps points behind the ray origin to the origin itself.
      return line.ClosestParameter(point).Clip(0.0, double.PositiveInfinity);
    }

    public static double DistanceTo(this Ray3d ray, Point3d point)
    {
      var line = new Line(ray.Position, ray.Direction);
      // Points behind the ray origin measure their distance to Position, not to the infinite line.
      var parm = line.ClosestParameter(point).Clip(0.0, double.PositiveInfinity);
      var punt = line.PointAt(parm);
      return punt.DistanceTo(point);
    }
    #endregion
  }
}
