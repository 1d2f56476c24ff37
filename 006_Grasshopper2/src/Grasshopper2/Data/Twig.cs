/*
 * Twig<T> is a list of leaves, where each leaf is either null or an item of T with optional
 * metadata. Edits never change a twig; they return a new twig, or the same instance when nothing
 * changes. Every operation reads the data through the counts (LeafCount, NullCount, ItemCount,
 * MetaCount), the per-index accessors and the protected -Internal array getters. Most methods
 * first take shortcuts for empty, single-leaf and all-null twigs. Otherwise they pull the item,
 * meta and null arrays, transform them and pass them to Garden.TwigUnsafeInternal, which builds
 * the result. Nested sealed subclasses supply each storage shape, including lazy ShrunkTwig and
 * ExpandedTwig views that remap indices into an underlying twig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Data;

/// <summary>
/// Represents a collection of data Pears, all with the same constraint (<typeparamref name="T"/>),
/// assigned to a single dataset address.
/// </summary>
/// <typeparam name="T">The constraint type.</typeparam>
public abstract class Twig<T> : ITwig
{
  /// <summary>
  /// The private constructor means only the nested classes in this file can derive, so every twig
  /// is one of the storage shapes defined below.
  /// </summary>
  private Twig() { }

  #region static
  /// <summary>
  /// Guaranteed to contain only <see langword="null"/> instances of <typeparamref name="T"/>.
  /// </summary>
  internal static Twig<T> Empty => new TwigEmpty();

  /// <summary>
  /// Computed once for each closed generic type. Insert and Apply compare it with
  /// TypeFlavour.Struct to decide whether a separate bool null mask is needed, because items of
  /// that flavour cannot mark a null leaf by themselves.
  /// </summary>
  internal static readonly Types.TypeFlavour StaticFlavour = Types.TypeUtility.DetermineFlavour<T>();
  #endregion

  #region properties
  /// <summary>
  /// Reports the per-type flavour, so every instance of the same Twig&lt;T&gt; returns the same
  /// value.
  /// </summary>
  public Types.TypeFlavour Flavour => StaticFlavour;
  public Type Constraint => typeof(T);

  /// <summary>
  /// This constraint may be a derived type of the 'official' constraint.
  /// No-nulls twigs with known item types can be constrained to a derived type.
  /// </summary>
  public abstract Type TightConstraint { get; }
  #endregion

  #region methods
  /// <summary>
  /// Casting to the current constraint returns this instance. Otherwise, reflection finds the
  /// parameterless generic Cast&lt;TQ&gt;() on the runtime subclass, closes it over the requested
  /// type and invokes it. Because of the reflective call, an exception thrown inside the cast
  /// reaches the caller wrapped in a TargetInvocationException.
  /// </summary>
  public ITwig Cast(Type type)
  {
    if (Constraint == type)
      return this;

    // Passing EmptyTypes selects the zero-parameter generic overload rather than this Cast(Type)
    // method.
    var method = GetType().GetMethod("Cast", System.Type.EmptyTypes);
    method = method.MakeGenericMethod(type);
    return (ITwig)method.Invoke(this, Array.Empty<object>());
  }

  /// <summary>
  /// Each subclass reinterprets its stored items through (TQ)(object), so this is a boxing or
  /// reference cast, not a value conversion; use Convert or TryConvert to actually change values.
  /// </summary>
  public abstract Twig<TQ> Cast<TQ>();

  public string TypeName() =>
    TypeName(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper);

  /// <summary>
  /// Always names T itself, never the possibly narrower TightConstraint.
  /// </summary>
  public string TypeName(Prose.GrammarNumber number, Prose.GrammarArticle article, Prose.GrammarCasing casing) =>
    Types.Naming.Format(typeof(T), number, article, casing);
  #endregion

  #region structure
  /// <inheriteddoc />
  public abstract int LeafCount { get; }

  /// <summary>
  /// For every subclass here, NullCount + ItemCount equals LeafCount.
  /// </summary>
  public abstract int NullCount { get; }
  public abstract int ItemCount { get; }
  /// <summary>
  /// Counts leaves whose metadata is not null, so it can be less than ItemCount.
  /// </summary>
  public abstract int MetaCount { get; }
  public abstract MetaData CommonMetaData { get; }

  ITwig ITwig.ClearMetaData() => ClearMetaData();

  /// <summary>
  /// Base fallback for ClearMetaData. Every concrete subclass in this file overrides it with a
  /// cheaper form. When there is no metadata, the same instance is returned.
  /// </summary>
  public virtual Twig<T> ClearMetaData()
  {
    if (MetaCount == 0)
      return this;

    if (LeafCount == 1)
    {
      // A null pear, or a pear without meta, already has nothing to clear.
      if (this[0]?.Meta is null)
        return this;

      // A single leaf is rewrapped rather than rebuilt from arrays.
      return new TwigSingleValue(this[0].WithMeta(null));
    }

    // The null mask is kept as it is, so null leaves stay null; only the meta array is dropped.
    var items = ToItemArrayInternal();
    var nulls = ToNullArrayInternal();

    // Storage without an item array cannot be rebuilt here, so the method throws instead.
    if (items is null)
      throw new LoggedException("Twig.Map()",
        "ClearMetaData() cannot be called on a twig without an item array.");

    return Garden.TwigUnsafeInternal(items, null, nulls);
  }

  ITwig ITwig.RemoveMetaData(params MetaName[] names) => RemoveMetaData(names);
  public abstract Twig<T> RemoveMetaData(params MetaName[] names);
  #endregion

  #region indexing

  public abstract Pear<T> this[int index] { get; }
  public abstract T ItemAt(int index);
  public abstract MetaData MetaAt(int index);
  public abstract Type TypeAt(int index);
  public abstract bool NullAt(int index);

  ITwig ITwig.MergeMetaData(ITwig sourceTwig, MergeBehaviour mergeBehaviour) =>
    MergeMetaData(sourceTwig, mergeBehaviour);

  /// <summary>
  /// Merges metadata from another twig into this one, position by position. Example: this has metas
  /// [A, null, C] and the source has [X, Y, null]; the result is [A.Merge(X), Y, C]. Metadata is
  /// never placed on a null leaf of this twig. The length check comes after the early exits, so a
  /// length mismatch only throws when there is actually metadata to merge.
  /// </summary>
  public Twig<T> MergeMetaData(ITwig sourceTwig, MergeBehaviour mergeBehaviour)
  {
    if (sourceTwig.MetaCount == 0)
      return this;

    if (LeafCount == NullCount)
      return this;

    if (LeafCount != sourceTwig.LeafCount)
      throw new TwigMergeMetaDataException();

    // ToMetaArray always returns a private copy, or null under IfExists, so the code below may
    // overwrite entries freely.
    var sources = sourceTwig.ToMetaArray(ToArrayMethod.IfExists);
    if (sources is null)
      return this;

    // A null leaf in this twig cannot carry metadata, so the source entries at those positions are
    // cleared first.
    if (NullCount > 0)
    {
      for (var i = 0; i < LeafCount; i++)
      {
        if (NullAt(i))
          sources[i] = null;
      }
    }

    // If the only source metadata sat on this twig's null leaves, nothing remains to merge.
    if (sources.IsNullOrOnlyHasNulls())
      return this;

    // The internal array belongs to this twig and must be duplicated before writing. When this
    // twig has none, the already-copied source array becomes the target directly.
    var targets = ToMetaArrayInternal();
    if (targets is null)
    {
      targets = sources;
    }
    else
    {
      targets = targets.Duplicate();
      for (var i = 0; i < targets.Length; i++)
      {
        var left = targets[i];
        var right = sources[i];

        if (left is null)
          targets[i] = right;
        else if (right is not null)
          targets[i] = left.Merge(right, mergeBehaviour);
      }
    }

    // The null mask is only passed on when this twig actually has null leaves; otherwise a null
    // array tells the factory that there are none.
    return NullCount == 0
      ? Garden.TwigUnsafeInternal(ToItemArray(ToArrayMethod.Always), targets, null)
      : Garden.TwigUnsafeInternal(ToItemArray(ToArrayMethod.Always), targets, ToNullArray(ToArrayMethod.Always));
  }

  ITwig ITwig.MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour) =>
    MergeMetaData(metaData, mergeBehaviour);

  /// <summary>
  /// Merges one MetaData into every non-null pear; null pears are kept as null. The result is
  /// rebuilt from pears through TwigFromPears.
  /// </summary>
  public virtual Twig<T> MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour)
  {
    if (metaData.IsNullOrEmpty())
      return this;
    if (LeafCount == NullCount)
      return this;

    var pears = new Pear<T>[LeafCount];
    for (var i = 0; i < LeafCount; i++)
    {
      var pear = this[i];
      if (pear is null)
        pears[i] = pear;
      else pears[i] = pear.MergeMetaData(metaData, mergeBehaviour);
    }
    return Garden.TwigFromPears(pears);
  }

  /// <summary>
  /// Returns a fresh array the caller may modify: either a copy of the stored array or one filled
  /// from MetaAt. With IfExists and no stored array, it returns null. An empty twig returns an
  /// empty array for Always and null otherwise.
  /// </summary>
  public MetaData[] ToMetaArray(ToArrayMethod method)
  {
    if (LeafCount == 0)
      return method == ToArrayMethod.Always ? Array.Empty<MetaData>() : null;

    var metas = ToMetaArrayInternal();
    if (metas is not null)
      // We MUST duplicate internal arrays (to avoid leaking mutable state).
      return metas.Duplicate();

    if (method == ToArrayMethod.Always)
    {
      metas = new MetaData[LeafCount];
      // When MetaCount is zero, the freshly allocated all-null array is already correct, so MetaAt
      // is not called for each index.
      if (MetaCount > 0)
      {
        for (var i = 0; i < LeafCount; i++)
          metas[i] = MetaAt(i);
      }
    }

    return metas; // May be null here.
  }

  /// <summary>
  /// Same pattern as ToMetaArray. When no null leaves exist, the Always result is an all-false
  /// array built without calling NullAt.
  /// </summary>
  public bool[] ToNullArray(ToArrayMethod method)
  {
    if (LeafCount == 0)
      return method == ToArrayMethod.Always ? Array.Empty<bool>() : null;

    var nulls = ToNullArrayInternal();
    if (nulls is not null)
      // We MUST duplicate internal arrays (to avoid leaking mutable state).
      return nulls.Duplicate();

    if (method == ToArrayMethod.Always)
    {
      nulls = new bool[LeafCount];
      if (NullCount > 0)
      {
        for (var i = 0; i < LeafCount; i++)
          nulls[i] = NullAt(i);
      }
    }

    return nulls; // May be null here.
  }

  /// <summary>
  /// Same pattern as ToMetaArray. When ItemCount is zero (every leaf null), the Always result holds
  /// LeafCount default values without calling ItemAt.
  /// </summary>
  public T[] ToItemArray(ToArrayMethod method)
  {
    if (LeafCount == 0)
      return method == ToArrayMethod.Always ? Array.Empty<T>() : null;

    var items = ToItemArrayInternal();
    if (items is not null)
      // We MUST duplicate internal arrays (to avoid leaking mutable state).
      return items.Duplicate();

    if (method == ToArrayMethod.Always)
    {
      items = new T[LeafCount];
      if (ItemCount > 0)
      {
        for (var i = 0; i < LeafCount; i++)
          items[i] = ItemAt(i);
      }
    }

    return items; // May be null here.
  }

  /// <summary>
  /// For a non-empty twig the method argument is ignored: a new array is always built through the
  /// indexer, with null entries for null leaves.
  /// </summary>
  public Pear<T>[] ToPearArray(ToArrayMethod method)
  {
    if (LeafCount == 0)
      return method == ToArrayMethod.Always ? Array.Empty<Pear<T>>() : null;

    var pears = new Pear<T>[LeafCount];
    for (var i = 0; i < LeafCount; i++)
      pears[i] = this[i];

    return pears;
  }
  IPear[] ITwig.ToPearArray(ToArrayMethod method)
  {
    var pears = ToPearArray(method);
    // Casting each element produces an IPear[] with the same null entries.
    return pears is null ? null : pears.Convert(p => p as IPear);
  }

  //   We return null here if necessary.
  protected abstract MetaData[] ToMetaArrayInternal();
  /// <summary>
  /// Returns the stored null mask, or null when the storage has none. The storage has none when a
  /// null item marks a null leaf itself, or when no null leaves exist.
  /// </summary>
  protected abstract bool[] ToNullArrayInternal();

  // These -Internal variants return null if appropriate. They should not perform
  // expensive calculations; precompute the arrays and store.
  protected abstract T[] ToItemArrayInternal();

  /// <summary>
  /// Writes this twig's leaves into caller-owned arrays starting at offset; metas and nulls may be
  /// null to skip them. Some subclasses write nothing into items or metas for null leaves, so the
  /// destination slots should start out as default values.
  /// </summary>
  internal abstract void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset);
  #endregion

  #region validation
  /// <summary>
  /// Accepts only 0 through LeafCount - 1.
  /// </summary>
  protected void ValidateIndex(int index)
  {
    if (index < 0 || index >= LeafCount) throw new IndexOutOfRangeException();
  }
  /// <summary>
  /// Also accepts LeafCount itself, which is the insertion point after the last leaf.
  /// </summary>
  protected void ValidateIndexPlusOne(int index)
  {
    if (index < 0 || index > LeafCount) throw new IndexOutOfRangeException();
  }
  protected void ValidateIndex(int index, int length)
  {
    if (index < 0) throw new IndexOutOfRangeException();
    if (length < 0) throw new IndexOutOfRangeException();
    if (index + length >= LeafCount) throw new IndexOutOfRangeException();
  }
  /// <summary>
  /// Allows a range that ends exactly at LeafCount. Example: with LeafCount 5, index 2 and length 3
  /// gives 5, which passes; length 4 gives 6, which throws.
  /// </summary>
  protected void ValidateIndexPlusOne(int index, int length)
  {
    if (index < 0) throw new IndexOutOfRangeException();
    if (length < 0) throw new IndexOutOfRangeException();
    if (index + length > LeafCount) throw new IndexOutOfRangeException();
  }
  #endregion
  IPear ITwig.this[int index] => this[index];
  object ITwig.ItemAt(int index) => ItemAt(index);

  #region add

  /// <summary>
  /// Every Add overload inserts at LeafCount, so appending shares one code path with Insert.
  /// </summary>
  public Twig<T> Add(T item) => Insert(LeafCount, item);
  public Twig<T> Add(Pear<T> pear) => Insert(LeafCount, pear);
  public Twig<T> Add(T item, MetaData data) => Insert(LeafCount, item, data);
  public Twig<T> AddNull() => InsertNull(LeafCount);

  public Twig<T> Insert(int index, T item) => Insert(index, Pear<T>.Create(item));
  public Twig<T> Insert(int index, T item, MetaData data) => Insert(index, Pear<T>.Create(item, data));
  /// <summary>
  /// A null pear is how a null leaf is inserted.
  /// </summary>
  public Twig<T> InsertNull(int index) => Insert(index, null);

  /// <summary>
  /// Returns a new twig with the pear placed at index, shifting later leaves right. An all-null
  /// twig receiving another null stays all-null, and an empty twig becomes a single-value twig.
  /// Otherwise the item, meta and null arrays are built as needed and extended by one entry.
  /// </summary>
  public Twig<T> Insert(int index, Pear<T> pear)
  {
    ValidateIndexPlusOne(index);

    // This also covers an empty twig receiving a null, because 0 == 0, so the result is
    // TwigAllNulls(1) and not a single-value twig.
    if (pear is null && NullCount == LeafCount)  // No change to all nulls.
      return new TwigAllNulls(LeafCount + 1);

    if (LeafCount == 0)
      return new TwigSingleValue(pear);

    // Storage without an item array, such as a view whose underlying twig keeps none, falls back
    // to an array built through ItemAt.
    var items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
    var metas = ToMetaArrayInternal();
    // A meta array is only created when the new pear brings metadata; otherwise a twig without
    // metadata stays without it.
    if (metas is null && pear.HasMeta())
      metas = ToMetaArray(ToArrayMethod.Always);

    var nulls = ToNullArray(ToArrayMethod.IfExists);
    // Struct-flavoured items cannot represent null by themselves, so a mask must exist whenever
    // the result will have a null leaf: either the inserted pear is null or nulls already exist.
    // For other flavours a null item marks the leaf.
    if (
      nulls is null &&
      StaticFlavour == Types.TypeFlavour.Struct &&
      (pear is null || NullCount > 0))
    {
      nulls = ToNullArray(ToArrayMethod.Always);
    }

    if (pear is null)
    {
      // A null leaf stores default(T) as a placeholder item, a null meta entry and true in the
      // mask.
      items = items?.Insert(index, default(T));
      metas = metas?.Insert(index, (MetaData)null);
      nulls = nulls?.Insert(index, true);
    }
    else
    {
      items = items?.Insert(index, pear.Item);
      metas = metas?.Insert(index, pear.Meta);
      nulls = nulls?.Insert(index, false);
    }

    // Arrays left null tell the factory that the result has no metadata or no explicit null mask.
    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  public Twig<T> AddRange(IEnumerable<T> items) => InsertRange(LeafCount, items);

  public Twig<T> AddRange(IEnumerable<T> items, IEnumerable<MetaData> metaData) =>
    InsertRange(LeafCount, items, metaData);

  /// <summary>
  /// Appending to an empty twig returns the argument twig itself rather than a copy.
  /// </summary>
  public Twig<T> AddRange(Twig<T> twig)
  {
    if (LeafCount == 0)
      return twig;

    return InsertRange(LeafCount, twig);
  }

  public Twig<T> AddRange(IEnumerable<Pear<T>> pears) => InsertRange(LeafCount, pears);

  /// <summary>
  /// Wraps each item in a pear without metadata and defers to the pear-based InsertRange.
  /// </summary>
  public Twig<T> InsertRange(int index, IEnumerable<T> items)
  {
    var pears = new List<Pear<T>>();
    foreach (var item in items)
      pears.Add(Pear<T>.Create(item));

    return InsertRange(index, pears);
  }

  /// <summary>
  /// Items are paired with metadata by position, and the number of pairs is set by the metaData
  /// sequence. If metaData is longer than items, the indexing throws; if it is shorter, the surplus
  /// items are dropped.
  /// </summary>
  public Twig<T> InsertRange(int index, IEnumerable<T> items, IEnumerable<MetaData> metaData)
  {
    var itemArray = items.ToArrayUnsafe();

    var pears = new List<Pear<T>>();
    int i = 0;
    foreach (var meta in metaData)
      pears.Add(Pear<T>.Create(itemArray[i++], meta));

    return InsertRange(index, pears);
  }

  /// <summary>
  /// Converting the twig to pears keeps null leaves as null pears, so they survive the insert.
  /// </summary>
  public Twig<T> InsertRange(int index, Twig<T> twig) => InsertRange(index, twig.ToPearArray(ToArrayMethod.Always));
  /// <summary>
  /// An empty twig is rebuilt entirely from the pears, and a single pear delegates to Insert.
  /// Otherwise all three arrays are built in full (Always), because the inserted block may bring
  /// metadata or nulls the current twig lacks. The block's item, meta and null arrays are then
  /// inserted at index.
  /// </summary>
  public Twig<T> InsertRange(int index, IEnumerable<Pear<T>> pears)
  {
    ValidateIndexPlusOne(index);

    if (LeafCount == 0)
      return Garden.TwigFromPears(pears);

    // The sequence is materialised once, so the pears are enumerated a single time.
    var source = pears.ToArray();
    if (source.Length == 0)
      return this;  // No change.

    if (source.Length == 1)
      return Insert(index, source[0]);

    var items = ToItemArrayInternal();
    if (items is null)
      items = ToItemArray(ToArrayMethod.Always);

    var metas = ToMetaArrayInternal() ?? ToMetaArray(ToArrayMethod.Always);
    var nulls = ToNullArrayInternal() ?? ToNullArray(ToArrayMethod.Always);

    items = items.Insert(index, source.ToItemArray());
    metas = metas.Insert(index, source.ToMetaArray());
    nulls = nulls.Insert(index, source.ToNullArray());

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }
  #endregion

  #region remove
  /// <summary>
  /// Computes one removal flag per leaf by running the predicate in parallel over the indices, then
  /// removes through RemoveMap. RemoveWhenFalse flips each flag, keeping the items the predicate
  /// accepts. In an all-null twig the predicate runs once on default, and every leaf is either
  /// removed or kept.
  /// </summary>
  public Twig<T> RemoveAll(Predicate<T> predicate, RemovalMethod method, CancellationToken token)
  {
    if (predicate is null)
      throw new ArgumentNullException(nameof(predicate));

    if (LeafCount == 0)  // Nothing to do.
      return this;

    if (NullCount == LeafCount)  // Odd case.
    {
      var value = predicate.Invoke(default);
      if (method == RemovalMethod.RemoveWhenFalse)
        value = !value;
      // With every leaf null, a single answer applies to all of them, so the result is either
      // Empty or this twig unchanged.
      if (value)
        return Empty;
      return this;
    }

    var process = new PredicateItemProcess(this, predicate, method);
    // The parallel process yields the flags that RemoveMap consumes, one per leaf.
    var bools = process.Perform(0.ArrayTo(LeafCount), token);
    return RemoveMap(bools);
  }
  /// <summary>
  /// Adapts an object predicate by boxing each item; null leaves arrive as their stored
  /// placeholder.
  /// </summary>
  ITwig ITwig.RemoveAll(Predicate<object> filter, RemovalMethod method, CancellationToken token) =>
    RemoveAll((T p) => filter.Invoke(p), method, token);
  /// <summary>
  /// Worker for the item-based RemoveAll. It only reads from the twig and its own fields, so
  /// concurrent calls on different indices share no mutable state.
  /// </summary>
  private sealed class PredicateItemProcess : Parallel.ParallelProcess<bool, int>
  {
    private readonly Twig<T> _twig;
    private readonly RemovalMethod _method;
    private readonly Predicate<T> _predicate;

    public PredicateItemProcess(Twig<T> twig, Predicate<T> predicate, RemovalMethod method)
    {
      _twig = twig;
      _method = method;
      _predicate = predicate;
    }

    // This is called on worker threads
    // This method must read or write to variables / collections local to the method body
    protected override bool Process(int index, CancellationToken token)
    {
      var item = _twig.ItemAt(index);
      var state = _predicate.Invoke(item);
      // Inverting here means RemoveMap always receives true for leaves to drop.
      return _method == RemovalMethod.RemoveWhenFalse ? !state : state;
    }
  }
  /// <summary>
  /// Same flow as the item-based RemoveAll, but the predicate receives pears, so null leaves are
  /// seen as null pears and metadata is visible.
  /// </summary>
  public Twig<T> RemoveAll(Predicate<Pear<T>> predicate, RemovalMethod method, CancellationToken token)
  {
    if (predicate is null)
      throw new ArgumentNullException(nameof(predicate));

    if (LeafCount == 0)  // Nothing to do.
      return this;

    if (NullCount == LeafCount)  // Odd case.
    {
      var value = predicate.Invoke(null);
      if (method == RemovalMethod.RemoveWhenFalse)
        value = !value;
      if (value)
        return Empty;
      return this;
    }

    var process = new PredicatePearProcess(this, predicate, method);
    var bools = process.Perform(0.ArrayTo(LeafCount), token);
    return RemoveMap(bools);
  }
  ITwig ITwig.RemoveAll(Predicate<IPear> filter, RemovalMethod method, CancellationToken token) =>
    RemoveAll((Pear<T> p) => filter.Invoke(p), method, token);
  /// <summary>
  /// Worker for the pear-based RemoveAll; it reads each pear through the indexer and writes nothing
  /// shared.
  /// </summary>
  private sealed class PredicatePearProcess : Parallel.ParallelProcess<bool, int>
  {
    private readonly Twig<T> _twig;
    private readonly RemovalMethod _method;
    private readonly Predicate<Pear<T>> _predicate;

    public PredicatePearProcess(Twig<T> twig, Predicate<Pear<T>> predicate, RemovalMethod method)
    {
      _twig = twig;
      _method = method;
      _predicate = predicate;
    }

    // This is called on worker threads
    // This method must read or write to variables / collections local to the method body
    protected override bool Process(int index, CancellationToken token)
    {
      var pear = _twig[index];
      var state = _predicate.Invoke(pear);
      return _method == RemovalMethod.RemoveWhenFalse ? !state : state;
    }
  }
  /// <summary>
  /// Removes one leaf. Removing the last leaf gives Empty, an all-null twig just shrinks, and a
  /// two-leaf twig becomes a single value holding the other leaf. Otherwise, copies of whichever
  /// arrays exist are shortened by one entry.
  /// </summary>
  public Twig<T> RemoveAt(int index)
  {
    ValidateIndex(index);

    if (LeafCount == 1)
      return Empty;

    if (NullCount == LeafCount)
      return new TwigAllNulls(LeafCount - 1);

    // With two leaves, index can only be 0 or 1 after validation, so the remaining pear is the
    // other one.
    if (LeafCount == 2)
    {
      if (index == 0)
        return new TwigSingleValue(this[1]);

      else // (index == 1)
        return new TwigSingleValue(this[0]);
    }

    // Each array from IfExists is a fresh copy or null, and each null array stays null after
    // removal.
    var items = ToItemArray(ToArrayMethod.IfExists);
    var metas = ToMetaArray(ToArrayMethod.IfExists);
    var nulls = ToNullArray(ToArrayMethod.IfExists);
    items = items?.RemoveAt(index);
    metas = metas?.RemoveAt(index);
    nulls = nulls?.RemoveAt(index);
    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.RemoveAt(int index) => RemoveAt(index);

  /// <summary>
  /// Removes length leaves starting at index; index + length may not exceed LeafCount. If length
  /// equals LeafCount, validation forces index 0 and the whole twig is removed. A length of 0 still
  /// rebuilds a twig from copied arrays.
  /// </summary>
  public Twig<T> RemoveRange(int index, int length)
  {
    ValidateIndexPlusOne(index, length);

    if (length == LeafCount)
      return Empty;

    if (NullCount == LeafCount)
      return new TwigAllNulls(LeafCount - length);

    // Items are always needed, so storage without an item array falls back to one built through
    // ItemAt.
    var items = ToItemArrayInternal();
    if (items is null)
      items = ToItemArray(ToArrayMethod.Always);

    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    items = items.RemoveRange(index, length);
    metas = metas?.RemoveRange(index, length);
    nulls = nulls?.RemoveRange(index, length);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.RemoveRange(int index, int length) => RemoveRange(index, length);

  /// <summary>
  /// The null mask doubles as a removal map. Example: [a, null, b] gives the mask [false, true,
  /// false], and the result is [a, b].
  /// </summary>
  public Twig<T> RemoveNulls()
  {
    if (NullCount == 0)
      return this;  // No change.

    if (NullCount == LeafCount)
      return Empty;

    var nulls = ToNullArray(ToArrayMethod.Always);
    return RemoveMap(nulls);
  }

  /// <summary>
  /// Repeats the no-null shortcut so the interface call can return this directly.
  /// </summary>
  ITwig ITwig.RemoveNulls()
  {
    if (NullCount == 0)
      return this;  // No change.

    return RemoveNulls();
  }

  /// <summary>
  /// Builds a removal map from the indices; out-of-range and repeated indices are ignored. Example:
  /// with LeafCount 4 and indices {1, 1, 9}, the map is [false, true, false, false]. If no index is
  /// in range, the twig is returned unchanged.
  /// </summary>
  public Twig<T> RemoveIndices(IEnumerable<int> indices)
  {
    if (LeafCount == 0)
      return this;  // No change.

    var map = new bool[LeafCount];
    var anyInRange = false;
    foreach (var index in indices)
    {
      if (index >= 0 && index < LeafCount)
      {
        map[index] = true;
        anyInRange = true;
      }
    }

    if (!anyInRange)
      return this;  // No change.

    return RemoveMap(map);
  }

  ITwig ITwig.RemoveIndices(IEnumerable<int> indices) => RemoveIndices(indices);

  /// <summary>
  /// The pattern is copied, inverted when RemoveWhenFalse, and used directly as the removal map. An
  /// empty pattern on a non-empty twig throws in RemoveMap.
  /// </summary>
  public Twig<T> RemovePattern(IEnumerable<bool> pattern, RemovalMethod method)
  {
    var bools = pattern.ToArray();
    if (method == RemovalMethod.RemoveWhenFalse)
    {
      for (int i = 0; i < bools.Length; i++)
        bools[i] = !bools[i];
    }

    return RemoveMap(bools);
  }

  ITwig ITwig.RemovePattern(IEnumerable<bool> pattern, RemovalMethod method) => RemovePattern(pattern, method);

  /// <summary>
  /// Core removal: map[i] == true drops leaf i. Example: [a, b, c] with the map [false, true,
  /// false] gives [a, c]. All-true and all-false maps are answered without touching any array.
  /// Otherwise each existing array is culled with the same map, keeping items, metadata and nulls
  /// aligned.
  /// </summary>
  private Twig<T> RemoveMap(bool[] map)
  {
    if (LeafCount == 0)
      return this;  // Nothing to remove!

    // The empty-map check comes after the empty-twig exit, so an empty twig accepts an empty map.
    if (map.Length == 0)
      throw new ArgumentException("Removal map must have at least one item.");

    // Only map[0] is read, because a non-empty map is guaranteed at this point.
    if (LeafCount == 1)  // map.Length == 1 (we've already checked).
      return map[0] ? Empty : this;

    if (map.AllElementsEqual(true))
      return Empty;  // Everything removed!

    if (map.AllElementsEqual(false))
      return this;

    var items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    if (items is null)  // Can't happen, but pfft.
      throw new LoggedException("Twig.Map()",
        "SortMap cannot be called on a twig without an item array.");

    // Metas and nulls are culled only if stored, so a twig without metadata stays without it.
    items = items.Cull(map);
    metas = metas?.Cull(map);
    nulls = nulls?.Cull(map);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }
  #endregion

  #region convert
  /// <summary>
  /// Uses no conversion record, so failures only turn into null leaves.
  /// </summary>
  public Twig<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token) =>
    Convert(converter, token, null);

  /// <summary>
  /// Converts one item at a time on the calling thread, checking for cancellation before each
  /// non-null item. A failed conversion becomes a null leaf, and the metadata array is carried over
  /// by position. When a record is given, each success is logged with its merit and a prefix naming
  /// both types.
  /// </summary>
  public Twig<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token, ConversionRecord record)
  {
    // When T equals TQ, the cast of this to Twig<TQ> succeeds and no copy is made.
    if (typeof(T) == typeof(TQ))
      return this as Twig<TQ>;

    if (LeafCount == 0)  // Nothing to do.
      return Twig<TQ>.Empty;

    if (NullCount == LeafCount)  // Another bootcamp special.
      return new Twig<TQ>.TwigAllNulls(LeafCount);

    var items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
    var metas = ToMetaArrayInternal();
    // The mask is always built, because any conversion may fail and introduce a null where the
    // source had an item. The converted array starts with default values, which serve as
    // placeholders for those leaves.
    var nulls = ToNullArray(ToArrayMethod.Always);
    var converted = new TQ[LeafCount];

    for (var i = 0; i < items.Length; i++)
    {
      if (NullAt(i))
      {
        nulls[i] = true;
      }
      else
      {
        token.ThrowIfCancellationRequested();

        // Without a record, the simpler TryDelegate overload is used and no merit or report is
        // produced.
        if (record is null)
        {
          if (ConversionAction.TryDelegate(converter, items[i], out var y))
          {
            converted[i] = y;
            nulls[i] = false;
          }
          else
          {
            nulls[i] = true;
          }
        }
        else
        {
          if (ConversionAction.TryDelegate(converter, items[i], out var y, out var merit, out var report))
          {
            var prefix =
              $"Conversion from {Types.Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} to {Types.Naming.Format<TQ>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}. ";
            record?.Add(merit, prefix + report);
            converted[i] = y;
            nulls[i] = false;
          }
          else
          {
            nulls[i] = true;
          }
        }
      }
    }

    return Garden.TwigUnsafeInternal(converted, metas, nulls);
  }

  // Preferred
  private Twig<TQ> Convert<TQ>(ConversionAction<T, TQ> action, ConversionRecord record, CancellationToken token)
  {
    if (typeof(T) == typeof(TQ))
      return this as Twig<TQ>;

    if (LeafCount == 0)  // Nothing to do.
      return Twig<TQ>.Empty;

    if (NullCount == LeafCount)  // Another bootcamp special.
      return new Twig<TQ>.TwigAllNulls(LeafCount);

    // Used by TryConvert when the conversion server supplies a whole-type action; otherwise it
    // follows the same steps as the delegate-based Convert.
    var items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
    var metas = ToMetaArrayInternal();
    var nulls = ToNullArray(ToArrayMethod.Always);
    var converted = new TQ[LeafCount];

    for (var i = 0; i < items.Length; i++)
    {
      if (NullAt(i))
      {
        nulls[i] = true;
      }
      else
      {
        token.ThrowIfCancellationRequested();

        // A success logs the action's own merit and explanation; a failure logs Merit.Zilch with
        // the failure report and leaves the leaf null.
        if (action.TryConvert(items[i], out var y, out var report))
        {
          var prefix =
            $"Conversion from {Types.Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} to {Types.Naming.Format<TQ>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}. ";
          record?.Add(action.Merit, prefix + action.Explanation);
          converted[i] = y;
          nulls[i] = false;
        }
        else
        {
          record?.Add(Merit.Zilch, report);
          nulls[i] = true;
        }
      }
    }

    return Garden.TwigUnsafeInternal(converted, metas, nulls);
  }

  /// <summary>
  /// Runs the conversion in parallel through ParallelBudget. Each index writes only its own slot,
  /// so no locking is needed. Null leaves stay null pears, and each converted item keeps its
  /// metadata. There is no same-type or empty shortcut: an empty twig goes straight to
  /// TwigFromPears with an empty array.
  /// </summary>
  public virtual Twig<TQ> Convert<TQ>(Func<T, TQ> conversion, CancellationToken token)
  {
    var results = new Pear<TQ>[LeafCount];  // Resulting set.
    Parallel.ParallelBudget.For(0, LeafCount, token,
    (index) =>
    {
      if (!NullAt(index))
        results[index] = Garden.Pear(conversion(ItemAt(index)), MetaAt(index));
    });

    return Garden.TwigFromPears(results);
  }

  public Twig<TQ> TryConvert<TQ>(CancellationToken token) => TryConvert<TQ>(token, null);
  /// <summary>
  /// Tries the cheapest path first: same type, empty, all null. Next it looks for a whole-type
  /// conversion action from ConversionServer. Failing that, each non-null pear is either retyped
  /// directly when its runtime type already fits TQ, or sent to ConversionServer.ConvertPear. Pears
  /// that fail to convert stay null.
  /// </summary>
  public Twig<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record)
  {
    if (typeof(T) == typeof(TQ))
      return this as Twig<TQ>;

    if (LeafCount == 0)  // Nothing to do.
      return Twig<TQ>.Empty;

    if (LeafCount == NullCount)
      return new Twig<TQ>.TwigAllNulls(LeafCount);

    var convertAction = ConversionServer.FindConversion<T, TQ>();
    if (convertAction is not null)
      return Convert(convertAction, record, token);

    var pears = new Pear<TQ>[LeafCount];
    for (var i = 0; i < pears.Length; i++)
    {
      if (NullAt(i))
      {
        pears[i] = null;
      }
      else
      {
        var pear = this[i];
        // Uses the runtime type of the pear, so a Twig<object> holding strings can be retyped to
        // string without involving the conversion server.
        if (typeof(TQ).IsAssignableFrom(pear.Type))
        {
          // Skip the conversion server.
          pears[i] = pear.ToType<TQ>();
        }
        else
        {
          if (ConversionServer.ConvertPear(this[i], out Pear<TQ> result, out Merit merit, out string report))
            pears[i] = result;

          // The merit and report are recorded whether ConvertPear succeeded or not.
          record?.Add(merit, report);
        }
      }
    }

    return Garden.TwigFromPears(pears);
  }
  #endregion

  #region apply
  ITwig ITwig.Apply(Expressions.Expression expression, Expressions.Resolver resolver, out IExpressionReport report) =>
    Apply(expression, resolver, out report);
  /// <summary>
  /// Evaluates the expression once for each non-null leaf, with the variable x bound to the item. A
  /// result of type T replaces the item. A null result, a result of another type or a thrown
  /// exception turns the leaf null. Metadata stays aligned by position, and the report counts
  /// successes, failures, created nulls and errors.
  /// </summary>
  public Twig<T> Apply(Expressions.Expression expression, Expressions.Resolver resolver, out IExpressionReport report)
  {
    if (expression is null)
      throw new ArgumentNullException(nameof(expression));

    // The report is created before the early exits, so callers always receive a non-null report,
    // even for an empty twig.
    var alive = new ExpressionReport();
    report = alive;

    if (LeafCount == 0)
      return this;

    if (NullCount == LeafCount)
      return this;  // All nulls are skipped, so all nulls means noop.

    // A null resolver is replaced with Resolver.Empty, so that Append always has a receiver.
    resolver ??= Expressions.Resolver.Empty;
    var items = ToItemArray(ToArrayMethod.Always);
    var nulls = ToNullArray(ToArrayMethod.Always);
    // Metadata is only read, so the stored array is reused; items and nulls are copies because
    // they are written below.
    var metas = ToMetaArrayInternal();

    // Using an index-based for loop to avoid converting to an array.
    for (var i = 0; i < items.Length; i++)
    {
      if (!nulls[i])
      {
        if (Apply(expression, resolver, alive, items[i], out var item))
        {
          items[i] = item;
          nulls[i] = false;
        }
        else
        {
          items[i] = default;
          nulls[i] = true;
        }
      }
    }

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }
  /// <summary>
  /// Returns true only when the result is of type T. A null result counts as a success and as a
  /// created null. An exception counts as a failure with its message recorded. A result of the
  /// wrong type counts as a failure with an error naming that type.
  /// </summary>
  private static bool Apply(Expressions.Expression expression, Expressions.Resolver resolver, ExpressionReport report, T x, out T y)
  {
    object result;
    T value;

    try
    {
      result = expression.Evaluate(resolver.Append("x", x));

      if (result is null)
      {
        report.AddSuccess();
        report.AddNullCreated();
        y = default;
        return false;
      }
    }
    catch (Exception ex)
    {
      report.AddFailure();
      report.AddNullCreated();
      report.AddError(ex.Message);
      y = default;
      return false;
    }

    if (result is T t)
    {
      value = t;
      report.AddSuccess();
      y = value;
      return true;
    }

    report.AddFailure();
    report.AddNullCreated();
    report.AddError($"The expression returned an incompatible value of type '{Types.Naming.Format(result.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}'.");
    y = default;
    return false;
  }
  /// <summary>
  /// Maps every non-null item through method; nullMethod, if given, produces values for null
  /// leaves. In an all-null twig, nullMethod runs once and its value fills every leaf. Example:
  /// three nulls and nullMethod returning 0 give [0, 0, 0] with no metadata. A null result keeps
  /// the twig as it is.
  /// </summary>
  public Twig<T> Apply(Func<T, T> method, Func<T> nullMethod, CancellationToken token)
  {
    if (method is null)
      throw new ArgumentNullException(nameof(method));

    // Nothing to do if no data.
    if (LeafCount == 0)
      return this;

    if (NullCount == LeafCount)  // All branches constituted of only nulls
    {
      if (nullMethod is null)
        return this;

      var nullValue = nullMethod.Invoke();
      if (nullValue is null)
        return this;

      return Garden.TwigUnsafeInternal(
        ArrayEx.Create(nullValue, LeafCount), null, null);
    }

    var items = ToItemArray(ToArrayMethod.Always);
    // IfExists returns a copy, or null, so a twig without metadata stays without it.
    var metas = ToMetaArray(ToArrayMethod.IfExists);
    // Only struct-flavoured items need an explicit mask; for other flavours a null result written
    // into items already marks the leaf as null.
    var nulls = StaticFlavour == Types.TypeFlavour.Struct ? ToNullArray(ToArrayMethod.Always) : null;

    // Using an index-based for loop to avoid converting to an array.
    for (var i = 0; i < items.Length; i++)
    {
      T t;
      token.ThrowIfCancellationRequested();
      // Without nullMethod, null leaves are skipped and keep their placeholder item and mask
      // entry.
      if (NullAt(i))
      {
        if (nullMethod is null)
          continue;
        t = nullMethod();
      }
      else
      {
        t = method(items[i]);
      }

      items[i] = t;
      if (nulls is not null)
        nulls[i] = t is null;
    }

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }
  #endregion

  #region conversion
  /// <summary>
  /// Reverses items, metadata and the null mask with the same permutation, so each leaf keeps its
  /// metadata and null state. Fewer than two leaves, or all nulls, leave nothing to reorder.
  /// Storage without an item array makes this throw.
  /// </summary>
  public Twig<T> Reverse()
  {
    if (LeafCount < 2)
      return this;  // No change.

    if (LeafCount == NullCount)
      return this;  // No change.

    var items = ToItemArrayInternal();
    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    if (items is null)
      throw new LoggedException("Twig.Map()",
        "Reverse cannot be called on a twig without an item array.");

    items = ArrayEx.Reverse(items);
    metas = ArrayEx.Reverse(metas);
    nulls = ArrayEx.Reverse(nulls);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.Reverse() => Reverse();
  #endregion

  #region sorting
  public Twig<T> Sort(out Maths.IndexMap map)
  {
    // If there is a type assistant present with a comparison method, we'll prefer that. For
    // reference types without a comparer e.g. Boxes, the numbers appear to be sorted but are
    // actually sorted by their string labels. We want to sort by numbers - the values being boxed -
    // so we use the assistant's sort method.
    if (Types.Assistant.TypeAssistantServer.Find<T>() is Types.Assistant.ITypeAssistant<T> assistant)
      return Sort(new LocalComparer(assistant.Sort), out map);

    return Sort(Comparer<T>.Default, out map);
  }

  /// <summary>
  /// Adapts a Comparison&lt;T&gt; delegate to Comparer&lt;T&gt;, so a type assistant's sort method
  /// can be used with the IComparer-based Sort overload.
  /// </summary>
  private sealed class LocalComparer : Comparer<T>
  {
    private readonly Comparison<T> _method;
    public LocalComparer(Comparison<T> method) { _method = method; }
    public override int Compare(T x, T y) => _method(x, y);
  }

  ITwig ITwig.Sort(out Maths.IndexMap map) => Sort(out map);

  /// <summary>
  /// Reorders leaves by an external key array that must hold exactly one key per leaf. The length
  /// check runs before the no-change shortcuts, so a mismatch throws even for an empty or
  /// single-leaf twig. SortMap turns the keys into an index map, which Map then applies to all
  /// three arrays.
  /// </summary>
  public Twig<T> Sort(double[] keys)
  {
    if (keys.Length != LeafCount)
      throw new TwigSortException();

    if (LeafCount < 2)
      return this;  // No change.

    if (LeafCount == NullCount)
      return this;  // No change.

    keys.SortMap(out var map);
    return Map(map);
  }

  ITwig ITwig.Sort(double[] keys) => Sort(keys);

  /// <summary>
  /// Same as the double-key overload, with integer keys.
  /// </summary>
  public Twig<T> Sort(int[] keys)
  {
    if (keys.Length != LeafCount)
      throw new TwigSortException();

    if (LeafCount < 2)
      return this;  // No change.

    if (LeafCount == NullCount)
      return this;  // No change.

    keys.SortMap(out var map);
    return Map(map);
  }

  ITwig ITwig.Sort(int[] keys) => Sort(keys);

  public Twig<T> Sort(string[] keys)
  {
    if (keys.Length != LeafCount)
      throw new TwigSortException();

    if (LeafCount < 2)
      return this;  // No change.

    if (LeafCount == NullCount)
      return this;  // No change.

    // Ordinal comparison orders the string keys by character code, independent of culture and
    // case-sensitive.
    keys.SortMap(out var map, StringComparer.Ordinal);
    return Map(map);
  }

  ITwig ITwig.Sort(string[] keys) => Sort(keys);

  /// <summary>
  /// Sorts by comparer and returns the permutation that was applied. The shortcut cases still
  /// return a map with LeafCount entries (empty, single or identity), so callers can apply it to
  /// related data without special cases. When nulls exist, the mask goes to SortMapWithNulls so
  /// null placeholders are not compared as real values.
  /// </summary>
  public Twig<T> Sort(IComparer<T> comparer, out Maths.IndexMap map)
  {
    if (LeafCount == 0)
    {
      map = new Maths.IndexMap(Array.Empty<int>());
      return this;  // No change.
    }

    if (LeafCount == 1)
    {
      map = new Maths.IndexMap(new[] { 0 });
      return this;  // No change.
    }

    if (LeafCount == NullCount)
    {
      map = Maths.IndexMap.Identity(LeafCount);
      return this;  // No change.
    }

    // We need all nulls present in the item array; we need index mapping not
    // the short cuts that NullAt() offer.
    var items = ToItemArray(ToArrayMethod.Always);
    if (NullCount == 0)
    {
      items.SortMap(out map, comparer);
    }
    else
    {
      var nulls = ToNullArray(ToArrayMethod.Always);
      map = items.SortMapWithNulls(nulls, comparer);
    }

    return Map(map);
  }

  /// <summary>
  /// Pear-level counterpart of the comparer sort, letting the comparer see metadata; null leaves
  /// are null pears and are handled through the mask.
  /// </summary>
  public Twig<T> Sort(IComparer<Pear<T>> comparer, out Maths.IndexMap map)
  {
    if (LeafCount == 0)
    {
      map = new Maths.IndexMap(Array.Empty<int>());
      return this;  // No change.
    }

    if (LeafCount == 1)
    {
      map = new Maths.IndexMap(new[] { 0 });
      return this;  // No change.
    }

    if (LeafCount == NullCount)
    {
      map = Maths.IndexMap.Identity(LeafCount);
      return this;  // No change.
    }

    var pears = ToPearArray(ToArrayMethod.Always);
    if (NullCount == 0)
    {
      pears.SortMap(out map, comparer);
    }
    else
    {
      var nulls = ToNullArray(ToArrayMethod.Always);
      map = pears.SortMapWithNulls(nulls, comparer);
    }

    return Map(map);
  }

  /// <summary>
  /// Applies an index map to the item, meta and null arrays together, keeping each leaf's parts
  /// aligned. The map is expected to have one entry per leaf. Storage without an item array causes
  /// a throw.
  /// </summary>
  public Twig<T> Map(Maths.IndexMap map)
  {
    if (LeafCount == 0)  // Nothing to do.
      return this;

    var items = ToItemArrayInternal();
    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    if (items is null)
      throw new LoggedException("Twig.Map()",
        "SortMap cannot be called on a twig without an item array.");

    items = map.Apply(items);
    metas = map.Apply(metas);
    nulls = map.Apply(nulls);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.Map(Maths.IndexMap map) => Map(map);
  #endregion

  #region query

  /// <summary>
  /// Yields LeafCount values in order, with default for null leaves. Because this is an iterator,
  /// the checks and any throw happen at the first MoveNext, not when the property is read. The
  /// stored array is walked directly, so no copy is made.
  /// </summary>
  public IEnumerable<T> Items
  {
    get
    {
      if (LeafCount == 0)
      {
        yield break;  // No items in empty twig.
      }

      if (LeafCount == 1)
      {
        yield return ItemAt(0);
        yield break;
      }

      // An all-null twig may keep no item array, so its defaults are generated here.
      if (NullCount == LeafCount)
      {
        for (var i = 0; i < LeafCount; i++)
          yield return default;
        yield break;
      }

      // Storage without an item array, such as a view whose underlying twig keeps none, throws at
      // this point.
      var items = ToItemArrayInternal() ??
        throw new LoggedException("Twig.Items", "Twig without an item array.");

      for (var i = 0; i < items.Length; i++)
        yield return items[i];
    }
  }

  /// <summary>
  /// Yields only items of non-null leaves, in leaf order. For more than one leaf it needs a stored
  /// item array, just like Items.
  /// </summary>
  public IEnumerable<T> NonNullItems
  {
    get
    {
      if (LeafCount == 0)
      {
        yield break;  // No items in empty twig.
      }

      if (NullCount == LeafCount)
      {
        yield break;  // No items to deliver.
      }

      if (LeafCount == 1)
      {
        if (!NullAt(0))
          yield return ItemAt(0);
        yield break;
      }

      var items = ToItemArrayInternal() ??
        throw new LoggedException("Twig.Items", "Twig without an item array.");

      for (var i = 0; i < items.Length; i++)
      {
        if (!NullAt(i))
          yield return items[i];
      }
    }
  }

  /// <summary>
  /// The explicit interface versions box each item on enumeration.
  /// </summary>
  IEnumerable<object> ITwig.Items
  {
    get
    {
      foreach (var item in Items)
        yield return item;
    }
  }

  IEnumerable<object> ITwig.NonNullItems
  {
    get
    {
      foreach (var item in NonNullItems)
        yield return item;
    }
  }

  /// <summary>
  /// Yields LeafCount pears in order, with null for null leaves; all-null twigs skip the indexer
  /// entirely.
  /// </summary>
  public IEnumerable<Pear<T>> Pears
  {
    get
    {
      if (LeafCount == 0)
      {
        yield break;  // No pears in empty twig.
      }

      if (LeafCount == 1)
      {
        yield return this[0];
        yield break;
      }

      if (NullCount == LeafCount)
      {
        for (var i = 0; i < LeafCount; i++)
          yield return null;
      }
      else
      {
        for (var i = 0; i < LeafCount; i++)
          yield return this[i];
      }
    }
  }

  /// <summary>
  /// Skips null leaves, so every pear yielded is non-null.
  /// </summary>
  public IEnumerable<Pear<T>> NonNullPears
  {
    get
    {
      if (LeafCount == 0)
      {
        yield break;  // No pears in empty twig.
      }

      if (NullCount == LeafCount)
      {
        yield break;  // No pears to deliver.
      }

      if (LeafCount == 1)
      {
        if (!NullAt(0))
          yield return this[0];
        yield break;
      }

      for (var i = 0; i < LeafCount; i++)
      {
        if (!NullAt(i))
          yield return this[i];
      }
    }
  }

  IEnumerable<IPear> ITwig.Pears
  {
    get
    {
      foreach (var pear in Pears)
        yield return pear;
    }
  }

  IEnumerable<IPear> ITwig.NonNullPears
  {
    get
    {
      foreach (var pear in NonNullPears)
        yield return pear;
    }
  }

  /// <summary>
  /// Returns true for an empty twig. In an all-null twig the predicate is asked once about default.
  /// Otherwise it stops at the first item that fails, and null leaves are tested as their stored
  /// placeholder items.
  /// </summary>
  public bool TrueForItems(Predicate<T> predicate)
  {
    if (LeafCount == 0)
      return true;  // Empty twigs can't contradict the predicate.

    if (NullCount == LeafCount)
    {
      return predicate(default);
    }

    foreach (var item in Items)
    {
      if (predicate(item) == false)
        return false;
    }

    return true;
  }

  /// <summary>
  /// Pear version of TrueForItems; null leaves are tested as null pears.
  /// </summary>
  public bool TrueForPears(Predicate<Pear<T>> predicate)
  {
    if (LeafCount == 0)
      return true;  // Empty twigs can't contradict the predicate.

    if (NullCount == LeafCount)
    {
      return predicate(null);
    }

    foreach (var pear in Pears)
    {
      if (predicate(pear) == false)
        return false;
    }

    return true;
  }

  /// <summary>
  /// An all-null twig asks the predicate once about default and counts all leaves or none; for
  /// example, four nulls with a true answer give 4.
  /// </summary>
  public int CountItems(Predicate<T> predicate)
  {
    if (LeafCount == 0)
      return 0;  // Empty twigs can't contradict the predicate.

    if (NullCount == LeafCount)
    {
      var result = predicate(default);
      return result ? LeafCount : 0;
    }

    var count = 0;
    foreach (var item in Items)
    {
      if (predicate(item))
        ++count;
    }

    return count;
  }

  /// <summary>
  /// Counts pears that satisfy the predicate; null leaves are tested as null pears.
  /// </summary>
  public int CountPears(Predicate<Pear<T>> predicate)
  {
    if (LeafCount == 0)
      return 0;  // Empty twigs can't contradict the predicate.

    if (NullCount == LeafCount)
    {
      var result = predicate(null);
      return result ? LeafCount : 0;
    }

    var count = 0;
    foreach (var pear in Pears)
    {
      if (predicate(pear))
        ++count;
    }

    return count;
  }
  #endregion

  #region format

  /// <summary>
  /// Maps each style to a preset formatting object; an unknown enum value throws.
  /// </summary>
  private static Data.TwigFormatting StyleToFormatting(TwigFormatStyle style)
  {
    return style switch
    {
      TwigFormatStyle.Topology => TwigFormatting.CreateTopologicalFormatting(),
      TwigFormatStyle.Array => TwigFormatting.CreateArrayFormatting(true, true),
      TwigFormatStyle.List => TwigFormatting.CreateListFormatting(true, true),
      _ => throw new ArgumentOutOfRangeException($"Unknown formatting style: '{style}'"),
    };
  }

  internal static void Format(Twig<T> twig, TwigFormatStyle style, StringBuilder builder) => 
    Format(twig, Twig<T>.StyleToFormatting(style), builder);

  /// <summary>
  /// FindOrMake guarantees an assistant exists, so each item is described by it after being wrapped
  /// in a metadata-free pear.
  /// </summary>
  void ITwig.Format(TwigFormatStyle style, StringBuilder builder)
  {
    Types.Assistant.TypeAssistantServer.FindOrMake(typeof(T), out var assistant);
    Format(style, t => assistant.DescribePrimary(Pear<T>.Create(t)), builder);
  }

  /// <summary>
  /// The type assistant is looked up again for each item. Items without an assistant fall back to
  /// ToString, and null items print the formatting's NullFormat.
  /// </summary>
  internal static void Format(Twig<T> twig, TwigFormatting formatting, StringBuilder builder) =>
    Format(twig, formatting, arg =>
    {
      if (arg is null)
        return formatting.NullFormat;

      var assistant = Grasshopper2.Types.Assistant.TypeAssistantServer.Find<T>();
      return assistant is not null ? assistant.DescribePrimary(Pear<T>.Create(arg)) : arg.ToString();
    }, builder);

  void ITwig.Format(TwigFormatting formatting, StringBuilder builder)
  {
    Types.Assistant.TypeAssistantServer.FindOrMake(typeof(T), out var assistant);
    Format(formatting, t => assistant.DescribePrimary(Pear<T>.Create(t)), builder);
  }

  public void Format(TwigFormatStyle style, StringBuilder builder) => Twig<T>.Format(this, style, builder);

  internal static void Format(Twig<T> twig, TwigFormatStyle style, Func<T, string> formatDelegate, StringBuilder builder) =>
    Format(twig, Twig<T>.StyleToFormatting(style), formatDelegate, builder);

  public void Format(TwigFormatStyle style, Func<T, string> formatDelegate, StringBuilder builder) =>
    Twig<T>.Format(this, style, formatDelegate, builder);

  internal static void Format(Twig<T> twig, TwigFormatting formatting, Func<T, string> formatDelegate, StringBuilder builder)
  {
    Format(twig, formatting, pear => pear is null ? formatting.NullFormat : formatDelegate(pear.Item), builder);
  }

  public void Format(TwigFormatting formatting, Func<T, string> formatDelegate, StringBuilder builder) =>
    Format(this, formatting, formatDelegate, builder);

  internal static void Format(Twig<T> twig, TwigFormatStyle style, Func<Pear<T>, string> formatDelegate, StringBuilder builder) =>
    Format(twig, Twig<T>.StyleToFormatting(style), formatDelegate, builder);

  public void Format(TwigFormatStyle style, Func<Pear<T>, string> formatDelegate, StringBuilder builder) =>
    Format(this, style, formatDelegate, builder);

  /// <summary>
  /// Central dispatch for every Format overload. It validates all arguments and then picks the
  /// renderer from formatting.Style; the topology renderer ignores formatDelegate.
  /// </summary>
  internal static void Format(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
  {
    if (twig is null) throw new ArgumentNullException(nameof(twig));
    if (formatting is null) throw new ArgumentNullException(nameof(formatting));
    if (formatDelegate is null) throw new ArgumentNullException(nameof(formatDelegate));
    if (builder is null) throw new ArgumentNullException(nameof(builder));

    switch (formatting.Style)
    {
      case TwigFormatStyle.Topology:
        FormatTopology(twig, formatting, builder);
        return;

      case TwigFormatStyle.Array:
        FormatArray(twig, formatting, formatDelegate, builder);
        return;

      case TwigFormatStyle.List:
        FormatList(twig, formatting, formatDelegate, builder);
        return;

      default: throw new ArgumentOutOfRangeException(
        $"Unknown formatting style: '{formatting.Style}'");
    }
  }

  public void Format(TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder) =>
    Format(this, formatting, formatDelegate, builder);

  /// <summary>
  /// Produces one summary line, omitting the null and meta counts when they are zero. Example: 5
  /// leaves with 2 nulls and no metadata give "items: 5, nulls: 2", after LeadingSpaces spaces.
  /// </summary>
  private static void FormatTopology(ITwig twig, TwigFormatting formatting, StringBuilder builder)
  {
    var nulls = string.Empty;
    if (twig.NullCount > 0)
      nulls = $", nulls: {twig.NullCount}";

    var metas = string.Empty;
    if (twig.MetaCount > 0)
      metas = $", metas: {twig.MetaCount}";

    var description = new string(' ', formatting.LeadingSpaces) +
      $"items: {twig.LeafCount}{nulls}{metas}";

    // Cutting to MaximumWidth - 1 characters and adding one ellipsis keeps the line exactly
    // MaximumWidth long.
    if (description.Length > formatting.MaximumWidth)
      description = description.Substring(0, formatting.MaximumWidth - 1) + "…";

    builder.Append(description);
  }

  /// <summary>
  /// Renders every pear in parentheses, separated by commas. The width available to ComposeSequence
  /// is what remains after the leading spaces, and the spaces are appended separately before the
  /// sequence.
  /// </summary>
  private static void FormatArray(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
  {
    // now we do (value, value, value)

    var symbols = new Prose.SequenceSymbols("(", ")", ",", "…");
    var description = Prose.ComposeSequence(twig.Pears.ToArray(),
      formatDelegate, Prose.SequenceTrimming.TrimAtPenultimateElement,
      symbols, formatting.MaximumWidth - formatting.LeadingSpaces);

    builder.Append(new string(' ', formatting.LeadingSpaces));
    builder.Append(description);
  }

  /// <summary>
  /// Writes one line per displayed leaf. The index column is padded to the width of the largest
  /// formatted index, so the values line up. When there are more displayable leaves than
  /// MaximumLines, it prints MaximumLines - 2 leaves, a "⁞" marker and the last displayable leaf.
  /// Example: MaximumLines 5 and 10 items give three items, the marker and item 9, five lines in
  /// total.
  /// </summary>
  private static void FormatList(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
  {
    var indexLength = 0;
    if (formatting.IncludeIndices)
      indexLength = string.Format(formatting.IndexFormat, twig.LeafCount - 1).Length;

    var maxDisplayCount = twig.LeafCount;
    // When nulls are hidden, only items count toward the overflow decision.
    if (!formatting.IncludeNullItems)
      maxDisplayCount = twig.ItemCount;

    // Additional lines available for an overflow indicator and the last item:
    var catchOverflow = maxDisplayCount > formatting.MaximumLines;

    var displayedItems = 0;
    for (var i = 0; i < twig.LeafCount; i++)
    {
      if (!formatting.IncludeNullItems && twig.NullAt(i))
        continue;

      if (catchOverflow && displayedItems == (formatting.MaximumLines - 2))
      {
        builder.AppendLine("⁞");
        // Searches backward from the end for the last leaf that is allowed to show, and stops
        // before reaching the current index.
        for (var j = twig.LeafCount - 1; j > i; j--)
        {
          if (formatting.IncludeNullItems || !twig.NullAt(j))
          {
            builder.AppendLine(FormatListItem(twig, j, indexLength, formatting, formatDelegate));
            break;
          }
        }
        break;
      }

      builder.AppendLine(FormatListItem(twig, i, indexLength, formatting, formatDelegate));
      ++displayedItems;
    }
  }

  /// <summary>
  /// Builds a single line: leading spaces, padded index, value and, if there is room, metadata,
  /// truncated to MaximumWidth. A null pear is shown by filling NullFormat with the lowercase type
  /// name, or is replaced by an empty string when nulls are suppressed.
  /// </summary>
  private static string FormatListItem(
    Twig<T> twig,
    int index,
    int indexLength,
    TwigFormatting formatting,
    Func<Pear<T>, string> formatDelegate)
  {
    var leadingSpaces = new string(' ', formatting.LeadingSpaces);

    var indexString = string.Empty;
    if (formatting.IncludeIndices)
    {
      indexString = string.Format(formatting.IndexFormat, index);
      indexString = indexString.PadLeft(indexLength);
    }

    string value;
    var metaString = string.Empty;

    var pear = twig[index];
    if (pear is null)
    {
      if (!formatting.IncludeNullItems)
        return string.Empty;  // Null item suppression.

      value = string.Format(formatting.NullFormat,
        Types.Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
    }
    else
    {
      value = formatDelegate(pear);

      // Metadata is only formatted when the line so far is still below the width, because it would
      // be truncated away anyway.
      if (leadingSpaces.Length + indexString.Length + value.Length < formatting.MaximumWidth)
      {
        // No need to format metadata when we're already beyond the maximum width.
        if (formatting.IncludeMetaData && !pear.Meta.IsNullOrEmpty())
          metaString = pear.Meta.ToString(formatting.MetaFormat);
      }
    }

    var description = leadingSpaces + indexString + value + metaString;
    if (description.Length > formatting.MaximumWidth)
      description = description.Substring(0, formatting.MaximumWidth - 1) + "…";

    return description;
  }
  #endregion

  #region size manipulation
  /// <summary>
  /// Reduces the twig to targetCount leaves using the given method. Counts at or below the target
  /// and all-null twigs return early. Large targets, above 16 and above a quarter of LeafCount, get
  /// a lazy ShrunkTwig view; smaller ones shrink the arrays immediately. Example: 100 leaves with
  /// target 30 gives a view, and target 20 builds arrays.
  /// </summary>
  public Twig<T> Shrink(int targetCount, ShrinkMethod method)
  {
    if (targetCount < 0)
      throw new ArgumentException("Shrink target count may not be negative.");

    if (LeafCount <= targetCount)
      return this;  // No change.

    if (NullCount == LeafCount)
      return new TwigAllNulls(targetCount);

    if (targetCount > LeafCount / 4 && targetCount > 16)  // Arbitrary numbers.
      return new ShrunkTwig(this, targetCount, method);

    var items = ToItemArrayInternal();
    if (items is null)
      items = ToItemArray(ToArrayMethod.Always);

    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    items = items.ShrinkArray(targetCount, method);
    metas = metas?.ShrinkArray(targetCount, method);
    nulls = nulls?.ShrinkArray(targetCount, method);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.Shrink(int targetCount, ShrinkMethod method) => Shrink(targetCount, method);

  /// <summary>
  /// Grows the twig to targetCount leaves by expanding each stored array with the method. Unlike
  /// Shrink, it always builds arrays and never returns an ExpandedTwig view.
  /// </summary>
  public Twig<T> Expand(int targetCount, ExpandMethod method)
  {
    if (targetCount < 0)
      throw new ArgumentException("Expansion target count may not be negative.");

    if (LeafCount >= targetCount)
      return this;  // No change.

    if (NullCount == LeafCount)
      return new TwigAllNulls(targetCount);

    var items = ToItemArrayInternal();
    if (items is null)
      items = ToItemArray(ToArrayMethod.Always);

    var metas = ToMetaArrayInternal();
    var nulls = ToNullArrayInternal();

    items = items.ExpandArray(targetCount, method);
    metas = metas?.ExpandArray(targetCount, method);
    nulls = nulls?.ExpandArray(targetCount, method);

    return Garden.TwigUnsafeInternal(items, metas, nulls);
  }

  ITwig ITwig.Expand(int targetCount, ExpandMethod method) => Expand(targetCount, method);
  #endregion

  #region nested types
  // Reasonable shrink/expand twigs, that may be used as wrappers. The item, meta etc
  // of the underlying twig are read on demand; so expanding or shrinking a twig
  // five times and then indexing in 100 times, will read into the shrunk twig only 
  // 100 times, never the full blown out twig. This doesn't help in the case where
  // underlying twigs require a full output array.
  internal sealed class ShrunkTwig : Twig<T>
  {
    /// <summary>
    /// Requires a strictly longer source. Counts are fixed at construction: an all-null or
    /// null-free source gives them directly, and otherwise NullAt is read through the index mapping
    /// for each kept leaf. If every source item has metadata, every kept item does too, so
    /// MetaCount can equal ItemCount without a scan.
    /// </summary>
    public ShrunkTwig(Twig<T> twig, int resizedCount, ShrinkMethod method)
    {
      if (resizedCount >= twig.LeafCount)
        throw new InvalidOperationException("A ShrunkTwig may only be constructed from a longer twig.");

      Underlying = twig;
      Method = method;

      LeafCount = resizedCount;
      ItemCount = 0;
      NullCount = 0;
      MetaCount = 0;

      if (twig.NullCount == twig.LeafCount)
      {
        NullCount = LeafCount;
      }
      else if (twig.NullCount == 0)
      {
        ItemCount = LeafCount;
      }
      else
      {
        for (int i = 0; i < resizedCount; i++)
        {
          if (twig.NullAt(Index(i)))
            ++NullCount;
          else ++ItemCount;
        }
      }

      if (twig.MetaCount > 0)
      {
        if (twig.MetaCount == twig.ItemCount)
        {
          MetaCount = ItemCount;
        }
        else
        {
          for (int i = 0; i < resizedCount; i++)
          {
            if (twig.MetaAt(Index(i)) is not null)
              ++MetaCount;
          }
        }
      }
    }

    private Twig<T> Underlying { get; }
    private ShrinkMethod Method { get; }

    /// <summary>
    /// Translates a view index into the underlying index using ArrayEx.Map with the shrink method
    /// and both lengths; every accessor below goes through it.
    /// </summary>
    private int Index(int index) => Extensions.ArrayEx.Map(Method, Underlying.LeafCount, LeafCount, index);

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount { get; }

    private MetaData _commonMeta;
    /// <summary>
    /// Computed on first use and cached, under a lock on the underlying twig. Returns null when no
    /// kept leaf has metadata, which also means a null result from FindCommonData is recomputed on
    /// each call.
    /// </summary>
    public sealed override MetaData CommonMetaData
    {
      get
      {
        if (MetaCount == 0)
          return null;

        if (_commonMeta is null)
        {
          lock (Underlying)
          {
            _commonMeta = Meta.MetaData.FindCommonData(NonNullMetas());
          }
        }
        return _commonMeta;
      }
    }

    /// <summary>
    /// The underlying twig returns itself when nothing changed, so comparing references tells
    /// whether a new view is needed.
    /// </summary>
    public sealed override Twig<T> ClearMetaData()
    {
      var copy = Underlying.ClearMetaData();
      if (copy == Underlying)
        return this;

      return new ShrunkTwig(copy, LeafCount, Method);
    }

    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      var copy = Underlying.RemoveMetaData(names);
      if (copy == Underlying)
        return this;

      return new ShrunkTwig(copy, LeafCount, Method);
    }
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    /// <summary>
    /// Casting the underlying twig and rewrapping it keeps the same size and shrink method.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>() => new Twig<TQ>.ShrunkTwig(Underlying.Cast<TQ>(), LeafCount, Method);
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Underlying[Index(index)];
    public sealed override T ItemAt(int index) => Underlying.ItemAt(Index(index));
    public sealed override MetaData MetaAt(int index) => Underlying.MetaAt(Index(index));
    public sealed override Type TypeAt(int index) => Underlying.TypeAt(Index(index));
    public sealed override bool NullAt(int index) => Underlying.NullAt(Index(index));
    #endregion

    #region conversions
    /// <summary>
    /// Shrinks the underlying twig's stored array on every call, producing a new array each time,
    /// or returns null when the underlying twig stores none.
    /// </summary>
    protected sealed override T[] ToItemArrayInternal()
    {
      var array = Underlying.ToItemArrayInternal();
      if (array is null)
        return null;

      return array.ShrinkArray(LeafCount, Method);
    }

    protected sealed override MetaData[] ToMetaArrayInternal()
    {
      var array = Underlying.ToMetaArrayInternal();
      if (array is null)
        return null;

      return array.ShrinkArray(LeafCount, Method);
    }

    protected sealed override bool[] ToNullArrayInternal()
    {
      var array = Underlying.ToNullArrayInternal();
      if (array is null)
        return null;

      return array.ShrinkArray(LeafCount, Method);
    }

    /// <summary>
    /// Reads each leaf through the index mapping. Null leaves only set the mask entry, leaving
    /// items and metas untouched at that slot.
    /// </summary>
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      for (var i = 0; i < LeafCount; i++)
      {
        var j = Index(i);

        if (Underlying.NullAt(j))
        {
          if (nulls is not null)
            nulls[offset + i] = true;
        }
        else
        {
          items[offset + i] = Underlying.ItemAt(j);
          if (metas is not null)
            metas[offset + i] = Underlying.MetaAt(j);
        }
      }
    }
    #endregion

    /// <summary>
    /// Supplies the non-null metadata of the kept leaves to FindCommonData.
    /// </summary>
    private IEnumerable<MetaData> NonNullMetas()
    {
      for (var i = 0; i < LeafCount; i++)
      {
        var meta = MetaAt(i);
        if (meta is not null)
          yield return meta;
      }
    }
  }

  // Reasonable shrink/expand twigs, that may be used as wrappers. The item, meta etc
  // of the underlying twig are read on demand; so expanding or shrinking a twig
  // five times and then indexing in 100 times, will read into the expanded twig only 
  // 100 times, never the full blown out twig. This doesn't help in the case where
  // underlying twigs require a full output array.
  internal sealed class ExpandedTwig : Twig<T>
  {
    /// <summary>
    /// Requires a strictly shorter source. Counts are derived as in ShrunkTwig, by reading the
    /// source through the expansion index mapping.
    /// </summary>
    public ExpandedTwig(Twig<T> twig, int resizedCount, ExpandMethod method)
    {
      if (resizedCount <= twig.LeafCount)
        throw new InvalidOperationException("A ExpandedTwig may only be constructed from a shorter twig.");

      Underlying = twig;
      Method = method;

      LeafCount = resizedCount;
      ItemCount = 0;
      NullCount = 0;
      MetaCount = 0;

      if (twig.NullCount == twig.LeafCount)
      {
        NullCount = LeafCount;
      }
      else if (twig.NullCount == 0)
      {
        ItemCount = LeafCount;
      }
      else
      {
        for (int i = 0; i < resizedCount; i++)
        {
          if (twig.NullAt(Index(i)))
            ++NullCount;
          else ++ItemCount;
        }
      }

      if (twig.MetaCount > 0)
      {
        if (twig.MetaCount == twig.ItemCount)
        {
          MetaCount = ItemCount;
        }
        else
        {
          for (int i = 0; i < resizedCount; i++)
          {
            if (twig.MetaAt(Index(i)) is not null)
              ++MetaCount;
          }
        }
      }
    }

    private Twig<T> Underlying { get; }
    private ExpandMethod Method { get; }

    /// <summary>
    /// Maps each view index back to an index of the shorter underlying twig using the expand
    /// method.
    /// </summary>
    private int Index(int index) => Extensions.ArrayEx.Map(Method, Underlying.LeafCount, LeafCount, index);

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount { get; }
    /// <summary>
    /// Delegates directly to the underlying twig instead of scanning the expanded leaves.
    /// </summary>
    public sealed override MetaData CommonMetaData => Underlying.CommonMetaData;

    public sealed override Twig<T> ClearMetaData()
    {
      var copy = Underlying.ClearMetaData();
      if (copy == Underlying)
        return this;

      return new ExpandedTwig(copy, LeafCount, Method);
    }

    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      var copy = Underlying.RemoveMetaData(names);
      if (copy == Underlying)
        return this;

      return new ExpandedTwig(copy, LeafCount, Method);
    }
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    public sealed override Twig<TQ> Cast<TQ>() => new Twig<TQ>.ExpandedTwig(Underlying.Cast<TQ>(), LeafCount, Method);
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Underlying[Index(index)];
    public sealed override T ItemAt(int index) => Underlying.ItemAt(Index(index));
    public sealed override MetaData MetaAt(int index) => Underlying.MetaAt(Index(index));
    public sealed override Type TypeAt(int index) => Underlying.TypeAt(Index(index));
    public sealed override bool NullAt(int index) => Underlying.NullAt(Index(index));
    #endregion

    #region conversions
    /// <summary>
    /// Expands the underlying twig's stored array on every call, or returns null when the
    /// underlying twig stores none.
    /// </summary>
    protected sealed override T[] ToItemArrayInternal()
    {
      var array = Underlying.ToItemArrayInternal();
      if (array is null)
        return null;

      return array.ExpandArray(LeafCount, Method);
    }

    protected sealed override MetaData[] ToMetaArrayInternal()
    {
      var array = Underlying.ToMetaArrayInternal();
      if (array is null)
        return null;

      return array.ExpandArray(LeafCount, Method);
    }

    protected sealed override bool[] ToNullArrayInternal()
    {
      var array = Underlying.ToNullArrayInternal();
      if (array is null)
        return null;

      return array.ExpandArray(LeafCount, Method);
    }

    /// <summary>
    /// Same per-leaf copy as ShrunkTwig, but through the expansion mapping.
    /// </summary>
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      for (var i = 0; i < LeafCount; i++)
      {
        var j = Index(i);

        if (Underlying.NullAt(j))
        {
          if (nulls is not null)
            nulls[offset + i] = true;
        }
        else
        {
          items[offset + i] = Underlying.ItemAt(j);
          if (metas is not null)
            metas[offset + i] = Underlying.MetaAt(j);
        }
      }
    }
    #endregion
  }

  /// <summary>
  /// Zero-leaf storage: every accessor throws, every internal array is null and nothing is copied.
  /// </summary>
  internal sealed class TwigEmpty : Twig<T>
  {
    #region structure
    public sealed override int LeafCount => 0;
    public sealed override int NullCount => 0;
    public sealed override int ItemCount => 0;
    public sealed override int MetaCount => 0;
    public sealed override MetaData CommonMetaData => null;

    public sealed override Twig<T> ClearMetaData() => this;
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names) => this;
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    /// <summary>
    /// Each cast produces a new empty twig of the target type.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>() => new Twig<TQ>.TwigEmpty();
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => throw new IndexOutOfRangeException();
    public sealed override T ItemAt(int index) => throw new IndexOutOfRangeException();
    public sealed override MetaData MetaAt(int index) => throw new IndexOutOfRangeException();
    public sealed override Type TypeAt(int index) => throw new IndexOutOfRangeException();
    public sealed override bool NullAt(int index) => throw new IndexOutOfRangeException();
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => null;
    protected sealed override MetaData[] ToMetaArrayInternal() => null;

    protected sealed override bool[] ToNullArrayInternal() => null;
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset) { }
    #endregion
  }

  /// <summary>
  /// Stores only the leaf count. Accessors validate the index and report null, default or true, and
  /// a negative count is rejected.
  /// </summary>
  internal sealed class TwigAllNulls : Twig<T>
  {
    public TwigAllNulls(int count)
    {
      if (count < 0)
        throw new ArgumentException("Count may not be negative.");

      LeafCount = count;
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount => LeafCount;
    public sealed override int ItemCount => 0;
    public sealed override int MetaCount => 0;
    public sealed override MetaData CommonMetaData => null;

    public sealed override Twig<T> ClearMetaData() => this;
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names) => this;
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    public sealed override Twig<TQ> Cast<TQ>() => new Twig<TQ>.TwigAllNulls(LeafCount);
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] { get { ValidateIndex(index); return null; } }
    public sealed override T ItemAt(int index) { ValidateIndex(index); return default; }
    public sealed override MetaData MetaAt(int index) { ValidateIndex(index); return null; }
    public sealed override Type TypeAt(int index) { ValidateIndex(index); return null; }
    public sealed override bool NullAt(int index) { ValidateIndex(index); return true; }
    #endregion
      
    #region conversions
    protected sealed override T[] ToItemArrayInternal() => null;
    protected sealed override MetaData[] ToMetaArrayInternal() => null;

    protected sealed override bool[] ToNullArrayInternal() => null;
    /// <summary>
    /// Only the mask is written; items and metas are left at whatever the caller put there.
    /// </summary>
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      if (nulls is not null)
      {
        for (var i = 0; i < LeafCount; i++)
          nulls[offset + i] = true;
      }
    }
    #endregion
  }

  /// <summary>
  /// Items without nulls or metadata. The given array is kept by reference, not copied. The indexer
  /// and ItemAt rely on the array's own bounds check instead of ValidateIndex.
  /// </summary>
  internal sealed class TwigNoNulls : Twig<T>
  {
    private readonly T[] _items;

    public TwigNoNulls(T[] items)
    {
      _items = items;
      LeafCount = items.Length;
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount => 0;
    public sealed override int ItemCount => LeafCount;
    public sealed override int MetaCount => 0;

    public sealed override MetaData CommonMetaData => null;

    public sealed override Twig<T> ClearMetaData() => this;
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names) => this;
    #endregion

    #region casting
    /// <summary>
    /// Scanned from the items on every read.
    /// </summary>
    public sealed override Type TightConstraint => _items.MostDerivedTypeConstraint();

    /// <summary>
    /// Builds a new array by casting each item through object; an incompatible TQ throws
    /// InvalidCastException.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>() =>
      new Twig<TQ>.TwigNoNulls(_items.Convert(k => (TQ)(object)k));
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Pear<T>.Create(_items[index]);
    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) { ValidateIndex(index); return null; }
    public sealed override Type TypeAt(int index) => _items[index].GetType();
    public sealed override bool NullAt(int index) { ValidateIndex(index); return false; }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => _items;
    protected sealed override MetaData[] ToMetaArrayInternal() => null;

    protected sealed override bool[] ToNullArrayInternal() => null;
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
    }
    #endregion
  }

  /// <summary>
  /// Items without nulls, with a parallel metadata array of the same length. MetaCount is counted
  /// once, at construction.
  /// </summary>
  internal sealed class TwigNoNullsWithMeta : Twig<T>
  {
    private readonly T[] _items;
    private readonly MetaData[] _metas;

    public TwigNoNullsWithMeta(T[] items, MetaData[] metas)
    {
      _items = items;
      _metas = metas;
      LeafCount = items.Length;
      MetaCount = Extensions.ArrayEx.MetaDataCount(metas);
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount => 0;
    public sealed override int ItemCount => LeafCount;
    public sealed override int MetaCount { get; }

    private MetaData _commonMeta = null;
    public sealed override MetaData CommonMetaData
    {
      get
      {
        if (_commonMeta is null)
        {
          lock (_items)
          {
            // MetaData.Empty replaces a null result, so the cache check does not recompute
            // FindCommonData on later calls.
            _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;
          }
        }

        return _commonMeta;
      }
    }

    public sealed override Twig<T> ClearMetaData()
    {
      return new Twig<T>.TwigNoNulls(_items);
    }

    /// <summary>
    /// A reference-equal result means no names were removed. A null result means no metadata is
    /// left, so the storage drops to TwigNoNulls.
    /// </summary>
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      var metas = _metas.Remove(names);
      if (metas == _metas)
        return this;
      
      if (metas is null)
        return new Twig<T>.TwigNoNulls(_items);
      
      return new Twig<T>.TwigNoNullsWithMeta(_items, metas);
    }
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Pear<T>.Create(_items[index], _metas[index]);
    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) => _metas[index];
    public sealed override Type TypeAt(int index) => _items[index].GetType();
    public sealed override bool NullAt(int index) { ValidateIndex(index); return false; }
    #endregion

    #region casting
    public sealed override Type TightConstraint => _items.MostDerivedTypeConstraint();

    public sealed override Twig<TQ> Cast<TQ>()
    {
      // Keeps the same metadata array and casts each item through object.
      return new Twig<TQ>.TwigNoNullsWithMeta(_items.Convert(k => (TQ)(object)k), _metas);
    }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => _items;
    protected sealed override MetaData[] ToMetaArrayInternal() => _metas;

    protected sealed override bool[] ToNullArrayInternal() => null;

    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
      if (metas is not null)
        Array.Copy(_metas, 0, metas, offset, _metas.Length);
    }
    #endregion
  }

  /// <summary>
  /// Items whose null entries are the null leaves, with no metadata. nullCount is trusted as given
  /// and never recounted.
  /// </summary>
  internal sealed class TwigNullableTypes : Twig<T>
  {
    private readonly T[] _items;

    public TwigNullableTypes(T[] items, int nullCount)
    {
      _items = items;
      LeafCount = items.Length;
      NullCount = nullCount;
      ItemCount = LeafCount - NullCount;
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount => 0;
    public sealed override MetaData CommonMetaData => null;

    public sealed override Twig<T> ClearMetaData() => this;
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names) => this;
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Pear<T>.Create(_items[index]);
    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) { ValidateIndex(index); return null; }
    public sealed override Type TypeAt(int index) => _items[index]?.GetType();
    public sealed override bool NullAt(int index) => _items[index] == null;
    #endregion

    #region casting
    public sealed override Type TightConstraint => _items.MostDerivedTypeConstraint();

    /// <summary>
    /// The rebuilt array goes through TwigUnsafeInternal, so the storage for TQ is chosen again
    /// instead of assuming this subclass fits.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>()
    {
      // Since this is a Twig of reference type (nullable to reference check above),
      // we rebuild the array and allow it to be null regardless of the target type.

      var items = new TQ[_items.Length];
      for (var i = 0; i < _items.Length; i++)
        items[i] = (TQ)(object)_items[i];

      return Garden.TwigUnsafeInternal(items, null, null);
    }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => _items;
    protected sealed override MetaData[] ToMetaArrayInternal() => null;

    protected sealed override bool[] ToNullArrayInternal() => null;
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
    }
    #endregion
  }

  /// <summary>
  /// Same as TwigNullableTypes, plus a parallel metadata array whose non-null entries are counted
  /// at construction.
  /// </summary>
  internal sealed class TwigNullableTypesWithMeta : Twig<T>
  {
    private readonly T[] _items;
    private readonly MetaData[] _metas;

    public TwigNullableTypesWithMeta(T[] items, MetaData[] metas, int nullCount)
    {
      _items = items;
      _metas = metas;
      LeafCount = items.Length;
      NullCount = nullCount;
      ItemCount = LeafCount - NullCount;
      MetaCount = Extensions.ArrayEx.MetaDataCount(metas);
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount { get; }

    private MetaData _commonMeta = null;
    public sealed override MetaData CommonMetaData
    {
      get
      {
        if (_commonMeta is null)
        {
          lock (_items)
          {
            _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;
          }
        }

        return _commonMeta;
      }
    }

    public sealed override Twig<T> ClearMetaData()
    {
      return new Twig<T>.TwigNullableTypes(_items, NullCount);
    }

    /// <summary>
    /// Reference equality means unchanged, and null means no metadata remains, which falls back to
    /// TwigNullableTypes.
    /// </summary>
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      var metas = _metas.Remove(names);
      if (metas == _metas)
        return this;

      if (metas is null)
        return new Twig<T>.TwigNullableTypes(_items, NullCount);

      return new Twig<T>.TwigNullableTypesWithMeta(_items, metas, NullCount);
    }
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index] => Pear<T>.Create(_items[index], _metas[index]);
    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) => _metas[index];
    public sealed override Type TypeAt(int index) => _items[index]?.GetType();
    public sealed override bool NullAt(int index) => _items[index] == null;
    #endregion

    #region casting
    public sealed override Type TightConstraint => _items.MostDerivedTypeConstraint();

    /// <summary>
    /// Casts items through object and keeps the metadata array, letting TwigUnsafeInternal choose
    /// the resulting storage.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>()
    {
      // Since this is a Twig of reference type (nullable to reference check above),
      // we rebuild the array and allow it to be null regardless of the target type.

      var items = new TQ[_items.Length];
      for (var i = 0; i < _items.Length; i++)
        items[i] = (TQ)(object)_items[i];

      return Garden.TwigUnsafeInternal(items, _metas, null);
    }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => _items;
    protected sealed override MetaData[] ToMetaArrayInternal() => _metas;

    protected sealed override bool[] ToNullArrayInternal() => null;
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
      if (metas is not null)
        Array.Copy(_metas, 0, metas, offset, _metas.Length);
    }
    #endregion
  }

  /// <summary>
  /// One leaf, which may be a null pear. Every internal array getter builds a new one-element array
  /// on each call.
  /// </summary>
  internal sealed class TwigSingleValue : Twig<T>
  {
    private readonly Pear<T> _pear;

    public TwigSingleValue(Pear<T> pear)
    {
      _pear = pear;
    }

    #region structure
    public sealed override int LeafCount => 1;
    public sealed override int NullCount => _pear is null ? 1 : 0;
    public sealed override int ItemCount => _pear is not null ? 1 : 0;
    public sealed override int MetaCount => _pear.HasMeta() ? 1 : 0;
    public sealed override MetaData CommonMetaData => _pear.TryMeta();

    /// <summary>
    /// Returns itself when there is no metadata to clear; otherwise it wraps the pear again without
    /// metadata.
    /// </summary>
    public sealed override Twig<T> ClearMetaData()
    {
      if (CommonMetaData.IsNullOrEmpty())
        return this;

      return new Twig<T>.TwigSingleValue(_pear.WithMeta(null));
    }

    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      // A new twig is created only when Remove left no metadata or changed the entry count;
      // otherwise this instance is kept.
      if (_pear.HasMeta())
      {
        var meta = _pear.Meta.Remove(names);
        if (meta is null || meta.Count != _pear.Meta.Count)
          return new Twig<T>.TwigSingleValue(_pear.WithMeta(meta));
      }
      return this;
    }
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index]
    {
      get
      {
        ValidateIndex(index);
        return _pear;
      }
    }

    public sealed override T ItemAt(int index)
    {
      ValidateIndex(index);
      return _pear is null ? default : _pear.Item;
    }

    public sealed override MetaData MetaAt(int index)
    {
      ValidateIndex(index);
      return _pear.TryMeta();
    }

    public sealed override Type TypeAt(int index)
    {
      ValidateIndex(index);
      return _pear?.Type;
    }

    public sealed override bool NullAt(int index)
    {
      ValidateIndex(index);
      return _pear is null;
    }
    #endregion

    #region casting
    /// <summary>
    /// A null pear has no runtime type, so the declared constraint is used.
    /// </summary>
    public sealed override Type TightConstraint => _pear is null ? Constraint : _pear.Type;

    /// <summary>
    /// A null single leaf becomes a one-leaf all-null twig; otherwise the item is cast through
    /// object and keeps its metadata.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>()
    {
      if (_pear is null)
        return new Twig<TQ>.TwigAllNulls(1);

      return new Twig<TQ>.TwigSingleValue(Pear<TQ>.Create((TQ)(object)_pear.Item, _pear.Meta));
    }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal()
    {
      if (_pear is null)
        return new T[] { default };

      return new[] { _pear.Item };
    }

    protected sealed override MetaData[] ToMetaArrayInternal()
    {
      if (_pear is null)
        return new MetaData[] { null };

      return new[] { _pear.Meta };
    }

    protected sealed override bool[] ToNullArrayInternal()
    {
      if (_pear is null)
        return new[] { true };

      return new[] { false };
    }

    /// <summary>
    /// The metas slot is written only when the pear actually has metadata.
    /// </summary>
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      if (_pear is null)
      {
        if (nulls is not null)
          nulls[offset] = true;
      }
      else
      {
        items[offset] = _pear.Item;
        if (metas is not null)
        {
          if (_pear.HasMeta())
            metas[offset] = _pear.Meta;
        }
      }
    }
    #endregion
  }

  /// <summary>
  /// Value-flavoured items with a separate bool mask; masked leaves hold placeholder items.
  /// TightConstraint is just the constraint, with no scan.
  /// </summary>
  internal sealed class TwigValueTypes : Twig<T>
  {
    private readonly T[] _items;
    private readonly bool[] _nulls;

    public TwigValueTypes(T[] items, bool[] nulls, int nullCount)
    {
      _items = items;
      _nulls = nulls;
      LeafCount = items.Length;
      NullCount = nullCount;
      ItemCount = LeafCount - NullCount;
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount => 0;
    public sealed override MetaData CommonMetaData => null;

    public sealed override Twig<T> ClearMetaData() => this;
    public sealed override Twig<T> RemoveMetaData(params MetaName[] names) => this;
    #endregion

    #region indexing and queries
    /// <summary>
    /// A masked index returns a null pear. The array access itself rejects an out-of-range index.
    /// </summary>
    public sealed override Pear<T> this[int index]
    {
      get
      {
        if (_nulls[index])
          return null;

        return Pear<T>.Create(_items[index]);
      }
    }

    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) { ValidateIndex(index); return null; }
    public sealed override Type TypeAt(int index) => _nulls[index] ? null : _items[index].GetType();
    public sealed override bool NullAt(int index) => _nulls[index];
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    /// <summary>
    /// Writes default for masked leaves and casts the rest through object. The mask array is passed
    /// on unchanged, so the null leaves stay where they are.
    /// </summary>
    public sealed override Twig<TQ> Cast<TQ>()
    {
      var items = new TQ[_items.Length];
      for (var i = 0; i < _items.Length; i++)
      {
        if (_nulls[i])
          items[i] = default;  // We must replicate nulls here.
        else
          items[i] = (TQ)(object)_items[i];
      }

      return Garden.TwigUnsafeInternal(items, null, _nulls);
    }
    #endregion

    #region conversions
    protected sealed override MetaData[] ToMetaArrayInternal() => null;

    protected sealed override bool[] ToNullArrayInternal() => _nulls;

    protected sealed override T[] ToItemArrayInternal() => _items;

    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
      if (nulls is not null)
        Array.Copy(_nulls, 0, nulls, offset, _nulls.Length);
    }
    #endregion
  }

  /// <summary>
  /// Three parallel arrays: items, metadata and null mask, all of the same length, with MetaCount
  /// counted at construction.
  /// </summary>
  internal sealed class TwigValueTypesWithMeta : Twig<T>
  {
    private readonly T[] _items;
    private readonly MetaData[] _metas;
    private readonly bool[] _nulls;

    public TwigValueTypesWithMeta(T[] items, MetaData[] metas, bool[] nulls, int nullCount)
    {
      _items = items;
      _metas = metas;
      _nulls = nulls;
      LeafCount = items.Length;
      NullCount = nullCount;
      ItemCount = LeafCount - NullCount;
      MetaCount = Extensions.ArrayEx.MetaDataCount(metas);
    }

    #region structure
    public sealed override int LeafCount { get; }
    public sealed override int NullCount { get; }
    public sealed override int ItemCount { get; }
    public sealed override int MetaCount { get; }

    private MetaData _commonMeta = null;
    public sealed override MetaData CommonMetaData
    {
      get
      {
        if (_commonMeta is null)
        {
          lock (_items)
          {
            _commonMeta = MetaData.FindCommonData(_metas) ?? MetaData.Empty;
          }
        }

        return _commonMeta;
      }
    }

    /// <summary>
    /// Dropping metadata keeps the same item and mask arrays in a TwigValueTypes.
    /// </summary>
    public sealed override Twig<T> ClearMetaData()
    {
      return new Twig<T>.TwigValueTypes(_items, _nulls, NullCount);
    }

    public sealed override Twig<T> RemoveMetaData(params MetaName[] names)
    {
      var metas = _metas.Remove(names);
      if (metas == _metas)
        return this;

      if (metas is null)
        return new Twig<T>.TwigValueTypes(_items, _nulls, NullCount);

      return new Twig<T>.TwigValueTypesWithMeta(_items, metas, _nulls, NullCount);
    }
    #endregion

    #region indexing and queries
    public sealed override Pear<T> this[int index]
    {
      get
      {
        if (_nulls[index])
          return null;

        return Pear<T>.Create(_items[index], _metas[index]);
      }
    }

    public sealed override T ItemAt(int index) => _items[index];
    public sealed override MetaData MetaAt(int index) => _metas[index];
    public sealed override Type TypeAt(int index) => _nulls[index] ? null : _items[index].GetType();
    public sealed override bool NullAt(int index) => _nulls[index];
    #endregion

    #region casting
    public sealed override Type TightConstraint => Constraint;

    public sealed override Twig<TQ> Cast<TQ>()
    {
      var items = new TQ[_items.Length];
      for (var i = 0; i < _items.Length; i++)
      {
        if (_nulls[i])
          items[i] = default;  // We must replicate nulls here.
        else
          items[i] = (TQ)(object)_items[i];
      }

      // Passes both the metadata and the mask on unchanged, so the new items stay aligned with
      // them.
      return Garden.TwigUnsafeInternal(items, _metas, _nulls);
    }
    #endregion

    #region conversions
    protected sealed override T[] ToItemArrayInternal() => _items;
    protected sealed override MetaData[] ToMetaArrayInternal() => _metas;
    protected sealed override bool[] ToNullArrayInternal() => _nulls;

    /// <summary>
    /// Copies each stored array that the caller asked for into place at offset.
    /// </summary>
    internal override void CopyArraysTo(T[] items, MetaData[] metas, bool[] nulls, int offset)
    {
      Array.Copy(_items, 0, items, offset, _items.Length);
      if (metas is not null)
        Array.Copy(_metas, 0, metas, offset, _metas.Length);
      if (nulls is not null)
        Array.Copy(_nulls, 0, nulls, offset, _nulls.Length);
    }
    #endregion
  }
  #endregion
}
