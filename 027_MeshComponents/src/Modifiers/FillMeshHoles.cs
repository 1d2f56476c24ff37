/*
 * Tries to close the holes of a mesh by filling them on a copy, and reports through the boolean
 * output whether the fill succeeded. A mesh that is already closed goes straight through, paired
 * with false.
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
  [IoId("00000000-463f-4874-9ce5-a90d4fe1ceae")]
  [Author("AlexK")]
  public sealed class FillMeshHoles : Component
  {
    public FillMeshHoles() : base(new Nomen("Fill Mesh Holes", "Attempt to patch all holes in a mesh by triangulating loops of naked edges.", "Mesh", "Modifiers", 11))
    { }

    public FillMeshHoles(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh with holes to fill.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with, hopefully fewer, ideally no holes.");
      outputs.AddBoolean("Result", "Rs", "True if holes were filled.");
    }

    protected override void Process(IDataAccess access)
    {
      Mesh ms;
      access.GetItem(0, out ms);

      // A closed mesh is sent out uncopied, and Result is false because no fill was tried.
      if(ms.IsClosed)
      {
        access.SetItem(0, ms);
        access.SetItem(1, false);
        return;
      }

      // FillHoles changes the mesh it is called on, so it runs on a copy.
      ms = ms.DuplicateMesh();
      bool result = ms.FillHoles();

      access.SetItem(0, ms);
      access.SetItem(1, result);
    }
  }
}
