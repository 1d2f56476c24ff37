using Rhino.Geometry;
using System;

namespace CurveComponents.Circles
{
  /// <summary>
  /// Ellipses fitted to points.
  /// </summary>
  public static class EllipseFitting
  {
    /// <summary>
    /// The ellipse with the given centre through three points, in the plane of the centre and the
    /// first points (the third point is projected into it). The ellipse is invalid when no ellipse
    /// with that centre passes through the points.
    /// </summary>
    public static Ellipse FromCentre3Points(Point3d centre, Point3d a, Point3d b, Point3d c)
    {
      var plane = new Plane(centre, a - centre, b - centre);
      if (!plane.IsValid)
        plane = new Plane(centre, a - centre, c - centre);
      if (!plane.IsValid)
        return default;

      // Centred conic through the points: p u² + q uv + r v² = 1, solved by Cramer's rule.
      var m = new double[3, 3];
      var points = new[] { a, b, c };
      for (int i = 0; i < 3; i++)
      {
        plane.ClosestParameter(points[i], out double u, out double v);
        m[i, 0] = u * u;
        m[i, 1] = u * v;
        m[i, 2] = v * v;
      }
      double det = Det(m, -1);
      if (Math.Abs(det) < 1e-14)
        return default;
      double p = Det(m, 0) / det, q = Det(m, 1) / det, r = Det(m, 2) / det;

      // Eigenvalues of [[p, q/2], [q/2, r]]; both must be positive for an ellipse.
      double mean = 0.5 * (p + r);
      double spread = Math.Sqrt(0.25 * (p - r) * (p - r) + 0.25 * q * q);
      double large = mean + spread, small = mean - spread;
      if (!(small > 0.0))
        return default;

      double angle = 0.5 * Math.Atan2(q, p - r);
      var x = Math.Cos(angle) * plane.XAxis + Math.Sin(angle) * plane.YAxis;
      var y = Vector3d.CrossProduct(plane.ZAxis, x);
      return new Ellipse(new Plane(centre, x, y), 1.0 / Math.Sqrt(large), 1.0 / Math.Sqrt(small));
    }

    /// <summary>
    /// Determinant of m, with column k replaced by ones when k is 0 to 2.
    /// </summary>
    private static double Det(double[,] m, int k)
    {
      double E(int i, int j) => j == k ? 1.0 : m[i, j];
      return E(0, 0) * (E(1, 1) * E(2, 2) - E(1, 2) * E(2, 1))
           - E(0, 1) * (E(1, 0) * E(2, 2) - E(1, 2) * E(2, 0))
           + E(0, 2) * (E(1, 0) * E(2, 1) - E(1, 1) * E(2, 0));
    }
  }
}
