/*
 * Maps pears to values by wrapping each non-null key in an AgnosticHashSet.Blob, so lookups use
 * the Blob's value-based hash and equality. A null key is kept outside the inner dictionary, in
 * the HasNull/NullValue slot.
 */
using Grasshopper2.Data;
using System.Collections.Generic;

namespace Grasshopper2.Types;

/// <summary>
/// A dictionary keyed by pears which are compared by value, with a separate slot for a null key.
/// </summary>
public sealed class AgnosticDictionary<TValue>
{
    public AgnosticDictionary()
    {
      _dic = new Dictionary<AgnosticHashSet.Blob, TValue>();
    }
    private readonly Dictionary<AgnosticHashSet.Blob, TValue> _dic;

    public bool HasNull { get; private set; } = false;
    public TValue NullValue { get; private set; } = default;
    public int Cardinality => _dic.Count;
    public int CardinalityWithNull => _dic.Count + (HasNull ? 1 : 0);

    /// <summary>
    /// Keys leaves out the null key; KeysWithNull yields it last.
    /// </summary>
    public IEnumerable<IPear> Keys
    { get
      {
        foreach (var key in _dic.Keys)
        { yield return key.Pear; }
      }
    }
    public IEnumerable<IPear> KeysWithNull
    { get
      {
        foreach (var key in _dic.Keys)
        { yield return key.Pear; }

        if (HasNull) { yield return null; }
      }
    }

    /// <summary>
    /// Adding never overwrites: a key already present, or a second null, leaves the stored value
    /// alone and returns false.
    /// </summary>
    public bool Add(IPear key, TValue value)
    {
      if (key is null)
      {
        if (!HasNull)
        {
          HasNull = true;
          NullValue = value;
          return true;
        }
        else
        { return false; }
      }

      var blob = new AgnosticHashSet.Blob(key);
      if (_dic.ContainsKey(blob)) { return false; }

      _dic.Add(blob, value);
      return true;
    }

    public bool Contains(IPear key)
    {
      if (key is null) { return HasNull; }

      var blob = new AgnosticHashSet.Blob(key);
      return _dic.ContainsKey(blob);
    }
    /// <summary>
    /// For a null key with no null entry, value comes back as NullValue, which is still default.
    /// </summary>
    public bool Contains(IPear key, out TValue value)
    {
      if (key is null)
      {
        value = NullValue;
        return HasNull;
      }

      var blob = new AgnosticHashSet.Blob(key);
      return _dic.TryGetValue(blob, out value);
    }
}
