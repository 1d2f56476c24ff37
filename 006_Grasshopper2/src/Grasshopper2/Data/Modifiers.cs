/*
 * Holds a set of tree modifiers (graft, flatten, reverse, sort, randomise, trim depth, removals
 * and path rewrites) and applies them to generic and untyped data trees. The flags never change
 * after construction. Each With/Without method returns either the same object, when the flag
 * already has the requested value, or a new copy built through Set and the private constructor.
 * Apply first asks WillAffectTree whether any active flag would change the tree and returns the
 * input as is if not; otherwise it runs the individual Apply steps in a fixed order, checking the
 * cancellation token between groups. Store and the reader constructor round-trip the flags,
 * writing only non-default values, while the hash code and icon set are computed lazily and cached
 * in private fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Compared by value through Equals and GetHashCode, so two separately built instances with the
  /// same flags are interchangeable as keys; stored and read through the IStorable members under
  /// the id in the IoId attribute.
  /// </summary>
  [IoId("00000000-d22a-4b09-92af-cec49036f042")]
  public sealed class Modifiers : IEquatable<Modifiers>, IStorable
  {
    /// <summary>
    /// Cached hash from GetHashCode; 0 means not yet computed, so a flag string whose hash happens
    /// to be 0 is recomputed on every call. Equals also reads this field.
    /// </summary>
    private int _hash;
    /// <summary>
    /// Icon set built on the first read of Icons; null until then.
    /// </summary>
    private ModifierIcons? _icons;

    /// <summary>
    /// All flags default to off and Trim to 0, which is exactly the state of Empty. Only Set and
    /// the Empty initialiser call this constructor.
    /// </summary>
    private Modifiers(
      bool graft = false,
      bool flatten = false,
      bool reverse = false,
      bool simplify = false,
      bool renumber = false,
      bool increment = false,
      int trim = 0,
      bool removeEmpty = false,
      bool removeNulls = false,
      bool removeMetas = false,
      bool removeInvalid = false,
      bool randomise = false,
      bool sort = false)
    {
      // Only negative depths are rejected; 0 means no trimming, and any positive depth is
      // accepted.
      if (trim < 0)
      {
        throw new ArgumentException("Trim may not be a negative value.");
      }

      Trim = trim;
      Sort = sort;
      Graft = graft;
      Flatten = flatten;
      Reverse = reverse;
      Simplify = simplify;
      Renumber = renumber;
      Increment = increment;
      Randomise = randomise;
      RemoveMetaData = removeMetas;
      RemoveNullItems = removeNulls;
      RemoveEmptyTwigs = removeEmpty;
      RemoveInvalidItems = removeInvalid;
    }


    /// <summary>
    /// Each missing entry falls back to the same default the private constructor uses, matching
    /// Store, which omits default values; a stream written with all flags off therefore reads back
    /// as an empty set.
    /// </summary>
    public Modifiers(IReader reader)
    {
      Trim = reader.TryRead(Name.Trim, 0);
      Sort = reader.TryRead(Name.Sort, false);
      Graft = reader.TryRead(Name.Graft, false);
      Flatten = reader.TryRead(Name.Flatten, false);
      Reverse = reader.TryRead(Name.Reverse, false);
      Simplify = reader.TryRead(Name.Simplify, false);
      Renumber = reader.TryRead(Name.Renumber, false);
      Increment = reader.TryRead(Name.Increment, false);
      Randomise = reader.TryRead(Name.Randomise, false);
      RemoveMetaData = reader.TryRead(Name.RemoveMetaData, false);
      RemoveNullItems = reader.TryRead(Name.RemoveNullItems, false);
      RemoveEmptyTwigs = reader.TryRead(Name.RemoveEmptyTwigs, false);
      RemoveInvalidItems = reader.TryRead(Name.RemoveInvalidItems, false);
    }


    /// <summary>
    /// Writes an entry only when its value differs from the default (false, or 0 for Trim), and the
    /// reader constructor supplies those defaults for any absent names.
    /// </summary>
    public void Store(IWriter writer)
    {

      if (Trim != 0)
      {
        writer.Integer32(Name.Trim, Trim);
      }

      if (Sort)
      {
        writer.Boolean(Name.Sort, Sort);
      }

      if (Graft)
      {
        writer.Boolean(Name.Graft, Graft);
      }

      if (Flatten)
      {
        writer.Boolean(Name.Flatten, Flatten);
      }

      if (Reverse)
      {
        writer.Boolean(Name.Reverse, Reverse);
      }

      if (Simplify)
      {
        writer.Boolean(Name.Simplify, Simplify);
      }

      if (Renumber)
      {
        writer.Boolean(Name.Renumber, Renumber);
      }

      if (Increment)
      {
        writer.Boolean(Name.Increment, Increment);
      }

      if (Randomise)
      {
        writer.Boolean(Name.Randomise, Randomise);
      }

      if (RemoveMetaData)
      {
        writer.Boolean(Name.RemoveMetaData, RemoveMetaData);
      }

      if (RemoveNullItems)
      {
        writer.Boolean(Name.RemoveNullItems, RemoveNullItems);
      }

      if (RemoveEmptyTwigs)
      {
        writer.Boolean(Name.RemoveEmptyTwigs, RemoveEmptyTwigs);
      }

      if (RemoveInvalidItems)
      {
        writer.Boolean(Name.RemoveInvalidItems, RemoveInvalidItems);
      }
    }


    /// <summary>
    /// True when every flag is off and Trim is 0, the same state as Empty. Icons uses it to skip
    /// building any icons.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if (Graft || Flatten || Reverse || Simplify || Renumber || Increment || Randomise || Sort)
        {
          return false;
        }

        if (RemoveMetaData || RemoveEmptyTwigs || RemoveNullItems || RemoveInvalidItems)
        {
          return false;
        }

        if (Trim != 0)
        {
          return false;
        }

        return true;
      }
    }
    public bool Graft { get; }
    public bool Flatten { get; }
    public bool Reverse { get; }
    public bool Simplify { get; }
    /// <summary>
    /// Trim depth; 0 disables trimming, and the private constructor refuses negative values.
    /// </summary>
    public int Trim { get; }
    public bool Renumber { get; }
    public bool Increment { get; }
    public bool Randomise { get; }
    public bool Sort { get; }
    public bool RemoveEmptyTwigs { get; }
    public bool RemoveNullItems { get; }
    public bool RemoveInvalidItems { get; }
    public bool RemoveMetaData { get; }

    /// <summary>
    /// Builds a copy in which every null argument keeps the current value; e.g. Set(sort: true) on
    /// an instance with Graft on yields one with both Graft and Sort on. The collapse argument
    /// feeds Trim, so the constructor's negative-trim check still applies.
    /// </summary>
    private Modifiers Set(
      bool? graft = null,
      bool? flatten = null,
      bool? reverse = null,
      bool? simplify = null,
      bool? renumber = null,
      bool? increment = null,
      int? collapse = null,
      bool? removeEmpty = null,
      bool? removeNulls = null,
      bool? removeMetas = null,
      bool? removeInvalid = null,
      bool? randomise = null,
      bool? sort = null)
    {
      sort ??= Sort;
      graft ??= Graft;
      flatten ??= Flatten;
      reverse ??= Reverse;
      simplify ??= Simplify;
      renumber ??= Renumber;
      increment ??= Increment;
      collapse ??= Trim;
      randomise ??= Randomise;
      removeMetas ??= RemoveMetaData;
      removeNulls ??= RemoveNullItems;
      removeEmpty ??= RemoveEmptyTwigs;
      removeInvalid ??= RemoveInvalidItems;

      return new Modifiers(
        graft.Value,
        flatten.Value,
        reverse.Value,
        simplify.Value,
        renumber.Value,
        increment.Value,
        collapse.Value,
        removeEmpty.Value,
        removeNulls.Value,
        removeMetas.Value,
        removeInvalid.Value,
        randomise.Value,
        sort.Value);
    }

    /// <summary>
    /// Like the other With/Without methods, returns this when the flag already has the requested
    /// value, so no new object is made and the cached hash and icons are reused.
    /// </summary>
    public Modifiers WithRandomise()
    {
      if (Randomise)
      {
        return this;
      }

      return Set(randomise: true);
    }

    public Modifiers WithoutRandomise()
    {
      if (Randomise is false)
      {
        return this;
      }

      return Set(randomise: false);
    }

    public Modifiers WithSorting()
    {
      if (Sort)
      {
        return this;
      }

      return Set(sort: true);
    }

    public Modifiers WithoutSorting()
    {
      if (Sort is false)
      {
        return this;
      }

      return Set(sort: false);
    }

    public Modifiers WithGrafting()
    {
      if (Graft)
      {
        return this;
      }

      return Set(graft: true);
    }

    public Modifiers WithoutGrafting()
    {
      if (Graft is false)
      {
        return this;
      }

      return Set(graft: false);
    }

    public Modifiers WithFlatten()
    {
      if (Flatten)
      {
        return this;
      }

      return Set(flatten: true);
    }

    public Modifiers WithoutFlatten()
    {
      if (Flatten is false)
      {
        return this;
      }

      return Set(flatten: false);
    }

    public Modifiers WithReverse()
    {
      if (Reverse)
      {
        return this;
      }

      return Set(reverse: true);
    }

    public Modifiers WithoutReverse()
    {
      if (Reverse is false)
      {
        return this;
      }

      return Set(reverse: false);
    }

    public Modifiers WithSimplify()
    {
      if (Simplify)
      {
        return this;
      }

      return Set(simplify: true);
    }

    public Modifiers WithoutSimplify()
    {
      if (Simplify is false)
      {
        return this;
      }

      return Set(simplify: false);
    }

    public Modifiers WithRenumber()
    {
      if (Renumber)
      {
        return this;
      }

      return Set(renumber: true);
    }

    public Modifiers WithoutRenumber()
    {
      if (Renumber is false)
      {
        return this;
      }

      return Set(renumber: false);
    }

    public Modifiers WithIncrement()
    {
      if (Increment)
      {
        return this;
      }

      return Set(increment: true);
    }

    public Modifiers WithoutIncrement()
    {
      if (Increment is false)
      {
        return this;
      }

      return Set(increment: false);
    }

    /// <summary>
    /// A negative depth throws before the equality check. A depth equal to the current Trim returns
    /// this, and WithTrimming(0) has the same effect as WithoutTrimming.
    /// </summary>
    public Modifiers WithTrimming(int depth)
    {
      if (depth < 0)
      {
        throw new ArgumentException("Trim depth may not be negative.");
      }

      if (Trim == depth)
      {
        return this;
      }

      return Set(collapse: depth);
    }

    public Modifiers WithoutTrimming()
    {
      if (Trim == 0)
      {
        return this;
      }

      return Set(collapse: 0);
    }

    public Modifiers WithMetaDataRemoval()
    {
      if (RemoveMetaData)
      {
        return this;
      }

      return Set(removeMetas: true);
    }

    public Modifiers WithoutMetaDataRemoval()
    {
      if (RemoveMetaData is false)
      {
        return this;
      }

      return Set(removeMetas: false);
    }

    public Modifiers WithEmptyTwigRemoval()
    {
      if (RemoveEmptyTwigs)
      {
        return this;
      }

      return Set(removeEmpty: true);
    }

    public Modifiers WithoutEmptyTwigRemoval()
    {
      if (RemoveEmptyTwigs is false)
      {
        return this;
      }

      return Set(removeEmpty: false);
    }

    public Modifiers WithNullItemRemoval()
    {
      if (RemoveNullItems)
      {
        return this;
      }

      return Set(removeNulls: true);
    }

    public Modifiers WithoutNullItemRemoval()
    {
      if (RemoveNullItems is false)
      {
        return this;
      }

      return Set(removeNulls: false);
    }

    public Modifiers WithInvalidItemRemoval()
    {
      if (RemoveInvalidItems)
      {
        return this;
      }

      return Set(removeInvalid: true);
    }

    public Modifiers WithoutInvalidItemRemoval()
    {
      if (RemoveInvalidItems is false)
      {
        return this;
      }

      return Set(removeInvalid: false);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      // Computed once from a string that concatenates every flag and the trim depth, then kept in
      // _hash, so the result depends on string.GetHashCode.
      if (_hash == 0)
      {
        var str = $"{Graft}{Flatten}{Reverse}{Simplify}{Renumber}{Increment}{Randomise}{Sort}{Trim}_{RemoveMetaData}{RemoveNullItems}{RemoveEmptyTwigs}{RemoveInvalidItems}";
        _hash = str.GetHashCode();
      }

      return _hash;
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
      // Objects of any other type become null through the as cast and so compare unequal.
      return Equals(obj as Modifiers);
    }

    /// <summary>Determines whether the specified modifiers are equal to the current modifiers.</summary>
    public bool Equals(Modifiers? other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      // When both instances have already cached a hash, the result comes from comparing the two
      // hashes alone, and the field checks below are skipped.
      if (_hash != 0 && other._hash != 0)
      {
        return _hash == other._hash;
      }

      // Field-by-field comparison over the same thirteen values that feed the hash string.
      if (Graft != other.Graft)
      {
        return false;
      }

      if (Flatten != other.Flatten)
      {
        return false;
      }

      if (Reverse != other.Reverse)
      {
        return false;
      }

      if (Simplify != other.Simplify)
      {
        return false;
      }

      if (Renumber != other.Renumber)
      {
        return false;
      }

      if (Increment != other.Increment)
      {
        return false;
      }

      if (Randomise != other.Randomise)
      {
        return false;
      }

      if (Sort != other.Sort)
      {
        return false;
      }

      if (Trim != other.Trim)
      {
        return false;
      }

      if (RemoveMetaData != other.RemoveMetaData)
      {
        return false;
      }

      if (RemoveNullItems != other.RemoveNullItems)
      {
        return false;
      }

      if (RemoveEmptyTwigs != other.RemoveEmptyTwigs)
      {
        return false;
      }

      if (RemoveInvalidItems != other.RemoveInvalidItems)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Decides whether Apply would change the tree by asking one predicate per flag and stopping at
    /// the first yes. The counts and the mutableTwigs test are gathered once up front and shared by
    /// several predicates. A tree with no paths never counts as affected.
    /// </summary>
    public bool WillAffectTree(ITree tree)
    {
      if (tree is null)
      {
        throw new ArgumentNullException(nameof(tree));
      }

      var pathCount = tree.PathCount;
      if (pathCount == 0)
      {
        return false;
      }

      var itemCount = tree.LeafCount;
      var nullCount = tree.NullCount;
      // A twig counts as mutable when reordering could change it: at least two leaves, not all of
      // them null. E.g. {a, null} qualifies, while {null, null} and {a} do not; the loop stops at
      // the first such twig.
      bool mutableTwigs = false;
      foreach (var twig in tree.AllTwigs)
      {
        if (twig.LeafCount >= 2 && twig.LeafCount != twig.NullCount)
        {
          mutableTwigs = true;
          break;
        }
      }

      // Graft reports a change for any tree that has at least one path, without inspecting it.
      if (WillAffectGraft())
      {
        return true;
      }

      if (WillAffectFlatten(tree, pathCount))
      {
        return true;
      }

      if (WillAffectRemoveNulls(nullCount))
      {
        return true;
      }

      if (WillAffectSort(mutableTwigs))
      {
        return true;
      }

      if (WillAffectReverse(mutableTwigs))
      {
        return true;
      }

      if (WillAffectRandomise(mutableTwigs))
      {
        return true;
      }

      if (WillAffectRemoveInvalid(itemCount, nullCount))
      {
        return true;
      }

      if (WillAffectCollapse(tree))
      {
        return true;
      }

      if (WillAffectRemoveEmpty(tree))
      {
        return true;
      }

      if (WillAffectRemoveMetas(tree))
      {
        return true;
      }

      if (WillAffectIncrement(tree))
      {
        return true;
      }

      if (WillAffectRenumber(tree))
      {
        return true;
      }

      if (WillAffectSimplify(tree))
      {
        return true;
      }
      return false;
    }

    private bool WillAffectGraft()
    {
      return Graft;
    }

    /// <summary>
    /// Flatten changes a tree with several paths, or a single path other than Path.Zero; a lone
    /// twig at Path.Zero is already flat. pathCount is at least 1 here, so Paths[0] exists.
    /// </summary>
    private bool WillAffectFlatten(ITree tree, int pathCount)
    {
      if (Flatten is false)
      {
        return false;
      }

      if (pathCount > 1)
      {
        return true;
      }

      return tree.Paths[0] != Path.Zero;
    }

    private bool WillAffectRemoveInvalid(int itemCount, int nullCount)
    {
      if (RemoveInvalidItems is false)
      {
        return false;
      }

      // Reported as affected when at least one leaf is non-null; e.g. 5 leaves of which all 5 are
      // null gives false.
      return (itemCount > 0) && (itemCount > nullCount);
    }

    private bool WillAffectRandomise(bool mutableTwigs)
    {
      if (Randomise is false)
      {
        return false;
      }

      return mutableTwigs;
    }

    /// <summary>
    /// Randomise takes precedence over Sort here and in ApplySort, so Sort never reports an effect
    /// while Randomise is on.
    /// </summary>
    private bool WillAffectSort(bool mutableTwigs)
    {
      if (Randomise)
      {
        return false;
      }

      if (Sort is false)
      {
        return false;
      }

      return mutableTwigs;
    }

    /// <summary>
    /// Trimming counts as a change only if some path has more than one element; a tree whose paths
    /// all have length 1 is reported unaffected, whatever the depth.
    /// </summary>
    private bool WillAffectCollapse(ITree tree)
    {
      if (Trim == 0)
      {
        return false;
      }

      foreach (var path in tree.Paths)
      {
        if (path.Length > 1)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Compares each path with the path NumberedPaths builds from Path.Zero at the same position;
    /// the first mismatch means Renumber would change the tree.
    /// </summary>
    private bool WillAffectRenumber(ITree tree)
    {
      if (Renumber is false)
      {
        return false;
      }

      var renumbered = NumberedPaths(tree.PathCount, Path.Zero);

      for (int i = 0; i < tree.PathCount; i++)
      {
        if (tree.Paths[i] != renumbered[i])
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Renumber overrides Increment here and in ApplyIncrement. A tree with one all-zero path is
    /// treated as already incremental; any other non-empty tree is reported as affected without
    /// inspecting its paths.
    /// </summary>
    private bool WillAffectIncrement(ITree tree)
    {
      if (Increment is false)
      {
        return false;
      }

      if (Renumber)
      {
        return false;
      }

      if (tree.PathCount == 0)
      {
        return false;
      }

      if (tree.PathCount == 1 && tree.Paths[0].OnlyZeroes)
      {
        return false;
      }

      return true;
    }

    private bool WillAffectReverse(bool mutableTwigs)
    {
      if (Reverse is false)
      {
        return false;
      }

      return mutableTwigs;
    }

    private bool WillAffectRemoveNulls(int nullCount)
    {
      if (RemoveNullItems is false)
      {
        return false;
      }

      return nullCount > 0;
    }

    /// <summary>
    /// Affected as soon as any twig has no leaves.
    /// </summary>
    private bool WillAffectRemoveEmpty(ITree tree)
    {
      if (RemoveEmptyTwigs is false)
      {
        return false;
      }

      foreach (var twig in tree.AllTwigs)
      {
        if (twig.LeafCount == 0)
        {
          return true;
        }
      }

      return false;
    }

    private bool WillAffectRemoveMetas(ITree tree)
    {
      if (RemoveMetaData is false)
      {
        return false;
      }

      return tree.MetaCount > 0;
    }

    /// <summary>
    /// Uses the same leading alignment as ApplySimplify, so the prediction matches the step that
    /// would run.
    /// </summary>
    private bool WillAffectSimplify(ITree tree)
    {
      if (Simplify is false)
      {
        return false;
      }

      return tree.Paths.CanSimplify(PathAlignment.Leading);
    }


    /// <summary>
    /// Builds count paths in which path i has each index of template multiplied by i. E.g. template
    /// {1,2} with count 3 gives {0,0}, {1,2}, {2,4}. Each path starts from a fresh ToArray copy, so
    /// the multiplication writes into that array rather than the template path.
    /// </summary>
    private static Path[] NumberedPaths(int count, Path template)
    {
      var numbered = new Path[count];
      for (int i = 0; i < count; i++)
      {
        var indices = template.ToArray();
        for (int j = 0; j < indices.Length; j++)
        {
          indices[j] *= i;
        }
        numbered[i] = new Path(indices);
      }

      return numbered;
    }


    public Tree<T> Apply<T>(Tree<T> tree)
    {
      return Apply(tree, CancellationToken.None);
    }

    /// <summary>
    /// Runs the active modifiers in a fixed order: flatten; randomise, sort and reverse of twig
    /// contents; trim then graft of paths; the four removals; then increment, renumber and
    /// simplify. Each step returns its input when its flag is off. Cancellation is checked before
    /// any work and between groups, throwing OperationCanceledException.
    /// </summary>
    public Tree<T> Apply<T>(Tree<T> tree, CancellationToken token)
    {
      token.ThrowIfCancellationRequested();

      // A tree with no paths is returned as is.
      if (tree.PathCount == 0)
      {
        return tree;
      }

      // When no flag would change the tree, the same instance is returned, so callers get the
      // input back unchanged.
      if (WillAffectTree(tree) is false)
      {
        return tree;
      }

      // Flatten runs first, so every later step sees the single flattened twig.
      tree = ApplyFlatten(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplyRandomise(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplySort(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplyReverse(tree);
      // Trim runs before Graft, so grafting works on the already trimmed paths.
      tree = ApplyTrim(tree);
      tree = ApplyGraft(tree);

      // Null removal precedes empty-twig removal, so twigs emptied by dropping their nulls are
      // removed in the same pass.
      tree = ApplyRemoveNulls(tree);
      tree = ApplyRemoveInvalids(tree, token);
      tree = ApplyRemoveEmpty(tree);
      tree = ApplyRemoveMetas(tree);

      token.ThrowIfCancellationRequested();

      // Only one of Increment and Renumber takes effect: ApplyIncrement returns early when
      // Renumber is on. These path rewrites see the tree left after all removals.
      tree = ApplyIncrement(tree);
      tree = ApplyRenumber(tree);
      tree = ApplySimplify(tree);
      return tree;
    }

    private Tree<T> ApplyRandomise<T>(Tree<T> tree)
    {
      if (Randomise is false)
      {
        return tree;
      }

      return tree.WithRandomisedTwigs();
    }

    private Tree<T> ApplySort<T>(Tree<T> tree)
    {
      if (Sort is false)
      {
        return tree;
      }

      if (Randomise)
      {
        return tree;
      }

      // Items are ordered by Comparer<T>.Default, that is by T's own comparable ordering.
      var comparison = Comparer<T>.Default;
      return tree.WithSortedTwigs(comparison);
    }

    private Tree<T> ApplyGraft<T>(Tree<T> tree)
    {
      if (Graft is false)
      {
        return tree;
      }

      return tree.Graft();
    }

    private Tree<T> ApplyFlatten<T>(Tree<T> tree)
    {
      if (Flatten is false)
      {
        return tree;
      }

      // Everything is collected under Path.Zero, the same single path WillAffectFlatten treats as
      // already flat.
      return tree.Flatten(Path.Zero);
    }

    private Tree<T> ApplyReverse<T>(Tree<T> tree)
    {
      if (Reverse is false)
      {
        return tree;
      }

      return tree.WithReversedTwigs();
    }

    private Tree<T> ApplyRenumber<T>(Tree<T> tree)
    {
      if (Renumber is false)
      {
        return tree;
      }

      return tree.WithRenumberedPaths();
    }

    private Tree<T> ApplyIncrement<T>(Tree<T> tree)
    {
      if (Renumber)
      {
        return tree;
      }

      if (Increment is false)
      {
        return tree;
      }

      return tree.WithIncrementalPaths();
    }

    private Tree<T> ApplyTrim<T>(Tree<T> tree)
    {
      if (Trim == 0)
      {
        return tree;
      }

      // Trim is passed as the number of path elements to remove; only non-zero values reach this
      // call.
      return tree.WithTrimmedPaths(Trim);
    }

    private Tree<T> ApplySimplify<T>(Tree<T> tree)
    {
      if (Simplify is false)
      {
        return tree;
      }

      return tree.WithSimplifiedPaths(PathAlignment.Leading);
    }

    private Tree<T> ApplyRemoveMetas<T>(Tree<T> tree)
    {
      if (RemoveMetaData is false)
      {
        return tree;
      }

      return tree.WithoutMetaData();
    }

    private Tree<T> ApplyRemoveNulls<T>(Tree<T> tree)
    {
      if (RemoveNullItems is false)
      {
        return tree;
      }

      return tree.WithoutNullItems();
    }

    private Tree<T> ApplyRemoveEmpty<T>(Tree<T> tree)
    {
      if (RemoveEmptyTwigs is false)
      {
        return tree;
      }

      return tree.WithoutEmptyTwigs();
    }

    private Tree<T> ApplyRemoveInvalids<T>(Tree<T> tree, CancellationToken token)
    {
      if (RemoveInvalidItems is false)
      {
        return tree;
      }

      return tree;
    }

    // ---------- ITree modifiers ----------

    public ITree Apply(ITree tree)
    {
      return Apply(tree, CancellationToken.None);
    }

    /// <summary>
    /// Same step order as the generic overload, for untyped trees, though the cancellation checks
    /// fall at slightly different points between the steps.
    /// </summary>
    public ITree Apply(ITree tree, CancellationToken token)
    {
      token.ThrowIfCancellationRequested();

      if (tree.PathCount == 0)
      {
        return tree;
      }

      if (WillAffectTree(tree) is false)
      {
        return tree;
      }

      tree = ApplyFlatten(tree);

      tree = ApplyRandomise(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplySort(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplyReverse(tree);
      tree = ApplyTrim(tree);
      tree = ApplyGraft(tree);

      token.ThrowIfCancellationRequested();

      tree = ApplyRemoveNulls(tree);
      tree = ApplyRemoveInvalids(tree, token);
      tree = ApplyRemoveEmpty(tree);
      tree = ApplyRemoveMetas(tree);

      tree = ApplyIncrement(tree);
      tree = ApplyRenumber(tree);
      tree = ApplySimplify(tree);
      return tree;
    }

    private ITree ApplyRandomise(ITree tree)
    {
      if (Randomise is false)
      {
        return tree;
      }

      return tree.WithRandomisedTwigs();
    }

    private ITree ApplySort(ITree tree)
    {
      if (Sort is false)
      {
        return tree;
      }

      if (Randomise)
      {
        return tree;
      }

      // The untyped sort passes no comparer, so the ordering is left to the tree itself.
      return tree.WithSortedTwigs();
    }

    private ITree ApplyGraft(ITree tree)
    {
      if (Graft is false)
      {
        return tree;
      }

      return tree.Graft();
    }

    private ITree ApplyFlatten(ITree tree)
    {
      if (Flatten is false)
      {
        return tree;
      }

      return tree.Flatten(Path.Zero);
    }

    private ITree ApplyReverse(ITree tree)
    {
      if (Reverse is false)
      {
        return tree;
      }

      return tree.WithReversedTwigs();
    }

    private ITree ApplyRenumber(ITree tree)
    {
      if (Renumber is false)
      {
        return tree;
      }

      return tree.WithRenumberedPaths();
    }

    private ITree ApplyIncrement(ITree tree)
    {
      if (Renumber)
      {
        return tree;
      }

      if (Increment is false)
      {
        return tree;
      }

      return tree.WithIncrementalPaths();
    }

    private ITree ApplyTrim(ITree tree)
    {
      if (Trim == 0)
      {
        return tree;
      }

      return tree.WithTrimmedPaths(Trim);
    }

    private ITree ApplySimplify(ITree tree)
    {
      if (Simplify is false)
      {
        return tree;
      }

      return tree.WithSimplifiedPaths(PathAlignment.Leading);
    }

    private ITree ApplyRemoveMetas(ITree tree)
    {
      if (RemoveMetaData is false)
      {
        return tree;
      }

      return tree.WithoutMetaData();
    }

    private ITree ApplyRemoveNulls(ITree tree)
    {
      if (RemoveNullItems is false)
      {
        return tree;
      }

      return tree.WithoutNullItems();
    }

    private ITree ApplyRemoveEmpty(ITree tree)
    {
      if (RemoveEmptyTwigs is false)
      {
        return tree;
      }

      return tree.WithoutEmptyTwigs();
    }

    private ITree ApplyRemoveInvalids(ITree tree, CancellationToken token)
    {
      if (RemoveInvalidItems is false)
      {
        return tree;
      }

      return tree;
    }

    /// <summary>
    /// Built on first read and cached in _icons; an empty set maps to ModifierIcons.Empty. The
    /// cache never needs invalidating because the flags never change.
    /// </summary>
    public ModifierIcons Icons
    {
      get
      {
        var icons = _icons;
        if (icons is null)
        {
          if (IsEmpty)
          {
            icons = ModifierIcons.Empty;
          }
          else
          {
            // Thirteen slots, one per possible modifier; the three arrays stay parallel, so index
            // i of each describes the same modifier.
            var descriptions = new string[13];
            var tips = new string[13];
            var ic = new IIcon?[13];

            int iconCount = 0;

            // Icons are added in this display order, which differs from the order in which Apply
            // runs the steps.
            if (Flatten)
            {
              ic[iconCount] = StandardIcons.ModifierFlatten();
              descriptions[iconCount] = "Flatten";
              tips[iconCount] = "All data is flattened into a single list.";
              iconCount++;
            }

            if (Graft)
            {
              ic[iconCount] = StandardIcons.ModifierGraft();
              descriptions[iconCount] = "Graft";
              tips[iconCount] = "All data is grafted into separate lists.";
              iconCount++;
            }

            if (Sort)
            {
              ic[iconCount] = StandardIcons.ModifierSort();
              descriptions[iconCount] = "Sort";
              tips[iconCount] = "All lists are sorted ascendingly.";
              iconCount++;
            }

            if (Reverse)
            {
              ic[iconCount] = StandardIcons.ModifierReverse();
              descriptions[iconCount] = "Reverse";
              tips[iconCount] = "The orders of all lists are reversed.";
              iconCount++;
            }

            if (Randomise)
            {
              ic[iconCount] = StandardIcons.ModifierRandomise();
              descriptions[iconCount] = "Randomise";
              tips[iconCount] = "All lists are shuffled randomly.";
              iconCount++;
            }

            if (Trim > 0)
            {
              ic[iconCount] = StandardIcons.ModifierTrim();
              descriptions[iconCount] = "Trim";
              tips[iconCount] = "All paths have their least significant elements removed.";
              iconCount++;
            }

            if (RemoveMetaData)
            {
              ic[iconCount] = StandardIcons.ModifierRemoveMetas();
              descriptions[iconCount] = "Remove Meta Data";
              tips[iconCount] = "All meta data are removed.";
              iconCount++;
            }

            if (RemoveNullItems)
            {
              ic[iconCount] = StandardIcons.ModifierRemoveNulls();
              descriptions[iconCount] = "Remove Nulls";
              tips[iconCount] = "All null values are removed.";
              iconCount++;
            }

            if (RemoveInvalidItems)
            {
              ic[iconCount] = StandardIcons.ModifierRemoveInvalid();
              descriptions[iconCount] = "Remove Invalids";
              tips[iconCount] = "All invalid values is removed.";
              iconCount++;
            }

            if (RemoveEmptyTwigs)
            {
              ic[iconCount] = StandardIcons.ModifierRemoveEmpty();
              descriptions[iconCount] = "Remove Empty";
              tips[iconCount] = "Lists containing no items are removed from the tree.";
              iconCount++;
            }

            // Increment is shown even when Renumber is also on, although Apply skips incrementing
            // in that case.
            if (Increment)
            {
              ic[iconCount] = StandardIcons.ModifierIncrement();
              descriptions[iconCount] = "Increment";
              tips[iconCount] = "All paths in the tree are made incremental.";
              iconCount++;
            }

            if (Renumber)
            {
              ic[iconCount] = StandardIcons.ModifierRenumber();
              descriptions[iconCount] = "Renumber";
              tips[iconCount] = "All paths in the tree are renumbered.";
              iconCount++;
            }

            if (Simplify)
            {
              ic[iconCount] = StandardIcons.ModifierSimplify();
              descriptions[iconCount] = "Simplify";
              tips[iconCount] = "Paths in the tree are simplified if possible.";
              iconCount++;
            }

            // Shrinks the arrays to the modifiers actually present; e.g. Flatten plus Sort leaves
            // two entries in each.
            Array.Resize(ref ic, iconCount);
            Array.Resize(ref descriptions, iconCount);
            Array.Resize(ref tips, iconCount);
            
            icons = new ModifierIcons(ic, descriptions, tips);
          }

          _icons = icons;
        }

        return icons;
      }
    }

    /// <summary>
    /// Gets an empty collection of modifiers.
    /// </summary>
    public static Modifiers Empty { get; } = new Modifiers();

    /// <summary>
    /// Names under which the modifiers are stored.
    /// </summary>
    private static class Name
    {
      /// <summary>
      /// Key strings under which Store writes and the reader constructor reads each value; renaming
      /// one makes stored values under the old name read back as their defaults.
      /// </summary>
      public static readonly GrasshopperIO.Name Trim = new GrasshopperIO.Name("Trim");
      public static readonly GrasshopperIO.Name Sort = new GrasshopperIO.Name("Sort");
      public static readonly GrasshopperIO.Name Graft = new GrasshopperIO.Name("Graft");
      public static readonly GrasshopperIO.Name Flatten = new GrasshopperIO.Name("Flatten");
      public static readonly GrasshopperIO.Name Reverse = new GrasshopperIO.Name("Reverse");
      public static readonly GrasshopperIO.Name Simplify = new GrasshopperIO.Name("Simplify");
      public static readonly GrasshopperIO.Name Renumber = new GrasshopperIO.Name("Renumber");
      public static readonly GrasshopperIO.Name Increment = new GrasshopperIO.Name("Increment");
      public static readonly GrasshopperIO.Name Randomise = new GrasshopperIO.Name("Randomise");
      public static readonly GrasshopperIO.Name RemoveMetaData = new GrasshopperIO.Name("RemoveMetaData");
      public static readonly GrasshopperIO.Name RemoveNullItems = new GrasshopperIO.Name("RemoveNullItems");
      public static readonly GrasshopperIO.Name RemoveEmptyTwigs = new GrasshopperIO.Name("RemoveEmptyTwigs");
      public static readonly GrasshopperIO.Name RemoveInvalidItems = new GrasshopperIO.Name("RemoveInvalidItems");
    }
  }
}
