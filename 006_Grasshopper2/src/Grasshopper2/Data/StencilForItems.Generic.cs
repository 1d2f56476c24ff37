/*
 * Builds a tree one item at a time. The constructor allocates, per path, fixed-length arrays for
 * items, metadata and null flags, with every slot starting flagged as null. SetItem, SetPear and
 * SetNull then fill or clear single slots by twig and item index, while twig, array and sub-tree
 * writes throw. Once filling is done, ToTreeOfT or ToTree reads the three arrays.
 */
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data {
  /// <summary>
  /// A stencil for constructing trees of items.
  /// </summary>
  /// <typeparam name="T">Forced item type.</typeparam>
  internal sealed class StencilForItems<T> : Stencil<T> {
    /// <summary>
    /// All three arrays are indexed [twigIndex][itemIndex] and have the same shape, so a slot's
    /// item, metadata and null flag stay aligned.
    /// </summary>
    private readonly T[][] _items;
    private readonly bool[][] _nulls;
    private readonly MetaData[][] _metas;

    /// <summary>
    /// lengths[p] fixes the slot count of path p. For example, lengths {3, 0} give one three-slot
    /// twig and one empty twig.
    /// </summary>
    public StencilForItems(Paths paths, int[] lengths) : base(paths) {
      if (paths.Count != lengths.Length) {
        throw new ArgumentException("Path and length arrays must be of equal size.");
      }

      _items = new T[_paths.Count][];
      _metas = new MetaData[_paths.Count][];
      _nulls = new bool[_paths.Count][];
      for (int p = 0; p < _items.Length; p++) {
        _items[p] = new T[lengths[p]];
        _metas[p] = new MetaData[lengths[p]];
        _nulls[p] = ArrayEx.Create(true, lengths[p]);
      }
    }

    public override Access StencilAccess => Access.Item;

    /// <summary>
    /// Sets a single item in this tree.
    /// </summary>
    public override void SetItem(int twigIndex, int itemIndex, T item) {
      SetItem(twigIndex, itemIndex, item, null);
    }

    /// <summary>
    /// Sets a single item in this tree.
    /// </summary>
    public override void SetItem(int twigIndex, int itemIndex, T item, MetaData meta) {
      // Without new metadata, the slot keeps its old metadata. When both exist, they are combined
      // with MergeBehaviour.Keep instead of one replacing the other.
      MetaData oldMeta = _metas[twigIndex][itemIndex];
      if (meta == null) {
        meta = oldMeta;
      } else if (oldMeta != null) {
        meta = meta.Merge(oldMeta, MergeBehaviour.Keep);
      }

      _items[twigIndex][itemIndex] = item;
      _metas[twigIndex][itemIndex] = meta;
      // Only a null reference flags the slot as null, so a value-type item never does.
      _nulls[twigIndex][itemIndex] = item is null;
    }

    /// <summary>
    /// Sets a single item in this tree.
    /// </summary>
    public override void SetPear(int twigIndex, int itemIndex, Pear<T> pear) {
      // A null pear clears the slot completely, metadata included.
      if (pear == null) {
        _nulls[twigIndex][itemIndex] = true;
        _items[twigIndex][itemIndex] = default;
        _metas[twigIndex][itemIndex] = null;
        return;
      }

      // The metadata is resolved against the slot here, then resolved again inside SetItem.
      MetaData meta = pear.Meta;
      MetaData oldMeta = _metas[twigIndex][itemIndex];
      if (meta == null) {
        meta = oldMeta;
      } else if (oldMeta != null) {
        meta = meta.Merge(oldMeta, MergeBehaviour.Keep);
      }

      SetItem(twigIndex, itemIndex, pear.Item, meta);
    }

    public override void SetNull(int twigIndex, int itemIndex) {
      _nulls[twigIndex][itemIndex] = true;
      _items[twigIndex][itemIndex] = default;
      _metas[twigIndex][itemIndex] = null;
    }

    public override void SetTwig(int twigIndex, Twig<T> twig) {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items) {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items, MetaData[] metas) {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls) {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetTree(int pathIndex, ITree tree) {
      throw new Exception("This stencil is not set up to accept entire sub-trees.");
    }

    public override ITree ToTree() {
      // When T is object, each twig is built untyped and the twigs are joined under a copy of the
      // paths. Any other T goes through the base class, which returns ToTreeOfT.
      if (typeof(T) == typeof(object)) {
        ITwig[] itws = new ITwig[_items.Length];
        for (int i = 0; i < _items.Length; i++) {
          ITwig itw = Garden.ITwigFromList(_items[i], _metas?[i], _nulls?[i]);
          itws[i] = itw;
        }

        Paths paths = null;
        if (_paths != null) {
          paths = new Paths(_paths);
        } else {
          paths = Paths.CreateConsecutive(itws.Length, Path.Zero, 0);
        }

        return Garden.ITreeFromITwigs(paths, itws);
      } else {
        return base.ToTree();
      }
    }

    /// <summary>
    /// Unwritten slots keep their null flag in the resulting tree.
    /// </summary>
    public override Tree<T> ToTreeOfT() {
      return Garden.TreeFromArrays(_paths, _items, _metas, _nulls);
    }
  }
}
