/*
 * Swaps list items that equal a Find value for the Replace value at the same position and reports
 * how many items were swapped. Process checks for an empty list, mismatched Find and Replace
 * counts and an empty Find list, each of which returns the list unchanged with a count of zero.
 * Otherwise it builds a lookup from Find to Replace, then walks the list once and substitutes each
 * hit.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which replaces values in lists.</summary>
[IoId("00000000-dd8a-48b0-87d4-09a9f574c363")]
[Author("ObleDor")]
public sealed class ReplaceValues : Component
{
  /// <inheritdoc />
  public ReplaceValues() : base(new Nomen("Replace Values", "Replace values in a list with other values.", "Data", "List", 10, (Rank)10)) { }

  /// <inheritdoc />
  public ReplaceValues(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // With these defaults Banana maps to Lemon and Eggplant to Orange, so the output is Apricot,
    // Lemon, Cherry, Dewberry, Orange with a count of 2.
    inputs.AddGeneric("List", "Li", "List to modify.", Access.Twig).Set("Apricot", "Banana", "Cherry", "Dewberry", "Eggplant");
    inputs.AddGeneric("Find", "Fi", "Values to replace.", Access.Twig).Set("Banana", "Eggplant");
    inputs.AddGeneric("Replace", "Re", "Replacement values.", Access.Twig).Set("Lemon", "Orange");
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Modified List", "Li", "List with replaced items.", Access.Twig);
    outputs.AddInteger("Count", "Cn", "Number of replacements.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out ITwig target);
    access.GetITwig(1, out ITwig find);
    access.GetITwig(2, out ITwig repl);

    // An empty list has nothing to replace; both outputs are still set so downstream data stays
    // defined.
    if (target.LeafCount == 0)
    {
      access.SetTwig(0, target);
      access.SetItem(1, 0);
      return;
    }

    // Find and Replace are paired by position, so their counts must match; the error still outputs
    // the list unchanged with a count of zero.
    if (find.LeafCount != repl.LeafCount)
    {
      access.AddError("Mismatched Input", "The Find and Replace input lists must contain the same number of items.");
      access.SetTwig(0, target);
      access.SetItem(1, 0);
      return;
    }

    // Reached only when both lists are empty, since the counts are equal by now.
    if (find.LeafCount == 0)
    {
      access.SetTwig(0, target);
      access.SetItem(1, 0);
      return;
    }

    // The lookup maps each Find pear to the Replace pear at the same index.
    var lookup = new AgnosticDictionary<IPear>();
    for (int i = 0; i < find.LeafCount; ++i)
    {
      IPear key = find[i];
      IPear value = repl[i];
      // A rejected Add keeps the first mapping for that key; the warning is added once for each
      // duplicate found.
      if (!lookup.Add(key, value))
        access.AddWarning("Duplicate Keys", "Only the first occurence of a Find value will be taken into account.");
    }

    int count = 0;
    // Replacements are written into this pear array, which becomes the output twig.
    IPear[] pears = target.ToPearArray(ToArrayMethod.Always);
    for (int i = 0; i < pears.Length; ++i)
    {
      // The count grows once for each list item replaced, so an item appearing three times adds
      // three.
      if (lookup.Contains(pears[i], out IPear v))
      {
        ++count;
        pears[i] = v;
      }
    }

    access.SetTwig(0, Garden.ITwigFromPears(pears));
    access.SetItem(1, count);
  }
}
