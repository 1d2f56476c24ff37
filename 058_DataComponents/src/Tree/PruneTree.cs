/*
 * Filters a data tree, dropping twigs whose size is at or below an optional short limit or at or
 * above an optional long limit. Process reads the tree, both limits and a flag choosing which
 * count to measure, then walks the twigs in order and collects the paths and twigs of those that
 * pass both limits. The survivors are rebuilt into a new tree with their original paths. With no
 * limits, or an empty tree, the input is passed through unchanged.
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

/// <summary>A component which prunes a data tree by removing all twigs which conform to specified conditions.</summary>
[IoId("00000000-d603-445e-9fff-ccf256bda947")]
[Author("ObleDor")]
public sealed class PruneTree : Component
{
  /// <inheritdoc />
  public PruneTree() : base(new Nomen("Prune Tree", "Prune a data tree by removing short or long branches.", "Data", "Tree", 10, (Rank)10)) { }

  /// <inheritdoc />
  public PruneTree(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default tree has twigs of 1, 3 and 5 items, so changing either limit removes some of
    // them.
    Twig<string> a = Garden.TwigFromValues("apricot");
    Twig<string> b = Garden.TwigFromValues("banana", "cherry", "pear");
    Twig<string> e = Garden.TwigFromValues("lemon", "lime", "orange", "kumquat", "eggplant");
    var tree = Garden.TreeFromTwigs(new[] { a, b, e });

    inputs.AddGeneric("Tree", "Tr", "Tree to prune.", Access.Tree).Set(tree);
    // Both limits may be missing; a missing limit switches off that side of the filter through the
    // hasShortLimit and hasLongLimit flags.
    inputs.AddInteger("Short Limit", "Sh", "Optional lower limit. Twigs with this many leaves or fewer will be removed.", new UiInteger(0, 0, 100), Access.Item, Requirement.MayBeMissing);
    inputs.AddInteger("Long Limit", "Ln", "Optional upper limit. Twigs with this many leaves or more will be removed.", new UiInteger(1, 1, 1000), Access.Item, Requirement.MayBeMissing);
    inputs.AddBoolean("Count Values", "Cv", "If true, only the non-null values are counted in each twig.").Set(false);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric("Tree", "Tr", "Pruned tree.", Access.Tree);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out ITree tree);

    bool hasShortLimit = access.GetItem(1, out int shortLimit);
    bool hasLongLimit = access.GetItem(2, out int longLimit);
    access.GetItem(3, out bool countValues);

    // With neither limit there is nothing to filter, so the tree is returned as is.
    if (!hasShortLimit && !hasLongLimit)
    {
      access.SetTree(0, tree);
      return;
    }

    if (tree.Paths.Count == 0)
    {
      access.SetTree(0, tree);
      return;
    }

    // Negative limits are clamped to zero, so a short limit of -5 acts like 0 and removes only
    // twigs whose count is zero.
    shortLimit = Math.Max(shortLimit, 0);
    longLimit = Math.Max(longLimit, 0);
    // The check flags limit pairs that leave no count to keep: with short 3 and long 4 a twig is
    // dropped for a count of 3 or less and also for 4 or more.
    if (hasShortLimit & hasLongLimit && shortLimit + 1 >= longLimit)
    {
      access.AddWarning("Bare Tree", "All twigs will be removed if the lower limit exceeds the upper limit.");
      access.SetTree(0, Garden.ITreeEmpty());
    }

    // Despite its name, removePaths collects the paths of the twigs that are kept, parallel to the
    // twigs list by index.
    var removePaths = new List<Path>(tree.PathCount);
    var twigs = new List<ITwig>(tree.PathCount);

    for (int i = 0; i < tree.PathCount; ++i)
    {
      ITwig twig = tree.Twigs[i];
      // The Count Values flag picks ItemCount instead of LeafCount as the measure tested against
      // both limits.
      int count = countValues ? twig.ItemCount : twig.LeafCount;

      // Twigs failing either limit are skipped by continue, so only twigs passing both reach the
      // lists below.
      if (hasShortLimit && count <= shortLimit)
        continue;
      if (hasLongLimit && count >= longLimit)
        continue;

      removePaths.Add(tree.Paths[i]);
      twigs.Add(twig);
    }

    // Paths and twigs were added in the same step, so index i in each list refers to the same kept
    // twig.
    access.SetTree(0, Garden.ITreeFromITwigs(new Paths(removePaths), twigs));
  }
}
