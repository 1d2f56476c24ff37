/*
 * Builds sets of distinct IPear items: each Add reports whether the pear was new, Elements keeps
 * the first pear of each equal group in insertion order, and nulls only set a flag. The factory
 * picks an implementation from a twig's constraint. Types equatable to themselves are hashed
 * directly, types with a read/write type assistant are compared by the node tree the assistant
 * writes, and anything else falls back to a mixed set that keeps one inner set per runtime type.
 */
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Data;

namespace Grasshopper2.Types;

public abstract class SetConstructor
{
  private bool _hasNull;

  /// <summary>
  /// The twig's Constraint is tried first. TightConstraint is tried only when it differs, and a
  /// mixed set is the last resort, so the result is never null.
  /// </summary>
  public static SetConstructor Create(ITwig twig)
  {
    var constraint = twig.Constraint;

    var set = Create(constraint);

    if (set is null)
    {
      var tight = twig.TightConstraint;

      if (tight != constraint)
      {
        constraint = tight;
        set = Create(constraint);
        if (set is null)
          set = new MixedSetConstructor();
      }
    }

    return set ?? new MixedSetConstructor();
  }

  /// <summary>
  /// Returns null when the type neither implements IEquatable of itself nor has an assistant that
  /// supports read and write.
  /// </summary>
  public static SetConstructor? Create(Type type)
  {
    // This matches only IEquatable<type> exactly, so a type that implements only
    // IEquatable<object> falls through to the assistant check.
    var comparer = typeof(IEquatable<>).MakeGenericType(type);

    if (type.GetInterfaces().Any(x => x == comparer))
      return (SetConstructor?)Activator.CreateInstance(typeof(DirectImplementation<>).MakeGenericType(type), new object?[] { null });

    var assistant = TypeAssistantServer.FindByType(type);
    if (assistant is not null && assistant.ZupportsReadWrite)
      return (SetConstructor?)Activator.CreateInstance(typeof(AssistantImplementation<>).MakeGenericType(type), assistant);

    return null;
  }


  public abstract bool Add(IPear pear);
  public abstract IEnumerable<IPear> Elements { get; }

  public bool HasNull => _hasNull;
  /// <summary>
  /// Nulls never enter Elements. The first null returns true and any later null returns false.
  /// </summary>
  protected bool AddNull()
  {
    if (_hasNull)
      return false;

    _hasNull = true;
    return true;
  }

  private sealed class DirectImplementation<TValue> : SetConstructor
  {
    private readonly HashSet<TValue> _set;
    private readonly List<IPear> _pears;

    public DirectImplementation(IEqualityComparer<TValue>? comparer)
    {
      if (comparer is null)
        _set = [];
      else
        _set = new HashSet<TValue>(comparer);

      _pears = [];
    }

    public override IEnumerable<IPear> Elements => _pears;
    public override bool Add(IPear pear)
    {
      if (pear is null)
        return AddNull();

      // The cast throws if the item is not a TValue.
      if (_set.Add((TValue)pear.Item))
      {
        _pears.Add(pear);
        return true;
      }

      return false;
    }
  }

  private sealed class AssistantImplementation<TValue> : SetConstructor
  {
    private readonly HashSet<Node> _set;
    private readonly List<IPear> _pears;
    private readonly ITypeAssistant _assistant;
    public AssistantImplementation(ITypeAssistant assistant)
    {
      _assistant = assistant;
      _set = [];
      _pears = [];
    }

    public override IEnumerable<IPear> Elements => _pears;
    public override bool Add(IPear pear)
    {
      if (pear is null)
        return AddNull();

      // Each item is written under Name.Empty into a fresh tree. Two items count as equal when
      // their trees are equal under Node's own equality and hashing.
      var tree = Node.Create();
      _assistant.Write(tree, Name.Empty, pear.Item);

      if (_set.Add(tree))
      {
        _pears.Add(pear);
        return true;
      }

      return false;
    }
  }

  private sealed class MappedImplementation<TKey, TValue> : SetConstructor
  {
    private readonly Func<TValue, TKey> _map;
    private readonly HashSet<TKey> _set;
    private readonly List<IPear> _pears;

    public MappedImplementation(Func<TValue, TKey> map, IEqualityComparer<TKey>? comparer)
    {
      // With no map, each value is cast to TKey through object.
      map ??= x => (TKey)(object)x!;

      if (comparer is null)
        _set = [];
      else
        _set = new HashSet<TKey>(comparer);

      _map = map;
      _pears = [];
    }

    public override IEnumerable<IPear> Elements => _pears;

    public override bool Add(IPear pear)
    {
      if (pear is null)
        return AddNull();

      // Equality is decided by the mapped key, so two values with the same key count as one and
      // the first is kept.
      var key = _map((TValue)pear.Item);

      if (_set.Add(key))
      {
        _pears.Add(pear);
        return true;
      }

      return false;
    }
  }
}

public sealed class MixedSetConstructor : SetConstructor
{
  private readonly Dictionary<Type, SetConstructor> _sets;
  private readonly List<IPear> _pears;

  public MixedSetConstructor()
  {
    _sets = [];
    _pears = [];
  }

  public override IEnumerable<IPear> Elements => _pears;

  public override bool Add(IPear pear)
  {
    if (pear is null)
      return AddNull();

    // Inner sets are keyed by runtime type, so equal values of different types never collide.
    if (!_sets.TryGetValue(pear.Type, out var set))
    {
      set = Create(pear.Type);

      // This throws on the first pear of a type that cannot be compared, before anything is
      // recorded.
      if (set is null)
        throw new Exception($"Data of type '{Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be compared and can therefore never be part of a set.");

      _sets.Add(pear.Type, set);
    }

    // The inner set also keeps the pear, while this list holds the overall order across all types.
    if (set.Add(pear))
    {
      _pears.Add(pear);
      return true;
    }

    return false;
  }
}
