/*
 * Returns the item at a given site, a path plus an item index, in a tree, along with a flag saying
 * whether that item is null. The twig is looked up by path. A null twig, or an item index outside
 * [0, LeafCount), raises a single out-of-bounds error and leaves both outputs unset.
 */
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;

namespace DataComponents.Filter;

/// <summary>
/// `Item From Site` component.
/// </summary>
[IoId("00000000-9e88-429e-afbe-f8305823a92d")]
[Author("ObleDor")]
public sealed class ItemFromSite : Component {
  /// <inheritdoc/>
  public ItemFromSite() : base(new Nomen("Item From Site",
                                         "Find an item in a tree, based on its site.",
                                         "Data",
                                         "Filter",
                                         0,
                                         Rank.Obscure)) { }

  /// <inheritdoc/>
  public ItemFromSite(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    // The default tree data is four strings; the Site input has no default value.
    inputs.AddGeneric("Tree", "Tr", "Tree containing items.", Access.Tree).Set("Apricot",
                                                                               "Banana",
                                                                               "Cherry",
                                                                               "Dewberry");
    inputs.AddSite("Site", "Si", "Site of item to retrieve.", Access.Item);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Item", "It", "The item at the given site.", Access.Item);
    outputs.AddBoolean("Null", "Nl", "Null state at the given site.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    access.GetITree(0, out var treeMain);
    access.GetItem<Site>(1, out var site);
    // A null result from this lookup is handled below as an out-of-bounds site.
    var twig = treeMain.Twigs[site.Path];
    // For example, item 4 fails in a twig of four items, whose valid indices are 0 to 3.
    if (twig == null! || site.Item < 0 || site.Item >= twig.LeafCount) {
      access.AddError($"The '{access.NameIn(1)}' input contains an out-of-bounds site.", $"The site '{site}' does not coincide with the given tree.");
      return;
    }
    var item = twig[site.Item];
    access.SetPear(0, item);
    // True when the item found at the site is null.
    access.SetItem(1, item == null!);
  }
}
