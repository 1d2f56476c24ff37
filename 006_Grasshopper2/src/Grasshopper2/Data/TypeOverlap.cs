using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Tracks the common base type and the shared interfaces of a sequence of types.
  /// </summary>
  public sealed class TypeOverlap
  {
    Type _mostRecent;
    readonly HashSet<Type> _history = new HashSet<Type>();
    readonly HashSet<Type> _interfaces = new HashSet<Type>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TypeOverlap" /> class.
    /// </summary>
    /// <param name="initial">The initial.</param>
    public TypeOverlap(Type initial)
    {
      CommonType = initial ?? throw new ArgumentNullException(nameof(initial));

      _mostRecent = initial;
      _history.Add(initial);

      _interfaces.UnionWith(initial.GetInterfaces());
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="Type" /> to <see cref="TypeOverlap" />.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    /// The result of the conversion.
    /// </returns>
    public static implicit operator TypeOverlap(Type type) => new TypeOverlap(type);

    /// <summary>
    /// Narrows CommonType to the nearest class that accepts both it and type, and intersects the
    /// shared interfaces. Returns Modified only if either of these changed.
    /// </summary>
    public Overlap Include(Type type)
    {
      if (type is null) throw new ArgumentNullException(nameof(type));
      // _mostRecent is updated before the history check, so a run of one type takes this fast path
      // every time.
      if (type == _mostRecent) return Overlap.Unchanged;

      _mostRecent = type;
      // A type seen before already shaped the overlap, so it cannot change it again.
      if (_history.Add(type) is false) return Overlap.Unchanged;

      bool changed = false;

      if (CommonType.IsAssignableFrom(type) is false)
      {
        changed = true;

        if (type.IsAssignableFrom(CommonType))
        {
          CommonType = type;
        }
        else
        {
          // Walks the base chain of type until an ancestor accepts CommonType. An interface has a
          // null BaseType, so it ends at object and logs an error.
          Type ancestor = type;

          do
          {
            ancestor = ancestor.BaseType;
            if (ancestor is null)
            {
              Logger.Add(Level.Error, "Possible impossible inheritance ancestor for: " + type.FullName);
              CommonType = typeof(object);
              break;
            }
          }
          while (ancestor.IsAssignableFrom(CommonType) is false);

          // After the break, ancestor is null and CommonType is already object.
          if (ancestor is object) CommonType = ancestor;
        }
      }

      // Once the interface set is empty it can never grow again, so the intersection is skipped.
      if (CommonInterfaceCount > 0)
      {
        int count = CommonInterfaceCount;

        _interfaces.IntersectWith(type.GetInterfaces());

        int countNew = CommonInterfaceCount;
        if (count != countNew) changed = true;
      }

      if (changed is false) return Overlap.Unchanged;
      return Overlap.Modified;
    }

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
      string @interface = string.Empty;

      if (CommonInterfaceCount > 0)
      {
        var names = new string[CommonInterfaceCount];
        int i = 0;

        foreach (Type type in _interfaces) names[i++] = type.Name;

        @interface = " : " + string.Join(", ", names);
      }

      string _base;

      if (CommonType.IsClass)
      {
             if (CommonType.IsSealed  ) _base = "sealed class ";
        else if (CommonType.IsAbstract) _base = "abstract class ";
        else                            _base = "class ";
      }
      else if (CommonType.IsInterface) _base = "interface ";
      else if (CommonType.IsEnum     ) _base = "enum ";
      else if (CommonType.IsValueType) _base = "struct ";
      else                             _base = "unknown ";


      return _base + CommonType.Name + @interface;
    }

    /// <summary>
    /// Gets the current common ancestor.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public Type CommonType { get; private set; }

    /// <summary>
    /// Gets the number of common interfaces.
    /// </summary>
    /// <value>
    /// The common interface count.
    /// </value>
    public int CommonInterfaceCount => _interfaces.Count;

    /// <summary>
    /// Gets the common interfaces.
    /// </summary>
    /// <value>
    /// The common interfaces.
    /// </value>
    public IEnumerable<Type> CommonInterfaces
    {
      get
      {
        foreach (Type type in _interfaces) yield return type;
      }
    }

    /// <summary>
    /// Null entries are skipped. Returns null when there is no constraint and no non-null entry.
    /// </summary>
    public static Type DetermineOverlap(IEnumerable collection, Type initialConstraint = null)
    {
      TypeOverlap overlap = null;
      
      if (initialConstraint is object)
      {
        // Nothing can widen object, so the collection is not scanned.
        if (initialConstraint == typeof(object)) return initialConstraint;
        overlap = new TypeOverlap(initialConstraint);
      }

      foreach (object entry in collection)
      {
        if (entry is null) continue;
        
        if (overlap is null) overlap = new TypeOverlap(entry.GetType());
        else if (overlap.Include(entry.GetType()) == Overlap.Modified && overlap.CommonType == typeof(object)) return overlap.CommonType;
      }

      if (overlap is null) return null;
      return overlap.CommonType;
    }
  }
}
