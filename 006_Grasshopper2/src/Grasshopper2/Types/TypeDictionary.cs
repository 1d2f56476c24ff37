using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Convenience type for a dictionary keyed by fixed types.
    /// Automatically creates a slower lookup table for pure types and those derived
    /// from these pure types.
    /// Thread-safe. Backed by a locked dictionary.
    /// </summary>
    public sealed class TypeDictionary<T>
    {
      private readonly Dictionary<Type, T> _dic = new Dictionary<Type, T>();
      private readonly HashSet<Type> _derived = new HashSet<Type>();
      private readonly HashSet<Type> _failed = new HashSet<Type>();

      /// <summary>
      /// Returns true if dic did not contain an entry with this key.
      /// If you are the first to add a <typeparamref name="T"/>, it will be the most-derived
      /// entry for its type, but in general it is best to add *only* your most-derived
      /// entry in a given hierarchy.
      /// </summary>
      public bool Add(Type type, T value)
      {
        // The lock on _dic guards all three collections.
        lock (_dic)
        {
          // An explicit Add replaces an entry that was only cached from a base-type match.
          if (_derived.Contains(type))
          {
            _derived.Remove(type);
            _dic.Remove(type);
          }

          if (!_dic.ContainsKey(type))
          {
            _dic.Add(type, value);
            // Clears the negative cache for this type and types derived from it, so a later
            // TryGet finds them.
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

      /// <summary>
      /// Return true if a <typeparamref name="T"/> was found for <paramref name="type"/>.
      /// This method is slow for derived types the first time; after that the result
      /// is cached and the lookup is fast.
      /// </summary>
      public bool TryGet(Type type, out T value)
      {
        lock (_dic)
        {
          if (_dic.TryGetValue(type, out value))
          { return true; }

          if (_failed.Contains(type)) { return false; }

          // The first assignable entry in dictionary enumeration order wins, not the closest base
          // type. That is why only the most-derived entry of a hierarchy should be added.
          foreach (var entry in _dic)
          {
            if (entry.Key.IsAssignableFrom(type))
            {
              value = entry.Value;
              // AddDerived re-enters the lock already held; Monitor locks are reentrant.
              AddDerived(type, entry.Value);
              return true;
            }
          }

          // Negative caching. If we have failed once for this type, then
          // we don't need to try again; even to throw an exception.
          _failed.Add(type);
          return false;
        }
      }
      public int Count
      { get { lock (_dic) return _dic.Count; } }
      public IEnumerable<Type> All
      { get
        {
          Type[] keys;
          lock (_dic) keys = _dic.Keys.ToArray();
          foreach (var key in keys)
          { yield return key; }
        }
      }
      /// <summary>
      /// Pure keys are those added through Add rather than cached from a lookup.
      /// </summary>
      public IEnumerable<Type> Pure
      { get
        {
          Type[] pure;
          lock (_dic) pure = _dic.Keys.Where(t => !_derived.Contains(t)).ToArray();
          foreach (var key in pure)
          { yield return key; }
        }
      }
      public IEnumerable<Type> Derived
      { get
        {
          Type[] derived;
          lock (_dic) derived = _derived.ToArray();
          foreach (var key in derived)
          { yield return key; }
        }
      }
    }
}
