/*
 * Pairs an item wrapper (a pear) with the site it lives at, as an untyped Leaf and a generic
 * Leaf<T>. Leaf<T> is immutable: its Replace and Merge methods return either the same instance
 * when nothing would change, or a new leaf at the same Site built from a new Pear<T>.
 */
using System;

  namespace Grasshopper.Data {
    public sealed class Leaf : ILeaf {
      public Leaf(IPear pear, Site site) {
        Pear = pear ?? throw new ArgumentNullException("pear");
        Site = site ?? throw new ArgumentNullException("site");
      }

      public Site Site { get; }
      public IPear Pear { get; }
    }

    public sealed class Leaf<T> : ILeaf {
      public Leaf(Pear<T> pear, Site site) {
        this.Pear = pear;
        this.Site = site ?? throw new ArgumentNullException("site");
      }

      public Site Site { get; }
      public Pear<T> Pear { get; }
      /// <summary>
      /// Explicit implementation exposes the typed pear through the untyped ILeaf interface.
      /// </summary>
      IPear ILeaf.Pear {
        get {
          return Pear;
        }
      }

      /// <summary>
      /// A null item yields Pear&lt;T&gt;.Null, and a non-null item keeps the current pear's Meta.
      /// </summary>
      public Leaf<T> ReplaceItem(T item) {
        var poitemempty = Pear.IsEmpty;
        var noitem = item == null;

        if (poitemempty && noitem) {
          return this;
        }

        if (noitem) {
          return new Leaf<T>(Pear<T>.Null, Site);
        }

        return new Leaf<T>(new Pear<T>(item, Pear.Meta), Site);
      }

      /// <summary>
      /// An empty pear stays as is; otherwise the item is kept and its metadata is replaced
      /// outright, not merged.
      /// </summary>
      public Leaf<T> ReplaceMeta(Meta.MetaData data) {
        if (Pear.IsEmpty) {
          return this;
        }

        return new Leaf<T>(new Pear<T>(Pear.Item, data), Site);
      }

      /// <summary>
      /// Returns this when there is no item to attach data to or nothing to merge; otherwise
      /// Pear.MergeMetaData applies the merge rule.
      /// </summary>
      public Leaf<T> MergeMeta(Meta.MetaData data, Meta.MergeBehaviour mergeBehaviour) {
        if (Pear.IsEmpty) {
          return this;
        }

        if (data == null || data.IsEmpty) {
          return this;
        }

        return new Leaf<T>(Pear.MergeMetaData(data, mergeBehaviour), Site);
      }
    }
  }
