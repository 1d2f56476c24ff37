using System;

namespace Grasshopper2.Data {
  /// <summary>
  /// Identifies a single item location within a tree by path and item index.
  /// </summary>
  public sealed class Site : IComparable<Site>, IEquatable<Site> {
    /// <summary>
    /// Create a new site.
    /// </summary>
    /// <param name="path">Path of the twig, may not be null.</param>
    /// <param name="item">Zero based item index.</param>
    public Site(Path path, int item) {
      // A negative index is rejected before the path is checked, so a call with both a null path
      // and a negative index throws the index error.
      if (item < 0) {
        throw new IndexOutOfRangeException("index must be zero or positive");
      }

      Path = path ?? throw new ArgumentNullException(nameof(path));
      Item = item;
    }

    public static bool operator ==(Site a, Site b) {
      // Two null sites are equal; a null site never equals a non-null one, so the member access
      // below never sees null.
      if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
      if (ReferenceEquals(a, null)) return false;
      if (ReferenceEquals(b, null)) return false;
      if (a.Item != b.Item) return false;
      // Items are compared first because an int comparison is cheaper than a path comparison.
      return a.Path == b.Path;
    }

    public static bool operator !=(Site a, Site b) {
      return !(a == b);
    }

    /// <summary>
    /// Gets the twig path.
    /// </summary>
    public Path Path { get; }
    /// <summary>
    /// Gets the item index.
    /// </summary>
    public int Item { get; }

    public int CompareTo(Site other) {
      if (ReferenceEquals(other, null)) {
        throw new ArgumentNullException(nameof(other));
      }

      // Sites sort by path first and item second, so all items of one twig are contiguous and in
      // index order.
      int rc = Path.CompareTo(other.Path);
      if (rc != 0) return rc;

      return Item.CompareTo(other.Item);
    }

    public bool Equals(Site other) {
      if (ReferenceEquals(other, null)) return false;
      if (Item != other.Item) return false;
      return Path.Equals(other.Path);
    }

    public override bool Equals(object obj) {
      Site other = obj as Site;
      return !ReferenceEquals(other, null) && Equals(other);
    }

    public override string ToString() {
      return string.Format("{0}[{1}]", Path, Item);
    }

    public override int GetHashCode() {
      // This hash agrees with Equals because both use only Path and Item.
      return Path.GetHashCode() ^ Item.GetHashCode();
    }
  }
}
