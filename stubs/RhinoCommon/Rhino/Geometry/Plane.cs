// Stand-in for the host SDK: Rhino.Geometry.Plane (an origin with three orthonormal axes).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Plane : IEquatable<Plane>
  {
    Point3d m_origin;
    Vector3d m_xaxis, m_yaxis, m_zaxis;

    public Plane(Plane other) { this = other; }

    public Plane(Point3d origin, Vector3d normal)
    {
      m_origin = origin;
      m_zaxis = normal;
      m_zaxis.Unitize();
      m_xaxis = Vector3d.Zero;
      m_xaxis.PerpendicularTo(m_zaxis);
      m_xaxis.Unitize();
      m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis);
      m_yaxis.Unitize();
    }

    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      m_origin = origin;
      m_xaxis = xDirection;
      m_xaxis.Unitize();
      m_zaxis = Vector3d.CrossProduct(xDirection, yDirection);
      m_zaxis.Unitize();
      m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis);
      m_yaxis.Unitize();
    }

    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }

    /// <summary>The plane a*x + b*y + c*z + d = 0.</summary>
    public Plane(double a, double b, double c, double d)
    {
      var n = new Vector3d(a, b, c);
      double l2 = n.SquareLength;
      var origin = l2 > 0 ? new Point3d(-d * a / l2, -d * b / l2, -d * c / l2) : Point3d.Unset;
      this = new Plane(origin, n);
    }

    public static Plane CreateFromFrame(Point3d origin, Vector3d xDirection, Vector3d yDirection) => new Plane(origin, xDirection, yDirection);

    public static Plane WorldXY => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.XAxis, m_yaxis = Vector3d.YAxis, m_zaxis = Vector3d.ZAxis };
    public static Plane WorldYZ => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.YAxis, m_yaxis = Vector3d.ZAxis, m_zaxis = Vector3d.XAxis };
    public static Plane WorldZX => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.ZAxis, m_yaxis = Vector3d.XAxis, m_zaxis = Vector3d.YAxis };
    public static Plane Unset => new Plane { m_origin = Point3d.Unset, m_xaxis = Vector3d.Unset, m_yaxis = Vector3d.Unset, m_zaxis = Vector3d.Unset };

    public Point3d Origin { get => m_origin; set => m_origin = value; }
    public double OriginX { get => m_origin.X; set => m_origin.X = value; }
    public double OriginY { get => m_origin.Y; set => m_origin.Y = value; }
    public double OriginZ { get => m_origin.Z; set => m_origin.Z = value; }
    public Vector3d XAxis { get => m_xaxis; set => m_xaxis = value; }
    public Vector3d YAxis { get => m_yaxis; set => m_yaxis = value; }
    public Vector3d ZAxis { get => m_zaxis; set => m_zaxis = value; }
    public Vector3d Normal => m_zaxis;

    public bool IsValid
    {
      get
      {
        if (!m_origin.IsValid || !m_xaxis.IsValid || !m_yaxis.IsValid || !m_zaxis.IsValid) return false;
        const double tol = RhinoMath.SqrtEpsilon;
        if (Math.Abs(m_xaxis.Length - 1) > tol || Math.Abs(m_yaxis.Length - 1) > tol || Math.Abs(m_zaxis.Length - 1) > tol) return false;
        if (Math.Abs(m_xaxis * m_yaxis) > tol || Math.Abs(m_yaxis * m_zaxis) > tol || Math.Abs(m_zaxis * m_xaxis) > tol) return false;
        return Vector3d.CrossProduct(m_xaxis, m_yaxis) * m_zaxis > 0;
      }
    }

    public Point3d PointAt(double u, double v) => m_origin + u * m_xaxis + v * m_yaxis;
    public Point3d PointAt(double u, double v, double w) => m_origin + u * m_xaxis + v * m_yaxis + w * m_zaxis;

    public bool ClosestParameter(Point3d testPoint, out double s, out double t)
    {
      var v = testPoint - m_origin;
      s = v * m_xaxis;
      t = v * m_yaxis;
      return IsValid || (m_origin.IsValid && m_xaxis.IsValid && m_yaxis.IsValid);
    }

    public Point3d ClosestPoint(Point3d testPoint)
    {
      ClosestParameter(testPoint, out double s, out double t);
      return PointAt(s, t);
    }

    /// <summary>Signed distance, positive on the side the normal points to.</summary>
    public double DistanceTo(Point3d testPoint) => (testPoint - m_origin) * m_zaxis;

    public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
    {
      var v = ptSample - m_origin;
      ptPlane = new Point3d(v * m_xaxis, v * m_yaxis, v * m_zaxis);
      return true;
    }

    public double[] GetPlaneEquation()
      => new[] { m_zaxis.X, m_zaxis.Y, m_zaxis.Z, -(m_zaxis.X * m_origin.X + m_zaxis.Y * m_origin.Y + m_zaxis.Z * m_origin.Z) };

    public bool Transform(Transform xform)
    {
      if (!xform.IsValid) return false;
      var o = xform * m_origin;
      var x = xform * (m_origin + m_xaxis) - o;
      var y = xform * (m_origin + m_yaxis) - o;
      if (!o.IsValid || x.IsTiny() || y.IsTiny() || Vector3d.CrossProduct(x, y).IsTiny()) return false;
      this = new Plane(o, x, y);
      return true;
    }

    public bool Translate(Vector3d delta)
    {
      if (!delta.IsValid) return false;
      m_origin += delta;
      return true;
    }

    public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, m_origin);

    public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
    {
      if (!axis.IsValid || axis.IsTiny() || !RhinoMath.IsValidDouble(angle)) return false;
      var xf = Geometry.Transform.Rotation(angle, axis, centerOfRotation);
      m_origin = xf * m_origin;
      m_xaxis = xf * m_xaxis;
      m_yaxis = xf * m_yaxis;
      m_zaxis = xf * m_zaxis;
      return true;
    }

    /// <summary>Swaps the X and Y axes and reverses the normal.</summary>
    public bool Flip()
    {
      var x = m_xaxis;
      m_xaxis = m_yaxis;
      m_yaxis = x;
      m_zaxis = -m_zaxis;
      return true;
    }

    /// <summary>True when the other plane's origin lies within the tolerance of this plane and the normals are parallel.</summary>
    public bool IsCoplanar(Plane testPlane, double tolerance)
    {
      if (Math.Abs(DistanceTo(testPlane.Origin)) > tolerance) return false;
      return 1.0 - Math.Abs(m_zaxis * testPlane.ZAxis) <= Math.Max(tolerance, RhinoMath.SqrtEpsilon);
    }

    public bool EpsilonEquals(Plane other, double epsilon)
      => m_origin.EpsilonEquals(other.m_origin, epsilon) && m_xaxis.EpsilonEquals(other.m_xaxis, epsilon)
      && m_yaxis.EpsilonEquals(other.m_yaxis, epsilon) && m_zaxis.EpsilonEquals(other.m_zaxis, epsilon);

    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
      => FitPlaneToPoints(points, out plane, out double _);

    /// <summary>Least-squares plane: through the centroid, normal along the direction of least spread.</summary>
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
    {
      plane = Unset;
      maximumDeviation = 0.0;
      if (points == null) return PlaneFitResult.Failure;
      var list = new List<Point3d>(points);
      var result = PrincipalAxes(list, out var centroid, out var axes, out var values);
      if (result == PlaneFitResult.Failure) return result;

      var x = axes[0];
      var z = axes[2];
      // Orient the normal along the winding of the points (Newell's method) where it has one.
      var newell = Vector3d.Zero;
      for (int i = 0; i < list.Count; i++)
      {
        var a = list[i] - centroid;
        var b = list[(i + 1) % list.Count] - centroid;
        newell += Vector3d.CrossProduct(a, b);
      }
      if (newell * z < 0) z = -z;
      plane = new Plane(centroid, x, Vector3d.CrossProduct(z, x));
      foreach (var p in list) maximumDeviation = Math.Max(maximumDeviation, Math.Abs(plane.DistanceTo(p)));
      return result;
    }

    /// <summary>
    /// Centroid and principal directions of a point set, sorted from the largest spread to the smallest.
    /// Failure when there are no points or all coincide, Inaccurate when they do not span a plane.
    /// </summary>
    internal static PlaneFitResult PrincipalAxes(IList<Point3d> points, out Point3d centroid, out Vector3d[] axes, out double[] values)
    {
      centroid = Point3d.Unset;
      axes = null;
      values = null;
      if (points == null || points.Count == 0) return PlaneFitResult.Failure;
      double cx = 0, cy = 0, cz = 0;
      foreach (var p in points) { cx += p.X; cy += p.Y; cz += p.Z; }
      int n = points.Count;
      centroid = new Point3d(cx / n, cy / n, cz / n);
      var m = new double[3, 3];
      foreach (var p in points)
      {
        var d = p - centroid;
        for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) m[r, c] += d[r] * d[c];
      }
      JacobiEigen(m, out values, out axes);
      double scale = Math.Max(values[0], 0.0);
      if (!(scale > 0.0) || double.IsNaN(scale)) return PlaneFitResult.Failure;
      return values[1] <= scale * 1e-20 ? PlaneFitResult.Inaccurate : PlaneFitResult.Success;
    }

    // Eigen decomposition of a symmetric 3x3 matrix; values sorted descending with unit vectors.
    static void JacobiEigen(double[,] a, out double[] values, out Vector3d[] vectors)
    {
      var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
      for (int sweep = 0; sweep < 64; sweep++)
      {
        double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
        if (off < 1e-300) break;
        for (int p = 0; p < 2; p++)
          for (int q = p + 1; q < 3; q++)
          {
            if (a[p, q] == 0.0) continue;
            double theta = (a[q, q] - a[p, p]) / (2.0 * a[p, q]);
            double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
            if (theta == 0.0) t = 1.0;
            double c = 1.0 / Math.Sqrt(t * t + 1.0), s = t * c;
            for (int k = 0; k < 3; k++)
            {
              double akp = a[k, p], akq = a[k, q];
              a[k, p] = c * akp - s * akq;
              a[k, q] = s * akp + c * akq;
            }
            for (int k = 0; k < 3; k++)
            {
              double apk = a[p, k], aqk = a[q, k];
              a[p, k] = c * apk - s * aqk;
              a[q, k] = s * apk + c * aqk;
            }
            for (int k = 0; k < 3; k++)
            {
              double vkp = v[k, p], vkq = v[k, q];
              v[k, p] = c * vkp - s * vkq;
              v[k, q] = s * vkp + c * vkq;
            }
          }
      }
      var order = new[] { 0, 1, 2 };
      Array.Sort(order, (i, j) => a[j, j].CompareTo(a[i, i]));
      values = new double[3];
      vectors = new Vector3d[3];
      for (int i = 0; i < 3; i++)
      {
        int k = order[i];
        values[i] = a[k, k];
        vectors[i] = new Vector3d(v[0, k], v[1, k], v[2, k]);
        vectors[i].Unitize();
      }
    }

    public static bool operator ==(Plane a, Plane b) => a.Equals(b);
    public static bool operator !=(Plane a, Plane b) => !a.Equals(b);
    public bool Equals(Plane other) => m_origin == other.m_origin && m_xaxis == other.m_xaxis && m_yaxis == other.m_yaxis && m_zaxis == other.m_zaxis;
    public override bool Equals(object obj) => obj is Plane p && Equals(p);
    public override int GetHashCode() => m_origin.GetHashCode() ^ m_xaxis.GetHashCode() ^ m_yaxis.GetHashCode() ^ m_zaxis.GetHashCode();
    public override string ToString()
      => string.Format(CultureInfo.InvariantCulture, "Origin={0} XAxis={1}, YAxis={2}, ZAxis={3}", m_origin, m_xaxis, m_yaxis, m_zaxis);
  }
}
