using System;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// Boundaries of point sets.
    /// </summary>
    public static partial class Boundary
    {
      /// <summary>
      /// The smallest sphere enclosing a point set (Welzl's algorithm, in its iterative form).
      /// </summary>
      public static class SpanningSphere
      {
        /// <summary>
        /// The smallest sphere containing all points. With shuffle the points are visited in a
        /// seeded random order, which keeps the expected running time linear.
        /// </summary>
        public static Sphere Compute(Point3d[] points, bool shuffle)
        {
          if (points is null || points.Length == 0) return Sphere.Unset;
          var p = (Point3d[])points.Clone();
          if (shuffle)
          {
            var random = new System.Random(0);
            for (int i = p.Length - 1; i > 0; i--)
              Swap(ref p[i], ref p[random.Next(i + 1)]);
          }

          var sphere = new Sphere(p[0], 0.0);
          for (int i = 1; i < p.Length; i++)
          {
            if (Inside(sphere, p[i])) continue;
            sphere = new Sphere(p[i], 0.0);
            for (int j = 0; j < i; j++)
            {
              if (Inside(sphere, p[j])) continue;
              sphere = Diametral(p[i], p[j]);
              for (int k = 0; k < j; k++)
              {
                if (Inside(sphere, p[k])) continue;
                sphere = Circumscribed(p[i], p[j], p[k]);
                for (int l = 0; l < k; l++)
                {
                  if (Inside(sphere, p[l])) continue;
                  sphere = Circumscribed(p[i], p[j], p[k], p[l]);
                }
              }
            }
          }
          return sphere;
        }

        private static bool Inside(Sphere sphere, Point3d point) =>
          sphere.Center.DistanceTo(point) <= sphere.Radius * (1.0 + 1e-12) + 1e-12;

        private static Sphere Diametral(Point3d a, Point3d b) => new Sphere(0.5 * (a + b), 0.5 * a.DistanceTo(b));

        /// <summary>
        /// The smallest sphere through three points: centred on their circumcircle.
        /// </summary>
        private static Sphere Circumscribed(Point3d a, Point3d b, Point3d c)
        {
          var ab = b - a;
          var ac = c - a;
          var n = Vector3d.CrossProduct(ab, ac);
          double n2 = n.SquareLength;
          if (n2 < 1e-24)
          {
            // Collinear: the two points farthest apart span the sphere.
            var s = Diametral(a, b);
            var t = Diametral(a, c);
            var u = Diametral(b, c);
            return s.Radius >= t.Radius && s.Radius >= u.Radius ? s : t.Radius >= u.Radius ? t : u;
          }
          var offset = (ac.SquareLength * Vector3d.CrossProduct(n, ab) + ab.SquareLength * Vector3d.CrossProduct(ac, n)) * (0.5 / n2);
          return new Sphere(a + offset, offset.Length);
        }

        /// <summary>
        /// The sphere through four points; coplanar points fall back to the largest sphere through
        /// three of them.
        /// </summary>
        private static Sphere Circumscribed(Point3d a, Point3d b, Point3d c, Point3d d)
        {
          var d1 = b - a;
          var d2 = c - a;
          var d3 = d - a;
          double det = d1 * Vector3d.CrossProduct(d2, d3);
          if (Math.Abs(det) < 1e-24)
          {
            var best = Circumscribed(a, b, c);
            foreach (var s in new[] { Circumscribed(a, b, d), Circumscribed(a, c, d), Circumscribed(b, c, d) })
              if (s.Radius > best.Radius) best = s;
            return best;
          }
          var offset = (d1.SquareLength * Vector3d.CrossProduct(d2, d3) +
                        d2.SquareLength * Vector3d.CrossProduct(d3, d1) +
                        d3.SquareLength * Vector3d.CrossProduct(d1, d2)) * (0.5 / det);
          return new Sphere(a + offset, offset.Length);
        }
      }

      /// <summary>
      /// All antipodal pairs of a planar point set: index pairs of convex hull points that admit
      /// parallel supporting lines, found by rotating calipers anti-clockwise around the hull.
      /// </summary>
      public static System.Collections.Generic.IEnumerable<(int, int)> FindAntipodalPoints(Point2d[] points)
      {
        var hull = HullIndices(points);
        int m = hull.Length;
        if (m < 2) yield break;
        if (m == 2)
        {
          yield return (hull[0], hull[1]);
          yield break;
        }

        double Area(int i, int j, int k) => Math.Abs(Cross(points[hull[i]], points[hull[j]], points[hull[k]]));

        int kk = 1;
        while (Area(m - 1, 0, (kk + 1) % m) > Area(m - 1, 0, kk)) kk++;
        for (int i = 0, j = kk; i <= kk && j < m; i++)
        {
          yield return (hull[i], hull[j]);
          while (j < m - 1 && Area(i, (i + 1) % m, j + 1) > Area(i, (i + 1) % m, j))
          {
            j++;
            yield return (hull[i], hull[j]);
          }
        }
      }

      /// <summary>
      /// Indices of the convex hull points of a planar point set, anti-clockwise.
      /// </summary>
      public static System.Collections.Generic.List<int> FindConvexHull(Point2d[] points)
        => new System.Collections.Generic.List<int>(HullIndices(points));

      private static double Cross(Point2d o, Point2d a, Point2d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

      /// <summary>
      /// Indices of the convex hull points, anti-clockwise, without collinear points (monotone chain).
      /// </summary>
      private static int[] HullIndices(Point2d[] points)
      {
        var order = new int[points.Length];
        for (int i = 0; i < order.Length; i++) order[i] = i;
        System.Array.Sort(order, (a, b) => points[a].X != points[b].X ? points[a].X.CompareTo(points[b].X) : points[a].Y.CompareTo(points[b].Y));

        var hull = new int[2 * order.Length];
        int k = 0;
        foreach (int i in order)
        {
          while (k >= 2 && Cross(points[hull[k - 2]], points[hull[k - 1]], points[i]) <= 0) k--;
          hull[k++] = i;
        }
        for (int n = order.Length - 2, t = k + 1; n >= 0; n--)
        {
          int i = order[n];
          while (k >= t && Cross(points[hull[k - 2]], points[hull[k - 1]], points[i]) <= 0) k--;
          hull[k++] = i;
        }
        if (k > 1) k--;
        var result = new int[k];
        System.Array.Copy(hull, result, k);
        return result;
      }
    }
  }
}
