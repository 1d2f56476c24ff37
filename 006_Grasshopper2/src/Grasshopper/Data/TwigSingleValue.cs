/*
 * Represents a twig of exactly one leaf by holding a single pear, which may be empty to stand for
 * one null. The counts are derived from that pear on every call. Each accessor checks that the
 * index is 0 before returning the pear or one of its parts. Unlike the array-backed shapes, the
 * internal array getters never return null: each call builds fresh one-element arrays, so base
 * methods that read these arrays always get a usable array.
 */
using System;
using Grasshopper.Data.Meta;

namespace Grasshopper.Data
{
  partial class Twig<T>
  {
    internal sealed class TwigSingleValue : Twig<T>
    {
      public TwigSingleValue(Pear<T> pear)
      {
        _pear = pear;
      }

      readonly Pear<T> _pear;

      public override int LeafCount
      {
        get { return 1; }
      }

      public override int NullCount
      {
        get { return _pear.IsEmpty ? 1 : 0; }
      }

      public override int ItemCount
      {
        get { return _pear.IsEmpty ? 0 : 1; }
      }

      public override int MetaCount
      {
        get { return (_pear.Meta == null) ? 0 : 1; }
      }

      public override MetaData CommonMetaData
      {
        get { return _pear.Meta; }
      }

      public override Twig<T> ClearMetaData()
      {
        // A pear whose meta data is null or empty is left alone, and this same instance is
        // returned.
        if (_pear.Meta.IsNullOrEmpty()) return this;
        return new TwigSingleValue(_pear.WithMeta(null));
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        if (!_pear.Meta.IsNullOrEmpty())
        {
          var m1 = _pear.Meta.Remove(name);
          // A new twig is needed only if the meta data was dropped or its entry count shrank; an
          // unchanged count means the name was not present.
          if (m1 == null || m1.Count != _pear.Meta.Count)
            return new TwigSingleValue(_pear.WithMeta(m1));
        }

        return this;
      }

      public override Pear<T> this[int index]
      {
        get
        {
          ValidateIndex(index);
          return _pear;
        }
      }

      public override T ItemAt(int index)
      {
        ValidateIndex(index);
        return _pear.Item;
      }

      public override MetaData MetaAt(int index)
      {
        ValidateIndex(index);
        return _pear.Meta;
      }

      public override Type TypeAt(int index)
      {
        ValidateIndex(index);
        return _pear.Type;
      }

      public override Boolean NullAt(int index)
      {
        ValidateIndex(index);
        return _pear.IsEmpty;
      }

      public override Type TightConstraint
      {
        // An empty pear has no type of its own, so the static constraint T is reported.
        get { return _pear.IsEmpty ? Constraint : _pear.Type; }
      }

      public override Twig<TQ> Cast<TQ>()
      {
        // The pear's meta data carries over unchanged to the cast pear.
        return new Twig<TQ>.TwigSingleValue(new Pear<TQ>((TQ)(Object)_pear.Item, _pear.Meta));
      }

      protected override T[] ToItemArrayInternal()
      {
        // An empty pear yields a one-element array holding default(T) rather than reading the
        // pear's item.
        if (_pear.IsEmpty) return new T[1];
        var arr = new T[1];
        arr[0] = _pear.Item;
        return arr;
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        // For an empty pear the meta slot is left null without reading the pear's meta data.
        if (_pear.IsEmpty) return new MetaData[1];
        var arr = new MetaData[1];
        arr[0] = _pear.Meta;
        return arr;
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        // The single flag is true for an empty pear and false otherwise.
        return _pear.IsEmpty ? new[] { true } : new Boolean[1];
      }
    }
  }
}
