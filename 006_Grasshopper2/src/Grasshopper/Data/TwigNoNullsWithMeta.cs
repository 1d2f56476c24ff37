/*
 * Holds a non-null item array with a parallel meta array of the same length, whose entries may be
 * null. MetaCount is counted once at construction, and the common meta data is worked out on first
 * request and then cached. Removing meta data returns this same instance when nothing changes.
 * Clearing the meta data, or a removal that drops the whole meta array, falls back to TwigNoNulls
 * over the same item array.
 */
using System;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigNoNullsWithMeta : Twig<T>
    {
      public TwigNoNullsWithMeta(T[] items, MetaData[] metas)
      {
        _items = items;
        _metas = metas;
        LeafCount = items.Length;
        MetaCount = metas.MetaDataCount();
      }

      readonly T[] _items;
      readonly MetaData[] _metas;
      /// <summary>
      /// Cache for CommonMetaData; it stays null until the first read fills it.
      /// </summary>
      MetaData _commonMeta;

      public override int LeafCount { get; }

      public override int NullCount
      {
        get { return 0; }
      }

      public override int ItemCount
      {
        get { return LeafCount; }
      }

      public override int MetaCount { get; }

      public override MetaData CommonMetaData
      {
        get
        {
          // The ?? fallback stores MetaData.Empty when nothing is common, so the field becomes
          // non-null and later reads skip FindCommonData.
          if (_commonMeta == null)
            lock (_items)
              _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;

          return _commonMeta;
        }
      }

      public override Twig<T> ClearMetaData()
      {
        return new TwigNoNulls(_items);
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        var metaDatas = _metas.Remove(name);
        // Reference equality means Remove stripped nothing, so the existing twig is reused.
        if (metaDatas == _metas) return this;
        // When Remove returns null the meta array is dropped and the meta-free shape is built over
        // the same items.
        if (metaDatas == null) return new TwigNoNulls(_items);
        return new TwigNoNullsWithMeta(_items, metaDatas);
      }

      public override Pear<T> this[int index]
      {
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
        return _items[index].GetType();
      }

      public override Boolean NullAt(int index)
      {
        ValidateIndex(index);
        return false;
      }

      public override Type TightConstraint
      {
        get { return ArrayEx.MostDerivedTypeConstraint(_items); }
      }

      public override Twig<TQ> Cast<TQ>()
      {
        // Items are converted into a new array, while the meta array is passed to the new twig as
        // it is.
        return new Twig<TQ>.TwigNoNullsWithMeta(_items.Convert(k => (TQ)(Object)k), _metas);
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
