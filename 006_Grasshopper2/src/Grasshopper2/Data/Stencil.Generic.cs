using System;
using Grasshopper2.Parameters;
using Grasshopper2.Data.Meta;
using System.Threading;
using Grasshopper2.Extensions;
using static Grasshopper2.Types.Naming;

namespace Grasshopper2.Data {
  /// <summary>
  /// Defines a blueprint for constructing a tree or data management.
  /// </summary>
  /// <typeparam name="T">Forced item type.</typeparam>
  internal abstract class Stencil<T> : IStencil<T>, IStencil {
    protected readonly Paths _paths;

    protected Stencil(Paths paths) {
      // The typed stencils index into these paths, so a null value is rejected once here.
      _paths = paths ?? throw new ArgumentNullException(nameof(paths));
    }

    /// <summary>
    /// Hints what kind of references this stencil expects.
    /// </summary>
    public abstract Access StencilAccess { get; }

    /// <summary>
    /// Set a single item at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="item">Item or null.</param>
    public abstract void SetItem(int twigIndex, int itemIndex, T item);

    /// <summary>
    /// Set a single item at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="item">Item or null.</param>
    /// <param name="meta">MetaData or null.</param>
    public abstract void SetItem(int twigIndex, int itemIndex, T item, MetaData meta);

    /// <summary>
    /// Set a single pear at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="itemIndex">Zero based item index.</param>
    /// <param name="pear">Pear or null.</param>
    public abstract void SetPear(int twigIndex, int itemIndex, Pear<T> pear);

    /// <summary>
    /// Sets a single item to null.
    /// </summary>
    public virtual void SetNull(int twigIndex, int itemIndex) {
      // Subclasses whose SetPear clears the slot on null get clearing behaviour from this default.
      SetPear(twigIndex, itemIndex, null);
    }

    /// <summary>
    /// Set an entire twig at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero based twig index.</param>
    /// <param name="twig">Twig or null, in which case the current item will be nulled.</param>
    public abstract void SetTwig(int twigIndex, Twig<T> twig);

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">An array of items. Can be null, if nulls is given.</param>
    public virtual void SetArray(int twigIndex, T[] items) {
      SetArray(twigIndex, items, null, null);
    }

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">An array of items. Can be null, if nulls is given.</param>
    /// <param name="metas">An array of meta data. Must be the same length as items. Can be null.</param>
    public virtual void SetArray(int twigIndex, T[] items, MetaData[] metas) {
      SetArray(twigIndex, items, metas, null);
    }

    /// <summary>
    /// Set an array of items at a precise location within a tree.
    /// </summary>
    /// <param name="twigIndex">Zero-based branch index.</param>
    /// <param name="items">An array of items. Can be null, if nulls is given.</param>
    /// <param name="metas">An array of meta data. Must be the same length as items. Can be null.</param>
    /// <param name="nulls">A boolean array. If an item is null, then its corresponding boolean flag must be true. Can be null.</param>
    public virtual void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls) {
      // The typed array overloads all end up in SetTwig, so a stencil that overrides SetTwig to
      // throw must also override these.
      SetTwig(twigIndex, Garden.TwigFromList(items, metas, nulls));
    }

    //
    // Non typed implementations.
    //

    void IStencil.SetItem(int twigIndex, int itemIndex, object item) {
      // Null goes to SetNull rather than through the cast, which also lets value-type T clear a
      // slot.
      if (item == null) {
        SetNull(twigIndex, itemIndex);
        return;
      }
      // A non-null item of the wrong type throws InvalidCastException here; it does not produce
      // the formatted mismatch message.
      SetItem(twigIndex, itemIndex, (T)item);
    }

    void IStencil.SetItem(int twigIndex, int itemIndex, object item, MetaData meta) {
      if (item == null) {
        SetNull(twigIndex, itemIndex);
        return;
      }
      // The item and meta are combined into a pear so that the typed SetPear can merge meta.
      SetPear(twigIndex, itemIndex, Pear<T>.Create((T)item, meta));
    }

    void IStencil.SetPear(int twigIndex, int itemIndex, IPear pear) {
      if (pear == null) {
        SetNull(twigIndex, itemIndex);
        return;
      }
      SetPear(twigIndex, itemIndex, Pear.ToType<T>(pear));
    }

    void IStencil.SetTwig(int twigIndex, ITwig twig) {
      // A twig that is already of type T is used directly without a conversion.
      if (Garden.TryCast(twig, out Twig<T> match)) {
        SetTwig(twigIndex, match);
        return;
      }

      // Conversion is tried next; a null result means it failed and leads to the mismatch
      // exception.
      Twig<T> typed = twig.TryConvert<T>(CancellationToken.None);
      if (typed != null) {
        SetTwig(twigIndex, typed);
        return;
      }

      ThrowTypeMismatchException(twig.Constraint);
    }

    void IStencil.SetArray(int twigIndex, System.Array items) {
      // Only an array of exactly T is accepted; element conversion is not attempted for arrays.
      if (Garden.TryCast(items, out T[] match)) {
        SetArray(twigIndex, match);
        return;
      }

      ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    void IStencil.SetArray(int twigIndex, System.Array items, MetaData[] metas) {
      if (Garden.TryCast(items, out T[] match)) {
        SetArray(twigIndex, match, metas);
        return;
      }

      ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    void IStencil.SetArray(int twigIndex, System.Array items, MetaData[] metas, bool[] nulls) {
      if (Garden.TryCast(items, out T[] match)) {
        SetArray(twigIndex, match, metas, nulls);
        return;
      }

      ThrowTypeMismatchException(items.GetType().GetElementType());
    }

    private void ThrowTypeMismatchException(Type provided) {
      // Both type names are formatted in the same singular, lowercase, article-free form so that
      // the message reads consistently.
      string prettyProbidedName = provided.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
      string prettyForcedName = typeof(T).Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

      throw new Exception($"Data of type '{prettyProbidedName}' cannot be assigned to an output of type '{prettyForcedName}'.");
    }

    /// <summary>
    /// Set a tree at a precise location in the current tree.
    /// </summary>
    /// <param name="pathIndex">Position within the paths property of a stencil, which indicates the writing location of this tree.</param>
    /// <param name="tree">Any type of tree</param>
    public abstract void SetTree(int pathIndex, ITree tree);

    /// <summary>
    /// Converts the stencil to a tree.
    /// </summary>
    public virtual ITree ToTree() {
      // The non-generic call routes to the typed result; item stencils over object override this.
      return ToTreeOfT();
    }

    /// <summary>
    /// Converts the stencil to a tree.
    /// </summary>
    public abstract Tree<T> ToTreeOfT();
  }
}
