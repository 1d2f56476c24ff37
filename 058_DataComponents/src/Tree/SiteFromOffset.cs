/*
 * Builds a site from a twig's position in a tree and an item index within that twig. Process looks
 * up the path at the given offset and pairs it with the index. Only the offset is checked, against
 * the tree's path count; the item index is used as given.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which creates tree sites by combining a list offset with an item index.</summary>
[IoId("00000000-e91a-47dc-a1fb-b9734f024ee7")]
[Author("ObleDor")]
public sealed class SiteFromOffset : Component
{
  /// <inheritdoc />
  public SiteFromOffset() : base(new Nomen("Site From Offset", "Create a tree site out of a list offset and an item index.", "Data", "Tree", 50, (Rank)10)) { }

  /// <inheritdoc />
  public SiteFromOffset(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree for path creation.", Access.Tree);
    // Offset counts twigs in the tree's path order, starting at 0, not a path value.
    inputs.AddInteger("Offset", "Of", "Index of the list within the tree.").Set(0);
    inputs.AddInteger("Index", "Ix", "Index of the item within the list.").Set(0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSite("Site", "St", "The specified site within the data tree.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);
    access.GetItem(1, out int offset);
    access.GetItem(2, out int index);

    // An empty tree has no valid offset, so it always takes this error branch.
    if (offset < 0 || offset >= tree.PathCount)
    {
      access.AddError($"The '{access.NameIn(1)}' input has an invalid offset.", $"The given tree does not have a list at offset '{offset}'.");
      return;
    }

    // Only the path is taken from the tree; the index is not compared with that twig's length.
    access.SetItem(0, new Site(tree.Paths[offset], index));
  }
}
