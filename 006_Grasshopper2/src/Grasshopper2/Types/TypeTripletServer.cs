/*
 * Holds values keyed by TypeTriplet in one dictionary guarded by a single lock object, so each
 * access to the table happens under that lock. Lookups by triplet are exact and rest on
 * TypeTriplet's type-identity equality. AllA widens a search over the first type to its base
 * classes and interfaces. All and AllA copy the keys under the lock and work from the copy
 * afterwards.
 */
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Stores and retrieves triplets of types derived from a given type. Note this algoirthm does
    /// not inherently support multiple-found types.
    /// </summary>
    public sealed class TypeTripletServer<T>
    {
      /// <summary>
      /// Add, lookups, enumerations and counts take _lock.
      /// </summary>
      private readonly Dictionary<TypeTriplet, T> _triplets = new Dictionary<TypeTriplet, T>();
      private readonly object _lock = new object();

      public int Count { get { lock (_lock) { return _triplets.Count; } } }

      /// <summary>
      /// Matches the first type exactly; triplets whose first type merely derives from a are not
      /// counted.
      /// </summary>
      public int CountA(Type a)
      {
        if (a is null) { throw new ArgumentNullException(nameof(a)); }
        int count = 0;
        lock (_lock)
        foreach (var t in _triplets.Keys)
        {
          if (t.TypeA == a) { count++; }
        }
        return count;
      }
      public int CountB(Type b)
      {
        if (b is null) { throw new ArgumentNullException(nameof(b)); }
        int count = 0;
        lock (_lock)
        foreach (var t in _triplets.Keys)
        {
          if (t.TypeB == b) { count++; }
        }
        return count;
      }
      public int CountC(Type c)
      {
        if (c is null) { throw new ArgumentNullException(nameof(c)); }
        int count = 0;
        lock (_lock)
        foreach (var t in _triplets.Keys)
        {
          if (t.TypeC == c) { count++; }
        }
        return count;
      }

      public IEnumerable<TypeTriplet> All
      {
        // Returns a snapshot array, so later additions do not show up in it.
        get { lock (_lock) { return _triplets.Keys.ToArray(); } }
      }

      /// <summary>
      /// Gets all the triplets sharing the given first <paramref name="typeOfA"/>.
      /// The result is ordered from most-derived to abstract.
      /// </summary>
      public IEnumerable<TypeTriplet> AllA(Type typeOfA)
      {
        // Because AllA is an iterator, it does no work until enumerated, and the key snapshot is
        // taken at that point.
        var hierarchy = new TypeHierarchy(typeOfA);
        TypeTriplet[] keys;
        lock (_lock) { keys = _triplets.Keys.ToArray(); }
        foreach (var key in keys)
        {
          // Exact matches come first, then matches on each base class, then on each interface, in
          // the order TypeHierarchy lists them.
          if (key.TypeA == hierarchy.Type)
          { yield return key; }
        }

        foreach (var baseClass in hierarchy.BaseClasses)
        {
          foreach (var key in keys)
          {
            if (key.TypeA == baseClass)
            { yield return key; }
          }
        }
        foreach (var baseClass in hierarchy.Interfaces)
        {
          foreach (var key in keys)
          {
            if (key.TypeA == baseClass)
            { yield return key; }
          }
        }
      }

      public bool Has(TypeTriplet triplet)
      {
        lock (_lock) { return _triplets.ContainsKey(triplet); }
      }

      /// <param name="triplet">Cannot be null.</param>
      public bool Get(TypeTriplet triplet, out T value)
      {
        lock (_lock) { return _triplets.TryGetValue(triplet, out value); }
      }

      public bool Add(TypeTriplet triplet, T value)
      {
        lock (_lock)
        {
          // An existing triplet keeps its value; the new one is dropped and false returned.
          if (_triplets.ContainsKey(triplet)) { return false; }

          _triplets.Add(triplet, value);
          return true;
        }
      }
    }
}
