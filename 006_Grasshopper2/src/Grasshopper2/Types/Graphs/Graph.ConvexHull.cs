using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Geometry.Delaunay3d;
using Rhino.Geometry;

namespace Grasshopper2.Types.Graphs;

public sealed partial class Graph
{
  /// <summary>
  /// A node at every point (nulls skipped), the hull points joined in a cycle along the convex hull
  /// of the points projected onto the plane (world XY for an invalid plane). With internalConnect
  /// the interior points are joined too, by a sweep triangulation of all points.
  /// </summary>
  public static Graph CreateFromConvexHull2d(Twig<Point3d> points, bool internalConnect, Plane plane,
    MetaData hullNodes, MetaData interiorNodes, MetaData hullEdges, MetaData interiorEdges)
  {
    var nodes = points?.NonNullItems.ToArray() ?? Array.Empty<Point3d>();
    if (!plane.IsValid) plane = Plane.WorldXY;
    var flat = nodes.Select(p => { plane.ClosestParameter(p, out double s, out double t); return new Point2d(s, t); }).ToArray();

    // Points taken in x order each lie outside the hull of those before them; with internalConnect
    // each is joined to every earlier hull point it sees (or, seeing none, to the one before it,
    // all being in line), which triangulates the set. Hulls keep the points along their sides.
    var order = Enumerable.Range(0, flat.Length).OrderBy(i => flat[i].X).ThenBy(i => flat[i].Y).ToArray();
    var seen = new HashSet<(int, int)>();
    var interiorEdgeSet = new List<(int, int)>();
    for (int k = 1; internalConnect && k < order.Length; k++)
    {
      var prefixHull = HullAlongSides(flat, order.Take(k).ToArray());
      int p = order[k];
      bool joined = false;
      for (int i = 0; i < prefixHull.Count; i++)
      {
        int a = prefixHull[i], b = prefixHull[(i + 1) % prefixHull.Count];
        if (prefixHull.Count > 1 && Cross(flat[a], flat[b], flat[p]) >= 0) continue;
        joined = true;
        if (seen.Add(Sorted((a, p)))) interiorEdgeSet.Add((a, p));
        if (seen.Add(Sorted((b, p)))) interiorEdgeSet.Add((b, p));
      }
      if (!joined && seen.Add(Sorted((order[k - 1], p)))) interiorEdgeSet.Add((order[k - 1], p));
    }

    var hull = HullAlongSides(flat, order);
    var hullEdgeSet = new List<(int, int)>();
    for (int i = 0; i < hull.Count; i++)
    {
      var edge = (hull[i], hull[(i + 1) % hull.Count]);
      if (edge.Item1 != edge.Item2 && !hullEdgeSet.Contains(Sorted(edge)))
      {
        hullEdgeSet.Add(Sorted(edge));
        interiorEdgeSet.RemoveAll(e => Sorted(e) == Sorted(edge));
      }
    }
    return Assemble(nodes, new HashSet<int>(hull), hullEdgeSet, interiorEdgeSet, hullNodes, interiorNodes, hullEdges, interiorEdges);
  }

  /// <summary>
  /// A node at every distinct point (nulls skipped), joined along the edges of the triangulated
  /// convex hull, taken from the Delaunay tetrahedralisation. With internalConnect the remaining
  /// Delaunay edges join the interior points too. At least four non-coplanar points are needed.
  /// </summary>
  public static Graph CreateFromConvexHull3d(Twig<Point3d> points, bool internalConnect,
    MetaData hullNodes, MetaData interiorNodes, MetaData hullEdges, MetaData interiorEdges)
  {
    var input = points?.NonNullItems.ToList() ?? new List<Point3d>();
    var delaunay = DelaunayVoronoi3d.Compute(input, Rhino.RhinoMath.ZeroTolerance, null,
      DelaunayVoronoiOutputs.Tets | DelaunayVoronoiOutputs.DelaunayEdgeTopology);

    var hull = new HashSet<int>();
    var hullEdgeSet = new List<(int, int)>();
    var seen = new HashSet<(int, int)>();
    foreach (var tet in delaunay.Tets)
    {
      var corners = new[] { tet.A, tet.B, tet.C, tet.D };
      var across = new[] { tet.N0, tet.N1, tet.N2, tet.N3 };
      for (int f = 0; f < 4; f++)
      {
        if (across[f] >= 0) continue;
        var face = corners.Where((_, i) => i != f).ToArray();
        hull.UnionWith(face);
        for (int i = 0; i < 3; i++)
          if (seen.Add(Sorted((face[i], face[(i + 1) % 3])))) hullEdgeSet.Add((face[i], face[(i + 1) % 3]));
      }
    }

    var interiorEdgeSet = new List<(int, int)>();
    if (internalConnect)
      foreach (var pair in delaunay.DelaunayEdgeTopology)
        if (seen.Add(Sorted((pair.I, pair.J)))) interiorEdgeSet.Add((pair.I, pair.J));

    return Assemble(delaunay.Vertices, hull, hullEdgeSet, interiorEdgeSet, hullNodes, interiorNodes, hullEdges, interiorEdges);
  }

  private static (int, int) Sorted((int, int) e) => e.Item1 < e.Item2 ? e : (e.Item2, e.Item1);
  /// <summary>
  /// The convex hull of the points taken in x order (monotone chain), anti-clockwise, keeping the
  /// points that lie along its sides.
  /// </summary>
  private static List<int> HullAlongSides(Point2d[] flat, int[] order)
  {
    var hull = new List<int>();
    foreach (int i in order)
    {
      while (hull.Count >= 2 && Cross(flat[hull[^2]], flat[hull[^1]], flat[i]) < 0) hull.RemoveAt(hull.Count - 1);
      hull.Add(i);
    }
    for (int n = order.Length - 2, t = hull.Count + 1; n >= 0; n--)
    {
      while (hull.Count >= t && Cross(flat[hull[^2]], flat[hull[^1]], flat[order[n]]) < 0) hull.RemoveAt(hull.Count - 1);
      hull.Add(order[n]);
    }
    if (hull.Count > 1) hull.RemoveAt(hull.Count - 1);
    return hull;
  }

  private static double Cross(Point2d o, Point2d a, Point2d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

  private static Graph Assemble(Point3d[] points, HashSet<int> hull, List<(int, int)> hullEdgeSet, List<(int, int)> interiorEdgeSet,
    MetaData hullNodes, MetaData interiorNodes, MetaData hullEdges, MetaData interiorEdges)
  {
    var nodeTable = new MetaDataList();
    int hullNode = nodeTable.Add(hullNodes), interiorNode = nodeTable.Add(interiorNodes);
    var nodes = points.Select((p, i) => new Node(p, hull.Contains(i) ? hullNode : interiorNode)).ToArray();

    var edgeTable = new MetaDataList();
    int hullEdge = edgeTable.Add(hullEdges), interiorEdge = edgeTable.Add(interiorEdges);
    var edges = hullEdgeSet.Select(e => new Edge(e.Item1, e.Item2, true, hullEdge))
      .Concat(interiorEdgeSet.Select(e => new Edge(e.Item1, e.Item2, true, interiorEdge))).ToArray();

    return new Graph(new Nodes(nodes, nodeTable.ToArray()), new Edges(edges, edgeTable.ToArray()));
  }
}
