/*
 * Finds lake shorelines on a terrain mesh. PotentialShoreVertices flags vertices by comparing each
 * one's elevation with its neighbours. TraceShore then follows the contour at each flagged
 * vertex's height from edge to edge across triangles. Process works on a triangulated copy
 * whenever quads are present, outputs the flagged points and turns each traced path of more than
 * two points into a polyline. Trace stores an edge index, the parameter along that edge and the
 * crossing point.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace MeshComponents
{
  [IoId("00000000-1643-4a62-94a7-a8a920f8188f")]
  [Author("MarkT")]
  public sealed class LakeShores : Component
  {
    public LakeShores() 
      : base(new Nomen
      (
        "Lake Shores",
        "Find the shorelines of all lakes implied by a topographical mesh.",
        "Display", "Analysis", 50, (Rank)(-1)
      ) )
    {
      
    }
    
    public LakeShores(IReader reader)
      : base(reader)
    {

    }
    
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Topographical mesh for lake detection.",
        Access.Item);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Shore points.", access: Access.Twig);
      outputs.AddPolyline("Shores", "Sh", "Lake shores.", access: Access.Twig);
    }
    
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh mesh);
      if (mesh.Faces.QuadCount > 0)
      {
        // The mesh is duplicated before triangulating, so the input mesh is left untouched;
        // Advance throws on faces that are not triangles.
        mesh = mesh.DuplicateMesh();
        mesh.Faces.ConvertQuadsToTriangles();
      }
      
      // Holds topology vertex indices, not mesh vertex indices.
      var v = PotentialShoreVertices(mesh);
      if (v.Length > 0)
      {
        var points = new List<Point3d>();
        var topoVertices = mesh.TopologyVertices;
        foreach (var item in v)
        {
          // A topology vertex can combine several coincident mesh vertices; the first one supplies
          // the position.
          var p = mesh.Vertices.Point3dAt(topoVertices.MeshVertexIndices(item)[0]);
          points.Add(p);
        }

        // The points output is set only when at least one vertex was flagged.
        access.SetTwig(0, points.ToArray());
      }

      var polylines = new List<Polyline>();
      // Tracing starts at each potential shore vertex. Paths with two points or fewer are dropped
      // because they cannot form a useful polyline.
      foreach (var start in v)
      {
        // A single start vertex can yield several paths, up to two for each edge that starts a
        // trace.
        foreach (var item in TraceShore(mesh, start))
        {
          if (item.IsNullOrEmpty() || item.Length <= 2) continue;
          // The polyline runs through the edge crossing points in the order they were traced.
          polylines.Add(new Polyline(item.Convert(t => t.P)));
        }
      }

      access.SetTwig(1, polylines.ToArray());
    }

    /// <summary>
    /// Elevations come from topology vertices, so coincident mesh vertices are judged as one.
    /// </summary>
    private static int[] PotentialShoreVertices(Mesh mesh)
    {
      var topoVertices = mesh.TopologyVertices;
      var topoEdges = mesh.TopologyEdges;

      // Get vertex elevations.
      var elevations = new float[topoVertices.Count];
      for (var i = 0; i < topoVertices.Count; i++)
        elevations[i] = topoVertices[i].Z;

      // Identify naked edges and thus naked vertices.
      var naked = new bool[topoVertices.Count];
      // An edge with exactly one connected face is naked, and both of its end vertices are marked
      // naked.
      for (var i = 0; i < topoEdges.Count; i++)
      {
        var connectedFaces = topoEdges.GetConnectedFaces(i);
        if (connectedFaces.Length != 1) continue;
        var topoVertex = topoEdges.GetTopologyVertices(i);  // Valid.  Don't bother with the naked output parameter.
        naked[topoVertex.I] = true;
        naked[topoVertex.J] = true;
      }

      var vertices = new List<int>();
      for (var i = 0; i < topoVertices.Count; i++)
      {
        var isShoreVertex = false;
        // A naked vertex is flagged only if it is higher than some non-naked neighbour and no
        // naked neighbour is lower; for example, at height 10 with a naked neighbour at 12 and an
        // inner neighbour at 8, it is flagged.
        if (naked[i])
        {
          // Naked vertex.
          foreach (var j in topoVertices.ConnectedTopologyVertices(i))
          {
            if (naked[j])
            {
              // A lower naked neighbour clears the flag and ends the scan, so the result does not
              // depend on neighbour order.
              if (!(elevations[i] > elevations[j])) continue;
              isShoreVertex = false;
              break;
            }
            if (elevations[i] > elevations[j]) isShoreVertex = true;
          }
        }
        else
        {
          // Un-naked vertex.
          var k = 0;
          // The true argument returns the neighbours sorted around the vertex, which the cyclic
          // pairing below relies on.
          var connected_indices = topoVertices.ConnectedTopologyVertices(i, true);
          for (var l = 0; l < connected_indices.Length; l++)
          {
            var j = connected_indices[l];
            var k_plus_1 = connected_indices[(l + 1) % connected_indices.Length];

            // Each cyclically adjacent neighbour pair with one side above and the other below
            // counts one crossing; ties count nothing. Relative heights +, -, +, - give k = 4, a
            // saddle, while +, +, -, - gives only 2.
            if (elevations[i] < elevations[j] && elevations[i] > elevations[k_plus_1])
            {
              k++;
            }
            if (elevations[i] > elevations[j] && elevations[i] < elevations[k_plus_1])
            {
              k++;
            }
          }
          if (k >= 4) isShoreVertex = true;
        }
        if (isShoreVertex) vertices.Add(i);
      }

      return vertices.ToArray();
    }

    /// <summary>
    /// All traces use the start vertex's height as their contour level.
    /// </summary>
    private static IEnumerable<Trace[]> TraceShore(Mesh mesh, int v0)
    {
      var topoVertices = mesh.TopologyVertices;
      var topoEdges = mesh.TopologyEdges;
      var level = topoVertices[v0].Z;
      // The visited-face set is shared by every trace from this start vertex, so a face crossed by
      // one trace cannot be entered by a later one; the divisor only sets the initial capacity.
      var hashFaces = new HashSet<int>(mesh.Faces.Count / 10);

      var connected_indices = topoVertices.ConnectedEdges(v0);
      for (var i = 0; i < connected_indices.Length; i++)
      {
        var i0 = connected_indices[i];
        // An incident edge starts a trace only when v0 is its From end and the other end differs
        // in height, giving parameter 0 at v0.
        if (!Trace.Create(i0, topoEdges.EdgeLine(i0), level, out var t0)) continue;

        // The walk runs twice for each start edge; because hashFaces persists, the second pass
        // leaves the start edge through its other face.
        var backwards = new[] { 1, 2 };
        for (var j = 0; j < backwards.Length; j++)
        {
          var _ = backwards[j];
          var path = new List<Trace>() { t0 };
          var t = t0;
          // Stepping stops when Advance fails, at a naked edge, a visited face or a face with no
          // further crossing, or when the path returns to its starting crossing.
          while (Advance(t, out t))
          {
            path.Add(t);
            if (t.I == t0.I)
            {
              if (t.P.DistanceTo(t0.P) < 1e-32) break;
            }
          }
          // A path holding only its start crossing is discarded.
          if (path.Count > 1) yield return path.ToArray();

        }
      }

      bool Advance(Trace t0, out Trace t1)
      {
        t1 = default;

        var connectedFaces = topoEdges.GetConnectedFaces(t0.I);
        // Zero faces means an invalid mesh and one face a naked edge; more than two faces falls
        // through to the non-manifold exception below.
        switch (connectedFaces.Length)
        {
          case 0:
          {
            throw new InvalidOperationException("Lake shorelines cannot be traced on invalid meshes.");
          }

          case 1:
          {
            return false;  // Naked edge.
          }

          case 2:
          {
            // Manifold.  Be sure not to double back using the hash.
            var f0 = connectedFaces[0];
            // Takes the first face unless it was already visited, then the second; if both were
            // visited, the walk ends.
            if (hashFaces.Contains(f0))
            {
              f0 = connectedFaces[1];
              if (hashFaces.Contains(f0)) return false;
            }
            var edges = topoEdges.GetEdgesForFace(f0);
            if (edges.Length != 3) throw new InvalidOperationException("Lake shorelines cannot be traced on a mesh with quads.");

            // Find the next edge.
            for (var i = 0; i < edges.Length; i++)
            {
              var ei = edges[i];
              if (ei == t0.I) continue;

              var edge = EdgeLine(ei);
              // Another edge of the triangle whose ends straddle the level carries the contour
              // onward, by the same test Trace.Create uses.
              if (edge.FromZ <= level && edge.ToZ > level ||
                  edge.FromZ >= level && edge.ToZ < level)
              {
                if (!Trace.Create(ei, edge, level, out t1)) return false;

                // The face is marked only after a successful step, so a failed attempt leaves it
                // open to other traces.
                hashFaces.Add(f0);
                return true;
              }
            }

            return false;
          }
        }
        throw new InvalidOperationException("Lake shorelines cannot be traced on non-manifold meshes.");
      }

      Line EdgeLine(int ei)
      {
        return topoEdges.EdgeLine(ei);
      }
    }

    /// <summary>
    /// Stores a contour crossing: the topology edge index I, the parameter T along that edge and
    /// the point P.
    /// </summary>
    private readonly struct Trace
    {
      public readonly int I;
      public readonly double T;
      public readonly Point3d P;

      public static bool Create(int index, Line edge, double level, out Trace trace)
      {
        if (edge.FromZ <= level && edge.ToZ > level ||
            edge.FromZ >= level && edge.ToZ < level)
        {
          // The test above keeps FromZ and ToZ distinct, so the divisor is never zero; for
          // example, FromZ 2, ToZ 6 and level 3 give 0.25.
          var parameter = (level - edge.FromZ) / (edge.ToZ - edge.FromZ);
          var point = edge.PointAt(parameter);
          trace = new Trace(index, parameter, point);
          return true;
        }

        // A failed crossing is filled with -1, NaN and an unset point, so callers must check the
        // return value.
        trace = new Trace(-1, double.NaN, Point3d.Unset);
        return false;
      }

      public Trace(int index, double parameter, Point3d point)
      {
        I = index;
        P = point;
        T = parameter;
      }

      /// <summary>
      /// Adds the edge line and a text dot labelled with the edge index to the active Rhino
      /// document.
      /// </summary>
      public static void Bake(Line line, Point3d point, int edgeIndex)
      {
        var attributes = RhinoDoc.ActiveDoc.CreateDefaultAttributes();
        attributes.Name = "Topological edge: " + edgeIndex;
        RhinoDoc.ActiveDoc.Objects.AddLine(line, attributes);
        RhinoDoc.ActiveDoc.Objects.AddTextDot(new TextDot(edgeIndex.ToString(), point), attributes);
      }
    }
  }
}
