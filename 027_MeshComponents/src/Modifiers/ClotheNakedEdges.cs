using Grasshopper2.Extensions;
using Grasshopper2.UI;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can attempt to close up open edges in a mesh.
/// </summary>
[IoId("00000000-8d85-4f58-a9ca-3392ada19d2c")]
[Author("ObleDor")]
public sealed class ClotheNakedEdges : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="ClotheNakedEdges"/> component.
  /// </summary>
  public ClotheNakedEdges()
    : base(new Nomen("Clothe Naked Edges", "Attempt to clothe all naked edges in a mesh either by slightly moving nearby vertices together, or by splitting edges located near naked vertices."
          , "Mesh", "Modifiers", 11, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ClotheNakedEdges"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public ClotheNakedEdges(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh with naked edges to fix.");

    // The tolerance slider runs from 0 to 1 with 3 decimals.
    inputs.AddNumber("Tolerance", "Tl", "Allowed vertex displacement.",
          new UiNumber(3, 0.1m, decimal.Zero, decimal.One));
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with matched edges.");

    outputs.AddBoolean("Result", "Rs", "True if naked edges were fixed.");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);
    access.GetItem(1, out double tolerance);

    // The mesh is duplicated before healing, so the incoming mesh is never altered in place.
    mesh = mesh.DuplicateMesh();
    bool fixedNaked = mesh.HealNakedEdges(tolerance);

    access.SetItem(0, mesh);
    access.SetItem(1, fixedNaked);
  }
  #endregion I/O
}
