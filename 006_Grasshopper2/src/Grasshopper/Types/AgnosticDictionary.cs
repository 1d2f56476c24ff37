using System.Collections.Generic;
using Grasshopper.Types.Assistant;
using Grasshopper.Data;
using Grasshopper.Types;
using GrasshopperIO.DataBase;

#pragma warning disable IDE0060
#pragma warning disable CA1822
#pragma warning disable IDE0079
#pragma warning disable CA1033

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a Dictionary that is capable of using <see cref="IPear"/> instances as keys.
  /// </summary>
  /// <since>7.6</since>
  public sealed class AgnosticDictionary<TValue>
  {
    private readonly Dictionary<AgnosticHashSet.Pair, TValue> _dic;
    /// <summary>
    /// Empty keys live outside the dictionary, with their value in NullValue.
    /// </summary>
    private bool _hasNull;
    
    /// <summary>
    /// Create a new instance of <see cref="AgnosticDictionary{TValue}"/>.
    /// </summary>
    /// <since>6.0</since>
    public AgnosticDictionary()
    {
      _dic = new Dictionary<AgnosticHashSet.Pair, TValue>();
    }

    /// <summary>
    /// Returns true if the AgnosticDictionary has a value associated with null values.
    /// </summary>
    /// <since>6.0</since>
    public bool HasNull
    {
      get { return _hasNull; }
    }
    
    /// <summary>
    /// Gets the value associated with null keys.
    /// </summary>
    public TValue? NullValue
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the number of elements that are contained in a set, not counting null values.  
    /// </summary>
    /// <since>6.0</since>
    public int Count
    {
      get { return _dic.Count; }
    }

    /// <summary>
    /// Gets the number of elements that are contained in a set, this includes null values.
    /// </summary>
    /// <since>6.0</since>
    public int FullCount
    {
      get { return _dic.Count + (_hasNull ? 1 : 0); }
    }

    /// <summary>
    /// Enumerates over all elements in the set, not including null values.
    /// </summary>
    /// <since>6.0</since>
    public IEnumerable<IPear> Keys
    {
      get
      {
        foreach (var entry in _dic.Keys)
        {
          yield return entry.Pear;
        }
      }
    }

    /// <summary>
    /// Enumerates over all elements in the set, this includes null values.
    /// </summary>
    /// <since>6.0</since>
    public IEnumerable<IPear> AllKeys
    {
      get
      {
        foreach (var entry in _dic.Keys)
        {
          yield return entry.Pear;
        }
        if (HasNull)
        {
          yield return Garden.IPearEmpty();
        }
      }
    }
    
    /// <summary>
    /// Add a key-value pair to the set. If the item is already present in the set, no action is taken.
    /// </summary>
    /// <returns>True if the pair is added to the set; otherwise, false.</returns>
    /// <since>6.0</since>
    public bool Add(IPear key, TValue value)
    {
      if (key.IsEmpty)
      {
        if (!_hasNull)
        {
          _hasNull = true;
          // The first value given for the empty key wins; later adds with an empty key return
          // false and change nothing.
          NullValue = value;
          return true;
        }
        return false;
      }
      else
      {
        var pair = new AgnosticHashSet.Pair(AgnosticHashSet.ToNode(key), key);
        // An existing key is left untouched; Add never overwrites a value.
        if (_dic.ContainsKey(pair))
        {
          return false;
        }
        else
        {
          _dic.Add(pair, value);
          return true;
        }
      }
    }

    /// <summary>
    /// Returns a value indicating whether a value is present in the set.
    /// </summary>
    /// <since>6.0</since>
    public bool Contains(IPear key)
    {
      if (key.IsEmpty)
      {
        return _hasNull;
      }
      return _dic.ContainsKey(new AgnosticHashSet.Pair(AgnosticHashSet.ToNode(key), key));
    }
    
    /// <summary>
    /// Returns a value indicating whether a value is present in the set.
    /// </summary>
    /// <since>6.0</since>
    public bool Contains(IPear key, out TValue value)
    {
      if (key.IsEmpty)
      {
        // When no empty key was added this gives the default value and returns false.
        value = NullValue!;
        return _hasNull;
      }
      // Keys are matched by serialized value, as in AgnosticHashSet, so keys whose type has no
      // type assistant throw.
      return _dic.TryGetValue(new AgnosticHashSet.Pair(AgnosticHashSet.ToNode(key), key), out value!);
    }
  }
}
