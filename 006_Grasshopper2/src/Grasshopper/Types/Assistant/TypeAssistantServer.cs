using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

using Grasshopper.Bake;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Maths;

namespace Grasshopper.Types.Assistant
{
  /// <summary>
  /// Type assistants maintain canonical methods for all ube types.
  /// </summary>
  public static class TypeAssistantServer
  {
    /// <summary>
    /// Holds one lookup result so repeated lookups of the same type can skip the dictionary. It is
    /// replaced as a whole object, so readers always see a matching Type and Assistant pair.
    /// </summary>
    private sealed class SearchResult
    {
      public SearchResult(Type type, ITypeAssistant assistant)
      {
        Type = type;
        Assistant = assistant;
      }
      public Type Type { get; }
      public ITypeAssistant Assistant { get; }
    }

    /// <summary>
    /// Guards only the check-then-add sequence in the Register overloads. Each TypeListWithFallback
    /// also takes its own internal lock for single reads and writes.
    /// </summary>
    private static readonly object _lock = new object();

    // 2020-12-30: EXPERIMENTAL: Bake Assistants
    private static readonly Dictionary<Type, Type> _bakeAssistants = new Dictionary<Type, Type>();

    /// <summary>
    /// Each list is given a factory that wraps a base-type assistant so it can act for a derived
    /// type. TryGetOrMake calls it when no exact entry exists.
    /// </summary>
    private static readonly TypeListWithFallback<ITypeAssistant> _typeAssistants = new TypeListWithFallback<ITypeAssistant>(ReimplementTypeAssistant);
    private static readonly TypeListWithFallback<ICurveAssistant> _curveAssistants = new TypeListWithFallback<ICurveAssistant>(ReimplementCurveAssistant);
    private static readonly TypeListWithFallback<ISurfaceAssistant> _surfaceAssistants = new TypeListWithFallback<ISurfaceAssistant>(ReimplementSurfaceAssistant);
    /// <summary>
    /// Single-entry cache shared by Find and FindByType. It is read into a local first, so a
    /// concurrent overwrite cannot mix the type of one result with the assistant of another.
    /// </summary>
    private static SearchResult _previous = null;

    /// <summary>
    /// Reimplements a type assistant.
    /// </summary>
    /// <param name="baseImplementation">Existing type assistant.</param>
    /// <param name="baseType">Type that baseImplementation is attached to.</param>
    /// <param name="targetType">Type that this assistant must be attached to.</param>
    /// <returns></returns>
    private static ITypeAssistant ReimplementTypeAssistant(
      ITypeAssistant baseImplementation,
      Type baseType, Type targetType)
    {
      // Builds ReimplementedTypeAssistant<targetType, baseType> and passes the existing assistant
      // as the only constructor argument. The "as" cast yields null if the created object is not
      // an ITypeAssistant.
      return Activator.CreateInstance(
        typeof(ReimplementedTypeAssistant<,>)
          .MakeGenericType(targetType, baseType),
        baseImplementation) as ITypeAssistant;
    }
    /// <summary>
    /// Reimplements a curve assistant.
    /// </summary>
    /// <param name="baseImplementation">Existing type assistant.</param>
    /// <param name="baseType">Type that baseImplementation is attached to.</param>
    /// <param name="targetType">Type that this assistant must be attached to.</param>
    /// <returns></returns>
    private static ICurveAssistant ReimplementCurveAssistant(
        ICurveAssistant baseImplementation,
        Type baseType, Type targetType)
    {
      // Same construction as the type assistant factory, but for curve assistants. The generic
      // arguments are ordered target type first, then base type.
      return Activator.CreateInstance(
        typeof(ReimplementedCurveAssistant<,>)
          .MakeGenericType(targetType, baseType),
        baseImplementation) as ICurveAssistant;
    }
    /// <summary>
    /// Reimplements a surface assistant.
    /// </summary>
    /// <param name="baseImplementation">Existing type assistant.</param>
    /// <param name="baseType">Type that baseImplementation is attached to.</param>
    /// <param name="targetType">Type that this assistant must be attached to.</param>
    /// <returns></returns>
    private static ISurfaceAssistant ReimplementSurfaceAssistant(
        ISurfaceAssistant baseImplementation,
        Type baseType, Type targetType)
    {
      // Same construction as the type assistant factory, but for surface assistants. The generic
      // arguments are ordered target type first, then base type.
      return Activator.CreateInstance(
        typeof(ReimplementedSurfaceAssistant<,>)
          .MakeGenericType(targetType, baseType),
        baseImplementation) as ISurfaceAssistant;
    }

    /// <summary>
    /// Gets a type assistant by the type managed by that assistant.
    /// </summary>
    /// <typeparam name="T">Type of the assistant to retrieve.</typeparam>
    /// <returns>Assistant based on type T.</returns>
    public static ITypeAssistant<T> Find<T>()
    {
      Type type = typeof(T);
      SearchResult result = _previous;
      // Cache hit. The "as" cast returns null when the stored assistant does not implement
      // ITypeAssistant<T>.
      if (result is object && result.Type == type) { return result.Assistant as ITypeAssistant<T>; }
      // Find checks only the exact type. Unlike FindByType, it never falls back to interfaces or
      // base classes.
      if (_typeAssistants.TryGet(type, out var assistant)) { _previous = new SearchResult(type, assistant); return assistant as ITypeAssistant<T>; }
      return null;
    }

    /// <summary>
    /// Gets an assistant based on a type.
    /// </summary>
    /// <param name="type">Type of the assistant to retrieve.</param>
    /// <returns>Assistant based on the type, null if not found.</returns>
    public static ITypeAssistant FindByType(Type type)
    {
      // Unlike FindByValue, a null type is treated as a caller error rather than a miss.
      if (type is null) { throw new ArgumentNullException(nameof(type)); }

      SearchResult result = _previous;
      if (result is object && result.Type == type) { return result.Assistant; }
      // Lookup order is exact type, then interfaces in the order GetInterfaces returns them, then
      // base classes from nearest to farthest.
      if (_typeAssistants.TryGet(type, out var assistant)) { _previous = new SearchResult(type, assistant); return assistant; }

      // Search for interfaces
      foreach (var iface in type.GetInterfaces())
      {
        // The cache is keyed on the original type, so the next lookup of the same concrete type
        // skips the interface scan.
        if (_typeAssistants.TryGet(iface, out assistant)) { _previous = new SearchResult(type, assistant); return assistant; }
      }

      do
      {
        type = type.BaseType;
        // An assistant registered for object is never found through the base-class walk, because
        // the walk stops before it reaches object.
        if (type is null || type == typeof(object)) { return null; }
      }
      while (!_typeAssistants.TryGet(type, out assistant));

      // At this point "type" has been reassigned to the base class that matched, so the cache
      // entry is keyed on that base class.
      _previous = new SearchResult(type, assistant);
      return assistant;
    }

    /// <summary>
    /// Gets an assistant based on a value.
    /// </summary>
    /// <param name="value">Type of this object will be used to retrieve an assistant.</param>
    /// <returns>Assistant based on the type of the object, null if not found.</returns>
    public static ITypeAssistant FindByValue(object value)
    {
      // A null value has no type, so it yields no assistant instead of throwing.
      if (value is null) { return null; }
      return FindByType(value.GetType());
    }

    /// <summary>
    /// Gets a curve assistant by target type.
    /// </summary>
    /// <param name="type">The type of curve that is under consideration.</param>
    /// <param name="assistant">The retrieved curve assistant or null if retrival failed.</param>
    public static void FindCurveAssistant(Type type, out ICurveAssistant assistant)
    {
      if (type is null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      // Curve lookup checks base classes before interfaces, which is the reverse of FindByType.
      // Leaves "assistant" null when nothing matches.
      if (_curveAssistants.TryGet(type, out assistant)) { return; }
      for (Type baseClass = type.BaseType; baseClass != null; baseClass = baseClass.BaseType)
      {
        // Stores a reimplementation of the base-class match under the derived type so later lookups
        // hit directly. Interface matches below are not stored this way.
        if (_curveAssistants.TryGet(baseClass, out assistant)) { var wrapped = ReimplementCurveAssistant(assistant, baseClass, type); if (wrapped is object) { _curveAssistants.Add(type, wrapped); } return; }
      }

      foreach (Type intf in type.GetInterfaces())
      {
        if (_curveAssistants.TryGet(intf, out assistant)) { return; }
      }
    }

    /// <summary>
    /// Gets a curve assistant by target object.
    /// </summary>
    /// <param name="targetObject">The object that is under consideration.</param>
    /// <returns>The retrieved curve assistant or null if retrival failed.</returns>
    public static ICurveAssistant FindCurveAssistant(object targetObject)
    {
      if (targetObject == null)
      {
        throw new ArgumentNullException(nameof(targetObject));
      }
      else
      {
        // Dispatches on the runtime type, so a subclass instance can resolve to a different
        // assistant than its declared type.
        return FindCurveAssistantByType(targetObject.GetType());
      }
    }

    /// <summary>
    /// Gets a curve assistant by type.
    /// </summary>
    /// <param name="type">The type that is under consideration.</param>
    /// <returns>The retrieved curve assistant or null if retrival failed.</returns>
    public static ICurveAssistant FindCurveAssistantByType(Type type)
    {
      ICurveAssistant assistant;
      // FindCurveAssistant always assigns "assistant", either on a match or through the null
      // default of TryGet.
      FindCurveAssistant(type, out assistant);
      return assistant;
    }

    /// <summary>
    /// Gets a surface assistant by target type.
    /// </summary>
    /// <param name="type">The type of surface that is under consideration.</param>
    /// <param name="assistant">The retrieved surface assistant or null if retrival failed.</param>
    public static void FindSurfaceAssistant(Type type, out ISurfaceAssistant assistant)
    {
      if (type is null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      // Mirrors the curve lookup: exact type, then base classes, which are stored under the
      // derived type, then interfaces, which are not stored.
      if (_surfaceAssistants.TryGet(type, out assistant)) { return; }
      for (Type baseClass = type.BaseType; baseClass != null; baseClass = baseClass.BaseType)
      {
        // Adding under the derived type makes the next lookup for it a direct hit.
        if (_surfaceAssistants.TryGet(baseClass, out assistant)) { _surfaceAssistants.Add(type, assistant); return; }
      }

      foreach (Type intf in type.GetInterfaces())
      {
        if (_surfaceAssistants.TryGet(intf, out assistant)) { return; }
      }
    }

    /// <summary>
    /// Gets a surface assistant by target object.
    /// </summary>
    /// <param name="targetObject">The object that is under consideration.</param>
    /// <returns>The retrieved surface assistant or null if retrival failed.</returns>
    public static ISurfaceAssistant FindSurfaceAssistant(object targetObject)
    {
      if (targetObject == null)
      {
        throw new ArgumentNullException(nameof(targetObject));
      }
      else
      {
        // Dispatches on the runtime type of the object.
        return FindSurfaceAssistantByType(targetObject.GetType());
      }
    }

    /// <summary>
    /// Gets a surface assistant by type.
    /// </summary>
    /// <param name="type">The type that is under consideration.</param>
    /// <returns>The retrieved surface assistant or null if retrival failed.</returns>
    public static ISurfaceAssistant FindSurfaceAssistantByType(Type type)
    {
      ISurfaceAssistant assistant;
      FindSurfaceAssistant(type, out assistant);
      return assistant;
    }

    /// <summary>
    /// Find the assistant type associated with a given type.
    /// </summary>
    /// <returns>Null if the type is not implemented.</returns>
    /// <remarks>Belongs to Element, can't be moved.
    /// You can do this for generic types, but you can't make it work.</remarks>
    public static Type FindBakeAssistantType(Type type)
    {
      // The first pass looks for an exact key. This way an exact registration beats any assignable
      // match, whatever the dictionary enumeration order.
      foreach (KeyValuePair<Type, Type> kv in _bakeAssistants)
      {
        if (kv.Key == type)
        {
          return kv.Value;
        }
      }
      foreach (KeyValuePair<Type, Type> kv in _bakeAssistants)
      {
        // The second pass takes the first assignable key in dictionary enumeration order. If
        // several registered base types match, which one wins is not fixed by this code.
        if (kv.Key.IsAssignableFrom(type))
        {
          return kv.Value;
        }
      }

      return null;
    }

    /// <summary>
    /// Create a bake assistant.
    /// </summary>
    /// <returns>Null if the type is not implemented.</returns>
    /// <remarks>Use this instead of the constructors, in case the implementation changes type.</remarks>
    public static IBakeAssistant TryCreateBakeAssistant(Type type, Rhino.RhinoDoc document)
    {
      Type assistantType = FindBakeAssistantType(type);
      if (assistantType == null)
      {
        return null;
      }

      // Constructors are tried in reflection order. A parameterless one and a (RhinoDoc) one are
      // both accepted, and the first that constructs without throwing is returned.
      foreach (var constructor in assistantType.GetConstructors())
      {
        var parameters = constructor.GetParameters();
        if (parameters.Length == 0)
        {
          try
          {
            return (IBakeAssistant)constructor.Invoke(Array.Empty<object>());
          }
          catch
          {
            // A throwing constructor is skipped rather than reported, so a failure here shows up
            // only as a null result.
            continue;
          }
        }
        else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(Rhino.RhinoDoc))
        {
          try
          {
            return (IBakeAssistant)constructor.Invoke(new object[] { document });
          }
          catch
          {
            continue;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Gets an assistant by type, or attempts to create a new assistant for the type if none exist.
    /// </summary>
    /// <typeparam name="T">Type of assistant to find or make.</typeparam>
    /// <param name="assistant">Assistant instance, null if none could be found or made.</param>
    public static void FindOrMake<T>(out ITypeAssistant<T> assistant)
    {
      assistant = null;
      // TryGetOrMake may build and store a reimplemented assistant from a base type or interface.
      // The "as" cast yields null if that assistant is not typed for T.
      if (_typeAssistants.TryGetOrMake(typeof(T), out var instance))
      {
        assistant = instance as ITypeAssistant<T>;
      }
    }

    /// <summary>
    /// Gets an assistant by type, or attempts to create a new assistant for the type if none exist.
    /// </summary>
    /// <param name="type">Type of assistant to find or make.</param>
    /// <param name="assistant">Assistant instance, null if none could be found or made.</param>
    public static void FindOrMake(Type type, out ITypeAssistant assistant)
    {
      if (type is null)
      {
        throw new ArgumentNullException(nameof(type));
      }

      assistant = null;
      // The return value is discarded because the out parameter already carries null on failure.
      _ = _typeAssistants.TryGetOrMake(type, out assistant);
    }

    /// <summary>
    /// Gets an assistant by value type, or attempts to create a new assistant for the type if none exist.
    /// </summary>
    /// <param name="targetObject">Value whose type is used to find or make an assistant.</param>
    /// <returns>Assistant instance, null if none could be found or made.</returns>
    public static ITypeAssistant FindOrMake(object targetObject)
    {
      if (targetObject is null)
      {
        throw new ArgumentNullException(nameof(targetObject));
      }

      // Uses the runtime type, so a reimplementation may be created and stored for that concrete
      // type.
      FindOrMake(targetObject.GetType(), out var assistant);
      return assistant;
    }

    /// <summary>
    /// Registers a type assistant to the server. To remove an Assistant
    /// from the server, don't list it during the RegisterTypes call of your libraries.
    /// </summary>
    /// <param name="assistant">Assistant to add.</param>
    /// <returns>True if the registration process completes succesfully.
    /// False if an assistant of the same type had already been registered.</returns>
    public static bool Register(ITypeAssistant assistant)
    {
      if (assistant is null)
      {
        return false;
      }

      lock (_lock)
      {
        // Replacing an existing entry is allowed only when it is a reimplementation, that is, a
        // wrapper generated from a base type. A real registration then supersedes it. Two real
        // registrations for one type are rejected.
        if (_typeAssistants.TryGet(assistant.Type, out var existing))
        {
          if (!existing.IsReimplementation)
          {
            string desired = assistant.Type.FullName;
            string present = existing.GetType().FullName;
            string proposed = assistant.GetType().FullName;
            Logger.Add(Level.Error, $"Type assistant for {desired} already defined ({present}, {proposed})");
            return false;
          }
        }

        // TypeListWithFallback.Add removes any existing key first, so overwriting a
        // reimplementation does not throw.
        _typeAssistants.Add(assistant.Type, assistant);
        return true;
      }
    }
    /// <summary>
    /// Registers a curve assistant to the server. To remove an Assistant
    /// from the server, don't list it during the RegisterTypes call of your libraries.
    /// </summary>
    /// <param name="assistant">Assistant to add.</param>
    /// <returns>True if the registration process completes succesfully.
    /// False if an assistant of the same type had already been registered.</returns>
    public static bool Register(ICurveAssistant assistant)
    {
      if (assistant is null)
      {
        return false;
      }

      lock (_lock)
      {
        // Same replacement rule as for type assistants: only generated reimplementations may be
        // overwritten.
        if (_curveAssistants.TryGet(assistant.Type, out var existing))
        {
          if (!existing.IsReimplementation)
          {
            string desired = assistant.Type.FullName;
            string present = existing.GetType().FullName;
            string proposed = assistant.GetType().FullName;
            Logger.Add(Level.Error, $"Curve assistant for {desired} already defined ({present}, {proposed})");
            return false;
          }
        }

        _curveAssistants.Add(assistant.Type, assistant);
        return true;
      }
    }
    /// <summary>
    /// Registers a surface assistant to the server. To remove an Assistant
    /// from the server, don't list it during the RegisterTypes call of your libraries.
    /// </summary>
    /// <param name="assistant">Assistant to add.</param>
    /// <returns>True if the registration process completes succesfully.
    /// False if an assistant of the same type had already been registered.</returns>
    public static bool Register(ISurfaceAssistant assistant)
    {
      if (assistant is null)
      {
        return false;
      }

      lock (_lock)
      {
        // Same replacement rule as for type assistants: only generated reimplementations may be
        // overwritten.
        if (_surfaceAssistants.TryGet(assistant.Type, out var existing))
        {
          if (!existing.IsReimplementation)
          {
            string desired = assistant.Type.FullName;
            string present = existing.GetType().FullName;
            string proposed = assistant.GetType().FullName;
            Logger.Add(Level.Error, $"Surface assistant for {desired} already defined ({present}, {proposed})");
            return false;
          }
        }

        _surfaceAssistants.Add(assistant.Type, assistant);
        return true;
      }
    }

    #region [method: RegisterBakeAssistant]

    /// <summary>
    /// The assistant class of the given target type.
    /// </summary>
    /// <remarks>There are two allowed constructors on the assistant:
    /// a parameterless constructor, or a RhinoDoc only constructor.</remarks>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static bool RegisterBakeAssistant(Type target, Type assistant)
    {
      // Generic assistant types are rejected because TryCreateBakeAssistant constructs the stored
      // type directly, without supplying generic arguments.
      if (assistant.IsGenericType)
      {
        throw new ArgumentException("The assistant may not be generic.");
      }

      var defaultConstructorExists = false;
      // The accepted constructor shapes match exactly the ones TryCreateBakeAssistant knows how to
      // invoke: none, or a single RhinoDoc.
      foreach (var constructor in assistant.GetConstructors())
      {
        var parameters = constructor.GetParameters();
        if (parameters.Length == 0)
        {
          defaultConstructorExists = true;
          break;
        }
        else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(Rhino.RhinoDoc))
        {
          defaultConstructorExists = true;
          break;
        }
      }
      if (!defaultConstructorExists)
      {
        throw new ArgumentException("The assistant must have one of three defined public constructors.");
      }

      // The first registration for a target wins. A later call returns false instead of replacing
      // it.
      if (_bakeAssistants.ContainsKey(target))
      {
        return false;
      }

      // This dictionary is not guarded by _lock.
      _bakeAssistants.Add(target, assistant);
      return true;
    }
    #endregion

    /// <summary>
    /// Attempts to sort a twig using type assistants. The outputs are undefined if an
    /// error occurs during the sort algorithm.
    /// </summary>
    /// <param name="twig">Twig to sort. The twig is not altered.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <param name="warnings">Warning messages if the sort failed.</param>
    /// <param name="errors">Error messages if the sort failed.</param>
    /// <returns>Sorted twig or the unaltered input twig in case of errors.</returns>
    public static ITwig Sort(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;

      // With zero or one item, and with all items null, the twig is already in order, so it is
      // returned unchanged with a matching map.
      if (twig.LeafCount == 0)
      {
        map = new IndexMap(Array.Empty<int>());
        return twig;
      }
      if (twig.LeafCount == 1)
      {
        // A single-element map for a one-item twig.
        map = new IndexMap(0);
        return twig;
      }
      if (twig.NullCount == twig.LeafCount)
      {
        map = IndexMap.Identity(twig.LeafCount);
        return twig;
      }

      // Fast paths for common element types. They only check whether the twig is already ordered
      // and avoid a full sort if so.
      if (twig is Twig<double> a) { return Sort(a, out map); }
      if (twig is Twig<int> b) { return Sort(b, out map); }
      if (twig is Twig<string> c) { return Sort(c, out map); }
      if (twig is Twig<Point3d> d) { return Sort(d, out map); }

      return SortGeneric(twig, out map, out warnings, out errors);
    }

    #region [sort: primitives]

    /// <summary>
    /// Attempts to sort an integer twig.
    /// </summary>
    /// <param name="twig">Twig to sort.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <returns>The new sorted twig or the input twig.</returns>
    private static Twig<int> Sort(Twig<int> twig, out IndexMap map)
    {
      // The fast check assumes nulls come first. If any of the first NullCount slots holds a
      // value, the layout is unknown and a full sort is done.
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (!twig.NullAt(i))
        {
          // Expected; normally there's everything in one branch.
          return twig.Sort(out map);
        }
      }

      // After the loop above, index NullCount is the first non-null item. The LeafCount checks in
      // Sort guarantee it exists.
      int previous = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        int next = twig.ItemAt(i);
        if (next < previous)
        {
          return twig.Sort(out map);
        }
        previous = next;
      }

      // Already non-decreasing: equal neighbours do not trigger a sort, and the identity map is
      // returned.
      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Attempts to sort an double twig.
    /// </summary>
    /// <param name="twig">Twig to sort.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <returns>The new sorted twig or the input twig.</returns>
    private static Twig<double> Sort(Twig<double> twig, out IndexMap map)
    {
      // Same nulls-first check as the int overload.
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (!twig.NullAt(i))
        {
          // Expected; normally there's everything in one branch.
          return twig.Sort(out map);
        }
      }

      double previous = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        double next = twig.ItemAt(i);
        // A NaN comparison is always false, so NaN values never trigger the sort here.
        if (next < previous)
        {
          return twig.Sort(out map);
        }
        previous = next;
      }

      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Attempts to sort a string twig.
    /// </summary>
    /// <param name="twig">Twig to sort.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <returns>The new sorted twig or the input twig.</returns>
    private static Twig<string> Sort(Twig<string> twig, out IndexMap map)
    {
      // Same nulls-first check as the int overload.
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (!twig.NullAt(i))
        {
          // Expected; normally there's everything in one branch.
          return twig.Sort(out map);
        }
      }

      string previous = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        string next = twig.ItemAt(i);
        // The ordered check uses ordinal comparison, which may differ from the ordering twig.Sort
        // applies.
        if (string.CompareOrdinal(next, previous) < 0)
        {
          return twig.Sort(out map);
        }
        previous = next;
      }

      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Attempts to sort a Point3d twig.
    /// </summary>
    /// <param name="twig">Twig to sort.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <returns>The new sorted twig or the input twig.</returns>
    private static Twig<Point3d> Sort(Twig<Point3d> twig, out IndexMap map)
    {
      // Same nulls-first check as the int overload.
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (!twig.NullAt(i))
        {
          // Expected; normally there's everything in one branch.
          return twig.Sort(out map);
        }
      }

      Point3d previous = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        Point3d next = twig.ItemAt(i);
        // Relies on the ordering operator Point3d defines for "less than".
        if (next < previous)
        {
          return twig.Sort(out map);
        }
        previous = next;
      }

      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }

    #endregion

    /// <summary>
    /// Attempts to sort any twig by trying to sort its one and only branch.
    /// </summary>
    /// <param name="twig">Twig to attempt to sort.</param>
    /// <param name="map">Map from old to new indices.</param>
    /// <param name="warnings">Warning messages if the sort failed.</param>
    /// <param name="errors">Error messages if the sort failed.</param>
    /// <returns>Sorted twig or the unaltered input twig in case of errors.</returns>
    private static ITwig SortGeneric(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;

      // Falls back to key-based sorting when the common type is only object or has no assistant,
      // and returns an error only when no common type can be resolved.
      var overlap = twig.TypeOverlap();

      if (overlap is null)
      {
        // Failed: Cannot find a suitable comparison type.
        map = IndexMap.Identity(twig.LeafCount);
        // On failure the twig comes back unchanged with an identity map, so callers can always
        // apply the map.
        errors = new[] { "Types of items inside twig could not be resolved." };
        return twig;
      }
      if (overlap.CommonType == typeof(object))
      {
        return SortUsingKeys(twig, out map, out warnings, out errors);
      }

      var assistant = FindByType(overlap.CommonType);
      if (assistant is null)
      {
        // Failed: Cannot find a suitable assistant.
        return SortUsingKeys(twig, out map, out warnings, out errors);
      }

      // A common type with an assistant is sorted by the twig itself.
      return twig.Sort(out map);
    }

    private static ITwig SortUsingKeys(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;

      // Builds one text key per item. Nulls get NullKey, items without an assistant use ToString,
      // and the rest use their assistant's Text.
      var keys = new Prose.Text[twig.LeafCount];
      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (twig.NullAt(i))
        {
          keys[i] = NullKey;
          continue;
        }

        var assistant = FindByType(twig.TypeAt(i));
        if (assistant is null)
        {
          // A null from ToString would become a null key. Array.Sort treats such a key as
          // smallest.
          keys[i] = twig.ItemAt(i).ToString();
          continue;
        }

        keys[i] = assistant.Text(twig.ItemAt(i));
      }

      map = IndexMap.Identity(twig.LeafCount);
      // Sorts the index array in step with the keys, so map.Array ends up listing the old indices
      // in sorted order. For example, keys [b,a,c] give map [1,0,2]. Array.Sort is not stable, so
      // equal keys may be reordered.
      Array.Sort(keys, map.Array);
      return twig.Map(map);
    }

    /// <summary>
    /// One-entry cache for ToNumericString. It stores a null Assistant too, so repeated values of
    /// an unsupported type skip the lookup.
    /// </summary>
    private sealed class TnsCache
    {
      public Type Type;
      public ITypeAssistant Assistant;

      public TnsCache(Type type)
      {
        Type = type;
        Assistant = FindByType(type);
      }
    }
    public const string NullKey = "∅";
    private static TnsCache _tns = null;

    /// <summary>
    /// Attempts to describe a numeric value by lexicographically ordering it. Assumes that the
    /// lexicographical ordering is continuous to the numeric ordering. If no assistant can be
    /// found to describe the value, the value is fed into the ToString method of the value.
    /// </summary>
    /// <param name="value">Value to describe.</param>
    /// <returns>A lexicographically ordered text string.</returns>
    public static Prose.Text ToNumericString(object value)
    {
      // NOTES ON IMPLEMENTATION:
      //  We use a cache to speed up consequetive calls to the method for the same type.

      if (value is null)
      {
        // Null values all share the same key, NullKey.
        return NullKey;
      }

      var type = value.GetType();

      // Read once into a local so a concurrent replacement of _tns cannot split the Type and
      // Assistant check.
      var tns = _tns;
      if (tns is object)
      {
        if (tns.Type == type)
        {
          if (tns.Assistant is null)
          {
            return value.ToString();
          }

          // If the assistant returns null text, the value falls back to ToString, so the result is
          // null only if ToString is.
          return tns.Assistant.Text(value) ?? value.ToString();
        }
      }

      // A type change replaces the cache, so alternating between two types does a lookup on every
      // call.
      tns = new TnsCache(type);
      _tns = tns;
      if (tns.Assistant is null)
      {
        return value.ToString();
      }

      return tns.Assistant.Text(value) ?? value.ToString();
    }

    /// <summary>
    /// If the input type has an implemented assistant that defines a transformation operation,
    /// the operation is applied to the input value. Otherwise input value is output as is.
    /// </summary>
    /// <param name="input">Value to alter.</param>
    /// <param name="transform">Transform to use when altering.</param>
    /// <param name="output">Altered output.</param>
    /// <returns>True if the output value is altered. False if no assistants exist that implements the operation.</returns>
    public static bool Transform(object input, Transform transform, out object output)
    {
      // Output defaults to the input, so callers get the original value on every false return.
      output = input;

      if (input is null)
      {
        return false;
      }

      var assistant = FindByType(input.GetType());
      if (assistant is null)
      {
        return false;
      }

      // Assistants can exist for a type without supporting transforms. In that case the input
      // passes through unchanged.
      if (!assistant.ZupportsTransform)
      {
        return false;
      }

      output = assistant.Transform(input, transform);
      return true;
    }

    /// <summary>
    /// If the input type has an implemented assistant that defines a transformation operation,
    /// the operation is applied to the input value. Otherwise input value is output as is.
    /// </summary>
    /// <param name="input">Value to alter.</param>
    /// <param name="transform">Transform to use when altering.</param>
    /// <param name="output">Altered output.</param>
    /// <returns>True if the output value is altered. False if no assistants exist that implements the operation.</returns>
    public static bool Transform(IPear input, Transform transform, out IPear output)
    {
      output = input;
      // An empty pear is returned unchanged as well as a null one.
      if (input is null || input.IsEmpty)
      {
        return false;
      }

      var assistant = FindByType(input.Type);
      if (assistant is null)
      {
        return false;
      }

      if (!assistant.ZupportsTransform)
      {
        return false;
      }

      var item = assistant.Transform(input.Item, transform);
      var meta = input.Meta;
      // Metadata is transformed alongside the item only when present, and the result is rebuilt as
      // a new pear.
      if (!meta.IsNullOrEmpty())
      {
        meta = meta.Transform(transform);
      }
      output = Garden.IPear(item, meta);
      return true;
    }
  }

  /// <summary>
  /// A list of items that fall back to base types if they are not defined for a certain type.
  /// </summary>
  /// <typeparam name="T">Type of item to manage.</typeparam>
  internal class TypeListWithFallback<T>
  {
    public delegate T ReimplementDelegate(T baseImplementation, Type baseType, Type targetType);
    private readonly object _lock = new object();
    private readonly Dictionary<Type, T> _dictionary = new Dictionary<Type, T>();

    public TypeListWithFallback(ReimplementDelegate reimplement)
    {
      Reimplement = reimplement ?? throw new ArgumentNullException(nameof(reimplement));
    }

    // Making this information public can cause issues when adding things.
    /// <summary>
    /// A delegate method that attempts to reimplement an instance for another type.
    /// </summary>
    private ReimplementDelegate Reimplement { get; }

    /// <summary>
    /// Adds a new item to the list. Overwrites any existing value.
    /// </summary>
    /// <param name="type">Type of item to handle.</param>
    /// <param name="instance">Instance of item.</param>
    public void Add(Type type, T instance)
    {
      lock (_lock)
      {
        // Removing before adding makes Add an overwrite, where a plain Dictionary.Add would throw
        // on a duplicate key.
        _dictionary.Remove(type);
        _dictionary.Add(type, instance);
      }
    }

    /// <summary>
    /// Attempts to retrieve an instance of a value.
    /// </summary>
    /// <param name="type">Type of item.</param>
    /// <param name="instance">Instance of item or default.</param>
    /// <returns>True if an instance was found.</returns>
    public bool TryGet(Type type, out T instance)
    {
      lock (_lock)
      {
        return _dictionary.TryGetValue(type, out instance);
      }
    }

    /// <summary>
    /// Attempts to retrieve an implemented instance of an item. If no implemented
    /// instance could be found, attempts to reimplement from another type.
    /// </summary>
    /// <param name="type">Type of item to retrieve.</param>
    /// <param name="instance">Instance of item.</param>
    /// <returns>True if an instance could be retrieved. False if no instance was
    /// defined and reimplementation attempt failed.</returns>
    public bool TryGetOrMake(Type type, out T instance)
    {
      lock (_lock)
      {
        if (_dictionary.TryGetValue(type, out instance))
        {
          return true;
        }

        // TryMake runs inside the lock and reads _dictionary directly, so the lookup and the store
        // of the new instance are atomic.
        instance = TryMake(type);
        if (instance is object)
        {
          // The reimplementation is stored so later calls for this type hit the dictionary
          // directly.
          _dictionary.Add(type, instance);
          return true;
        }
      }

      instance = default;
      return false;
    }

    /// <summary>
    /// Tries to find a reimplementation path.
    /// </summary>
    /// <param name="type">Type of assistant to reimplement.</param>
    /// <returns>Reimplemented instance, or default if unsuccessful.</returns>
    private T TryMake(Type type)
    {
      if (type is null)
      {
        return default;
      }

      var hier = new TypeHierarchy(type);

      // Base classes are searched before interfaces. The first match is wrapped for the target
      // type, so the nearest ancestor found wins.
      foreach (var baseType in hier.BaseClasses)
      {
        if (_dictionary.TryGetValue(baseType, out var baseImplementation))
        {
          return Reimplement(baseImplementation, baseType, type);
        }
      }

      foreach (var baseType in hier.Interfaces)
      {
        if (_dictionary.TryGetValue(baseType, out var baseImplementation))
        {
          return Reimplement(baseImplementation, baseType, type);
        }
      }

      return default;
    }
  }
}
