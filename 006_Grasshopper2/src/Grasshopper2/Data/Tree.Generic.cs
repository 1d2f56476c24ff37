/*
 * Holds immutable data trees, where each path maps to one twig of leaves, and answers queries or
 * builds a changed copy for every edit. Most edits copy the paths and twigs into arrays, change
 * the copies, and hand them to Garden factory methods, which return a fresh tree; many return the
 * same instance when there is nothing to change. The central helpers are ModifyPaths and
 * ModifyTwigs, which walk from last to first so that removals never shift an entry that has not
 * been visited yet. The abstract base has four nested forms: an empty tree, a single-twig tree, a
 * many-twig tree, and a grafted tree that stores at most one pear per path. Each form supplies the
 * counts, the paths, the flattening into arrays, and twig, item and pear accessors, and some
 * override base operations with cheaper versions.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Rules;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using static Grasshopper2.Prose;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Grasshopper2.Data
{
  /// <summary>
  /// The debugger shows the element type, the path count and the leaf count, taken from the
  /// DebuggerDisplay property below.
  /// </summary>
  [DebuggerDisplay("{DebuggerDisplay}")]
  public abstract class Tree<T> : ITree
  {
    /// <summary>
    /// One shared empty instance per element type T, which operations on trees without paths return
    /// in place of a new tree.
    /// </summary>
    internal static Tree<T> Empty { get; } = new TreeEmpty();

    /// <summary>
    /// Being static in a generic class, this cache is held once per closed type T; it stays null
    /// until TypeAssistant is first read.
    /// </summary>
    private static ITypeAssistant<T> _assistant = null;

    public System.Type Type => typeof(T);
    public TypeFlavour TypeFlavour => Twig<T>.StaticFlavour;
    /// <summary>
    /// The assistant is looked up on first use and then cached in the static field, so every tree
    /// of the same T shares it.
    /// </summary>
    public ITypeAssistant<T> TypeAssistant => _assistant ?? (_assistant = TypeAssistantServer.Find<T>());
    ITypeAssistant ITree.TypeAssistant => TypeAssistant;

    public string Description => Garden.Describe(this);

    public sealed override string ToString()
      => ToString(TwigFormatStyle.Topology);

    public string ToString(TwigFormatStyle style)
      => Garden.Describe(this, style);

    public string DebuggerDisplay => $"Tree<{Naming.Format(Type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper)}> p:{Paths.Count} i:{LeafCount}";

    /// <summary>
    /// A site lies inside the tree when its path exists and its item index is below that twig's
    /// leaf count.
    /// </summary>
    public bool IsCoincidentWith(Site site)
    {
      int twigIndex = Paths.Index(site.Path);
      if (twigIndex < 0) return false;
      // Twigs are indexed by position here, using the index that Paths.Index found for the site's
      // path.
      if (site.Item >= Twigs[twigIndex].LeafCount) return false;

      return true;
    }
    public bool IsCoincidentWith(Coverage coverage)
    {
      // Tree-wide access matches any tree, so no index needs checking.
      if (coverage.Access == Access.Tree) return true;

      if (coverage.TwigIndex >= PathCount) return false;
      // Twig access only needs the twig index to fit; item access also needs the item index to fit
      // inside that twig.
      if (coverage.Access == Access.Item && coverage.ItemIndex >= Twigs[coverage.TwigIndex].LeafCount) return false;

      return true;
    }
    /// <summary>
    /// Resolves a coverage to an item, a whole twig or the whole tree, and gives null instead of
    /// throwing when an index lies outside the tree.
    /// </summary>
    public object GetCoverage(Coverage coverage)
    {
      switch (coverage.Access)
      {
        case Access.Item:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= PathCount) return null;
          if (coverage.ItemIndex < 0 || coverage.ItemIndex >= Twigs[coverage.TwigIndex].LeafCount) return null;

          // This gives the pear stored at the slot, which can itself be null for a null leaf.
          return Twigs[coverage.TwigIndex][coverage.ItemIndex];

        case Access.Twig:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= PathCount) return null;

          return Twigs[coverage.TwigIndex];

        case Access.Tree:
          return this;

        default:
          // Any access kind other than item, twig or tree is rejected.
          throw new ArgumentException($"Unrecognised coverage: {coverage}");
      }
    }

    public bool NullAt(Path path, int itemIndex) => Twigs[path].NullAt(itemIndex);
    public bool NullAt(int twigIndex, int itemIndex) => Twigs[twigIndex].NullAt(itemIndex);

    /// <summary>
    /// The path list is simplified by Paths.Simplify and the twigs stay with their positions; a
    /// tree without paths is returned as it is.
    /// </summary>
    public Tree<T> WithSimplifiedPaths(PathAlignment options)
    {
      if (Paths.Count == 0) return this;

      return WithPaths(Paths.Simplify(options));
    }
    ITree ITree.WithSimplifiedPaths(PathAlignment options) => WithSimplifiedPaths(options);

    public Tree<T> WithIncrementalPaths()
    {
      if (Paths.Count == 0) return this;

      return WithPaths(Paths.MakeIncremental());
    }
    ITree ITree.WithIncrementalPaths() => WithIncrementalPaths();

    /// <summary>
    /// The no-argument form starts from Path.Zero and offsets element 0; the int form starts from a
    /// one-element path holding that number.
    /// </summary>
    public Tree<T> WithRenumberedPaths() => WithRenumberedPaths(Path.Zero, 0);
    public Tree<T> WithRenumberedPaths(int start) => WithRenumberedPaths(new Path(start), 0);
    /// <summary>
    /// Each twig keeps its position, and its new path comes from Path.Offset on the given path,
    /// with the element index and the twig's position as arguments.
    /// </summary>
    public Tree<T> WithRenumberedPaths(Path path, int index)
    {
      if (Paths.Count == 0) return this;

      Path[] array = new Path[Paths.Count];
      for (int i = 0; i < array.Length; i++)
        array[i] = path.Offset(index, i);

      return WithPaths(new Paths(array));
    }
    ITree ITree.WithRenumberedPaths() => WithRenumberedPaths();
    ITree ITree.WithRenumberedPaths(int start) => WithRenumberedPaths(start);
    ITree ITree.WithRenumberedPaths(Path path, int index) => WithRenumberedPaths(path, index);

    public Tree<T> ReplacePath(Path find, Path replace)
    {
      // A missing path means nothing can change, so the same instance is returned without copying.
      if (!Paths.Exists(find)) return this;

      // Every path equal to find is swapped for replace; other paths pass through as they are.
      return ModifyPaths(replace: localPath =>
      {
        if (localPath == find) return replace;
        return localPath;
      });
    }
    ITree ITree.ReplacePath(Path find, Path replace) => ReplacePath(find, replace);

    public Tree<T> WithPathPrefix(int element)
    {
      if (Paths.Count == 0) return this;

      // The element or path is put in front of every path, and the twigs keep their positions.
      return WithPaths(element + Paths);
    }
    public Tree<T> WithPathPrefix(Path path)
    {
      if (Paths.Count == 0) return this;

      return WithPaths(path + Paths);
    }
    ITree ITree.WithPathPrefix(int element) => WithPathPrefix(element);
    ITree ITree.WithPathPrefix(Path path) => WithPathPrefix(path);

    public Tree<T> WithPathSuffix(int element)
    {
      if (Paths.Count == 0) return this;

      // A suffix may reorder the paths, so the twigs are sorted along with them.
      Paths paths = Paths.FromUnsorted(Paths.Select(p => p + element), AllTwigs, out Twig<T>[] twigs);
      return Garden.TreeFromTwigs(paths, twigs);
    }
    public Tree<T> WithPathSuffix(Path path)
    {
      if (Paths.Count == 0) return this;

      // Same as the element form, but a whole path is appended to each path.
      Paths paths = Paths.FromUnsorted(Paths.Select(p => p + path), AllTwigs, out Twig<T>[] twigs);
      return Garden.TreeFromTwigs(paths, twigs);
    }
    ITree ITree.WithPathSuffix(int element) => WithPathSuffix(element);
    ITree ITree.WithPathSuffix(Path path) => WithPathSuffix(path);

    public Tree<T> WithTrimmedPaths() => WithTrimmedPaths(1);
    /// <summary>
    /// Shortens every path by count elements, merging twigs whose paths become equal. Example: with
    /// count 1, paths {0;1;0} and {0;1;1} both become {0;1}, and the second twig's leaves are
    /// merged onto the first.
    /// </summary>
    public Tree<T> WithTrimmedPaths(int count)
    {
      if (Paths.Count == 0) return this;

      // The result paths are built in the order of first appearance, so a merged twig keeps the
      // position of the first path that led to it.
      Paths paths = Data.Paths.Empty;
      List<Twig<T>> twigs = new List<Twig<T>>(PathCount);

      for (int i = 0; i < this.Paths.Count; i++)
      {
        Path path = this.Paths[i];
        Twig<T> twig = Twigs[i];

        int n = path.Length - count;
        // Clip(1) limits n, the number of elements kept, before SubPath takes that many from the
        // start of the path.
        n = n.Clip(1);
        path = path.SubPath(0, n);

        // A negative index means this trimmed path has not been seen yet; otherwise the twig is
        // merged into the one already stored there.
        int index = paths.Index(path);
        if (index < 0)
        {
          paths = paths.Append(path);
          twigs.Add(twig);
        }
        else
        {
          twigs[index] = Garden.MergeTwigs(twigs[index], twig);
        }
      }

      return Garden.TreeFromTwigs(paths, twigs);
    }
    ITree ITree.WithTrimmedPaths() => WithTrimmedPaths();
    ITree ITree.WithTrimmedPaths(int count) => WithTrimmedPaths(count);

    /// <summary>
    /// Swaps in a new path list of equal length; twig i goes with the new path at position i.
    /// Passing the current Paths object returns this tree unchanged.
    /// </summary>
    public Tree<T> WithPaths(Paths paths)
    {
      // The path count must match exactly, since twigs are paired with paths by position.
      if (PathCount != paths.Count) throw new ArgumentException("The paths collection must contain the same number of paths as the current tree.");
      if (Paths == paths) return this;

      return Garden.TreeFromTwigs(paths, AllTwigs.ToArray());
    }
    ITree ITree.WithPaths(Paths paths) => WithPaths(paths);

    public Tree<T> WithoutPaths(params Path[] paths) => WithoutPaths((IEnumerable<Path>)paths);
    public Tree<T> WithoutPaths(IEnumerable<Path> paths)
    {
      if (PathCount == 0) return this;

      // A hash set makes each path test a lookup rather than a scan of the given list.
      HashSet<Path> remove = new HashSet<Path>(paths);

      return ModifyPaths(remove: path => remove.Contains(path));
    }
    ITree ITree.WithoutPaths(params Path[] paths) => WithoutPaths(paths);
    ITree ITree.WithoutPaths(IEnumerable<Path> paths) => WithoutPaths(paths);

    public Tree<T> WithoutEmptyTwigs()
    {
      // Twigs with zero leaves are dropped together with their paths; twigs made only of nulls are
      // kept.
      return ModifyTwigs(remove: twig => twig.LeafCount == 0);
    }
    ITree ITree.WithoutEmptyTwigs() => WithoutEmptyTwigs();

    /// <summary>
    /// Removes the listed item indices from twigs whose path matches a site. Twigs are paired with
    /// their path by position, counting down as ModifyTwigs visits them from last to first.
    /// </summary>
    public Tree<T> WithoutSites(params Site[] sites)
    {
      int twigIndex = PathCount;
      return ModifyTwigs(replace: twig =>
      {
        twigIndex--;
        Path path = twigIndex >= 0 ? Paths[twigIndex] : null;

        // This null check covers positions past the start of the path list.
        if (path is null) return twig;

        // All sites on this twig's path are gathered first, so their items are removed in a single
        // RemoveIndices call.
        List<int> indices = new List<int>();
        foreach (Site site in sites)
        {
          if (site.Path != path) continue;

          indices.Add(site.Item);
        }

        // A twig with no matching site is returned as the same instance, so ModifyTwigs does not
        // count it as modified.
        if (indices.Count == 0) return twig;

        return twig.RemoveIndices(indices);
      });
    }
    public Tree<T> WithoutSites(IEnumerable<Site> sites) => WithoutSites(sites.ToArrayUnsafe());
    ITree ITree.WithoutSites(params Site[] sites) => WithoutSites(sites);
    ITree ITree.WithoutSites(IEnumerable<Site> sites) => WithoutSites(sites);

    /// <summary>
    /// Keeps the pear's existing metadata and swaps only its item, by wrapping the item with
    /// Pear.WithItem and passing it to the pear overload.
    /// </summary>
    public virtual Tree<T> WithSite(Site site, T item)
    {
      if (PathCount == 0) return this;

      int index = Paths.Index(site.Path);
      if (index < 0) return this;

      Pear<T> pear = Twigs[index][site.Item];
      return WithSite(site, Pear.WithItem(pear, item));
    }
    /// <summary>
    /// Replaces one pear and leaves all other twigs as they are; a site whose path is missing or
    /// whose item index is out of range gives back this tree unchanged.
    /// </summary>
    public virtual Tree<T> WithSite(Site site, Pear<T> pear)
    {
      if (PathCount == 0) return this;

      int index = Paths.Index(site.Path);
      if (index < 0) return this;

      Twig<T>[] twigs = AllTwigs.ToArray();
      if (site.Item < 0 || site.Item >= twigs[index].LeafCount) return this;

      Twig<T> twig = twigs[index];
      // The old pear is removed and the new one inserted at the same index, so the twig's length
      // and order stay the same.
      twig = twig.RemoveAt(site.Item).Insert(site.Item, pear);
      twigs[index] = twig;

      return Garden.TreeFromTwigs(Paths, twigs);
    }
    /// <summary>
    /// Untyped entry point: a null pear becomes a typed null, a Pear&lt;T&gt; is used directly, and
    /// any other pear whose type can be assigned to T is rewrapped with its item and metadata.
    /// </summary>
    ITree ITree.WithSite(Site site, IPear pear)
    {
      if (pear is null) return WithSite(site, (Pear<T>)null);
      if (pear is Pear<T> tPear) return WithSite(site, tPear);

      if (typeof(T).IsAssignableFrom(pear.Type))
        return WithSite(site, Pear<T>.Create((T)pear.Item, pear.Meta));

      // Pears whose type cannot be assigned to T are rejected with a message naming both types.
      throw new InvalidCastException($"Pears of type {Naming.Format(pear.Type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)} cannot be assigned to trees of type {Naming.Format<T>(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}.");
    }

    public Tree<T> WithoutNullItems()
    {
      // With no nulls at all, nothing can be removed, so the twigs are not visited.
      if (NullCount == 0) return this;

      return ModifyTwigs(replace: twig => twig.RemoveNulls());
    }
    ITree ITree.WithoutNullItems() => WithoutNullItems();

    public Tree<T> WithoutMetaData()
    {
      // A static local function keeps the replace delegate free of any captured state.
      static Twig<T> Clear(Twig<T> twig) => twig.ClearMetaData();

      if (MetaCount == 0) return this;

      return ModifyTwigs(replace: Clear);
    }
    ITree ITree.WithoutMetaData() => WithoutMetaData();

    /// <summary>
    /// Merges metadata twig by twig with a tree that has the same number of paths; twig i of this
    /// tree takes its metadata from twig i of source.
    /// </summary>
    public Tree<T> WithMetaData(ITree source, MergeBehaviour mergeBehaviour)
    {
      // Only the path count is compared; the paths themselves are not checked.
      if (PathCount != source.PathCount) throw new ArgumentException("The topology of this tree and the meta data source must be identical.");

      List<Twig<T>> twigs = new List<Twig<T>>(PathCount);
      for (int i = 0; i < PathCount; i++)
        twigs.Add(Twigs[i].MergeMetaData(source.Twigs[i], mergeBehaviour));

      return Garden.TreeFromTwigs(Paths, twigs);
    }
    ITree ITree.WithMetaData(ITree source, MergeBehaviour mergeBehaviour)
      => WithMetaData(source, mergeBehaviour);

    /// <summary>
    /// Applies two metadata sets to every pear: primary overwrites existing entries and secondary
    /// only fills what is missing. If both are null or empty, the tree is returned unchanged.
    /// </summary>
    public Tree<T> WithMetaData(MetaData primary, MetaData secondary)
    {
      if (primary.IsNullOrEmpty() && secondary.IsNullOrEmpty()) return this;

      return ModifyTwigs(replace: ModifyMetaDataPar);

      Twig<T> ModifyMetaDataPar(Twig<T> twig)
      {
        // A twig with no non-null items is returned as it is.
        if (twig.ItemCount == 0) return twig;

        bool modified = false;
        // ToArrayMethod.Always gives a pear array that can be edited here without touching the
        // twig.
        Pear<T>[] pears = twig.ToPearArray(ToArrayMethod.Always);

        if (!primary.IsNullOrEmpty())
        {
          for (int i = 0; i < pears.Length; i++)
          {
            Pear<T> oldPear = pears[i];
            Pear<T> newPear = Pear.MergeMetaData(oldPear, primary, MergeBehaviour.Overwrite);
            // A pear counts as changed only when its metadata reference differs after the merge,
            // so a merge that changed nothing does not trigger a rebuild.
            if (!ReferenceEquals(oldPear?.Meta, newPear?.Meta))
            {
              pears[i] = newPear;
              modified = true;
            }
          }
        }

        if (!secondary.IsNullOrEmpty())
        {
          for (int i = 0; i < pears.Length; i++)
          {
            Pear<T> oldPear = pears[i];
            // Secondary runs after primary with MergeBehaviour.Keep, so where both sets hold an
            // entry, primary's value stays.
            Pear<T> newPear = Pear.MergeMetaData(oldPear, secondary, MergeBehaviour.Keep);
            if (!ReferenceEquals(oldPear?.Meta, newPear?.Meta))
            {
              pears[i] = newPear;
              modified = true;
            }
          }
        }

        // Only twigs with at least one changed pear are rebuilt; the others are returned as the
        // same instance, which ModifyTwigs treats as unchanged.
        if (modified) return Garden.TwigFromPears(pears);
        return twig;
      }
    }
    ITree ITree.WithMetaData(MetaData primary, MetaData secondary)
      => WithMetaData(primary, secondary);

    public virtual Tree<T> WithReversedTwigs()
    {
      // When no twig has two or more leaves with at least one non-null, reversing cannot change
      // anything, so the tree is returned as it is.
      if (!IsOrderable) return this;

      return ModifyTwigs(replace: ReverseTwig);

      static Twig<T> ReverseTwig(Twig<T> twig) => twig.Reverse();
    }
    ITree ITree.WithReversedTwigs() => WithReversedTwigs();

    public Tree<T> WithSortedTwigs() => WithSortedTwigs(Comparer<T>.Default);
    ITree ITree.WithSortedTwigs() => WithSortedTwigs();
    /// <summary>
    /// Sorts the leaves inside each twig with the given comparer; twigs and paths keep their order.
    /// The sort's second output is thrown away.
    /// </summary>
    public Tree<T> WithSortedTwigs(IComparer<T> comparer)
    {
      if (!IsOrderable) return this;

      return ModifyTwigs(replace: twig => twig.Sort(comparer, out _));
    }

    public Tree<T> WithRandomisedTwigs()
    {
      // The seed comes from the hash of the tree's Description string, so two trees with the same
      // description get the same shuffle within one process.
      Random random = new Random(Description.GetHashCode());

      return WithRandomisedTwigs(random);
    }
    ITree ITree.WithRandomisedTwigs() => WithRandomisedTwigs();
    public virtual Tree<T> WithRandomisedTwigs(Random random)
    {
      if (!IsOrderable) return this;

      return ModifyTwigs(replace: ReorderTwig);

      // Each leaf gets a random double and the twig is sorted by those keys, which shuffles it.
      Twig<T> ReorderTwig(Twig<T> twig)
      {
        // Twigs with fewer than two leaves, or made only of nulls, cannot change order and are
        // returned as the same instance.
        if (twig.LeafCount < 2) return twig;
        if (twig.NullCount == twig.LeafCount) return twig;
        
        double[] double_array = random.CreateDoubleArray(twig.LeafCount);
        return twig.Sort(double_array);
      }
    }
    ITree ITree.WithRandomisedTwigs(Random random) => WithRandomisedTwigs(random);

    /// <summary>
    /// Pours this tree's leaves, in flat order, into the path layout of source. Example: with five
    /// leaves here and source twigs of 2, 0 and 3 leaves, the result has twigs holding leaves 0–1,
    /// none, and 2–4.
    /// </summary>
    public Tree<T> WithTopology(ITree source)
    {
      // Leaf counts must match so the slices use up every leaf exactly once.
      if (source.LeafCount != this.LeafCount) throw new ArgumentException("Source tree must have the same leaf count as this tree.");

      List<Path> paths = new List<Path>(source.PathCount);
      List<Twig<T>> twigs = new List<Twig<T>>(source.PathCount);

      // All pears are gathered once into a flat array; n marks where the next slice starts.
      Pear<T>[] array = AllPears.ToArrayUnsafe();
      int n = 0;
      for (int i = 0; i < source.PathCount; i++)
      {
        Path path = source.Paths[i, PathsIndexing.Implied];
        int count = source.Twigs[i].LeafCount;

        // An empty source twig still gets its path and an empty twig, so the path layout is copied
        // whole.
        if (count == 0)
        {
          paths.Add(path);
          twigs.Add(new Twig<T>.TwigEmpty());
          continue;
        }
        else
        {
          paths.Add(path);
          twigs.Add(Garden.TwigFromPears(array.Slice(n, n + count)));
          n += count;
        }
      }

      return Garden.TreeFromTwigs(new Paths(paths.ToArray()), twigs);
    }
    ITree ITree.WithTopology(ITree source) => WithTopology(source);

    /// <summary>
    /// True when at least one twig has two or more leaves and at least one of them is not null; the
    /// reorder operations use it to skip trees where they could change nothing.
    /// </summary>
    protected bool IsOrderable
    {
      get
      {
        foreach (Twig<T> twig in AllTwigs)
        {
          if (twig.LeafCount <= 1) continue;
          if (twig.NullCount >= twig.LeafCount) continue;

          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Appends count nulls to the twig at path, or creates that twig. A count of zero still adds
    /// the path, with an empty twig.
    /// </summary>
    public Tree<T> AddNull(Path path, int count = 1)
    {
      if (count < 0) throw new ArgumentException("Null count may not be negative.");

      if (count == 0) return Add(path, Twig<T>.Empty);
      return Add(path, new Twig<T>.TwigAllNulls(count));
    }

    public Tree<T> Add(Path path, IEnumerable<T> values) => Add(path, Garden.TwigFromList(values));
    public Tree<T> Add(Path path, params T[] values) => Add(path, (IEnumerable<T>)values);

    public Tree<T> Add(Path path, IEnumerable<Pear<T>> pears) => Add(path, Garden.TwigFromPears(pears));
    public Tree<T> Add(Path path, params Pear<T>[] pears) => Add(path, (IEnumerable<Pear<T>>)pears);

    /// <summary>
    /// Appends the twig's leaves to the existing twig at path, or adds the path with this twig when
    /// it is new.
    /// </summary>
    public Tree<T> Add(Path path, Twig<T> twig)
    {
      if (path is null) throw new ArgumentNullException(nameof(path));
      if (twig is null) throw new ArgumentNullException(nameof(twig));

      // A tree with no paths becomes a single-twig tree holding just the new twig.
      if (PathCount == 0)
        return new TreeOneTwig(path, twig);

      // A single-twig tree with the same path stays single-twig and gets the combined leaves.
      if (PathCount == 1 && Paths[0] == path)
      {
        Twig<T> combined = Twigs[0].AddRange(twig);
        return new TreeOneTwig(path, combined);
      }

      Path[] paths = this.Paths.ToArray();
      Twig<T>[] twigs = AllTwigs.ToArray();

      int index = this.Paths.Index(path);
      if (index < 0)
      {
        // A new path goes at the end of the path list; the list is not re-sorted.
        paths = paths.Insert(paths.Length, path);
        twigs = twigs.Insert(twigs.Length, twig);

        return new TreeManyTwigs(new Paths(paths), twigs);
      }

      // An existing path keeps its position, and the new leaves go after its current ones.
      twigs[index] = twigs[index].AddRange(twig);
      return new TreeManyTwigs(new Paths(paths), twigs);
    }

    public Tree<T> Flatten() => Flatten(Path.Zero);
    /// <summary>
    /// Joins every twig's leaves, in path order, into one twig at path. One twig already at path
    /// returns this tree; one twig at another path only has its path changed.
    /// </summary>
    public virtual Tree<T> Flatten(Path path)
    {
      if (PathCount == 0) return this;
      if (PathCount == 1)
      {
        if (Paths[0] == path)
          return this;
        else
          return new TreeOneTwig(path, Twigs[0]);
      }

      // The items are copied as arrays; metas and nulls may come back as whole null arrays, or
      // with null entries, when there is nothing to store.
      ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls);

      int leafCount = this.LeafCount;
      T[] newItems = new T[leafCount];
      // Output metadata and null arrays are made only when the source has them, so a tree without
      // either stays without either.
      MetaData[] newMetas = metas is not null ? new MetaData[leafCount] : null;
      bool[] newNulls = nulls is not null ? new bool[leafCount] : null;

      int offset = 0;
      for (int i = 0; i < items.Length; i++)
      {
        int n = items[i].Length;
        if (n == 0) continue;

        // Each twig's items go to the running offset. Example: twigs of 2, 0 and 3 items fill
        // slots 0–1 and 2–4, and the empty twig adds nothing.
        Array.Copy(items[i], 0, newItems, offset, n);

        // Null flags and metadata are copied only for twigs that have them; other slots keep the
        // default false or null.
        if (newNulls is not null && nulls[i] is not null)
          Array.Copy(nulls[i], 0, newNulls, offset, n);

        if (newMetas is not null && metas[i] is not null)
          Array.Copy(metas[i], 0, newMetas, offset, n);

        offset += items[i].Length;
      }

      // The three arrays are handed straight to TwigUnsafeInternal, which is why they are freshly
      // allocated here and not shared with the source.
      Twig<T> twig = Garden.TwigUnsafeInternal<T>(newItems, newMetas, newNulls);
      return new TreeOneTwig(path, twig);
    }
    ITree ITree.Flatten() => Flatten();
    ITree ITree.Flatten(Path path) => Flatten(path);

    /// <summary>
    /// Moves every leaf into a twig of its own, adding the leaf's index to its path. Example: {0}
    /// with three leaves and an empty {1} become {0;0}, {0;1}, {0;2} and an empty {1;0}.
    /// </summary>
    public virtual Tree<T> Graft()
    {
      // Each empty twig adds one slot so that its path survives as an empty entry.
      int leafCount = this.LeafCount;
      foreach (Twig<T> twig in AllTwigs)
      {
        if (twig.LeafCount == 0)
          leafCount++;
      }

      Path[] paths = new Path[leafCount];
      Pear<T>[] pears = new Pear<T>[leafCount];
      // This array does not hold metadata: a true entry marks a slot that stands for an empty
      // twig, and TreeGrafted reads it as emptyTwigs.
      bool[] meta = new bool[leafCount];

      int n = 0;
      for (int i = 0; i < this.PathCount; i++)
      {
        Path currentPath = this.Paths[i];
        Twig<T> currentTwig = Twigs[i];

        if (currentTwig.LeafCount == 0)
        {
          // An empty twig gets suffix 0 and a default pear, and its flag is set so TreeGrafted
          // counts no leaf for it.
          paths[n] = currentPath + 0;
          pears[n] = default;
          meta[n] = true;
          n++;
          continue;
        }

        for (int j = 0; j < currentTwig.LeafCount; j++)
        {
          paths[n] = currentPath + j;
          pears[n] = currentTwig[j];
          meta[n] = false;
          n++;
        }
      }

      return new TreeGrafted(new Paths(paths), pears, meta);
    }
    ITree ITree.Graft() => Graft();

    /// <summary>
    /// Swaps each leaf's index with one path element: the leaf's index j goes into the path at
    /// elementIndex, and the old element value becomes the leaf's new item index. Example: leaf 2
    /// at {5;7} flipped at element 1 lands at path {5;2}, item 7.
    /// </summary>
    public Tree<T> Flip(int elementIndex, IndexModifier indexing)
    {
      List<Leaf<T>> leaves = new List<Leaf<T>>(LeafCount);

      for (int i = 0; i < PathCount; i++)
      {
        Path oldPath = Paths[i];
        Twig<T> twig = Twigs[i];

        for (int j = 0; j < twig.LeafCount; j++)
        {
          int target = elementIndex;
          // An element index outside the path is handled by the modifier: None skips the leaf,
          // Wrap wraps the index around the path length, Clip clamps it to the last element, and
          // Ping bounces it back and forth inside the path.
          if (target < 0 || target >= oldPath.Length)
          {
            switch (indexing)
            {
              case IndexModifier.None:
                // In a switch, continue moves to the next leaf of the inner loop, so this leaf is
                // left out of the result.
                continue;

              case IndexModifier.Wrap:
                target = Maths.Wrap(target, 0, oldPath.Length);
                break;

              case IndexModifier.Clip:
                target = target.Clip(0, oldPath.Length - 1);
                break;

              case IndexModifier.Ping:
                target = Maths.Ping(target, 0, oldPath.Length - 1);
                break;
            }
          }

          Path newPath = oldPath.Replace(target, j);
          leaves.Add(new Leaf<T>(twig[j], new Site(newPath, oldPath[target])));
        }
      }

      // The collected leaves are regrouped by their new sites into a new tree.
      return Garden.TreeFromLeaves(leaves);
    }
    ITree ITree.Flip(int elementIndex, IndexModifier indexing) => Flip(elementIndex, indexing);

    /// <summary>
    /// Applies path removal and then path replacement; replacement may return null to drop a path
    /// together with its twig. Walking from last to first keeps the indices of unvisited entries
    /// stable while RemoveAt shortens the arrays.
    /// </summary>
    public virtual Tree<T> ModifyPaths(Func<Path, bool> remove = null, Func<Path, Path> replace = null)
    {
      // With no delegates there is nothing to do, so the same instance is returned.
      if (remove is null && replace is null) return this;

      Path[] paths = this.Paths.ToArray();
      Twig<T>[] twigs = AllTwigs.ToArray();

      if (remove is not null)
      {
        for (int i = paths.Length - 1; i >= 0; i--)
        {
          if (!remove(paths[i])) continue;

          paths = paths.RemoveAt(i);
          twigs = twigs.RemoveAt(i);
        }
      }

      // Replacement runs after removal, so it only sees the paths that were kept.
      if (replace is not null)
      {
        for (int i = paths.Length - 1; i >= 0; i--)
        {
          paths[i] = replace(paths[i]);
          if (paths[i] is null)
          {
            paths = paths.RemoveAt(i);
            twigs = twigs.RemoveAt(i);
          }
        }
      }

      return Garden.TreeFromUnchecked(paths, twigs);
    }
    /// <summary>
    /// Removes twigs the predicate rejects, then replaces twigs; a replacement that returns null
    /// drops the twig and its path. The tree is rebuilt only if something changed, so callers can
    /// return the same twig instance to mean no change.
    /// </summary>
    public virtual Tree<T> ModifyTwigs(Func<Twig<T>, bool> remove = null, Func<Twig<T>, Twig<T>> replace = null)
    {
      if (remove is null && replace is null) return this;

      bool modified = false;
      Path[] paths = this.Paths.ToArray();
      Twig<T>[] twigs = AllTwigs.ToArray();

      if (remove is not null)
      {
        for (int i = paths.Length - 1; i >= 0; i--)
        {
          if (!remove(twigs[i])) continue;

          modified = true;
          paths = paths.RemoveAt(i);
          twigs = twigs.RemoveAt(i);
        }
      }

      if (replace is not null)
      {
        for (int i = paths.Length - 1; i >= 0; i--)
        {
          Twig<T> newTwig = replace(twigs[i]);
          if (newTwig is null)
          {
            modified = true;
            paths = paths.RemoveAt(i);
            twigs = twigs.RemoveAt(i);
          }
          else if (!ReferenceEquals(newTwig, twigs[i]))
          {
            modified = true;
            twigs[i] = newTwig;
          }
        }
      }

      if (modified) return Garden.TreeFromUnchecked(paths, twigs);
      return this;
    }
    /// <summary>
    /// Edits items twig by twig: null leaves take values from replaceNull, and non-null items are
    /// passed through replaceItem when replace is absent or returns true. Cancellation is checked
    /// once per twig.
    /// </summary>
    public virtual Tree<T> ModifyItems(Func<T, bool> remove = null, Func<T, bool> replace = null, Func<T, T> replaceItem = null, Func<T> replaceNull = null, CancellationToken token = default)
    {
      if (PathCount == 0) return this;
      if (remove is null && replace is null && replaceItem is null && replaceNull is null) return this;

      Twig<T>[] twigs = new Twig<T>[PathCount];

      for (int i = 0; i < PathCount; i++)
      {
        token.ThrowIfCancellationRequested();
        twigs[i] = this.Twigs[i];

        T[] ts = twigs[i].ToItemArray(ToArrayMethod.Always);
        // The null flags are always copied, so null detection does not depend on T being a struct
        // or a reference type.
        bool[] nulls = twigs[i].ToNullArray(ToArrayMethod.Always);
        // Metadata is copied only where the twig has it; a null array is passed along to
        // TwigFromList as is.
        MetaData[] metas = twigs[i].ToMetaArray(ToArrayMethod.IfExists);

        bool edited = false;
        for (int j = 0; j < ts.Length; j++)
        {
          if (nulls[j])
          {
            if (replaceNull is not null)
            {
              ts[j] = replaceNull();
              // A replacement that comes back null keeps the slot null, and does not count as an
              // edit.
              nulls[j] = ts[j] is null;
              edited |= !nulls[j];
            }
          }
          else if (replaceItem is not null)
          {
            if (replace is null || replace(ts[j]))
            {
              ts[j] = replaceItem(ts[j]);
              edited = true;
            }
          }
        }

        // Twigs with no edits are passed on as the same instance.
        if (edited)
          twigs[i] = Garden.TwigFromList(ts, metas, nulls);
      }
      return Garden.TreeFromTwigs(Paths, twigs);
    }
    /// <summary>
    /// Maps each item to type Q, keeping its metadata and its path. Empty twigs stay empty and
    /// twigs made only of nulls become null twigs of the same length, without calling the
    /// converter.
    /// </summary>
    public virtual Tree<Q> ConvertItems<Q>(Func<T, Q> replaceItem, Pear<Q> nullReplacement = null, CancellationToken token = default)
    {
      if (replaceItem is null) throw new ArgumentNullException(nameof(replaceItem));
      if (PathCount == 0) return Garden.TreeEmpty<Q>();

      Twig<Q>[] twigs = new Twig<Q>[PathCount];
      for (int i = 0; i < PathCount; i++)
      {
        token.ThrowIfCancellationRequested();
        Twig<T> source = Twigs[i];

        if (source.LeafCount == 0)
        {
          twigs[i] = Garden.TwigEmpty<Q>();
        }
        else if (source.ItemCount == 0)
        {
          twigs[i] = Garden.TwigNulls<Q>(source.LeafCount);
        }
        else
        {
          Pear<Q>[] pears = new Pear<Q>[source.LeafCount];
          // Leaves are converted in parallel; each call writes only its own slot, so the writes
          // never overlap. The lambda's i is the leaf index, not the twig index.
          ParallelBudget.For(0, pears.Length, token, i =>
          {
            if (source.NullAt(i))
            {
              // Null leaves take nullReplacement, which may itself be null, and are never passed
              // to the converter.
              pears[i] = nullReplacement;
              return;
            }

            pears[i] = Pear<Q>.Create(replaceItem(source.ItemAt(i)), source.MetaAt(i));
          });
          twigs[i] = Garden.TwigFromPears(pears);
        }
      }

      return Garden.TreeFromTwigs(Paths, twigs);
    }
    /// <summary>
    /// The untyped version boxes each T as object and passes it to the given converter.
    /// </summary>
    Tree<Q> ITree.ConvertItems<Q>(Func<object, Q> replaceItem, Pear<Q> nullReplacement, CancellationToken token)
    {
      return ConvertItems(t => replaceItem(t), nullReplacement, token);
    }

    /// <summary>
    /// Like ConvertItems, but the delegate receives and returns whole pears, so it can also change
    /// the metadata.
    /// </summary>
    public virtual Tree<Q> ConvertPears<Q>(Func<Pear<T>, Pear<Q>> replacePear, Pear<Q> nullReplacement = null, CancellationToken token = default)
    {
      if (replacePear is null) throw new ArgumentNullException(nameof(replacePear));
      if (PathCount == 0) return Garden.TreeEmpty<Q>();

      Twig<Q>[] twigs = new Twig<Q>[PathCount];
      for (int i = 0; i < PathCount; i++)
      {
        token.ThrowIfCancellationRequested();
        Twig<T> source = Twigs[i];

        if (source.LeafCount == 0)
        {
          twigs[i] = Garden.TwigEmpty<Q>();
        }
        else if (source.ItemCount == 0)
        {
          twigs[i] = Garden.TwigNulls<Q>(source.LeafCount);
        }
        else
        {
          Pear<Q>[] pears = new Pear<Q>[source.LeafCount];
          ParallelBudget.For(0, pears.Length, token, i =>
          {
            if (source.NullAt(i))
            {
              pears[i] = nullReplacement;
              return;
            }

            // Only non-null leaves reach replacePear; its result is stored as returned, null
            // included.
            pears[i] = replacePear(source[i]);
          });
          twigs[i] = Garden.TwigFromPears(pears);
        }
      }

      return Garden.TreeFromTwigs(Paths, twigs);
    }
    Tree<Q> ITree.ConvertPears<Q>(Func<IPear, Pear<Q>> replacePear, Pear<Q> nullReplacement, CancellationToken token)
    {
      return this.ConvertPears<Q>(p => replacePear(p), nullReplacement, token);
    }
    /// <summary>
    /// Produces an untyped tree, so each pear the delegate returns can be of any type; the twigs
    /// are built by the untyped Garden factories.
    /// </summary>
    public virtual ITree ConvertPears(Func<Pear<T>, IPear> replacePear, IPear nullReplacement = null, CancellationToken token = default)
    {
      if (replacePear is null) throw new ArgumentNullException(nameof(replacePear));
      if (PathCount == 0) return Garden.ITreeEmpty();

      ITwig[] twigs = new ITwig[PathCount];
      for (int i = 0; i < PathCount; i++)
      {
        token.ThrowIfCancellationRequested();
        Twig<T> source = Twigs[i];

        if (source.LeafCount == 0)
        {
          twigs[i] = Garden.ITwigEmpty();
        }
        else if (source.ItemCount == 0)
        {
          // Twigs made only of nulls become object-typed null twigs, since no target type is known
          // here.
          twigs[i] = Garden.TwigNulls<object>(source.LeafCount);
        }
        else
        {
          IPear[] pears = new IPear[source.LeafCount];
          ParallelBudget.For(0, pears.Length, token, i =>
          {
            if (source.NullAt(i))
            {
              pears[i] = nullReplacement;
              return;
            }

            pears[i] = replacePear(source[i]);
          });
          twigs[i] = Garden.ITwigFromPears(pears);
        }
      }

      return Garden.ITreeFromITwigs(Paths, twigs);
    }
    ITree ITree.ConvertPears(Func<IPear, IPear> replacePear, IPear nullReplacement, CancellationToken token)
      => ConvertPears(p => replacePear(p), nullReplacement, token);

    /// <summary>
    /// Keeps whole twigs whose path matches at least one rule and drops the rest; item parts of the
    /// rules are not used here. The kept paths stay in their original order.
    /// </summary>
    public Tree<T> Filter(params SiteRule[] rules)
    {
      if (PathCount == 0) return this;
      // With no rules the tree is returned unchanged, not emptied.
      if (rules.IsNullOrEmpty()) return this;

      Paths paths = Data.Paths.Empty;
      List<Twig<T>> twigs = new List<Twig<T>>();

      for (int i = 0; i < PathCount; i++)
      {
        bool matched = false;

        for (int j = 0; j < rules.Length; j++)
        {
          if (!rules[j].IsMatch(Paths[i])) continue;

          matched = true;
          break;
        }

        if (matched)
        {
          paths = paths.Append(Paths[i]);
          twigs.Add(Twigs[i]);
        }
      }

      return Garden.TreeFromTwigs(paths, twigs);
    }
    public virtual Tree<T> Filter(IEnumerable<SiteRule> rules) => Filter(rules.ToArray());
    ITree ITree.Filter(params SiteRule[] rules) => Filter(rules);
    ITree ITree.Filter(IEnumerable<SiteRule> rules) => Filter(rules);

    /// <summary>
    /// Wraps a single rule in an array for the overload that takes many rules.
    /// </summary>
    public void Split(SiteRule rule, out Tree<T> positive, out Tree<T> negative)
    {
      if (rule is null) throw new ArgumentNullException(nameof(rule));

      Split(new[] { rule }, out positive, out negative);
    }
    /// <summary>
    /// Splits the tree into two trees with the same paths. Path-only rules take the quicker
    /// whole-twig route; if any rule has an item rule, each leaf is tested as well.
    /// </summary>
    public virtual void Split(IEnumerable<SiteRule> rules, out Tree<T> positive, out Tree<T> negative)
    {
      if (PathCount == 0)
      {
        positive = Empty;
        negative = Empty;
        return;
      }

      bool needsItemRules = false;
      // A single rule with an item rule is enough to need the per-leaf route.
      foreach (SiteRule rule in rules)
      {
        if (!rule.HasItemRule) continue;

        needsItemRules = true;
        break;
      }

      if (needsItemRules)
      {
        SplitPathAndItemRules(rules, out positive, out negative);
      }
      else
      {
        SplitPathRulesOnly(rules, out positive, out negative);
      }
    }

    /// <summary>
    /// A matching twig goes whole to positive and an all-null twig of the same length goes to
    /// negative, or the other way round, so both outputs keep this tree's leaf counts.
    /// </summary>
    private void SplitPathRulesOnly(IEnumerable<SiteRule> rules, out Tree<T> positive, out Tree<T> negative)
    {
      bool Matches(Path path)
      {
        foreach (SiteRule rule in rules)
        {
          if (!rule.IsMatch(path)) continue;

          return true;
        }
        return false;
      }

      // Arrays are indexed by twig position, so both results pair with the original Paths object.
      Twig<T>[] posTwigs = new Twig<T>[PathCount];
      Twig<T>[] negTwigs = new Twig<T>[PathCount];

      for (int i = 0; i < Paths.Count; i++)
      {
        Twig<T> posTwig = Twigs[i];
        Twig<T>.TwigAllNulls negTwig = new Twig<T>.TwigAllNulls(posTwig.LeafCount);

        if (Matches(Paths[i]))
        {
          posTwigs[i] = posTwig;
          negTwigs[i] = negTwig;
        }
        else
        {
          posTwigs[i] = negTwig;
          negTwigs[i] = posTwig;
        }
      }

      positive = Garden.TreeFromTwigs(Paths, posTwigs);
      negative = Garden.TreeFromTwigs(Paths, negTwigs);
    }
    /// <summary>
    /// Rules without an item rule can claim a whole twig by its path alone; in every other twig,
    /// each leaf is tested against all rules on its path and index.
    /// </summary>
    private void SplitPathAndItemRules(IEnumerable<SiteRule> rules, out Tree<T> positive, out Tree<T> negative)
    {
      bool Match1(Path path)
      {
        foreach (SiteRule rule in rules)
        {
          if (rule.HasItemRule) continue;
          if (!rule.IsMatch(path)) continue;

          return true;
        }

        return false;
      }

      bool Match2(Path path, int item)
      {
        foreach (SiteRule rule in rules)
        {
          if (!rule.IsMatch(path, item)) continue;

          return true;
        }

        return false;
      }

      Twig<T>[] posTwigs = new Twig<T>[PathCount];
      Twig<T>[] negTwigs = new Twig<T>[PathCount];

      for (int i = 0; i < Paths.Count; i++)
      {
        Path path = Paths[i];
        Twig<T> twig = Twigs[i];

        // A path-only match moves the whole twig to positive, with no per-leaf test.
        if (Match1(path))
        {
          posTwigs[i] = twig;
          negTwigs[i] = new Twig<T>.TwigAllNulls(twig.LeafCount);
          continue;
        }

        Pear<T>[] posPears = twig.ToPearArray(ToArrayMethod.Always);
        // Both pear arrays start as full copies; each leaf is then nulled on the side it does not
        // belong to, so both twigs keep the original length.
        Pear<T>[] negPears = posPears.Duplicate();

        for (int j = 0; j < twig.LeafCount; j++)
        {
          if (Match2(path, j))
          {
            negPears[j] = null;
            continue;
          }

          posPears[j] = null;
        }

        posTwigs[i] = Garden.TwigFromPears(posPears);
        negTwigs[i] = Garden.TwigFromPears(negPears);
      }

      positive = Garden.TreeFromTwigs(Paths, posTwigs);
      negative = Garden.TreeFromTwigs(Paths, negTwigs);
    }

    /// <summary>
    /// The untyped Split forwards to the typed one and passes the typed results back as ITree.
    /// </summary>
    void ITree.Split(SiteRule rule, out ITree positive, out ITree negative)
    {
      Split(rule, out Tree<T> pos, out Tree<T> neg);
      positive = pos;
      negative = neg;
    }
    void ITree.Split(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
    {
      Split(rules, out Tree<T> pos, out Tree<T> neg);
      positive = pos;
      negative = neg;
    }

    public TreeSimilarity Similarity(ITree tree) => Garden.Similarity(this, tree);
    public TreeSimilarity Similarity(Tree<T> tree, Comparison<T> comparer) => Garden.Similarity(this, tree, comparer);

    public Tree<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token) => Convert(converter, token, null);
    /// <summary>
    /// Converts twig by twig and records outcomes in record when one is given; a twig whose
    /// conversion returns null becomes an empty twig, so the path count stays the same.
    /// </summary>
    public virtual Tree<TQ> Convert<TQ>(ConversionDelegate<T, TQ> converter, CancellationToken token, ConversionRecord record)
    {
      Twig<TQ>[] twigs = new Twig<TQ>[PathCount];
      for (int i = 0; i < twigs.Length; i++)
        twigs[i] = this.Twigs[i].Convert(converter, token, record) ?? Garden.TwigEmpty<TQ>();

      return Garden.TreeFromTwigs(Paths, twigs);
    }

    /// <summary>
    /// Converts each twig with a plain item delegate and keeps the paths.
    /// </summary>
    public Tree<TQ> Convert<TQ>(Func<T, TQ> converter, CancellationToken token)
    {
      Twig<TQ>[] twigs = new Twig<TQ>[this.PathCount];
      for (int i = 0; i < twigs.Length; i++)
        twigs[i] = this.Twigs[i].Convert(converter, token);

      return Garden.TreeFromTwigs(this.Paths, twigs);
    }


    public Tree<TQ> TryConvert<TQ>() => TryConvert<TQ>(CancellationToken.None, null);
    public Tree<TQ> TryConvert<TQ>(CancellationToken token) => TryConvert<TQ>(token, null);
    /// <summary>
    /// Attempts a conversion to TQ without a supplied converter; null twig results become empty
    /// twigs, as in Convert.
    /// </summary>
    public virtual Tree<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record)
    {
      Twig<TQ>[] twigs = new Twig<TQ>[PathCount];
      for (int i = 0; i < twigs.Length; i++)
        twigs[i] = this.Twigs[i].TryConvert<TQ>(token, record) ?? Garden.TwigEmpty<TQ>();

      return Garden.TreeFromTwigs(Paths, twigs);
    }

    ITwigAccessor ITree.Twigs => Twigs;
    IItemAccessor ITree.Items => Items;
    IPearAccessor ITree.Pears => Pears;

    /// <summary>
    /// Lazily yields twigs by position through the Twigs accessor; the edit methods copy it with
    /// ToArray before changing anything.
    /// </summary>
    public IEnumerable<Twig<T>> AllTwigs
    {
      get
      {
        for (int i = 0; i < PathCount; i++)
          yield return Twigs[i];
      }
    }

    /// <summary>
    /// Flattens the tree into pears in path order, then leaf order within each twig, and yields
    /// nothing for empty twigs.
    /// </summary>
    public IEnumerable<Pear<T>> AllPears
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (Pear<T> currentPear in currentTwig.Pears)
            yield return currentPear;
        }
      }
    }

    /// <summary>
    /// Same walk as AllPears, but each twig supplies only its non-null pears.
    /// </summary>
    public IEnumerable<Pear<T>> NonNullPears
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (Pear<T> currentPear in currentTwig.NonNullPears)
            yield return currentPear;
        }
      }
    }

    /// <summary>
    /// Items in path order and then leaf order; whether null leaves show up here depends on each
    /// twig's Items sequence.
    /// </summary>
    public IEnumerable<T> AllItems
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (T currentItem in currentTwig.Items)
            yield return currentItem;
        }
      }
    }

    public IEnumerable<T> NonNullItems
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (T currentItem in currentTwig.NonNullItems)
            yield return currentItem;
        }
      }
    }

    IEnumerable<ITwig> ITree.AllTwigs => this.AllTwigs;

    IEnumerable<IPear> ITree.AllPears
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (Pear<T> currentPear in currentTwig.Pears)
            yield return currentPear;
        }
      }
    }

    IEnumerable<IPear> ITree.NonNullPears
    {
      get
      {
        foreach (Twig<T> currentTwig in AllTwigs)
        {
          foreach (Pear<T> currentPear in currentTwig.NonNullPears)
            yield return currentPear;
        }
      }
    }

    /// <summary>
    /// Boxes each item as object for the untyped interface, so value-type items are copied into new
    /// objects.
    /// </summary>
    IEnumerable<object> ITree.AllItems
    {
      get
      {
        foreach (T currentItem in AllItems)
          yield return currentItem;
      }
    }

    IEnumerable<object> ITree.NonNullItems
    {
      get
      {
        foreach (T currentItem in NonNullItems)
          yield return currentItem;
      }
    }

    /// <summary>
    /// Leaf count is the number of slots, nulls included; the constructors in this file keep
    /// ItemCount equal to LeafCount minus NullCount.
    /// </summary>
    public abstract int PathCount { get; }
    public abstract int LeafCount { get; }
    public abstract int NullCount { get; }
    public abstract int ItemCount { get; }
    public abstract int MetaCount { get; }

    public abstract MetaData CommonMetaData { get; }

    public abstract Paths Paths { get; }
    public abstract ITwigAccessor<T> Twigs { get; }
    public abstract IItemAccessor<T> Items { get; }
    public abstract IPearAccessor<T> Pears { get; }

    /// <summary>
    /// Each ToArrays overload gives one item array per twig; metas and nulls may come back null
    /// when a tree has nothing to store.
    /// </summary>
    public abstract void ToArrays(out T[][] items);
    public abstract void ToArrays(out T[][] items, out MetaData[][] metas);
    public abstract void ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls);

    /// <summary>
    /// The private constructor means only the nested classes below can derive from Tree&lt;T&gt;.
    /// </summary>
    private Tree() { }

    /// <summary>
    /// The tree with no paths: every count is zero, and the accessors hold no data.
    /// </summary>
    private sealed class TreeEmpty : Tree<T>
    {
      public override int PathCount => 0;
      public override int LeafCount => 0;
      public override int NullCount => 0;
      public override int ItemCount => 0;
      public override int MetaCount => 0;

      public override MetaData CommonMetaData => null;

      /// <summary>
      /// Filtering or splitting an empty tree gives back the same empty instance.
      /// </summary>
      public override Tree<T> Filter(IEnumerable<SiteRule> rules) => this;
      public override void Split(IEnumerable<SiteRule> rules, out Tree<T> positive, out Tree<T> negative)
      {
        positive = this;
        negative = this;
      }

      public override void ToArrays(out T[][] items) => items = new T[0][];
      public override void ToArrays(out T[][] items, out MetaData[][] metas) { items = new T[0][]; metas = new MetaData[0][]; }
      public override void ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls) { items = new T[0][]; metas = new MetaData[0][]; nulls = new bool[0][]; }

      public override Paths Paths => Data.Paths.Empty;
      public override ITwigAccessor<T> Twigs => _twigAccessor;
      public override IItemAccessor<T> Items => _itemAccessor;
      public override IPearAccessor<T> Pears => _pearAccessor;

      #region Fake accessors

      private static readonly ITwigAccessor<T> _twigAccessor = new TwigAccessor();
      private class TwigAccessor : ITwigAccessor<T>
      {
        /// <summary>
        /// A lookup by path gives null, while lookups by index throw, since there is no index to
        /// reach.
        /// </summary>
        public Twig<T> this[Path path] => null;
        public Twig<T> this[int index] => throw new IndexOutOfRangeException();
        public Pear<T> this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();

        ITwig ITwigAccessor.this[Path path] => null;
        ITwig ITwigAccessor.this[int index] => throw new IndexOutOfRangeException();
        IPear ITwigAccessor.this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();

        public int LongestLength => 0;
      }

      private static readonly IItemAccessor<T> _itemAccessor = new ItemAccessor();
      private class ItemAccessor : IItemAccessor<T>
      {
        public T this[Site site] => throw new IndexOutOfRangeException();
        public T this[int flatIndex] => throw new IndexOutOfRangeException();
        public T this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();
        public T this[Path path, int itemIndex] => throw new IndexOutOfRangeException();

        object IItemAccessor.this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();
        object IItemAccessor.this[Path path, int itemIndex] => throw new IndexOutOfRangeException();
        object IItemAccessor.this[Site site] => throw new IndexOutOfRangeException();
        object IItemAccessor.this[int flatIndex] => throw new IndexOutOfRangeException();
      }

      private static readonly IPearAccessor<T> _pearAccessor = new PearAccessor();
      private class PearAccessor : IPearAccessor<T>
      {
        public Pear<T> this[Site site] => throw new IndexOutOfRangeException();
        public Pear<T> this[int flatIndex] => throw new IndexOutOfRangeException();
        public Pear<T> this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();
        public Pear<T> this[Path path, int itemIndex] => throw new IndexOutOfRangeException();

        IPear IPearAccessor.this[int twigIndex, int itemIndex] => throw new IndexOutOfRangeException();
        IPear IPearAccessor.this[Path path, int itemIndex] => throw new IndexOutOfRangeException();
        IPear IPearAccessor.this[Site site] => throw new IndexOutOfRangeException();
        IPear IPearAccessor.this[int flatIndex] => throw new IndexOutOfRangeException();
      }

      #endregion
    }

    /// <summary>
    /// A tree made by Graft: each path holds either one pear or none, stored in flat arrays so no
    /// twig object is needed per path. _empty marks paths whose twig has no leaves; their pear slot
    /// is ignored.
    /// </summary>
    internal sealed class TreeGrafted : Tree<T>
    {
      private readonly Pear<T>[] _pears;
      private readonly bool[] _empty;

      public TreeGrafted(Paths paths, Pear<T>[] pears, bool[] emptyTwigs)
      {
        Paths = paths;
        _pears = pears;
        _empty = emptyTwigs;

        // The arrays are stored before this length check runs.
        if (pears.Length != emptyTwigs.Length) throw new ArgumentException("The pears and emptyTwigs arrays must be of equal length.");

        PathCount = Paths.Count;
        for (int i = 0; i < pears.Length; i++)
        {
          // Empty slots add nothing to any count; a null pear counts as a null leaf, and MetaCount
          // only counts non-null pears that have metadata.
          if (emptyTwigs[i]) continue;

          LeafCount++;
          Pear<T> pear = pears[i];
          if (pear is null)
          {
            NullCount++;
          }
          else if (Pear.HasMeta(pear))
          {
            MetaCount++;
          }
        }

        Twigs = new TwigAccessor(this);
        Items = new ItemAccessor(this);
        Pears = new PearAccessor(this);
      }

      /// <summary>
      /// Each non-empty path has exactly one leaf, so only item index 0 is valid, and an empty path
      /// has none.
      /// </summary>
      private void ValidateIndex(int twigIndex, int itemIndex = 0)
      {
        if (itemIndex != 0) throw new IndexOutOfRangeException();
        if (_empty[twigIndex]) throw new IndexOutOfRangeException();
      }

      /// <summary>
      /// Builds twig objects only when asked for; all null leaves share one static all-null twig.
      /// </summary>
      private static Twig<T> TwigFromPear(Pear<T> pear, bool empty)
      {
        if (empty) return Twig<T>.Empty;
        if (pear is null) return _singleNullTwig;
        return new Twig<T>.TwigSingleValue(pear);
      }

      public override int PathCount { get; }
      public override int LeafCount { get; }
      public override int NullCount { get; }
      public override int ItemCount => LeafCount - NullCount;
      public override int MetaCount { get; }

      private MetaData _commonMeta;

      public override MetaData CommonMetaData
      {
        get
        {
          // With no metadata at all, the answer is null without any scan.
          if (MetaCount == 0) return null;

          if (_commonMeta is null)
          {
            // The lock on the pear array stops callers from computing the result at the same time;
            // once set, the cached value is returned without locking.
            lock (_pears)
            {
              _commonMeta = MetaData.FindCommonData(GetMetaDatas());
            }
          }

          return _commonMeta;
        }
      }

      public override Tree<T> Graft()
      {
        // Grafting again only adds element 0 to every path, since each twig already has at most
        // one leaf.
        return new TreeGrafted(Paths + 0, _pears, _empty);
      }

      public override Tree<T> Flatten(Path path)
      {
        if (Paths.Count == 0) return Tree<T>.Empty;
        // Flattening passes every pear slot on, except slots of empty twigs, which hold default
        // pears.
        return new TreeOneTwig(path, Garden.TwigFromPears(_pears.Where((p, i) => !_empty[i])));
      }

      public override void ToArrays(out T[][] items)
      {
        // One array per path: empty for an empty twig, otherwise the single item, or default(T)
        // for a null pear.
        items = new T[PathCount][];
        for (int i = 0; i < PathCount; i++)
        {
          if (_empty[i])
            items[i] = new T[0];
          else
            items[i] = new[] { _pears[i] is null ? default(T) : _pears[i].Item };
        }
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas)
      {
        ToArrays(out items);
        // Without any metadata the metas output is null as a whole, not an array of empty entries.
        if (MetaCount == 0) { metas = null; return; }

        metas = new MetaData[PathCount][];
        for (int i = 0; i < PathCount; i++)
        {
          if (_empty[i])
            metas[i] = new MetaData[0];
          else
            metas[i] = new[] { _pears[i]?.Meta };
        }
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls)
      {
        ToArrays(out items, out metas);

        // Null flags are only produced for struct types that have nulls, where default(T) alone
        // cannot show which leaves are null.
        if (TypeFlavour == TypeFlavour.Struct && NullCount > 0)
        {
          nulls = new bool[PathCount][];
          for (int i = 0; i < PathCount; i++)
          {
            if (_empty[i])
              nulls[i] = new bool[0];
            else
              nulls[i] = new[] { _pears[i] is null };
          }

          return;
        }

        nulls = null;
      }

      public override Paths Paths { get; }
      public override ITwigAccessor<T> Twigs { get; }
      public override IItemAccessor<T> Items { get; }
      public override IPearAccessor<T> Pears { get; }

      /// <summary>
      /// One shared all-null twig of length 1 serves every null leaf.
      /// </summary>
      private static readonly Twig<T> _singleNullTwig = new Twig<T>.TwigAllNulls(1);
      private IEnumerable<MetaData> GetMetaDatas()
      {
        foreach (Pear<T> pear in _pears)
        {
          MetaData meta = pear?.Meta;
          if (!meta.IsNullOrEmpty()) yield return meta;
        }
      }

      private sealed class TwigAccessor : ITwigAccessor<T>
      {
        private readonly TreeGrafted _tree;

        public TwigAccessor(TreeGrafted tree)
        {
          _tree = tree;
        }

        public Twig<T> this[Path path] => this[_tree.Paths.Index(path)];
        /// <summary>
        /// The twig is built from the stored pear and its empty flag each time it is requested.
        /// </summary>
        public Twig<T> this[int index] => TwigFromPear(_tree._pears[index], _tree._empty[index]);
        public Pear<T> this[int twigIndex, int itemIndex]
        {
          get
          {
            _tree.ValidateIndex(twigIndex, itemIndex);
            return _tree._pears[twigIndex];
          }
        }

        ITwig ITwigAccessor.this[Path path] => this[path];
        ITwig ITwigAccessor.this[int index] => this[index];
        IPear ITwigAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];

        /// <summary>
        /// Every non-empty twig has one leaf, so the longest twig has one leaf unless there are no
        /// leaves at all.
        /// </summary>
        public int LongestLength => _tree.LeafCount == 0 ? 0 : 1;
      }

      private sealed class ItemAccessor : IItemAccessor<T>
      {
        private readonly TreeGrafted _tree;

        public ItemAccessor(TreeGrafted tree)
        {
          _tree = tree;
        }

        public T this[Site site] => this[site.Path, site.Item];
        public T this[int flatIndex]
        {
          get
          {
            // When no twig is empty, the flat index and the twig index are the same and can be
            // used directly.
            if (_tree.PathCount == _tree.LeafCount) return _tree._pears[flatIndex].Item;
            if (flatIndex < 0) throw new IndexOutOfRangeException();

            // Otherwise empty slots are skipped while counting down. Example: with flags [no,
            // empty, no], flat index 1 skips slot 0, passes the empty slot 1 and lands on slot 2.
            for (int i = 0; i < _tree._pears.Length; i++)
            {
              if (_tree._empty[i]) continue;
              if (flatIndex == 0) return _tree._pears[i].Item;

              flatIndex--;
            }

            throw new IndexOutOfRangeException();
          }
        }
        public T this[int twigIndex, int itemIndex]
        {
          get
          {
            _tree.ValidateIndex(twigIndex, itemIndex);
            // A null pear reads as default(T).
            return _tree._pears[twigIndex] is null ? default(T) : _tree._pears[twigIndex].Item;
          }
        }
        public T this[Path path, int itemIndex] => this[_tree.Paths.Index(path), itemIndex];

        object IItemAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        object IItemAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        object IItemAccessor.this[Site site] => this[site];
        object IItemAccessor.this[int flatIndex] => this[flatIndex];
      }

      private sealed class PearAccessor : IPearAccessor<T>
      {
        private readonly TreeGrafted _tree;

        public PearAccessor(TreeGrafted tree)
        {
          _tree = tree;
        }

        public Pear<T> this[Site site] => this[site.Path, site.Item];
        public Pear<T> this[int flatIndex]
        {
          get
          {
            // Same flat-index mapping as ItemAccessor, but the pear is returned in place of its
            // item.
            if (_tree.PathCount == _tree.LeafCount) return _tree._pears[flatIndex];
            if (flatIndex < 0) throw new IndexOutOfRangeException();

            for (int i = 0; i < _tree._pears.Length; i++)
            {
              if (_tree._empty[i]) continue;
              if (flatIndex == 0) return _tree._pears[i];

              flatIndex--;
            }

            throw new IndexOutOfRangeException();
          }
        }
        public Pear<T> this[int twigIndex, int itemIndex]
        {
          get
          {
            _tree.ValidateIndex(twigIndex, itemIndex);
            return _tree._pears[twigIndex];
          }
        }
        public Pear<T> this[Path path, int itemIndex] => this[_tree.Paths.Index(path), itemIndex];

        IPear IPearAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        IPear IPearAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        IPear IPearAccessor.this[Site site] => this[site];
        IPear IPearAccessor.this[int flatIndex] => this[flatIndex];
      }
    }

    /// <summary>
    /// The general tree: one twig object per path, with counts summed once in the constructor.
    /// </summary>
    internal sealed class TreeManyTwigs : Tree<T>
    {
      private readonly Twig<T>[] _twigs;

      public TreeManyTwigs(Paths paths, Twig<T>[] twigs)
      {
        // Null twigs are replaced with Twig<T>.Empty in the given array itself before it is
        // stored.
        ValidateArguments(paths, twigs);

        Paths = paths;
        _twigs = twigs;

        PathCount = paths.Count;
        for (int i = 0; i < _twigs.Length; i++)
        {
          LeafCount += _twigs[i].LeafCount;
          NullCount += _twigs[i].NullCount;
          MetaCount += _twigs[i].MetaCount;
        }

        Twigs = new TwigAccessor(this);
        Items = new ItemAccessor(this);
        Pears = new PearAccessor(this);
      }

      private static void ValidateArguments(Paths paths, Twig<T>[] twigs)
      {
        if (paths is null) throw new ArgumentNullException(nameof(paths));
        if (twigs is null) throw new ArgumentNullException(nameof(twigs));
        if (paths.Count != twigs.Length) throw new ArgumentException("Path and twig arrays need to be the same size.");
        // An empty tree must use the shared Empty instance; this form needs at least one path.
        if (paths.Count == 0) throw new ArgumentException($"{nameof(TreeManyTwigs)} cannot be constructed with empty path/twig arrays.");

        for (int i = 0; i < twigs.Length; i++)
        {
          if (twigs[i] is null) twigs[i] = Twig<T>.Empty;
        }
      }

      public override int PathCount { get; }
      public override int LeafCount { get; }
      public override int NullCount { get; }
      public override int ItemCount => LeafCount - NullCount;
      public override int MetaCount { get; }

      private MetaData _commonMeta;

      public override MetaData CommonMetaData
      {
        get
        {
          // Computed on first read under a lock on the twig array and cached for later reads; a
          // null result is computed again on the next read.
          if (_commonMeta is null)
          {
            lock (_twigs)
            {
              _commonMeta = MetaData.FindCommonData(LeafMetaDatas());
            }
          }

          return _commonMeta;
        }
      }

      public override void ToArrays(out T[][] items)
      {
        items = new T[_twigs.Length][];
        for (int i = 0; i < _twigs.Length; i++)
          items[i] = _twigs[i].ToItemArray(ToArrayMethod.Always);
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas)
      {
        ToArrays(out items);
        // With no metadata in any twig, metas is null as a whole.
        if (MetaCount == 0) { metas = null; return; }

        metas = new MetaData[_twigs.Length][];
        for (int i = 0; i < _twigs.Length; i++)
          metas[i] = _twigs[i].ToMetaArray(ToArrayMethod.Always);
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls)
      {
        ToArrays(out items, out metas);

        // Null flags are only made for struct types with nulls, as in the grafted form.
        if (TypeFlavour == TypeFlavour.Struct && NullCount > 0)
        {
          nulls = new bool[_twigs.Length][];
          for (int i = 0; i < _twigs.Length; i++)
            nulls[i] = _twigs[i].ToNullArray(ToArrayMethod.Always);

          return;
        }

        nulls = null;
      }

      public override Paths Paths { get; }
      public override ITwigAccessor<T> Twigs { get; }
      public override IItemAccessor<T> Items { get; }
      public override IPearAccessor<T> Pears { get; }

      /// <summary>
      /// Yields each leaf's metadata that is not null or empty, skipping twigs with no metadata.
      /// </summary>
      private IEnumerable<MetaData> LeafMetaDatas()
      {
        foreach (Twig<T> twig in _twigs)
        {
          if (twig.MetaCount <= 0) continue;

          for (int i = 0; i < twig.LeafCount; i++)
          {
            MetaData meta = twig.MetaAt(i);
            if (!meta.IsNullOrEmpty()) yield return meta;
          }
        }
      }

      private sealed class TwigAccessor : ITwigAccessor<T>
      {
        private readonly TreeManyTwigs _tree;

        public TwigAccessor(TreeManyTwigs tree)
        {
          _tree = tree;
          // The longest twig length is worked out once here, since the twig array is never changed
          // after the tree is built.
          this.LongestLength = 0;
          for (int i = 0; i < _tree._twigs.Length; i++)
            this.LongestLength = Math.Max(this.LongestLength, _tree._twigs[i].LeafCount);
        }

        public Twig<T> this[Path path] => this[_tree.Paths.Index(path)];
        public Twig<T> this[int index] => _tree._twigs[index];
        public Pear<T> this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex][itemIndex];

        ITwig ITwigAccessor.this[Path path] => this[path];
        ITwig ITwigAccessor.this[int index] => this[index];
        IPear ITwigAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];

        public int LongestLength { get; }
      }

      private sealed class ItemAccessor : IItemAccessor<T>
      {
        private readonly TreeManyTwigs _tree;

        public ItemAccessor(TreeManyTwigs tree)
        {
          _tree = tree;
        }

        public T this[Site site] => this[site.Path, site.Item];
        /// <summary>
        /// Walks the twigs and subtracts each leaf count until the index fits. Example: twigs of 3,
        /// 0 and 2 leaves with flat index 4 go 4 → 1 → 1, which lands on item 1 of the third twig.
        /// </summary>
        public T this[int flatIndex]
        {
          get
          {
            for (int i = 0; i < _tree._twigs.Length; i++)
            {
              var twig = _tree._twigs[i];
              if (flatIndex < twig.LeafCount) return twig.ItemAt(flatIndex);

              flatIndex -= twig.LeafCount;
            }

            throw new IndexOutOfRangeException();
          }
        }
        public T this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex].ItemAt(itemIndex);
        public T this[Path path, int itemIndex] => _tree._twigs[_tree.Paths.Index(path)].ItemAt(itemIndex);

        object IItemAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        object IItemAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        object IItemAccessor.this[Site site] => this[site];
        object IItemAccessor.this[int flatIndex] => this[flatIndex];
      }

      private sealed class PearAccessor : IPearAccessor<T>
      {
        private readonly TreeManyTwigs _tree;

        public PearAccessor(TreeManyTwigs tree)
        {
          _tree = tree;
        }

        public Pear<T> this[Site site] => this[site.Path, site.Item];
        public Pear<T> this[int flatIndex]
        {
          get
          {
            for (int i = 0; i < _tree._twigs.Length; i++)
            {
              var twig = _tree._twigs[i];
              if (flatIndex < twig.LeafCount) return twig[flatIndex];

              flatIndex -= twig.LeafCount;
            }

            throw new IndexOutOfRangeException();
          }
        }
        public Pear<T> this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex][itemIndex];
        public Pear<T> this[Path path, int itemIndex] => _tree._twigs[_tree.Paths.Index(path)][itemIndex];

        IPear IPearAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        IPear IPearAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        IPear IPearAccessor.this[Site site] => this[site];
        IPear IPearAccessor.this[int flatIndex] => this[flatIndex];
      }
    }

    /// <summary>
    /// A tree with exactly one path, which hands every count and query to its single twig.
    /// </summary>
    internal sealed class TreeOneTwig : Tree<T>
    {
      private readonly Twig<T> _twig;

      public TreeOneTwig(Path path, Twig<T> twig)
      {
        Paths = new Paths(path);
        _twig = twig ?? throw new ArgumentNullException(nameof(twig));

        Twigs = new TwigAccessor(this);
        Items = new ItemAccessor(this);
        Pears = new PearAccessor(this);
      }

      public override int PathCount => 1;
      public override int LeafCount => _twig.LeafCount;
      public override int NullCount => _twig.NullCount;
      public override int ItemCount => _twig.ItemCount;
      public override int MetaCount => _twig.MetaCount;

      public override MetaData CommonMetaData => _twig.CommonMetaData;

      /// <summary>
      /// Tests every leaf against the rules on the one path and keeps the matching leaves, where
      /// the base Filter keeps or drops whole twigs.
      /// </summary>
      public override Tree<T> Filter(IEnumerable<SiteRule> rules)
      {
        Path path = this.Paths[0];
        bool[] keep = new bool[_twig.LeafCount];
        bool edited = false;

        for (int i = 0; i < keep.Length; i++)
        {
          foreach (SiteRule rule in rules)
          {
            if (!rule.IsMatch(path, i)) continue;

            keep[i] = true;
            edited = true;
          }
        }

        if (edited)
          return new TreeOneTwig(path, _twig.RemovePattern(keep, RemovalMethod.RemoveWhenFalse));

        return this;
      }

      /// <summary>
      /// Unlike the base Split, matching leaves are removed from negative and other leaves from
      /// positive, so the two twigs can be shorter than the original.
      /// </summary>
      public override void Split(IEnumerable<SiteRule> rules, out Tree<T> positive, out Tree<T> negative)
      {
        Path path = this.Paths[0];
        bool[] keep = new bool[_twig.LeafCount];

        for (int i = 0; i < keep.Length; i++)
        {
          foreach (SiteRule rule in rules)
          {
            if (!rule.IsMatch(path, i)) continue;

            keep[i] = true;
          }
        }

        positive = new TreeOneTwig(path, _twig.RemovePattern(keep, RemovalMethod.RemoveWhenFalse));
        negative = new TreeOneTwig(path, _twig.RemovePattern(keep, RemovalMethod.RemoveWhenTrue));
      }

      public override void ToArrays(out T[][] items)
      {
        items = new T[1][];
        items[0] = _twig.ToItemArray(ToArrayMethod.Always);
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas)
      {
        ToArrays(out items);
        metas = new MetaData[1][];
        // The metadata array is only filled if the twig has metadata, so metas[0] may be null
        // while metas itself is not.
        metas[0] = _twig.ToMetaArray(ToArrayMethod.IfExists);
      }

      public override void ToArrays(out T[][] items, out MetaData[][] metas, out bool[][] nulls)
      {
        ToArrays(out items, out metas);
        nulls = new bool[1][];

        // Null flags are only requested for struct types; for other types nulls[0] stays null.
        if (TypeFlavour == TypeFlavour.Struct)
          nulls[0] = _twig.ToNullArray(ToArrayMethod.IfExists);
      }

      public override Paths Paths { get; }
      public override ITwigAccessor<T> Twigs { get; }
      public override IItemAccessor<T> Items { get; }
      public override IPearAccessor<T> Pears { get; }

      private sealed class TwigAccessor : ITwigAccessor<T>
      {
        private readonly TreeOneTwig _tree;

        public TwigAccessor(TreeOneTwig tree)
        {
          _tree = tree;
        }

        /// <summary>
        /// A different path gives null here, while the item and pear lookups by path throw.
        /// </summary>
        public Twig<T> this[Path path] => path == _tree.Paths[0] ? _tree._twig : null;
        public Twig<T> this[int index]
        {
          get
          {
            if (index == 0) return _tree._twig;
            throw new IndexOutOfRangeException();
          }
        }
        public Pear<T> this[int twigIndex, int itemIndex]
        {
          get
          {
            if (twigIndex != 0) throw new IndexOutOfRangeException();

            return _tree._twig[itemIndex];
          }
        }


        ITwig ITwigAccessor.this[Path path] => this[path];
        ITwig ITwigAccessor.this[int index] => this[index];
        IPear ITwigAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];

        public int LongestLength => _tree._twig.LeafCount;
      }

      private sealed class ItemAccessor : IItemAccessor<T>
      {
        private readonly TreeOneTwig _tree;

        public ItemAccessor(TreeOneTwig tree)
        {
          _tree = tree;
        }

        public T this[Site site]
        {
          get
          {
            if (site.Path == _tree.Paths[0])
              return _tree._twig.ItemAt(site.Item);

            throw new IndexOutOfRangeException();
          }
        }
        /// <summary>
        /// A flat index maps straight onto the single twig, since there is nothing to skip.
        /// </summary>
        public T this[int flatIndex] => _tree._twig.ItemAt(flatIndex);
        public T this[int twigIndex, int itemIndex]
        {
          get
          {
            if (twigIndex != 0) throw new IndexOutOfRangeException();

            return _tree._twig.ItemAt(itemIndex);
          }
        }
        public T this[Path path, int itemIndex]
        {
          get
          {
            if (path != _tree.Paths[0]) throw new IndexOutOfRangeException();

            return _tree._twig.ItemAt(itemIndex);
          }
        }

        object IItemAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        object IItemAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        object IItemAccessor.this[Site site] => this[site];
        object IItemAccessor.this[int flatIndex] => this[flatIndex];
      }

      private sealed class PearAccessor : IPearAccessor<T>
      {
        private readonly TreeOneTwig _tree;

        public PearAccessor(TreeOneTwig tree)
        {
          _tree = tree;
        }

        public Pear<T> this[Site site]
        {
          get
          {
            if (site.Path == _tree.Paths[0])
              return _tree._twig[site.Item];

            throw new IndexOutOfRangeException();
          }
        }
        /// <summary>
        /// Same as the item form: the flat index is used as the leaf index in the only twig.
        /// </summary>
        public Pear<T> this[int flatIndex] => _tree._twig[flatIndex];
        public Pear<T> this[int twigIndex, int itemIndex]
        {
          get
          {
            if (twigIndex != 0) throw new IndexOutOfRangeException();

            return _tree._twig[itemIndex];
          }
        }
        public Pear<T> this[Path path, int itemIndex]
        {
          get
          {
            if (path != _tree.Paths[0]) throw new IndexOutOfRangeException();

            return _tree._twig[itemIndex];
          }
        }

        IPear IPearAccessor.this[int twigIndex, int itemIndex] => this[twigIndex, itemIndex];
        IPear IPearAccessor.this[Path path, int itemIndex] => this[path, itemIndex];
        IPear IPearAccessor.this[Site site] => this[site];
        IPear IPearAccessor.this[int flatIndex] => this[flatIndex];
      }
    }
  }
}
