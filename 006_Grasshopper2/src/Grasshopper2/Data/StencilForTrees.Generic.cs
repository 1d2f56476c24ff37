/*
 * Builds a tree from whole sub-trees, with one slot per path. SetTree prefixes an incoming tree
 * with its slot's path and converts it to T, and ToTree merges all slots into one tree. Item and
 * twig writes throw.
 */
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using System.Linq;

namespace Grasshopper2.Data {
  internal sealed class StencilForTrees<T> : Stencil<T> {
    private readonly Tree<T>[] _trees;

    public StencilForTrees(Paths paths) : base(paths) {
      // Every slot starts as an empty tree rather than null, so unset slots still merge as empty
      // trees.
      _trees = ArrayEx.Create(Garden.TreeEmpty<T>(), paths.Count);
    }

    public override Access StencilAccess => Access.Tree;

    public override void SetItem(int twigIndex, int itemIndex, T item) {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetItem(int twigIndex, int itemIndex, T item, MetaData meta) {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetPear(int twigIndex, int itemIndex, Pear<T> pear) {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetTwig(int twigIndex, Twig<T> twig) {
      throw new Exception("This stencil is not set up to handle entire twigs.");
    }

    public override void SetTree(int pathIndex, ITree tree) {
      // The path prefix places each sub-tree beneath its own path in the merged result.
      tree = tree.WithPathPrefix(_paths[pathIndex]);
      if (tree is Tree<T> tt) {
        _trees[pathIndex] = tt;
      }

      // Conversion runs even when the tree is already a Tree<T>, and its result replaces the
      // assignment above. A null result throws and names both types.
      ConversionRecord record = new ConversionRecord();
      Tree<T> result = tree.TryConvert<T>(default, record);
      if (result != null) {
        _trees[pathIndex] = result;
        return;
      } else {
        throw new InvalidCastException($"Tree<{tree.Type}> could not be converted into Tree<{typeof(T).Name}>.");
      }
    }

    public override ITree ToTree() {
      return Garden.MergeTrees(_trees);
    }

    public override Tree<T> ToTreeOfT() {
      return Garden.MergeTrees(_trees);
    }
  }
}
