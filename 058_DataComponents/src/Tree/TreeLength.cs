/*
 * Counts every item in a tree, nulls included, and outputs that total as a single integer.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which counts the number of items held in a tree.</summary>
[IoId("00000000-f813-4064-99d3-5954f465d5c2")]
[Author("ObleDor")]
public sealed class TreeLength : Component
{
  /// <inheritdoc />
  public TreeLength() : base(new Nomen("Tree Length", "Count the number of items contained in a tree, including all null values.", "Data", "Tree", 0, (Rank)21)) { }

  /// <inheritdoc />
  public TreeLength(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default tree has twigs of four and three items, one of them null, so the component
    // outputs 7.
    var fruits = Garden.TwigFromList(new[] { "Lemon", "Lime", "Orange", "Kumquat" });
    var vegetables = Garden.TwigFromList(new string?[] { "Banana", "Dewberry", null });
    var tree = Garden.TreeFromTwigs(new[] { fruits, vegetables });

    inputs.AddGeneric("Tree", "Tr", "Tree whose items to count.", Access.Tree);
    inputs[0].PersistentDataWeak = tree;
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddInteger("Length", "N", "Total number of values and nulls in the tree.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);

    // LeafCount is the total item count that the output's description says includes null values.
    access.SetItem(0, tree.LeafCount);
  }
}
