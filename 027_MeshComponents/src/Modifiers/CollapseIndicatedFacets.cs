using Grasshopper2.UI;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can collapse mesh facets by
/// boolean.
/// </summary>
[IoId("00000000-801a-4647-863f-622bb9e983e9")]
[Author("ObleDor")]
public sealed class CollapseIndicatedFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseIndicatedFacets"/> component.
  /// </summary>
  public CollapseIndicatedFacets()
    : base(new Nomen("Collapse Indicated Facets", "Collapse facets in a mesh using a list of booleans."
          , "Mesh", "Modifiers", 2, Rank.Obscure))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseIndicatedFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public CollapseIndicatedFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to collapse.");
    inputs.AddBoolean("Map", "Mp", "Boolean list indicating whether to collapse individual facets.", Grasshopper2.Parameters.Access.Twig);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with collapsed facets.");

    outputs.AddInteger("Count", "Cc", "Number of collapsed facets.");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetTwig(1, out Grasshopper2.Data.Twig<bool> collapseMap);

    // An empty map passes the mesh through unchanged with a count of zero.
    if (collapseMap.ItemCount is 0)
    {
      access.SetItem(0, mesh);
      access.SetItem(1, 0);
      return;
    }

    access.AddError("Unfinished", "This component hasn't been finished yet.");
  }
  #endregion I/O
}
