/*
 * Holds three parallel arrays of the same length: items, meta data and null flags, for item types
 * whose nulls are tracked in the flag array. The null count is supplied by the caller, while
 * MetaCount is counted from the meta array at construction. The indexer returns Pear<T>.Null for
 * flagged leaves and drops any meta data stored at that index, yet MetaAt still returns the stored
 * entry. Clearing the meta data, or a removal that drops the meta array, falls back to
 * TwigValueTypes over the same item and flag arrays.
 */
using System;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigValueTypesWithMeta : Twig<T>
    {
      public TwigValueTypesWithMeta(T[] items, MetaData[] metas, bool[] nulls, int nullCount)
      {
        _items = items;
        _metas = metas;
        _nulls = nulls;
        LeafCount = items.Length;
        NullCount = nullCount;
        ItemCount = LeafCount - NullCount;
        MetaCount = metas.MetaDataCount();
      }

      readonly T[] _items;
      readonly MetaData[] _metas;
      readonly Boolean[] _nulls;
      /// <summary>
      /// Cache for CommonMetaData, filled on the first read.
      /// </summary>
      MetaData _commonMeta;

      public override int LeafCount { get; }

      public override int NullCount { get; }

      public override int ItemCount { get; }

      public override int MetaCount { get; }

      public override MetaData CommonMetaData
      {
        get
        {
          // The ?? fallback caches MetaData.Empty when nothing is common, so the search is not
          // repeated on later reads.
          if (_commonMeta == null)
            lock (_items)
              _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;

          return _commonMeta;
        }
      }

      public override Twig<T> ClearMetaData()
      {
        return new TwigValueTypes(_items, _nulls, NullCount);
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        var metaDatas = _metas.Remove(name);
        // Reference equality with the old array means nothing with that name was removed.
        if (metaDatas == _metas) return this;
        if (metaDatas == null) return new TwigValueTypes(_items, _nulls, NullCount);
        return new TwigValueTypesWithMeta(_items, metaDatas, _nulls, NullCount);
      }

      public override Pear<T> this[int index]
      {
        get
        {
          // A flagged null leaf returns the shared null pear, so its meta entry is left out.
          return _nulls[index] ? Pear<T>.Null : new Pear<T>(_items[index], _metas[index]);
        }
      }

      public override T ItemAt(int index)
      {
        return _items[index];
      }

      public override MetaData MetaAt(int index)
      {
        return _metas[index];
      }

      public override Type TypeAt(int index)
      {
        return _nulls[index] ? null : _items[index].GetType();
      }

      public override Boolean NullAt(int index)
      {
        return _nulls[index];
      }

      public override Type TightConstraint { get { return Constraint; } }

      public override Twig<TQ> Cast<TQ>()
      {
        var arr = new TQ[_items.Length];
        for (int i = 0; i < _items.Length; i++)
          arr[i] = _nulls[i] ? default(TQ) : (TQ)(Object)_items[i];

        // The meta and flag arrays are both shared with the cast twig; only the item array is new.
        return Garden.TwigUnsafeInternal(arr, _metas, _nulls);
      }

      protected override T[] ToItemArrayInternal()
      {
        return _items;
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        return _metas;
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        return _nulls;
      }
    }
  }
}
