using System;
using System.Linq;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Prose;

using Rhino.Geometry;

namespace Grasshopper.Data
{
  /// <summary>
  /// Represents an untyped stencil.
  /// </summary>
  interface IStencil
  {
    void SetItem(int twigIndex, int itemIndex, object item);
    void SetItem(int twigIndex, int itemIndex, object item, MetaData meta);
    void SetPear(int twigIndex, int itemIndex, IPear pear);
    void SetTwig(int twigIndex, ITwig twig);
    void SetArray(int twigIndex, Array items);
    void SetArray(int twigIndex, Array items, MetaData[] metas);
    void SetArray(int twigIndex, Array items, MetaData[] metas, bool[] nulls);
    void SetTree(int pathIndex, ITree tree);

    Access StencilAccess { get; }

    ITree ToTree();
  }

  /// <summary>
  /// Represents a strongly-typed stencil.
  /// </summary>
  interface IStencil<T> : IStencil
  {
    void SetItem(int twigIndex, int itemIndex, T item);
    void SetItem(int twigIndex, int itemIndex, T item, MetaData meta);
    void SetPear(int twigIndex, int itemIndex, Pear<T> pear);
    void SetTwig(int twigIndex, Twig<T> twig);
    void SetTree(int pathIndex, ITree tree);

    Access StencilAccess { get; }

    Tree<T> ToTreeOfT();
  }

  /// <summary>
  /// Untyped stencil used to build trees containing individual items.
  /// </summary>
  sealed class StencilForItems : Stencil
  {
    readonly object[][] _items;
    readonly bool[][] _nulls;
    readonly MetaData[][] _metas;

    public StencilForItems(Paths paths, int[] lengths)
      : base(paths)
    {
      // Each path needs exactly one length, since path i gets a twig of lengths[i] slots.
      if (paths.Length != lengths.Length)
        throw new ArgumentException("Path and length arrays must be of equal size.");

      _items = new object[_paths.Length][];
      _metas = new MetaData[_paths.Length][];
      _nulls = new bool[_paths.Length][];

      for (int i = 0; i < _items.Length; i++)
      {
        _items[i] = new object[lengths[i]];
        _metas[i] = new MetaData[lengths[i]];
        // Every slot starts flagged as null, so any item never assigned ends up as a null entry in
        // the finished tree.
        _nulls[i] = Grasshopper.Extensions.ArrayEx.Create(true, lengths[i]);
      }
    }

    public override Access StencilAccess
    {
      get { return Access.Item; }
    }

    public override void SetItem(int twigIndex, int itemIndex, object item, MetaData meta)
    {
      // A null item is ignored rather than stored, so the slot keeps whatever it held before;
      // slots never written stay null because the null map starts all true.
      if (item is null) return;

      MetaData old = _metas[twigIndex][itemIndex];
      // Existing metadata survives: with no new meta the old one is reused, otherwise the two are
      // merged with MergeBehaviour.Keep.
      if (meta is null) meta = old;
      else if (old is object) meta = meta.Merge(old, MergeBehaviour.Keep);

      _items[twigIndex][itemIndex] = item;
      _metas[twigIndex][itemIndex] = meta;
      _nulls[twigIndex][itemIndex] = false;
    }

    public override ITree ToTree()
    {
      return Garden.ITreeFromArrays(_paths, _items, _metas, _nulls);
    }
  }

  /// <summary>
  /// Untyped stencil used to build a tree by constructing data twigs.
  /// </summary>
  sealed class StencilForTwigs : Stencil
  {
    readonly ITwig[] _twigs;

    public StencilForTwigs(Paths paths)
      : base(paths)
    {
      // Paths that are never given a twig keep a null entry until SetTwig is called for them.
      _twigs = Grasshopper.Extensions.ArrayEx.Create<ITwig>(null, _paths.Length);
    }

    public override Access StencilAccess
    {
      get { return Access.Twig; }
    }

    public override void SetTwig(int twigIndex, ITwig twig)
    {
      // A null twig is stored as an empty twig, so ToTree never sees a null branch for a path that
      // was set.
      _twigs[twigIndex] = twig ?? Garden.ITwigEmpty();
    }

    public override ITree ToTree()
    {
      return Garden.ITreeFromITwigs(_paths, _twigs);
    }
  }

  /// <summary>
  /// Untyped stencil used to build a tree by appending data trees.
  /// </summary>
  sealed class StencilForTrees : Stencil
  {
    readonly ITree[] _trees;

    public StencilForTrees(Paths paths)
      : base(paths)
    {
      // Slots default to null; a path with no SetTree call leaves a null entry for MergeITrees.
      _trees = new ITree[paths.Length];
    }

    public override Access StencilAccess
    {
      get { return Access.Tree; }
    }

    public override void SetTree(int pathIndex, ITree tree)
    {
      _trees[pathIndex] = tree;
    }

    public override ITree ToTree()
    {
      return Garden.MergeITrees(_trees);
    }
  }

  /// <summary>
  /// Represents a stencil that can be used to efficiently construct a Grasshopper data tree.
  /// </summary>
  abstract class Stencil<T> : IStencil<T>
  {
    protected readonly Paths _paths;

    /// <summary>
    /// Set a value in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="itemIndex">Index of the item inside the data twig.</param>
    /// <param name="item">Value to insert.</param>
    public abstract void SetItem(int twigIndex, int itemIndex, T item);

    /// <summary>
    /// Set a value in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="itemIndex">Index of the item inside the data twig.</param>
    /// <param name="item">Value to insert.</param>
    /// <param name="meta">Meta data payload.</param>
    public abstract void SetItem(int twigIndex, int itemIndex, T item, MetaData meta);

    /// <summary>
    /// Set a value in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="itemIndex">Index of the item inside the data twig.</param>
    /// <param name="pear">Value to insert.</param>
    public abstract void SetPear(int twigIndex, int itemIndex, Pear<T> pear);

    /// <summary>
    /// Set a null item in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="itemIndex">Index of the item inside the data twig.</param>
    public virtual void SetNull(int twigIndex, int itemIndex)
    {
      SetPear(twigIndex, itemIndex, Pear<T>.Null);
    }


    /// <summary>
    /// Overwrite an entire branch in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="twig">Value to insert.</param>
    public abstract void SetTwig(int twigIndex, Twig<T> twig);

    /// <summary>
    /// Overwrite an entire branch in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="items">Values to insert.</param>
    public virtual void SetArray(int twigIndex, T[] items)
    {
      SetArray(twigIndex, items, null, null);
    }

    /// <summary>
    /// Overwrite an entire branch in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="items">Values to insert.</param>
    /// <param name="metas">Meta data payload.</param>
    public virtual void SetArray(int twigIndex, T[] items, MetaData[] metas)
    {
      SetArray(twigIndex, items, metas, null);
    }

    /// <summary>
    /// Overwrite an entire branch in a data tree.
    /// </summary>
    /// <param name="twigIndex">Index of the path inside the data tree.</param>
    /// <param name="items">Values to insert.</param>
    /// <param name="metas">Meta data payload.</param>
    /// <param name="nulls">Explicit null map. Pass null to extract nulls automatically from the array.</param>
    public virtual void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls)
    {
      SetTwig(twigIndex, Garden.TwigFromList(items, metas, nulls));
    }


    /// <summary>
    /// Overwrite an entire tree
    /// </summary>
    /// <param name="pathIndex">Index of the path inside the data tree.</param>
    /// <param name="tree">Tree to insert.</param>
    public abstract void SetTree(int pathIndex, ITree tree);


    public abstract Access StencilAccess
    {
      get;
    }

    /// <summary>
    /// Converts this stencil into a Tree, emptying it in the process.
    /// </summary>
    /// <returns>Data tree with its contents.</returns>
    public abstract Tree<T> ToTreeOfT();


    /// <summary>
    /// Every derived stencil relies on _paths being non-null.
    /// </summary>
    protected Stencil(Paths paths)
    {
      if (paths is null) throw new ArgumentNullException("paths");
      this._paths = paths;
    }

    /// <summary>
    /// Untyped entry points route null to SetNull and cast everything else to T; a value of the
    /// wrong type throws InvalidCastException from the cast.
    /// </summary>
    void IStencil.SetItem(int twigIndex, int itemIndex, object item)
    {
      if (item is null) SetNull(twigIndex, itemIndex);
      else SetItem(twigIndex, itemIndex, (T)item);
    }

    void IStencil.SetItem(int twigIndex, int itemIndex, object item, MetaData meta)
    {
      if (item is null) SetNull(twigIndex, itemIndex);
      else SetPear(twigIndex, itemIndex, new Pear<T>((T)item, meta));
    }

    void IStencil.SetPear(int twigIndex, int itemIndex, IPear pear)
    {
      // An empty pear is treated as a null item rather than converted.
      if (pear.IsEmpty)
      {
        SetNull(twigIndex, itemIndex);
      }
      else
      {
        Pear<T> p = pear.ToType<T>();
        SetPear(twigIndex, itemIndex, p);
      }
    }

    void IStencil.SetTwig(int twigIndex, ITwig twig)
    {
      // Twigs of another type are rejected with a readable message naming both types instead of a
      // raw cast failure.
      if (Garden.TryCast(twig, out Twig<T> t)) SetTwig(twigIndex, t);
      else ThrowTypeMismatchException(twig.Constraint);
    }

    void IStencil.SetArray(int twigIndex, Array items)
    {
      // Only arrays that Garden.TryCast accepts as T[] are forwarded; the message names the
      // provided array's element type.
      if (Garden.TryCast(items, out T[] t)) SetArray(twigIndex, t);
      else ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    void IStencil.SetArray(int twigIndex, Array items, MetaData[] metas)
    {
      if (Garden.TryCast(items, out T[] t)) SetArray(twigIndex, t, metas);
      else ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    void IStencil.SetArray(int twigIndex, Array items, MetaData[] metas, bool[] nulls)
    {
      if (Garden.TryCast(items, out T[] t)) SetArray(twigIndex, t, metas, nulls);
      else ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    private void ThrowTypeMismatchException(Type provided)
    {
      string gotten = Types.Naming.Format(provided, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      string expectation = Types.Naming.Format(typeof(T), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      throw new Exception($"Data of type '{gotten}' cannot be assigned to an output of type '{expectation}'.");
    }

    /// <summary>
    /// Converts this stencil into a Tree, emptying it in the process.
    /// </summary>
    /// <returns>Data tree with collected information.</returns>
    public virtual ITree ToTree()
    {
      // The typed tree is returned as an ITree; subclasses may override to produce an untyped tree
      // instead.
      return ToTreeOfT();
    }
  }

  /// <summary>
  /// Stencil used to build trees containing individual items.
  /// </summary>
  sealed class StencilForItems<T> : Stencil<T>
  {
    readonly T[][] _items;
    readonly bool[][] _nulls;
    readonly MetaData[][] _metas;

    public StencilForItems(Paths paths, int[] lengths)
      : base(paths)
    {
      if (paths.Length != lengths.Length)
        throw new ArgumentException("Path and length arrays must be of equal size.");

      _items = new T[_paths.Length][];
      _metas = new MetaData[_paths.Length][];
      _nulls = new bool[_paths.Length][];

      for (int i = 0; i < _items.Length; i++)
      {
        _items[i] = new T[lengths[i]];
        _metas[i] = new MetaData[lengths[i]];
        _nulls[i] = Grasshopper.Extensions.ArrayEx.Create(true, lengths[i]);
      }
    }

    public override Access StencilAccess
    {
      get { return Access.Item; }
    }

    public override void SetItem(int twigIndex, int itemIndex, T item)
    {
      SetItem(twigIndex, itemIndex, item, null);
    }
    public override void SetItem(int twigIndex, int itemIndex, T item, MetaData meta)
    {
      // Same merge rule as the untyped stencil: a null meta keeps the old one, otherwise the new
      // meta is merged over the old with Keep.
      MetaData old = _metas[twigIndex][itemIndex];
      if (meta is null) meta = old;
      else if (old is object) meta = meta.Merge(old, MergeBehaviour.Keep);

      _items[twigIndex][itemIndex] = item;
      _metas[twigIndex][itemIndex] = meta;
      // Unlike the untyped stencil, a null item is stored and marked null here instead of being
      // ignored.
      _nulls[twigIndex][itemIndex] = item is null;
    }

    public override void SetPear(int twigIndex, int itemIndex, Pear<T> pear)
    {
      // An empty pear clears the slot, dropping its metadata, exactly like SetNull.
      if (pear.IsEmpty)
      {
        _nulls[twigIndex][itemIndex] = true;
        _items[twigIndex][itemIndex] = default(T);
        _metas[twigIndex][itemIndex] = null;
      }
      else
      {
        // The merge is done here and then again inside SetItem against the same old meta; Keep
        // merging should make the second pass settle on the same result.
        MetaData meta = pear.Meta;
        MetaData old = _metas[twigIndex][itemIndex];
        if (meta is null) meta = old;
        else if (old is object) meta = meta.Merge(old, MergeBehaviour.Keep);
        SetItem(twigIndex, itemIndex, pear.Item, meta);
      }
    }

    public override void SetNull(int twigIndex, int itemIndex)
    {
      _nulls[twigIndex][itemIndex] = true;
      _items[twigIndex][itemIndex] = default(T);
      _metas[twigIndex][itemIndex] = null;
    }

    public override void SetTwig(int twigIndex, Twig<T> twig)
    {
      // Item stencils accept only single values; any twig, array or tree input throws.
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items)
    {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items, MetaData[] metas)
    {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls)
    {
      throw new Exception("This stencil is not set up to accept entire twigs.");
    }

    public override void SetTree(int pathIndex, ITree tree)
    {
      throw new Exception("This stencil is not set up to accept entire sub-trees.");
    }

    public override ITree ToTree()
    {
      // When T is object, the tree is built as untyped twigs so each item keeps its runtime type
      // rather than becoming a Tree<object>.
      if (typeof(T) == typeof(object))
      {
        ITwig[] array = new ITwig[_items.Length];

        for (int i = 0; i < _items.Length; i++)
        {
          ITwig twig = Garden.ITwigFromList(_items[i], _metas?[i], _nulls?[i]);
          array[i] = twig;
        }

        Paths mypaths = null;
        // The paths are copied so the returned tree does not share this stencil's Paths instance.
        if (this._paths != null) mypaths = new Paths(_paths);
        else mypaths = Paths.CreateConsecutive(array.Length, Path.Zero, 0);

        return Garden.ITreeFromITwigs(mypaths, array);
      }

      return base.ToTree();
    }

    public override Tree<T> ToTreeOfT()
    {
      return Garden.TreeFromArrays(_paths, _items, _metas, _nulls);
    }
  }

  /// <summary>
  /// Stencil used to build a tree by constructing data trees.
  /// </summary>
  sealed class StencilForTwigs<T> : Stencil<T>
  {
    readonly Twig<T>[] _twigs;

    public StencilForTwigs(Paths paths)
      : base(paths)
    {
      // Every path starts with an empty twig, so unset paths yield empty branches rather than
      // missing ones.
      _twigs = Grasshopper.Extensions.ArrayEx.Create(Twig<T>.Empty, _paths.Length);
    }

    public override Access StencilAccess
    {
      get { return Access.Twig; }
    }

    public override void SetItem(int twigIndex, int itemIndex, T item)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetItem(int twigIndex, int itemIndex, T item, MetaData meta)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetPear(int twigIndex, int itemIndex, Pear<T> pear)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetTwig(int twigIndex, Twig<T> twig)
    {
      _twigs[twigIndex] = twig ?? Twig<T>.Empty;
    }

    public override void SetTree(int pathIndex, ITree tree)
    {
      throw new Exception("This stencil is not set up to accept entire sub-trees.");
    }

    public override Tree<T> ToTreeOfT()
    {
      return Garden.TreeFromTwigs(_paths, _twigs);
    }
  }

  /// <summary>
  /// Stencil used to build a tree by appending data trees.
  /// </summary>
  sealed class StencilForTrees<T> : Stencil<T>
  {
    readonly Tree<T>[] _trees;

    public StencilForTrees(Paths paths)
      : base(paths)
    {
      // Every slot starts with an empty tree so the merge has no null entries for paths that were
      // never set.
      _trees = ArrayEx.Create(Garden.TreeEmpty<T>(), paths.Length);
    }

    public override Access StencilAccess
    {
      get { return Access.Tree; }
    }

    public override void SetItem(int twigIndex, int itemIndex, T item)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetItem(int twigIndex, int itemIndex, T item, MetaData meta)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetPear(int twigIndex, int itemIndex, Pear<T> pear)
    {
      throw new Exception("This stencil is not set up to handle individual values.");
    }

    public override void SetTwig(int twigIndex, Twig<T> twig)
    {
      throw new Exception("This stencil is not set up to handle entire twigs.");
    }

    public override void SetTree(int pathIndex, ITree tree)
    {
      // The incoming tree is moved under this stencil's path before being stored, so sub-trees
      // from different indices do not collide when merged.
      tree = tree.WithPathPrefix(_paths[pathIndex]);
      // A tree already of type T is stored directly, but execution still continues into the
      // conversion below, which overwrites the same slot.
      if (tree is Tree<T> t) _trees[pathIndex] = t;

      var r = new ConversionRecord();
      // Conversion is not cancellable here, and its ConversionRecord is created but not read
      // afterwards.
      t = tree.TryConvert<T>(System.Threading.CancellationToken.None, r);
      if (t is object) _trees[pathIndex] = t;
      else throw new InvalidCastException($"Tree<{tree.Type}> could not be converted into Tree<{typeof(T).Name}>.");
    }

    public override ITree ToTree()
    {
      // Both the untyped and typed results merge all stored sub-trees in index order.
      return Garden.MergeTrees(_trees);
    }

    public override Tree<T> ToTreeOfT()
    {
      return Garden.MergeTrees(_trees);
    }
  }
}
