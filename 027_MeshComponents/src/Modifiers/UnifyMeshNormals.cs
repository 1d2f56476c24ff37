/*
 * Repairs inconsistent mesh normals on a copy of the input. Facet orientations are unified through
 * Mesh.UnifyNormals, and each vertex normal is flipped when most of its connected facet normals
 * point the other way. If either normal set is out of step with its faces or vertices, it is
 * recomputed instead of unified for that run.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2;
using Eto.Forms;

namespace MeshComponents.Modifiers;

[IoId("00000000-1aa2-459a-8f00-991d220f6b2a")]
[Author("ObleDor")]
public sealed class UnifyMeshNormals : Component
{
  public UnifyMeshNormals() : base(new Nomen("Unify Mesh Normals", "Fix mesh normal inconsistencies caused by facet winding orientations.", "Mesh", "Modifiers", 50, Rank.Normal, null)) { }
  public UnifyMeshNormals(IReader reader) : base(reader) { }
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh with normals to unify.");
    inputs.AddBoolean("Unify Facets", "Uf", "Unify facet normals and winding orientations based on the surrounding facets.", ("Unify", "Unify facet properties."), ("Leave", "Leave facet properties intact.")).Set(true);
    inputs.AddBoolean("Unify Vertices", "Uv", "Unify vertex normals based on the surrounding facet normals.", ("Unify", "Unify vertex normals."), ("Leave", "Leave vertex normals intact.")).Set(true);
  }
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with unified normals.");
  }
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out bool unifyFacets);
    access.GetItem(2, out bool unifyVertices);
    // With both options off, the input mesh is passed through without being copied.
    if (!unifyFacets && !unifyVertices)
    {
      access.SetItem(0, mesh);
      return;
    }
    // Working on the copy keeps the upstream mesh unchanged by the in-place edits below.
    mesh = mesh.DuplicateMesh();
    // Recomputing and unifying are exclusive: a mesh with stale face normals gets fresh ones, but
    // UnifyNormals is skipped.
    if (mesh.FaceNormals.Count != mesh.Faces.Count)
      mesh.FaceNormals.ComputeFaceNormals();
    else if (unifyFacets)
      mesh.UnifyNormals();
    // The vertex step runs after the facet step, so the vote below sees any changes the facet step
    // made.
    if (mesh.Vertices.Count != mesh.Normals.Count)
      mesh.Normals.ComputeNormals();
    else if (unifyVertices)
      for (int vertexIndex = 0; vertexIndex < mesh.Normals.Count; vertexIndex++)
      {
        var normal = mesh.Normals[vertexIndex];
        int topoIndex = mesh.TopologyVertices.TopologyVertexIndex(vertexIndex);
        var faces = mesh.TopologyVertices.ConnectedFaces(topoIndex);
        // signedCount is a vote over the connected facets, and a dot product of zero counts as
        // agreement. Facets at dot 0.8, -0.5 and -0.2 give 1 - 1 - 1 = -1, so the normal is
        // negated; a tie at 0 leaves it unchanged.
        int signedCount = 0;
        foreach (int faceIndex in faces)
        {
          if (normal * mesh.FaceNormals[faceIndex] >= 0)
            signedCount++;
          else
            signedCount--;
        }
        if (signedCount < 0)
          mesh.Normals.SetNormal(vertexIndex, -normal);
      }
    access.SetItem(0, mesh);
  }
}
