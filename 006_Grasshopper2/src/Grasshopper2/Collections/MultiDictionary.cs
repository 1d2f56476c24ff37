using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
  // ReSharper disable once InconsistentNaming

  /// <summary>
  /// Represents a dictionary with multiple, possibly identical, keys with a priority available.
  /// </summary>
  /// <remarks>
  /// Values for a common key remain in the order in which they were added.
  /// </remarks>
  /// <typeparam name="TKey">
  /// The Type of key to access underlying values.
  /// </typeparam>
  /// <typeparam name="TValue">
  /// The type of values to store in the dictionary.
  /// </typeparam>
  public class MultiDictionary<TKey, TValue>
  {
    /// <summary>
    /// Each key maps to an array that is never empty. Add, AddRange and Remove replace the whole
    /// array, so arrays already returned stay unchanged.
    /// </summary>
    private readonly Dictionary<TKey, TValue[]> _dic;

    public MultiDictionary()
    {
      _dic = new Dictionary<TKey, TValue[]>();
    }
    public MultiDictionary(int capacity)
    {
      _dic = new Dictionary<TKey, TValue[]>(capacity);
    }
    public MultiDictionary(IEqualityComparer<TKey> comparer)
    {
      _dic = new Dictionary<TKey, TValue[]>(comparer);
    }
    public MultiDictionary(int capacity, IEqualityComparer<TKey> comparer)
    {
      _dic = new Dictionary<TKey, TValue[]>(capacity, comparer);
    }

    /// <summary>
    /// Gets the number of keys in the dictionary.
    /// </summary>
    public int KeyCount => _dic.Count;
    /// <summary>
    /// Gets the number of values (including duplicates) in the dictionary.
    /// </summary>
    public int ValueCount
    {
      get
      {
        var sum = 0;
        foreach (var item in _dic.Values)
          sum += item.Length;

        return sum;
      }
    }

    /// <summary>
    /// Gets a lazy enumerator of all keys.
    /// </summary>
    public IEnumerable<TKey> Keys => _dic.Keys;
    /// <summary>
    /// Gets a lazy enumerator of all arrays of values.
    /// </summary>
    public IEnumerable<TValue[]> ValueArrays => _dic.Values;
    /// <summary>
    /// Gets a lazy enumerator of all values.
    /// </summary>
    public IEnumerable<TValue> Values
    {
      get
      {
        foreach (var array in _dic.Values)
          foreach (var value in array)
            yield return value;
      }
    }

    /// <summary>
    /// Gets a lazy enumerator of values at a particular key.
    /// </summary>
    public IEnumerable<TValue> this[TKey key]
    {
      get
      {
        if (!_dic.TryGetValue(key, out var arr))
          yield break;

        foreach (var item in arr)
          yield return item;
      }
    }

    /// <summary>
    /// Gets the lowest valence of any key in the dictionary.
    /// </summary>
    public int LowestValence
    {
      get
      {
        // An empty dictionary reports 0 rather than int.MaxValue.
        if (_dic.Count == 0)
          return 0;

        var val = int.MaxValue;

        foreach (var item in _dic.Values)
          val = Math.Min(val, item.Length);

        return val;
      }
    }
    /// <summary>
    /// Gets the highest valence of any key in the dictionary.
    /// </summary>
    public int HighestValence
    {
      get
      {
        if (_dic.Count == 0)
          return 0;

        var val = 0;

        foreach (var item in _dic.Values)
          val = Math.Max(val, item.Length);

        return val;
      }
    }

    /// <summary>
    /// Gets a lazy enumerator of all key/value-array pairs.
    /// </summary>
    public IEnumerable<KeyValuePair<TKey, TValue[]>> ArrayPairs => _dic;
    /// <summary>
    /// Gets a lazy enumerator of all key/value pairs where the value-arrays have lengths greater than or equal to the
    /// minimum parameter and less than or equal to the maximum parameter.
    /// </summary>
    public IEnumerable<KeyValuePair<TKey, TValue>> ValencePairs(int minimum, int maximum)
    {
      foreach (var pair in _dic)
      {
        var vals = pair.Value;

        if (vals.Length < minimum) continue;
        if (vals.Length > maximum) continue;

        foreach (var val in vals)
          yield return new KeyValuePair<TKey, TValue>(pair.Key, val);
      }
    }

    /// <summary>
    /// Removes all data from the dictionary.
    /// </summary>
    public void Clear()
    {
      _dic.Clear();
    }

    /// <summary>
    /// Determines whether the dictionary contains a given key.
    /// </summary>
    public bool ContainsKey(TKey key)
    {
      return _dic.ContainsKey(key);
    }

    /// <summary>
    /// Gets the valence (count of items) associated with a key in the dictionary.
    /// </summary>
    public int KeyValence(TKey key)
    {
      if (!_dic.TryGetValue(key, out var arr))
        return 0;

      return arr.Length;
    }

    public bool TryGetFirst(TKey key, out TValue value)
    {
      if (!_dic.TryGetValue(key, out var items))
      {
        value = default;
        return false;
      }

      if (items.Length == 0)
      {
        value = default;
        return false;
      }

      value = items[0];
      return true;
    }

    /// <summary>
    /// <para>Gets all associated values for a given key.</para>
    /// <para>If the key is not found, an empty array is returned.</para>
    /// </summary>
    public TValue[] TryGetAll(TKey key)
    {
      // Returns a copy, so callers may modify the result without affecting the stored values.
      if (_dic.TryGetValue(key, out var items))
        return items.Clone() as TValue[];

      return new TValue[0];
    }

    /// <summary>
    /// Attempts to get a single value from the dictionary that is associated with a key and has a valence of one.
    /// </summary>
    /// <returns>
    /// True if the key referred to a single unique value, false otherwise.
    /// </returns>
    public bool TryGetOne(TKey key, out TValue value)
    {
      // Succeeds only when the key holds exactly one value.
      if (!_dic.TryGetValue(key, out var arr) || arr == null || arr.Length == 0 || arr.Length > 1)
      {
        value = default;
        return false;
      }

      value = arr[0];
      return true;
    }

    /// <summary>
    /// Adds the specified value to the dictionary under the specified key. If the key already exists, the value is
    /// added to the end of the list.
    /// </summary>
    public MultiDictionaryAddition Add(TKey key, TValue value)
    {
      if (_dic.ContainsKey(key))
      {
        var vals = _dic[key];

        // Array.Resize makes a new array. The entry is then removed and re-added to store that new
        // array, so every append copies the full array.
        Array.Resize(ref vals, vals.Length + 1);
        vals[vals.Length - 1] = value;

        _dic.Remove(key);
        _dic.Add(key, vals);

        return MultiDictionaryAddition.AddedToExistingKey;
      }

      _dic.Add(key, new[] {value});
      return MultiDictionaryAddition.AddedToNewKey;
    }
    /// <summary>
    /// <para>
    /// Adds the specified collection of items to the dictionary under the specified key. 
    /// </para>
    /// <para>
    /// If the key already exists, the items are added to the end of the current list.
    /// </para>
    /// </summary>
    public MultiDictionaryAddition AddRange(TKey key, IEnumerable<TValue> values)
    {
      if (values == null)
        throw new ArgumentNullException(nameof(values));

      // Materialised once, so a lazy sequence is enumerated only a single time. An empty input
      // changes nothing and returns None, so no key is ever created with an empty array.
      var list = values.ToArray();
      if (list.Length == 0)
        return MultiDictionaryAddition.None;

      if (_dic.ContainsKey(key))
      {
        var vals = _dic[key];

        // Append the list onto the end.
        vals = vals.Insert(vals.Length, list);

        _dic.Remove(key);
        _dic.Add(key, vals);

        return MultiDictionaryAddition.AddedToExistingKey;
      }

      _dic.Add(key, list);
      return MultiDictionaryAddition.AddedToNewKey;
    }

    /// <summary>
    /// Removes the specified key and its associated value array from the dictionary.
    /// </summary>
    public bool Remove(TKey key)
    {
      return _dic.Remove(key);
    }

    /// <summary>
    /// <para>
    /// Removes the specified value from the array associated with a key in the dictionary.
    /// </para>
    /// <para>
    /// If only a single value is present in the array, the key itself is removed.
    /// </para>
    /// </summary>
    public bool Remove(TKey key, TValue value)
    {
      if (!_dic.TryGetValue(key, out var arr))
        return false;

      var index = -1;

      for (var i = 0; i < arr.Length; i++)
      {
        // Only the first matching value is removed, compared with object.Equals.
        if (!Equals(arr[i], value)) continue;

        index = i;
        break;
      }

      if (index < 0)
        return false;

      // Removing the last value removes the key, keeping arrays non-empty.
      if (arr.Length == 1)
        return Remove(key);

      arr = arr.RemoveAt(index);

      _dic.Remove(key);
      _dic.Add(key, arr);

      return true;
    }

    /// <summary>
    /// <para>
    /// Removes a value from all arrays in the dictionary.
    /// </para>
    /// <para>
    /// If a key's last value is removed through this function, the key is removed along with it.
    /// </para>
    /// </summary>
    /// <returns>
    /// Returns the total number of items removed in all arrays.
    /// </returns>
    public int RemoveAll(TValue value)
    {
      if (_dic.Count == 0)
        return 0;

      // Keys are copied because entries are removed and re-added while iterating.
      var keys = new TKey[_dic.Count];
      _dic.Keys.CopyTo(keys, 0);

      var count = 0;

      foreach (var key in keys)
      {
        var oldArr = _dic[key];
        var newArr = oldArr.RemoveAll(value);

        if (oldArr.Length == newArr.Length)
          continue;

        _dic.Remove(key);
        count += (oldArr.Length - newArr.Length);

        if (newArr.Length != 0)
          _dic.Add(key, newArr);
      }

      return count;
    }
    /// <summary>
    /// Removes all value arrays from the dictionary with lengths less than the minimum parameter or greater than
    /// the maximum parameter.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Condition: The minimum parameter must be smaller than or equal to the maximum parameter.
    /// </exception>
    public int RemoveListsByLength(int minimum, int maximum)
    {
      // Both bounds are inclusive: lists with length in [minimum, maximum] are kept.
      if (minimum > maximum)
        throw new ArgumentException("minimum must be smaller than or equal to maximum.");

      var keys = new List<TKey>(KeyCount);
      foreach (var pair in _dic)
      {
        if (pair.Value.Length < minimum || pair.Value.Length > maximum)
          keys.Add(pair.Key);
      }

      foreach (var key in keys)
        _dic.Remove(key);

      return keys.Count;
    }
  }
}
