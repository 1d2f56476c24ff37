using Grasshopper2.Extensions;
using Grasshopper2.UI;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can collapse mesh facets by index.
/// </summary>
[IoId("00000000-fe11-4997-9f8b-f6bcc01b6c0f")]
[Author("ObleDor")]
public sealed class CollapseIndexedFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseIndexedFacets"/> component.
  /// </summary>
  public CollapseIndexedFacets()
    : base(new Nomen("Collapse Facets", "Collapse mesh facets whose indices are included in a given list."
          , "Mesh", "Modifiers", 2, Rank.Obscure))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseIndexedFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public CollapseIndexedFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to collapse.");
    inputs.AddInteger("Indices", "Id", "Facet indices to collapse.", access: Grasshopper2.Parameters.Access.Twig);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with collapsed facets");
    outputs.AddInteger("Count", "Cc", "Number of collapsed facets");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetTwig(1, out Grasshopper2.Data.Twig<int> indices);

    // An empty index list passes the mesh through unchanged with a count of zero.
    if (indices.ItemCount is 0)
    {
      access.SetItem(0, mesh);
      access.SetItem(1, 0);
      return;
    }

    access.AddError("Unfinished", "This component hasn't been finished yet.");
  }
  #endregion I/O
}
