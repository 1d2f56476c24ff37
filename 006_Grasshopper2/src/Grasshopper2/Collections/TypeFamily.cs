using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  /// <summary>
  /// Provides a static collection of types that all derive from the same type.
  /// </summary>
  /// <typeparam name="T">The type that this TypeCollection represents.</typeparam>
  public sealed class TypeFamily<T> where T : IStorable
  {
    /// <summary>
    /// Take note!! All private variables should point at completely disconnected instances every time
    /// they change! The reason for this is simple. We have calling to Invoke applications and scripting
    /// applications seeking types of <see cref="Element"/> in this type family in parallel loops.
    /// By disconnecting all internal datastructure references when we modify the internal datastructures,
    /// we can avoid having to worry about thread safety.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Each write replaces _guids and _types with new arrays instead of changing them in place.
    /// Readers that use only one array take a local copy of the reference and never lock; readers that
    /// need both arrays together take the lock.
    /// </summary>
    private readonly Type _type = typeof(T);
    private Guid[] _guids;
    private Type[] _types;

    public int Count
    {
      get
      {
        if (_guids is null)
          return 0;

        return _guids.Length;
      }
    }
    public IEnumerable<Guid> Identifiers
    {
      get
      {
        var ids = _guids;
        if (ids is null)
          yield break;

        for (int i = 0; i < ids.Length; i++)
          yield return ids[i];
      }
    }

    /// <summary>
    /// This reads both _guids and _types, so it takes the lock to see them from the same write.
    /// </summary>
    public Type this[Guid id]
    {
      get
      {
        lock (_lock)
        {
          if (Count == 0)
            return null;

          int index = Array.BinarySearch(_guids, id);
          if (index < 0)
            return null;

          return _types[index];
        }
      }
    }

    public bool HasGuid(Guid id)
    {
      var ids = _guids;
      if (ids is null)
        return false;

      int index = Array.BinarySearch(ids, id);
      return index >= 0;
    }

    public bool HasType(Type type)
    {
      var types = _types;
      if (types is null)
        return false;

      return types.Contains(type);
    }

    public bool Add(Type type)
    {
      if (!IO.TryGetIoId(type, out var id))
        return false;

      return Add(id, type);
    }

    public bool Add(Guid guid, Type type)
    {
      if (type is null)
        throw new ArgumentNullException(nameof(type));

      if (!type.IsKindOf(_type))
        throw new InvalidCastException($"The type '{type}' is not a kind of '{_type}'.");

      lock (_lock)
      {
        // Duplicate the internal references.
        var ids = _guids;
        var types = _types;

        if (ids is null || ids.Length == 0)
        {
          _guids = new Guid[1] { guid };
          _types = new Type[1] { type };
          return true;
        }

        // _guids stays sorted so that BinarySearch works. The bitwise complement of a miss is the
        // position where the new id keeps that order.
        int index = Array.BinarySearch(ids, guid);
        if (index >= 0)
          return false;  // This type was already registered with Grasshopper.

        // Find correct insertion index.
        index = ~index;

        // Insert builds a new array, so readers still holding the old arrays see a complete,
        // unchanged snapshot.
        ids = ids.Insert(index, guid);
        types = types.Insert(index, type);

        _guids = ids;
        _types = types;
      }

      return true;
    }

    public Type[] AddRange(params Type[] types)
    {
      var ids = new Guid[types.Length];

      int index;
      // Types with no IO id are dropped from both arrays, and the index steps back so the shifted
      // element is checked next.
      for (index = 0; index < types.Length; index++)
      {
        if (IO.TryGetIoId(types[index], out var id))
          ids[index] = id;
        else
        {
          types = types.RemoveAt(index);
          ids = ids.RemoveAt(index);
          index--;
        }
      }

      return AddRange(ids, types);
    }

    public Type[] AddRange(Guid[] guids, Type[] types)
    {
      if (guids.Length != types.Length)
        throw new ArgumentException("The 'ids' and 'types' arrays must be of equal size.");

      // If there's only one element, there's really no sorting that needs to be done.
      if (guids.Length == 0)
        return types;
      if (guids.Length == 1)
      {
        if (Add(guids[0], types[0]))
          return types;

        return new Type[0];
      }

      // Check for faulty type instances.
      for (int i = 0; i < types.Length; i++)
      {
        if (types[i] is null)
          throw new ArgumentNullException("One of the type instances is null.");
        if (!types[i].IsKindOf(_type))
          throw new InvalidCastException($"The type '{types[i]}' is not a kind of '{_type}'.");
      }

      // Sorting by guid puts equal guids next to each other, so the loop below can drop later
      // duplicates within this batch.
      Array.Sort(guids, types);
      for (int i = 1; i < guids.Length; i++)
      {
        if (guids[i] == guids[i - 1])
        {
          guids = guids.RemoveAt(i);
          types = types.RemoveAt(i);
          i--;
        }
      }

      lock (_lock)
      {
        // Ids that are already registered are logged and dropped. The returned array lists only
        // the types that were actually added.
        for (int i = 0; i < guids.Length; i++)
        {
          if (HasGuid(guids[i]))
          {
            Logger.Add(Level.Error, $"A duplicate type identifier ({guids[i]}) has been found for: '{types[i]}'.");
            types = types.RemoveAt(i);
            guids = guids.RemoveAt(i);
            i--;
          }
        }

        if (guids.Length == 0)
          return new Type[0];

        // Duplicate the reference to make this whole method thread safe.
        // It is no problem to simply add a [Guid, Type] pair to a pair of arrays.
        // We simply re-slice the arrays to include one more.

        if (Count == 0)
        {
          _guids = guids.Duplicate();
          _types = types.Duplicate();
          return types;
        }

        // The new pairs are prepended and then the whole array is sorted again, which keeps the
        // BinarySearch invariant.
        var ids = _guids.Insert(0, guids);
        var conv = _types.Insert(0, types);
        Array.Sort(ids, conv);

        _guids = ids;
        _types = conv;
        return types;
      }
    }

    /// <summary>
    /// If the family is empty, _guids is null and BinarySearch throws instead of raising
    /// KeyNotFoundException.
    /// </summary>
    public T Instantiate(Guid id, params object[] arguments)
    {
      int index = -1;
      Type type = null;

      lock (_lock)
      {
        index = Array.BinarySearch(_guids, id);
        if (index < 0)
          throw new KeyNotFoundException($"There is no type associated with '{id}'");

        type = _types[index];
      }

      var instance = Activator.CreateInstance(type, arguments);
      if (instance is T result)
        return result;

      throw new InvalidCastException($"Instance is of type '{instance.GetType()}' which conflicts with the constraint '{_type}'.");
    }

    public bool TryInstantiate(Guid id, out T instance, params object[] arguments)
    {
      try
      {
        instance = Instantiate(id, arguments);
        return true;
      }
      catch
      {
        instance = default;
        return false;
      }
    }
  }
}
