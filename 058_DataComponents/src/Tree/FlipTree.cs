/*
 * Flips a tree by swapping a chosen number in each path with each item's index in its twig. It
 * first warns when the path lengths differ. An empty tree passes through unchanged.
 */
using DataComponents.Tree;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace DataComponents.Tree
{
  [IoId("00000000-8d25-4904-b556-94a981495ab2")]
  [Author("ObleDor")]
  public sealed class FlipTree : Component
  {
    public FlipTree()
      : base(new Nomen("Flip Tree", "Flip a tree by swapping one of the numbers in the path of each item, with that item's list index. When the tree represents a simple table, this has the effect of flipping rows and columns.", "Data", "Tree", 20, Rank.Obscure))
    {
    }

    public FlipTree(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Twig<string> part = Garden.TwigFromValues("apple", "banana", "cherry");
      Twig<string> other = Garden.TwigFromValues("orange", "lemon", "kumquat");
      Tree<string> seed = Garden.TreeFromTwigs(new[] { part, other });
      var tr = inputs.AddGeneric("Tree", "Tr", "Tree to flip.", Access.Tree);
      tr.Set(seed);

      var pi = inputs.AddIndex("Path Number Index", "Pi", "Index of number within each path to be replaced with the item list index.", Access.Item);
      pi.Set(new[] { -1 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Flipped tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);

      // A tree with no paths is returned as it is, before any check or flip.
      if (tree.Paths.Count == 0)
      {
        access.SetTree(0, tree);
        return;
      }

      // Compares each path length with the first one. The first difference raises the warning once
      // and ends the check, but flipping still goes ahead.
      int prev = tree.Paths[0].Length;
      for (int i = 1; i < tree.Paths.Count; ++i)
      {
        if (tree.Paths[i].Length != prev)
        {
          access.AddWarning("Inconsistent Tree", "Trees with varying path lengths may behave unexpectly when flipped.");
          break;
        }
      }

      // Reads the path number index, passing int.MaxValue to GetIndex, and hands it to Flip
      // together with the input's indexing mode.
      access.GetIndex(1, int.MaxValue, out int maxIndex);
      tree = tree.Flip(maxIndex, access.GetIndexing(1));
      access.SetTree(0, tree);
    }
  }
}
