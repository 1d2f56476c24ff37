/*
 * Wraps a plain item array for twigs with no null leaves and no meta data. The array is kept as
 * given, not copied, and ToItemArrayInternal returns it directly, so the public ToItemArray
 * duplicates it before handing it out. Item, indexer and type lookups index the array and get
 * their bounds check from the runtime. MetaAt and NullAt never touch the array, so they call
 * ValidateIndex instead.
 */
using System;
using Grasshopper.Extensions;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigNoNulls : Twig<T>
    {
      public TwigNoNulls(T[] items)
      {
        _items = items;
        LeafCount = items.Length;
      }

      readonly T[] _items;

      public override int LeafCount { get; }

      public override int NullCount
      {
        get { return 0; }
      }

      public override int ItemCount
      {
        get { return LeafCount; }
      }

      public override int MetaCount
      {
        get { return 0; }
      }

      public override Meta.MetaData CommonMetaData
      {
        get { return null; }
      }

      public override Twig<T> ClearMetaData()
      {
        return this;
      }
      public override Twig<T> RemoveMetaData(Meta.MetaName name)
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

      public override Meta.MetaData MetaAt(int index)
      {
        ValidateIndex(index);
        return null;
      }

      public override Type TypeAt(int index)
      {
        // GetType is called on the stored item, so this relies on the no-nulls rule; a null entry
        // would raise NullReferenceException.
        return _items[index].GetType();
      }

      public override Boolean NullAt(int index)
      {
        ValidateIndex(index);
        return false;
      }

      public override Type TightConstraint
      {
        // The constraint is worked out from the items on every read, not cached.
        get { return ArrayEx.MostDerivedTypeConstraint(_items); }
      }

      public override Twig<TQ> Cast<TQ>()
      {
        // Each item is cast through object to TQ, so an incompatible TQ throws
        // InvalidCastException while the new array is being built.
        return new Twig<TQ>.TwigNoNulls(_items.Convert(k => (TQ)(Object)k));
      }

      protected override T[] ToItemArrayInternal()
      {
        return _items;
      }

      protected override Meta.MetaData[] ToMetaArrayInternal()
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
