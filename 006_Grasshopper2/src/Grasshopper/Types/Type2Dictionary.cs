using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Parameters.Hints;
using System.Collections;

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a Dictionary that indexes derived types based off basetypes.
  /// </summary>
  /// <since>0.9.90.0</since>
  public sealed class Type2Dictionary<T>
  {
    private readonly Dictionary<Type2, T> _dic = new Dictionary<Type2, T>();
    private readonly HashSet<Type2> _derived = new HashSet<Type2>();
    private readonly HashSet<Type2> _failed = new HashSet<Type2>();

    /// <summary>
    /// Default struct equality compares A and B, which makes this usable as a dictionary key.
    /// </summary>
    private struct Type2
    {
      public readonly Type A;
      public readonly Type B;

      public Type2(Type a, Type b)
      {
        A = a;
        B = b;
      }
    }

    /// <summary>
    /// Add a value for a pair of types. Returns false if the pair already has a value of its own.
    /// </summary>
    /// <since>0.9.90</since>
    public bool Add(Type typeA, Type typeB, T value)
    {
      var key = new Type2(typeA, typeB);
      
      lock (_dic)
      {
        // An explicit add replaces a cached derived match for the same pair.
        if (_derived.Contains(key))
        {
          _derived.Remove(key);
          _dic.Remove(key);
        }

        if (!_dic.ContainsKey(key))
        {
          _dic.Add(key, value);
          // Clears all cached misses, since the new pair may match pairs that failed before.
          _failed.Clear();
          return true;
        }

        return false;
      }
    }

    private void AddDerived(Type2 pair, T value)
    {
      lock (_dic)
      {
        if (!_dic.ContainsKey(pair))
        {
          _dic.Add(pair, value);
          _derived.Add(pair);
          _failed.Remove(pair);
        }
      }
    }

    public bool TryGet(Type typeA, Type typeB, out T value)
    {
      var key = new Type2(typeA, typeB);
      
      lock (_dic)
      {
        // First case, we have asked this before.
        if (_dic.TryGetValue(key, out value))
        {
          return true;
        }
        
        // Second case, we've asked this before and we failed.
        if (_failed.Contains(key))
        {
          return false;
        }

        // Third case, linear search through all our registered entries.
        foreach (var entry in _dic)
        {
          // Both types must be assignable; the first matching entry in dictionary order is used
          // and cached.
          if (entry.Key.A.IsAssignableFrom(typeA) && entry.Key.B.IsAssignableFrom(typeB))
          {
            value = entry.Value;
            AddDerived(key, entry.Value);
            return true;
          }
        }
        
        // Last case, we did not find a match.
        _failed.Add(key);
        return false;
      }
    }

    public int Count
    {
      get { return _dic.Count; }
    }

    public IEnumerable<(Type, Type)> All
    {
      get
      {
        Type2[] keys;
        lock (_dic) keys = _dic.Keys.ToArray();
        foreach (var type in keys) yield return (type.A, type.B);
      }
    }

    public IEnumerable<(Type, Type)> Pure
    {
      get
      {
        Type2[] pure;
        lock (_dic) pure = _dic.Keys.Where(t => !_derived.Contains(t)).ToArray();
        foreach (var type in pure)
        {
          yield return (type.A, type.B);
        }
      }
    }

    public IEnumerable<(Type,Type)> Derived
    {
      get
      {
        Type2[] derived;
        lock (_dic) derived = _derived.ToArray();
        foreach (var type in derived) yield return (type.A, type.B);
      }
    }
  }
}
