using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;
using System.Collections.Generic;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can delete mesh facets by index.
/// </summary>
[IoId("00000000-424d-46f0-a9ad-d4bd4577059f")]
[Author("ObleDor")]
public sealed class DeleteFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="DeleteFacets"/> component.
  /// </summary>
  public DeleteFacets()
    : base(new Nomen("Delete Facets", "Delete mesh facets whose indices are included in a given list."
          , "Mesh", "Modifiers", 20, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="DeleteFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public DeleteFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    /* sample data */
    var mesh1 = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), 4, 4);

    /* actual inputs */
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to delete.")
      .Set(mesh1);

    inputs.AddInteger("Indices", "Ix", "Facet indices to delete."
          , Grasshopper2.Parameters.Access.Twig)
      .Set(new int[] { 0, 2, 4 });
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh without the indexed facets");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);
    access.GetTwig(1, out Grasshopper2.Data.Twig<int> indices);

    if (indices.ItemCount is 0)
    {
      access.SetItem(0, mesh);
      return;
    }

    int max = mesh.Faces.Count;
    var deleteFaces = new List<int>();

    // Nulls are skipped. Indices outside 0..faceCount-1 each raise a warning and are dropped,
    // while the valid ones are still deleted.
    foreach (int i in indices.NonNullItems)
      if (i < 0 || i >= max)
        access.AddWarning("Invalid Index", "Valid facet indices must be less than the mesh facet count.");
      else
        deleteFaces.Add(i);

    // Deletion happens on a copy, so the incoming mesh stays as it was.
    mesh = mesh.DuplicateMesh();
    mesh.Faces.DeleteFaces(deleteFaces, true);

    access.SetItem(0, mesh);
  }
  #endregion I/O
}
