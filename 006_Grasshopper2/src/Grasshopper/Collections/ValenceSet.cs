using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Collections
{
  /// <summary>
  /// A valence set is a collection of key-value-pairs that updates any pair automatically at each insertions.
  /// No two keys within a valence set are considered equal.
  /// </summary>
  public sealed class ValenceSet<T> : IEnumerable<(T key, int valence)>
  {
    /// <summary>
    /// Maps each distinct key to its valence; a key is present only while its valence is at least
    /// 1, since Remove deletes the entry rather than storing 0.
    /// </summary>
    readonly Dictionary<T, int> _set;
    
    public ValenceSet() : this(EqualityComparer<T>.Default) { }
    public ValenceSet(IEqualityComparer<T> comparer)
    {
      if (comparer == null)
        throw new ArgumentNullException(nameof(comparer));
      _set = new Dictionary<T, int>(comparer);
    }
    public ValenceSet(Func<T, int> hashing, Func<T, T, bool> comparing)
    {
      // A null hash falls back to the key's own GetHashCode, so the comparing delegate must agree
      // with it: keys it calls equal must hash alike, or they land in separate entries.
      if (hashing == null) hashing = (arg) => arg.GetHashCode();
      if (comparing == null) throw new ArgumentNullException(nameof(comparing));
      _set = new Dictionary<T, int>(new CustomComparer(hashing, comparing));
    }
    /// <summary>
    /// Adopts the dictionary without copying it, so the caller must not keep or share it; used only
    /// by the + operator with a freshly built dictionary.
    /// </summary>
    ValenceSet(Dictionary<T, int> dictionary)
    {
      _set = dictionary;
    }

    /// <summary>
    /// Concatenates sets by adding all values and valences of one set to the other.
    /// Neither input set is modified by this operation.
    /// </summary>
    public static ValenceSet<T> operator +(ValenceSet<T> a, ValenceSet<T> b)
    {
      if (a == null)
        throw new ArgumentNullException(nameof(a));
      if (b == null)
        throw new ArgumentNullException(nameof(b));

      // The copy is given a's comparer, so the result matches keys the way a
      // does, even if b was built with a different comparer.
      Dictionary<T, int> dictionary = new Dictionary<T, int>(a._set, a._set.Comparer);
      foreach (var keyValuePair in b._set)
      {
        // Keys already in a get b's valence added, for example {x:2} + {x:3, y:1} gives {x:5,
        // y:1}.
        if (dictionary.ContainsKey(keyValuePair.Key))
          dictionary[keyValuePair.Key] += keyValuePair.Value;
        else dictionary.Add(keyValuePair.Key, keyValuePair.Value);
      }
      
      return new ValenceSet<T>(dictionary);
    }

    /// <summary>
    /// Yields the total number of all values contained in this set, including duplicates.
    /// </summary>
    public int Count
    {
      // Sums every valence, so {x:2, y:3} counts 5; it reads without the lock and can overflow int
      // for very large valences.
      get
      {
        int count = 0;
        foreach (int valence in _set.Values)
          count += valence;

        return count;
      }
    }

    /// <summary>
    /// Yields the total number of distinct values contained in this set, not including duplicates.
    /// </summary>
    public int DistinctCount
    {
      get { return _set.Count; }
    }

    /// <summary>
    /// Yields the highest valence in this set. The highest valence is the largest number of duplicates found a particular value in the set.
    /// </summary>
    public int HighestValence
    {
      get
      {
        // An empty set reports 0 rather than the int.MinValue or int.MaxValue seed.
        if (_set.Count == 0) return 0;

        int val = 0;
        foreach (int valence in _set.Values)
          val = Math.Max(val, valence);

        return val;
      }
    }

    /// <summary>
    /// Yields the smallest valence in this set. The lowest valence is generally 1.
    /// </summary>
    public int LowestValence
    {
      get
      {
        if (_set.Count == 0) return 0;

        int val = int.MaxValue;
        foreach (int valence in _set.Values)
          val = Math.Min(val, valence);

        return val;
      }
    }

    /// <summary>
    /// Removes all members from the ValenceSet.
    /// </summary>
    public void Clear()
    {
      // Returns early when empty so no lock is taken; the check itself reads without the lock.
      if (_set.Count == 0) return;
      lock (_set)
      {
        _set.Clear();
      }
    }
    
    /// <summary>
    /// Adds a new key to the set. If the key already exists, it's valence will be increased by one.
    /// </summary>
    /// <param name="value">The key to add.</param>
    public int Add(T value) { return Add(value, 1); }

    /// <summary>
    /// Adds a new key to the set. If the key already exists, it's valence will be increased by the <paramref name="valence"/> amount.
    /// </summary>
    /// <param name="value">The key to add.</param>
    /// <param name="valence">The valence or number of copies of the key to add. This must not be negative, and cannot be used to reduce valence.</param>
    public int Add(T value, int valence)
    {
      if (valence < 0) throw new ArgumentException("Valence may not be a negative number.");
      // Adding zero copies leaves the set unchanged, does not create an entry, and returns the
      // current valence, which is 0 for an absent key.
      if (valence == 0) return Valence(value);

      lock (_set)
      {
        if (!_set.ContainsKey(value)) _set.Add(value, valence);
        else
        {
          // The returned value is the new total valence, not the amount added; the sum is
          // unchecked and can overflow.
          valence += _set[value];
          _set[value] = valence;
        }
        return valence;
      }
    }

    /// <summary>
    /// Removes reference to a key from the set.
    /// </summary>
    /// <param name="value">Value to remove.</param>
    public int Remove(T value) { return Remove(value, 1); }
    
    /// <summary>
    /// Removes references to a key from the set.
    /// </summary>
    /// <param name="value">Value to remove.</param>
    /// <param name="valence">Number of references to remove. This many references (or more), must exist in the set before removal.</param>
    public int Remove(T value, int valence)
    {
      lock (_set)
      {
        if (!_set.TryGetValue(value, out int oldValence))
          return 0; // No key to remove
        
        // Removing at least as many as exist drops the key entirely and returns 0, so no entry is
        // ever left holding zero or a negative valence.
        if (valence >= oldValence)
        {
          _set.Remove(value);
          return 0;
        }

        // A negative valence passes the check above and increases the stored valence here.
        oldValence -= valence;
        _set[value] = oldValence;

        return oldValence;
      }
    }
    
    /// <summary>
    /// Removes all references to a key from the set.
    /// </summary>
    /// <param name="value">Value to remove.</param>
    public bool RemoveAll(T value)
    {
      lock (_set)
      {
        return _set.Remove(value);
      }
    }

    /// <summary>
    /// Checks if a particular value belongs to the set.
    /// </summary>
    /// <param name="value">Value to inspect.</param>
    public bool Contains(T value)
    {
      // Read without the lock, unlike the mutating members.
      return _set.ContainsKey(value);
    }
    
    /// <summary>
    /// Determines the valence of a particular value.
    /// The valence of a value is the number of times it appears in the set.
    /// </summary>
    /// <param name="value">Value to inspect.</param>
    public int Valence(T value)
    {
      return _set.TryGetValue(value, out int valence) ? valence : 0;
    }

    #region Enumerator
    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public IEnumerator<(T key, int valence)> GetEnumerator()
    {
      // Enumerates the live dictionary, so adding or removing keys during enumeration throws in
      // the dictionary's enumerator.
      foreach (var keyValuePair in _set)
        yield return (keyValuePair.Key, keyValuePair.Value);
    }
    #endregion

    #region Comparer
    class CustomComparer : IEqualityComparer<T>
    {
      readonly Func<T, int> _hash;
      readonly Func<T, T, bool> _equals;
      
      public CustomComparer(Func<T, int> hash, Func<T, T, bool> equals)
      {
        _hash = hash;
        _equals = equals;
      }
      
      public bool Equals(T x, T y)
      {
        return _equals(x, y);
      }

      public int GetHashCode(T obj)
      {
        return _hash(obj);
      }
    }
    #endregion
  }
}
