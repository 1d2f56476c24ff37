using System.Collections.Generic;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Simple collection of <see cref="MetaData" /> objects with little to no functionality. Of particular
  /// note is that trying to add a <see cref="MetaData" /> object to this collection will fail
  /// if an equivalent object is already in the collection.
  /// </summary>
  public sealed class MetaDataList
  {
    private readonly List<MetaData> _list;
    private readonly HashSet<int> _hash;

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaDataList" /> class.
    /// </summary>
    public MetaDataList()
    {
      _list = new List<MetaData>();
      _hash = new HashSet<int>();
    }

    /// <summary>
    /// Gets the number of elements in this collection.
    /// </summary>
    public int Count { get { return _list.Count; } }

    /// <summary>
    /// Gets the <see cref="MetaData" /> object at a specific location.
    /// </summary>
    /// <param name="index">Index of the object to return.</param>
    /// <returns>An object.</returns>
    public MetaData this[int index] { get { return _list[index]; } }

    /// <summary>
    /// Search for an equivalent meta data item in this collection.
    /// </summary>
    /// <param name="meta">Meta data to search for.</param>
    /// <returns>Index of the search item, or -1 if it was not found.</returns>
    public int IndexOf(MetaData meta)
    {
      // The hash set is only a fast negative filter: a hash hit can still be a collision, so the
      // list scan below decides. A null meta would throw on GetHashCode here before the null check
      // runs.
      if (!_hash.Contains(meta.GetHashCode()))
        return -1;
      if (meta.IsNullOrEmpty())
        return -1;

      // Scanning from the back finds the most recently added match first; since Add keeps items
      // unique, at most one equal item exists anyway.
      for (int i = _list.Count - 1; i >= 0; i--)
        if (MetaData.Equals(meta, _list[i]))
          return i;

      return -1;
    }

    /// <summary>
    /// Returns all elements in this collection as an array.
    /// </summary>
    /// <returns>An array of <see cref="MetaData" /> elements.</returns>
    public MetaData[] ToArray() { return _list.ToArray(); }

    /// <summary>
    /// Try to add a new <see cref="MetaData" /> item. If an equivalent item
    /// already exists, this addition will fail.
    /// </summary>
    /// <param name="meta">Meta data to add.</param>
    /// <returns>Index of the meta <i>after it has been added</i>. If the addition fails, the index
    /// of the pre-existing meta is returned. Null or empty meta is not added and -1 is returned.</returns>
    public int Add(MetaData meta)
    {
      if (meta.IsNullOrEmpty())
        return -1;

      // Duplicates are rejected by returning the existing index, so callers always get a usable
      // index back for any non-empty meta.
      int index = IndexOf(meta);
      if (index >= 0)
        return index;

      _list.Add(meta);
      // Both collections must stay in step: every listed item has its hash recorded, which is what
      // lets IndexOf return -1 early on a hash miss.
      _hash.Add(meta.GetHashCode());
      return _list.Count - 1;
    }
  }
}
