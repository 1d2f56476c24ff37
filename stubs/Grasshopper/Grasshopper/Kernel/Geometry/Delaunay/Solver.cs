// Stand-in for the older node editor's SDK: Delaunay triangulation of planar nodes (Bowyer-Watson:
// each node is inserted into a super triangle's triangulation, replacing the triangles whose
// circumcircle holds it by a fan around it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Geometry.Delaunay
{
  public static class Solver
  {
    /// <summary>
    /// The counter-clockwise triangles, by index into the node list; a node within the tolerance of
    /// an earlier one is skipped. Null for no nodes or invalid coordinates; empty when the nodes
    /// span no area.
    /// </summary>
    public static List<Face> Solve_Faces(Node2List nodes, double jitter)
    {
      if (nodes is null || nodes.Count == 0 || nodes.Any(n => double.IsNaN(n.x) || double.IsNaN(n.y) || double.IsInfinity(n.x) || double.IsInfinity(n.y)))
        return null;

      var px = nodes.Select(n => n.x).ToList();
      var py = nodes.Select(n => n.y).ToList();
      double minX = px.Min(), maxX = px.Max(), minY = py.Min(), maxY = py.Max();
      double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9);
      double cx = 0.5 * (minX + maxX), cy = 0.5 * (minY + maxY);
      int s = nodes.Count;
      px.AddRange(new[] { cx - 20 * size, cx + 20 * size, cx });
      py.AddRange(new[] { cy - 20 * size, cy - 20 * size, cy + 20 * size });

      var triangles = new List<int[]> { new[] { s, s + 1, s + 2 } };
      double tolerance = Math.Max(jitter, 0.0);
      for (int i = 0; i < s; i++)
      {
        bool duplicate = false;
        for (int j = 0; j < i && !duplicate; j++)
          duplicate = Math.Abs(px[i] - px[j]) <= tolerance && Math.Abs(py[i] - py[j]) <= tolerance;
        if (duplicate)
          continue;

        var bad = triangles.Where(t => InCircle(px, py, t, px[i], py[i])).ToList();
        var edges = new List<(int, int)>();
        foreach (var t in bad)
          for (int e = 0; e < 3; e++)
          {
            var edge = (t[e], t[(e + 1) % 3]);
            int shared = edges.FindIndex(x => x.Item1 == edge.Item2 && x.Item2 == edge.Item1);
            if (shared >= 0)
              edges.RemoveAt(shared);
            else
              edges.Add(edge);
          }
        triangles.RemoveAll(bad.Contains);
        foreach (var (a, b) in edges)
          triangles.Add(new[] { a, b, i });
      }

      return triangles
        .Where(t => t.All(v => v < s))
        .Where(t => Math.Abs(Cross(px, py, t)) > 1e-12 * size * size)
        .Select(t => new Face(t[0], t[1], t[2]))
        .ToList();
    }

    private static double Cross(List<double> x, List<double> y, int[] t) =>
      (x[t[1]] - x[t[0]]) * (y[t[2]] - y[t[0]]) - (y[t[1]] - y[t[0]]) * (x[t[2]] - x[t[0]]);

    /// <summary>
    /// Whether (qx, qy) lies inside the circumcircle of the counter-clockwise triangle t.
    /// </summary>
    private static bool InCircle(List<double> x, List<double> y, int[] t, double qx, double qy)
    {
      double ax = x[t[0]] - qx, ay = y[t[0]] - qy;
      double bx = x[t[1]] - qx, by = y[t[1]] - qy;
      double cx = x[t[2]] - qx, cy = y[t[2]] - qy;
      double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                 - (bx * bx + by * by) * (ax * cy - cx * ay)
                 + (cx * cx + cy * cy) * (ax * by - bx * ay);
      return Cross(x, y, t) > 0 ? det > 0 : det < 0;
    }
  }
}
