/*
 * Untyped item stencil. The constructor sizes object, metadata and null-flag arrays per path,
 * SetItem fills one slot at a time, and ToTree passes the arrays to Garden.ITreeFromArrays.
 */
using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;

namespace Grasshopper2.Data {
  /// <summary>
  /// A stencil for constructing trees of items.
  /// </summary>
  internal sealed class StencilForItems : Stencil {
    private readonly object[][] _items;
    private readonly bool[][] _nulls;
    private readonly MetaData[][] _metas;

    public StencilForItems(Paths paths, int[] lengths) : base(paths) {
      if (paths.Count != lengths.Length) {
        throw new ArgumentException("Path and length arrays must be of equal size.");
      }

      _items = new object[_paths.Count][];
      _metas = new MetaData[_paths.Count][];
      _nulls = new bool[_paths.Count][];
      for (int p = 0; p < _items.Length; p++) {
        _items[p] = new object[lengths[p]];
        _metas[p] = new MetaData[lengths[p]];
        _nulls[p] = ArrayEx.Create(true, lengths[p]);
      }
    }

    public override Access StencilAccess => Access.Item;

    /// <summary>
    /// Sets a single item in this tree.
    /// </summary>
    public override void SetItem(int twigIndex, int itemIndex, object item, MetaData meta) {
      // A null item changes nothing, so an earlier value and its metadata survive. A slot never
      // written stays flagged as null.
      if (item == null) {
        return;
      }

      // Missing metadata keeps the slot's old value. Otherwise, the new and old metadata are
      // merged with MergeBehaviour.Keep.
      MetaData oldMeta = _metas[twigIndex][itemIndex];
      if (meta == null) {
        meta = oldMeta;
      } else if (oldMeta != null) {
        meta = meta.Merge(oldMeta, MergeBehaviour.Keep);
      }

      _items[twigIndex][itemIndex] = item;
      _metas[twigIndex][itemIndex] = meta;
      _nulls[twigIndex][itemIndex] = false;
    }

    /// <summary>
    /// Converts the stencil to a tree.
    /// </summary>
    public override ITree ToTree() {
      return Garden.ITreeFromArrays(_paths, _items, _metas, _nulls);
    }
  }
}
