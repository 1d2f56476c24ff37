using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// A ValenceSet is a <see cref="HashSet{T}"/> with knowledge of valence.
  /// A ValenceSet is more efficient than a list when valence is expensive
  /// to duplicate, such as when a ValenceSet may be rather large and valences
  /// are not strictly equal to 1.
  /// </summary>
  public sealed class ValenceSet<T> : IEnumerable<(T, int)>
  {
    class CustomComparer : IEqualityComparer<T>
    {
      private readonly Func<T, int> _hash;
      private readonly Func<T, T, bool> _equals;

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

    private readonly Dictionary<T, int> _set;

    public ValenceSet()
      : this(EqualityComparer<T>.Default)
    {
    }

    public ValenceSet(IEqualityComparer<T> comparer)
    {
      if (comparer is null)
        throw new ArgumentNullException(nameof(comparer));

      _set = new Dictionary<T, int>(comparer);
    }

    public ValenceSet(Func<T, int> hashing, Func<T, T, bool> comparing)
    {
      if (hashing is null)
        hashing = arg => arg.GetHashCode();
      if (comparing is null)
        throw new ArgumentNullException(nameof(comparing));

      _set = new Dictionary<T, int>(new CustomComparer(hashing, comparing));
    }

    private ValenceSet(Dictionary<T, int> dictionary)
    {
      _set = dictionary;
    }

    public static ValenceSet<T> operator +(ValenceSet<T> a, ValenceSet<T> b)
    {
      if (a is null)
        throw new ArgumentNullException(nameof(a));
      if (b is null)
        throw new ArgumentNullException(nameof(b));

      // The result takes a's comparer. Keys from b are matched by that comparer, not by b's.
      var dic = new Dictionary<T, int>(a._set, a._set.Comparer);
      foreach (var pair in b._set)
      {
        if (dic.ContainsKey(pair.Key))
          dic[pair.Key] += pair.Value;
        else
          dic.Add(pair.Key, pair.Value);
      }

      return new ValenceSet<T>(dic);
    }

    /// <summary>
    /// Gets the number of items in this collection.
    /// This number is the sum of the valences of all distinct items.
    /// </summary>
    public int Count
    {
      get
      {
        int counter = 0;
        foreach (int val in _set.Values)
          counter += val;

        return counter;
      }
    }

    /// <summary>
    /// Gets the number of distinct items in this collection.
    /// </summary>
    public int DistinctCount => _set.Count;

    /// <summary>
    /// Gets the highest valence count in this collection.
    /// </summary>
    public int HighestValence
    {
      get
      {
        if (_set.Count == 0)
          return 0;

        int highest = 0;
        foreach (int valence in _set.Values)
          highest = Math.Max(highest, valence);

        return highest;
      }
    }

    /// <summary>
    /// Gets the lowest valence count in this collection.
    /// </summary>
    public int LowestValence
    {
      get
      {
        if (_set.Count == 0)
          return 0;

        int lowest = int.MaxValue;
        foreach (int valence in _set.Values)
          lowest = Math.Min(lowest, valence);

        return lowest;
      }
    }

    /// <summary>
    /// This returns early without locking when the set is empty.
    /// </summary>
    public void Clear()
    {
      if (_set.Count == 0)
        return;

      lock (_set)
      {
        _set.Clear();
      }
    }

    /// <summary>
    /// Add a value to this collection. Each instance of a collection is presumed to
    /// have a valence of one single instance. This is semantically equal to running:
    /// <code>collection.Add(value, 1)</code>
    /// </summary>
    /// <param name="value">Value to add to this collection.</param>
    /// <returns>The valence of this value after the addition.</returns>
    public int Add(T value)
    {
      return Add(value, 1);
    }

    /// <summary>
    /// Add a value to this collection with a given valence.
    /// </summary>
    /// <param name="value">Value to add to this collection.</param>
    /// <param name="valence">Number of times to add this value.</param>
    /// <returns>Valence of this value after the addition.</returns>
    public int Add(T value, int valence)
    {
      // A zero valence changes nothing and just reports the current count, so a value that is
      // missing is not added with zero.
      if (valence < 0)
        throw new ArgumentException("Valence may not be a negative number.");

      if (valence == 0)
        return Valence(value);

      // The lock guards the dictionary only during writes. Contains, Valence and the enumerators
      // read it without locking.
      lock (_set)
      {
        if (!_set.ContainsKey(value))
          _set.Add(value, valence);
        else
        {
          // The sum is not checked for overflow, so very large valences can wrap around to
          // negative.
          valence += _set[value];
          _set[value] = valence;
        }

        return valence;
      }
    }

    /// <summary>
    /// Removes a single instance of the indicated value.
    /// </summary>
    /// <param name="value">Value to remove.</param>
    /// <returns>Valence of the remaining value in the collection.</returns>
    public int Remove(T value)
    {
      return Remove(value, 1);
    }

    /// <summary>
    /// Removes a valence worth of values from this collection. If the collection does not
    /// contain an instance of this value, no action will be performed.
    /// </summary>
    public int Remove(T value, int valence)
    {
      lock (_set)
      {
        if (!_set.TryGetValue(value, out int oldValence))
          return 0;

        if (valence >= oldValence)
        {
          _set.Remove(value);
          return 0;
        }

        oldValence -= valence;
        _set[value] = oldValence;
        return oldValence;
      }
    }

    /// <summary>
    /// Removes all instances of a certain value from this collection.
    /// </summary>
    /// <returns>True if the value was removed from the collection, otherwise false.</returns>
    public bool RemoveAll(T value)
    {
      lock (_set)
      {
        return _set.Remove(value);
      }
    }

    /// <summary>
    /// Returns true if this collection contains a certain value.
    /// </summary>
    public bool Contains(T value)
    {
      return _set.ContainsKey(value);
    }

    /// <summary>
    /// Gets the valence of a certain value. If the value cannot be
    /// found in this collection, zero is returned.
    /// </summary>
    public int Valence(T value)
    {
      if (_set.TryGetValue(value, out int valence))
        return valence;

      return 0;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public IEnumerator<(T, int)> GetEnumerator()
    {
      foreach (var pair in _set)
        yield return (pair.Key, pair.Value);
    }

    public IEnumerable<T> DistinctValues
    {
      get
      {
        foreach (var item in _set)
          yield return item.Key;
      }
    }

    public IEnumerable<T> AllValues
    {
      get
      {
        foreach (var pair in _set)
        {
          for (int i = 0; i < pair.Value; i++)
            yield return pair.Key;
        }
      }
    }
  }
}
