// Stand-in for the host SDK: Rhino.Geometry.Ellipse (a plane and two radii along its X and Y axes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Ellipse
  {
    Plane m_plane;
    double m_radius1, m_radius2;

    public Ellipse(Plane plane, double radius1, double radius2)
    {
      m_plane = plane;
      m_radius1 = radius1;
      m_radius2 = radius2;
    }

    /// <summary>From the center, the end of the first axis and a point on the second axis.</summary>
    public Ellipse(Point3d center, Point3d second, Point3d third)
    {
      m_plane = new Plane(center, second - center, third - center);
      m_radius1 = center.DistanceTo(second);
      m_radius2 = Math.Abs((third - center) * m_plane.YAxis);
    }

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius1 { get => m_radius1; set => m_radius1 = value; }
    public double Radius2 { get => m_radius2; set => m_radius2 = value; }
    public bool IsValid => m_plane.IsValid && RhinoMath.IsValidDouble(m_radius1) && RhinoMath.IsValidDouble(m_radius2) && m_radius1 > 0.0 && m_radius2 > 0.0;

    /// <summary>The exact rational form: a unit circle scaled by the two radii in the plane.</summary>
    public NurbsCurve ToNurbsCurve()
    {
      if (!IsValid) return null;
      var curve = NurbsCurve.CreateFromCircle(new Circle(m_plane, 1.0));
      curve?.Transform(Geometry.Transform.Scale(m_plane, m_radius1, m_radius2, 1.0));
      return curve;
    }

    /// <summary>
    /// Direct least-squares ellipse fit (Fitzgibbon, in the numerically stable Halir-Flusser form)
    /// of points in the world XY plane. The larger radius becomes Radius1.
    /// </summary>
    public static bool TryFitEllipseToPoints(IEnumerable<Point3d> points, ref Ellipse ellipse)
    {
      if (points == null) return false;
      var list = points.ToList();
      if (list.Count < 5) return false;

      // Normalise for conditioning.
      double mx = list.Average(p => p.X), my = list.Average(p => p.Y);
      double scale = list.Max(p => Math.Max(Math.Abs(p.X - mx), Math.Abs(p.Y - my)));
      if (!(scale > 0.0)) return false;

      var s1 = new double[3, 3];
      var s2 = new double[3, 3];
      var s3 = new double[3, 3];
      foreach (var p in list)
      {
        double x = (p.X - mx) / scale, y = (p.Y - my) / scale;
        double[] d1 = { x * x, x * y, y * y };
        double[] d2 = { x, y, 1.0 };
        for (int i = 0; i < 3; i++)
          for (int j = 0; j < 3; j++)
          {
            s1[i, j] += d1[i] * d1[j];
            s2[i, j] += d1[i] * d2[j];
            s3[i, j] += d2[i] * d2[j];
          }
      }

      if (!Invert3(s3, out var s3inv)) return false;
      // T = -S3^-1 S2^T
      var t = new double[3, 3];
      for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++)
        {
          double sum = 0.0;
          for (int k = 0; k < 3; k++) sum += s3inv[i, k] * s2[j, k];
          t[i, j] = -sum;
        }
      // M = S1 + S2 T, then premultiplied by the inverse of the constraint matrix.
      var m = new double[3, 3];
      for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++)
        {
          double sum = s1[i, j];
          for (int k = 0; k < 3; k++) sum += s2[i, k] * t[k, j];
          m[i, j] = sum;
        }
      var mc = new double[3, 3];
      for (int j = 0; j < 3; j++)
      {
        mc[0, j] = 0.5 * m[2, j];
        mc[1, j] = -m[1, j];
        mc[2, j] = 0.5 * m[0, j];
      }

      double[] best = null;
      foreach (var lambda in RealEigenvalues(mc))
      {
        var v = NullVector(mc, lambda);
        if (v == null) continue;
        if (4.0 * v[0] * v[2] - v[1] * v[1] > 0.0) { best = v; break; }
      }
      if (best == null) return false;

      double a = best[0], b = best[1], c = best[2];
      double d = t[0, 0] * a + t[0, 1] * b + t[0, 2] * c;
      double e = t[1, 0] * a + t[1, 1] * b + t[1, 2] * c;
      double f = t[2, 0] * a + t[2, 1] * b + t[2, 2] * c;

      // Centre of the conic a x^2 + b xy + c y^2 + d x + e y + f = 0.
      double det = 4.0 * a * c - b * b;
      double cx = (b * e - 2.0 * c * d) / det;
      double cy = (b * d - 2.0 * a * e) / det;
      double fc = a * cx * cx + b * cx * cy + c * cy * cy + d * cx + e * cy + f;

      // Axes: eigen decomposition of [[a, b/2], [b/2, c]].
      double angle = 0.5 * Math.Atan2(b, a - c);
      double cos = Math.Cos(angle), sin = Math.Sin(angle);
      double l1 = a * cos * cos + b * cos * sin + c * sin * sin;
      double l2 = a * sin * sin - b * cos * sin + c * cos * cos;
      if (!(-fc / l1 > 0.0) || !(-fc / l2 > 0.0)) return false;
      double r1 = Math.Sqrt(-fc / l1) * scale, r2 = Math.Sqrt(-fc / l2) * scale;
      var xAxis = new Vector3d(cos, sin, 0.0);
      if (r2 > r1)
      {
        (r1, r2) = (r2, r1);
        xAxis = new Vector3d(-sin, cos, 0.0);
      }
      var center = new Point3d(cx * scale + mx, cy * scale + my, 0.0);
      ellipse = new Ellipse(new Plane(center, xAxis, Vector3d.CrossProduct(Vector3d.ZAxis, xAxis)), r1, r2);
      return ellipse.IsValid;
    }

    static bool Invert3(double[,] m, out double[,] inv)
    {
      inv = new double[3, 3];
      double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
      if (Math.Abs(det) < 1e-300) return false;
      for (int i = 0; i < 3; i++)
        for (int j = 0; j < 3; j++)
        {
          int r0 = (j + 1) % 3, r1 = (j + 2) % 3, c0 = (i + 1) % 3, c1 = (i + 2) % 3;
          inv[i, j] = (m[r0, c0] * m[r1, c1] - m[r0, c1] * m[r1, c0]) / det;
        }
      return true;
    }

    // Real roots of the characteristic polynomial of a 3x3 matrix.
    static IEnumerable<double> RealEigenvalues(double[,] m)
    {
      double tr = m[0, 0] + m[1, 1] + m[2, 2];
      double minors = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0] + m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0] + m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1];
      double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
      // x^3 - tr x^2 + minors x - det = 0, depressed with x = y + tr/3.
      double shift = tr / 3.0;
      double p = minors - tr * tr / 3.0;
      double q = -2.0 * tr * tr * tr / 27.0 + tr * minors / 3.0 - det;
      var roots = new List<double>();
      double disc = q * q / 4.0 + p * p * p / 27.0;
      if (disc > 0.0)
      {
        double sq = Math.Sqrt(disc);
        roots.Add(Cbrt(-q / 2.0 + sq) + Cbrt(-q / 2.0 - sq) + shift);
      }
      else
      {
        double r = Math.Sqrt(Math.Max(0.0, -p / 3.0));
        double phi = r > 0.0 ? Math.Acos(Math.Max(-1.0, Math.Min(1.0, -q / (2.0 * r * r * r)))) : 0.0;
        for (int k = 0; k < 3; k++) roots.Add(2.0 * r * Math.Cos((phi - 2.0 * Math.PI * k) / 3.0) + shift);
      }
      return roots;
    }

    static double Cbrt(double x) => x < 0.0 ? -Math.Pow(-x, 1.0 / 3.0) : Math.Pow(x, 1.0 / 3.0);

    // A vector spanning the null space of (m - lambda I): the largest cross product of two rows.
    static double[] NullVector(double[,] m, double lambda)
    {
      var rows = new Vector3d[3];
      for (int i = 0; i < 3; i++) rows[i] = new Vector3d(m[i, 0] - (i == 0 ? lambda : 0), m[i, 1] - (i == 1 ? lambda : 0), m[i, 2] - (i == 2 ? lambda : 0));
      var best = Vector3d.Zero;
      foreach (var v in new[] { Vector3d.CrossProduct(rows[0], rows[1]), Vector3d.CrossProduct(rows[1], rows[2]), Vector3d.CrossProduct(rows[2], rows[0]) })
        if (v.SquareLength > best.SquareLength) best = v;
      if (best.IsZero) return null;
      return new[] { best.X, best.Y, best.Z };
    }
  }
}
