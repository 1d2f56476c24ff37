/*
 * Stores items together with a parallel Boolean array that marks which leaves are null, for
 * element types whose slots cannot hold null themselves, such as structs; there is no meta data. A
 * true flag makes the indexer return Pear<T>.Null and TypeAt return null, whatever the item slot
 * holds. Both arrays and the null count supplied by the caller are kept as given. Cast passes the
 * same flag array to the factory along with newly converted items.
 */
using System;
using Grasshopper.Data.Meta;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigValueTypes : Twig<T>
    {
      public TwigValueTypes(T[] items, Boolean[] nulls, int nullCount)
      {
        _items = items;
        _nulls = nulls;
        LeafCount = items.Length;
        NullCount = nullCount;
        // ItemCount follows from the supplied null count; for example, 6 leaves with 1 flagged
        // null give 5.
        ItemCount = LeafCount - NullCount;
      }

      readonly T[] _items;
      readonly Boolean[] _nulls;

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
        get
        {
          return _nulls[index] ? Pear<T>.Null : new Pear<T>(_items[index]);
        }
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
        return _nulls[index] ? null : _items[index].GetType();
      }

      public override Boolean NullAt(int index)
      {
        return _nulls[index];
      }

      public override Type TightConstraint { get { return Constraint; } }

      public override Twig<TQ> Cast<TQ>()
      {
        var result = new TQ[_items.Length];
        for (int i = 0; i < _items.Length; i++)
          result[i] = _nulls[i] ? default(TQ) : (TQ)(Object)_items[i];

        return Garden.TwigUnsafeInternal(result, null, _nulls);
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        return null;
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        // The flag array itself is returned; ToNullArray duplicates it before exposing it.
        return _nulls;
      }

      protected override T[] ToItemArrayInternal()
      {
        return _items;
      }
    }
  }
}
