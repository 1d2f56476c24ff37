using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data {
  /// <summary>
  /// Defines a blueprint for constructing a tree or data management.
  /// </summary>
  internal abstract class Stencil : IStencil {
    protected readonly Paths _paths;
    public abstract Access StencilAccess { get; }

    protected Stencil(Paths paths) {
      // Every derived stencil indexes into these paths, so null is rejected once here.
      _paths = paths ?? throw new ArgumentNullException(nameof(paths));
    }

    /// <summary>
    /// Set a single item at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="item">Item or null.</param>
    public virtual void SetItem(int twigIndex, int itemIndex, object item) {
      // This overload passes null meta, so subclasses only need to override the four-argument
      // form.
      SetItem(twigIndex, itemIndex, item, null);
    }

    /// <summary>
    /// Set a single item at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="item">Item or null.</param>
    /// <param name="meta">MetaData or null.</param>
    public virtual void SetItem(int twigIndex, int itemIndex, object item, MetaData meta) {
      // Only item stencils override this; twig and tree stencils reject single values.
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    /// <summary>
    /// Set a single pear at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="pear">Pear or null.</param>
    public virtual void SetPear(int twigIndex, int itemIndex, IPear pear) {
      // A null pear is ignored, so the slot keeps whatever was written before.
      if (pear != null)
        SetItem(twigIndex, itemIndex, pear.Item, pear.Meta);
    }

    /// <summary>
    /// Set an entire twig at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="twig">Twig or null, in which case the current item will be nulled.</param>
    public virtual void SetTwig(int twigIndex, ITwig twig) {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">Items to set. All null items will be destructed. Can be null.</param>
    public virtual void SetArray(int twigIndex, System.Array items) {
      // Array overloads wrap the items in a twig and go through SetTwig, so they only work on
      // stencils that accept whole twigs.
      SetTwig(twigIndex, Garden.ITwigFromList(items, null, null));
    }

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">An array of items. Can be null.</param>
    /// <param name="metas">An array of meta data. Must be the same length as items. Can be null.</param>
    public virtual void SetArray(int twigIndex, System.Array items, MetaData[] metas) {
      SetTwig(twigIndex, Garden.ITwigFromList(items, metas, null));
    }

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">An array of items. Can be null, if nulls is given.</param>
    /// <param name="metas">An array of meta data. Must be the same length as items. Can be null.</param>
    /// <param name="nulls">A boolean array. If an item is null, then its corresponding boolean flag must be true. Can be null.</param>
    public virtual void SetArray(int twigIndex, System.Array items, MetaData[] metas, bool[] nulls) {
      SetTwig(twigIndex, Garden.ITwigFromList(items, metas, nulls));
    }

    /// <summary>
    /// Set a tree at a precise location in the current tree.
    /// </summary>
    /// <param name="pathIndex">Position within the paths property of a stencil, which indicates the writing location of this tree.</param>
    /// <param name="tree">Any type of tree</param>
    public virtual void SetTree(int pathIndex, ITree tree) {
      throw new Exception("This stencil is not set up to accept entire trees.");
    }

    /// <summary>
    /// Convert this stencil to a tree.
    /// </summary>
    public abstract ITree ToTree();
  }
}
