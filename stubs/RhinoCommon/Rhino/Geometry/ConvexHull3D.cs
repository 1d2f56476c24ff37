// Stand-in for the host SDK: the 3D convex hull behind Mesh.CreateConvexHull3D, computed for real
// (incremental hull: a starting tetrahedron, then each point outside the hull replaces the faces it
// sees with a fan from their horizon).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  internal static class ConvexHull3D
  {
    /// <summary>
    /// A mesh holding all the points as vertices (those inside the hull unused) and the hull's
    /// triangles, facing out; hullFacets holds the outline of each facet (neighbouring triangles
    /// whose normals lie within the angle tolerance of the first one merged), as indices of the points.
    /// Null when the points span no volume (fewer than four, or all within tolerance of one plane).
    /// </summary>
    public static Mesh Create(IEnumerable<Point3d> points, out int[][] hullFacets, double tolerance, double angleTolerance)
    {
      hullFacets = null;
      var p = points?.ToList() ?? new List<Point3d>();
      var tol = tolerance > 0 ? tolerance : RhinoMath.ZeroTolerance;
      var simplex = StartingTetrahedron(p, tol);
      if (simplex == null)
        return null;

      // The tetrahedron's faces turned away from its centre; every later face keeps the direction of
      // the horizon edge it is built on, so the hull stays consistently oriented.
      var inside = (p[simplex[0]] + p[simplex[1]] + p[simplex[2]] + p[simplex[3]]) / 4.0;
      var faces = new List<int[]>();
      void AddFace(int a, int b, int c) => faces.Add(Distance(p, new[] { a, b, c }, inside) < 0 ? new[] { a, b, c } : new[] { a, c, b });
      AddFace(simplex[0], simplex[1], simplex[2]);
      AddFace(simplex[0], simplex[1], simplex[3]);
      AddFace(simplex[0], simplex[2], simplex[3]);
      AddFace(simplex[1], simplex[2], simplex[3]);

      for (int i = 0; i < p.Count; i++)
      {
        if (simplex.Contains(i))
          continue;
        // A point farther than tolerance outside the hull sees the face it is farthest from, and the
        // faces around it that it is in front of (one connected region).
        var distances = faces.Select(f => Distance(p, f, p[i])).ToList();
        int farthest = distances.IndexOf(distances.Max());
        if (distances[farthest] <= tol)
          continue;
        var faceOfEdge = new Dictionary<(int, int), int>();
        for (int k = 0; k < faces.Count; k++)
        {
          foreach (var e in Edges(faces[k]))
            faceOfEdge[e] = k;
        }
        var seen = new HashSet<int> { farthest };
        var region = new List<int> { farthest };
        for (int k = 0; k < region.Count; k++)
        {
          foreach (var (u, v) in Edges(faces[region[k]]))
          {
            if (faceOfEdge.TryGetValue((v, u), out int next) && distances[next] > 0 && seen.Add(next))
              region.Add(next);
          }
        }
        var visible = region.Select(k => faces[k]).ToList();
        var edges = new HashSet<(int, int)>(visible.SelectMany(Edges));
        faces.RemoveAll(visible.Contains);
        // The horizon: edges of the visible faces whose other face stays.
        foreach (var (u, v) in edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToList())
          faces.Add(new[] { u, v, i });
      }

      var mesh = new Mesh();
      mesh._v.AddRange(p);
      foreach (var f in faces)
        mesh._f.Add(new MeshFace(f[0], f[1], f[2]));
      mesh.RebuildNormals();
      hullFacets = Facets(p, faces, angleTolerance);
      return mesh;
    }

    /// <summary>Four points spanning a volume: the first, the farthest from it, the farthest from their line and from their plane.</summary>
    static int[] StartingTetrahedron(List<Point3d> p, double tol)
    {
      if (p.Count < 4)
        return null;
      int a = 0;
      int b = Farthest(p, q => p[a].DistanceTo(q));
      if (p[a].DistanceTo(p[b]) <= tol)
        return null;
      var ab = p[b] - p[a];
      int c = Farthest(p, q => Vector3d.CrossProduct(q - p[a], ab).Length / ab.Length);
      if (Vector3d.CrossProduct(p[c] - p[a], ab).Length / ab.Length <= tol)
        return null;
      var abc = new[] { a, b, c };
      int d = Farthest(p, q => Math.Abs(Distance(p, abc, q)));
      if (Math.Abs(Distance(p, abc, p[d])) <= tol)
        return null;
      return new[] { a, b, c, d };
    }

    static int Farthest(List<Point3d> p, Func<Point3d, double> distance)
    {
      int best = 0;
      for (int i = 1; i < p.Count; i++)
      {
        if (distance(p[i]) > distance(p[best]))
          best = i;
      }
      return best;
    }

    static Vector3d Normal(List<Point3d> p, int[] f) => Vector3d.CrossProduct(p[f[1]] - p[f[0]], p[f[2]] - p[f[0]]);

    /// <summary>Signed distance of the point from the face's plane, positive on the side its normal points to.</summary>
    static double Distance(List<Point3d> p, int[] f, Point3d q)
    {
      var n = Normal(p, f);
      return (n * (q - p[f[0]])) / n.Length;
    }

    static IEnumerable<(int, int)> Edges(int[] f) => new[] { (f[0], f[1]), (f[1], f[2]), (f[2], f[0]) };

    static int[][] Facets(List<Point3d> p, List<int[]> faces, double angleTolerance)
    {
      var faceOfEdge = new Dictionary<(int, int), int>();
      for (int i = 0; i < faces.Count; i++)
      {
        foreach (var e in Edges(faces[i]))
          faceOfEdge[e] = i;
      }
      var facetOf = new int[faces.Count];
      for (int i = 0; i < faces.Count; i++)
        facetOf[i] = -1;
      var facets = new List<int[]>();
      for (int seed = 0; seed < faces.Count; seed++)
      {
        if (facetOf[seed] >= 0)
          continue;
        var normal = Normal(p, faces[seed]);
        var group = new List<int> { seed };
        facetOf[seed] = facets.Count;
        for (int k = 0; k < group.Count; k++)
        {
          foreach (var (u, v) in Edges(faces[group[k]]))
          {
            if (faceOfEdge.TryGetValue((v, u), out int next) && facetOf[next] < 0 && Vector3d.VectorAngle(normal, Normal(p, faces[next])) <= angleTolerance)
            {
              facetOf[next] = facets.Count;
              group.Add(next);
            }
          }
        }
        // The outline: the group's edges whose other face is outside it, followed head to tail.
        var following = new Dictionary<int, int>();
        foreach (var (u, v) in group.SelectMany(g => Edges(faces[g])).Where(e => !faceOfEdge.TryGetValue((e.Item2, e.Item1), out int other) || facetOf[other] != facetOf[seed]))
          following[u] = v;
        if (following.Count == 0)
          continue;
        var outline = new List<int> { following.Keys.First() };
        while (outline.Count < following.Count && following[outline[outline.Count - 1]] != outline[0])
          outline.Add(following[outline[outline.Count - 1]]);
        facets.Add(outline.ToArray());
      }
      return facets.ToArray();
    }
  }
}
