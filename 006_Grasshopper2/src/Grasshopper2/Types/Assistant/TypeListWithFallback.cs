/*
 * Maps types to assistants behind a private lock, with a fallback that adapts an existing entry to
 * a type that has none. TryGetOrMake checks the exact type, then the type's base classes and then
 * its interfaces in TypeHierarchy order. It passes the first registered match to the Reimplement
 * delegate and stores the result, so the next lookup is direct.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Assistant
{
  class TypeListWithFallback<T>
  {
    private readonly object _lock = new object();
    private readonly Dictionary<Type, T> _dictionary = new Dictionary<Type, T>();

    public TypeListWithFallback(ReimplementDelegate reimplement)
    {
      Reimplement = reimplement ?? throw new ArgumentNullException(nameof(reimplement));
    }

    private ReimplementDelegate Reimplement { get; }

    /// <summary>
    /// Replaces any existing entry instead of throwing on a duplicate.
    /// </summary>
    public void Add(Type type, T instance)
    {
      lock (_lock)
      {
        _dictionary.Remove(type);
        _dictionary.Add(type, instance);
      }
    }
    public bool TryGet(Type type, out T instance)
    {
      lock (_lock) return _dictionary.TryGetValue(type, out instance);
    }
    public bool TryGetOrMake(Type type, out T instance)
    {
      lock (_lock)
      {
        if (_dictionary.TryGetValue(type, out instance)) return true;
        instance = TryMake(type);
        // A null from Reimplement is not stored, so the search runs again on the next call.
        if (instance != null)
        {
          _dictionary.Add(type, instance);
          return true;
        }
      }
      instance = default;
      return false;
    }

    /// <summary>
    /// Runs inside TryGetOrMake's lock and reads the dictionary directly.
    /// </summary>
    private T TryMake(Type type)
    {
      if (type == null) return default;
      TypeHierarchy th = new TypeHierarchy(type);
      foreach (Type baseClass in th.BaseClasses)
      {
        if (_dictionary.TryGetValue(baseClass, out T ta)) return Reimplement(ta, baseClass, type);
      }
      foreach (Type baseInterface in th.Interfaces)
      {
        if (_dictionary.TryGetValue(baseInterface, out T ta)) return Reimplement(ta, baseInterface, type);
      }
      return default;
    }

    public delegate T ReimplementDelegate(T baseImplementation, Type baseType, Type targetType);
  }
}
