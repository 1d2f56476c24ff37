using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;
using System.Linq;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can cull facets from a mesh.
/// </summary>
[IoId("00000000-E00D-4DFD-B419-562B7685F0A6")]
[Author("TorlaVio")]
public sealed class CullFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="CullFacets"/> component.
  /// </summary>
  public CullFacets()
    : base(new Nomen("Cull Facets", "Remove mesh facets indicated by a boolean pattern."
          , "Mesh", "Modifiers", 20, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CullFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public CullFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    /* sample data */
    var mesh1 = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new Rhino.Geometry.Interval(-4, 5), new Rhino.Geometry.Interval(-4, 5), 9, 9);

    /* actual inputs */
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to cull.")
      .Set(mesh1);

    inputs.AddBoolean("Pattern", "Pt", "Culling pattern. Faces paired up with the value `false` in the pattern are retained, while those paired up with the value `true` are culled."
          , Access.Twig)
      .Set(new bool[] { true, false });
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with culled facets.");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);

    access.GetTwig(1, out Grasshopper2.Data.Twig<bool> cullPattern);

    // An empty pattern would cause a division by zero in the modulo below.
    if (cullPattern.LeafCount == 0)
    {
      access.AddError("The '" + access.NameIn(1) + "' input contains no values.", "The culling pattern must consist of at least one 'true' or 'false' value.");
      return;
    }

    // Nulls are dropped from the pattern, so a pattern made only of nulls is rejected here for the
    // same reason.
    if (cullPattern.LeafCount == cullPattern.NullCount)
    {
      access.AddError("The '" + access.NameIn(1) + "' input contains only nulls.", "The culling pattern must consist of at least one 'true' or 'false' value.");
      return;
    }

    var cull = cullPattern.NonNullItems.ToArray();

    // Face normals are carried over only when there is exactly one per face. Otherwise the copy
    // keeps none of its own.
    bool retainNormals = mesh.FaceNormals.Count == mesh.Faces.Count;
    var newMesh = mesh.DuplicateMesh();
    newMesh.Faces.Clear();

    if (retainNormals) newMesh.FaceNormals.Clear();

    for (var f = 0; f < mesh.Faces.Count; f++)
    {
      // The pattern repeats over the faces. With the default {true, false}, faces 0, 2, 4 and so
      // on are culled.
      if (!cull[f % cull.Length])
      {
        newMesh.Faces.AddFace(mesh.Faces[f]);

        if (retainNormals) newMesh.FaceNormals.AddFaceNormal(mesh.FaceNormals[f]);
      }
    }

    // Compacting drops the vertices that no surviving face uses anymore.
    newMesh.Compact();
    if (newMesh.IsValid)
      access.SetItem(0, newMesh);
    else
      access.SetItem(0, null as Mesh);
  }
  #endregion I/O
}
