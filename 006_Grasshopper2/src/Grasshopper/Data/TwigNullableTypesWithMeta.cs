/*
 * Combines a nullable item array, in which null entries are the null leaves, with a parallel meta
 * array. The null and item counts come from the caller, while MetaCount is counted from the meta
 * array at construction. Pears are built from the item and meta entry at the same index. Clearing
 * the meta data, or a removal that drops the meta array, steps down to TwigNullableTypes, which
 * reuses the same item array and null count. The common meta data is computed on first request and
 * cached.
 */
using System;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigNullableTypesWithMeta : Twig<T>
    {
      public TwigNullableTypesWithMeta(T[] items, MetaData[] metas, int nullCount)
      {
        _items = items;
        _metas = metas;
        LeafCount = items.Length;
        NullCount = nullCount;
        ItemCount = LeafCount - NullCount;
        // Unlike the null count, MetaCount is derived here from the array rather than passed in.
        MetaCount = metas.MetaDataCount();
      }

      readonly T[] _items;
      readonly MetaData[] _metas;
      MetaData _commonMeta;

      public override int LeafCount { get; }

      public override int NullCount { get; }

      public override int ItemCount { get; }

      public override int MetaCount { get; }

      public override MetaData CommonMetaData
      {
        get
        {
          // Storing MetaData.Empty when FindCommonData yields null keeps the cache non-null, so
          // the search stops running once a result has been stored.
          if (_commonMeta == null)
            lock (_items)
              _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;

          return _commonMeta;
        }
      }

      public override Twig<T> ClearMetaData()
      {
        return new TwigNullableTypes(_items, NullCount);
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        var metaDatas = _metas.Remove(name);
        if (metaDatas == _metas) return this;
        // When Remove returns null the meta array is dropped and the meta-free shape is returned
        // over the same items.
        if (metaDatas == null) return new TwigNullableTypes(_items, NullCount);
        return new TwigNullableTypesWithMeta(_items, metaDatas, NullCount);
      }

      public override Pear<T> this[int index]
      {
        // The pear pairs the item with its meta entry even when the item itself is null.
        get { return new Pear<T>(_items[index], _metas[index]); }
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
        var item = _items[index];
        if (item == null) return null;

        return item.GetType();
      }

      public override Boolean NullAt(int index)
      {
        return _items[index] == null;
      }

      public override Type TightConstraint
      {
        get { return ArrayEx.MostDerivedTypeConstraint(_items); }
      }

      public override Twig<TQ> Cast<TQ>()
      {
        var arr = new TQ[_items.Length];
        for (int i = 0; i < _items.Length; i++)
          arr[i] = (TQ)(Object)_items[i];

        // The existing meta array is handed over unchanged, and the factory gets no null array,
        // only the items and the meta data.
        return Garden.TwigUnsafeInternal(arr, _metas, null);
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
        return null;
      }
    }
  }
}
