/*
 * Groups contiguous coplanar facets of a copied mesh into n-gons with the RhinoCommon
 * MeshNgonList.AddPlanarNgons call. It outputs the changed mesh and the number of n-gons it added.
 * The planarity tolerance and whether n-gons may contain holes come from the inputs.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
  [IoId("00000000-ef3f-4ad3-b9eb-aa671459c530")]
  [Author("AlexK")]
  public sealed class MergeCoplanarFacets : Component
  {
    public MergeCoplanarFacets() : base(new Nomen("Merge Coplanar Facets", "Merge contiguous coplanar mesh facets into single n-gons.", "Mesh", "Modifiers", 11))
    { }

    public MergeCoplanarFacets(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to merge.");
      inputs.AddNumber("Tolerance", "Tl", "Absolute planar tolerance.", new UiNumber(4, 0.1m, 0m, 0.1m));
      inputs.AddBoolean("Allow Holes", "Ah", "Allow the creation of n-gons with holes.", ("Allow", "Allow the creation of n-gons with holes."), ("Disallow","Do not allow the creation of n-gons with holes.")).Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with merged coplanar facets.");
      outputs.AddInteger("Count", "Cn", "Number of newly created n-gons.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh ms);
      access.GetItem(1, out double tolerance);
      access.GetItem(2, out bool allowHoles);

      ms = ms.DuplicateMesh();
      // The arguments are the planarity tolerance, a minimum of 4 vertices and 2 faces per n-gon,
      // and the holes flag. The return value is the count of n-gons added, which becomes the Count
      // output.
      int ngonCount = ms.Ngons.AddPlanarNgons(tolerance, 4, 2, allowHoles);

      access.SetItem(0, ms);
      access.SetItem(1, ngonCount);
    }
  }
}
