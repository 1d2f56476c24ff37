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
  public sealed class Type3Dictionary<T>
  {
    private readonly Dictionary<Type3, T> _dic = new Dictionary<Type3, T>();
    private readonly HashSet<Type3> _derived = new HashSet<Type3>();
    private readonly HashSet<Type3> _failed = new HashSet<Type3>();

    /// <summary>
    /// Default struct equality over A, B and C serves as the key comparison.
    /// </summary>
    private struct Type3
    {
      public readonly Type A;
      public readonly Type B;
      public readonly Type C;

      public Type3(Type a, Type b, Type c)
      {
        A = a;
        B = b;
        C = c;
      }
    }

    /// <summary>
    /// Add a value for a triplet of types. Returns false if the triplet already has a value of its own.
    /// </summary>
    /// <since>0.9.90</since>
    public bool Add(Type typeA, Type typeB, Type typeC, T value)
    {
      var key = new Type3(typeA, typeB, typeC);
      
      lock (_dic)
      {
        // A cached derived match gives way to an explicit registration of the same triplet.
        if (_derived.Contains(key))
        {
          _derived.Remove(key);
          _dic.Remove(key);
        }

        if (!_dic.ContainsKey(key))
        {
          _dic.Add(key, value);
          // A new registration may satisfy earlier misses, so the failure cache is emptied.
          _failed.Clear();
          return true;
        }

        return false;
      }
    }

    private void AddDerived(Type3 triplet, T value)
    {
      lock (_dic)
      {
        if (!_dic.ContainsKey(triplet))
        {
          _dic.Add(triplet, value);
          _derived.Add(triplet);
          _failed.Remove(triplet);
        }
      }
    }

    public bool TryGet(Type typeA, Type typeB, Type typeC, out T value)
    {
      var key = new Type3(typeA, typeB, typeC);
      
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
          // All three types must be assignable; the first match found is cached as a derived
          // entry.
          if (entry.Key.A.IsAssignableFrom(typeA) && entry.Key.B.IsAssignableFrom(typeB) && entry.Key.C.IsAssignableFrom(typeC))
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

    public IEnumerable<(Type,Type,Type)> All
    {
      get
      {
        Type3[] keys;
        lock (_dic) keys = _dic.Keys.ToArray();
        foreach (var type in keys) yield return (type.A, type.B,type.C);
      }
    }

    public IEnumerable<(Type,Type,Type)> Pure
    {
      get
      {
        Type3[] pure;
        lock (_dic) pure = _dic.Keys.Where(t => !_derived.Contains(t)).ToArray();
        foreach (var type in pure)
        {
          yield return (type.A, type.B, type.C);
        }
      }
    }

    public IEnumerable<(Type,Type,Type)> Derived
    {
      get
      {
        Type3[] derived;
        lock (_dic) derived = _derived.ToArray();
        foreach (var type in derived) yield return (type.A, type.B, type.C);
      }
    }
  }
}
