/*
 * Removes the items at explicit sites (a path plus an item index) from a tree. Process first
 * allocates a boolean pattern shaped like the tree, one array per twig. It then walks the supplied
 * sites: any site whose path or item index does not exist gets an error and is skipped, and the
 * rest are marked. The valid sites are removed with WithoutSites. The marked pattern, rebuilt into
 * a tree on the input's paths, goes to the second output.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace DataComponents.Filter;

/// <summary>
/// `Cull By Sites` component.
/// </summary>
[IoId("00000000-fb52-43f6-b8c5-b36377b2b2cf")]
[Author("ObleDor")]
public sealed class CullBySites : Component {
  /// <inheritdoc />
  public CullBySites() : base(new Nomen("Cull By Sites", "Remove a specific set of items from a tree.", "Data", "Filter", 10, Rank.Obscure)) { }

  /// <inheritdoc />
  public CullBySites(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs) {
    // The default tree has three branches, {0}, {1} and {2}, holding one, two and three strings.
    var tree = Garden.TreeEmpty<string>();
    tree = tree.Add(Path.Zero, "Apricot");
    tree = tree.Add(new Path(1), "Banana", "Cherry");
    tree = tree.Add(new Path(2), "Dewberry", "Eggplant", "Orange");

    inputs.AddGeneric("Tree", "Tr", "Tree whose items to cull.", Access.Tree);
    inputs[0].PersistentDataWeak = tree;

    // The default site removes the first item of path {0}, which is "Apricot".
    inputs.AddSite("Sites", "St", "Sites of tree items to be removed.", Access.Twig)
          .Set(new Site(Path.Zero, 0));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Culled Tree", "Tr", "Tree with the specified items removed.", Access.Tree);
    outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access) {
    // Retrieve inputs
    access.GetITree(0, out var tree);
    access.GetTwig<Site>(1, out var sites);

    // Validate and split by path
    var unique = new List<Site>();
    // The jagged pattern mirrors the tree: pattern[i] has one slot per leaf of twig i, and every
    // slot stays false until a site marks it.
    var pattern = new bool[tree.PathCount][];
    for (var i = 0; i < pattern.Length; i++) {
      pattern[i] = new bool[tree.Twigs[i].LeafCount];
    }

    foreach (var site in sites.NonNullItems) {
      // A negative index means the path is not in the tree; it is reported and the site is
      // skipped.
      var pathIndex = tree.Paths.Index(site.Path);
      if (pathIndex < 0) {
        access.AddError($"The '{access.NameIn(1)}' input contains an invalid tree site.", $"The site {site} specified a path which does not exist in the provided tree.");
        continue;
      }

      var twig = tree.Twigs[pathIndex];
      // The item index must lie in [0, LeafCount); for example, site {1}(2) fails because twig {1}
      // holds only two items.
      if (site.Item < 0 || site.Item >= twig.LeafCount) {
        access.AddError($"The '{access.NameIn(1)}' input contains an invalid tree site.", $"The site {site} specified an item index which does not exist in the indicated list.");
        continue;
      }

      // If the same site is given twice, its slot is simply set to true again.
      pattern[pathIndex][site.Item] = true;
      unique.Add(site);
    }

    // With no valid sites, the input tree is output as it is.
    if (unique.Count == 0) {
      access.SetTree(0, tree);
    } else {
      access.SetTree(0, tree.WithoutSites(unique));
    }
    // The pattern tree reuses the input's paths in the same order as the pattern arrays, so each
    // boolean lines up with the leaf it describes.
    access.SetTree(1, Garden.TreeFromTwigs(tree.Paths, pattern.Convert(array => Garden.TwigFromList(array))));
  }
}
