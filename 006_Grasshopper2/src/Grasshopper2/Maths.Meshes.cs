using System;
using System.Runtime.InteropServices;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region statistics
    /// <summary>
    /// The mean and the (population) standard deviation of the values; NaN for no values.
    /// </summary>
    public static void Statistics(double[] values, out double average, out double deviation)
    {
      average = double.NaN;
      deviation = double.NaN;
      if (values is null || values.Length == 0) return;

      double sum = 0.0;
      foreach (var value in values) sum += value;
      average = sum / values.Length;

      double squares = 0.0;
      foreach (var value in values) squares += (value - average) * (value - average);
      deviation = Math.Sqrt(squares / values.Length);
    }
    #endregion

    #region tesselation
    /// <summary>
    /// Constrained tesselation of points in the XY plane, computed by the native core.
    /// </summary>
    public static class Tesselation
    {
      /// <summary>
      /// Triangulates the points. Boundary and hole edges are pairs of point indices forming loops,
      /// hard edges must appear as mesh edges. Null on failure, with a short title and a message.
      /// </summary>
      public static Mesh Tesselate(Point2d[] points, IndexPair[] boundaryEdges, IndexPair[] holeEdges, IndexPair[] hardEdges,
        bool permitVertexAdditions, bool permitEdgeSplitting, double tolerance, out string title, out string message)
      {
        title = null;
        message = null;
        IntPtr pointer = UnsafeNativeMethods.RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(points, points.Length,
          boundaryEdges, boundaryEdges?.Length ?? 0, holeEdges, holeEdges?.Length ?? 0, hardEdges, hardEdges?.Length ?? 0,
          permitVertexAdditions, permitEdgeSplitting, tolerance);
        if (pointer == IntPtr.Zero || Rhino.Runtime.Interop.CreateFromNativePointer(pointer) is not Mesh mesh)
        {
          title = "Tesselation Failed";
          message = "The points and constraints could not be tesselated.";
          return null;
        }
        return mesh;
      }
    }
    #endregion

    #region weighted voronoi
    /// <summary>
    /// Voronoi diagrams of weighted points in the XY plane, computed by the native core.
    /// </summary>
    public static class Voronoi2d
    {
      /// <summary>
      /// Edge curves with the two sites on either side, and optionally the closed cell outlines
      /// with the site each belongs to.
      /// </summary>
      public sealed class Result
      {
        public Curve[] Edges { get; init; }
        public IndexPair[] EdgeSites { get; init; }
        public Curve[] Cells { get; init; }
        public int[] CellSites { get; init; }
      }

      /// <summary>
      /// Blend t mixes the multiplicative (t = 1) and additive (t = 0) distances. Without a clip
      /// box the native solver picks its own bounds. Null on failure, with a name and a message.
      /// </summary>
      public static Result Compute(Point2d[] sites, double[] multiplicativeWeights, double[] additiveWeights, double t,
        BoundingBox? clip, double tolerance, bool cells, CancellationToken token, ref string name, ref string message)
      {
        var box = clip ?? BoundingBox.Unset;
        UnsafeNativeMethods.CancellationCallback_Type cancel = _ => token.IsCancellationRequested ? 1 : 0;
        using var edges = new SimpleArrayCurvePointer();
        using var edgeSites = new SimpleArrayInt();
        using var cellCurves = new SimpleArrayCurvePointer();
        using var cellSites = new SimpleArrayInt();

        int status = UnsafeNativeMethods.RHC_GH2_WeightedVoronoi2d(sites.Length, sites, multiplicativeWeights, additiveWeights,
          t, ref box, tolerance, Marshal.GetFunctionPointerForDelegate(cancel), 0, edges.NonConstPointer(), edgeSites.NonConstPointer(),
          cells ? cellCurves.NonConstPointer() : IntPtr.Zero, cells ? cellSites.NonConstPointer() : IntPtr.Zero);
        GC.KeepAlive(cancel);

        if (status < 0 || token.IsCancellationRequested)
        {
          name = "Voronoi Failure";
          message = $"The weighted voronoi diagram could not be computed (code {status}).";
          return null;
        }

        // Edge sites come as two indices per edge.
        var pairs = edgeSites.ToArray();
        var sitePairs = new IndexPair[pairs.Length / 2];
        for (int i = 0; i < sitePairs.Length; i++)
          sitePairs[i] = new IndexPair(pairs[2 * i], pairs[2 * i + 1]);

        return new Result
        {
          Edges = edges.ToNonConstArray(),
          EdgeSites = sitePairs,
          Cells = cells ? cellCurves.ToNonConstArray() : null,
          CellSites = cells ? cellSites.ToArray() : null,
        };
      }
    }
    #endregion

    #region mesh splitting
    /// <summary>
    /// Cuts a mesh with a plane. Vertices within tolerance of the plane count as on it. Returns the
    /// part on the side the plane normal points to, the part on the other side and the sections,
    /// joined into polylines. A cancelled token stops the cut and returns what was done so far.
    /// </summary>
    public static (Mesh, Mesh, Polyline[]) SplitMeshByPlane(Mesh mesh, Plane plane, double tolerance, CancellationToken token)
    {
      var above = new Mesh();
      var below = new Mesh();
      int n = mesh.Vertices.Count;
      var points = mesh.Vertices.ToPoint3dArray();
      var distance = new double[n];
      for (int i = 0; i < n; i++)
      {
        double d = plane.DistanceTo(points[i]);
        distance[i] = Math.Abs(d) <= tolerance ? 0.0 : d;
      }

      // Points of the cut meshes are keyed: a vertex by its index, a crossing by its edge. Section
      // points are keyed the same way by topology vertices, so sections run on across unwelded edges.
      long EdgeKey(int i, int j) => n + (long)Math.Min(i, j) * n + Math.Max(i, j);
      var topology = mesh.TopologyVertices;
      int T(long i) => topology.TopologyVertexIndex((int)i);
      var locations = new Dictionary<long, Point3d>();
      var sectionLocations = new Dictionary<long, Point3d>();
      var aboveIndices = new Dictionary<long, int>();
      var belowIndices = new Dictionary<long, int>();

      void AddPolygon(Mesh target, Dictionary<long, int> indices, List<long> keys)
      {
        if (keys.Count < 3) return;
        var corners = new int[keys.Count];
        for (int k = 0; k < keys.Count; k++)
        {
          if (!indices.TryGetValue(keys[k], out corners[k]))
          {
            corners[k] = target.Vertices.Add(locations[keys[k]]);
            indices.Add(keys[k], corners[k]);
          }
        }
        if (corners.Length == 4)
          target.Faces.AddFace(corners[0], corners[1], corners[2], corners[3]);
        else
          for (int k = 1; k < corners.Length - 1; k++)
            target.Faces.AddFace(corners[0], corners[k], corners[k + 1]);
      }

      var segments = new List<(long, long)>();
      var touchAbove = new HashSet<long>();
      var touchBelow = new HashSet<long>();
      var up = new List<long>();
      var down = new List<long>();
      var cut = new List<long>();

      foreach (var face in mesh.Faces)
      {
        if (token.IsCancellationRequested) break;
        var c = face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };
        up.Clear(); down.Clear(); cut.Clear();
        bool anyAbove = false, anyBelow = false;
        for (int k = 0; k < c.Length; k++)
        {
          int i = c[k], j = c[(k + 1) % c.Length];
          double di = distance[i], dj = distance[j];
          locations[i] = points[i];
          anyAbove |= di > 0.0;
          anyBelow |= di < 0.0;
          if (di >= 0.0) up.Add(i);
          if (di <= 0.0) down.Add(i);
          if (di == 0.0)
          {
            cut.Add(T(i));
            sectionLocations[T(i)] = points[i];
          }
          if (di > 0.0 && dj < 0.0 || di < 0.0 && dj > 0.0)
          {
            long key = EdgeKey(i, j);
            locations[key] = points[i] + di / (di - dj) * (points[j] - points[i]);
            up.Add(key);
            down.Add(key);
            cut.Add(EdgeKey(T(i), T(j)));
            sectionLocations[EdgeKey(T(i), T(j))] = locations[key];
          }
        }

        if (!anyBelow)
        {
          up.Clear();
          foreach (int i in c) up.Add(i);
          AddPolygon(above, aboveIndices, up);
        }
        else if (!anyAbove)
        {
          down.Clear();
          foreach (int i in c) down.Add(i);
          AddPolygon(below, belowIndices, down);
        }
        else
        {
          AddPolygon(above, aboveIndices, up);
          AddPolygon(below, belowIndices, down);
        }

        if (anyAbove && anyBelow)
        {
          if (cut.Count == 2) segments.Add((cut[0], cut[1]));
        }
        else if (cut.Count == 2 && (anyAbove || anyBelow))
        {
          // An edge lying in the plane is a section only where it has facets on both sides.
          var edge = EdgeKey((int)cut[0], (int)cut[1]);
          (anyAbove ? touchAbove : touchBelow).Add(edge);
          if (touchAbove.Contains(edge) && touchBelow.Contains(edge))
            segments.Add((cut[0], cut[1]));
        }
      }

      above.Normals.ComputeNormals();
      below.Normals.ComputeNormals();
      return (above, below, JoinSegments(segments, sectionLocations));
    }

    /// <summary>
    /// Chains segments that share end keys into polylines; open chains first, then loops.
    /// </summary>
    private static Polyline[] JoinSegments(List<(long a, long b)> segments, Dictionary<long, Point3d> locations)
    {
      var ends = new Dictionary<long, List<int>>();
      for (int s = 0; s < segments.Count; s++)
      {
        foreach (var key in new[] { segments[s].a, segments[s].b })
        {
          if (!ends.TryGetValue(key, out var list)) ends.Add(key, list = new List<int>());
          list.Add(s);
        }
      }

      var used = new bool[segments.Count];
      var polylines = new List<Polyline>();
      void Walk(int s, long start)
      {
        var polyline = new Polyline { locations[start] };
        long current = start;
        while (s >= 0)
        {
          used[s] = true;
          current = segments[s].a == current ? segments[s].b : segments[s].a;
          polyline.Add(locations[current]);
          int next = ends[current].FindIndex(o => !used[o]);
          s = next < 0 ? -1 : ends[current][next];
        }
        polylines.Add(polyline);
      }

      foreach (var pair in ends)
        if (pair.Value.Count == 1 && !used[pair.Value[0]])
          Walk(pair.Value[0], pair.Key);
      for (int s = 0; s < segments.Count; s++)
        if (!used[s])
          Walk(s, segments[s].a);
      return polylines.ToArray();
    }
    #endregion
  }
}
