/*
 * Supplies a test mesh that has no normals. Process reads a sphere, which defaults to radius 10 on
 * the world XY plane, and meshes it as an icosphere. It then strips both vertex and face normals
 * before output, so tools that inspect or rely on normals can be tried on a mesh that has none.
 * Every run also posts a warning, so the component stands out in any document.
 */
using GrasshopperIO;

using Grasshopper2.UI;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-0000-0000-0000-bdb18af500cc")]
  public sealed class DebugMeshWithoutNormals : Component
  {
    public const string DebugInfo = "This component is meant for testing debugging tools and should never be part of a legitimate Grasshopper document.";

    public DebugMeshWithoutNormals()
    : base(new Nomen(
      "Mesh Without Normals",
      @"Create a mesh sphere without vertex normals. " + DebugInfo,
      "Debug",
      "Debug",
      1,
      rank: Rank.Hidden))
    { }

    public DebugMeshWithoutNormals(IReader reader)
    : base(reader) 
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSphere("Centre", "Cn", "Sphere centre point.", Grasshopper2.Parameters.Access.Item, Grasshopper2.Parameters.Requirement.MustExist).Set(new Sphere(Rhino.Geometry.Plane.WorldXY, 10.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Spherical mesh without normals.", Grasshopper2.Parameters.Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.AddWarning("Debug Component", DebugInfo);

      access.GetItem(0, out Sphere sphere);
      var mesh = Mesh.CreateIcoSphere(sphere, 3);
      // Clearing both lists leaves Normals.Count at zero, which is the mismatch DebugUpperVertices
      // detects when it compares normal and vertex counts.
      mesh.Normals.Clear();
      mesh.FaceNormals.Clear();
      access.SetItem(0, mesh);
    }
  }
}
