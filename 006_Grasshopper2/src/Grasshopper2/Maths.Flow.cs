using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// Water on meshes seen as terrain (z up): rain that cannot drain over a naked edge pools in the
    /// depressions, which fill up to the height at which they spill over.
    /// </summary>
    public static partial class Flow
    {
      /// <summary>
      /// A welded, triangulated copy of the mesh without degenerate faces, or null if nothing is left.
      /// The messages say what was repaired or why there is no result.
      /// </summary>
      public static Mesh PrepareForDesinking(Mesh mesh, out Message[] messages)
      {
        var list = new List<Message>();
        messages = null;
        if (mesh is null || mesh.Vertices.Count == 0 || mesh.Faces.Count == 0)
        {
          list.Add(Message.Error("Invalid Mesh", "The mesh has no faces for water to pool on."));
          messages = list.ToArray();
          return null;
        }

        var result = mesh.DuplicateMesh();
        int vertexCount = result.Vertices.Count;
        result.Vertices.CombineIdentical(true, true);
        if (result.Vertices.Count < vertexCount)
          list.Add(Message.Remark("Welded Vertices", $"{vertexCount - result.Vertices.Count} coincident vertices were merged so water can flow across them."));

        int degenerate = result.Faces.CullDegenerateFaces();
        if (degenerate > 0)
          list.Add(Message.Remark("Degenerate Faces", $"{degenerate} faces without area were removed."));

        result.Faces.ConvertQuadsToTriangles();
        result.Compact();
        if (result.Faces.Count == 0)
        {
          list.Add(Message.Error("Invalid Mesh", "No faces are left after removing the degenerate ones."));
          messages = list.ToArray();
          return null;
        }

        messages = list.ToArray();
        return result;
      }

      /// <summary>
      /// Fills every depression of the mesh up to its spill height (priority flood from the naked
      /// edges, where water drains away).
      /// </summary>
      /// <param name="dry">The parts of the mesh above water, or null when all of it is under water.</param>
      /// <param name="desinked">The mesh with every vertex raised to the water level above it.</param>
      /// <param name="waterLevels">Per lake, its water level above its deepest point.</param>
      /// <param name="depthLines">Per lake, the line from its deepest point up to its water level.</param>
      /// <param name="lakeBottoms">Per lake, the part of the mesh under its water.</param>
      /// <param name="lakeSurfaces">Per lake, its flat water surface.</param>
      /// <param name="suspicious">Set when the result may not be what was meant; empty otherwise.</param>
      /// <param name="faulty">Set when there is no result, saying why; empty otherwise.</param>
      /// <returns>True on success.</returns>
      public static bool DeSinkQueue(Mesh mesh, Color dryColour, Color wetColour,
        out Mesh dry, out Mesh desinked, out Point3d[] waterLevels, out Line[] depthLines,
        out Mesh[] lakeBottoms, out Mesh[] lakeSurfaces, out string suspicious, out string faulty,
        CancellationToken token)
      {
        dry = null;
        desinked = null;
        waterLevels = Array.Empty<Point3d>();
        depthLines = Array.Empty<Line>();
        lakeBottoms = Array.Empty<Mesh>();
        lakeSurfaces = Array.Empty<Mesh>();
        suspicious = string.Empty;
        faulty = string.Empty;

        if (mesh is null || mesh.Vertices.Count == 0 || mesh.Faces.Count == 0)
        {
          faulty = "The mesh has no faces for water to pool on.";
          return false;
        }

        int count = mesh.Vertices.Count;
        var points = mesh.Vertices.ToPoint3dArray();
        var triangles = new List<(int a, int b, int c)>(2 * mesh.Faces.Count);
        foreach (var face in mesh.Faces)
        {
          triangles.Add((face.A, face.B, face.C));
          if (face.IsQuad)
            triangles.Add((face.A, face.C, face.D));
        }

        var neighbours = new HashSet<int>[count];
        for (int i = 0; i < count; i++)
          neighbours[i] = new HashSet<int>();
        foreach (var (a, b, c) in triangles)
        {
          neighbours[a].Add(b); neighbours[b].Add(a);
          neighbours[b].Add(c); neighbours[c].Add(b);
          neighbours[c].Add(a); neighbours[a].Add(c);
        }

        var naked = mesh.GetNakedEdgePointStatus();
        if (!naked.Any(n => n))
        {
          faulty = "The mesh has no naked edges, so there is nowhere for the water to drain.";
          return false;
        }

        // Priority flood: vertices are reached from the outlets in order of rising water level; a
        // vertex lower than the water that reaches it is under water.
        var level = new double[count];
        var closed = new bool[count];
        var queue = new PriorityQueue<int, double>();
        for (int i = 0; i < count; i++)
        {
          level[i] = points[i].Z;
          if (!naked[i]) continue;
          closed[i] = true;
          queue.Enqueue(i, level[i]);
        }

        int steps = 0;
        while (queue.TryDequeue(out int v, out double water))
        {
          if (++steps % 4096 == 0)
            token.ThrowIfCancellationRequested();
          foreach (int n in neighbours[v])
          {
            if (closed[n]) continue;
            closed[n] = true;
            level[n] = Math.Max(points[n].Z, water);
            queue.Enqueue(n, level[n]);
          }
        }

        if (closed.Any(c => !c))
          suspicious = "Some pieces of the mesh have no naked edges; they were left dry.";

        var box = mesh.GetBoundingBox(true);
        double tolerance = 1e-9 * Math.Max(1.0, box.Diagonal.Length);
        var wet = new bool[count];
        for (int i = 0; i < count; i++)
          wet[i] = level[i] > points[i].Z + tolerance;

        // Lakes: connected vertices under the same water.
        var lake = Enumerable.Repeat(-1, count).ToArray();
        var lakeLevels = new List<double>();
        var deepest = new List<int>();
        for (int i = 0; i < count; i++)
        {
          if (!wet[i] || lake[i] >= 0) continue;
          int index = lakeLevels.Count;
          lakeLevels.Add(level[i]);
          deepest.Add(i);
          var stack = new Stack<int>();
          stack.Push(i);
          lake[i] = index;
          while (stack.Count > 0)
          {
            int v = stack.Pop();
            if (points[v].Z < points[deepest[index]].Z)
              deepest[index] = v;
            foreach (int n in neighbours[v])
            {
              if (!wet[n] || lake[n] >= 0 || Math.Abs(level[n] - level[v]) > tolerance) continue;
              lake[n] = index;
              stack.Push(n);
            }
          }
        }

        var dryBuilder = new MeshBuilder(dryColour);
        var bottomBuilders = lakeLevels.Select(_ => new MeshBuilder(wetColour)).ToArray();
        var surfaceBuilders = lakeLevels.Select(_ => new MeshBuilder(wetColour)).ToArray();
        foreach (var (a, b, c) in triangles)
        {
          // A triangle touching a lake is cut at that lake's water level.
          int k = -1;
          foreach (int v in new[] { a, b, c })
            if (lake[v] >= 0 && (k < 0 || lakeLevels[lake[v]] > lakeLevels[k]))
              k = lake[v];

          var corners = new[] { points[a], points[b], points[c] };
          if (k < 0)
          {
            dryBuilder.Add(corners);
            continue;
          }

          double w = lakeLevels[k];
          var below = Clip(corners, w, true);
          var above = Clip(corners, w, false);
          if (below.Count >= 3)
          {
            bottomBuilders[k].Add(below);
            surfaceBuilders[k].Add(below.Select(p => new Point3d(p.X, p.Y, w)).ToList());
          }
          if (above.Count >= 3)
            dryBuilder.Add(above);
        }

        dry = dryBuilder.ToMesh();
        lakeBottoms = bottomBuilders.Select(m => m.ToMesh()).ToArray();
        lakeSurfaces = surfaceBuilders.Select(m => m.ToMesh()).ToArray();

        desinked = mesh.DuplicateMesh();
        desinked.VertexColors.Clear();
        for (int i = 0; i < count; i++)
        {
          desinked.Vertices.SetVertex(i, new Point3d(points[i].X, points[i].Y, level[i]));
          desinked.VertexColors.Add((wet[i] ? wetColour : dryColour).ToGdi());
        }
        desinked.RebuildNormals();

        waterLevels = new Point3d[lakeLevels.Count];
        depthLines = new Line[lakeLevels.Count];
        for (int k = 0; k < lakeLevels.Count; k++)
        {
          var bottom = points[deepest[k]];
          waterLevels[k] = new Point3d(bottom.X, bottom.Y, lakeLevels[k]);
          depthLines[k] = new Line(bottom, waterLevels[k]);
        }
        return true;
      }

      /// <summary>
      /// The part of a convex polygon below (or above) the height w.
      /// </summary>
      private static List<Point3d> Clip(Point3d[] polygon, double w, bool below)
      {
        var result = new List<Point3d>(polygon.Length + 1);
        for (int i = 0; i < polygon.Length; i++)
        {
          var p = polygon[i];
          var q = polygon[(i + 1) % polygon.Length];
          bool pIn = below ? p.Z <= w : p.Z >= w;
          bool qIn = below ? q.Z <= w : q.Z >= w;
          if (pIn)
            result.Add(p);
          if (pIn != qIn)
            result.Add(Crossing(p, q, w));
        }
        return result;
      }

      /// <summary>
      /// Where the edge crosses the height w, the same whichever way round the edge is given, so that
      /// neighbouring triangles share the point.
      /// </summary>
      private static Point3d Crossing(Point3d p, Point3d q, double w)
      {
        if (p.CompareTo(q) > 0)
          (p, q) = (q, p);
        double t = (w - p.Z) / (q.Z - p.Z);
        return new Point3d(p.X + t * (q.X - p.X), p.Y + t * (q.Y - p.Y), w);
      }

      /// <summary>
      /// Collects polygons into a mesh of one colour, sharing vertices at equal points.
      /// </summary>
      private sealed class MeshBuilder
      {
        private readonly Mesh _mesh = new Mesh();
        private readonly Dictionary<Point3d, int> _indices = new Dictionary<Point3d, int>();
        private readonly System.Drawing.Color _colour;

        public MeshBuilder(Color colour) => _colour = colour.ToGdi();

        private int Index(Point3d point)
        {
          if (!_indices.TryGetValue(point, out int index))
          {
            index = _mesh.Vertices.Add(point);
            _mesh.VertexColors.Add(_colour);
            _indices.Add(point, index);
          }
          return index;
        }

        public void Add(IList<Point3d> polygon)
        {
          int first = Index(polygon[0]);
          for (int i = 1; i + 1 < polygon.Count; i++)
          {
            int b = Index(polygon[i]);
            int c = Index(polygon[i + 1]);
            if (first != b && b != c && c != first)
              _mesh.Faces.AddFace(first, b, c);
          }
        }

        public Mesh ToMesh()
        {
          if (_mesh.Faces.Count == 0)
            return null;
          _mesh.Vertices.CullUnused();
          _mesh.RebuildNormals();
          return _mesh;
        }
      }
    }
  }
}
