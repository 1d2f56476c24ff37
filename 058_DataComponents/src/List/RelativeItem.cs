/*
 * Pairs every item of a tree with an item found by shifting its path and index by a parsed offset
 * pattern, and sends the originals to one output and their partners to the other. The pattern text
 * is split into path and item fragments, and each fragment becomes an integer offset. Wrapping
 * bounds for paths come from the lowest and highest element at each path position. Every source
 * path adds exactly one twig to each output, empty or null-filled when no partner exists, so both
 * outputs share the input tree's path list.
 */
namespace DataComponents.List
{
  using Grasshopper2;
  using Grasshopper2.Components;
  using Grasshopper2.Data;
  using Grasshopper2.Extensions;
  using Grasshopper2.Parameters;
  using Grasshopper2.Parameters.Standard;
  using Grasshopper2.Parsing;
  using Grasshopper2.UI;
  using GrasshopperIO;
  using System;
  using System.Collections.Generic;

  [IoId("00000000-f625-4523-9d48-cb3918f3431a")]
  [Author("ObleDor")]
  public sealed class RelativeItem :
    Component
  {
    public RelativeItem()
      : base(new Nomen(
        "Relative Item",
        "Select pairs of items from the same tree using an offset pattern.",
        "Data",
        "Tree",
        30,
        Rank.Normal))
    {
    }

    public RelativeItem(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Tree<string> exampleTree = Garden.TreeFromArrays(new string[][]
      {
        new string[] { "Apricot", "Banana", "Cherry" },
        new string[] { "Dewberry", "Eggplant", "Pear" },
        new string[] { "Orange", "Lemon", "Lime" }
      });

      inputs.AddGeneric(
        "Tree",
        "Tr",
        "Tree to pick from.",
        Access.Tree);

      inputs[0].PersistentDataWeak = exampleTree;

      inputs.AddText(
        "Offset Pattern",
        "Of",
        "Offset pattern for path elements and item indices.",
        Access.Item)
        .Set("{+1}[0]");

      inputs.AddBoolean(
        "Wrap Paths",
        "Wp",
        "Wrap offset path elements when they exceed path limits.",
        Access.Item)
        .Set(true);

      inputs.AddBoolean(
        "Wrap Items",
        "Wi",
        "Wrap offset item indices when they exceed list limits.",
        Access.Item)
        .Set(true);

      inputs.AddBoolean(
        "Skip Singletons",
        "Sk",
        "Skip pairs with only a single defined element.",
        ("Skip", "Do not include any pairs with missing items."),
        ("Include", "Include pairs containing nulls for missing items."),
        Access.Item)
        .Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "Item A",
        "A",
        "First item in each pair.",
        Access.Tree);

      outputs.AddGeneric(
        "Item B",
        "B",
        "Second item in each pair.",
        Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);

      access.GetItem(1, out string offsetPattern);
      access.GetItem(2, out bool wrapPaths);
      access.GetItem(3, out bool wrapItems);
      access.GetItem(4, out bool skipSingletons);
      // The default pattern gives one path offset of +1 and an item offset of 0, pairing item j of
      // branch {n} with item j of branch {n+1}.
      Result<(Fragments[], Fragments)> parseResult = Path.ParsePattern(offsetPattern);
      if (!parseResult.Success)
      {
        access.AddError("Invalid Pattern", parseResult.Error);
        // A bad pattern stops processing before any output is set, as do the offset errors below.
        return;
      }

      Fragments[] pathFragments = parseResult.Value.Item1;
      Fragments itemFragment = parseResult.Value.Item2;

      int[] pathOffsets = new int[pathFragments.Length];
      int itemOffset = 0;

      // Bounds are computed only when wrapping, and only from paths whose length matches the
      // pattern; other paths are skipped later anyway.
      int[] wrapMin = null;
      int[] wrapMax = null;
      if (wrapPaths)
      {
        wrapMin = LowestElements(tree.Paths, pathOffsets.Length);
        wrapMax = HighestElements(tree.Paths, pathOffsets.Length);
      }

      for (int i = 0; i < pathFragments.Length; ++i)
      {
        Result<int> offset = Interpret.Integer32(pathFragments[i]);
        if (!offset.Success)
        {
          access.AddError("Invalid Path Offset", offset.Error);
          return;
        }

        pathOffsets[i] = offset.Value;
      }

      // Without an item fragment, the item offset stays 0.
      if (itemFragment is not null)
      {
        Result<int> offset = Interpret.Integer32(itemFragment);
        if (!offset.Success)
        {
          access.AddError("Invalid Item Offset", offset.Error);
          return;
        }

        itemOffset = offset.Value;
      }

      var twigsA = new List<ITwig>();
      var twigsB = new List<ITwig>();

      // Adds the offsets element by element. Without wrapping, only negative results are rejected
      // here, because indices past the top fail the Exists check later.
      Path PerformOffset(Path path)
      {
        int[] indices = path.ToArray();
        for (int i = 0; i < indices.Length; ++i) indices[i] += pathOffsets[i];
        if (wrapPaths)
        {
          for (int i = 0; i < indices.Length; ++i)
          {
            // For paths {0},{1},{2}, the bounds passed are 0 and 3, so the shifted {3} from {2} is
            // brought back into that range.
            indices[i] = Maths.Wrap(indices[i], wrapMin[i], wrapMax[i] + 1);
          }
        }
        else
        {
          for (int i = 0; i < indices.Length; ++i)
          {
            if (indices[i] < 0) return null;
          }
        }

        return new Path(indices);
      }

      // Used when an item has no partner branch. Skipping adds empty twigs to both outputs;
      // including keeps the original items on A and an equal count of typed nulls on B.
      void AddBlanksOrNulls(ITwig twig)
      {
        if (skipSingletons)
        {
          twigsA.Add(Garden.ITwigEmpty());
          twigsB.Add(Garden.ITwigEmpty());
        }
        else
        {
          twigsA.Add(twig);
          twigsB.Add(Garden.ITwigNulls(twig.TypeOverlap().CommonType, twig.LeafCount));
        }
      }

      for (int i = 0; i < tree.PathCount; ++i)
      {
        Path path = tree.Paths[i];
        // Mismatched paths still add one empty twig to each output, so the twig lists stay aligned
        // with tree.Paths.
        if (path.Length != pathOffsets.Length)
        {
          access.AddWarning(
            "Mismatched Path",
            $"The offset pattern has a different number of elements than the tree path {path}. " +
            $"All items stored under this path will be skiped.");
          twigsA.Add(Garden.ITwigEmpty());
          twigsB.Add(Garden.ITwigEmpty());
          continue;
        }

        ITwig a = tree.Twigs[i];
        Path otherPath = PerformOffset(path);
        if (otherPath == null || !tree.Paths.Exists(otherPath))
        {
          AddBlanksOrNulls(a);
          continue;
        }

        ITwig otherSetB = tree.Twigs[otherPath];
        // An empty partner branch is treated like a missing one.
        if (otherSetB.LeafCount == 0)
        {
          AddBlanksOrNulls(a);
          continue;
        }
        var totalA = new List<IPear>(a.LeafCount);
        var totalB = new List<IPear>(a.LeafCount);

        for (int j = 0; j < a.LeafCount; ++j)
        {
          IPear pearA = a[j];
          IPear pearB = null;

          int otherIndex = j + itemOffset;
          // Wrapping uses the partner branch's own length, which may differ from branch A's.
          if (wrapItems) otherIndex = Maths.Wrap(otherIndex, 0, otherSetB.LeafCount);
          if (otherIndex < 0 || otherIndex >= otherSetB.LeafCount)
          {
            // Skipping drops the whole pair, so the A and B twigs keep equal lengths; otherwise
            // pearA is kept with a null partner.
            if (skipSingletons) continue;
          }
          else pearB = otherSetB[otherIndex];

          totalA.Add(pearA);
          totalB.Add(pearB);
        }

        twigsA.Add(Garden.ITwigFromPears(totalA));
        twigsB.Add(Garden.ITwigFromPears(totalB));
      }

      access.SetTree(0, Garden.ITreeFromITwigs(tree.Paths, twigsA));
      access.SetTree(1, Garden.ITreeFromITwigs(tree.Paths, twigsB));
    }

    /// <summary>
    /// Finds the smallest value at each position across paths of the given length. If no path
    /// matches, the entries remain int.MaxValue, but Process only reaches the wrap for paths that
    /// do match.
    /// </summary>
    internal static int[] LowestElements(Paths paths, int length)
    {
      int[] results = new int[length];
      results.SetAll(int.MaxValue);
      foreach (Path path in paths)
      {
        if (path.Length != length) continue;
        for (int j = 0; j < length; ++j)
        {
          results[j] = Math.Min(results[j], path[j]);
        }
      }

      return results;
    }

    /// <summary>
    /// Finds the largest value at each position, mirroring LowestElements and starting from
    /// int.MinValue.
    /// </summary>
    internal static int[] HighestElements(Paths paths, int length)
    {
      int[] results = new int[length];
      results.SetAll(int.MinValue);
      foreach (Path path in paths)
      {
        if (path.Length != length) continue;
        for (int j = 0; j < length; ++j)
        {
          results[j] = Math.Max(results[j], path[j]);
        }
      }

      return results;
    }
  }
}
