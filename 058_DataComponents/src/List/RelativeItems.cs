/*
 * Pairs each item of the first tree with an item of the second tree, found by shifting both its
 * path and its index by a parsed pattern. Process reads the pattern as one integer offset per path
 * element plus an optional item offset. It then walks the first tree's branches in order, finding
 * the partner path with the local PerformOffset and a partner index for each item. Both outputs
 * get exactly one twig per branch of the first tree. AddBlanksOrNulls fills that slot when there
 * is no usable partner branch.
 */
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.UI;

namespace DataComponents.List
{
  [Author("ObleDor")]
  [IoId("00000000-8d07-415a-8ba8-e452351d4cf2")]
  public sealed class RelativeItems : Component
  {
    public RelativeItems() : base(new Nomen(
      "Relative Items", "Select pairs of items from different trees using an offset pattern.", "Data", "Tree", 30))
    {
    }

    public RelativeItems(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var exampleTree = Garden.TreeFromArrays(new[]{
        new[]{"Apricot","Banana", "Cherry"},
        new[]{"Dewberry", "Eggplant", "Pear"},
        new[]{"Orange", "Lemon", "Lime"} });
      var exampleTree2 = Garden.TreeFromArrays(new[]
      {
        new[] {0, 1, 2},
        new[] {10, 11, 12},
        new[] {100, 101, 102}
      });

      inputs.AddGeneric("First Tree", "T1", "First tree to pick from.", Access.Tree, Requirement.MustExist);
      inputs.AddGeneric("Second Tree", "T2", "Second tree to pick from.", Access.Tree, Requirement.MustExist);

      inputs[0].PersistentDataWeak = exampleTree;
      inputs[1].PersistentDataWeak = exampleTree2;

      // With the default "{+1}[0]", branch {n} of the first tree pairs with branch {n+1} of the
      // second, item j with item j.
      inputs.AddText("Offset Pattern", "Of", "Offset pattern for path elements and item indices.", Access.Item).Set("{+1}[0]");
      inputs.AddBoolean("Wrap Paths", "Wp", "Wrap offset path elements when they exceed path limits.", Access.Item).Set(true);
      inputs.AddBoolean("Wrap Items", "Wi", "Wrap offset item indices when they exceed list limits.", Access.Item).Set(true);
      inputs.AddBoolean("Skip Singletons", "Sk", "Skip pairs with only a single defined element.", Access.Item).Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Item A", "A", "First item in each pair, picked from the first tree.", Access.Tree);
      outputs.AddGeneric("Item B", "B", "Second item in each pair, picked from the second tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out var tree1);
      access.GetITree(1, out var tree2);
      access.GetItem(2, out string offsetText);
      access.GetItem(3, out bool wrapPaths);
      access.GetItem(4, out bool wrapItems);
      access.GetItem(5, out bool skipSingletons);

      var parse = Path.ParsePattern(offsetText);
      if (!parse.Success)
      {
        access.AddError("Invalid Pattern", parse.Error);
        return;
      }

      var (exps, exp) = parse.Value;

      // One offset per path element; paths of any other length are skipped below with a warning.
      var pathOffsets = new int[exps.Length];

      var indexOffset = 0;
      var wrapMin = (int[])null;
      var wrapMax = (int[])null;

      // Wrap limits are taken from the second tree, because offset paths must land on its
      // branches.
      if (wrapPaths)
      {
        wrapMin = RelativeItem.LowestElements(tree2.Paths, pathOffsets.Length);
        wrapMax = RelativeItem.HighestElements(tree2.Paths, pathOffsets.Length);
      }

      for (var i = 0; i < exps.Length; i++)
      {
        var intPar = Interpret.Integer32(exps[i]);
        if (!intPar.Success)
        {
          access.AddError("Invalid Path Offset", parse.Error);
          return;
        }

        pathOffsets[i] = intPar.Value;
      }

      if (exp != null)
      {
        var intPar = Interpret.Integer32(exp);
        if (!intPar.Success)
        {
          access.AddError("Invalid Item Offset", parse.Error);
          return;
        }

        indexOffset = intPar.Value;
      }

      var twigsA = new List<ITwig>();
      var twigsB = new List<ITwig>();

      // Shifts every element by its offset; callers only pass paths with pathOffsets.Length
      // elements, so the indexing stays in range. E.g. if the second tree's elements run from 0 to
      // 2, an offset of +1 turns {2} into {3}, which wraps back to {0}; wrapMax + 1 keeps the
      // highest element reachable. Without wrapping {3} is kept and later fails the Exists check,
      // while a negative element yields null.
      Path PerformOffset(Path path)
      {
        var elements = path.ToArray();
        for (var i = 0; i < elements.Length; i++)
          elements[i] += pathOffsets[i];

        if (wrapPaths)
        {
          for (var i = 0; i < elements.Length; i++)
            elements[i] = Maths.Wrap(elements[i], wrapMin[i], wrapMax[i] + 1);
        }
        else
        {
          // null any negative index
          for (var i = 0; i < elements.Length; i++)
            if (elements[i] < 0)
              return null;
        }

        return new Path(elements);
      }

      // Fills a branch without a partner. With skipping on, both outputs get empty twigs;
      // otherwise A keeps the whole branch and B gets the same number of nulls of its common type.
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

      for (var i = 0; i < tree1.PathCount; i++)
      {
        var path1 = tree1.Paths[i];
        if (path1.Length != pathOffsets.Length)
        {
          access.AddWarning("Mismatched Path", $"The offset pattern has a different number of elements than the tree path {path1}. All items stored under this path will be skiped.");
          // Empty twigs are still added so both lists stay aligned with tree1.Paths.
          twigsA.Add(Garden.ITwigEmpty());
          twigsB.Add(Garden.ITwigEmpty());
        }
        else
        {
          var twig1 = tree1.Twigs[i];
          var path2 = PerformOffset(path1);
          if (path2 is null || !tree2.Paths.Exists(path2))
            AddBlanksOrNulls(twig1);
          else
          {
            var twig2 = tree2.Twigs[path2];
            // An empty partner branch is treated like a missing one.
            if (twig2.LeafCount == 0)
              AddBlanksOrNulls(twig1);
            else
            {
              var arrA = new List<IPear>(twig1.LeafCount);
              var arrB = new List<IPear>(twig1.LeafCount);

              for (var j = 0; j < twig1.LeafCount; j++)
              {
                var pearA = twig1[j];
                var pearB = (IPear) null;

                // E.g. with three partner items and offset +1, item 2 maps to 3, which wrapping
                // brings back to 0; without wrapping it is out of range.
                var k = j + indexOffset;
                if (wrapItems)
                  k = k.Wrap(0, twig2.LeafCount);

                // Out of range: with skipping the item is dropped from both outputs, otherwise it
                // is kept with a null partner.
                if (k < 0 || k >= twig2.LeafCount)
                {
                  if (skipSingletons) continue;
                }
                else
                {
                  pearB = twig2[k];
                }
              
                arrA.Add(pearA);
                arrB.Add(pearB);
              }

              twigsA.Add(Garden.ITwigFromPears(arrA));
              twigsB.Add(Garden.ITwigFromPears(arrB));
            }
          }
        }
      }

      // Reusing the first tree's paths relies on one twig per path having been added to each list,
      // in order.
      access.SetTree(0, Garden.ITreeFromITwigs(tree1.Paths, twigsA));
      access.SetTree(1, Garden.ITreeFromITwigs(tree1.Paths, twigsB));
    }
  }
}
