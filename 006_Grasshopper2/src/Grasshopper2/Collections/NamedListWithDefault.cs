using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// Represents a named list of items where each item is associated with a string name. The list also contains a
  /// default unnamed item that is recorded if a name is not specified.
  /// </summary>
  /// <typeparam name="T">
  /// The type of objects stored in the list.
  /// </typeparam>
  public sealed class NamedListWithDefault<T>
  {
    private readonly SortedList<string, T> _list;

    public NamedListWithDefault(T unnamedDefault, StringComparison comparison)
    {
      Unnamed = unnamedDefault;
      // Keys are kept sorted using the given string comparison, which also decides whether two
      // names count as equal.
      _list = new SortedList<string, T>(4, new NameComparer(comparison));
    }

    /// <summary>
    /// Gets the total number of named items in the list.
    /// </summary>
    public int Count => _list.Count;

    /// <summary>
    /// Gets or sets the unnamed default item.
    /// </summary>
    public T Unnamed { get; set; }

    /// <summary>
    /// Provides access to the named members of this list as a dictionary of name-value pairs.
    /// </summary>
    public IDictionary<string, T> Named => _list;

    /// <summary>
    /// Gets or sets an object by its name. When an empty or null string is passed to this indexer, the default item is
    /// returned.
    /// </summary>
    public T this[string name]
    {
      // A null or empty name always means the unnamed item. Any other name that is missing throws
      // from SortedList.
      get => string.IsNullOrEmpty(name) ? Unnamed : _list[name];
      set
      {
        if (string.IsNullOrEmpty(name))
        {
          Unnamed = value;
        }
        else
        {
          // Remove-then-add behaves as an upsert.
          if (_list.ContainsKey(name))
            _list.Remove(name);

          _list.Add(name, value);
        }
      }
    }
    /// <summary>
    /// Gets a named value by its index. An index of zero refers to the unnamed value; all other values lie at
    /// one-integer offset (i.e. an index of one is the 0th keyed item).
    /// </summary>
    public (string, T) this[int index]
    {
      get
      {
        if (index == 0)
          return (string.Empty, Unnamed);

        // Index 0 is the unnamed item, so named items are shifted by one: index 1 returns the
        // first name in sorted order.
        index--;
        if (index < 0 || index >= _list.Count) throw new IndexOutOfRangeException();
        return (_list.Keys[index], _list.Values[index]);
      }
    }

    /// <summary>
    /// Gets a value-type result indicating if an object by a specified name exists.
    /// </summary>
    public bool TryGet(string name, out T value)
    {
      // The unnamed item always exists, so this branch always succeeds.
      if (string.IsNullOrEmpty(name))
      {
        value = Unnamed;
        return true;
      }

      return _list.TryGetValue(name, out value);
    }

    /// <summary>
    /// Attempts to remove a named object from the list. It is not legal to remove the unnamed object.
    /// </summary>
    public bool TryRemove(string name)
    {
      if (string.IsNullOrEmpty(name))
        return false;

      return _list.Remove(name);
    }

    /// <summary>
    /// Gets an enumerable list of all item names.
    /// </summary>
    public IEnumerable<string> Names => _list.Keys.ToArray();

    // ReSharper disable once InconsistentNaming
    private sealed class NameComparer : IComparer<string>
    {
      private readonly StringComparison _comparison;

      public NameComparer(StringComparison comparison)
      {
        _comparison = comparison;
      }

      int IComparer<string>.Compare(string a, string b)
      {
        return string.Compare(a, b, _comparison);
      }
    }
  }
}
