/*
 * Removes null entries from a list and reports where they were. Both outputs are derived from the
 * same input twig: RemoveNulls gives the culled list, and ToNullArray with ToArrayMethod.Always
 * gives the pattern.
 */
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;

namespace DataComponents.Filter;

/// <summary>
/// `Cull Nulls` component.
/// </summary>
[IoId("00000000-5e35-4556-ba6f-f2527ab36fe5")]
[Author("ObleDor")]
public sealed class CullNulls : Component {
  /// <inheritdoc/>
  public CullNulls() : base(new Nomen("Cull Nulls", "Remove all null values from a list.", "Data", "Filter", 10, Rank.Obscure)) { }

  /// <inheritdoc/>
  public CullNulls(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    // The default list mixes three strings with three nulls; the null! only suppresses nullable
    // warnings on the literal nulls.
    inputs.AddGeneric("List", "Li", "List whose null values to remove.", Access.Twig)
          .Set("Pear", null!, null!, "Kumquat", null!, "Orange");
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Culled List", "Li", "List without null values.", Access.Twig);
    outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    access.GetITwig(0, out var twig);
    access.SetTwig(0, twig.RemoveNulls());
    // The pattern is computed from the original twig, not the culled one, so it describes the
    // input positions.
    access.SetTwig(1, twig.ToNullArray(ToArrayMethod.Always));
  }
}
