using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Parameters.Hints;
using System.Collections;

namespace Grasshopper.Types
{
  /// <summary>
  /// Represents a Dictionary that stores values by type triplet.
  /// </summary>
  /// <since>0.9.90.0</since>
  public sealed class TypeTripletServer<T>
  {
    /// <summary>
    /// Writes, Has, Get, the enumerations and the counts take the lock.
    /// </summary>
    private readonly Dictionary<TypeTriplet, T> _triplets = new Dictionary<TypeTriplet, T>();
    private readonly object _lock = new object();

    /// <summary>
    /// Gets the number of triplets in this server.
    /// </summary>
    /// <since>0.9.90</since>
    public int Count { get { lock (_lock) return _triplets.Count; } }

    /// <summary>
    /// Gets the number of type triplets associated with a specific type A.
    /// </summary>
    /// <since>0.9.90</since>
    public int CountA(Type a)
    {
      // Counts only exact TypeA matches; base classes and interfaces are not counted.
      if (a == null) throw new ArgumentNullException(nameof(a));
      var count = 0;
      lock (_lock)
      foreach (var triplet in _triplets.Keys)
        if (triplet.TypeA == a)
          count++;
      return count;
    }

    /// <summary>
    /// Gets the number of type triplets associated with a specific type B.
    /// </summary>
    /// <since>0.9.90</since>
    public int CountB(Type b)
    {
      if (b == null) throw new ArgumentNullException(nameof(b));
      var count = 0;
      lock (_lock)
      foreach (var triplet in _triplets.Keys)
        if (triplet.TypeB == b)
          count++;
      return count;
    }

    /// <summary>
    /// Gets the number of type triplets associated with a specific type C.
    /// </summary>
    /// <since>0.9.90</since>
    public int CountC(Type c)
    {
      if (c == null) throw new ArgumentNullException(nameof(c));
      var count = 0;
      lock (_lock)
      foreach (var triplet in _triplets.Keys)
        if (triplet.TypeC == c)
          count++;
      return count;
    }

    /// <summary>
    /// Gets all type triplets in this server.
    /// </summary>
    /// <since>0.9.90</since>
    public IEnumerable<TypeTriplet> All
    {
      get
      {
        // A copy, so callers can enumerate while triplets are added.
        lock (_lock)
          return _triplets.Keys.ToArray();
      }
    }

    /// <summary>
    /// Gets all type triplets in this server where the triplet own type A is
    /// equal to the specified type, one of its base classes or one of its interfaces.
    /// </summary>
    /// <since>0.9.90</since>
    public IEnumerable<TypeTriplet> AllA(Type typeOfA)
    {
      // Yields in order of exact type, then base classes, then interfaces, so closer matches come
      // first.
      var hierarchy = new TypeHierarchy(typeOfA);
      TypeTriplet[] keys;
      lock (_lock)
        keys = _triplets.Keys.ToArray();
      foreach (var triplet in keys)
      {
        if (triplet.TypeA == hierarchy.Type)
          yield return triplet;
      }

      {
        foreach (var baseClass in hierarchy.BaseClasses)
        {
          foreach (var triplet in keys)
          {
            if (triplet.TypeA == baseClass)
              yield return triplet;
          }
        }
      }

      {
        foreach (var baseClass in hierarchy.Interfaces)
        {
          foreach (var triplet in keys)
          {
            if (triplet.TypeA == baseClass)
              yield return triplet;
          }
        }
      }
    }

    public bool Has(TypeTriplet triplet) { lock (_lock) return _triplets.ContainsKey(triplet); }
    public bool Get(TypeTriplet triplet, out T value) { lock (_lock) return _triplets.TryGetValue(triplet, out value); }

    public bool Add(TypeTriplet triplet, T value)
    {
      lock (_lock)
      {
        // The first value for a triplet is kept; a second Add returns false.
        if (_triplets.ContainsKey(triplet))
          return false;
        _triplets.Add(triplet, value);
        return true;
      }
    }
  }
}
