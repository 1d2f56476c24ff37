/*
 * Converts a single index that counts across every item of a tree, twig after twig, into a site
 * naming the path and the index within that twig. Process resolves and range-checks the index
 * against the tree's total leaf count, then walks the twigs in order, subtracting each twig's
 * length until the index falls inside one.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which converts an index into a tree site.</summary>
[IoId("00000000-1250-4c50-976b-a80b1e31ce37")]
[Author("ObleDor")]
public sealed class SiteFromIndex : Component
{
  /// <inheritdoc />
  public SiteFromIndex() : base(new Nomen("Site From Index", "Convert a linear index within a tree into a tree site.", "Data", "Tree", 50, (Rank)10)) { }

  /// <inheritdoc />
  public SiteFromIndex(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree to peruse.", Access.Tree);
    inputs.AddIndex("Linear Index", "Li", "Linear index within data tree.").Set(0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSite("Site", "St", "Site at linear index.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);

    int treeSize = tree.LeafCount;
    // The total leaf count is handed to GetIndex so the index is resolved against the tree's
    // overall size before it is range-checked.
    access.GetIndex(1, treeSize, out int index);
    if (index < 0)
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

    // An empty tree has a size of zero, so every non-negative index is rejected here.
    if (index >= treeSize)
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

    // Example: with twigs of 2 and 3 leaves, index 3 does not fit the first twig, becomes 1, and
    // fits the second, giving the site at that path, item 1.
    for (int i = 0; i < tree.PathCount; ++i)
    {
      ITwig twig = tree.Twigs[i];
      if (index < twig.LeafCount)
      {
        access.SetItem(0, new Site(tree.Paths[i], index));
        return;
      }

      // Subtracting the twig length turns the linear index into an offset relative to the next
      // twig.
      index -= twig.LeafCount;
    }
  }
}
