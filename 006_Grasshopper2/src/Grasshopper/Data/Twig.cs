using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Maths;
using Grasshopper.Parallel;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;

namespace Grasshopper.Data
{
  /// <summary>
  /// <para>Twigs provide common behaviour to arrays of pears. It is neccessary to sub-class twigs in order
  /// to provide parallel twigs of array types in System.Graphics. Twigs can be used to elegantly and efficiently
  /// store and manipulate common data.</para>
  /// <para>Twigs can be immutable, created around a simple value, or project the data held inside another twig.</para>
  /// <para>Twigs should be very efficient at storing similar types of data, for example multiple null objects, or
  /// source data without metadata. The performance characteristics of twigs should be better than naïïve arrays
  /// and similar to other functional data structures such as immutable arrays.</para>
  /// </summary>
  public abstract partial class Twig<T> : ITwig
  {
    #region Special values

    /// <summary>
    /// Computed once per closed generic type, so every twig of the same T shares one flavour value.
    /// </summary>
    internal static readonly TypeFlavour StaticFlavour = TypeUtility.DetermineFlavour<T>();

    public abstract Type TightConstraint { get; }
    public abstract Twig<TQ> Cast<TQ>();

    #endregion

    /// <summary>
    /// Private constructor: only the nested layout classes can derive from Twig&lt;T&gt;, which
    /// keeps the set of storage shapes closed.
    /// </summary>
    private Twig()
    {
    }

    #region Fields and properties

    internal static Twig<T> Empty
    {
      // A fresh TwigEmpty on every access, so reference comparison against Empty is never
      // meaningful.
      get { return new TwigEmpty(); }
    }

    /// <summary>
    /// Gets the type of data that this twig operates on
    /// </summary>
    public TypeFlavour Flavour
    {
      get { return StaticFlavour; }
    }

    /// <summary>
    /// Gets the constant type constraint on this twig.
    /// </summary>
    public Type Constraint
    {
      get { return typeof(T); }
    }

    public ITwig Cast(Type type)
    {
      // Same constraint returns this instance unchanged; otherwise the generic Cast<TQ> is found
      // by name and invoked through reflection.
      if (Constraint == type) return this;

      return (ITwig)GetType().GetMethod("Cast", new Type[] { })
        .MakeGenericMethod(new[] { type })
        .Invoke(this, new object[] { });
    }
    
    public string TypeName() { return TypeName(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper); }
    public string TypeName(Prose.GrammarNumber number, Prose.GrammarArticle article, Prose.GrammarCasing casing)
    {
      return Naming.Format(typeof(T), number, article, casing);
    }

    /// <summary>
    /// Gets the number of items in the twig.
    /// </summary>
    public abstract int LeafCount { get; }

    /// <summary>
    /// Gets the number of null values in the twig.
    /// </summary>
    public abstract int NullCount { get; }

    /// <summary>
    /// Gets the number of value items in the twig.
    /// </summary>
    public abstract int ItemCount { get; }

    /// <summary>
    /// Gets the number of meta data items in the twig.
    /// </summary>
    public abstract int MetaCount { get; }
    public abstract MetaData CommonMetaData { get; }

    #endregion

    #region Indexers

    public abstract Pear<T> this[int index] { get; }
    public abstract T ItemAt(int index);
    public abstract MetaData MetaAt(int index);
    public abstract Type TypeAt(int index);
    public abstract Boolean NullAt(int index);

    IPear ITwig.this[int index] { get { return (IPear)this[index]; } }
    object ITwig.ItemAt(int index) { return ItemAt(index); }

    #endregion

    public abstract Twig<T> RemoveMetaData(MetaName name);

    ITwig ITwig.ClearMetaData() { return ClearMetaData(); }
    ITwig ITwig.RemoveMetaData(MetaName name) { return RemoveMetaData(name); }
    ITwig ITwig.MergeMetaData(ITwig sourceTwig, MergeBehaviour mergeBehaviour) { return MergeMetaData(sourceTwig, mergeBehaviour); }
    ITwig ITwig.MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour) { return MergeMetaData(metaData, mergeBehaviour); }

    #region To array

    protected abstract MetaData[] ToMetaArrayInternal();

    protected abstract Boolean[] ToNullArrayInternal();

    protected abstract T[] ToItemArrayInternal();

    /// <summary>
    /// With zero leaves, IfExists yields null and any other method yields a zero-length array.
    /// </summary>
    public MetaData[] ToMetaArray(ToArrayMethod method)
    {
      if (LeafCount == 0)
        return (method == ToArrayMethod.IfExists) ? null : new MetaData[0];

      // Internal storage arrays are shared by the layouts, so a copy is handed out to keep callers
      // from mutating this twig.
      var array = ToMetaArrayInternal();
      if (array != null)
        return array.Duplicate();

      // Layouts without a stored meta array only get one synthesised when Always is requested;
      // otherwise null is returned.
      if (method == ToArrayMethod.Always)
      {
        array = new MetaData[LeafCount];
        // When there is no meta data the freshly allocated array is already all nulls, so the
        // per-index walk is skipped.
        if (MetaCount > 0)
          for (int i = 0; i < LeafCount; i++)
            array[i] = MetaAt(i);
      }

      return array;
    }

    public Boolean[] ToNullArray(ToArrayMethod method)
    {
      if (LeafCount == 0)
        return (method == ToArrayMethod.IfExists) ? null : new Boolean[0];

      var array = ToNullArrayInternal();
      if (array != null)
        return array.Duplicate();

      if (method == ToArrayMethod.Always)
      {
        array = new Boolean[LeafCount];
        // A zero null count means the default all-false array is already correct.
        if (NullCount > 0)
          for (int i = 0; i < LeafCount; i++)
            array[i] = NullAt(i);
      }
        
      return array;
    }

    public T[] ToItemArray(ToArrayMethod method)
    {
      if (LeafCount == 0)
        return (method == ToArrayMethod.IfExists) ? null : new T[0];

      var array = ToItemArrayInternal();
      if (array != null)
        return array.Duplicate();

      if (method == ToArrayMethod.Always)
      {
        array = new T[LeafCount];
        // With no items every slot stays default(T), which matches an all-null twig.
        if (ItemCount > 0)
          for (int i = 0; i < LeafCount; i++)
            array[i] = ItemAt(i);
      }

      return array;
    }

    public Pear<T>[] ToPearArray(ToArrayMethod method)
    {
      if (LeafCount == 0)
        return (method == ToArrayMethod.IfExists) ? null : new Pear<T>[0];

      // Pears are always materialised one by one; there is no internal pear array to copy.
      var array = new Pear<T>[LeafCount];
      for (Int32 i = 0; i < LeafCount; i++)
        array[i] = this[i];

      return array;
    }
    IPear[] ITwig.ToPearArray(ToArrayMethod method)
    {
      var pears = ToPearArray(method);
      if (pears == null) return null;
      return pears.Convert(p => (IPear)p);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Valid range is 0 to LeafCount-1, for reading an existing leaf.
    /// </summary>
    protected void ValidateIndex(Int32 index)
    {
      if (index < 0 || index >= LeafCount) throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Allows index == LeafCount so that insertion at the end is accepted.
    /// </summary>
    protected void ValidateIndexPlusOne(Int32 index)
    {
      if (index < 0 || index > LeafCount) throw new IndexOutOfRangeException();
    }

    protected void ValidateIndex(Int32 index, Int32 length)
    {
      if (index < 0) throw new IndexOutOfRangeException();
      if (length < 0) throw new IndexOutOfRangeException();
      // Uses >=, so a range ending exactly at LeafCount is rejected here;
      // ValidateIndexPlusOne(index, length) accepts it.
      if (index + length >= LeafCount) throw new IndexOutOfRangeException();
    }

    protected void ValidateIndexPlusOne(Int32 index, Int32 length)
    {
      if (index < 0) throw new IndexOutOfRangeException();
      if (length < 0) throw new IndexOutOfRangeException();
      // Accepts index + length == LeafCount, e.g. index 2, length 3 on 5 leaves removes the last
      // three.
      if (index + length > LeafCount) throw new IndexOutOfRangeException();
    }

    public virtual Twig<T> ClearMetaData()
    {
      if (MetaCount == 0) return this;

      // A single-leaf twig is rebuilt directly from its pear rather than from arrays.
      if (LeafCount == 1)
      {
        if (this[0].Meta == null) return this;
        return new TwigSingleValue(this[0].WithMeta(null));
      }

      var items = ToItemArrayInternal();
      var nulls = ToNullArrayInternal();
      // Only layouts that expose an item array can be rebuilt here; the rebuilt twig keeps the
      // existing null array.
      if (items == null) throw new LoggedException("Twig.Map()", "ClearMetaData() cannot be called on a twig without an item array.");
      return Garden.TwigUnsafeInternal<T>(items, null, nulls);
    }

    /// <summary>
    /// Merges all meta data into new meta data contained in this twig. If this twig contains nulls, those 
    /// null values will be ignored. If this twig is empty, the input sourceTwig must also be empty.
    /// </summary>
    /// <param name="sourceTwig">Source twig containing meta data</param>
    /// <param name="mergeBehaviour">Merge behaviour to use</param>
    /// <returns></returns>
    public Twig<T> MergeMetaData(ITwig sourceTwig, MergeBehaviour mergeBehaviour)
    {
      // Handle trivial case
      if (sourceTwig.MetaCount == 0) return this;
      // An all-null twig has nowhere to attach meta data, so it is returned as is.
      if (LeafCount == NullCount) return this;

      // Meta data is matched index by index, so both twigs must have the same length.
      if (LeafCount != sourceTwig.LeafCount) throw new TwigMergeMetaDataException();

      // ToMetaArray returns a copy, so blanking entries below does not alter the source twig.
      var sourceMetaData = sourceTwig.ToMetaArray(ToArrayMethod.IfExists);
      if (sourceMetaData == null) return this;

      // Ensure that we're ignoring meta data colliding with null values
      if (NullCount > 0)
        for (int i = 0; i < LeafCount; i++)
          if (NullAt(i)) sourceMetaData[i] = null;

      // If every surviving entry is null, nothing would change and this instance is kept.
      if (sourceMetaData.IsNullOrOnlyHasNulls()) return this;

      // Ok now we MUST merge them all together
      MetaData[] metaData = ToMetaArrayInternal();
      if (metaData == null)
      {
        // Nothing to merge against, so the source array is adopted directly.
        metaData = sourceMetaData;
      }
      else
      {
        // Copied first because the internal array may be shared with this or other twigs.
        metaData = metaData.Duplicate();
        for (int i = 0; i < metaData.Length; i++)
        {
          var m0 = metaData[i];
          var m1 = sourceMetaData[i];

          // A null on either side takes the other side; only two non-null entries go through
          // Merge.
          if (m0 == null)
            metaData[i] = m1;
          else if (m1 != null)
            metaData[i] = m0.Merge(m1, mergeBehaviour);
        }
      }

      // The null array is only passed when there are nulls, letting the garden pick a layout
      // without one.
      if (NullCount == 0)
        return Garden.TwigUnsafeInternal<T>(ToItemArray(ToArrayMethod.Always), metaData, null);

      return Garden.TwigUnsafeInternal<T>(ToItemArray(ToArrayMethod.Always), metaData, ToNullArray(ToArrayMethod.Always));
    }

    /// <summary>
    /// Merges a single meta data object into the whole twig
    /// </summary>
    /// <param name="metaData">Meta data to merge</param>
    /// <param name="mergeBehaviour">Behaviour to use to merge meta data</param>
    /// <returns></returns>
    public virtual Twig<T> MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour)
    {
      // Null or empty meta data is a no-op and keeps this instance.
      if (metaData.IsNullOrEmpty()) return this;
      if (LeafCount == NullCount) return this;

      var pears = new Pear<T>[LeafCount];
      for (int i = 0; i < LeafCount; i++)
      {
        Pear<T> pear = this[i];
        // Null pears keep no meta data; only value pears receive the merge.
        pears[i] = pear.IsEmpty ? pear : pear.MergeMetaData(metaData, mergeBehaviour);
      }

      return Garden.TwigFromPears(pears);
    }

    #endregion

    #region Add/Insert

    /// <summary>
    /// Adds an item to the end of this twig.
    /// </summary>
    /// <param name="item">Item to add.</param>
    /// <returns>Returns a new twig with the item inserted at the specified index.</returns>
    public Twig<T> Add(T item)
    {
      return Insert(LeafCount, item);
    }

    /// <summary>
    /// Adds an item to the end of this twig.
    /// </summary>
    /// <param name="pear">Item to add.</param>
    /// <returns>Returns a new twig with the item inserted at the specified index.</returns>
    public Twig<T> Add(Pear<T> pear)
    {
      return Insert(LeafCount, pear);
    }

    /// <summary>
    /// Adds an item to the end of this twig, and associates meta data.
    /// </summary>
    /// <param name="item">Item to add.</param>
    /// <param name="data">Meta data to associate with the item.</param>
    /// <returns>Returns a new twig with the item inserted at the specified index.</returns>
    public Twig<T> Add(T item, MetaData data)
    {
      return Insert(LeafCount, item, data);
    }

    /// <summary>
    /// Adds a null to the end of this twig.
    /// </summary>
    /// <returns>Returns a new twig with a null inserted at the specified index.</returns>
    public Twig<T> AddNull()
    {
      return InsertNull(LeafCount);
    }

    /// <summary>
    /// Inserts an item into the twig at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="item">Item to insert.</param>
    /// <returns>Returns a new twig with the item inserted at the specified index.</returns>
    public Twig<T> Insert(Int32 index, T item)
    {
      return Insert(index, new Pear<T>(item));
    }

    /// <summary>
    /// Inserts an item into the twig at a specific index, and associates meta data.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="item">Item to insert.</param>
    /// <param name="data">Meta data to associate with the item</param>
    /// <returns>Returns a new twig with the item inserted at the specified index.</returns>
    public Twig<T> Insert(Int32 index, T item, MetaData data)
    {
      return Insert(index, new Pear<T>(item, data));
    }

    /// <summary>
    /// Inserts a null into the twig at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <returns>Returns a new twig with a null inserted at the specified index.</returns>
    public Twig<T> InsertNull(Int32 index)
    {
      return Insert(index, Pear<T>.Null);
    }

    /// <summary>
    /// Inserts a pear into the twig at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="pear">Pear to insert.</param>
    /// <returns>Returns a new twig with the pear inserted at the specified index.</returns>
    public Twig<T> Insert(Int32 index, Pear<T> pear)
    {
      // Accepts index == LeafCount for appending.
      ValidateIndexPlusOne(index);

      // Bail out early if we're inserting a null into an all-null twig
      if (pear.IsEmpty && NullCount == LeafCount) return new TwigAllNulls(LeafCount + 1);

      // Pears may be empty, in which case the pear is actually a null
      if (LeafCount == 0) return new TwigSingleValue(pear);

      // OK, so a bit more work now...
      T[] items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
      MetaData[] metas = ToMetaArrayInternal();
      // A meta array is only created when the new pear brings meta data, so plain twigs stay
      // meta-free.
      if (metas == null && pear.Meta != null) metas = ToMetaArray(ToArrayMethod.Always);
      Boolean[] nulls = ToNullArray(ToArrayMethod.IfExists);

      // If we have a struct twig, then we must always have a null array. Note that there are 
      // obviously structs like "events" that are nullable, and those will not get an empty
      // null array unless one of them had a null added in the past. The practical consequence
      // is that any all-non-null twig of one of these types undergoing some structural twig
      // operations will have one extra unnecessary array.
      if (nulls == null && StaticFlavour == TypeFlavour.Struct)
        if (pear.IsEmpty || NullCount > 0)
          nulls = ToNullArray(ToArrayMethod.Always);

      // Do the actual inserting
      items = (items == null) ? null : items.Insert(index, pear.Item);
      metas = (metas == null) ? null : metas.Insert(index, pear.Meta);
      // The null flag is recorded from the pear, not from the item value.
      nulls = (nulls == null) ? null : nulls.Insert(index, pear.IsEmpty);

      // Garden chooses the final layout from which arrays are present.
      return Garden.TwigUnsafeInternal<T>(items, metas, nulls);
    }

    /// <summary>
    /// Adds a range of items to the end of the twig.
    /// </summary>
    /// <param name="items">Items to add.</param>
    /// <returns>Returns a new twig with the items added to the specified index.</returns>
    public Twig<T> AddRange(IEnumerable<T> items)
    {
      return InsertRange(LeafCount, items);
    }

    /// <summary>
    /// Adds a range of items to the end of the twig, associating a corresponding set of meta data.
    /// </summary>
    /// <param name="items">Items to add.</param>
    /// <param name="metaData">Meta data to associate with items.</param>
    /// <returns>Returns a new twig with the items added to the specified index.</returns>
    public Twig<T> AddRange(IEnumerable<T> items, IEnumerable<MetaData> metaData)
    {
      return InsertRange(LeafCount, items, metaData);
    }

    /// <summary>
    /// Adds the contents of a twig to this one.
    /// </summary>
    /// <param name="twig">Twig to duplicate.</param>
    /// <returns>Returns a new twig with the twig added to the specified index.</returns>
    public Twig<T> AddRange(Twig<T> twig)
    {
      // Appending to an empty twig returns the other twig itself, since twigs are immutable.
      return LeafCount == 0 ? twig : InsertRange(LeafCount, twig);
    }

    /// <summary>
    /// Adds a range of pears to the end of the twig.
    /// </summary>
    /// <param name="pears">Pears to add.</param>
    /// <returns>Returns a new twig with the pears added to the specified index.</returns>
    public Twig<T> AddRange(IEnumerable<Pear<T>> pears)
    {
      return InsertRange(LeafCount, pears);
    }

    /// <summary>
    /// Inserts a range of items into the twig at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="items">Items to insert.</param>
    /// <returns>Returns a new twig with the items inserted at the specified index.</returns>
    public Twig<T> InsertRange(Int32 index, IEnumerable<T> items)
    {
      var collection = new List<Pear<T>>();
      foreach (var item in items)
        collection.Add(new Pear<T>(item));

      return InsertRange(index, collection);
    }

    /// <summary>
    /// Inserts a range of items into the twig at a specific index, and associates a corresponding
    /// set of meta data.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="items">Items to insert.</param>
    /// <param name="metaData">Meta data to associate with the items.</param>
    /// <returns>Returns a new twig with the items inserted at the specified index.</returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    public Twig<T> InsertRange(Int32 index, IEnumerable<T> items, IEnumerable<MetaData> metaData)
    {
      // Items are indexed by the meta sequence position; metaData decides how many pears are built
      // and must not be longer than items.
      var itemArray = items.ToArrayUnsafe();
      var collection = new List<Pear<T>>();
      int i = 0;
      foreach (var meta in metaData)
        collection.Add(new Pear<T>(itemArray[i++], meta));

      return InsertRange(index, collection);
    }

    /// <summary>
    /// Inserts the contents of a twig into this one at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="twig">Twig to insert.</param>
    /// <returns>Returns a new twig with the items inserted at the specified index.</returns>
    public Twig<T> InsertRange(Int32 index, Twig<T> twig)
    {
      return InsertRange(index, twig.ToPearArray(ToArrayMethod.Always));
    }

    /// <summary>
    /// Inserts a range of pears into the twig at a specific index.
    /// </summary>
    /// <param name="index">Insertion index.</param>
    /// <param name="pears">Pears to insert.</param>
    /// <returns>Returns a new twig with the pears inserted at the specified index.</returns>
    public Twig<T> InsertRange(Int32 index, IEnumerable<Pear<T>> pears)
    {
      ValidateIndexPlusOne(index);

      // Special case this to allow population of previously empty twigs
      if (LeafCount == 0) return Garden.TwigFromPears(pears);

      var insertions = pears.ToArray();
      if (insertions.Length == 0) return this;
      // A single pear takes the single-insert path, which keeps meta and null arrays only when
      // needed.
      if (insertions.Length == 1) return Insert(index, insertions[0]);

      T[] items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
      // All three arrays are forced to exist because the inserted pears may carry meta data or
      // nulls even when this twig does not.
      MetaData[] metas = ToMetaArrayInternal() ?? ToMetaArray(ToArrayMethod.Always);
      Boolean[] nulls = ToNullArrayInternal() ?? ToNullArray(ToArrayMethod.Always);

      items = items.Insert(index, insertions.ToItemArray());
      metas = metas.Insert(index, insertions.ToMetaArray());
      nulls = nulls.Insert(index, insertions.ToNullArray());

      return Garden.TwigUnsafeInternal<T>(items, metas, nulls);
    }

    #endregion

    #region Remove

    /// <summary>
    /// Removes all items in the twig that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="predicate">The Predicate delegate that defines the conditions of the items to remove.</param>
    /// <param name="method">Removal method to use.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Twig<T> RemoveAll(Predicate<T> predicate, RemovalMethod method, CancellationToken token)
    {
      if (predicate == null) throw new ArgumentNullException("predicate");
      if (LeafCount == 0) return this;

      // We know everything there is to know about all nulls.
      bool[] removeMap;
      // All leaves look identical, so the predicate is evaluated once on default(T) and decides
      // for the whole twig.
      if (NullCount == LeafCount)
      {
        bool evaluate = predicate(default(T));
        if (method == RemovalMethod.RemoveWhenFalse) evaluate = !evaluate;
        return evaluate ? Empty : this;
      }

      // Don't assume anything about any other twigs.
      var process = new PredicateItemProcess(this, predicate, method);
      // One removal flag per index, computed by the parallel process over indices 0 to
      // LeafCount-1.
      removeMap = process.Perform(0.ArrayTo(LeafCount), token);
      return RemoveMap(removeMap);
    }
    ITwig ITwig.RemoveAll(Predicate<Object> filter, RemovalMethod method, CancellationToken token) { return RemoveAll(p => filter(p), method, token); }

    /// <summary>
    /// Removes all items in the twig that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="predicate">The Predicate delegate that defines the conditions of the items to remove.</param>
    /// <param name="method">Removal method to use.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Twig<T> RemoveAll(Predicate<Pear<T>> predicate, RemovalMethod method, CancellationToken token)
    {
      if (predicate == null) throw new ArgumentNullException("predicate");
      if (LeafCount == 0) return this;

      // We know everything there is to know about all nulls.
      bool[] removeMap;
      // All leaves are the same null pear, so one predicate call decides whether everything or
      // nothing is removed.
      if (NullCount == LeafCount)
      {
        bool evaluate = predicate(Pear<T>.Null);
        if (method == RemovalMethod.RemoveWhenFalse) evaluate = !evaluate;
        return evaluate ? Empty : this;
      }

      // Don't assume anything about any other twigs.
      var process = new PredicatePearProcess(this, predicate, method);
      removeMap = process.Perform(0.ArrayTo(LeafCount), token);
      return RemoveMap(removeMap);
    }
    ITwig ITwig.RemoveAll(Predicate<IPear> filter, RemovalMethod method, CancellationToken token) { return RemoveAll(p => filter((IPear)p), method, token); }

    /// <summary>
    /// Removes the item at a specified index.
    /// </summary>
    /// <param name="index">The index of the item to remove.</param>
    /// <returns></returns>
    public Twig<T> RemoveAt(Int32 index)
    {
      ValidateIndex(index);

      // Removing the only leaf gives an empty twig.
      if (LeafCount == 1) return Empty;
      // An all-null twig stays all-null, one shorter.
      if (NullCount == LeafCount) return new TwigAllNulls(LeafCount - 1);

      // Two leaves shrink to the single-value layout holding the other pear.
      if (LeafCount == 2)
      {
        if (index == 0) return new TwigSingleValue(this[1]);
        return new TwigSingleValue(this[0]);
      }

      // Copies are taken; the item array is always built, while missing meta and null arrays stay
      // missing so the result keeps the same lean shape.
      T[] items = ToItemArray(ToArrayMethod.Always);
      MetaData[] meta = ToMetaArray(ToArrayMethod.IfExists);
      Boolean[] nulls = ToNullArray(ToArrayMethod.IfExists);

      items = (items == null) ? null : items.RemoveAt(index);
      meta = (meta == null) ? null : meta.RemoveAt(index);
      nulls = (nulls == null) ? null : nulls.RemoveAt(index);

      return Garden.TwigUnsafeInternal<T>(items, meta, nulls);
    }
    ITwig ITwig.RemoveAt(int index) { return RemoveAt(index); }

    /// <summary>
    /// Removes a range of items from this twig.
    /// </summary>
    /// <param name="index">Removal start index.</param>
    /// <param name="length">Count of items to remove.</param>
    /// <returns></returns>
    public Twig<T> RemoveRange(Int32 index, Int32 length)
    {
      ValidateIndexPlusOne(index, length);

      // Removing every leaf yields an empty twig; ValidateIndexPlusOne already guarantees index 0
      // here.
      if (length == LeafCount) return Empty;
      if (NullCount == LeafCount) return new TwigAllNulls(LeafCount - length);

      T[] items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
      MetaData[] metas = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      items = items.RemoveRange(index, length);
      metas = (metas == null) ? null : metas.RemoveRange(index, length);
      nulls = (nulls == null) ? null : nulls.RemoveRange(index, length);

      return Garden.TwigUnsafeInternal<T>(items, metas, nulls);
    }
    ITwig ITwig.RemoveRange(int index, int length) { return RemoveRange(index, length); }

    /// <summary>
    /// Removes null values from this twig. If this twig has no null values, then this same instance is returned.
    /// If this twig contains null values, a new twig instance will contain only value (non-null) items.
    /// </summary>
    /// <returns></returns>
    public Twig<T> RemoveNulls()
    {
      // Nothing to remove: the same instance comes back.
      if (NullCount == 0) return this;
      if (NullCount == LeafCount) return Empty;

      // The null flags double as the removal map, true meaning remove.
      var nulls = ToNullArray(ToArrayMethod.Always);
      return RemoveMap(nulls);
    }
    ITwig ITwig.RemoveNulls()
    {
      if (NullCount == 0) return this;
      return RemoveNulls();
    }

    /// <summary>
    /// <para>Removes a collection of items from this twig at specific indices. The overall order will be preserved,
    /// all indices that exist outside of the twig will be ignored, and all duplicate indices will be ignored.</para>
    /// </summary>
    /// <param name="indices"></param>
    /// <returns></returns>
    public Twig<T> RemoveIndices(IEnumerable<Int32> indices)
    {
      if (LeafCount == 0) return this;

      // The map starts all false; out-of-range indices are skipped and duplicates just set the
      // same flag again.
      var removeMap = new Boolean[LeafCount];
      Boolean removing = false;
      foreach (var index in indices)
        if (index >= 0 && index < LeafCount)
        {
          removeMap[index] = true;
          removing = true;
        }

      // If no valid index was seen, this instance is returned unchanged.
      return removing ? RemoveMap(removeMap) : this;
    }
    ITwig ITwig.RemoveIndices(IEnumerable<int> indices) { return RemoveIndices(indices); }

    /// <summary>
    /// Removes a list of items from this twig, using a repeating pattern. If the pattern doesn't contain a multiple
    /// of the twig length, the last items in the twig that match the pattern stub will not be removed.
    /// </summary>
    /// <param name="pattern">Repeating pattern to apply to this twig.</param>
    /// <param name="method">Removal method to apply.</param>
    /// <returns></returns>
    public Twig<T> RemovePattern(IEnumerable<Boolean> pattern, RemovalMethod method)
    {
      // The pattern is used directly as a removal map; true removes unless method is
      // RemoveWhenFalse, which flips every flag.
      var map = pattern.ToArray();
      if (method == RemovalMethod.RemoveWhenFalse)
        for (Int32 i = 0; i < map.Length; i++) map[i] = !map[i];

      return RemoveMap(map);
    }
    ITwig ITwig.RemovePattern(IEnumerable<Boolean> pattern, RemovalMethod method) { return RemovePattern(pattern, method); }

    /// <summary>
    /// Evaluates the item predicate for one index, inverting the answer when removing on false.
    /// </summary>
    class PredicateItemProcess : ParallelProcess<Boolean, Int32>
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

      protected override bool Process(int index, CancellationToken token)
      {
        var item = _twig.ItemAt(index);
        var result = _predicate(item);
        if (_method == RemovalMethod.RemoveWhenFalse)
          return !result;

        return result;
      }
    }

    /// <summary>
    /// Same as the item process but hands the predicate the full pear including meta data.
    /// </summary>
    class PredicatePearProcess : ParallelProcess<Boolean, Int32>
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

      protected override bool Process(int index, CancellationToken token)
      {
        var pear = _twig[index];
        var result = _predicate(pear);
        if (_method == RemovalMethod.RemoveWhenFalse)
          return !result;

        return result;
      }
    }

    /// <summary>
    /// Removes items depending on the contents of a removal map.
    /// </summary>
    /// <param name="map"></param>
    /// <returns></returns>
    private Twig<T> RemoveMap(bool[] map)
    {
      if (LeafCount == 0) return this;
      // An empty map is rejected outright, even if LeafCount is zero would otherwise allow it.
      if (map.Length == 0) throw new ArgumentException("Removal map must have at least one item.");

      // The single-leaf case reads only map[0].
      if (LeafCount == 1)
      {
        if (!map[0]) return this;
        return Empty;
      }

      // An all-true map empties the twig and an all-false map keeps it, avoiding any array
      // copying.
      if (map.AllElementsEqual(true)) return Empty;
      if (map.AllElementsEqual(false)) return this;

      T[] items = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
      MetaData[] meta = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      if (items == null) throw new LoggedException("Twig.Map()", "SortMap cannot be called on a twig without an item array.");
      // Cull applies the same map to items, meta and nulls, keeping the three arrays aligned.
      items = items.Cull(map);
      meta = (meta == null) ? null : meta.Cull(map);
      nulls = (nulls == null) ? null : nulls.Cull(map);

      return Garden.TwigUnsafeInternal<T>(items, meta, nulls);
    }

    #endregion

    #region Convert

    /// <summary>
    /// Converts all items in this twig to type TQ by using a delegate. All pear meta data will be retained.
    /// If this is a delegate to convert from T to TQ. If T is the same type as TQ, this method becomes
    /// analogous to Cast().
    /// </summary>
    /// <typeparam name="TQ">Type of the output data.</typeparam>
    /// <param name="converter">Conversion delegate.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns></returns>
    public Twig<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token)
    {
      return Convert(converter, token, null);
    }

    /// <summary>
    /// Converts all items in this twig to type TQ by using a delegate, and stores an optional conversion report. 
    /// All pear meta data will be retained in the output.
    /// This method fails if any one piece of data fails to convert.
    /// </summary>
    /// <typeparam name="TQ">Type of the output data</typeparam>
    /// <param name="converter">Conversion delegate</param>
    /// <param name="token">Cancellation token</param>
    /// <param name="record">Optional conversion report</param>
    /// <returns></returns>
    public Twig<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token, ConversionRecord record)
    {
      // Trivial cast for B == T
      if (typeof(T) == typeof(TQ)) return this as Twig<TQ>;

      // Handle trivial cases
      if (LeafCount == 0) return Twig<TQ>.Empty;
      // Nulls need no conversion; the all-null shape is kept at the same length.
      if (NullCount == LeafCount) return new Twig<TQ>.TwigAllNulls(LeafCount);

      // Get value and meta arrays
      T[] itemArray = ToItemArrayInternal() ?? ToItemArray(ToArrayMethod.Always);
      MetaData[] metaArray = ToMetaArrayInternal();
      // A full null array is always built because any conversion may yield Zilch and produce a new
      // null.
      Boolean[] nullArray = ToNullArray(ToArrayMethod.Always);
      TQ[] outputArray = new TQ[LeafCount];
      for (Int32 i = 0; i < itemArray.Length; i++)
      {
        // Existing nulls are carried over without calling the converter or logging to the record.
        if (NullAt(i))
        {
          outputArray[i] = default(TQ);
          nullArray[i] = true;
          continue;
        }

        // Cancellation is checked only for value items.
        token.ThrowIfCancellationRequested();

        string reason;
        TQ output;
        Merit merit = converter(itemArray[i], out output, out reason);

        // Report to record if one is available
        if (record != null) record.Add(merit, reason);

        // Every merit except Zilch keeps the converted value; Zilch turns the leaf into a null;
        // any other value throws.
        switch (merit)
        {
          case Merit.Exact:
          case Merit.Perfect:
          case Merit.Good:
          case Merit.Bad:
          case Merit.Poor:
            outputArray[i] = output;
            nullArray[i] = false;
            continue;

          case Merit.Zilch:
            outputArray[i] = default(TQ);
            nullArray[i] = true;
            continue;

          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      // Meta data is passed through unchanged, so output pears keep their source meta.
      return Garden.TwigUnsafeInternal(outputArray, metaArray, nullArray);
    }

    /// <summary>
    /// Converts all items in this twig to type TQ by trying a variety of strategies. All pear meta data 
    /// will be retained in the output. This method is the same as Convert<T,TQ>.
    /// </summary>
    /// <typeparam name="TQ">Type of the output data</typeparam>
    /// <param name="token">Cancellation token</param>
    /// <returns></returns>
    public Twig<TQ> TryConvert<TQ>(CancellationToken token)
    {
      return TryConvert<TQ>(token, null);
    }

    /// <summary>
    /// Converts all items in this twig to type B by trying a variety of strategies, and optionally records
    /// the outcome of the conversion procedure. This method becomes analogous to Cast() where either B is
    /// assignable from T, or if B == T.
    /// </summary>
    /// <typeparam name="TQ">Type of the output data</typeparam>
    /// <param name="token">Cancellation token</param>
    /// <param name="record">Optional record to log conversion outcome.</param>
    /// <returns></returns>
    public Twig<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record)
    {
      // Trivial cast for B == T
      if (typeof(T) == typeof(TQ)) return this as Twig<TQ>;

      // Handle trivial cases
      if (LeafCount == 0) return Twig<TQ>.Empty;
      if (LeafCount == NullCount) return new Twig<TQ>.TwigAllNulls(LeafCount);

      // If a type appears prefabricated, we can do the conversion all in one hit.
      var prefabricated = ConversionServer.FindDelegate<T, TQ>();
      if (prefabricated != null) return Convert(prefabricated, token, record);

      // If this type does not appear prefabricated, loop over items one by one.
      var outputArray = new Pear<TQ>[LeafCount];
      for (Int32 i = 0; i < outputArray.Length; i++)
      {
        var pear = this[i];
        // Pears whose runtime type already fits TQ are cast directly without a conversion call.
        if (typeof(TQ).IsAssignableFrom(pear.Type))
        {
          outputArray[i] = pear.ToType<TQ>();
          continue;
        }

        string reason;
        Pear<TQ> output;
        Merit merit = ConversionServer.ConvertPear<TQ>(this[i], out output, out reason);

        // Report to record if one is available
        if (!string.IsNullOrEmpty(reason) && record != null) record.Add(merit, reason);

        outputArray[i] = merit == Merit.Zilch ? Pear<TQ>.Null : output;
      }

      return Garden.TwigFromPears(outputArray);
    }

    #endregion

    #region Apply


    /// <summary>
    /// Applies a specified expression to all items within this twig, storing the outcome
    /// in a report.
    /// </summary>
    /// <param name="report">Report of expression apply procedure.</param>
    /// <param name="expression">Expression to apply to all items.</param>
    /// <param name="resolver">Expressino resolver containing user objects.</param>
    /// <returns></returns>
    ITwig ITwig.Apply(Expression expression, Resolver resolver, out IExpressionReport report)
    {
      return Apply(expression, resolver, out report);
    }
    
    /// <summary>
    /// Applies a specified expression to all items within this twig, storing the outcome
    /// in a report. Expression return types must be B.
    /// </summary>
    /// <param name="report">Report of expression apply procedure.</param>
    /// <param name="expression">Expression to apply to all items.</param>
    /// <param name="resolver">Expressino resolver containing user objects.</param>
    /// <returns></returns>
    public Twig<T> Apply(Expression expression, Resolver resolver, out IExpressionReport report)
    {
      if (expression == null) throw new ArgumentNullException("expression");
      var output = new ExpressionReport();
      report = output;
      // Empty and all-null twigs return at once, but report is already assigned, so callers always
      // get a report.
      if (LeafCount == 0) return this;
      if (NullCount == LeafCount) return this;
      if (resolver == null) resolver = Resolver.Empty;

      T[] items = ToItemArray(ToArrayMethod.Always);
      Boolean[] nulls = ToNullArray(ToArrayMethod.Always);
      MetaData[] meta = ToMetaArrayInternal();

      for (int i = 0; i < items.Length; i++)
      {
        // Null leaves are skipped and stay null.
        if (nulls[i]) continue;
        T y;
        if (Apply(expression, resolver, output, items[i], out y))
        {
          items[i] = y;
          nulls[i] = false;
        }
        else
        {
          // A failed or null evaluation turns the leaf into a null.
          items[i] = default(T);
          nulls[i] = true;
        }
      }

      return Garden.TwigUnsafeInternal<T>(items, meta, nulls);
    }

    /// <summary>
    /// Evaluates the expression with x bound to the item. Returns false for a null result, an
    /// exception, or a result not of type T; each case adds a null-created entry to the report.
    /// </summary>
    static bool Apply(Expression expression, Resolver resolver, ExpressionReport report, T x, out T y)
    {
      object raw;
      try
      {
        raw = expression.Evaluate(resolver.Append("x", x));
        // A null result counts as a success in the report but still makes a null leaf.
        if (raw == null)
        {
          report.AddSuccess();
          report.AddNullCreated();
          y = default(T);
          return false;
        }
      }
      catch (Exception e)
      {
        report.AddFailure();
        report.AddNullCreated();
        report.AddError(e.Message);
        y = default(T);
        return false;
      }

      if (raw is T)
      {
        var result = (T)raw;
        report.AddSuccess();
        y = result;
        return true;
      }

      report.AddFailure();
      report.AddNullCreated();
      report.AddError("The expression returned an incompatible value of type '" + Naming.Format(raw.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower) + "'.");
      y = default(T);
      return false;
    }

    public Twig<T> Apply(Func<T, T> method, Func<T> nullMethod, CancellationToken token)
    {
      if (method == null) throw new ArgumentNullException("method");
      if (LeafCount == 0) return this;

      if (NullCount == LeafCount)
      {
        // Without a null method an all-null twig cannot change.
        if (nullMethod == null) return this;

        var value = nullMethod();
        // If the null method itself returns null, the twig stays all-null.
        if (value == null) return this;

        // Every leaf receives the same returned value, with no meta and no null array.
        return Garden.TwigUnsafeInternal<T>(Extensions.ArrayEx.Create<T>(value, LeafCount), null, null);
      }

      var items = ToItemArray(ToArrayMethod.Always);
      var meta = ToMetaArray(ToArrayMethod.IfExists);
      // Only struct twigs track nulls in an array; for reference types nullness follows the stored
      // value.
      Boolean[] nulls = StaticFlavour == TypeFlavour.Struct ? ToNullArray(ToArrayMethod.Always) : null;

      for (Int32 i = 0; i < items.Length; i++)
      {
        token.ThrowIfCancellationRequested();

        T y;
        if (NullAt(i))
        {
          // Without a null method, null leaves are left exactly as they were.
          if (nullMethod == null) continue;
          y = nullMethod();
        }
        else y = method(items[i]);
        
        items[i] = y;
        // A null returned by either delegate marks the leaf as null in the struct null array.
        if (nulls != null) nulls[i] = y == null;
      }

      return Garden.TwigUnsafeInternal(items, meta, nulls);
    }

    #endregion

    #region Organise

    public Twig<T> Reverse()
    {
      // Fewer than two leaves, or all nulls, reverse to the same sequence.
      if (LeafCount < 2) return this;
      if (LeafCount == NullCount) return this;

      T[] items = ToItemArrayInternal();
      MetaData[] meta = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      if (items == null) throw new LoggedException("Twig.Map()", "Reverse cannot be called on a twig without an item array.");
      items = items.Reverse();
      meta = (meta == null) ? null : meta.Reverse();
      nulls = (nulls == null) ? null : nulls.Reverse();

      return Garden.TwigUnsafeInternal<T>(items, meta, nulls);
    }
    ITwig ITwig.Reverse() { return Reverse(); }

    public Twig<T> Sort(out IndexMap map)
    {
      var typeAssistant = TypeAssistantServer.Find<T>();
      // A registered type assistant's sort order takes precedence over Comparer<T>.Default.
      if (typeAssistant != null)
        return Sort(new LocalComparer(typeAssistant.Sort), out map);

      return Sort(Comparer<T>.Default, out map);
    }
    ITwig ITwig.Sort(out IndexMap map) { return Sort(out map); }

    public Twig<T> Sort(double[] keys)
    {
      // One key is required per leaf; a length mismatch throws even on empty twigs.
      if (keys.Length != LeafCount) throw new TwigSortException();
      if (LeafCount < 2) return this;
      if (LeafCount == NullCount) return this;

      IndexMap map;
      keys.SortMap(out map);
      return Map(map);
    }
    ITwig ITwig.Sort(double[] keys) { return Sort(keys); }

    public Twig<T> Sort(int[] keys)
    {
      if (keys.Length != LeafCount) throw new TwigSortException();
      if (LeafCount < 2) return this;
      if (LeafCount == NullCount) return this;

      IndexMap map;
      keys.SortMap(out map);
      return Map(map);
    }
    ITwig ITwig.Sort(int[] keys) { return Sort(keys); }

    public Twig<T> Sort(string[] keys)
    {
      if (keys.Length != LeafCount) throw new TwigSortException();
      if (LeafCount < 2) return this;
      if (LeafCount == NullCount) return this;

      IndexMap map;
      // Ordinal comparison, so the order does not depend on culture.
      keys.SortMap(out map, StringComparer.Ordinal);
      return Map(map);
    }
    ITwig ITwig.Sort(string[] keys) { return Sort(keys); }

    /// <summary>
    /// Sorts the internal list of items in the twig using the specified comparer, and sorts an IndexMap using the same sorting algorithm.
    /// </summary>
    /// <param name="comparer">The IComparer implementation to use when comparing elements.</param>
    /// <param name="map"></param>
    /// <returns>Returns the current twig with items re-sorted.</returns>
    public Twig<T> Sort(IComparer<T> comparer, out IndexMap map)
    {
      if (LeafCount == 0)
      {
        map = new IndexMap(new int[0]);
        return this;
      }
      if (LeafCount == 1)
      {
        // A one-leaf map holds the single index 0.
        map = new IndexMap(new int[1]);
        return this;
      }
      if (LeafCount == NullCount)
      {
        map = IndexMap.Identity(LeafCount);
        return this;
      }

      var items = ToItemArray(ToArrayMethod.Always);
      // When there are nulls, SortMapWithNulls is given the null flags as well as the items.
      if (NullCount == 0)
        items.SortMap(out map, comparer);
      else
      {
        Boolean[] nulls = ToNullArray(ToArrayMethod.Always);
        map = items.SortMapWithNulls(nulls, comparer);
      }

      return Map(map);
    }

    /// <summary>
    /// Sorts the internal list of pears in the twig using the specified comparer, and sorts an IndexMap using the same sorting algorithm.
    /// </summary>
    /// <param name="comparer">The IComparer implementation to use when comparing elements.</param>
    /// <param name="map"></param>
    /// <returns>Returns the current twig with items re-sorted.</returns>
    public Twig<T> Sort(IComparer<Pear<T>> comparer, out IndexMap map)
    {
      if (LeafCount == 0)
      {
        map = new IndexMap(new int[0]);
        return this;
      }
      if (LeafCount == 1)
      {
        map = new IndexMap(new int[1]);
        return this;
      }
      if (LeafCount == NullCount)
      {
        map = IndexMap.Identity(LeafCount);
        return this;
      }

      var items = ToPearArray(ToArrayMethod.Always);
      if (NullCount == 0)
        items.SortMap(out map, comparer);
      else
      {
        Boolean[] nulls = ToNullArray(ToArrayMethod.Always);
        map = items.SortMapWithNulls(nulls, comparer);
      }

      return Map(map);
    }

    /// <summary>
    /// Reorders items, meta and nulls by the same index map so they stay aligned; map.Apply is
    /// called even on null meta or null arrays.
    /// </summary>
    public Twig<T> Map(IndexMap map)
    {
      if (LeafCount == 0) return this;

      T[] items = ToItemArrayInternal();
      MetaData[] meta = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      if (items == null) throw new LoggedException("Twig.Map()", "SortMap cannot be called on a twig without an item array.");

      items = map.Apply(items);
      meta = map.Apply(meta);
      nulls = map.Apply(nulls);

      return Garden.TwigUnsafeInternal<T>(items, meta, nulls);
    }
    ITwig ITwig.Map(IndexMap map) { return Map(map); }

    /// <summary>
    /// Wraps a Comparison delegate so it can be used wherever an IComparer&lt;T&gt; is expected.
    /// </summary>
    class LocalComparer : Comparer<T>
    {
      private readonly Comparison<T> _method;

      public LocalComparer(Comparison<T> method)
      {
        _method = method;
      }

      public override Int32 Compare(T x, T y)
      {
        return _method(x, y);
      }
    }

    #endregion

    #region Resize

    public Twig<T> Shrink(int targetCount, ShrinkMethod method)
    {
      // A negative target throws; a target at or above the current length returns this unchanged.
      if (targetCount < 0) throw new ArgumentException("Shrink target count may not be negative.");
      if (LeafCount <= targetCount) return this;

      if (NullCount == LeafCount) return new TwigAllNulls(targetCount);
      // For mild shrinks, more than a quarter of the length and more than 16 leaves, a lazy view
      // is returned instead of copying, e.g. 100 to 30 gives a ShrunkTwig while 100 to 20 copies.
      if (targetCount > LeafCount / 4 && targetCount > 16)
        return new ShrunkTwig(this, targetCount, method);

      T[] items = ToItemArrayInternal();
      if (items == null) items = ToItemArray(ToArrayMethod.Always);
      MetaData[] meta = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      items = items.ShrinkArray(targetCount, method);
      meta = (meta == null) ? null : meta.ShrinkArray(targetCount, method);
      nulls = (nulls == null) ? null : nulls.ShrinkArray(targetCount, method);

      return Garden.TwigUnsafeInternal(items, meta, nulls);
    }
    ITwig ITwig.Shrink(int targetCount, ShrinkMethod method) { return Shrink(targetCount, method); }

    public Twig<T> Expand(int targetCount, ExpandMethod method)
    {
      if (targetCount < 0) throw new ArgumentException("Expansion target count may not be negative.");
      // A target at or below the current length returns this unchanged.
      if (LeafCount >= targetCount) return this;

      if (NullCount == LeafCount) return new TwigAllNulls(targetCount);

      T[] items = ToItemArrayInternal();
      if (items == null) items = ToItemArray(ToArrayMethod.Always);
      MetaData[] meta = ToMetaArrayInternal();
      Boolean[] nulls = ToNullArrayInternal();

      items = items.ExpandArray(targetCount, method);
      meta = (meta == null) ? null : meta.ExpandArray(targetCount, method);
      nulls = (nulls == null) ? null : nulls.ExpandArray(targetCount, method);

      return Garden.TwigUnsafeInternal(items, meta, nulls);
    }
    ITwig ITwig.Expand(int targetCount, ExpandMethod method) { return Expand(targetCount, method); }

    /// <summary>
    /// A lazy longer view over a shorter twig; each index is mapped back to an underlying index by
    /// the expansion method.
    /// </summary>
    internal sealed class ExpandedTwig : Twig<T>
    {
      public ExpandedTwig(Twig<T> twig, int resizedCount, ExpandMethod method)
      {
        // Only strictly longer targets are allowed, so the mapping always has more outputs than
        // inputs.
        if (resizedCount <= twig.LeafCount)
          throw new InvalidOperationException("A ExpandedTwig may only be constructed from a shorter twig.");

        Underlying = twig;
        Method = method;

        LeafCount = resizedCount;
        ItemCount = 0;
        NullCount = 0;
        MetaCount = 0;

        // Counts are fixed at construction; mixed twigs need a walk over every mapped index to
        // count nulls and items.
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
            if (twig.NullAt(Index(i))) NullCount++;
            else ItemCount++;
        }

        if (twig.MetaCount > 0)
        {
          // When every value item in the source has meta data, each mapped value leaf does too, so
          // the walk is skipped.
          if (twig.MetaCount == twig.ItemCount)
          {
            MetaCount = ItemCount;
            return;
          }

          for (int i = 0; i < resizedCount; i++)
            if (twig.MetaAt(Index(i)) != null) MetaCount++;
        }
      }

      Twig<T> Underlying { get; }

      ExpandMethod Method { get; }

      int Index(int index)
      { return ArrayEx.Map(Method, Underlying.LeafCount, LeafCount, index); }



      public override MetaData CommonMetaData
      {
        // The common meta data of a repeated sequence equals that of its source, so it is
        // delegated unchanged.
        get { return Underlying.CommonMetaData; }
      }

      public override Twig<T> ClearMetaData()
      {
        var t0 = Underlying.ClearMetaData();
        // If the underlying twig did not change, this view is kept instead of building a new one.
        if (ReferenceEquals(t0, Underlying)) return this;
        return new ExpandedTwig(t0, LeafCount, Method);
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        var t0 = Underlying.RemoveMetaData(name);
        if (ReferenceEquals(t0, Underlying)) return this;
        return new ExpandedTwig(t0, LeafCount, Method);
      }
      

      public override Type TightConstraint { get { return Constraint; } }
      public override Twig<TQ> Cast<TQ>() { return new Twig<TQ>.ExpandedTwig(Underlying.Cast<TQ>(), LeafCount, Method); }



      public override Pear<T> this[int index] { get { return Underlying[Index(index)]; } }
      public override T ItemAt(int index) { return Underlying.ItemAt(Index(index)); }
      public override MetaData MetaAt(int index) { return Underlying.MetaAt(Index(index)); }
      public override Type TypeAt(int index) { return Underlying.TypeAt(Index(index)); }
      public override bool NullAt(int index) { return Underlying.NullAt(Index(index)); }


      protected override T[] ToItemArrayInternal()
      {
        T[] items = Underlying.ToItemArrayInternal();
        if (items == null) return null;
        return items.ExpandArray(LeafCount, Method);
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        MetaData[] meta = Underlying.ToMetaArrayInternal();
        if (meta == null) return null;
        return meta.ExpandArray(LeafCount, Method);
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        Boolean[] nulls = Underlying.ToNullArrayInternal();
        if (nulls == null) return null;
        return nulls.ExpandArray(LeafCount, Method);
      }


      public override int NullCount { get; }

      public override int ItemCount { get; }

      public override int MetaCount { get; }

      public override int LeafCount { get; }

    }

    /// <summary>
    /// A lazy shorter view over a longer twig; leaf counts are computed once from the mapped
    /// indices.
    /// </summary>
    internal sealed class ShrunkTwig : Twig<T>
    {
      MetaData _commonMeta;

      public ShrunkTwig(Twig<T> twig, int resizedCount, ShrinkMethod method)
      {
        // Only strictly shorter targets are allowed.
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
            if (twig.NullAt(Index(i))) NullCount++;
            else ItemCount++;
        }

        if (twig.MetaCount > 0)
        {
          // When every value item in the source has meta data, each mapped value leaf does too.
          if (twig.MetaCount == twig.ItemCount)
          {
            MetaCount = ItemCount;
            return;
          }

          for (int i = 0; i < resizedCount; i++)
            if (twig.MetaAt(Index(i)) != null) MetaCount++;
        }
      }

      Twig<T> Underlying { get; }

      ShrinkMethod Method { get; }

      int Index(int index)
      { return ArrayEx.Map(Method, Underlying.LeafCount, LeafCount, index); }



      public override MetaData CommonMetaData
      {
        // Computed lazily from the surviving leaves only, since dropped leaves may carry different
        // meta data; the lock is taken on the underlying twig.
        get
        {
          if (MetaCount == 0) return null;
          if (_commonMeta == null)
            lock (Underlying)
              _commonMeta = MetaData.FindCommonData(NonNullMetaData());
          return _commonMeta;
        }
      }

      private IEnumerable<MetaData> NonNullMetaData()
      {
        for (int i = 0; i < LeafCount; i++)
        {
          var meta = MetaAt(i);
          if (meta != null) yield return meta;
        }
      }

      public override Twig<T> ClearMetaData()
      {
        var t0 = Underlying.ClearMetaData();
        if (ReferenceEquals(t0, Underlying)) return this;
        return new ShrunkTwig(t0, LeafCount, Method);
      }
      public override Twig<T> RemoveMetaData(MetaName name)
      {
        Twig<T> t0 = Underlying.RemoveMetaData(name);
        return ReferenceEquals(t0, Underlying) ? this : new ShrunkTwig(t0, LeafCount, Method);
      }


      public override Type TightConstraint { get { return Constraint; } }
      public override Twig<TQ> Cast<TQ>() { return new Twig<TQ>.ShrunkTwig(Underlying.Cast<TQ>(), LeafCount, Method); }



      public override Pear<T> this[int index] { get { return Underlying[Index(index)]; } }
      public override T ItemAt(int index) { return Underlying.ItemAt(Index(index)); }
      public override MetaData MetaAt(int index) { return Underlying.MetaAt(Index(index)); }
      public override Type TypeAt(int index) { return Underlying.TypeAt(Index(index)); }
      public override bool NullAt(int index) { return Underlying.NullAt(Index(index)); }


      protected override T[] ToItemArrayInternal()
      {
        T[] items = Underlying.ToItemArrayInternal();
        if (items == null) return null;
        return items.ShrinkArray(LeafCount, Method);
      }

      protected override MetaData[] ToMetaArrayInternal()
      {
        MetaData[] meta = Underlying.ToMetaArrayInternal();
        if (meta == null) return null;
        return meta.ShrinkArray(LeafCount, Method);
      }

      protected override Boolean[] ToNullArrayInternal()
      {
        Boolean[] nulls = Underlying.ToNullArrayInternal();
        if (nulls == null) return null;
        return nulls.ShrinkArray(LeafCount, Method);
      }


      public override int NullCount { get; }

      public override int ItemCount { get; }

      public override int MetaCount { get; }

      public override int LeafCount { get; }
    }

    #endregion

    #region Enumeration
    /// <summary>
    /// Returns an IEnumerable for underlying items.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<T> Items
    {
      get
      {
        // The single-leaf and all-null branches read no array, so layouts without item arrays
        // still enumerate.
        if (LeafCount == 0) yield break;

        if (LeafCount == 1)
        {
          yield return ItemAt(0);
          yield break;
        }

        // All-null twigs yield default(T) once per leaf.
        if (NullCount == LeafCount)
        {
          for (int i = 0; i < LeafCount; i++)
            yield return default(T);
          yield break;
        }

        var items = ToItemArrayInternal();
        // Beyond those cases, a layout without an item array throws.
        if (items == null) throw new LoggedException("Twig.Items", "Twig without an item array.");
        for (int i = 0; i < items.Length; i++)
          yield return items[i];
      }
    }

    IEnumerable<Object> ITwig.Items
    {
      get
      {
        foreach (var item in Items)
          yield return item;
      }
    }

    /// <summary>
    /// Returns an IEnumerable for underlying items.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<T> NonNullItems
    {
      get
      {
        if (LeafCount == 0) yield break;
        if (NullCount == LeafCount) yield break;

        if (LeafCount == 1)
        {
          if (!NullAt(0)) yield return ItemAt(0);
          yield break;
        }

        var items = ToItemArrayInternal();
        if (items == null) throw new LoggedException("Twig.Items", "Twig without an item array.");
        // For reference-type layouts NullAt checks the stored value; for struct layouts it reads
        // the null array.
        for (int i = 0; i < items.Length; i++)
          if (!NullAt(i)) yield return items[i];
      }
    }

    IEnumerable<Object> ITwig.NonNullItems
    {
      get
      {
        foreach (var item in NonNullItems)
          yield return item;
      }
    }


    /// <summary>
    /// Returns an IEnumerable for underlying pears.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Pear<T>> Pears
    {
      get
      {
        if (LeafCount == 0) yield break;

        if (LeafCount == 1)
        {
          yield return this[0];
          yield break;
        }

        if (NullCount == LeafCount)
        {
          for (int i = 0; i < LeafCount; i++)
            yield return Pear<T>.Null;
          yield break;
        }

        for (int i = 0; i < LeafCount; i++)
          yield return this[i];
      }
    }

    IEnumerable<IPear> ITwig.Pears
    {
      get
      {
        foreach (Pear<T> item in Pears)
          yield return item;
      }
    }

    /// <summary>
    /// Returns an IEnumerable for underlying pears.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<Pear<T>> NonNullPears
    {
      get
      {
        if (LeafCount == 0) yield break;
        if (NullCount == LeafCount) yield break;

        if (LeafCount == 1)
        {
          if (!NullAt(0)) yield return this[0];
          yield break;
        }

        for (int i = 0; i < LeafCount; i++)
          if (!NullAt(i)) yield return this[i];
      }
    }

    IEnumerable<IPear> ITwig.NonNullPears
    {
      get
      {
        foreach (Pear<T> item in NonNullPears)
          yield return item;
      }
    }


    public Boolean TrueForItems(Predicate<T> predicate)
    {
      if (LeafCount == 0) return true;
      // An all-null twig is tested with a single predicate call on default(T).
      if (NullCount == LeafCount) return predicate(default(T));

      foreach (var item in Items)
        if (!predicate(item)) return false;

      return true;
    }

    public Boolean TrueForPears(Predicate<Pear<T>> predicate)
    {
      if (LeafCount == 0) return true;
      if (NullCount == LeafCount) return predicate(Pear<T>.Null);

      foreach (var pear in Pears)
        if (!predicate(pear)) return false;

      return true;
    }

    public Int32 CountItems(Predicate<T> predicate)
    {
      if (LeafCount == 0) return 0;
      // Either every leaf counts or none does, decided by one predicate call.
      if (NullCount == LeafCount) return predicate(default(T)) ? LeafCount : 0;

      Int32 outer = 0;
      foreach (var item in Items)
        if (predicate(item)) outer++;

      return outer;
    }

    public Int32 CountPears(Predicate<Pear<T>> predicate)
    {
      if (LeafCount == 0) return 0;
      // Decided by a single call on the null pear.
      if (NullCount == LeafCount) return predicate(Pear<T>.Null) ? LeafCount : 0;

      Int32 outer = 0;
      foreach (var pear in Pears)
        if (predicate(pear)) outer++;

      return outer;
    }

    #endregion

    #region Format

    /// <summary>
    /// Formats this twig into a supplied string builder.
    /// </summary>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    public void Format(TwigFormatStyle style, StringBuilder builder)
    {
      Format(this, style, builder);
    }

    /// <summary>
    /// Formats this twig into a supplied string builder.
    /// </summary>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="formatDelegate">Formatting delegate to format values</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    public void Format(TwigFormatStyle style, Func<T, string> formatDelegate, StringBuilder builder)
    {
      Format(this, style, formatDelegate, builder);
    }

    /// <summary>
    /// Formats this twig into a supplied string builder.
    /// </summary>
    /// <param name="formatting">Twig formatting options</param>
    /// <param name="formatDelegate">Formatting delegate to format values</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    public void Format(TwigFormatting formatting, Func<T, string> formatDelegate, StringBuilder builder)
    {
      Format(this, formatting, formatDelegate, builder);
    }

    /// <summary>
    /// Formats this twig into a supplied string builder.
    /// </summary>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="formatDelegate">Formatting delegate to format pears</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    public void Format(TwigFormatStyle style, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
    {
      Format(this, style, formatDelegate, builder);
    }

    /// <summary>
    /// Formats this twig into a supplied string builder.
    /// </summary>
    /// <param name="formatting">Twig formatting options</param>
    /// <param name="formatDelegate">Formatting delegate to format pears</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    public void Format(TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
    {
      Format(this, formatting, formatDelegate, builder);
    }

    void ITwig.Format(TwigFormatStyle style, StringBuilder builder)
    {
      ITypeAssistant assistant;
      TypeAssistantServer.FindOrMake(typeof(T), out assistant);
      // Looks up or creates a type assistant and uses its primary description for each value.
      Format(style, t => assistant.DescribePrimary(new Pear<T>(t)), builder);
    }

    void ITwig.Format(TwigFormatting formatting, StringBuilder builder)
    {
      ITypeAssistant assistant;
      TypeAssistantServer.FindOrMake(typeof(T), out assistant);
      Format(formatting, t => assistant.DescribePrimary(new Pear<T>(t)), builder);
    }


    #region Static Methods

    private static TwigFormatting StyleToFormatting(TwigFormatStyle style)
    {
      switch (style)
      {
        case TwigFormatStyle.Topology: return TwigFormatting.CreateTopologicalFormatting();
        case TwigFormatStyle.Array: return TwigFormatting.CreateArrayFormatting(true, true);
        case TwigFormatStyle.List: return TwigFormatting.CreateListFormatting(true, true);
        default: throw new ArgumentOutOfRangeException("Unknown formatting style: '" + style + "'");
      }
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatStyle style, StringBuilder builder)
    {
      Format(twig, StyleToFormatting(style), builder);
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="formatting">Twig formatting options</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatting formatting, StringBuilder builder)
    {
      Format(twig, formatting, arg =>
      {
        // Null values print the formatting's null text; without a type assistant ToString is used.
        if (arg == null) return formatting.NullFormat;

        var typeAssistant = TypeAssistantServer.Find<T>();
        if (typeAssistant == null) return arg.ToString();

        return typeAssistant.DescribePrimary(new Pear<T>(arg));

      }, builder);
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="formatDelegate">Formatting delegate to format values</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatStyle style, Func<T, string> formatDelegate, StringBuilder builder)
    {
      Format(twig, StyleToFormatting(style), formatDelegate, builder);
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="formatting">Twig formatting options</param>
    /// <param name="formatDelegate">Formatting delegate to format values</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatting formatting, Func<T, string> formatDelegate, StringBuilder builder)
    {
      Format(twig, formatting, (Pear<T> pear) =>
      {
        // Empty pears print the null text before the value delegate is reached, so the delegate
        // never sees a null pear.
        if (pear.IsEmpty) return formatting.NullFormat;
        return formatDelegate(pear.Item);
      }, builder);
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="style">Predefined formatting style</param>
    /// <param name="formatDelegate">Formatting delegate to format pears</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatStyle style, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
    {
      Format(twig, StyleToFormatting(style), formatDelegate, builder);
    }

    /// <summary>
    /// Formats a twig into a supplied string builder.
    /// </summary>
    /// <param name="twig">Twig to format</param>
    /// <param name="formatting">Twig formatting options</param>
    /// <param name="formatDelegate">Formatting delegate to format pears</param>
    /// <param name="builder">Builder to supply formatting upon.</param>
    internal static void Format(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, string> formatDelegate, StringBuilder builder)
    {
      if (twig == null) throw new ArgumentNullException("twig");
      if (formatting == null) throw new ArgumentNullException("formatting");
      if (formatDelegate == null) throw new ArgumentNullException("formatDelegate");
      if (builder == null) throw new ArgumentNullException("builder");

      switch (formatting.Style)
      {
        case TwigFormatStyle.Topology:
          FormatTopology(twig, formatting, builder);
          break;
        case TwigFormatStyle.Array:
          FormatArray(twig, formatting, formatDelegate, builder);
          break;
        case TwigFormatStyle.List:
          FormatList(twig, formatting, formatDelegate, builder);
          break;
        default:
          throw new ArgumentOutOfRangeException("Unknown formatting style: '" + formatting.Style + "'");
      }
    }

    /// <summary>
    /// Prints counts only, with nulls and metas omitted when zero; text longer than MaximumWidth is
    /// cut and ends in an ellipsis.
    /// </summary>
    private static void FormatTopology(ITwig twig, TwigFormatting formatting, StringBuilder builder)
    {
      string nullText = string.Empty;
      if (twig.NullCount > 0) nullText = string.Format(", nulls: {0}", twig.NullCount);

      string metaText = string.Empty;
      if (twig.MetaCount > 0) metaText = string.Format(", metas: {0}", twig.MetaCount);

      string line = new string(' ', formatting.LeadingSpaces);
      line += string.Format("items: {0}{1}{2}", twig.LeafCount, nullText, metaText);
      // Truncation keeps MaximumWidth - 1 characters plus the ellipsis, so the line is exactly
      // MaximumWidth long.
      if (line.Length > formatting.MaximumWidth)
        line = line.Substring(0, formatting.MaximumWidth - 1) + "…";

      builder.Append(line);
    }

    private static void FormatArray(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, String> formatDelegate, StringBuilder builder)
    {
      var symbols = new Prose.SequenceSymbols("(", ")", ",", "…");
      // The width given for the sequence excludes the leading indent added just below.
      string formatted = Prose.ComposeSequence(twig.Pears.ToArray(), formatDelegate, Prose.SequenceTrimming.TrimAtPenultimateElement, symbols, formatting.MaximumWidth - formatting.LeadingSpaces);
      builder.Append(new string(' ', formatting.LeadingSpaces));
      builder.Append(formatted);
    }

    private static void FormatList(Twig<T> twig, TwigFormatting formatting, Func<Pear<T>, String> formatDelegate, StringBuilder builder)
    {
      int indexLength = 0;
      if (formatting.IncludeIndices)
        indexLength = string.Format(formatting.IndexFormat, twig.LeafCount - 1).Length;

      int nudge = twig.LeafCount;
      // When null items are hidden, only value items count towards the line limit.
      if (!formatting.IncludeNullItems) nudge = twig.ItemCount;

      bool limited = nudge > formatting.MaximumLines;
      int drawn = 0;
      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (!formatting.IncludeNullItems && twig.NullAt(i)) continue;

        // At MaximumLines - 2 drawn lines, a vertical ellipsis and then the last visible item are
        // printed, so the output stays within MaximumLines.
        if (limited && drawn == formatting.MaximumLines - 2)
        {
          builder.AppendLine("⁞");

          // Searches back from the end for the last item that would be shown, skipping hidden
          // nulls.
          for (int j = twig.LeafCount - 1; j > i; j--)
            if (formatting.IncludeNullItems || !twig.NullAt(j))
            {
              builder.AppendLine(FormatListItem(twig, j, indexLength, formatting, formatDelegate));
              return;
            }

          return;
        }

        builder.AppendLine(FormatListItem(twig, i, indexLength, formatting, formatDelegate));
        drawn += 1;
      }
    }


    private static string FormatListItem(Twig<T> twig, int index, int indexLength, TwigFormatting formatting, Func<Pear<T>, string> formatDelegate)
    {
      string line = new string(' ', formatting.LeadingSpaces);
      string idx = string.Empty;

      if (formatting.IncludeIndices)
      {
        idx = string.Format(formatting.IndexFormat, index).PadLeft(indexLength);
      }

      string item;
      string meta = string.Empty;

      var pear = twig[index];
      if (pear.IsEmpty)
      {
        if (!formatting.IncludeNullItems) return string.Empty;
        item = string.Format(formatting.NullFormat, Naming.Format<T>(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower));
      }
      else
      {
        item = formatDelegate(pear);
        // Meta data is appended only when the line without it still fits within the maximum width.
        if (line.Length + idx.Length + item.Length < formatting.MaximumWidth && formatting.IncludeMetaData && !pear.Meta.IsNullOrEmpty())
          meta = pear.Meta.ToString(formatting.MetaFormat);
      }

      line = line + idx + item + meta;
      // The whole line, including meta, is cut to MaximumWidth with a trailing ellipsis.
      if (line.Length > formatting.MaximumWidth)
        line = line.Substring(0, formatting.MaximumWidth - 1) + "…";

      return line;
    }

    #endregion

    #endregion
  }
}
