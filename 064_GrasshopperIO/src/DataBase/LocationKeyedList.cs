using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Represents a list of objects, wherein each object has a location key,
  /// and can be accessed by calling a dictionary-like contains key method, 
  /// or an indexed access by location method.
  /// </summary>
  /// <typeparam name="T">Type of object to store.</typeparam>
  [DebuggerTypeProxy(typeof(LocationKeyedList<>.LocationKeyedListTypeProxy))]
  public class LocationKeyedList<T> : IEnumerable<T>
  {
    /// <summary>
    /// Shown by the debugger in place of the list, exposing the keys as text alongside the items.
    /// </summary>
    internal class LocationKeyedListTypeProxy
    {
      readonly LocationKeyedList<T> _list;
      public LocationKeyedListTypeProxy(LocationKeyedList<T> list)
      { 
        _list = list ?? throw new ArgumentNullException(nameof(list));
      }
      public int Count => _list.Count;
      public string[] Keys
      { 
        get
        {
          string[] keys = new string[_list._keys.Count];
          for (int i = 0; i < _list._keys.Count; i++)
            keys[i] = _list._keys[i].ToString();
          return keys;
        }
      }
      public T[] Items => _list._list.ToArray();
    }
    #region fields
    readonly List<T> _list;
    /// <summary>
    /// _keys mirrors _list position for position and _hash holds the same locations, so every add
    /// and remove must touch all three.
    /// </summary>
    readonly List<Location> _keys;
    readonly HashSet<Location> _hash;
    readonly Func<T, Location> _map;
    /// <summary>
    /// Position of the last successful lookup, or -1 before any; searches start from here. It can
    /// be stale after removals, which IndexOf tolerates by range checking it.
    /// </summary>
    int _seed = -1;
    #endregion
    #region constructors
    /// <summary>
    /// Constructs a new keyed list.
    /// </summary>
    /// <param name="map">Method for extracting a location key from each object.</param>
    /// <param name="capacity">Initial list capacity.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public LocationKeyedList(Func<T, Location> map, int capacity = 8)
    { 
      _map = map ?? throw new ArgumentNullException(nameof(map));
      _list = new List<T>(capacity);
      _keys = new List<Location>(capacity);
      _hash = new HashSet<Location>();
    }
    #endregion
    #region properties
    /// <summary>
    /// Gets the number of items in this collection.
    /// </summary>
    public int Count => _list.Count;
    /// <summary>
    /// Gets the item stored at a position.
    /// </summary>
    /// <param name="index">Index of item to retrieve.</param>
    /// <returns>Item located at that position.</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public T this[int index] => _list[index];
    /// <summary>
    /// Gets the item stored at a location.
    /// </summary>
    /// <param name="location">Location of item to retrieve.</param>
    /// <returns>Item found at that location if successful, default(T) otherwise.</returns>
    public T this[Location location] => TryFind(location, out T found) ? found : default(T);
    #endregion
    #region interface
    /// <summary>
    /// Removes all items from this collection.
    /// </summary>
    public void Clear()
    { 
      _list.Clear();
      _keys.Clear();
      _hash.Clear();
    }
    /// <summary>
    /// Adds an item to this collection.
    /// </summary>
    /// <param name="instance">Item to add.</param>
    /// <exception cref="Exception">If the mapped location is already in the collection.</exception>
    public void Add(T instance)
    {
      var loc = _map(instance);
      // The hash is updated first so a duplicate throws before either list grows, leaving the
      // three collections in step.
      if (!_hash.Add(loc))
        throw new Exception("Location of data conflicts with another instance already in this collection: " + loc);
      // The key is taken once here; if the item's location changes later, lookups still use this
      // stored key.
      _keys.Add(loc);
      _list.Add(instance);
    }
    /// <summary>
    /// Adds an item to this collection.
    /// </summary>
    /// <param name="instance">Item to add or overwrite.</param>
    /// <param name="overwrite">If true, an existing instance will be replaced by the new added instance.</param>
    /// <returns>True if the item was set, false if the location was already occupied and overwrite == false.</returns>
    /// <exception cref="InvalidOperationException">If the overwrite mode is set to true, the the location match could not be found in the underlying data.</exception>
    public bool Add(T instance, bool overwrite)
    {
      var loc = _map(instance);
      if (_hash.Add(loc))
      {
        _keys.Add(loc);
        _list.Add(instance);
        return true;
      }
      // Overwrite keeps the item's position and its stored key, which equals the new item's
      // location.
      if (!overwrite) return false;
      int index = IndexOf(loc);
      if (index < 0)
        throw new InvalidOperationException("Location index could not be found, despite being in the hash: " + loc);
      _list[index] = instance;
      return true;
    }
    /// <summary>
    /// Removes an item from this collection.
    /// </summary>
    /// <param name="instance">Item to remove.</param>
    /// <returns>True if the item could be located in the data, false otherwise.</returns>
    public bool Remove(T instance)
    {
      return Remove(_map(instance));
    }
    /// <summary>
    /// Removes an item located at a specific location.
    /// </summary>
    /// <param name="loc">Location identifying the item to remove.</param>
    /// <returns>True if the instance could be found, false otherwise.</returns>
    /// <exception cref="InvalidOperationException">If the location was inside the hash table, but could not be located in the internal list.</exception>
    public bool Remove(Location loc)
    {
      if (!_hash.Remove(loc)) return false;
      // Searches from the end, so recently added items are removed with fewer comparisons.
      for (int i=_list.Count-1; i>=0; i--)
        if (_keys[i] == loc)
        {
          _keys.RemoveAt(i);
          _list.RemoveAt(i);
          return true;
        }
      throw new InvalidOperationException("Location was in hash table, but could not be found in key list: " + loc);
    }
    /// <summary>
    /// Determines if this collection has an item stored at a specific location.
    /// </summary>
    /// <param name="loc">Location identifying the item to check for.</param>
    public bool Contains(Location loc)
    {
      return _hash.Contains(loc);
    }
    /// <summary>
    /// Attempts to fetch an item from a specific location.
    /// </summary>
    /// <param name="loc">Location identifying the item to find.</param>
    /// <param name="instance">Instance out variable.</param>
    /// <returns>True if successful, false otherwise.</returns>
    public bool TryFind(Location loc, out T instance)
    {
      int id = IndexOf(loc);
      if (id < 0)
      {
        instance = default(T);
        return false;
      }
      else
      {
        instance = _list[id];
        return true;
      }
    }
    private int IndexOf(Location loc)
    {
      // The hash rules out absent locations before any scan.
      if (Count == 0 || !_hash.Contains(loc)) return -1;
      if (_seed >= 0 && _seed < Count)
      {
        // Check if we've seed shortcut hit. 
        if (_keys[_seed] == loc) return _seed;
        int last = Count - 1;
        // Sweeps outwards from the seed until both ends are passed. With 5 items and seed 1,
        // offset is max(1, 3) = 3: the steps check 0 and 2, then 3, then 4, covering every
        // position.
        for (int offset = Math.Max(_seed, last - _seed), i = 1; i <= offset; i++)
        {
          // Do a sweeping search going forwards and backwards from the seed shortcut.
          int la = _seed - i, 
            lb = _seed + i;
          bool done = true;
          if (lb <= last)
          {
            done = false;
            if (_keys[lb] == loc)
            {
              _seed = lb;
              return lb;
            }
          }
          if (la >= 0)
          {
            done = false;
            if (_keys[la] == loc)
            {
              _seed = la;
              return la;
            }
          }
          if (done) break;
        }
      }
      else
      {
        // Do a simple linear search
        for (int i = 0; i < Count; i++)
          if (_keys[i] == loc)
          {
            // Caches the hit so repeated or nearby lookups finish quickly.
            _seed = i;
            return i;
          }
      }
      // This really shouldn't be allowed to happen very often (if at all)
      return -1;
    }
    #endregion
    #region IEnumerable interface
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => _list.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    #endregion
  }
}
