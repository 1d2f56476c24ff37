/*
 * Binds a pear to the site it occupies in a path. Leaf requires both. Leaf<T> accepts a null pear,
 * which stands for an empty leaf. Leaf<T> is immutable, so its replace and merge methods return
 * either this instance unchanged or a new leaf at the same site.
 */
using System;
using Grasshopper2.Data.Meta;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Path leaf without constraints
  /// </summary>
  public sealed class Leaf : ILeaf
  {
    public Leaf(IPear pear, Site site)
    {
      Pear = pear ?? throw new ArgumentNullException(nameof(pear));
      Site = site ?? throw new ArgumentNullException(nameof(site));
    }

    public Site Site { get; }
    public IPear Pear { get; }
  }

  public sealed class Leaf<T> : ILeaf
  {
    public Leaf(Pear<T> pear, Site site)
    {
      Pear = pear;
      Site = site ?? throw new ArgumentNullException(nameof(site));
    }

    public Site Site { get; }
    public Pear<T> Pear { get; }

    /// <summary>
    /// Exposes the typed pear through the interface; it is null when the leaf is empty.
    /// </summary>
    IPear ILeaf.Pear => Pear;

    public Leaf<T> ReplaceItem(T item)
    {
      // A null pear marks an empty leaf; a null item turns the result into an empty leaf, which
      // drops any metadata.
      bool pearNullOrEmpty = Pear == null;
      bool itemNullOrEmpty = item == null;

      if (pearNullOrEmpty && itemNullOrEmpty)
        return this;
      if(itemNullOrEmpty)
        return new Leaf<T>(null, Site);
      // Carries the existing metadata, if any, over to the new item.
      return new Leaf<T>(Pear<T>.Create(item, Grasshopper2.Data.Pear.TryMeta(Pear)), Site);
    }

    public Leaf<T> ReplaceMeta(MetaData data) => Pear == null
      ? this
      : new Leaf<T>(Pear<T>.Create(Pear.Item, data), Site);

    /// <summary>
    /// Empty leaves, and null or empty data, return this unchanged, so no new leaf is allocated.
    /// </summary>
    public Leaf<T> MergeMeta(MetaData data, MergeBehaviour mergeBehaviour) => Pear == null
      ? this
      : data == null || data.Count == 0
        ? this
        : new Leaf<T>(Grasshopper2.Data.Pear.MergeMetaData(Pear, data, mergeBehaviour), Site);
  }
}
