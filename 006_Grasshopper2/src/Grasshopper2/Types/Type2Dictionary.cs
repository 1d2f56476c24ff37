using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Convenience type for a dictionary keyed by 2 fixed types.
    /// Automatically creates a slower lookup table for pure types and those derived
    /// from these pure types.
    /// Thread-safe. Backed by a locked dictionary.
    /// </summary>
    public sealed class Type2Dictionary<T>
    {
      private readonly Dictionary<Type2, T> _dic = new Dictionary<Type2, T>();
      private readonly HashSet<Type2> _derived = new HashSet<Type2>();
      private readonly HashSet<Type2> _failed = new HashSet<Type2>();

      /// <summary>
      /// Returns true if dic did not contain an entry with this key.
      /// If you are the first to add a <typeparamref name="T"/>, it will be the most-derived
      /// entry for its type, but in general it is best to add *only* your most-derived
      /// entry in a given hierarchy.
      /// </summary>
      public bool Add(Type typeA, Type typeB, T value)
      {
        var key = new Type2(typeA, typeB);
        // The key is built outside the lock; it is an immutable struct.
        lock (_dic)
        {
          // An explicit Add replaces an entry that was only cached from a base-type match.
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

      /// <summary>
      /// Return true if a <typeparamref name="T"/> was found for <paramref name="typeA"/>.
      /// This method is slow for derived types the first time; after that the result
      /// is cached and the lookup is fast.
      /// </summary>
      public bool TryGet(Type typeA, Type typeB, out T value)
      {
        var pair = new Type2(typeA, typeB);
        lock (_dic)
        {
          if (_dic.TryGetValue(pair, out value))
          { return true; }

          if (_failed.Contains(pair)) { return false; }

          // Both types must be assignable to the entry's types. The first match in dictionary
          // order wins, which need not be the closest pair.
          foreach (var entry in _dic)
          {
            if (entry.Key.A.IsAssignableFrom(typeA) && entry.Key.B.IsAssignableFrom(typeB))
            {
              value = entry.Value;
              // Reentrant lock; the match is cached so the next lookup is a direct hit.
              AddDerived(pair, entry.Value);
              return true;
            }
          }

          // Negative caching. If we have failed once for this type, then
          // we don't need to try again; even to throw an exception.
          _failed.Add(pair);
          return false;
        }
      }
      public int Count => _dic.Count;
      public IEnumerable<(Type A, Type B)> All
      {
        get
        {
          List<Type2> keys;
          lock (_dic) { keys = new List<Type2>(_dic.Keys); }
          foreach (var key in keys)
          { yield return (key.A, key.B); }
        }
      }
      public IEnumerable<(Type A, Type B)> Pure
      {
        get
        {
          List<Type2> keys;
          HashSet<Type2> derived;
          lock (_dic)
          {
            keys = new List<Type2>(_dic.Keys);
            derived = new HashSet<Type2>(_derived);
          }
          foreach (var key in keys)
          {
            if (!derived.Contains(key))
            { yield return (key.A, key.B); }
          }
        }
      }
      public IEnumerable<(Type A, Type B)> Derived
      {
        get
        {
          List<Type2> derived;
          lock (_dic) { derived = new List<Type2>(_derived); }
          foreach (var key in derived)
          { yield return (key.A, key.B); }
        }
      }
      /// <summary>
      /// Used as a dictionary key with default struct equality over its two Type fields.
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
    }
}
