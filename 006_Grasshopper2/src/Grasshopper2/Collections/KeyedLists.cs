using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// Represents a dictionary where each key is connected to a list of items.
  /// </summary>
  /// <typeparam name="TKey">
  /// The Type of the key to access items in the dictionary.
  /// </typeparam>
  /// <typeparam name="T">
  /// The type of the items in each list.
  /// </typeparam>
  public sealed class KeyedLists<TKey, T>
  {
    private readonly Dictionary<TKey, List<T>> _dictionary;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyedLists{TKey, T}"/> class that is empty. 
    /// </summary>
    public KeyedLists()
    {
      _dictionary = new Dictionary<TKey, List<T>>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyedLists{TKey, T}"/> class that is empty using a comparer for keys. 
    /// </summary>
    public KeyedLists(IEqualityComparer<TKey> comparer)
    {
      _dictionary = new Dictionary<TKey, List<T>>(comparer);
    }

    /// <summary>
    /// Gets the total number of keys in the dictionary.
    /// </summary>
    public int KeyCount => _dictionary.Count;
    /// <summary>
    /// Gets the total number of items stored in all lists.
    /// </summary>
    public int DataCount
    {
      get
      {
        var count = 0;
        foreach (var list in _dictionary.Values)
          count += list.Count;

        return count;
      }
    }

    /// <summary>
    /// Gets the list with a given key from the dictionary.
    /// </summary>
    public List<T> this[TKey key] => _dictionary[key];

    /// <summary>
    /// Gets an item at a given index within the specified key's list.
    /// </summary>
    public T this[TKey key, int index] => _dictionary[key][index];

    /// <summary>
    /// Determines whether the dictionary contains the specified key.
    /// </summary>
    public bool ContainsKey(TKey key)
    {
      return _dictionary.ContainsKey(key);
    }
    /// <summary>
    /// Determines whether the list at the given key contains an item at the specified index.
    /// </summary>
    public bool ContainsItem(TKey key, int index)
    {
      if (index < 0)
        return false;

      if (!_dictionary.TryGetValue(key, out var list))
        return false;

      // ReSharper disable once ConvertIfStatementToReturnStatement
      if (index >= list.Count)
        return false;

      return true;
    }

    // Save time by only writing a single dictionary lookup.
    private List<T> SafeList(TKey key)
    {
      // Gets the list for a key, creating and storing an empty one when the key is absent.
      // Mutators therefore never throw on an unknown key, but RemoveAt and RemoveRange on an
      // unknown key leave an empty list behind.
      if (_dictionary.TryGetValue(key, out var list)) return list;

      list = new List<T>();
      _dictionary.Add(key, list);
      return list;
    }

    /// <summary>
    /// Adds an item under the given key.
    /// </summary>
    public void Add(TKey key, T item)
    {
      SafeList(key).Add(item);
    }
    /// <summary>
    /// Adds a range of items under the given key.
    /// </summary>
    public void AddRange(TKey key, IEnumerable<T> items)
    {
      SafeList(key).AddRange(items);
    }

    /// <summary>
    /// Inserts an item at the given key and list index.
    /// </summary>
    public void Insert(TKey key, int index, T item)
    {
      SafeList(key).Insert(index, item);
    }
    /// <summary>
    /// Inserts a range of items at the given key and list index.
    /// </summary>
    public void InsertRange(TKey key, int index, IEnumerable<T> items)
    {
      SafeList(key).InsertRange(index, items);
    }

    /// <summary>
    /// Removes the specified key and all of its data from the dictionary.
    /// </summary>
    public void Remove(TKey key)
    {
      _dictionary.Remove(key);
    }
    /// <summary>
    /// Removes an item at the given key and list index.
    /// </summary>
    public void RemoveAt(TKey key, int index)
    {
      SafeList(key).RemoveAt(index);
    }
    /// <summary>
    /// Removes a range of items at the given key and list index.
    /// </summary>
    public void RemoveRange(TKey key, int index, int count)
    {
      SafeList(key).RemoveRange(index, count);
    }

    /// <summary>
    /// Switches a list from one key to another, overwriting anything at that list.
    /// </summary>
    public void Reassign(TKey oldKey, TKey newKey)
    {
      // An unknown old key is a no-op. Items are appended to any list already stored at the new
      // key, so existing items there are kept.
      if (!_dictionary.TryGetValue(oldKey, out var oldList))
        return;

      _dictionary.Remove(oldKey);
      SafeList(newKey).AddRange(oldList);
    }

    /// <summary>
    /// Checks all lists looking for a given item.
    /// </summary>
    /// <returns>
    /// True if the item was found and return the key and index at which the item is located.
    /// </returns>
    public bool IndexOf(T value, out TKey key, out int index)
    {
      // Returns the first match in dictionary enumeration order, which does not define which key
      // wins when the item occurs under several keys.
      foreach (var pair in _dictionary)
      {
        key = pair.Key;
        index = pair.Value.IndexOf(value);

        if (index >= 0)
          return true;
      }

      key = default;
      index = -1;
      return false;
    }

    /// <summary>
    /// Reduces the capacity of each list to be as tight as possible.
    /// </summary>
    public void TrimExcess()
    {
      foreach (var list in _dictionary.Values)
        list.TrimExcess();
    }

    /// <summary>
    /// Removes all keys at which there are no items in a list.
    /// </summary>
    public void RemoveEmptyLists()
    {
      RemoveShortLists(0);
    }
    /// <summary>
    /// Removes all keys at which there are fewer items provided in the threshold parameter.
    /// </summary>
    public void RemoveShortLists(int threshold)
    {
      // Keys are copied first because entries are removed during the loop. The test is <=, so a
      // threshold of 0 removes only empty lists and a threshold of 2 removes lists of length 0, 1
      // and 2.
      foreach (var key in new List<TKey>(_dictionary.Keys))
        if (_dictionary[key].Count <= threshold)
          _dictionary.Remove(key);
    }

    /// <summary>
    /// Gets an enumerable list of all keys in the dictionary.
    /// </summary>
    public IEnumerable<TKey> Keys
    {
      get
      {
        foreach (var key in _dictionary.Keys)
          yield return key;
      }
    }
    /// <summary>
    /// Gets an enumerable list of all keys in the dictionary. This function does not rely on a direct connection to
    /// the dictionary's keys, meaning that the list can be manipulated while enumerating over the keys.
    /// </summary>
    public IEnumerable<TKey> KeysCached
    {
      // The snapshot is taken when enumeration starts, not when the property is read, because this
      // is an iterator.
      get
      {
        var keys = new List<TKey>(_dictionary.Keys);
        foreach (var key in keys)
          yield return key;
      }
    }
    /// <summary>
    /// Gets an enumerable list of all lists in the dictionary.
    /// </summary>
    public IEnumerable<List<T>> Lists
    {
      get
      {
        foreach (var list in _dictionary.Values)
          yield return list;
      }
    }
    /// <summary>
    /// Gets an enumerable list of all items in every list.
    /// </summary>
    public IEnumerable<T> Items
    {
      get
      {
        foreach (var list in _dictionary.Values)
        foreach (var item in list)
          yield return item;
      }
    }

    /// <summary>
    /// Gets an enumerable list of all indices (with keys) of a given item among all lists.
    /// </summary>
    public IEnumerable<Tuple<TKey, int>> Indices(T value)
    {
      foreach (var pair in _dictionary)
      {
        var index = 0;

        // The search restarts one past the found index.
        while (index >= 0)
        {
          index = pair.Value.IndexOf(value, index);

          if (index >= 0)
          {
            yield return new Tuple<TKey, int>(pair.Key, index);
            index++;
          }
        }
      }
    }
    /// <summary>
    /// Gets an enumerable list of all indices (with keys) where a given predicate method returns true for items
    /// within each list.
    /// </summary>
    public IEnumerable<Tuple<TKey, int>> Indices(Predicate<T> match)
    {
      foreach (var pair in _dictionary)
      {
        var index = 0;

        while (index >= 0)
        {
          index = pair.Value.FindIndex(index, match);

          if (index >= 0)
          {
            yield return new Tuple<TKey, int>(pair.Key, index);
            index++;
          }
        }
      }
    }
  }
}
