using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can cull vertices from a mesh.
/// </summary>
[IoId("00000000-6F20-44A8-83CF-80E7A0D91AB2")]
[Author("TorlaVio")]
public sealed class CullVertices : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="CullVertices"/> component.
  /// </summary>
  public CullVertices()
    : base(new Nomen("Cull Vertices", "Remove mesh vertices indicated by a boolean pattern."
          , "Mesh", "Modifiers", 20, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CullVertices"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public CullVertices(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    /* sample data */
    var mesh1 = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new Rhino.Geometry.Interval(-5, 5), new Rhino.Geometry.Interval(-5, 5), 10, 10);

    /* actual inputs */
    inputs.AddMesh("Mesh", "Ms", "Mesh whose vertices to cull.")
      .Set(mesh1);

    inputs.AddBoolean("Pattern", "Pt", "Culling pattern. Vertices paired up with the value `false` in the pattern are retained, while those paired up with the value `true` are culled.", Access.Twig)
      .Set(new bool[] { false, false, false, true });

    inputs.AddBoolean("Shrink", "Sh", "Shrink affected quads to triangles if possible.")
      .Set(true);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with culled vertices");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);

    access.GetTwig(1, out Grasshopper2.Data.Twig<bool> cullPattern);

    access.GetItem(2, out bool shrink);

    // An empty pattern would cause a division by zero in the modulo below.
    if (cullPattern.LeafCount == 0)
    {
      access.AddError("The '" + access.NameIn(1) + "' input contains no values.", "The culling pattern must consist of at least one 'true' or 'false' value.");
      return;
    }

    if (cullPattern.LeafCount == cullPattern.NullCount)
    {
      access.AddError("The '" + access.NameIn(1) + "' input contains only nulls.", "The culling pattern must consist of at least one 'true' or 'false' value.");
      return;
    }

    var cull = cullPattern.NonNullItems.ToArray();

    var newMesh = mesh.DuplicateMesh();
    var vIndices = new List<int>();

    // The pattern repeats over the vertices. With the default {false, false, false, true}, every
    // fourth vertex (3, 7, 11 and so on) is removed.
    for (int i = 0; i < mesh.Vertices.Count; i++)
      if (cull[i % cull.Length]) vIndices.Add(i);

    newMesh.Vertices.Remove(vIndices, shrink);

    if (newMesh.IsValid)
      access.SetItem(0, newMesh);
    else
      access.SetItem(0, null as Mesh);
  }
  #endregion I/O
}
