/*
 * Wraps a single item of a given type, together with optional metadata, in an immutable Pear<T>.
 * The non-generic IPear view exposes the item, its runtime type and its metadata without the type
 * parameter. The Create factories return null instead of wrapping a null reference, and the
 * Iterate helpers keep null positions in a sequence as null entries. The static Pear class adds
 * null-tolerant extension methods to read metadata, format a pear, cast it to another type, and
 * produce new pears with the item or metadata replaced or merged. None of these change the
 * original pear.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data
{
  /// <summary>
  /// A set of minimal data capabilities which also serves as a gateway
  /// to dynamic type handling.
  /// </summary>
  public interface IPear
  {
    Type Type { get; }
    object Item { get; }
    MetaData Meta { get; }
  }

  /// <summary>
  /// Represents a single, immutable datum.
  /// Creation returns null if the item is null.
  /// </summary>
  public sealed class Pear<T> : IPear
  {
    /// <summary>
    /// Computed once per closed generic type; the null check in DetermineNullness only applies to
    /// types whose flavour is not Struct.
    /// </summary>
    private static readonly TypeFlavour _flavour = TypeUtility.DetermineFlavour<T>();

    public static Pear<T> Create(T item)
    {
      if (DetermineNullness(item)) { return null; }
      return new Pear<T>(item, null);
    }

    public static Pear<T> Create(T item, MetaData meta)
    {
      if (DetermineNullness(item)) { return null; }

      return new Pear<T>(item, meta);
    }

    private static bool DetermineNullness(T value)
    {
      if(_flavour != TypeFlavour.Struct)
      {
        return value is null;
      }

      return false;

    }

    internal Pear(T item, MetaData meta)
    {
      Item = item;
      Meta = meta;
      // Type is the item's runtime type, which can be more derived than T. For example, T=object
      // holding a string records string.
      Type = item.GetType();
    }

    public static IEnumerable<Pear<T>> Iterate(IEnumerable<T> items)
    {
      // A null sequence yields nothing, while null items yield null entries, so output positions
      // stay aligned with input positions.
      if (items is null)
      {
        yield break;
      }

      foreach (var i in items)
      {
        if (i is null)
        {
          yield return null;
        }
        else
        {
          yield return Pear<T>.Create(i);
        }
      }
    }

    public static IEnumerable<Pear<T>> Iterate(IEnumerable<T> items, IEnumerable<MetaData> metaData)
    {
      using var itemEnumerator = items.GetEnumerator();
      using var metaEnumerator = metaData.GetEnumerator();

      // Items drive the loop. Running out of metadata first throws, and any metadata left after
      // the last item is ignored.
      while (itemEnumerator.MoveNext())
      {
        if (!metaEnumerator.MoveNext())
        {
          throw new ArgumentException("Meta data must contain the same number of values as the item collection.");
        }

        var item = itemEnumerator.Current;
        var meta = metaEnumerator.Current;

        if (item is null)
        {
          yield return null;
        }
        else
        {
          yield return Create(item, meta);
        }
      }
    }

    object IPear.Item => Item;

    public Type Type { get; }
    public T Item { get; }
    public MetaData Meta { get; }

    public override string ToString()
    {
      // The default text is the type name followed by the item's own text. A type assistant
      // registered for the runtime type replaces both with its own description. A metadata count
      // is appended when metadata exists.
      var type = Naming.Format(this.Type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper) + ": ";
      var prim = this.Item.ToString()!;

      var assistant = TypeAssistantServer.FindByType(this.Type);
      if (assistant is not null)
      {
        type = string.Empty;
        prim = assistant.DescribePrimary(this)!;
      }

      string meta = this.Meta is null ? string.Empty : $" + meta[{this.Meta.Count}]";

      return type + prim + meta;
    }
  }

  public static class Pear
  {
    public static bool HasMeta(this IPear pear)
    {
      if (pear is null)
        return false;

      // A pear whose metadata is null or empty counts as having none.
      return !pear.Meta.IsNullOrEmpty();
    }

    public static MetaData TryMeta(this IPear pear)
    {
      return pear?.Meta;
    }

    public static bool TryMeta<T>(this IPear pear, MetaName name, out T value)
    {
      // A null pear or empty metadata returns false with a default value, without reaching the
      // metadata lookup.
      var meta = pear.TryMeta();
      if (meta.IsNullOrEmpty())
      {
        value = default!;
        return false;
      }

      return meta.TryGet<T>(name, out value);
    }

    public static Pear<TQ> ToType<TQ>(this IPear pear)
    {
      if (pear is null)
      {
        return null;
      }

      // Succeeds only if the item already is a TQ; there is no conversion, and the metadata is
      // carried over.
      if (pear.Item is TQ value)
      {
        return Pear<TQ>.Create(value, pear.Meta);
      }

      return null;
    }

    public static string ToStringSafe(this IPear pear)
    {
      if (pear is null)
      {
        return "null";
      }

      return pear.ToString()!;
    }

    public static string ToStringSafe<T>(this Pear<T> pear)
    {
      if (pear is null)
      {
        // The generic overload names the expected type in the null text, which the non-generic one
        // cannot do.
        return "null " + Types.Naming.Format<T>(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      }

      return pear.ToString()!;
    }

    public static string Format(this IPear pear)
    {
      if (pear is null)
      {
        return "∅";
      }

      return pear.ToString()!;
    }

    public static string Format<T>(this Pear<T> pear)
    {
      if (pear is null)
      {
        return "∅";
      }

      return pear.ToString()!;
    }

    public static IPear WithItem(this IPear pear, object item)
    {
      // A null item gives a null pear rather than a wrapper; the existing metadata, if any, is
      // carried to the new pear.
      if (item is null) { return null; }

      return Garden.IPear(item, pear?.Meta);
    }

    public static Pear<T> WithItem<T>(this Pear<T> pear, T item)
    {
      return Pear<T>.Create(item, pear?.Meta);
    }

    public static IPear WithMeta(this IPear pear, MetaData meta)
    {
      return Garden.IPear(pear?.Item, meta);
    }

    public static Pear<T> WithMeta<T>(this Pear<T> pear, MetaData meta)
    {
      if (pear is null)
        return pear;

      return Pear<T>.Create(pear.Item, meta);
    }

    public static IPear MergeMetaData(this IPear pear, MetaData meta, MergeBehaviour mergeBehaviour)
    {
      // Nothing to merge returns the original instance. When the pear has no metadata of its own,
      // the new metadata is attached as is. Otherwise the two are merged by the given behaviour.
      if (pear is null || meta.IsNullOrEmpty())
        return pear;

      if (pear.Meta.IsNullOrEmpty())
        return Garden.IPear(pear.Item, meta);

      return Garden.IPear(pear.Item, pear.Meta.Merge(meta, mergeBehaviour));
    }

    public static Pear<T> MergeMetaData<T>(this Pear<T> pear, MetaData meta, MergeBehaviour mergeBehaviour)
    {
      if (pear is null || meta.IsNullOrEmpty())
        return pear;

      if (pear.Meta.IsNullOrEmpty())
        return Pear<T>.Create(pear.Item, meta);

      return Pear<T>.Create(pear.Item, pear.Meta.Merge(meta, mergeBehaviour));
    }
  }
}
