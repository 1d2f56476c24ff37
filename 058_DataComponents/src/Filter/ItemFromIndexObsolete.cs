/*
 * A hidden legacy variant that returns the list item at a single index, together with a flag
 * telling whether that item is null. GetIndex resolves the index input against the list length.
 * Any result outside [0, count) is reported as a too-low or too-high error, and no outputs are
 * set.
 */
using System;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Components;
using Grasshopper2.Parameters;

namespace DataComponents.Filter;

/// <summary>
/// `Item From Index` component.
/// </summary>
[IoId("00000000-3143-4f90-aefd-2a135a78475d")]
[Author("ObleDor")]
[Obsolete]
public sealed class ItemFromIndexObsolete : Component {
  /// <inheritdoc/>
  public ItemFromIndexObsolete() : base(new Nomen("Item From Index",
                                                  "Find an item in a list, based on its index.",
                                                  "Data",
                                                  "Filter",
                                                  0,
                                                  Rank.Hidden)) { }

  /// <inheritdoc/>
  public ItemFromIndexObsolete(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddGeneric("List", "Li", "List of items.", Access.Twig)
          .Set("Apricot", "Banana", "Cherry", "Dewberry");
    inputs.AddIndex("Index", "Ix", "Index of the item to be retrieved.", Access.Item).Set(0);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Item", "It", "The item at the given index.", Access.Item);
    outputs.AddBoolean("Null", "Nl", "Null state at the given index.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    access.GetITwig(0, out var twigMain);
    var count = twigMain.LeafCount;
    // The list count is passed so the index input can be resolved against the list length.
    access.GetIndex(1, count, out var index);
    if (index < 0) {
      var input = Parameters.Input(1);
      access.AddError(CommonMessages.IndexTooLowText(input),
                      CommonMessages.IndexTooLowInfo(input),
                      CommonMessages.IndexingActions(input));
      return;
    }
    // With an empty list the count is zero, so any non-negative index stops here.
    if (index >= count) {
      var input = Parameters.Input(1);
      access.AddError(CommonMessages.IndexTooHighText(input),
                      CommonMessages.IndexTooHighInfo(input),
                      CommonMessages.IndexingActions(input));
      return;
    }
    var item = twigMain[index];
    access.SetPear(0, item);
    // The second output is true when the retrieved item is null.
    access.SetItem(1, item == null!);
  }
}
