/*
 * Represents a twig with no leaves: every count is zero, no meta data is held, and every indexer
 * throws IndexOutOfRangeException whatever the index. The internal array getters return null, but
 * the base ToXxxArray methods test LeafCount first and return null or a zero-length array before
 * calling them. Twig<T>.Empty builds a new instance on each access, so two empty twigs are
 * different references.
 */
using System;
using Grasshopper.Data.Meta;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigEmpty : Twig<T>
    {
      public override int LeafCount
      {
        get { return 0; }
      }

      public override int NullCount
      {
        get { return 0; }
      }

      public override int ItemCount
      {
        get { return 0; }
      }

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

      public override Type TightConstraint { get { return Constraint; } }
      /// <summary>
      /// Casting just creates an empty twig of the target type.
      /// </summary>
      public override Twig<TQ> Cast<TQ>() { return new Twig<TQ>.TwigEmpty(); }

      public override Pear<T> this[int index]
      {
        // No index is valid here, so no bounds check is needed before throwing.
        get { throw new IndexOutOfRangeException(); }
      }

      public override T ItemAt(int index)
      {
        throw new IndexOutOfRangeException();
      }

      public override MetaData MetaAt(int index)
      {
        throw new IndexOutOfRangeException();
      }

      public override Type TypeAt(int index)
      {
        throw new IndexOutOfRangeException();
      }

      public override Boolean NullAt(int index)
      {
        throw new IndexOutOfRangeException();
      }

      protected override T[] ToItemArrayInternal()
      {
        return null;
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
