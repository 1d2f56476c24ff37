/*
 * Replaces individual tree items addressed by sites, each a path plus an item index, with values
 * from a replacement list. Process validates the inputs, then for each path of the tree scans all
 * sites, gathers those on that path with an index inside the twig, and writes the matching
 * replacements into that twig's items. Twigs with no hits are reused as they are, and the result
 * keeps the tree's original paths in the original order.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which replaces values in trees.</summary>
[IoId("00000000-2964-4af8-88ae-47e5330e188d")]
[Author("ObleDor")]
public sealed class ReplaceSites : Component
{
  /// <inheritdoc />
  public ReplaceSites() : base(new Nomen("Replace Sites", "Replace items in a tree.", "Data", "Tree", 50, (Rank)10)) { }

  /// <inheritdoc />
  public ReplaceSites(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default tree has one, two and three items on paths 0, 1 and 2, paired with a default
    // site on path 0, item 0.
    var tree = Garden.TreeEmpty<string>();
    tree = tree.Add(Path.Zero, "Apricot");
    tree = tree.Add(new Path(1), "Banana", "Banana");
    tree = tree.Add(new Path(2), "Cherry", "Cherry", "Cherry");

    inputs.AddGeneric("Tree", "Tr", "Tree whose items to replace.", Access.Tree);
    inputs[0].PersistentDataWeak = tree;
    inputs.AddSite("Sites", "St", "Sites of tree items to be replaced.", Access.Twig).Set(new Site(Path.Zero, 0));
    inputs.AddGeneric("Replacements", "Rp", "Replacing values.", Access.Twig).Set("Eggplant");
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Modified Tree", "Tr", "Tree with replaced items.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);
    access.GetTwig(1, out Twig<Site> sites);
    access.GetITwig(2, out ITwig replacements);

    // With no sites nothing can change, so the tree is output untouched.
    if (sites.ItemCount == 0)
    {
      access.SetTree(0, tree);
      return;
    }

    // Without any replacement value the lookup below would have no valid index, so Process stops
    // with an error.
    if (replacements.LeafCount == 0)
    {
      access.AddError(
        $"The '{access.NameIn(2)}' input contains no data.",
        "At least a single replacement value must be provided.");
      return;
    }

    // Surplus replacements only raise a warning; they are simply never indexed by the loop below.
    if (replacements.LeafCount > sites.LeafCount)
    {
      access.AddWarning(
        $"The '{access.NameIn(2)}' input contains too much data.",
        "The number of replacements is limited to the number of indices, any replacement values specified beyond that will be ignored.");
    }

    // repMax is the last valid replacement index and caps the site-to-replacement pairing.
    int repMax = replacements.LeafCount - 1;

    ITwig[] results = new ITwig[tree.PathCount];
    // Each path in turn scans the whole sites twig, so the work grows with paths times sites.
    for (int i = 0; i < tree.PathCount; ++i)
    {
      Path path = tree.Paths[i];
      ITwig twig = tree.Twigs[i];

      List<int> indexList = [];
      List<IPear> replacementList = [];
      // j is the site's position in the sites twig and also picks the replacement, so nulls still
      // use up a position.
      for (int j = 0; j < sites.LeafCount; ++j)
      {
        if (sites.NullAt(j))
          continue;

        Site site = sites.ItemAt(j);
        // Only sites on the current path are applied to this twig.
        if (site.Path != path)
          continue;

        int index = site.Item;
        // A site outside the twig raises an error for that site but lets the other sites still
        // take effect.
        if (index < 0 || index >= twig.LeafCount)
        {
          access.AddError(
            $"The '{access.NameIn(1)}' input contains an invalid tree site.",
            $"The site {site} does not overlap with the provided tree.");
          continue;
        }

        indexList.Add(index);
        // Site j takes replacement j, and sites past the end reuse the last one; with four sites
        // and two replacements the pairing is 0, 1, 1, 1.
        replacementList.Add(replacements[Math.Min(j, repMax)]);
      }

      // Replacements are written in site order, so when two sites name the same index the later
      // site's value is the one kept.
      if (indexList.Count > 0)
      {
        IPear[] pears = twig.ToPearArray(ToArrayMethod.Always);
        for (int j = 0; j < indexList.Count; ++j)
          pears[indexList[j]] = replacementList[j];

        twig = Garden.ITwigFromPears(pears);
      }

      // Results stay in the same order as tree.Paths, which the final ITreeFromITwigs call relies
      // on.
      results[i] = twig;
    }

    access.SetTree(
      0,
      Garden.ITreeFromITwigs(tree.Paths, results)
    );
  }
}
