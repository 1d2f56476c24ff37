using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Convenience type for a dictionary keyed by fixed types. Automatically creates a
    /// slower lookup table for pure types and those derived from these pure types.
    /// Thread-safe. Backed by a locked dictionary.
    /// </summary>
    public sealed class Type3Dictionary<T>
    {
      private readonly Dictionary<Type3, T> _dic = new Dictionary<Type3, T>();
      private readonly HashSet<Type3> _derived = new HashSet<Type3>();
      private readonly HashSet<Type3> _failed = new HashSet<Type3>();

      /// <summary>
      /// Returns true if dic did not contain an entry with this key.
      /// If you are the first to add a <typeparamref name="T"/>, it will be the most-derived
      /// entry for its type, but in general it is best to add *only* your most-derived
      /// entry in a given hierarchy.
      /// </summary>
      public bool Add(Type typeA, Type typeB, Type typeC, T value)
      {
        var key = new Type3(typeA, typeB, typeC);
        lock (_dic)
        {
          // An explicit Add replaces a lookup-cached derived entry for the same triplet.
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

      /// <summary>
      /// Return true if a <typeparamref name="T"/> was found for <paramref name="typeA"/>.
      /// This method is slow for derived types the first time; after that the result
      /// is cached and the lookup is fast.
      /// </summary>
      public bool TryGet(Type typeA, Type typeB, Type typeC, out T value)
      {
        var triplet = new Type3(typeA, typeB, typeC);
        lock (_dic)
        {
          if (_dic.TryGetValue(triplet, out value))
          { return true; }

          if (_failed.Contains(triplet)) { return false; }

          // All three types must be assignable to the entry's types. The first match in dictionary
          // order wins, not necessarily the most specific one.
          foreach (var entry in _dic)
          {
            if (entry.Key.A.IsAssignableFrom(typeA) &&
                entry.Key.B.IsAssignableFrom(typeB) &&
                entry.Key.C.IsAssignableFrom(typeC))
            {
              value = entry.Value;
              // Reentrant lock; caching the match makes the next lookup a direct hit.
              AddDerived(triplet, entry.Value);
              return true;
            }
          }

          // Negative caching. If we have failed once for this type, then
          // we don't need to try again; even to throw an exception.
          _failed.Add(triplet);
          return false;
        }
      }
      public int Count => _dic.Count;
      public IEnumerable<(Type A, Type B, Type C)> All
      {
        get
        {
          List<Type3> keys;
          lock (_dic) { keys = new List<Type3>(_dic.Keys); }
          foreach (var key in keys)
          { yield return (key.A, key.B, key.C); }
        }
      }
      public IEnumerable<(Type A, Type B, Type C)> Pure
      {
        get
        {
          List<Type3> keys;
          HashSet<Type3> derived;
          lock (_dic)
          {
            keys = new List<Type3>(_dic.Keys);
            derived = new HashSet<Type3>(_derived);
          }
          foreach (var key in keys)
          {
            if (!derived.Contains(key))
            { yield return (key.A, key.B, key.C); }
          }
        }
      }
      public IEnumerable<(Type A, Type B, Type C)> Derived
      {
        get
        {
          List<Type3> derived;
          lock (_dic) { derived = new List<Type3>(_derived); }
          foreach (var key in derived)
          { yield return (key.A, key.B, key.C); }
        }
      }

      /// <summary>
      /// Used as a dictionary key with default struct equality over its three Type fields.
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
    }
}
