using Eto.Drawing;
using Grasshopper2.Types.Fields;
using MathNet.Numerics.LinearAlgebra.Double;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;
using Matrix = Rhino.Geometry.Matrix;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Provides Eto extension methods for Point and Vector objects
  /// </summary>
  public static class VectorExtensionMethods
  {
    /// <summary>
    /// Converts an Eto.SizeF to an Eto.Size. Note that coordinate loss may occur due to the rounding operation
    /// </summary>
    /// <param name="point">Original Eto.SizeF</param>
    /// <returns>Eto.Size</returns>
    public static Size ToSize(this SizeF point)
    {
      // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4, and it throws on
      // values outside int range.
      int w = Convert.ToInt32(point.Width);
      int h = Convert.ToInt32(point.Height);
      return new Size(w, h);
    }

    /// <summary>
    /// Converts an Rhino.Geometry.Vector3d to an Eto.SizeF.
    /// </summary>
    /// <param name="vector">Original Rhino.Geometry.Vector3d</param>
    /// <returns>Eto.SizeF</returns>
    public static SizeF ToSizeF(this Vector3d vector)
    {
      return new SizeF((float)vector.X, (float)vector.Y);
    }

    /// <summary>
    /// Converts an Rhino.Geometry.Vector2d to an Eto.SizeF.
    /// </summary>
    /// <param name="vector">Original Rhino.Geometry.Vector2d</param>
    /// <returns>Eto.SizeF</returns>
    public static SizeF ToSizeF(this Vector2d vector)
    {
      return new SizeF((float)vector.X, (float)vector.Y);
    }

    /// <summary>
    /// Converts an Eto.SizeF to an Rhino.Geometry.Vector2d.
    /// </summary>
    /// <param name="size">Original Eto.SizeF</param>
    /// <returns>Rhino.Geometry.Vector2d</returns>
    public static Vector2d To2d(this SizeF size)
    {
      return new Vector2d(size.Width, size.Height);
    }

    /// <summary>
    /// Converts an Eto.SizeF to an Rhino.Geometry.Vector3d.
    /// </summary>
    /// <param name="size">Original Eto.SizeF.</param>
    /// <returns>Rhino.Geometry.Vector3d</returns>
    public static Vector3d To3d(this SizeF size)
    {
      return new Vector3d(size.Width, size.Height, 0);
    }

    /// <summary>
    /// Converts an Rhino.Geometry.Vector2d to an Rhino.Geometry.Vector3d.
    /// </summary>
    /// <param name="vector">Original Rhino.Geometry.Vector2d</param>
    public static Vector3d To3d(this Vector2d vector)
    {
      return new Vector3d(vector.X, vector.Y, 0);
    }

    public static Vector3d To3d(this Vector3f vector)
    {
      return new Vector3d(vector.X, vector.Y, vector.Z);
    }

    /// <summary>
    /// Converts an Rhino.Geometry.Vector3d to an Rhino.Geometry.Vector2d.
    /// </summary>
    /// <param name="vector">Original Rhino.Geometry.Vector3d</param>
    public static Vector2d To2d(this Vector3d vector)
    {
      return new Vector2d(vector.X, vector.Y);
    }

    public static Vector3f To3f(this Vector3d vector)
    {
      return new Vector3f((float)vector.X, (float)vector.Y, (float)vector.Z);
    }

    public static Point3d To3d(this Point3f point)
    {
      return new Point3d(point.X, point.Y, point.Z);
    }

    /// <summary>
    /// Creates a unit vector that is perpendicular to given unit coordinates.
    /// </summary>
    /// <param name="vector">A unit vector.</param>
    /// <returns>A perpendicular unit vector.</returns>
    public static Vector3d CreatePerpendicular(this Vector3d vector)
    {
      // Rotates the X axis by the rotation taking Z onto the vector, giving a vector perpendicular
      // to it.
      return vector.CreatePerpendicular(Vector3d.ZAxis, Vector3d.XAxis);
    }

    /// <summary>
    /// Creates a vector that is perpendicular to given unit coordinates.
    /// </summary>
    /// <param name="vector">A unit vector.</param>
    /// <param name="primary">A primary unit reference vector</param>
    /// <param name="secondary">A secondary unit reference vector.</param>
    /// <returns>A perpendicular unit vector.</returns>
    public static Vector3d CreatePerpendicular(this Vector3d vector, Vector3d primary, Vector3d secondary)
    {
      // The result is perpendicular only if primary is perpendicular to secondary and both are
      // unit length.
      Transform perpendicular = Transform.Rotation(primary, vector, Point3d.Origin);
      Vector3d axis = secondary;
      axis.Transform(perpendicular);
      return axis;
    }

    /// <summary>
    /// Slerps one vector to another - recommended domain is [0.0, 1.0], but any float value
    /// can be used.
    /// </summary>
    public static Vector3d Slerp(this Vector3d vector, Vector3d other, double factor)
    {
      // Exact endpoints return the inputs unchanged, avoiding rounding from the rotation.
      if (factor == 0d)
        return vector;

      if (factor == 1d)
        return other;

      // Interpolate between the lengths if either are almost zero:
      double opposite = 1.0 - factor;
      double l1 = vector.Length;
      double l2 = other.Length;

      // A near-zero vector has no direction, so a plain linear blend is used.
      if (l1 < 1e-32 || l2 < 1e-32)
        return (opposite * vector) + (factor * other);

      // Get a unit length for interpolating between l1 and l2
      double l = (opposite * l1) + (factor * l2);

      // Make both input vectors unit coordinates:
      Vector3d v1 = vector / l1;
      // The result rotates v1 by factor times the angle and rescales to the blended length l;
      // lengths 1 and 3 at factor 0.5 give length 2.
      Vector3d v2 = other / l2;

      // compute the rotation axis:
      Vector3d axis = Vector3d.CrossProduct(v1, v2);

      // compute the cos between the input unit vectors to get our angle
      double omega = Math.Atan2(axis.Length, v1 * v2);

      // we need to rotate this vector by the interpolated angle (factor * omega)
      // but we need an axis to do this. 
      // There are basically two situations here:
      // one where the input vectors are parallel and one where they are not.

      // if the vectors are parallel or antiparallel:
      if (axis.Length < 1e-24)
      {
        // If the vectors end up close, we can just trivially return v1, while 
        // if they end up opposite, we need to choose an axis of rotation.
        if (omega < Math.PI / 2.0)
          return l * v1; // Just return v1 interpolated to the new length. No slerping required.

        // Finally, we need to choose some axis that is normal to v1 and stores it back in axis.
        axis.PerpendicularTo(v1);
        // (Presumably there are infinite possible axes of rotation at this point, so we just choose one.)
      }

      // At this point axis holds a usable rotation axis.

      // compute the quaternion:
      Quaternion quat = Quaternion.Rotation(factor * omega, axis);

      // apply the computed rotation to the first unit vector of the input.
      return l * quat.Rotate(v1);
    }

    /// <summary>
    /// Computes average of a series of 3D points.
    /// </summary>
    public static Point3d Average(this IEnumerable<Point3d> points)
    {
      // The sequence is enumerated once, so one-pass sources work.
      int count = 0;
      double sumX = 0.0, sumY = 0.0, sumZ = 0.0;

      foreach (Point3d point in points)
      {
        count++;

        sumX += point.X;
        sumY += point.Y;
        sumZ += point.Z;
      }

      // An empty input throws instead of returning a NaN point.
      if (count == 0)
        throw new ArgumentException(@"At least one point must be supplied.");

      double v = 1.0 / count;
      return new Point3d(sumX * v, sumY * v, sumZ * v);
    }

    public static Point3d Average(this Point3d[] points)
    {
      if (points.Length == 0)
        throw new ArgumentException(@"At least one point must be supplied.");

      double sumX = 0.0, sumY = 0.0, sumZ = 0.0;

      for (int i = 0; i < points.Length; i++)
      {
        sumX += points[i].X;
        sumY += points[i].Y;
        sumZ += points[i].Z;
      }

      var v = 1.0 / points.Length;
      return new Point3d(sumX * v, sumY * v, sumZ * v);
    }

    /// <summary>
    /// Transforms a vector as if it were the normal of a plane located at <paramref name="anchor"/>.
    /// The direction of the transformed normal is returned, scaled to the length of the original vector.
    /// </summary>
    /// <param name="vector"></param>
    /// <param name="transform"></param>
    /// <param name="anchor"></param>
    public static Vector3d TransformDirection(this Vector3d vector, Transform transform, Point3d anchor)
    {
      // Transforming a plane carries the normal through non-uniform transforms correctly, which
      // transforming the vector directly would not.
      Plane plane = new Plane(anchor, vector);
      plane.Transform(transform);

      Vector3d normal = plane.ZAxis;

      // Only direction is taken from the transformed plane; the original length is restored.
      normal.Unitize();
      return normal * vector.Length;
    }

    /// <summary>
    /// Returns true if this matrix is of the required size.
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="rowCount"></param>
    /// <param name="columnCount"></param>
    public static bool IsSize(this Matrix matrix, int rowCount, int columnCount)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      return matrix.RowCount == rowCount && matrix.ColumnCount == columnCount;
    }

    /// <summary>
    /// Returns true if this matrix is of the required size.
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="sizes"></param>
    public static bool IsSize(this Matrix matrix, params (int rowCount, int columnCount)[] sizes)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      // True when the matrix matches any listed size; an empty list gives false.
      foreach ((int rowCount, int columnCount) in sizes)
      {
        if (matrix.RowCount == rowCount && matrix.ColumnCount == columnCount)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the parameter interval that is represented by the projection of a bounding box onto this line.
    /// </summary>
    /// <param name="line"></param>
    /// <param name="box"></param>
    public static Interval LineSpan(this Line line, BoundingBox box)
    {
      return line.LineSpan(box.GetCorners());
    }

    /// <summary>
    /// Returns the parameter interval that is represented by the projection of a box onto this line.
    /// </summary>
    /// <param name="line"></param>
    /// <param name="box"></param>
    public static Interval LineSpan(this Line line, Box box)
    {
      return line.LineSpan(box.GetCorners());
    }

    /// <summary>
    /// Returns the parameter interval that is represented by the projection of an array of points onto this line.
    /// </summary>
    /// <param name="line"></param>
    /// <param name="points"></param>
    public static Interval LineSpan(this Line line, params Point3d[] points)
    {
      return line.LineSpan((IEnumerable<Point3d>)points);
    }

    /// <summary>
    /// Returns the parameter interval that is represented by the projection of a sequence of points onto this line.
    /// </summary>
    /// <param name="line"></param>
    /// <param name="points"></param>
    public static Interval LineSpan(this Line line, IEnumerable<Point3d> points)
    {
      // An empty sequence returns the interval from +∞ to −∞.
      double min = double.PositiveInfinity;
      double max = double.NegativeInfinity;

      foreach (Point3d point in points)
      {
        // Parameters are not clamped to [0, 1], so points beyond the ends give values outside it.
        double t = line.ClosestParameter(point);
        min = Math.Min(min, t);
        max = Math.Max(max, t);
      }

      return new Interval(min, max);
    }

    /// <summary>
    /// Converts a matrix to a vector. An ArgumentException is thrown if this matrix
    /// does not contain exactly 3 cells: 3 rows by 1 column or 3 columns by 1 row.
    /// </summary>
    /// <param name="matrix"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static Vector3d ToVector3d(this Matrix matrix)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      // Only column and row layouts are accepted; any other shape throws.
      if (matrix.RowCount == 3 && matrix.ColumnCount == 1)
      {
        double x = matrix[0, 0];
        double y = matrix[1, 0];
        double z = matrix[2, 0];
        return new Vector3d(x, y, z);
      }
      else if (matrix.RowCount == 1 && matrix.ColumnCount == 3)
      {
        double x = matrix[0, 0];
        double y = matrix[0, 1];
        double z = matrix[0, 2];
        return new Vector3d(x, y, z);
      }
      else
        throw new ArgumentException("Only matrices with exactly three cells can be treated as vectors.");
    }

    /// <summary>
    /// Converts a matrix to a point. An ArgumentException is thrown if this matrix
    /// does not contain exactly 3 cells: 3 rows by 1 column or 3 columns by 1 row.
    /// </summary>
    /// <param name="matrix"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static Point3d ToPoint3d(this Matrix matrix)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      if (matrix.RowCount == 3 && matrix.ColumnCount == 1)
      {
        double x = matrix[0, 0];
        double y = matrix[1, 0];
        double z = matrix[2, 0];
        return new Point3d(x, y, z);
      }
      else if (matrix.RowCount == 1 && matrix.ColumnCount == 3)
      {
        double x = matrix[0, 0];
        double y = matrix[0, 1];
        double z = matrix[0, 2];
        return new Point3d(x, y, z);
      }
      else
        throw new ArgumentException("Only matrices with exactly three cells can be treated as points.");
    }

    /// <summary>
    /// Converts a matrix to a complex number. An ArgumentException is thrown if this matrix
    /// does not contain exactly 2 cells: 2 rows by 1 column or 2 columns by 1 row.
    /// </summary>
    /// <param name="matrix"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static Complex ToComplex(this Matrix matrix)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      if (matrix.RowCount == 2 && matrix.ColumnCount == 1)
      {
        return new Complex(matrix[0, 0], matrix[1, 0]);
      }
      else if (matrix.RowCount == 1 && matrix.ColumnCount == 2)
      {
        return new Complex(matrix[0, 0], matrix[0, 1]);
      }
      else
        throw new ArgumentException("Only matrices with exactly two cells can be treated as complex numbers.");
    }

    /// <summary>
    /// Converts a matrix to a transform. An ArgumentException is thrown if this matrix
    /// does not contain 3x3, 3x4 or 4x4 cells.
    /// </summary>
    /// <param name="matrix"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static Transform ToTransform(this Matrix matrix)
    {
      if (matrix is null)
        throw new ArgumentNullException(nameof(matrix));

      // Cells not copied keep their identity values, so a 3x3 input carries no translation and 3x4
      // keeps the bottom row 0,0,0,1.
      Transform xform = Transform.Identity;
      bool converted = false;
      if (matrix.RowCount == 3 && matrix.ColumnCount == 3)
      {
        converted = true;
        xform.M00 = matrix[0, 0];
        xform.M01 = matrix[0, 1];
        xform.M02 = matrix[0, 2];

        xform.M10 = matrix[1, 0];
        xform.M11 = matrix[1, 1];
        xform.M12 = matrix[1, 2];

        xform.M20 = matrix[2, 0];
        xform.M21 = matrix[2, 1];
        xform.M22 = matrix[2, 2];
      }
      else if (matrix.RowCount == 3 && matrix.ColumnCount == 4)
      {
        converted = true;
        xform.M00 = matrix[0, 0];
        xform.M01 = matrix[0, 1];
        xform.M02 = matrix[0, 2];
        xform.M03 = matrix[0, 3];

        xform.M10 = matrix[1, 0];
        xform.M11 = matrix[1, 1];
        xform.M12 = matrix[1, 2];
        xform.M13 = matrix[1, 3];

        xform.M20 = matrix[2, 0];
        xform.M21 = matrix[2, 1];
        xform.M22 = matrix[2, 2];
        xform.M23 = matrix[2, 3];
      }
      else if (matrix.RowCount == 4 && matrix.ColumnCount == 4)
      {
        converted = true;
        xform.M00 = matrix[0, 0];
        xform.M01 = matrix[0, 1];
        xform.M02 = matrix[0, 2];
        xform.M03 = matrix[0, 3];

        xform.M10 = matrix[1, 0];
        xform.M11 = matrix[1, 1];
        xform.M12 = matrix[1, 2];
        xform.M13 = matrix[1, 3];

        xform.M20 = matrix[2, 0];
        xform.M21 = matrix[2, 1];
        xform.M22 = matrix[2, 2];
        xform.M23 = matrix[2, 3];

        xform.M30 = matrix[3, 0];
        xform.M31 = matrix[3, 1];
        xform.M32 = matrix[3, 2];
        xform.M33 = matrix[3, 3];
      }

      if (!converted)
        throw new ArgumentException($"{matrix.ColumnCount}×{matrix.RowCount} matrix cannot be converted into a transform.");

      return xform;
    }

    /// <summary>
    /// Projects a 3d point in this plane's coordinate space to the UV. The result contains a (U, V) coordinate pair. No surface perimeter trimming is evaluated.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="point"></param>
    public static Point2d ProjectUV(this Plane plane, Point3d point)
    {
      // u and v are distances along the plane's axes from its origin.
      plane.ClosestParameter(point, out double u, out double v);
      return new Point2d(u, v);
    }

    /// <summary>
    /// Projects a 3d point in this plane's coordinate space to the UV. The result contains a (U, V, size) coordinate pair. No surface perimeter trimming is evaluated.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="point"></param>
    public static Point3d ProjectUVW(this Plane plane, Point3d point)
    {
      plane.ClosestParameter(point, out double u, out double v);

      // w is signed, positive on the side the plane's Z axis points to.
      double w = plane.DistanceTo(point);
      return new Point3d(u, v, w);
    }

    /// <summary>
    /// Converts a 2d UV point into a 3d point in the XY-plane.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="uv"></param>
    public static Point3d PointAt(this Plane plane, Point2d uv)
    {
      return plane.PointAt(uv.X, uv.Y);
    }

    /// <summary>
    /// Converts a 3d UVW point into a 3d point in the XY-plane.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="uvw"></param>
    public static Point3d PointAt(this Plane plane, Point3d uvw)
    {
      return plane.PointAt(uvw.X, uvw.Y, uvw.Z);
    }

    /// <summary>
    /// Returns true if the line segment intersects plane <paramref name="plane"/>.
    /// If true, the segment parameter of the intersection is remapped into the interval [<paramref name="domain0"/>, <paramref name="domain1"/>]
    /// and returned in <paramref name="t"/>. Parameters very close to either end of the segment snap to the domain limits.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="line"></param>
    /// <param name="domain0"></param>
    /// <param name="domain1"></param>
    /// <param name="t"></param>
    public static bool IntersectWithLine(this Plane plane, Line line, double domain0, double domain1, out double t)
    {
      // A segment lying in the plane counts as a hit at the domain start.
      if (Math.Abs(plane.DistanceTo(line.From)) < 1e-12 && Math.Abs(plane.DistanceTo(line.To)) < 1e-12)
      {
        t = domain0;
        return true;
      }

      if (!Intersection.LinePlane(line, plane, out t))
      {
        t = double.NaN;
        return false;
      }

      // Intersections on the infinite line beyond the segment ends are rejected.
      if (t < 0.0 || t > 1.0)
        return false;

      // Snapping puts near-end hits exactly on the domain limits instead of near them.
      if (t < 1e-12)
        t = domain0;
      else if (t > (1 - 1e-12))
        t = domain1;
      else
        t = domain0 + (t * (domain1 - domain0));

      return true;
    }

    /// <summary>
    /// Returns the right-handed angle between the plane's X axis and this point projected onto the plane.
    /// </summary>
    /// <param name="plane"></param>
    /// <param name="xyz"></param>
    public static double Angle(this Plane plane, Point3d xyz)
    {
      plane.ClosestParameter(xyz, out double x, out double y);
      // Ranges from -π to π, measured anticlockwise from the X axis about the plane normal.
      return Math.Atan2(y, x);
    }

    public static bool Angle(this Vector2d a, Vector2d b, out double clockWise, out double anticlockWise)
    {
      // ReSharper disable once CompareOfFloatsByEqualityOperator
      if (a.IsValid && b.IsValid)
      {
        // Zero-length vectors have no direction, so no angle is reported.
        if (a.IsTiny(1e-64) || b.IsTiny(1e-64))
        {
          clockWise = double.NaN;
          anticlockWise = double.NaN;
          return false;
        }

        double angleA = Math.Atan2(a.Y, a.X);
        double angleB = Math.Atan2(b.Y, b.X);

        // The two results always add up to 2π; a=(1,0), b=(0,1) gives anticlockwise π/2 and
        // clockwise 3π/2.
        if (angleA < angleB)
        {
          anticlockWise = angleB - angleA;
          clockWise = 2 * Math.PI - anticlockWise;
        }
        else
        {
          clockWise = angleA - angleB;
          anticlockWise = 2 * Math.PI - clockWise;
        }

        return true;
      }

      clockWise = double.NaN;
      anticlockWise = double.NaN;
      return false;
    }

    /// <summary>
    /// Returns the vector or its negation, whichever lies closer to the guide.
    /// </summary>
    public static Vector2d Flip(this Vector2d vector, Vector2d guide)
    {
      double dx = vector.X - guide.X;
      double dy = vector.Y - guide.Y;
      double fa = dx * dx + dy * dy;

      dx = -vector.X - guide.X;
      dy = -vector.Y - guide.Y;
      double fb = dx * dx + dy * dy;

      // If fa and fb are the same then this should be the exception, not the rule.
      // Also: testing for 'f < f' makes this function fail for NaN guides or vectors.
      if (fa <= fb)
        return vector;
      else
        return new Vector2d(-vector.X, -vector.Y);
    }

    public static Vector3d Flip(this Vector3d vector, Vector3d guide)
    {
      double dx = vector.X - guide.X;
      double dy = vector.Y - guide.Y;
      double dz = vector.Z - guide.Z;
      double fa = dx * dx + dy * dy + dz * dz;

      dx = -vector.X - guide.X;
      dy = -vector.Y - guide.Y;
      dz = -vector.Z - guide.Z;
      double fb = dx * dx + dy * dy + dz * dz;

      // If fa and fb are the same then this should be the exception, not the rule.
      // Also: testing for 'f < f' makes this function fail for NaN guides or vectors.
      if (fa <= fb)
        return vector;
      else
        return new Vector3d(-vector.X, -vector.Y, -vector.Z);
    }

    /// <summary>
    /// Orders by origin, then X axis, then Y axis; planes matching on all three compare equal
    /// whatever their Z axes.
    /// </summary>
    public static int CompareTo(this Plane plane, Plane other)
    {
      int result = plane.Origin.CompareTo(other.Origin);
      if (result != 0)
        return result;

      result = plane.XAxis.CompareTo(other.XAxis);
      if (result != 0)
        return result;

      result = plane.YAxis.CompareTo(other.YAxis);
      if (result != 0)
        return result;

      return 0; // ignore Z axis.
    }

    public static MathNet.Numerics.LinearAlgebra.Double.Matrix ToMathNetMatrix(this Matrix matrix)
    {
      int rowCount = matrix.RowCount;
      int columnCount = matrix.ColumnCount;

      // Values are laid out row by row before being handed to DenseMatrix.
      double[] array = new double[rowCount * columnCount];
      int index = 0;
      for (int i = 0; i < rowCount; i++)
      {
        for (int j = 0; j < columnCount; j++)
          array[index++] = matrix[i, j];
      }

      return new DenseMatrix(rowCount, columnCount, array);
    }

    public static Matrix ToRhinoCommonMatrix(this MathNet.Numerics.LinearAlgebra.Matrix<double> matrix)
    {
      int m = matrix.RowCount;
      int n = matrix.ColumnCount;
      Matrix result = new Matrix(m, n);
      for (int i = 0; i < m; i++)
      {
        for (int j = 0; j < n; j++)
          result[i, j] = matrix[i, j];
      }

      return result;
    }

    /// <summary>
    /// Makes a best approximation of the parameter along a line that matches a scalar value in a field,
    /// within a margin of 16 representable double values.
    /// </summary>
    /// <param name="field"></param>
    /// <param name="target"></param>
    /// <param name="axis"></param>
    public static bool FindMagnitude(this Field field, double target, Line axis, out double parameter)
    {
      // Searches the line's parameter range 0 to 1 using false position: interpolate between
      // bracket ends, then shrink the bracket.
      double t0 = 0.0;
      double t1 = 1.0;

      double Middle()
      {
        return 0.5 * t0 + 0.5 * t1;
      }

      double value0 = field.ScalarAt(axis.PointAt(t0));
      double value1 = field.ScalarAt(axis.PointAt(t1));

      for (int i = 1; i < 100; i++)
      {
        if (value0.NumbersBetween(target) < 16)
        {
          parameter = t0;
          return true;
        }

        if (value1.NumbersBetween(target) < 16)
        {
          parameter = t1;
          return true;
        }

        // If both values are outside the threshold,
        // we can stop because the target was outside our sample space.
        if ((value0 < target && value1 < target) || (value0 > target && value1 > target))
        {
          parameter = Middle();
          return false;
        }

        // Linear interpolation guess; values 2 and 6 with target 3 give d = 0.25 of the way from
        // t0 to t1.
        double d = (target - value0) / (value1 - value0);
        d = ((1 - d) * t0) + (d * t1);

        Point3d location = axis.PointAt(d);
        double value = field.ScalarAt(location);

        if (value.NumbersBetween(target) < 16)
        {
          parameter = d;
          return true;
        }

        // The new sample replaces whichever end lies on its own side of the target, keeping the
        // target bracketed.
        if (value < target)
        {
          if (value0 < target)
          {
            t0 = d;
            value0 = value;
          }
          else
          {
            t1 = d;
            value1 = value;
          }
        }
        else if (value > target)
        {
          if (value0 < target)
          {
            t1 = d;
            value1 = value;
          }
          else
          {
            t0 = d;
            value0 = value;
          }
        }

        // A bracket collapsed to 16 doubles wide cannot improve further, so t0 is returned as a
        // failure.
        if (t0.NumbersBetween(t1) < 16)
        {
          parameter = t0;
          return false;
        }
      }

      // Running out of iterations also reports failure with the bracket midpoint.
      parameter = Middle();
      return false;
    }

    public static double ClosestParameter(this Ray3d ray, Point3d point)
    {
      // This Line constructor treats the direction as an offset from the position, so parameter 1
      // lies one direction length along the ray.
      Line line = new Line(ray.Position, ray.Direction);
      // Clipping at zero keeps points behind the ray mapped to its start.
      return line.ClosestParameter(point).Clip(0.0, double.PositiveInfinity);
    }

    public static double DistanceTo(this Ray3d ray, Point3d point)
    {
      Line line = new Line(ray.Position, ray.Direction);
      var t = line.ClosestParameter(point).Clip(0.0, double.PositiveInfinity);
      return line.PointAt(t).DistanceTo(point);
    }
  }
}
