/*
 * Reverses a mesh's normals, facet orientations and n-gon boundaries on a copy of the input. Four
 * boolean inputs choose which of these the flip touches, and Process passes them to Mesh.Flip in
 * the same order as the inputs. All four default to true, so by default every part is reversed.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using Rhino.Display;
using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
  [IoId("00000000-774C-458B-81BD-9CC5A5803193")]
  [Author("SamT")]
  public sealed class FlipMesh : Component
  {
    public FlipMesh() : base(new Nomen("Flip Mesh", "Flip the normal directions of a mesh.", "Mesh", "Modifiers", 50))
    { }

    public FlipMesh(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a 10 by 10 face square on the world XY plane, so the component shows a
      // result before anything is connected.
      inputs.AddMesh("Mesh", "Ms", "Mesh to flip.").Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-5, 5), new Interval(-5, 5), 10, 10));
      inputs.AddBoolean("Vertex Normals", "Vn", "If true, flip the vertex normal directions.").Set(true);
      inputs.AddBoolean("Facet Normals", "Fn", "If true, flip the facet normal directions.").Set(true);
      inputs.AddBoolean("Facet Orientations", "Fo", "If true, reverse the facet orientations.").Set(true);
      inputs.AddBoolean("Ngon Directions", "Nd", "If true, reverse the boundary directions of n-gons.").Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Flipped mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      Mesh ms;
      access.GetItem(0, out ms);
      access.GetItem(1, out bool vertexNormals);
      access.GetItem(2, out bool facetNormals);
      access.GetItem(3, out bool facetOrientations);
      access.GetItem(4, out bool ngonDirections);

      // Flip works on the mesh in place, so copying first keeps the upstream mesh unchanged.
      ms = ms.DuplicateMesh();
      ms.Flip(vertexNormals, facetNormals, facetOrientations, ngonDirections);
      access.SetItem(0, ms);
    }
  }
}
