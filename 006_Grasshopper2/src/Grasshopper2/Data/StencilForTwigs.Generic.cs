/*
 * Builds a tree twig by twig, with one typed twig slot per path, each starting as Twig<T>.Empty.
 * SetTwig replaces a slot, and arrays reach it through the base class, which first builds a twig.
 * ToTreeOfT pairs slots with paths by index.
 */
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data {
  internal sealed class StencilForTwigs<T> : Stencil<T> {
    private readonly Twig<T>[] _twigs;

    public StencilForTwigs(Paths paths) : base(paths) {
      _twigs = ArrayEx.Create(Twig<T>.Empty, _paths.Count);
    }

    public override Access StencilAccess => Access.Twig;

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
      // Null is stored as the empty twig, so no slot ever holds null.
      _twigs[twigIndex] = twig ?? Twig<T>.Empty;
    }

    public override void SetTree(int pathIndex, ITree tree) {
      throw new Exception("This stencil is not set up to accept entire sub-trees.");
    }

    public override Tree<T> ToTreeOfT() {
      return Garden.TreeFromTwigs<T>(_paths, _twigs);
    }
  }
}
