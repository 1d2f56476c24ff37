using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    public static partial class Flow
    {
      /// <summary>
      /// The user dictionary key of a mesh that <see cref="Validate"/> has prepared.
      /// </summary>
      private const string ValidatedKey = "RiR-validated";

      /// <summary>
      /// A copy of the mesh prepared for water shedding: triangulated, welded, without degenerate
      /// faces, with consistently oriented faces whose normals point up, and with vertex colours.
      /// The copy is tagged "RiR-validated" so that it need not be prepared again.
      /// </summary>
      /// <param name="disjoint">Whether the mesh may consist of several disconnected pieces.</param>
      /// <exception cref="ArgumentException">The mesh cannot carry water flow; the message says why.</exception>
      public static Mesh Validate(Mesh mesh, bool disjoint = true)
      {
        if (mesh is null || mesh.Vertices.Count == 0 || mesh.Faces.Count == 0)
          throw new ArgumentException("The mesh has no faces for water to flow over.");

        var result = mesh.DuplicateMesh();
        result.Faces.ConvertQuadsToTriangles();
        result.Vertices.CombineIdentical(true, true);
        result.Faces.CullDegenerateFaces();
        result.Vertices.CullUnused();
        result.Compact();
        if (result.Faces.Count == 0)
          throw new ArgumentException("The mesh has no faces with an area.");
        if (!result.IsManifold())
          throw new ArgumentException("The mesh has edges shared by more than two faces, where the flow is not defined.");
        int pieces = result.DisjointMeshCount;
        if (!disjoint && pieces > 1)
          throw new ArgumentException($"The mesh consists of {pieces} disjoint pieces; water shedding needs one connected mesh.");

        result.UnifyNormals();
        var corners = result.Vertices.ToPoint3dArray();
        double up = 0.0;
        foreach (var face in result.Faces)
          up += Vector3d.CrossProduct(corners[face.B] - corners[face.A], corners[face.C] - corners[face.A]).Z;
        if (up < 0.0)
          result.Flip(true, true, true);
        result.RebuildNormals();
        if (result.VertexColors.Count != result.Vertices.Count)
          result.VertexColors.CreateMonotoneMesh(System.Drawing.Color.White);

        result.UserDictionary.Set(ValidatedKey, true);
        return result;
      }

      /// <summary>
      /// Rain falling on the faces of a mesh (z up) and running downhill. The water of each face runs
      /// along its steepest descent from the face centre to the edge where it leaves the face, and is
      /// shared between that edge's two vertices; from there every vertex passes all its water to the
      /// neighbour below it with the steepest descent. A vertex without a lower neighbour collects
      /// water or lets it drain off the mesh. All vertex values are per topology vertex.
      /// </summary>
      /// <param name="inflows">The rain per face; null for the vertically projected face areas.</param>
      /// <param name="integralStreamlines">
      /// True for streamlines that run from every source down to where they join another streamline or
      /// drain; false for one short streamline per vertex, down to its receiving neighbour.
      /// </param>
      /// <param name="flowLines">Whether to return the face and vertex flow directions as lines.</param>
      /// <returns>
      /// The inflow per face, the accumulated flow per vertex, the flow per vertex divided by the
      /// largest, the flow line per face (centre to exit point) and per vertex (to its receiver) or null,
      /// the vertices that collect or drain the water, and the streamlines with the normalised flow at
      /// each of their points.
      /// </returns>
      public static (double[] faceInflows, double[] vertexFlows, double[] normalisedFlow, Line[] faceFlowLines, Line[] vertexFlowLines, List<int> drainageLocations, List<(Polyline river, List<double> flow)> rivers)
        MeshPerFaceFlow(Mesh mesh, double[] inflows = null, bool integralStreamlines = false, bool flowLines = false, CancellationToken token = default)
      {
        if (mesh is null || mesh.Faces.Count == 0)
          throw new ArgumentException("The mesh has no faces for water to flow over.");

        var topology = mesh.TopologyVertices;
        int count = topology.Count;
        var points = new Point3d[count];
        for (int i = 0; i < count; i++)
          points[i] = topology[i];

        var triangles = new List<(int face, int a, int b, int c)>(mesh.Faces.Count);
        for (int f = 0; f < mesh.Faces.Count; f++)
        {
          var face = mesh.Faces[f];
          triangles.Add((f, topology.TopologyVertexIndex(face.A), topology.TopologyVertexIndex(face.B), topology.TopologyVertexIndex(face.C)));
          if (face.IsQuad)
            triangles.Add((f, topology.TopologyVertexIndex(face.A), topology.TopologyVertexIndex(face.C), topology.TopologyVertexIndex(face.D)));
        }

        // Rain per face, and where each face hands it on to its vertices.
        var faceInflows = new double[mesh.Faces.Count];
        if (inflows is not null && inflows.Length == faceInflows.Length)
          Array.Copy(inflows, faceInflows, faceInflows.Length);
        else
          foreach (var (f, a, b, c) in triangles)
            faceInflows[f] += 0.5 * Math.Abs(Vector3d.CrossProduct(points[b] - points[a], points[c] - points[a]).Z);

        var triangleArea = triangles.Select(t => Vector3d.CrossProduct(points[t.b] - points[t.a], points[t.c] - points[t.a]).Length).ToArray();
        var faceArea = new double[faceInflows.Length];
        for (int t = 0; t < triangles.Count; t++)
          faceArea[triangles[t].face] += triangleArea[t];

        var flows = new double[count];
        var faceLines = flowLines ? new Line[triangles.Count] : null;
        for (int t = 0; t < triangles.Count; t++)
        {
          var (f, a, b, c) = triangles[t];
          double water = faceArea[f] > 0.0 ? faceInflows[f] * triangleArea[t] / faceArea[f] : 0.0;
          var centre = (points[a] + points[b] + points[c]) / 3.0;
          var exit = Exit(points, a, b, c, centre, out int from, out int to, out double share);
          flows[from] += water * (1.0 - share);
          flows[to] += water * share;
          if (faceLines is not null)
            faceLines[t] = new Line(centre, exit);
        }

        // Each vertex passes its water to the neighbour with the steepest descent.
        var neighbours = new HashSet<int>[count];
        for (int i = 0; i < count; i++)
          neighbours[i] = new HashSet<int>();
        foreach (var (_, a, b, c) in triangles)
        {
          neighbours[a].Add(b); neighbours[b].Add(a);
          neighbours[b].Add(c); neighbours[c].Add(b);
          neighbours[c].Add(a); neighbours[a].Add(c);
        }

        var receiver = new int[count];
        var drains = new List<int>();
        for (int i = 0; i < count; i++)
        {
          receiver[i] = -1;
          double steepest = 0.0;
          foreach (int n in neighbours[i])
          {
            double drop = points[i].Z - points[n].Z;
            if (drop <= 0.0) continue;
            double slope = drop / points[i].DistanceTo(points[n]);
            if (slope > steepest)
            {
              steepest = slope;
              receiver[i] = n;
            }
          }
          if (receiver[i] < 0)
            drains.Add(i);
        }

        var order = Enumerable.Range(0, count).OrderByDescending(i => points[i].Z).ToArray();
        for (int k = 0; k < order.Length; k++)
        {
          if (k % 4096 == 0)
            token.ThrowIfCancellationRequested();
          int i = order[k];
          if (receiver[i] >= 0)
            flows[receiver[i]] += flows[i];
        }

        double largest = flows.Length == 0 ? 0.0 : flows.Max();
        var normalised = flows.Select(q => largest > 0.0 ? q / largest : 0.0).ToArray();
        var vertexLines = flowLines
          ? Enumerable.Range(0, count).Where(i => receiver[i] >= 0).Select(i => new Line(points[i], points[receiver[i]])).ToArray()
          : null;

        // Streamlines.
        var rivers = new List<(Polyline, List<double>)>();
        if (integralStreamlines)
        {
          var donated = new bool[count];
          for (int i = 0; i < count; i++)
            if (receiver[i] >= 0)
              donated[receiver[i]] = true;

          var visited = new bool[count];
          foreach (int source in order.Where(i => !donated[i] && receiver[i] >= 0))
          {
            token.ThrowIfCancellationRequested();
            var river = new Polyline();
            var values = new List<double>();
            int v = source;
            while (true)
            {
              river.Add(points[v]);
              values.Add(normalised[v]);
              if (visited[v] || receiver[v] < 0) break;
              visited[v] = true;
              v = receiver[v];
            }
            rivers.Add((river, values));
          }
        }
        else
        {
          for (int i = 0; i < count; i++)
            if (receiver[i] >= 0)
              rivers.Add((new Polyline(new[] { points[i], points[receiver[i]] }), new List<double> { normalised[i], normalised[receiver[i]] }));
        }

        return (faceInflows, flows, normalised, faceLines, vertexLines, drains, rivers);
      }

      /// <summary>
      /// Where the steepest descent from a point inside a triangle leaves it: the edge (from, to) and
      /// the share of the way from its first to its second vertex. A flat triangle hands its water to
      /// its lowest vertex.
      /// </summary>
      private static Point3d Exit(Point3d[] points, int a, int b, int c, Point3d start, out int from, out int to, out double share)
      {
        var normal = Vector3d.CrossProduct(points[b] - points[a], points[c] - points[a]);
        normal.Unitize();
        var down = -Vector3d.ZAxis - (-Vector3d.ZAxis * normal) * normal;
        share = 0.0;
        if (down.Length < 1e-9)
        {
          from = to = new[] { a, b, c }.OrderBy(i => points[i].Z).First();
          return points[from];
        }

        double best = double.MaxValue;
        from = to = a;
        foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
        {
          // start + s * down = P + u * (Q - P), solved in the plane of the triangle.
          var edge = points[q] - points[p];
          var cross = Vector3d.CrossProduct(down, edge);
          double denominator = cross * normal;
          if (Math.Abs(denominator) < 1e-15) continue;
          var offset = points[p] - start;
          double s = Vector3d.CrossProduct(offset, edge) * normal / denominator;
          double u = Vector3d.CrossProduct(offset, down) * normal / denominator;
          if (s <= 0.0 || u < -1e-9 || u > 1.0 + 1e-9 || s >= best) continue;
          best = s;
          from = p;
          to = q;
          share = Math.Max(0.0, Math.Min(1.0, u));
        }
        return best < double.MaxValue ? start + best * down : points[from];
      }
    }
  }
}
