/*
 * Returns one facet of a mesh by index, together with its normal when the mesh carries facet
 * normals. The index is checked against the facet count before the facet is read, and the normal
 * is output with its display anchor at the facet centre.
 */
using System;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Eto;
using Grasshopper2.Data;
using System.Security.Policy;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-1d6f-45d3-b7d4-ee4e25f83f6e")]
  public sealed class MeshFacet : Component
  {
    public MeshFacet() : base(new Nomen("Mesh Facet", "Extract the corner indices and normal direction of a specific mesh facet.", "Mesh", "Topology", 10, Rank.Obscure)) { }

    // De-serialisation constructor:
    public MeshFacet(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh for facet extraction.", Access.Item, Requirement.MustExist)
        .Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 2, 2));
      // The default index 0 picks the first of the four facets in the default 2 by 2 grid.
      inputs.AddInteger("Facet Index", "Fi", "Index of mesh facet to extract.", Access.Item, Requirement.MustExist).Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMeshFacet("Facet", "Fc", "Facet with corner indices.", Access.Item);
      outputs.AddVector("Facet Normal", "Fn", "Normal direction of facet, if available.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);
      access.GetItem(1, out int facet_index);

      // Verify values:
      access.VerifyDomain(facet_index, (0, mesh.Faces.Count - 1), "facet index");

      // Output values:
      access.SetItem(0, mesh.Faces[facet_index]);
      // The normal is output only when there is one normal per facet, which keeps the lookup by
      // facet index in range; otherwise the normal output stays empty.
      if (mesh.FaceNormals.Count == mesh.Faces.Count)
      {
        var facet_center = mesh.Faces.GetFaceCenter(facet_index);
        var meta = MetaData.Empty.Add(StandardNames.Display.Anchor, facet_center);
        // FaceNormals holds single-precision vectors, so To3d converts the normal to the
        // double-precision type the output expects.
        access.SetPear(1, Pear<Vector3d>.Create(mesh.FaceNormals[facet_index].To3d(), meta));
      }
    }
  }
}
