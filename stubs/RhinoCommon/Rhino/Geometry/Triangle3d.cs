// Stand-in for the host SDK: Rhino.Geometry.Triangle3d (three corner points).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Triangle3d
  {
    Point3d m_a, m_b, m_c;

    public Triangle3d(Point3d a, Point3d b, Point3d c)
    {
      m_a = a;
      m_b = b;
      m_c = c;
    }

    public Point3d A { get => m_a; set => m_a = value; }
    public Point3d B { get => m_b; set => m_b = value; }
    public Point3d C { get => m_c; set => m_c = value; }

    public double Area => 0.5 * Vector3d.CrossProduct(m_b - m_a, m_c - m_a).Length;

    public Polyline ToPolyline() => new Polyline(new[] { m_a, m_b, m_c, m_a });

    public Point3d ClosestPointOnBoundary(Point3d point)
    {
      var best = Point3d.Unset;
      double bestDistance = double.MaxValue;
      foreach (var edge in new[] { new Line(m_a, m_b), new Line(m_b, m_c), new Line(m_c, m_a) })
      {
        var p = edge.ClosestPoint(point, true);
        double d = p.DistanceToSquared(point);
        if (d < bestDistance) { bestDistance = d; best = p; }
      }
      return best;
    }

    /// <summary>
    /// Smallest-area triangle enclosing 2D points (z = 0). A minimal triangle has a side flush with an
    /// edge of the convex hull and the midpoint of every side on the hull, so the candidates are: two sides
    /// flush with hull edges and the third through a hull vertex at its midpoint, or all three sides flush.
    /// </summary>
    public static bool TrySmallestEnclosingTriangle(IEnumerable<Point2d> points, double tolerance, out Triangle3d triangle)
    {
      triangle = new Triangle3d(Point3d.Unset, Point3d.Unset, Point3d.Unset);
      if (points == null) return false;
      var hull = ConvexHull(points.Where(p => p.IsValid).ToList());
      int n = hull.Count;
      if (n < 3) return false;

      double bestArea = double.MaxValue;
      Point2d ba = default, bb = default, bc = default;

      void Consider(Point2d p, Point2d q, Point2d r)
      {
        double area = Math.Abs(Cross(q - p, r - p)) * 0.5;
        if (area > 0 && area < bestArea) { bestArea = area; ba = p; bb = q; bc = r; }
      }

      double scale = 0.0;
      foreach (var p in hull) scale = Math.Max(scale, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
      double eps = Math.Max(tolerance, 1e-9 * Math.Max(1.0, scale));
      var centroid = Centroid(hull);

      for (int i = 0; i < n; i++)
      {
        var pi0 = hull[i];
        var pi1 = hull[(i + 1) % n];
        for (int j = i + 1; j < n; j++)
        {
          var pj0 = hull[j];
          var pj1 = hull[(j + 1) % n];
          if (!Intersect(pi0, pi1 - pi0, pj0, pj1 - pj0, out var v)) continue;
          // Wedge directions from the apex towards the hull edges.
          var u = Dir(v, pi0, pi1);
          var w = Dir(v, pj0, pj1);
          double uw = Cross(u, w);
          if (Math.Abs(uw) < 1e-15) continue;
          for (int k = 0; k < n; k++)
          {
            // Third side through hull[k], with hull[k] the midpoint of its segment: s u + t w = 2 (P - V).
            var d = 2.0 * (hull[k] - v);
            double s = Cross(d, w) / uw;
            double t = Cross(u, d) / uw;
            if (!(s > 0) || !(t > 0)) continue;
            var x = v + s * u;
            var y = v + t * w;
            if (!Supports(hull, x, y, v, eps) || !Inside(centroid, v, x, y)) continue;
            Consider(v, x, y);
          }
          for (int k = j + 1; k < n; k++)
          {
            var pk0 = hull[k];
            var pk1 = hull[(k + 1) % n];
            if (!Intersect(pi0, pi1 - pi0, pk0, pk1 - pk0, out var vik)) continue;
            if (!Intersect(pj0, pj1 - pj0, pk0, pk1 - pk0, out var vjk)) continue;
            if (!Inside(centroid, v, vik, vjk)) continue;
            Consider(v, vik, vjk);
          }
        }
      }

      if (bestArea == double.MaxValue) return false;
      if (Cross(bb - ba, bc - ba) < 0) { var tmp = bb; bb = bc; bc = tmp; }
      triangle = new Triangle3d(new Point3d(ba.X, ba.Y, 0), new Point3d(bb.X, bb.Y, 0), new Point3d(bc.X, bc.Y, 0));
      return true;
    }

    static double Cross(Vector2d a, Vector2d b) => a.X * b.Y - a.Y * b.X;

    static Vector2d Dir(Point2d apex, Point2d e0, Point2d e1)
    {
      var mid = new Point2d(0.5 * (e0.X + e1.X), 0.5 * (e0.Y + e1.Y));
      var d = e1 - e0;
      if ((mid - apex) * d < 0) d = -d;
      d.Unitize();
      return d;
    }

    static bool Intersect(Point2d p, Vector2d r, Point2d q, Vector2d s, out Point2d point)
    {
      point = default;
      double rs = Cross(r, s);
      if (Math.Abs(rs) < 1e-15 * Math.Max(1.0, r.Length * s.Length)) return false;
      double t = Cross(q - p, s) / rs;
      point = p + t * r;
      return true;
    }

    // True when every hull vertex is on the apex side of the line x-y (within eps).
    static bool Supports(List<Point2d> hull, Point2d x, Point2d y, Point2d apex, double eps)
    {
      var d = y - x;
      double len = d.Length;
      if (!(len > 0)) return false;
      double side = Cross(d, apex - x);
      foreach (var p in hull)
        if (Cross(d, p - x) * Math.Sign(side) < -eps * len) return false;
      return true;
    }

    static Point2d Centroid(List<Point2d> pts)
    {
      double x = 0, y = 0;
      foreach (var p in pts) { x += p.X; y += p.Y; }
      return new Point2d(x / pts.Count, y / pts.Count);
    }

    static bool Inside(Point2d p, Point2d a, Point2d b, Point2d c)
    {
      double d1 = Cross(b - a, p - a), d2 = Cross(c - b, p - b), d3 = Cross(a - c, p - c);
      return (d1 > 0 && d2 > 0 && d3 > 0) || (d1 < 0 && d2 < 0 && d3 < 0);
    }

    // Counter-clockwise convex hull without collinear points (monotone chain).
    static List<Point2d> ConvexHull(List<Point2d> pts)
    {
      var sorted = pts.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
      if (sorted.Count < 3) return sorted;
      var hull = new List<Point2d>();
      for (int pass = 0; pass < 2; pass++)
      {
        int start = hull.Count;
        foreach (var p in sorted)
        {
          while (hull.Count >= start + 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 0)
            hull.RemoveAt(hull.Count - 1);
          hull.Add(p);
        }
        hull.RemoveAt(hull.Count - 1);
        sorted.Reverse();
      }
      return hull;
    }
  }
}
