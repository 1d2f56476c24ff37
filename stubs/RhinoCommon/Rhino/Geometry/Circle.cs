// Stand-in for the host SDK: Rhino.Geometry.Circle (a circle: plane and radius, parameterised by angle).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Circle : IEquatable<Circle>
  {
    Plane m_plane;
    double m_radius;

    public Circle(double radius) : this(Plane.WorldXY, radius) { }
    public Circle(Plane plane, double radius) { m_plane = plane; m_radius = radius; }
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }

    public Circle(Arc arc) : this(arc.Plane, arc.Radius) { }

    public Circle(Plane plane, Point3d center, double radius)
    {
      m_plane = plane;
      m_plane.Origin = center;
      m_radius = radius;
    }

    /// <summary>The circle through three points, its X axis pointing to the first.</summary>
    public Circle(Point3d point1, Point3d point2, Point3d point3)
    {
      this = Unset;
      if (!TryCenter(point1, point2, point3, out var center, out var normal)) return;
      m_plane = new Plane(center, point1 - center, Vector3d.CrossProduct(normal, point1 - center));
      m_radius = center.DistanceTo(point1);
    }

    internal static bool TryCenter(Point3d a, Point3d b, Point3d c, out Point3d center, out Vector3d normal)
    {
      var u = a - c;
      var v = b - c;
      normal = Vector3d.CrossProduct(u, v);
      double n2 = normal.SquareLength;
      center = Point3d.Unset;
      if (!(n2 > RhinoMath.ZeroTolerance * RhinoMath.ZeroTolerance * Math.Max(1.0, u.SquareLength * v.SquareLength))) return false;
      var w = Vector3d.CrossProduct(u.SquareLength * v - v.SquareLength * u, normal) / (2.0 * n2);
      center = c + w;
      normal = Vector3d.CrossProduct(b - a, c - a);
      normal.Unitize();
      return true;
    }

    public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public double Diameter { get => 2.0 * m_radius; set => m_radius = 0.5 * value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public Vector3d Normal => m_plane.ZAxis;
    public double Circumference => Math.Abs(2.0 * Math.PI * m_radius);
    public bool IsValid => RhinoMath.IsValidDouble(m_radius) && m_radius > 0.0 && m_plane.IsValid;

    public BoundingBox BoundingBox
    {
      get
      {
        if (!IsValid) return BoundingBox.Empty;
        var x = m_plane.XAxis;
        var y = m_plane.YAxis;
        var ext = new Vector3d(
          m_radius * Math.Sqrt(x.X * x.X + y.X * y.X),
          m_radius * Math.Sqrt(x.Y * x.Y + y.Y * y.Y),
          m_radius * Math.Sqrt(x.Z * x.Z + y.Z * y.Z));
        return new BoundingBox(Center - ext, Center + ext);
      }
    }

    public Point3d PointAt(double t) => m_plane.PointAt(m_radius * Math.Cos(t), m_radius * Math.Sin(t));
    public Vector3d TangentAt(double t)
    {
      var v = -Math.Sin(t) * m_plane.XAxis + Math.Cos(t) * m_plane.YAxis;
      v.Unitize();
      return v;
    }
    public Vector3d DerivativeAt(int derivative, double t)
    {
      double r = m_radius;
      switch (((derivative % 4) + 4) % 4)
      {
        case 0: return r * Math.Cos(t) * m_plane.XAxis + r * Math.Sin(t) * m_plane.YAxis;
        case 1: return -r * Math.Sin(t) * m_plane.XAxis + r * Math.Cos(t) * m_plane.YAxis;
        case 2: return -r * Math.Cos(t) * m_plane.XAxis - r * Math.Sin(t) * m_plane.YAxis;
        default: return r * Math.Sin(t) * m_plane.XAxis - r * Math.Cos(t) * m_plane.YAxis;
      }
    }

    /// <summary>Angle parameter in [0, 2pi) of the point closest to testPoint.</summary>
    public bool ClosestParameter(Point3d testPoint, out double t)
    {
      t = 0.0;
      if (!m_plane.ClosestParameter(testPoint, out double u, out double v)) return false;
      if (u == 0.0 && v == 0.0) return true;
      t = Math.Atan2(v, u);
      if (t < 0.0) t += 2.0 * Math.PI;
      return true;
    }

    public Point3d ClosestPoint(Point3d testPoint)
    {
      if (!ClosestParameter(testPoint, out double t)) return Point3d.Unset;
      return PointAt(t);
    }

    public bool Transform(Transform xform)
    {
      var center = xform * Center;
      var onCircle = xform * PointAt(0.0);
      if (!m_plane.Transform(xform)) return false;
      m_plane.Origin = center;
      m_radius = center.DistanceTo(onCircle);
      return true;
    }

    /// <summary>Reverses the direction: the parameter t becomes -t.</summary>
    public void Reverse()
    {
      m_plane.YAxis = -m_plane.YAxis;
      m_plane.ZAxis = -m_plane.ZAxis;
    }

    public NurbsCurve ToNurbsCurve() => IsValid ? NurbsCurve.CreateFromCircle(this) : null;

    public bool EpsilonEquals(Circle other, double epsilon)
      => RhinoMath.EpsilonEquals(m_radius, other.m_radius, epsilon) && m_plane.EpsilonEquals(other.m_plane, epsilon);

    /// <summary>Least-squares circle in the best-fit plane of the points.</summary>
    public static bool TryFitCircleToPoints(IEnumerable<Point3d> points, out Circle circle)
    {
      circle = Unset;
      if (points == null) return false;
      var list = points.ToList();
      if (list.Count < 3) return false;
      if (Plane.FitPlaneToPoints(list, out var plane) != PlaneFitResult.Success) return false;
      // Algebraic fit of x^2 + y^2 + D x + E y + F = 0 in plane coordinates.
      var m = new double[3, 4];
      foreach (var p in list)
      {
        plane.ClosestParameter(p, out double x, out double y);
        double[] row = { x, y, 1.0 };
        double rhs = -(x * x + y * y);
        for (int i = 0; i < 3; i++)
        {
          for (int j = 0; j < 3; j++) m[i, j] += row[i] * row[j];
          m[i, 3] += row[i] * rhs;
        }
      }
      if (!Solve3(m, out double d, out double e, out double f)) return false;
      double cx = -0.5 * d, cy = -0.5 * e;
      double r2 = cx * cx + cy * cy - f;
      if (!(r2 > 0.0)) return false;
      var center = plane.PointAt(cx, cy);
      plane.Origin = center;
      circle = new Circle(plane, Math.Sqrt(r2));
      return circle.IsValid;
    }

    static bool Solve3(double[,] m, out double a, out double b, out double c)
    {
      a = b = c = 0.0;
      for (int col = 0; col < 3; col++)
      {
        int pivot = col;
        for (int r = col + 1; r < 3; r++) if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col])) pivot = r;
        if (Math.Abs(m[pivot, col]) < 1e-300) return false;
        for (int k = 0; k < 4; k++) { double t = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = t; }
        for (int r = 0; r < 3; r++)
        {
          if (r == col) continue;
          double factor = m[r, col] / m[col, col];
          for (int k = col; k < 4; k++) m[r, k] -= factor * m[col, k];
        }
      }
      a = m[0, 3] / m[0, 0];
      b = m[1, 3] / m[1, 1];
      c = m[2, 3] / m[2, 2];
      return true;
    }

    /// <summary>Smallest circle enclosing 2D points (in the world XY plane), and the indices of the points on it.</summary>
    public static bool TrySmallestEnclosingCircle(IEnumerable<Point2d> points, double tolerance, out Circle circle, out int[] indicesOnCircle)
    {
      circle = Unset;
      indicesOnCircle = new int[0];
      if (points == null) return false;
      var uv = points.ToList();
      if (uv.Count < 2) return false;

      // Welzl's algorithm, iterative form, on a shuffled order.
      var order = Enumerable.Range(0, uv.Count).ToArray();
      var random = new Random(uv.Count);
      for (int i = order.Length - 1; i > 0; i--) { int j = random.Next(i + 1); int tmp = order[i]; order[i] = order[j]; order[j] = tmp; }

      Point2d c = uv[order[0]];
      double r = 0.0;
      double slack = Math.Max(tolerance, 0.0);
      for (int i = 1; i < order.Length; i++)
      {
        var pi = uv[order[i]];
        if (c.DistanceTo(pi) <= r + slack) continue;
        c = pi; r = 0.0;
        for (int j = 0; j < i; j++)
        {
          var pj = uv[order[j]];
          if (c.DistanceTo(pj) <= r + slack) continue;
          c = new Point2d(0.5 * (pi.X + pj.X), 0.5 * (pi.Y + pj.Y));
          r = 0.5 * pi.DistanceTo(pj);
          for (int k = 0; k < j; k++)
          {
            var pk = uv[order[k]];
            if (c.DistanceTo(pk) <= r + slack) continue;
            if (TryCircumcircle(pi, pj, pk, out var cc, out double rr)) { c = cc; r = rr; }
          }
        }
      }
      if (!(r > 0.0)) return false;

      var on = new List<int>();
      for (int i = 0; i < uv.Count; i++)
        if (Math.Abs(c.DistanceTo(uv[i]) - r) <= Math.Max(slack, RhinoMath.SqrtEpsilon * Math.Max(1.0, r))) on.Add(i);
      indicesOnCircle = on.ToArray();
      circle = new Circle(new Point3d(c.X, c.Y, 0.0), r);
      return true;
    }

    /// <summary>Circle tangent to two curves near the given parameters: a kernel solve; this stand-in finds none (an invalid circle).</summary>
    public static Circle TryFitCircleTT(Curve c1, Curve c2, double t1, double t2) => Unset;

    /// <summary>Circle tangent to three curves near the given parameters: a kernel solve; this stand-in finds none (an invalid circle).</summary>
    public static Circle TryFitCircleTTT(Curve c1, Curve c2, Curve c3, double t1, double t2, double t3) => Unset;

    static bool TryCircumcircle(Point2d a, Point2d b, Point2d c, out Point2d center, out double radius)
    {
      double d = 2.0 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
      center = Point2d.Unset;
      radius = 0.0;
      if (Math.Abs(d) < 1e-300) return false;
      double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
      center = new Point2d((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d, (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d);
      radius = center.DistanceTo(a);
      return true;
    }

    public static bool operator ==(Circle a, Circle b) => a.Equals(b);
    public static bool operator !=(Circle a, Circle b) => !a.Equals(b);
    public bool Equals(Circle other) => m_radius == other.m_radius && m_plane == other.m_plane;
    public override bool Equals(object obj) => obj is Circle c && Equals(c);
    public override int GetHashCode() => m_plane.GetHashCode() ^ m_radius.GetHashCode();
  }
}
