using System.Collections.Generic;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Keeps track a of set of volatile, non-component specific data in an element of a Grasshopper file "Definition".
  /// </summary>
  public sealed class FleetingCustomData
  {
    Dictionary<string, object> _dictionary;

    /// <summary>
    /// Copies only keys not already present and returns how many were added; existing values win.
    /// </summary>
    internal int Siphon(FleetingCustomData other)
    {
      // Locks other before this; two instances siphoning from each other at once could deadlock.
      lock (other)
      {
        if (other._dictionary == null)
          return 0;
        if (other._dictionary.Count == 0)
          return 0;

        lock (this)
        {
          if (_dictionary is null)
          {
            // Copies the other instance's dictionary rather than sharing it, so later Sets on
            // either stay separate.
            _dictionary = new Dictionary<string, object>(other._dictionary, other._dictionary.Comparer);
            return _dictionary.Count;
          }

          int count = 0;
          foreach (var kvp in other._dictionary)
          {
            if (!_dictionary.ContainsKey(kvp.Key))
            {
              count += 1;
              _dictionary.Add(kvp.Key, kvp.Value);
            }
          }

          return count;
        }
      }
    }

    /// <summary>
    /// Gets the total number of entries in the fleeting custom data set.
    /// </summary>
    public int Count
    {
      // Read without the lock, so the count may be stale while another thread writes.
      get { return _dictionary?.Count ?? 0; }
    }

    /// <summary>
    /// Set an entry for this document with a given name, or override it if one already exists.
    /// Creates a new generic entry in the dictionary.
    /// </summary>
    /// <param name="name">Name of the new dictionary key.</param>
    /// <param name="value">Value associated with the name.</param>
    public void Set(string name, object value)
    {
      lock (this)
      {
        if (_dictionary is null)
        {
          _dictionary = new Dictionary<string, object>();
        }

        // Remove then Add gives overwrite semantics; a null name throws ArgumentNullException.
        _dictionary.Remove(name);
        _dictionary.Add(name, value);
      }
    }

    /// <summary>
    /// Try to retrieve the first fleeting custom entry with a given name.
    /// If no such entry exists or the entry has a different <typeparamref name="T">type</typeparamref>,
    /// <paramref name="value"/> will be <c>null</c> and this method will return <c>false</c>.
    /// </summary>
    /// <param name="name">Name of a custom dictionary key.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool Get<T>(string name, out T value)
    {
      value = default;
      lock (this)
      {
        if (_dictionary == null)
          return false;
        if (!_dictionary.TryGetValue(name, out object found))
          return false;
        // A stored null never matches, so Get returns false for entries set to null.
        if (found is T typed)
        {
          value = typed;
          return true;
        }

        return false;
      }
    }
  }
}
