/*
 * Returns, as one list, the positions of the mesh vertices whose normal points upward (positive
 * Z). Normals are computed first when the mesh does not carry exactly one per vertex. That covers
 * meshes with no normals at all, such as those made by DebugMeshWithoutNormals.
 */
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-0000-0000-0000-3970127e2483")]
  public sealed class DebugUpperVertices : Component
  {
    public DebugUpperVertices()
    : base(new Nomen(
      "Topside Vertices",
       "Extract all vertices of a mesh that have upwards facing normals. This component is meant for testing debugging tools and should never be part of a legitimate Grasshopper document.",
      "Debug",
      "Debug",
      1,
      rank: Rank.Hidden))
    { }

    public DebugUpperVertices(IReader reader)
    : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Points with upwards facing normals.", Grasshopper2.Parameters.Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.AddWarning("Debug Component", "This component is meant for testing debugging tools and should never be part of a legitimate Grasshopper document.");

      access.GetItem(0, out Mesh mesh);
      // The count check guards the indexed read below, because Normals[i] must exist for every
      // vertex index i.
      if (mesh.Normals.Count != mesh.Vertices.Count)
      {
        mesh.Normals.ComputeNormals();
      }
      var points = new List<Point3d>(mesh.Vertices.Count);
      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        // The test is strictly greater than zero, so vertices with horizontal normals, such as
        // those on a sphere's equator, are left out.
        if (mesh.Normals[i].Z > 0.0f)
        {
          points.Add(mesh.Vertices.Point3dAt(i));
        }
      }
      access.SetTwig(0, points.ToArray());
    }
  }
}
