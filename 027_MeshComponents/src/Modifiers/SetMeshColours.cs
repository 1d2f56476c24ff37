/*
 * Assigns per-vertex colours to a copy of a mesh from a twig of colours. Process reads the mesh
 * and the colour twig, clears the copy's vertex colours when the twig is empty, and otherwise
 * gives each vertex the colour found at its wrapped index in the twig.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Modifiers;

/// <summary>
/// Sets the vertex colours of a mesh.
/// </summary>
[IoId("00000000-0d27-4e66-bb7f-2df7005a1857")]
[Author("ObleDor")]
public sealed class SetMeshColours : Component
{
  /// <inheritdoc/>
  public SetMeshColours() : base(new Nomen("Mesh Colours", "Set the vertex colours of an existing mesh.", "Mesh", "Modifiers", 7, Rank.Normal, null))
  { }
  /// <summary/>
  public SetMeshColours(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    var input = (Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to colour.");
    // The default plane has 2 by 2 facets and therefore 3 by 3 = 9 vertices, one for each of the
    // nine default colours set below.
    input.Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 2, 2));

    var input2 = (Parameter<Colour>)inputs.AddColour("Colours", "Cl", "Per-vertex colours.", Access.Twig, Requirement.MustExist);
    input2.Set(OpenColor.Yellow9,
               OpenColor.Yellow7,
               OpenColor.Yellow5,
               OpenColor.Teal9,
               OpenColor.Teal7,
               OpenColor.Teal5,
               OpenColor.Grape9,
               OpenColor.Grape7,
               OpenColor.Grape5);

    input.Display = ObjectDisplay.Visible;
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with coloured vertices.");
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Mesh mesh);
    _ = access.GetTwig(1, out Twig<Colour> colours);

    mesh = mesh.DuplicateMesh();

    // An empty twig removes any existing vertex colours instead of failing.
    if (colours.LeafCount == 0)
    {
      mesh.VertexColors.Clear();
      access.SetItem(0, mesh);
      return;
    }

    var verts = mesh.Vertices.Count;
    var vertexColours = new System.Drawing.Color[verts];
    for (var i = 0; i < verts; i++)
    {
      // Each vertex index is wrapped into the twig's leaf range, so a twig shorter than the vertex
      // list is reused across the vertices.
      var w = Maths.Wrap(i, 0, colours.LeafCount);
      // Null leaves become transparent, so every vertex still gets an entry and the array length
      // matches the vertex count.
      if (colours.NullAt(w))
        vertexColours[i] = System.Drawing.Color.Transparent;
      else
        vertexColours[i] = colours.ItemAt(w).ToEto().ToGdi();
    }

    mesh.VertexColors.SetColors(vertexColours);

    access.SetItem(0, mesh);
  }
}
