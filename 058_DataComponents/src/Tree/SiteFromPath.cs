/*
 * Pairs a path and an item index into a site without checking them against any tree.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which creates a site along a tree path.</summary>
[IoId("00000000-c997-4e93-8562-8b2ee4df6775")]
[Author("ObleDor")]
public sealed class SiteFromPath : Component
{
  /// <inheritdoc />
  public SiteFromPath() : base(new Nomen("Site From Path", "Create a tree site out of a list path and an item index.", "Data", "Tree", 50, (Rank)10)) { }

  /// <inheritdoc />
  public SiteFromPath(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPath("Path", "Pa", "Path for the list within the tree.").Set(Path.Zero);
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
    access.GetItem(0, out Path path);
    access.GetItem(1, out int index);

    // Neither value is validated, so a negative index or a path absent from every tree still
    // yields a site.
    access.SetItem(0, new Site(path, index));
  }
}
