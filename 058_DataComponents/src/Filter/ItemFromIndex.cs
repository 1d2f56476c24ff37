/*
 * Retrieves an item from a list by index, plus optional extra outputs that return neighbours at
 * fixed offsets from that index. One output is tagged with the DefaultOutput custom value and
 * receives the item at the given index. An output k places before or after it receives the item at
 * the index minus or plus k. Only outputs can be added or removed, never the tagged one, and
 * VariableParameterMaintenance renames the others by their offset. Each shifted index goes through
 * the index input's indexing mode and is reported as an error if still out of range.
 */
using System;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Undo;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace DataComponents.Filter;

/// <summary>
/// `Item From Index` component.
/// </summary>
[IoId("00000000-93db-4e9b-b58d-69a782fba1fd")]
[Author("ObleDor")]
public sealed class ItemFromIndex : Component {
  /// <summary>
  /// Custom value key that marks the default output, the one fed the unshifted index.
  /// </summary>
  private const string Default = "DefaultOutput";

  /// <inheritdoc/>
  public ItemFromIndex() : base(new Nomen("Item From Index",
                                          "Find an item in a list, based on its index.",
                                          "Data",
                                          "Filter", 0, Rank.Obscure)) { }

  /// <inheritdoc/>
  public ItemFromIndex(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddGeneric("List", "Li", "List of items.", Access.Twig).Set("Apricot", "Banana", "Cherry", "Dewberry");
    inputs.AddIndex("Index", "Ix", "Index of the item to be retrieved.", Access.Item).Set(0);
  }
  
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    // Tagging the first output at creation lets it be found later, even after outputs are inserted
    // before it.
    outputs.AddGeneric("Item", "It", "The item at the given index.", Access.Item).CustomValues.Set(Default, true);
  }
  
  /// <inheritdoc />
  public override bool CanCreateParameter(Side side, int index) {
    // Outputs can be added; inputs are fixed.
    return side == Side.Output;
  }
  
  /// <inheritdoc />
  public override bool CanRemoveParameter(Side side, int index) {
    if (side == Side.Input) {
      return false;
    }
    
    // The tagged default output cannot be removed, which keeps DefaultOutput pointing at an
    // existing parameter.
    if (Parameters.Output(index).CustomValues.Get(Default, false)) {
      return false;
    }
    
    return true;
  }
  
  /// <inheritdoc />
  public override void DoCreateParameter(Side side, int index, ActionList undo) {
    if (side == Side.Output) {
      // New outputs are created unnamed; VariableParameterMaintenance gives them their offset
      // names.
      Parameters.AddOutput(new GenericParameter(Nomen.Empty, Access.Item), index, undo);
    }
  }

  /// <inheritdoc />
  public override void VariableParameterMaintenance() {
    var defaultIndex = DefaultOutput;
    for (var i = 0; i < Parameters.OutputCount; i++) {
      if (i == defaultIndex) {
        continue;
      }

      // The offset is measured from the default output; for example, with the default at index 2,
      // output 0 becomes "Item -2" and output 3 becomes "Item +1".
      var offset = i - defaultIndex;
      var parameter = Parameters.Output(i);
      if (i < defaultIndex) {
        // A negative offset already carries its minus sign when formatted, so no prefix is added.
        parameter.FallbackName = $"{offset}";
        parameter.ModifyNameAndInfo($"Item {offset}", $"The item {Math.Abs(offset)} {(offset == -1 ? "place" : "places")} to the left of the given index.");
      } else {
        parameter.FallbackName = $"+{offset}";
        parameter.ModifyNameAndInfo($"Item +{offset}", $"The item {Math.Abs(offset)} {(offset == 1 ? "place" : "places")} to the right of the given index.");
      }
    }
  }
  
  /// <summary>
  /// Index of the first output tagged as default, or 0 when none is tagged or the lookup throws.
  /// </summary>
  private int DefaultOutput {
    get {
      try {
        for (var i = 0; i < Parameters.OutputCount; i++) {
          if (Parameters.Output(i).CustomValues.Get(Default, false)) {
            return i;
          }
        }
      } catch {
        // Fail silently.
      }
      return 0;
    }
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    access.GetITwig(0, out var twigMain);
    var count = twigMain.LeafCount;
    
    // An empty list sets no outputs at all.
    if (count == 0) {
      // If the list is empty, no point in continuing.
      return;
    }
    
    // The indexing mode decides how a shifted index outside the list is mapped; any value it
    // leaves outside [0, count) is reported as an error.
    var mod = access.GetIndexing(1);
    access.GetItem<int>(1, out var indexRaw);
    
    // The default output is not necessarily zero.
    // Find out which one is the default and offset all indices accordingly.
    var defaultOutput = DefaultOutput;
    
    for (var i = 0; i < access.CountOut; i++) {
      // Shifts by this output's distance from the default; for example, index 5 with the default
      // at output 1 gives output 0 index 4 and output 2 index 6.
      var index = indexRaw + (i - defaultOutput);
      index = mod.Map(index, count);
      
      // Errors are raised per output, and the remaining outputs still receive their items.
      if (index < 0) {
        var input = Parameters.Input(1);
        access.AddError(CommonMessages.IndexTooLowText(input),
                        CommonMessages.IndexTooLowInfo(input),
                        CommonMessages.IndexingActions(input));
        continue;
      }
      if (index >= count) {
        var input = Parameters.Input(1);
        access.AddError(CommonMessages.IndexTooHighText(input),
                        CommonMessages.IndexTooHighInfo(input),
                        CommonMessages.IndexingActions(input));
        continue;
      }
      var item = twigMain[index];
      access.SetPear(i, item);
    }
  }
}
