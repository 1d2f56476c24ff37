/*
 * Removes every list item that matches any value in a second filter list and outputs the boolean
 * pattern of removed positions. When both lists report the same tight type constraint, that type's
 * assistant does the matching and a sort result of zero counts as equal. Otherwise matching falls
 * back to object Equals. Null items in the main list are culled only when the filter list itself
 * contains a null. An empty main list yields an empty pattern, and an empty filter list yields an
 * all-false pattern.
 */
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;

namespace DataComponents.Filter;

/// <summary>
/// `Cull By Value` component.
/// </summary>
[IoId("00000000-2c03-4d92-98dd-2f4410223758")]
[Author("ObleDor")]
public sealed class CullByValue : Component {
  /// <inheritdoc/>
  public CullByValue() : base(new Nomen("Cull By Value", "Remove all items which are equal to one or more filter values.", "Data", "Filter", 10, Rank.Obscure)) { }

  /// <inheritdoc/>
  public CullByValue(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddGeneric("List", "Li", "List whose items to cull.", Access.Twig).Set("Apricot", "Banana", "Cherry", "Dewberry", "EggPlant");
    inputs.AddGeneric("Filter Values", "Fv", "Values to remove from the list.", Access.Twig).Set("Cherry", "Dewberry");
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Culled List", "Li", "List without the culled items.", Access.Twig);
    outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access) {
    // Retrieve and validate inputs
    access.GetITwig(0, out var twigMain);
    access.GetITwig(1, out var twigFilter);

    if (twigMain.LeafCount == 0) {
      access.SetTwig(0, twigMain);
      access.SetTwig(1, Garden.TwigEmpty<bool>());
      return;
    }
    // An empty filter leaves the list intact, and the new bool array is all false, so the pattern
    // still has one entry per item.
    if (twigFilter.LeafCount == 0) {
      access.SetTwig(0, twigMain);
      access.SetTwig(1, new bool[twigMain.LeafCount]);
      return;
    }

    // Allocate scratch space
    var cullPattern = new bool[twigMain.LeafCount];
    // A null anywhere in the filter list is taken as a request to cull nulls in the main list.
    var nullAccept = twigFilter.NullCount > 0;

    // Apply filter
    var typeMain = twigMain.TightConstraint;
    var typeFilter = twigFilter.TightConstraint;
    // When both twigs report the same tight constraint, that type's assistant supplies the
    // comparison instead of plain Equals.
    if (typeMain == typeFilter) {
      var assistant = TypeAssistantServer.FindByType(typeMain);
      for (var m = 0; m < twigMain.LeafCount; m++) {
        // Null main items never reach a comparison; they are culled only when nullAccept is set.
        if (twigMain.NullAt(m)) {
          if (nullAccept) {
            cullPattern[m] = true;
          }
          continue;
        }

        var mainItem = twigMain.ItemAt(m);
        foreach (var filterItem in twigFilter.NonNullItems) {
          // A sort result of zero counts as equality; the first match marks the item and ends the
          // scan of the filter values.
          if (assistant.Sort(mainItem, filterItem) != 0) {
            continue;
          }
          cullPattern[m] = true;
          break;
        }
      }
    } else {
      for (var m = 0; m < twigMain.LeafCount; m++) {
        if (twigMain.NullAt(m)) {
          if (nullAccept) {
            cullPattern[m] = true;
          }
          continue;
        }

        var mainItem = twigMain.ItemAt(m);
        foreach (var filterItem in twigFilter.NonNullItems) {
          // Equals is called on the main item, so the main item's type decides whether the two
          // match.
          if (!mainItem.Equals(filterItem)) {
            continue;
          }
          cullPattern[m] = true;
          break;
        }
      }
    }

    access.SetTwig(0, twigMain.RemovePattern(cullPattern, RemovalMethod.RemoveWhenTrue));
    access.SetTwig(1, cullPattern);
  }
}
