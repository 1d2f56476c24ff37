/*
 * Picks one path out of a data tree by its position among the tree's paths and outputs that path.
 * The tree input carries a small default tree, and the index input defaults to the first path.
 * Process resolves the index against the tree's path count, then rejects indices below zero or at
 * or past the count with the shared indexing messages before reading the path.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which extracts a data tree path.</summary>
[IoId("00000000-ded8-4c8c-a775-4fe4eb05e810")]
[Author("ObleDor")]
public sealed class PathFromTree : Component
{
  /// <inheritdoc />
  public PathFromTree() : base(new Nomen("Path From Tree", "Extract a specified path from a data tree.", "Data", "Tree", 40, (Rank)10)) { }

  /// <inheritdoc />
  public PathFromTree(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The tree may be missing, which lets the component run on its stored default data without a
    // connection.
    inputs.AddGeneric("Tree", "Tr", "Tree for path extraction.", Access.Tree, Requirement.MayBeMissing);

    // Builds the default tree from a single pear holding the string "Kumquat", so an unconnected
    // component has one path to report.
    var IFruits = Garden.TreeFromPears
    (
      new[] { Pear<string>.Create("Kumquat") }
    );

    inputs[0].PersistentDataWeak = IFruits;

    inputs.AddIndex("Path Index", "Pi", "Index of path to extract.").Set(0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPath("Path", "Pa", "Path at given index.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);

    // The path count is handed to GetIndex so the index is resolved against this tree's size
    // before the range checks that follow.
    access.GetIndex(1, tree.PathCount, out int pathIndex);
    if (pathIndex < 0)
    {
      IParameter input = Parameters.Input(1);
      access.AddError
      (
        CommonMessages.IndexTooLowText(input),
        CommonMessages.IndexTooLowInfo(input),
        CommonMessages.IndexingActions(input)
      );
      return;
    }

    // An empty tree has a path count of zero, so any index that is not negative ends up here.
    if (pathIndex >= tree.PathCount)
    {
      IParameter input = Parameters.Input(1);
      access.AddError
      (
        CommonMessages.IndexTooHighText(input),
        CommonMessages.IndexTooHighInfo(input),
        CommonMessages.IndexingActions(input)
      );
      return;
    }

    // Both range checks returned early on failure, so pathIndex is a valid position in Paths at
    // this point.
    access.SetItem(0, tree.Paths[pathIndex]);
  }
}
