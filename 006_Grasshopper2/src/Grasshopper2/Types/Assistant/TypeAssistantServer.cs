/*
 * Keeps process-wide registries that map .NET types to type, curve and surface assistants, plus a
 * case-insensitive table from constructor names to type assistants, and answers lookups against
 * them. Register fills the registries under one lock. Lookups try a one-entry cache, then the
 * exact type, then base classes and interfaces. Some lookups store a wrapped or copied match under
 * the derived type so later calls hit it directly. Generic twig sorting, numeric-string keys and
 * transforms resolve their assistant through FindByType, so they share its single cached search
 * result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using static Grasshopper2.Prose;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
  public static class TypeAssistantServer
  {
    /// <summary>
    /// Immutable pair of the queried type and the assistant found for it. Holding both in one
    /// object means a single reference write to _previous publishes them together, so a reader
    /// never sees one type matched with another type's assistant.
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
    /// Same one-object pairing as SearchResult, used for the curve lookup cache.
    /// </summary>
    private sealed class CurveSearchResult
    {
      public CurveSearchResult(Type type, ICurveAssistant assistant)
      {
        Type = type;
        Assistant = assistant;
      }
      public Type Type { get; }
      public ICurveAssistant Assistant { get; }
    }
    /// <summary>
    /// One-entry cache for ToNumericString. The assistant is resolved once through FindByType at
    /// construction and is null when the type has none.
    /// </summary>
    sealed class TnsCache
    {
      public readonly Type Type;
      public readonly ITypeAssistant Assistant;

      public TnsCache(Type type)
      {
        Type = type;
        Assistant = FindByType(type);
      }
    }

    /// <summary>
    /// Maps constructor names, lowercased and trimmed at registration, to the assistant that
    /// registered them. The first registration of a name wins.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ITypeAssistant> _constructors = new ConcurrentDictionary<string, ITypeAssistant> ();
    /// <summary>
    /// Each list falls back to its matching Reimplement method to adapt an assistant found on a
    /// base class or interface to a derived type.
    /// </summary>
    private static readonly TypeListWithFallback<ITypeAssistant> _typeAssistants = new TypeListWithFallback<ITypeAssistant>(ReimplementTypeAssistant);
    private static readonly TypeListWithFallback<ICurveAssistant> _curveAssistants = new TypeListWithFallback<ICurveAssistant>(ReimplementCurveAssistant);
    private static readonly TypeListWithFallback<ISurfaceAssistant> _surfaceAssistants = new TypeListWithFallback<ISurfaceAssistant>(ReimplementSurfaceAssistant);
    /// <summary>
    /// Serializes Register calls across all three lists, so the duplicate check and the add happen
    /// as one step. Lookups don't take this lock.
    /// </summary>
    private static readonly object _lock = new object();
    /// <summary>
    /// Shared by Find&lt;T&gt; and FindByType; between threads, the last write wins.
    /// </summary>
    private static SearchResult _previous; // Simple cache
    private static CurveSearchResult _previousCurve; // Simple cache
    /// <summary>
    /// Text that stands in for a null value in numeric strings and in sort keys.
    /// </summary>
    public const string NullKey = "∅";

    private static TnsCache _tns;

    /// <summary>
    /// Builds ReimplementedTypeAssistant&lt;targetType, baseType&gt; by reflection and passes the
    /// base assistant to its constructor. The as-cast gives null if the created object isn't an
    /// ITypeAssistant. The curve and surface versions below follow the same pattern.
    /// </summary>
    private static ITypeAssistant ReimplementTypeAssistant(ITypeAssistant baseImplementation, Type baseType, Type targetType)
    {
      return Activator.CreateInstance(typeof(ReimplementedTypeAssistant<,>).MakeGenericType(targetType, baseType), baseImplementation) as ITypeAssistant;
    }
    private static ICurveAssistant ReimplementCurveAssistant(ICurveAssistant baseImplementation, Type baseType, Type targetType)
    {
      return Activator.CreateInstance(typeof(ReimplementedCurveAssistant<,>).MakeGenericType(targetType, baseType), baseImplementation) as ICurveAssistant;
    }
    private static ISurfaceAssistant ReimplementSurfaceAssistant(ISurfaceAssistant baseImplementation, Type baseType, Type targetType)
    {
      return Activator.CreateInstance(typeof(ReimplementedSurfaceAssistant<,>).MakeGenericType(targetType, baseType), baseImplementation) as ISurfaceAssistant;
    }

    /// <summary>
    /// Looks up the exact type only; unlike FindByType it doesn't search interfaces or base
    /// classes. Returns null when no assistant is registered or when the registered one isn't an
    /// ITypeAssistant&lt;T&gt;.
    /// </summary>
    public static ITypeAssistant<T> Find<T>()
    {
      Type type = typeof(T);
      // Reads the cache field once into a local so a concurrent replacement can't change it
      // between the type check and the return.
      var previous = _previous;
      if (previous != null && previous.Type == type) return previous.Assistant as ITypeAssistant<T>;
      if (_typeAssistants.TryGet(type, out ITypeAssistant assistant))
      {
        _previous = new SearchResult(type, assistant);
        return assistant as ITypeAssistant<T>;
      }
      return null;
    }
    /// <summary>
    /// Resolves in this order: cached result, exact type, each implemented interface, then each
    /// base class up to but excluding object. Returns null if none match.
    /// </summary>
    public static ITypeAssistant FindByType(Type type)
    {
      if (type == null) throw new ArgumentNullException(nameof(type));
      var previous = _previous;
      if (previous != null && previous.Type == type) return previous.Assistant;
      if (_typeAssistants.TryGet(type, out ITypeAssistant assistant))
      {
        _previous = new SearchResult(type, assistant);
        return assistant;
      }
      // Interfaces are checked before base classes, so an assistant registered for an interface
      // wins over one for a base class. Here the cache is keyed by the type that was passed in.
      foreach (Type interfase in type.GetInterfaces())
      {
        if (_typeAssistants.TryGet(interfase, out assistant))
        {
          _previous = new SearchResult(type, assistant);
          return assistant;
        }
      }
      // Walks up the inheritance chain. Reaching object or the root returns null without touching
      // the cache. On exit, type holds the matching base class, so the cache entry below is keyed
      // by that base class.
      do
      {
        type = type.BaseType;
        if (type == null || type == typeof(object)) return null;
      }
      while (!_typeAssistants.TryGet(type, out assistant));
      _previous = new SearchResult(type, assistant);
      return assistant;
    }
    /// <summary>
    /// A null value yields null instead of the exception FindByType throws.
    /// </summary>
    public static ITypeAssistant FindByValue(object value)
    {
      if (value == null) return null;
      return FindByType(value.GetType());
    }

    /// <summary>
    /// Lookup ignores case and surrounding whitespace because Register normalizes names the same
    /// way. Unknown names give null.
    /// </summary>
    public static ITypeAssistant FindConstructor(string name)
    {
      name = name.ToLowerInvariant().Trim();
      _constructors.TryGetValue(name, out ITypeAssistant ret);
      return ret;
    }
    /// <summary>
    /// Returns null both for unknown names and when the registered assistant isn't a
    /// TypeAssistant&lt;T&gt;.
    /// </summary>
    public static TypeAssistant<T> FindConstructor<T>(string name)
    {
      name = name.ToLowerInvariant().Trim();
      if (!_constructors.TryGetValue(name, out ITypeAssistant assistant)) return null;
      return assistant as TypeAssistant<T>;
    }

    /// <summary>
    /// Searches in this order: cached result, exact type, base classes from the nearest upward,
    /// then interfaces. Only exact hits update the curve cache. When nothing matches, assistant
    /// ends as null because each failed TryGet sets it to default.
    /// </summary>
    public static void FindCurveAssistant(Type type, out ICurveAssistant assistant)
    {
      if (type == null) throw new ArgumentNullException(nameof(type));
      var previous = _previousCurve;
      if (previous != null && previous.Type == type)
      {
        assistant = previous.Assistant;
        return;
      }
      if (_curveAssistants.TryGet(type, out assistant))
      {
        _previousCurve = new CurveSearchResult(type, assistant);
        return;
      }

      // A reimplementation of a match on a base class is added under the derived type so the next
      // call hits the exact-type lookup; interface matches are not stored.
      for (Type clas = type.BaseType; clas != null; clas = clas.BaseType)
      {
        if (_curveAssistants.TryGet(clas, out assistant))
        {
          // On this call the caller gets the base-class assistant itself; the wrapped one is
          // served from the next lookup onward.
          var wrapped = ReimplementCurveAssistant(assistant, clas, type);
          if (wrapped != null)
            _curveAssistants.Add(type, wrapped);
          return;
        }
      }
      foreach (Type interfase in type.GetInterfaces())
      {
        if (_curveAssistants.TryGet(interfase, out assistant)) return;
      }
    }
    /// <summary>
    /// Throws on null, whereas ToICurve returns null for a null object.
    /// </summary>
    public static ICurveAssistant FindCurveAssistant(object targetObject)
    {
      if (targetObject == null) throw new ArgumentNullException(nameof(targetObject));
      return FindCurveAssistantByType(targetObject.GetType());
    }
    public static ICurveAssistant FindCurveAssistantByType(Type type)
    {
      FindCurveAssistant(type, out ICurveAssistant assistant);
      return assistant;
    }
    /// <summary>
    /// Wraps the object with its curve assistant so it can be used through ICurve. Returns null
    /// when the object is null or no assistant is found.
    /// </summary>
    public static ICurve ToICurve(object targetObject)
    {
      if (targetObject == null) return null;
      FindCurveAssistant(targetObject.GetType(), out ICurveAssistant assistant);
      if (assistant == null) return null;
      return new ICurveImplementation(targetObject, assistant);
    }

    /// <summary>
    /// Same search as FindCurveAssistant but without a one-entry cache. A base-class match is
    /// stored under the derived type as it is, without a reimplementation wrapper.
    /// </summary>
    public static void FindSurfaceAssistant(Type type, out ISurfaceAssistant assistant)
    {
      if (type == null) throw new ArgumentNullException(nameof(type));
      if (_surfaceAssistants.TryGet(type, out assistant)) return;

      for (Type clas = type.BaseType; clas != null; clas = clas.BaseType)
      {
        if (_surfaceAssistants.TryGet(clas, out assistant))
        {
          _surfaceAssistants.Add(type, assistant);
          return;
        }
      }
      foreach (Type interfase in type.GetInterfaces())
      {
        if (_surfaceAssistants.TryGet(interfase, out assistant)) return;
      }
    }
    public static ISurfaceAssistant FindSurfaceAssistant(object targetObject)
    {
      if (targetObject == null) throw new ArgumentNullException(nameof(targetObject));
      return FindSurfaceAssistantByType(targetObject.GetType());
    }
    public static ISurfaceAssistant FindSurfaceAssistantByType(Type type)
    {
      FindSurfaceAssistant(type, out ISurfaceAssistant assistant);
      return assistant;
    }

    /// <summary>
    /// Unlike Find&lt;T&gt;, a miss makes and stores an adapted assistant from a base class or
    /// interface via TryGetOrMake. The result is null if nothing applies or if the assistant isn't
    /// an ITypeAssistant&lt;T&gt;.
    /// </summary>
    public static void FindOrMake<T>(out ITypeAssistant<T> assistant)
    {
      assistant = null;
      if (_typeAssistants.TryGetOrMake(typeof(T), out ITypeAssistant a)) assistant = a as ITypeAssistant<T>;
    }
    public static void FindOrMake(Type type, out ITypeAssistant assistant)
    {
      if (type == null) throw new ArgumentNullException(nameof(type));
      assistant = null;
      _typeAssistants.TryGetOrMake(type, out assistant);
    }
    public static ITypeAssistant FindOrMake(object targetObject)
    {
      if (targetObject == null) throw new ArgumentNullException(nameof(targetObject));
      FindOrMake(targetObject.GetType(), out ITypeAssistant assistant);
      return assistant;
    }

    /// <summary>
    /// Rejects a second assistant for a type that a registered one already serves. It does replace
    /// an entry that is only a reimplementation, since Add removes the old entry first. Constructor
    /// names are registered afterwards; invalid or conflicting names are logged and skipped without
    /// failing the registration, so it still returns true.
    /// </summary>
    public static bool Register(ITypeAssistant assistant)
    {
      if (assistant == null) return false;
      lock (_lock)
      {
        if (_typeAssistants.TryGet(assistant.Type, out ITypeAssistant ta) && !ta.IsReimplementation)
        {
          string nb = assistant.Type.FullName;
          string na = ta.GetType().FullName;
          string nc = assistant.GetType().FullName;
          Logger.Add(Level.Error, $"Type assistant for {nb} already defined ({na}, {nc})");
          return false;
        }
        _typeAssistants.Add(assistant.Type, assistant);
        foreach (string constructor in assistant.Constructors)
        {
          // Normalizing here matches FindConstructor, so "Angle " and "angle" are the same name.
          string n = constructor.ToLowerInvariant().Trim();
          if (!Prose.IsVariableName(n, out string _)) Logger.Add(Level.Error, $"Invalid type constructor name: {n}");
          else if (!_constructors.TryAdd(n, assistant)) Logger.Add(Level.Error, $"Type constructor name conflict: {n}");
        }
        return true;
      }
    }
    /// <summary>
    /// Same duplicate rule as the type-assistant Register, without constructor names.
    /// </summary>
    public static bool Register(ICurveAssistant assistant)
    {
      if (assistant == null) return false;
      lock (_lock)
      {
        if (_curveAssistants.TryGet(assistant.Type, out ICurveAssistant ta) && !ta.IsReimplementation)
        {
          string nb = assistant.Type.FullName;
          string na = ta.GetType().FullName;
          string nc = assistant.GetType().FullName;
          Logger.Add(Level.Error, $"Curve assistant for {nb} already defined ({na}, {nc})");
          return false;
        }
        _curveAssistants.Add(assistant.Type, assistant);
        return true;
      }
    }
    public static bool Register(ISurfaceAssistant assistant)
    {
      if (assistant == null) return false;
      lock (_lock)
      {
        if (_surfaceAssistants.TryGet(assistant.Type, out ISurfaceAssistant ta) && !ta.IsReimplementation)
        {
          string nb = assistant.Type.FullName;
          string na = ta.GetType().FullName;
          string nc = assistant.GetType().FullName;
          Logger.Add(Level.Error, $"Surface assistant for {nb} already defined ({na}, {nc})");
          return false;
        }
        _surfaceAssistants.Add(assistant.Type, assistant);
        return true;
      }
    }

    /// <summary>
    /// Returns the twig itself when no reordering is needed, with an identity map. Shortcuts handle
    /// empty, single-leaf and all-null twigs. Four common item types get a check for data that is
    /// already sorted, and anything else goes to SortGeneric. Only SortGeneric fills warnings and
    /// errors.
    /// </summary>
    public static ITwig Sort(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;
      if (twig.LeafCount == 0)
      {
        map = new IndexMap([]);
        return twig;
      }
      if (twig.LeafCount == 1)
      {
        // new int[1] holds a single 0, which is the identity map for one leaf.
        map = new IndexMap(new int[1]);
        return twig;
      }
      if (twig.NullCount == twig.LeafCount)
      {
        map = IndexMap.Identity(twig.LeafCount);
        return twig;
      }
      if (twig is Twig<double> twigDouble) return Sort(twigDouble, out map);
      if (twig is Twig<int> twigInt) return Sort(twigInt, out map);
      if (twig is Twig<string> twigString) return Sort(twigString, out map);
      if (twig is Twig<Point3d> twigPoint3d) return Sort(twigPoint3d, out map);
      return SortGeneric(twig, out map, out warnings, out errors);
    }
    /// <summary>
    /// Skips sorting when the data is already in order: the first NullCount leaves must all be null
    /// and the rest non-decreasing. Example: [null, 1, 3, 2] has NullCount 1 and index 0 is null; 3
    /// ≥ 1, but 2 &lt; 3, so it sorts. [null, 1, 1, 4] is returned unchanged with an identity map.
    /// </summary>
    private static Twig<int> Sort(Twig<int> twig, out IndexMap map)
    {
      // A non-null among the first NullCount leaves means a null sits further on, so the twig
      // isn't in nulls-first order.
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (twig.NullAt(i)) continue;
        return twig.Sort(out map);
      }
      int preceding = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        int current = twig.ItemAt(i);
        if (current < preceding) return twig.Sort(out map);
        preceding = current;
      }
      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Same already-sorted check as the int overload.
    /// </summary>
    private static Twig<double> Sort(Twig<double> twig, out IndexMap map)
    {
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (twig.NullAt(i)) continue;
        return twig.Sort(out map);
      }
      double preceding = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        double current = twig.ItemAt(i);
        if (current < preceding) return twig.Sort(out map);
        preceding = current;
      }
      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Uses ordinal comparison, so raw character codes decide the order. For example, "B" before
    /// "a" counts as ordered.
    /// </summary>
    private static Twig<string> Sort(Twig<string> twig, out IndexMap map)
    {
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (twig.NullAt(i)) continue;
        return twig.Sort(out map);
      }
      string preceding = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        string current = twig.ItemAt(i);
        if (string.CompareOrdinal(current, preceding) < 0) return twig.Sort(out map);
        preceding = current;
      }
      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// Relies on Point3d's &lt; operator for the same check.
    /// </summary>
    private static Twig<Point3d> Sort(Twig<Point3d> twig, out IndexMap map)
    {
      for (int i = 0; i < twig.NullCount; i++)
      {
        if (twig.NullAt(i)) continue;
        return twig.Sort(out map);
      }
      Point3d preceding = twig.ItemAt(twig.NullCount);
      for (int i = twig.NullCount + 1; i < twig.LeafCount; i++)
      {
        Point3d current = twig.ItemAt(i);
        if (current < preceding) return twig.Sort(out map);
        preceding = current;
      }
      map = IndexMap.Identity(twig.LeafCount);
      return twig;
    }
    /// <summary>
    /// When the twig's item types share a common type other than object and that type has an
    /// assistant, the twig sorts itself. Mixed or unknown types fall back to text keys. If the
    /// types can't be resolved, the twig is returned unchanged with an error.
    /// </summary>
    private static ITwig SortGeneric(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;
      TypeOverlap overlap = twig.TypeOverlap();
      if (overlap == null)
      {
        map = IndexMap.Identity(twig.LeafCount);
        errors = ["Types of items inside twig could not be resolved."];
        return twig;
      }
      if (overlap.CommonType == typeof(object)) return SortUsingKeys(twig, out map, out warnings, out errors);

      ITypeAssistant assistant = FindByType(overlap.CommonType);
      if (assistant == null) return SortUsingKeys(twig, out map, out warnings, out errors);
      return twig.Sort(out map);
    }
    /// <summary>
    /// Builds one text key per leaf: NullKey for nulls, the assistant's text where one exists,
    /// otherwise ToString. The keys are sorted together with the identity map's array, so the map
    /// ends up listing the original leaf indices in key order. Example: keys [b, a, c] give map [1,
    /// 0, 2], and the twig is then remapped with it.
    /// </summary>
    private static ITwig SortUsingKeys(ITwig twig, out IndexMap map, out string[] warnings, out string[] errors)
    {
      warnings = null;
      errors = null;
      Text[] keys = new Text[twig.LeafCount];
      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (twig.NullAt(i)) keys[i] = NullKey;
        else
        {
          // Each leaf is resolved by its own type, so the items of a mixed twig each get their own
          // kind of key.
          ITypeAssistant assistant = FindByType(twig.TypeAt(i));
          if (assistant == null) keys[i] = twig.ItemAt(i).ToString();
          else keys[i] = assistant.Text(twig.ItemAt(i));
        }
      }
      map = IndexMap.Identity(twig.LeafCount);
      Array.Sort(keys, map.Array);
      return twig.Map(map);
    }

    /// <summary>
    /// Keeps a one-entry cache of the last value type and its assistant to skip lookups for runs of
    /// same-typed values. Falls back to ToString when there is no assistant or its text is null.
    /// </summary>
    public static Text ToNumericString(object value)
    {
      if (value == null) return NullKey;
      Type t = value.GetType();
      TnsCache tns = _tns;
      if (tns != null && tns.Type == t)
      {
        if (tns.Assistant == null) return value.ToString();
        return tns.Assistant.Text(value) ?? value.ToString();
      }
      else
      {
        // The new cache entry is fully built before it is published, so readers see either the old
        // entry or the new one.
        tns = new TnsCache(t);
        _tns = tns;
        if (tns.Assistant == null) return value.ToString();
        return tns.Assistant.Text(value) ?? value.ToString();
      }
    }
    /// <summary>
    /// output starts as input, so every false return leaves the caller with the original object.
    /// Only assistants that report ZupportsTransform are used.
    /// </summary>
    public static bool Transform(object input, Transform transform, out object output)
    {
      output = input;
      if (input == null) return false;
      ITypeAssistant assistant = FindByType(input.GetType());
      if (assistant == null) return false;
      if (!assistant.ZupportsTransform) return false;
      output = assistant.Transform(input, transform);
      return true;
    }
    /// <summary>
    /// Same rule for a pear, whose assistant is found by its declared Type. Metadata is transformed
    /// as well unless it is null or empty, and a new pear is built from the transformed item and
    /// metadata.
    /// </summary>
    public static bool Transform(IPear input, Transform transform, out IPear output)
    {
      output = input;
      if (input == null) return false;
      ITypeAssistant assistant = FindByType(input.Type);
      if (assistant == null) return false;
      if (!assistant.ZupportsTransform) return false;
      object item = assistant.Transform(input.Item, transform);
      MetaData meta = input.Meta;
      if (!meta.IsNullOrEmpty()) meta = meta.Transform(transform);
      output = Garden.IPear(item, meta);
      return true;
    }
  }
}
