/*
 * Splits a list into two outputs according to a boolean pattern that repeats cyclically over the
 * items. Item i is paired with pattern value i modulo the pattern length: true sends it to the
 * first output, false to the second, and a null pattern value sends it to neither. The
 * RetainTopology setting is stored in CustomValues and toggled from the input panel. When it is
 * on, the output that does not receive an item gets a null in its place, so both outputs stay as
 * long as the input. Changing the setting expires the component.
 */
using System.Collections.Generic;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Undo.Actions;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Undo;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;

namespace DataComponents.Filter;

/// <summary>
/// `Dispatch` component.
/// </summary>
[IoId("00000000-35d2-4bca-8416-ce8b1bd505cc")]
[Author("ObleDor")]
public sealed class Dispatch : Component {
  /// <summary>
  /// Backing field of RetainTopology, mirrored in CustomValues under the key "RetainTopology".
  /// </summary>
  private bool _retainTopology;

  /// <inheritdoc />
  public Dispatch() : base(new Nomen("Dispatch", "Dispatch values to one of two outputs based on a boolean pattern.", "Data", "Filter", 1, Rank.Obscure)) {
    // Both constructors read the stored value and default to false (break topology) when none
    // exists.
    _retainTopology = CustomValues.Get("RetainTopology", false);
  }

  /// <inheritdoc />
  public Dispatch(IReader reader) : base(reader) {
    _retainTopology = CustomValues.Get("RetainTopology", false);
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddGeneric("Items", "It", "Items to dispatch.", Access.Twig).Set("Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Lemon", "Lime");
    // The default pattern true,false repeats over the seven items, sending Apricot, Cherry,
    // Eggplant and Lime to A and the others to B.
    inputs.AddBoolean("Pattern", "Pt", "Dispatching pattern to apply.", Access.Twig).Set(true, false);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("True", "A", "Destination output for all items matched up with a `true` pattern value.", Access.Twig);
    outputs.AddGeneric("False", "B", "Destination output for all items matched up with a `false` pattern value.", Access.Twig);
  }

  /// <summary>
  /// Determines whether to keep any unconnected streams intact by filling in null
  /// values, or whether to break topology and the leave the stream empty entirely.
  /// </summary>
  public bool RetainTopology {
    get => _retainTopology;
    set {
      // Returning early when the value is unchanged avoids rewriting the stored value and expiring
      // the component needlessly.
      if (_retainTopology == value) {
        return;
      }
      _retainTopology = value;
      // nameof(RetainTopology) yields the same "RetainTopology" key that the constructors read.
      CustomValues.Set(nameof(RetainTopology), value);
      Expire();
    }
  }

  /// <inheritdoc/>
  public override void AppendToInputPanel(InputPanel panel) {
    base.AppendToInputPanel(panel);

    using (panel.BeginCategory("Topology")) {
      var bar = new Bar { ElementHeight = 48 };
      bar.Style = bar.Style.WithoutCategories();

      var morphIcon = AbstractIcon.FromResource("BreakTopology", typeof(Arithmetic));
      var restoreIcon = AbstractIcon.FromResource("RetainTopology", typeof(Arithmetic));

      bar.AddRadioToggle(morphIcon, "Topology.Topology.Break Topology//Items are only moved to the specified output, causing the topology of the output data to differ.",
        !RetainTopology, arg => {
          // Clicking the toggle that is already active does nothing, so no undo record is added.
          if (!RetainTopology) {
            return;
          }
          // The undo record is added before the setting flips; afterwards a new solution is
          // started if the component belongs to a document.
          AddUndoRecord(new VerbNoun("Break", "Topology"), new PropertyAction(this, nameof(RetainTopology), Effects.ExpireSolution, true));
          RetainTopology = false;
          Expire();
          Document?.Solution.Start();
        }).OnColour = OpenColor.Yellow3;

      bar.AddRadioToggle(restoreIcon, "Topology.Topology.Retain Topology//Nulls are inserted into the unspecified output to keep the data topology intact.",
        RetainTopology, arg => {
          if (RetainTopology) {
            return;
          }
          AddUndoRecord(new VerbNoun("Retain", "Topology"), new PropertyAction(this, nameof(RetainTopology), Effects.ExpireSolution, true));
          RetainTopology = true;
          Expire();
          Document?.Solution.Start();
        }).OnColour = OpenColor.Cyan3;

      panel.Add(new BarControl(bar));
    }
    // Places the Topology category below the State category in the panel.
    panel.MoveCategoryBelow("Topology", "State");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    // Setup outputs
    access.GetITwig(0, out var itemsTwig);
    // With no items, both outputs receive the empty input twig.
    if (itemsTwig.LeafCount == 0) {
      access.SetTwig(0, itemsTwig);
      access.SetTwig(1, itemsTwig);
      return;
    }

    // Setup inputs, validate input
    access.GetTwig(1, out Twig<bool> patternTwig);
    // An empty pattern would make the modulo below divide by zero, so it is rejected with an error
    // instead.
    if (patternTwig.LeafCount == 0) {
      access.AddError("Insufficient Pattern", "The dispatch pattern ought to contain at least a single value.");
      access.SetTwig(0, itemsTwig);
      access.SetTwig(1, itemsTwig);
      return;
    }

    // Capacity equals the item count because, with topology retained, each list gets exactly one
    // entry per item.
    var dispatchA = new List<IPear>(itemsTwig.LeafCount);
    var dispatchB = new List<IPear>(itemsTwig.LeafCount);

    // Dispatch algorithm
    if (_retainTopology) {
      for (var i = 0; i < itemsTwig.LeafCount; i++) {
        // Cycles through the pattern; for example, with 7 items and a pattern of length 2, item 4
        // uses pattern index 0 and item 5 uses index 1.
        var j = i % patternTwig.LeafCount;

        // A null pattern value puts nulls in both outputs, so the item is dropped but positions
        // still line up.
        if (patternTwig.NullAt(j)) {
          dispatchA.Add(null!);
          dispatchB.Add(null!);
        } else if (patternTwig.ItemAt(j)) {
          dispatchA.Add(itemsTwig[i]);
          dispatchB.Add(null!);
        } else {
          dispatchA.Add(null!);
          dispatchB.Add(itemsTwig[i]);
        }
      }
    } else {
      for (var i = 0; i < itemsTwig.LeafCount; i++) {
        var j = i % patternTwig.LeafCount;

        // Without topology retention, an item paired with a null pattern value is dropped from
        // both outputs.
        if (patternTwig.NullAt(j)) {
          continue;
        }
        if (patternTwig.ItemAt(j)) {
          dispatchA.Add(itemsTwig[i]);
        } else {
          dispatchB.Add(itemsTwig[i]);
        }
      }
    }

    // Set output
    access.SetTwig(0, Garden.ITwigFromPears(dispatchA));
    access.SetTwig(1, Garden.ITwigFromPears(dispatchB));
  }
}
