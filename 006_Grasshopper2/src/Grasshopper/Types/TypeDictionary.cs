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
  public sealed class TypeDictionary<T>
  {
    /// <summary>
    /// Add a value for a type. Returns false if the type already has a value of its own.
    /// </summary>
    /// <since>0.9.90</since>
    public bool Add(Type type, T value)
    {
      lock (_dic)
      {
        // A cached derived match is dropped, so an explicit registration takes its place.
        if (_derived.Contains(type))
        {
          _derived.Remove(type);
          _dic.Remove(type);
        }

        if (!_dic.ContainsKey(type))
        {
          _dic.Add(type, value);
          // Types that failed before may match now, so they are taken out of the failure cache.
          _failed.RemoveWhere(t => type.IsAssignableFrom(t));
          return true;
        }

        return false;
      }
    }

    private void AddDerived(Type type, T value)
    {
      lock (_dic)
      {
        if (!_dic.ContainsKey(type))
        {
          _dic.Add(type, value);
          _derived.Add(type);
          _failed.Remove(type);
        }
      }
    }

    private readonly Dictionary<Type, T> _dic = new Dictionary<Type, T>();
    private readonly HashSet<Type> _derived = new HashSet<Type>();
    private readonly HashSet<Type> _failed = new HashSet<Type>();

    public bool TryGet(Type type, out T value)
    {
      lock (_dic)
      {
        if (_dic.TryGetValue(type, out value))
        {
          return true;
        }
        // Known misses return at once without searching again.
        if (_failed.Contains(type))
        {
          return false;
        }
        // The first assignable entry found wins; dictionary order is not guaranteed, so with
        // several matching base types the choice is not fixed. Cached derived entries also take
        // part in the search.
        foreach (var entry in _dic)
        {
          if (entry.Key.IsAssignableFrom(type))
          {
            value = entry.Value;
            AddDerived(type, entry.Value);
            return true;
          }
        }
        // The miss is cached; later Add calls clear it for the type added and types derived
        // from it.
        _failed.Add(type);
        return false;
      }
    }

    public int Count
    {
      get { lock (_dic) return _dic.Count; }
    }

    public IEnumerable<Type> All
    {
      get
      {
        Type[] keys;
        lock (_dic) keys = _dic.Keys.ToArray();
        foreach (var type in keys) yield return type;
      }
    }

    /// <summary>
    /// Explicitly registered types only, leaving out the cached derived matches.
    /// </summary>
    public IEnumerable<Type> Pure
    {
      get
      {
        Type[] pure;
        lock (_dic) pure = _dic.Keys.Where(t => !_derived.Contains(t)).ToArray();
        foreach (var type in pure)
        {
          yield return type;
        }
      }
    }

    public IEnumerable<Type> Derived
    {
      get
      {
        Type[] derived;
        lock (_dic) derived = _derived.ToArray();
        foreach (var type in derived) yield return type;
      }
    }
  }
}
