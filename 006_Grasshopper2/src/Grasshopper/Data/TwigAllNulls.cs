/*
 * Represents a twig of a given length in which every leaf is null, storing only the count and no
 * arrays. Every accessor checks the index against LeafCount and then returns the null form:
 * Pear<T>.Null, default(T), null meta data, a null type, or true. All three internal array getters
 * return null. Base methods such as Insert, RemoveAt, Convert and Shrink produce this type
 * directly when NullCount equals LeafCount.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using System;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigAllNulls : Twig<T>
    {
      public TwigAllNulls(int count)
      {
        // A count of zero is accepted, giving a twig whose LeafCount and NullCount are both 0.
        if (count < 0) throw new ArgumentException("Count may not be negative.");
        LeafCount = count;
      }

      public override int LeafCount { get; }

      public override int NullCount
      {
        get { return LeafCount; }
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
      /// There are no values to convert, so only the count carries over to the target type.
      /// </summary>
      public override Twig<TQ> Cast<TQ>() { return new Twig<TQ>.TwigAllNulls(LeafCount); }

      public override Pear<T> this[int index]
      {
        get
        {
          ValidateIndex(index);
          return Pear<T>.Null;
        }
      }

      public override T ItemAt(int index)
      {
        ValidateIndex(index);
        return default(T);
      }

      public override MetaData MetaAt(int index)
      {
        ValidateIndex(index);
        return null;
      }

      public override Type TypeAt(int index)
      {
        ValidateIndex(index);
        return null;
      }

      public override Boolean NullAt(int index)
      {
        ValidateIndex(index);
        return true;
      }

      /// <summary>
      /// With ItemCount at 0, ToItemArray(Always) then returns a fresh array of default(T) without
      /// calling ItemAt.
      /// </summary>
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
