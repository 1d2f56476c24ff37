/*
 * Finds the neighbour vertices of a mesh vertex in two components. The current one has a Jump
 * Creases flag. When the flag is true, adjacency is taken through topology vertices, so coincident
 * copies and their faces count. When it is false, only faces that reference the exact vertex index
 * are used. Immediate neighbours come from edge-connected vertices, and indirect ones are the
 * opposite corners of quads. The component marked Obsolete puts FindNeighbours results from faces
 * using vi directly into the first list, and from faces reached only through a coincident copy
 * into the second.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace MeshComponents.Topology;

[IoId("00000000-d24e-4ee7-857d-7a3db02ab4cd"), Author("JaneQ")]
public sealed class VertexNeighbours : Component
{
  public VertexNeighbours() : base(new Grasshopper2.UI.Nomen("Vertex Neighbours", "Extract the neighbouring vertices of a mesh vertex.", "Mesh", "Topology"))
  {
  }
  public VertexNeighbours(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh for neighbour extraction.");
    inputs.AddIndex("Vertex Index", "Vi", "Index of mesh vertex.");
    inputs.AddBoolean("Jump Creases", "Jc", "If true, topological rather than geometrical connectivity is resolved.").Set(true);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Immediate Neighbours", "N1", "Indices of all vertices directly connected by an edge to the specified index.", Grasshopper2.Parameters.Access.Twig);
    outputs.AddInteger("Indirect Neighbours", "N2", "Indices of all vertices indirectly connected to the specified vertex, i.e. antipodal vertices on quads.", Grasshopper2.Parameters.Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    // The index is read against the vertex count, so it is bounded by the mesh size.
    access.GetIndex(1, mesh.Vertices.Count, out var vi);
    access.GetItem(2, out bool jumpCreases);

    var topv = mesh.TopologyVertices;

    // Returns true when the geometric vertex geo is one of the mesh vertices merged into topology
    // vertex top. This lets coincident copies match.
    bool IsSameVertex(int top, int geo)
    {
      foreach (var vertexIndex in topv.MeshVertexIndices(top))
      {
        if (vertexIndex == geo)
          return true;
      }

      return false;
    }

    var ti = topv.TopologyVertexIndex(vi);

    // First, collect immediate neighbours via connected topology vertices or geometry vertices
    HashSet<int> immediate = null;
    // Without crease jumping, the candidate set is limited to the two face-neighbours of vi in
    // each face that uses vi itself. With jumping, immediate stays null and acts as no filter at
    // all.
    if (!jumpCreases)
    {
      immediate = new();
      int p = 0, t = 0;
      foreach (var fi in mesh.Vertices.GetVertexFaces(vi))
      {
        if (mesh.Faces[fi].FindNeighbours(vi, out p, out t))
        {
          immediate.Add(p);
          immediate.Add(t);
        }
      }
    }

    var neighbours1 = new List<int>();
    // Every mesh vertex behind each adjacent topology vertex is a candidate. The Contains check on
    // the list removes duplicates, at linear cost per insert.
    foreach (var pair in topv.ConnectedTopologyVertices(ti, true))
    {
      foreach (var wi in topv.MeshVertexIndices(pair))
      {
        if (immediate is null || immediate.Contains(wi))
          if (!neighbours1.Contains(wi))
            neighbours1.Add(wi);
      }
    }

    // Second, collect indirect neighbours as diagonally opposite vertices.
    var neighbours2 = new List<int>();
    // On a quad the opposite corners pair A with C and B with D. For example, vi at corner B adds
    // D. Triangles contribute nothing.
    if (jumpCreases)
    {
      foreach (var fi in topv.ConnectedFaces(ti))
      {
        var face = mesh.Faces[fi];
        if (face.IsQuad)
        {
          // IsSameVertex compares through the topology vertex, so a face that holds only a copy of
          // vi still yields its opposite corner.
          if (IsSameVertex(ti, face.A))
            neighbours2.Add(face.C);
          else if (IsSameVertex(ti, face.B))
            neighbours2.Add(face.D);
          else if (IsSameVertex(ti, face.C))
            neighbours2.Add(face.A);
          else if (IsSameVertex(ti, face.D))
            neighbours2.Add(face.B);
        }
      }
    }
    else
    {
      foreach (var fi in mesh.Vertices.GetVertexFaces(vi))
      {
        var face = mesh.Faces[fi];
        if (face.IsQuad)
        {
          // Here only an exact index match counts, so faces on the far side of a crease are
          // ignored.
          if (face.A == vi)
            neighbours2.Add(face.C);
          else if (face.B == vi)
            neighbours2.Add(face.D);
          else if (face.C == vi)
            neighbours2.Add(face.A);
          else if (face.D == vi)
            neighbours2.Add(face.B);
        }
      }
    }


    access.SetTwig(0, neighbours1.ToArray());
    access.SetTwig(1, neighbours2.ToArray());
  }
}

[IoId("00000000-44e1-409d-bb3c-fa647664ee9d"), Author("JaneQ"), Obsolete]
public sealed class VertexNeighbours_Obsolete : Component
{
  public VertexNeighbours_Obsolete() : base(new Grasshopper2.UI.Nomen("Vertex Neighbours", "Extract the neighbouring vertices of a mesh vertex.", "Mesh", "Topology"))
  {
  }
  public VertexNeighbours_Obsolete(GrasshopperIO.IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh for neighbour extraction.");
    inputs.AddInteger("Vertex Index", "Vi", "Index of mesh vertex.");
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Immediate Neighbours", "N1",
      "Indices of all vertices directly connected to the specified index.", Grasshopper2.Parameters.Access.Twig);
    outputs.AddInteger("Indirect Neighbours", "N2",
      "Indices of all vertices indirectly connected to the specified vertex, i.e. by first crossing an unwelded edge.",
      Grasshopper2.Parameters.Access.Twig);
  }

  /// <summary>
  /// Neither list is de-duplicated, so a neighbour shared by two faces appears twice.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetItem(1, out int vi);
    access.VerifyDomain(vi, (0, mesh.Vertices.Count - 1), "vertex index");

    int ti = mesh.TopologyVertices.TopologyVertexIndex(vi);

    var neighbours1 = new List<int>();
    var neighbours2 = new List<int>();
    int a = 0, b = 0;
    foreach (int fi in mesh.TopologyVertices.ConnectedFaces(ti))
    {
      // A face that uses vi directly contributes both of its neighbours around vi to the first
      // list.
      if (mesh.Faces[fi].FindNeighbours(vi, out a, out b))
      {
        neighbours1.Add(a);
        neighbours1.Add(b);
      }
      else
      {
        // Otherwise the coincident copies of vi are tried in order. The first copy found in the
        // face supplies the second-list neighbours, and the break keeps it to one pair per face.
        foreach (int ti2 in mesh.TopologyVertices.MeshVertexIndices(ti))
        {
          if (ti2 != vi && mesh.Faces[fi].FindNeighbours(ti2, out a, out b))
          {
            neighbours2.Add(a);
            neighbours2.Add(b);
            break;
          }
        }
      }
    }

    access.SetTwig(0, neighbours1.ToArray());
    access.SetTwig(1, neighbours2.ToArray());
  }
}
