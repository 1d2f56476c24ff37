/*
 * Stores an item array for element types that can hold null, where a null entry marks a null leaf,
 * so no separate null array is kept and there is no meta data. The caller supplies the null count
 * and ItemCount is derived from it; for example, 5 items with 2 nulls give an ItemCount of 3.
 * NullAt and TypeAt test the stored entry directly. Cast rebuilds through
 * Garden.TwigUnsafeInternal, so the factory chooses the resulting shape.
 */
using System;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigNullableTypes : Twig<T>
    {
      public TwigNullableTypes(T[] items, int nullCount)
      {
        _items = items;
        LeafCount = items.Length;
        // The count is taken as given, not recounted from the array, so it has to match the number
        // of null entries.
        NullCount = nullCount;
        ItemCount = LeafCount - NullCount;
      }

      readonly T[] _items;

      public override int LeafCount { get; }

      public override int NullCount { get; }

      public override int ItemCount { get; }

      public override int MetaCount
      {
        get { return 0; }
      }

      public override MetaData CommonMetaData
      {
        get { return null; }
      }

      public override Twig<T> ClearMetaData()
      {
        return this;
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        return this;
      }

      public override Pear<T> this[int index]
      {
        get { return new Pear<T>(_items[index]); }
      }

      public override T ItemAt(int index)
      {
        return _items[index];
      }

      public override MetaData MetaAt(int index)
      {
        ValidateIndex(index);
        return null;
      }

      public override Type TypeAt(int index)
      {
        var item = _items[index];
        // A null leaf has no runtime type, so null is returned instead of calling GetType.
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
        // Entries are cast through object to TQ one by one, and the new array goes to the factory
        // with no meta or null arrays.
        var arr = new TQ[_items.Length];
        for (int i = 0; i < _items.Length; i++)
          arr[i] = (TQ)(Object)_items[i];

        return Garden.TwigUnsafeInternal(arr,  null, null);
      }

      protected override T[] ToItemArrayInternal()
      {
        return _items;
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        return null;
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        return null;
      }
    }
  }
}
