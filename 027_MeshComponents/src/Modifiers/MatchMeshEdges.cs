/*
 * Runs Mesh.MatchEdges on a copy of the input with a tolerance the user sets. It moves vertices
 * and splits edges so that nearby naked edges coincide, and reports whether any matching happened.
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
  [IoId("00000000-cb4f-408e-907c-835b85811c4a")]
  [Author("AlexK")]
  public sealed class MatchMeshEdges : Component
  {
    public MatchMeshEdges() : base(new Nomen("Match Mesh Edges", "Move the vertices and split the edges of a mesh until adjacent naked edges become coincident.", "Mesh", "Modifiers", 11))
    { }

    public MatchMeshEdges(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh with naked edges to match.");
      // The tolerance is the largest distance a vertex may be moved and is passed straight to
      // MatchEdges.
      inputs.AddNumber("Tolerance", "Tl", "Allowed vertex displacement.", new UiNumber(3, 0.1m, 0m, 1m));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh with matched edges.");
      outputs.AddBoolean("Result", "Rs", "True if any edges were matched.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Mesh ms);
      access.GetItem(1, out double tolerance);

      // The copy keeps the upstream mesh unchanged, because MatchEdges edits the mesh it is called
      // on.
      ms = ms.DuplicateMesh();
      bool result = ms.MatchEdges(tolerance, true);

      access.SetItem(0, ms);
      access.SetItem(1, result);
    }
  }
}
