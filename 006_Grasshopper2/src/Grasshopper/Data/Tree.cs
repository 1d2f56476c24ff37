/*
 * Holds a tree of data as a path list and a matching array of twigs, where the twig at index i
 * belongs to the path at index i. The counts are summed once at construction, while the common
 * type and shared metadata are worked out on first use and cached. Accessor objects give indexed
 * access by twig index, path, site or flat position. Every manipulator leaves this instance
 * unchanged and returns either a new tree or this same one when nothing changes. Split divides the
 * data by site rules into two trees that keep this tree's topology.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Grasshopper.Data.Meta;
using Grasshopper.Data.Rules;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;

namespace Grasshopper.Data
{
  public sealed partial class Tree : ITree
  {
    #region private fields
    /// <summary>
    /// Parallel to Paths: the twig at index i holds the leaves of Paths[i]; the constructor rejects
    /// arrays of a different length.
    /// </summary>
    private readonly ITwig[] _twigs;

    /// <summary>
    /// Shared instance with no paths and no twigs, returned by Split when there is nothing to
    /// divide.
    /// </summary>
    internal static Tree Empty { get; }
      = new Tree(Paths.Empty, new ITwig[0]);

    /// <summary>
    /// Common type, its flavour and its assistant, filled together by TypeCache on first use.
    /// </summary>
    private (Type Type, TypeFlavour Flavour, ITypeAssistant Assistant) _typeCache;
    /// <summary>
    /// Volatile so a reader that sees true without the lock also sees the finished tuple in
    /// _typeCache.
    /// </summary>
    private volatile bool _typeCacheFilled;
    /// <summary>
    /// Filled on first read of CommonMetaData and reused afterwards.
    /// </summary>
    private MetaData _commonMeta;
    #endregion
    #region construction
    /// <summary>
    /// The counts are summed once here and never change afterwards; for example, twigs with leaf
    /// counts 3 and 2 give LeafCount 5.
    /// </summary>
    internal Tree(Paths paths, ITwig[] twigs)
    {
      if (paths.Length != twigs.Length)
      { throw new ArgumentException("Path and twig arrays must be of equal length."); }
      Paths = paths;
      _twigs = twigs;

      foreach (var twig in twigs)
      {
        LeafCount += twig.LeafCount;
        NullCount += twig.NullCount;
        ItemCount += twig.ItemCount;
        MetaCount += twig.MetaCount;
      }
    }
    #endregion

    /// <summary>
    /// Checks the flag without locking first; only the first caller takes the lock and scans the
    /// leaves. A tree with no paths, or one whose leaves are all null, gets object as its type.
    /// </summary>
    private (Type Type, TypeFlavour Flavour, ITypeAssistant Assistant) TypeCache
    {
      get
      {
        (Type Type, TypeFlavour Flavour, ITypeAssistant Assistant) tc;
        if (_typeCacheFilled) return _typeCache;

        // Paths is locked because it is a reference that lives as long as the tree.
        lock (Paths)
        {
          tc = _typeCache;
          // Another thread may have filled the cache while this one waited for the lock.
          if (tc.Type != null) return tc;

          Type type = null;
          if (Paths.Length == 0)
          {
            type = typeof(object);
          }
          else
          {
            TypeOverlap o = null;
            // Null leaves are skipped, so they never widen the common type; each non-null leaf's
            // type is added to the overlap.
            foreach (var twig in _twigs)
            {
              for (int i = 0; i < twig.LeafCount; ++i)
              {
                if (twig.NullAt(i))
                  continue;

                if (o == null)
                  o = new TypeOverlap(twig.TypeAt(i));
                else
                  o.Include(twig.TypeAt(i));
              }
            }

            if (o == null)
              type = typeof(object);
            else
              type = o.CommonType;
          }

          // The flavour and the assistant both come from the single common type found above.
          tc = (type, TypeUtility.DetermineFlavour(type), TypeAssistantServer.FindByType(type));
          // The flag is set last, after the whole tuple is stored, so the unlocked read above never
          // sees a half-built tuple.
          _typeCache = tc;
          _typeCacheFilled = true;
        }
        return tc;
      }
    }

    public Type Type => TypeCache.Type;
    public TypeFlavour TypeFlavour => TypeCache.Flavour;
    public ITypeAssistant TypeAssistant => TypeCache.Assistant;

    public int PathCount => Paths.Length;
    public int LeafCount { get; }
    public int NullCount { get; }
    public int ItemCount { get; }
    public int MetaCount { get; }

    public MetaData CommonMetaData
    {
      get
      {
        // Returns null without scanning when no leaf carries metadata.
        if (MetaCount == 0)
          return null;

        if (_commonMeta == null)
        {
          lock (_twigs)
          {
            _commonMeta = MetaData.FindCommonData(collectMetaData());
          }
        }

        return _commonMeta;

        // Yields only non-empty metadata and skips whole twigs that have none, so FindCommonData
        // sees only real entries.
        IEnumerable<MetaData> collectMetaData()
        {
          foreach (var twig in _twigs)
          {
            if (twig.MetaCount == 0)
              continue;

            for (int i = 0; i < twig.LeafCount; i++)
            {
              var meta = twig.MetaAt(i);
              if (meta.IsNullOrEmpty())
                continue;

              yield return meta;
            }
          }
        }
      }
    }

    /// <summary>
    /// A path that is not in the tree gives a negative index, and reading the twig array at that
    /// index throws.
    /// </summary>
    public bool NullAt(Path path, int itemIndex)
    { return NullAt(PathIndex(path), itemIndex); }

    public bool NullAt(int twigIndex, int itemIndex)
    { return _twigs[twigIndex].NullAt(itemIndex); }

    public override string ToString()
    { return ToString(TwigFormatStyle.Topology); }

    public string ToString(TwigFormatStyle style)
    { return Garden.Describe(this, style); }

    public string Description => Garden.Describe(this);

    public TreeSimilarity Similarity(ITree tree)
    { return Garden.Similarity(this, tree); }

    public Paths Paths { get; }

    #region accessors
    private ITwigAccessor _twigAccessor;
    /// <summary>
    /// Created on first use and reused; each accessor reads straight from this tree's twig array.
    /// </summary>
    public ITwigAccessor Twigs => _twigAccessor ?? (_twigAccessor = new TwigAccessor(this));

    private sealed class TwigAccessor : ITwigAccessor
    {
      private readonly Tree _tree;

      /// <summary>
      /// LongestLength is fixed when the accessor is created; for example, twigs with 3, 0 and 5
      /// leaves give 5.
      /// </summary>
      public TwigAccessor(Tree tree)
      {
        _tree = tree;

        LongestLength = 0;
        for (int i = 0; i < _tree._twigs.Length; i++)
        { LongestLength = Math.Max(LongestLength, _tree._twigs[i].LeafCount); }
      }

      ITwig ITwigAccessor.this[int index] => _tree._twigs[index];
      ITwig ITwigAccessor.this[Path path] => _tree._twigs[_tree.PathIndex(path)];
      IPear ITwigAccessor.this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex][itemIndex];
      public int LongestLength { get; }
    }

    private IItemAccessor _itemAccessor;
    public IItemAccessor Items => _itemAccessor ?? (_itemAccessor = new ItemAccessor(this));

    private sealed class ItemAccessor : IItemAccessor
    {
      private readonly Tree _tree;

      public ItemAccessor(Tree tree)
      { _tree = tree; }

      object IItemAccessor.this[Site site] => _tree._twigs[_tree.PathIndex(site.Path)].ItemAt(site.Item);
      object IItemAccessor.this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex].ItemAt(itemIndex);
      object IItemAccessor.this[Path path, int itemIndex] => _tree._twigs[_tree.PathIndex(path)].ItemAt(itemIndex);
      /// <summary>
      /// Walks the twigs in order, subtracting each leaf count until the index falls inside one.
      /// For example, with leaf counts 3 and 2, flat index 4 becomes 1 and returns item 1 of the
      /// second twig. Empty twigs are passed over because they subtract nothing.
      /// </summary>
      object IItemAccessor.this[int flatIndex]
      {
        get
        {
          foreach (var twig in _tree._twigs)
          {
            if (flatIndex < twig.LeafCount)
              return twig.ItemAt(flatIndex);
            flatIndex -= twig.LeafCount;
          }

          throw new IndexOutOfRangeException("Flat index exceeds tree data.");
        }
      }
    }

    private IPearAccessor _pearAccessor;
    public IPearAccessor Pears => _pearAccessor ?? (_pearAccessor = new PearAccessor(this));

    private sealed class PearAccessor : IPearAccessor
    {
      private readonly Tree _tree;

      public PearAccessor(Tree tree)
      { _tree = tree; }

      IPear IPearAccessor.this[Site site] => _tree._twigs[_tree.PathIndex(site.Path)][site.Item];
      IPear IPearAccessor.this[int twigIndex, int itemIndex] => _tree._twigs[twigIndex][itemIndex];
      IPear IPearAccessor.this[Path path, int itemIndex] => _tree._twigs[_tree.PathIndex(path)][itemIndex];
      /// <summary>
      /// Same walk as the flat item index, but it returns the pear so the metadata comes with it.
      /// </summary>
      IPear IPearAccessor.this[int flatIndex]
      {
        get
        {
          foreach (var twig in _tree._twigs)
          {
            if (flatIndex < twig.LeafCount)
              return twig[flatIndex];
            flatIndex -= twig.LeafCount;
          }

          throw new IndexOutOfRangeException("Flat index exceeds tree data.");
        }
      }
    }

    /// <summary>
    /// Yields the twigs lazily, in path order.
    /// </summary>
    public IEnumerable<ITwig> AllTwigs
    {
      get
      {
        for (int i = 0; i < _twigs.Length; i++)
        {
          yield return _twigs[i];
        }
      }
    }

    public IEnumerable<object> AllItems
    {
      get
      {
        for (int i = 0; i < _twigs.Length; i++)
        {
          foreach (var item in _twigs[i].Items)
          {
            yield return item;
          }
        }
      }
    }

    /// <summary>
    /// Each twig supplies its own non-null items; the twigs are visited in path order.
    /// </summary>
    public IEnumerable<object> NonNullItems
    {
      get
      {
        for (int i = 0; i < _twigs.Length; i++)
        {
          foreach (var item in _twigs[i].NonNullItems)
          {
            yield return item;
          }
        }
      }
    }

    public IEnumerable<IPear> AllPears
    {
      get
      {
        for (int i = 0; i < _twigs.Length; i++)
        {
          foreach (var item in _twigs[i].Pears)
          {
            yield return item;
          }
        }
      }
    }

    /// <summary>
    /// Only checks bounds at the access level given: an item needs a valid twig index and item
    /// index, a twig needs only a valid twig index, and a whole tree always matches. An unknown
    /// access level throws.
    /// </summary>
    public bool IsCoincidentWith(Coverage coverage)
    {
      switch (coverage.Access)
      {
        case Access.Item:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length) return false;
          if (coverage.ItemIndex < 0 || coverage.ItemIndex >= _twigs[coverage.TwigIndex].LeafCount) return false;
          return true;
        case Access.Twig:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length) return false;
          return true;
        case Access.Tree:
          return true;
        default:
          throw new ArgumentException($"Unrecodnigsed coverage: {coverage}");
      }
    }

    /// <summary>
    /// Uses the same bounds as IsCoincidentWith but returns the pear, the twig or this tree, and
    /// null when the indices are out of range.
    /// </summary>
    public object GetCoverage(Coverage coverage)
    {
      switch (coverage.Access)
      {
        case Access.Item:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length) return null;
          if (coverage.ItemIndex < 0 || coverage.ItemIndex >= _twigs[coverage.TwigIndex].LeafCount) return null;
          return _twigs[coverage.TwigIndex][coverage.ItemIndex];
        case Access.Twig:
          if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length) return null;
          return _twigs[coverage.TwigIndex];
        case Access.Tree:
          return this;
        default:
          throw new ArgumentException($"Unrecodnigsed coverage: {coverage}");
      }
    }

    /// <summary>
    /// False when the path is absent or when the item index lies outside that twig's leaves.
    /// </summary>
    public bool IsCoincidentWith(Site site)
    {
      int twigIndex = PathIndex(site.Path);
      if (twigIndex < 0) return false;

      if (site.Item < 0 || site.Item >= _twigs[twigIndex].LeafCount) return false;

      return true;
    }

    public bool PathExists(Path path)
    { return PathIndex(path) >= 0; }

    public int PathIndex(Path path)
    { return Paths.Index(path); }
    #endregion

    #region manipulators
    public ITree WithPathPrefix(Path path)
    { return new Tree(path + Paths, _twigs); }

    public ITree WithPathPrefix(int element)
    { return new Tree(element + Paths, _twigs); }

    public ITree WithPathSuffix(int element)
    {
      // A suffix may reorder the paths, so the twigs are sorted along with them.
      var paths = Paths.FromUnsorted(Paths.Select(p => p + element), _twigs, out ITwig[] twigs);
      return new Tree(paths, twigs);
    }

    public ITree WithPathSuffix(Path path)
    {
      // Same as the element suffix: the twigs are reordered together with the suffixed paths.
      var paths = Paths.FromUnsorted(Paths.Select(p => p + path), _twigs, out ITwig[] twigs);
      return new Tree(paths, twigs);
    }

    /// <summary>
    /// Only the number of paths is checked; the twigs are reattached in order to the new paths.
    /// </summary>
    public ITree WithPaths(Paths paths)
    {
      if (paths.Length != Paths.Length) throw new TreeBijectionException();
      return new Tree(paths, _twigs);
    }

    /// <summary>
    /// Lays out this tree's pears in flat order over the source's paths and twig sizes. For
    /// example, with leaf counts [2,3] here and [1,4] in the source, the first pear goes to the
    /// first twig and the next four to the second.
    /// </summary>
    public ITree WithTopology(ITree source)
    {
      if (source.LeafCount != LeafCount)
        throw new ArgumentException("Source tree must have the same leaf count as this tree.");

      var arr = AllPears.ToArray();
      var tgs = new ITwig[source.PathCount];
      int offset = 0;
      for (var i = 0; i < source.PathCount; i++)
      {
        var count = source.Twigs[i].LeafCount;
        // Empty source twigs take no pears, so the offset moves forward only for twigs that are
        // filled.
        if (count == 0)
          tgs[i] = Garden.ITwigEmpty();
        else
        {
          tgs[i] = Garden.ITwigFromPears(arr.Slice(offset, offset + count));
          offset += count;
        }
      }

      return Garden.ITreeFromITwigs(source.Paths, tgs);
    }

    public ITree WithoutMetaData()
    { return new Tree(Paths, _twigs.Convert(t => t.ClearMetaData())); }

    public ITree Filter(IEnumerable<SiteRule> rules)
    {
      return Filter(rules.ToArray());
    }

    public ITree Flatten()
    { return Flatten(Path.Zero); }

    /// <summary>
    /// Every twig is merged, in path order, into one twig stored under the given path; Flatten()
    /// uses Path.Zero.
    /// </summary>
    public ITree Flatten(Path path)
    {
      var joined = Garden.MergeTwigs(_twigs);
      return new Tree(new Paths(path), new[] {joined});
    }

    /// <summary>
    /// Gives each leaf its own path, made of its twig's path plus its leaf index. For example, a
    /// twig at {0} with two leaves gives {0;0} and {0;1}.
    /// </summary>
    public ITree Graft()
    {
      var pears = new List<Pear<object>>(LeafCount);
      var paths = new List<Path>(LeafCount);
      var nulls = new List<bool>(LeafCount);

      for (int tWIdx = 0; tWIdx < _twigs.Length; tWIdx++)
      {
        var path = Paths[tWIdx];
        var twig = _twigs[tWIdx];

        // An empty twig still produces one path (path + 0) with a default pear, flagged true in
        // nulls so that it stays apart from real leaves.
        if (twig.LeafCount == 0)
        {
          nulls.Add(true);
          pears.Add(default);
          paths.Add(path + 0);
          continue;
        }

        for (int iLdx = 0; iLdx < twig.LeafCount; iLdx++)
        {
          paths.Add(path + iLdx);
          nulls.Add(false);

          // A null leaf keeps its path and gets a null pear, but its flag stays false.
          if (twig.NullAt(iLdx))
          {
            pears.Add(Pear<object>.Null);
            continue;
          }

          pears.Add(twig[iLdx].ToType<object>());
        }
      }

      return new Tree<object>.TreeGrafted(new Paths(paths), pears.ToArray(), nulls.ToArray());
    }

    /// <summary>
    /// Swaps one path element with the item index. For example, leaf 2 of twig {5;7} with
    /// elementIndex -1 (the last element) moves to path {5;2} at item 7.
    /// </summary>
    public ITree Flip(int elementIndex)
    {
      var lst = new List<ILeaf>(LeafCount);

      for (int pLdx = 0; pLdx < PathCount; pLdx++)
      {
        var path = Paths[pLdx];
        var twg = Twigs[pLdx];
        for (int iLdx = 0; iLdx < twg.LeafCount; iLdx++)
        {
          // A negative elementIndex counts from the end of each path, so paths of different
          // lengths can resolve to different elements.
          var elementForLeaf = elementIndex < 0 ? path.Length + elementIndex : elementIndex;

          var pear = twg[iLdx];
          var unselected = path.Replace(elementForLeaf, iLdx);
          var selected = path[elementForLeaf];
          var site = new Site(unselected, selected);
          var leaf = new Leaf(pear, site);

          lst.Add(leaf);
        }
      }

      return Garden.ITreeFromILeaves(lst);
    }

    public ITree WithRandomisedTwigs()
    {
      // Seeded from the hash of Description, so trees that describe the same way get the same
      // seed.
      var random = new Random(Description.GetHashCode());
      return WithRandomisedTwigs(random);
    }

    public ITree WithRandomisedTwigs(Random random)
    {
      if (PathCount == 0) return this;

      return new Tree(Paths, _twigs.Convert(t => ranTwig(t)));

      ITwig ranTwig(ITwig twig)
      {
        // Twigs with fewer than two leaves, or with only nulls, are returned as they are.
        if (twig.LeafCount < 2) return twig;
        if (twig.NullCount == twig.LeafCount) return twig;

        // Sorting by one random key per leaf shuffles the twig.
        var keys = random.CreateDoubleArray(twig.LeafCount);
        return twig.Sort(keys);
      }
    }

    public ITree WithoutEmptyTwigs()
    {
      var newPaths = Paths;

      var newTwigs = _twigs;
      // Runs backwards so that removing index i does not shift the indices still to be visited.
      for (int i = newTwigs.Length - 1; i >= 0; --i)
      {
        if (newTwigs[i].LeafCount > 0)
          continue;

        newTwigs = newTwigs.RemoveAt(i);
        newPaths = newPaths.RemoveAt(i);
      }

      return new Tree(newPaths, newTwigs);
    }

    public ITree WithoutNullItems()
    { return new Tree(Paths, _twigs.Convert(t => t.RemoveNulls())); }

    /// <summary>
    /// Paths that are not present are ignored. Each index is looked up in the shrinking list, so a
    /// path repeated in the arguments is removed only once.
    /// </summary>
    public ITree WithoutPaths(params Path[] paths)
    {
      var lhsPaths = Paths;
      var lhsTwigs = _twigs;

      foreach (var path in paths)
      {
        var idx = lhsPaths.Index(path);
        if (idx >= 0)
        {
          lhsPaths = lhsPaths.RemoveAt(idx);
          lhsTwigs = lhsTwigs.RemoveAt(idx);
        }
      }

      return new Tree(lhsPaths, lhsTwigs);
    }

    public ITree WithoutPaths(IEnumerable<Path> paths)
    { return WithoutPaths(paths.ToArray()); }

    public ITree WithoutSites(IEnumerable<Site> sites)
    { return WithoutSites(sites.ToArray()); }

    /// <summary>
    /// Returns this unchanged when the tree is empty, the path is missing or the item index is out
    /// of range; otherwise only the addressed twig is rebuilt from a copy of its pears.
    /// </summary>
    public ITree WithSite(Site site, IPear pear)
    {
      if (PathCount == 0) return this;
      var i = Paths.Index(site.Path);
      if (i < 0) return this;

      var tgs = AllTwigs.ToArray();
      if (!(site.Item >= 0) || !(site.Item < tgs[i].LeafCount)) return this;

      var pls = tgs[i].ToPearArray(ToArrayMethod.Always);
      pls[site.Item] = pear;
      tgs[i] = Garden.ITwigFromPears(pls);

      return Garden.ITreeFromITwigs(Paths, tgs);
    }

    public ITree WithRenumberedPaths()
    { return WithRenumberedPaths(Path.Zero, 0); }

    public ITree WithRenumberedPaths(int start)
    { return WithRenumberedPaths(new Path(start), 0); }

    /// <summary>
    /// The i-th twig gets path.Offset(index, i), and the twig order is kept. For example,
    /// WithRenumberedPaths(3) starts from path {3} with element index 0.
    /// </summary>
    public ITree WithRenumberedPaths(Path path, int index)
    {
      if (Paths.Length == 0)
        return this;

      var npth = new Path[Paths.Length];
      for (int i = 0; i < npth.Length; i++)
      { npth[i] = path.Offset(index, i); }

      return new Tree(new Paths(npth), _twigs);
    }

    public ITree WithIncrementalPaths()
    { return new Tree(Paths.MakeIncremental(), _twigs); }

    public ITree WithSimplifiedPaths(PathAlignment options)
    { return new Tree(Paths.Simplify(options), _twigs); }

    /// <summary>
    /// Three cases: find is absent (no change), replace is absent (find is renamed and moved), or
    /// both exist (find's twig is merged into replace's).
    /// </summary>
    public ITree ReplacePath(Path find, Path replace)
    {
      var lPath = Paths;
      var lTwig = _twigs;

      var iFind = lPath.Index(find);
      if (iFind < 0) return this; // No replacement necessary.

      var iRepl = lPath.Index(replace);

      // The replacement path does not exist, but the target path (find) exists.
      // We simply swap 'find' with 'replace'.
      if (iRepl < 0)
      {
        // Insert may put replace at a different index from the one find had, so the twig is moved
        // to that index.
        lPath = lPath.Remove(find);
        lPath = lPath.Insert(replace);

        var jRepl = lPath.Index(replace);
        if (iFind != jRepl)
        {
          var iTwig = lTwig[iFind];
          lTwig = lTwig.RemoveAt(iFind);
          lTwig = lTwig.Insert(jRepl, iTwig);
        }
      }

      // The replacement path is the target path.
      else if (iFind == iRepl)
      {
        // find and replace resolve to the same index here, so the paths are rebuilt with no change
        // to the twigs.
        lPath = lPath.Remove(find);
        lPath = lPath.Insert(replace);
      }

      // Both the 'find' path and the 'replace' path exist
      // so we move all the items from 'find' into 'replace' and delete the 'find' path.
      else
      {
        // The merged twig lists replace's items first, followed by find's.
        var xTwig = lTwig[iFind];
        var yTwig = lTwig[iRepl];

        // Remove twigs in descending order so indexing doesn't go foobar
        lTwig = lTwig.RemoveAt(Math.Max(iFind, iRepl));
        lTwig = lTwig.RemoveAt(Math.Min(iFind, iRepl));

        lPath = lPath.Remove(find);
        // The index of replace is looked up again because removing find may have shifted it.
        iRepl = lPath.Index(replace);
        lTwig = lTwig.Insert(iRepl, Garden.MergeTwigs(yTwig, xTwig));
      }

      return new Tree(lPath, lTwig);
    }

    public ITree WithSortedTwigs()
    { return new Tree(Paths, _twigs.Convert(t => t.Sort(out _))); }

    public ITree WithReversedTwigs()
    { return new Tree(Paths, _twigs.Convert(t => t.Reverse())); }

    public ITree WithTrimmedPaths()
    { return WithTrimmedPaths(1); }

    /// <summary>
    /// Cuts count elements from the end of each path but always keeps at least one. Paths that end
    /// up equal have their twigs merged in path order; for example, {0;1;2} and {0;1;3} with count
    /// 1 both become {0;1}.
    /// </summary>
    public ITree WithTrimmedPaths(int count)
    {
      if (Paths.Length == 0) return this;

      var paths = Grasshopper.Data.Paths.Empty;
      var twigs = new List<ITwig>(PathCount);
      for (int i = 0; i < Paths.Length; i++)
      {
        var path = Paths[i];
        var twig = Twigs[i];
        var plen = path.Length - count;
        plen = plen.Clip(1, int.MaxValue);
        path = path.SubPath(0, plen);

        var lidx = paths.Index(path);
        if (lidx < 0)
        {
          paths = paths.Append(path);
          twigs.Add(twig);
        }
        else
        {
          twigs[lidx] = Garden.MergeTwigs(twigs[lidx], twig);
        }
      }

      return Garden.ITreeFromITwigs(paths, twigs);
    }

    /// <summary>
    /// Needs the same number of paths and the same leaf count in each twig; the paths themselves
    /// are not compared. The metadata is merged twig by twig using mergeBehaviour.
    /// </summary>
    public ITree WithMetaData(ITree source, MergeBehaviour mergeBehaviour)
    {
      if (source.PathCount != PathCount)
        throw new TreeBijectionException();
      for (int i = 0; i < PathCount; ++i)
      {
        if (_twigs[i].LeafCount != source.Twigs[i].LeafCount)
          throw new TreeBijectionException();
      }

      var twigs = _twigs.Duplicate();
      for (int i = 0; i < PathCount; ++i)
      {
        twigs[i] = twigs[i].MergeMetaData(source.Twigs[i], mergeBehaviour);
      }

      return new Tree(Paths, twigs);
    }

    /// <summary>
    /// primary is merged with Overwrite and then secondary with Keep, so secondary only fills in
    /// what primary and the existing data left unset. Twigs with an ItemCount of zero are skipped.
    /// </summary>
    public ITree WithMetaData(MetaData primary, MetaData secondary)
    {
      if (primary.IsNullOrEmpty() && secondary.IsNullOrEmpty()) return this;

      bool isModified = false;
      var twigs = _twigs.Duplicate();
      for (int twigIndex = 0; twigIndex < twigs.Length; twigIndex++)
      {
        if (twigs[twigIndex].ItemCount == 0)
          continue;

        bool isChanged = false;
        var pears = twigs[twigIndex].ToPearArray(ToArrayMethod.Always);

        if (!primary.IsNullOrEmpty())
        {
          for (int itemIndex = 0; itemIndex < pears.Length; itemIndex++)
          {
            var pear = pears[itemIndex].MergeMetaData(primary, MergeBehaviour.Overwrite);
            // A change is detected by reference: a merge that returns the same pear leaves the
            // twig and the tree as they are, and this tree is returned if nothing changed.
            if (!ReferenceEquals(pears[itemIndex], pear))
            {
              pears[itemIndex] = pear;
              isModified = true;
              isChanged = true;
            }
          }
        }

        if (!secondary.IsNullOrEmpty())
        {
          for (int itemIndex = 0; itemIndex < pears.Length; itemIndex++)
          {
            var pear = pears[itemIndex].MergeMetaData(secondary, MergeBehaviour.Keep);
            if (!ReferenceEquals(pears[itemIndex], pear))
            {
              pears[itemIndex] = pear;
              isModified = true;
              isChanged = true;
            }
          }
        }

        if (isChanged)
          twigs[twigIndex] = Garden.ITwigFromPears(pears);
      }

      if (isModified)
        return new Tree(Paths, twigs);
      return this;
    }
    #endregion

    #region conversion
    public Tree<TQ> TryConvert<TQ>()
    { return TryConvert<TQ>(default, null); }

    public Tree<TQ> TryConvert<TQ>(CancellationToken token)
    { return TryConvert<TQ>(token, null); }

    /// <summary>
    /// Every twig is converted with the same token and record.
    /// </summary>
    public Tree<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record)
    {
      var tgs = _twigs.Convert(t => t.TryConvert<TQ>(token, record));
      return Garden.TreeFromTwigs(Paths, tgs);
    }
    #endregion
    #region modification
    public Tree<Q> ModifyItems<Q>(Func<IPear, Q> replaceItem, Func<Q> replaceNull = null, CancellationToken token = default)
    { return ModifyItems(this, replaceItem, replaceNull, token); }

    /// <summary>
    /// Empty twigs stay empty, and twigs without items become null twigs of the same length without
    /// calling fNull. Cancellation is checked once per twig.
    /// </summary>
    internal static Tree<Q> ModifyItems<Q>(ITree tree, Func<IPear, Q> fItem, Func<Q> fNull, CancellationToken token)
    {
      if (fItem == null) throw new ArgumentNullException(nameof(fItem));
      if (tree.PathCount == 0) return Garden.TreeEmpty<Q>();

      var twigs = new Twig<Q>[tree.PathCount];
      for (int i = 0; i < tree.PathCount; ++i)
      {
        token.ThrowIfCancellationRequested();

        var twig = tree.Twigs[i];
        if (twig.LeafCount == 0)
        {
          twigs[i] = Garden.TwigEmpty<Q>();
          continue;
        }

        if (twig.ItemCount == 0)
        {
          twigs[i] = Garden.TwigNulls<Q>(twig.LeafCount);
          continue;
        }

        var pears = new Pear<Q>[twig.LeafCount];
        for (int j = 0; j < pears.Length; ++j)
        {
          var pear = twig[j];
          // An empty pear gets fNull's result with no metadata, or a null pear when fNull is not
          // given.
          if (pear.IsEmpty)
          {
            if (fNull != null)
              pears[j] = new Pear<Q>(fNull());
            else
              pears[j] = Pear<Q>.Null;
            continue;
          }

          // fItem receives the whole pear, and its result keeps the original pear's metadata.
          pears[j] = new Pear<Q>(fItem(pear), pear.Meta);
        }

        twigs[i] = Garden.TwigFromPears(pears);
      }
      return Garden.TreeFromTwigs(tree.Paths, twigs);
    }
    #endregion
    #region splitting
    public void Split(SiteRule rule, out ITree positive, out ITree negative)
    { Split(new[] {rule}, out positive, out negative); }

    /// <summary>
    /// With no paths both outputs are Empty. If any rule has an item part, the item-level split is
    /// used; otherwise whole twigs are routed.
    /// </summary>
    public void Split(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
    {
      if (PathCount == 0)
      {
        positive = Empty;
        negative = Empty;
        return;
      }

      bool hasItemRule = false;
      foreach (var rule in rules)
      {
        if (rule.HasItemRule)
        {
          hasItemRule = true;
          break;
        }
      }


      if (hasItemRule)
        splitPathAndItemRules(rules, out positive, out negative);
      else
        splitPathRulesOnly(rules, out positive, out negative);
    }

    /// <summary>
    /// Each twig goes whole to one output, and the other output gets an all-null twig of the same
    /// length, so both trees keep this tree's paths and leaf counts.
    /// </summary>
    private void splitPathRulesOnly(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
    {
      bool match(Path path)
      {
        foreach (var rule in rules)
          if (rule.IsMatch(path))
            return true;
        return false;
      }

      var trueTwigs = new ITwig[PathCount];
      var falseTwigs = new ITwig[PathCount];
      for (int i = 0; i < Paths.Length; i++)
      {
        var twig = Twigs[i];
        var cull = new Twig<object>.TwigAllNulls(twig.LeafCount);

        if (match(Paths[i]))
        {
          trueTwigs[i] = twig;
          falseTwigs[i] = cull;
          continue;
        }

        trueTwigs[i] = cull;
        falseTwigs[i] = twig;
      }

      positive = Garden.ITreeFromITwigs(Paths, trueTwigs);
      negative = Garden.ITreeFromITwigs(Paths, falseTwigs);
    }

    private void splitPathAndItemRules(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
    {
      // Only rules without an item part may send a whole twig at once.
      bool match1(Path path)
      {
        foreach (var rule in rules)
          if (!rule.HasItemRule && rule.IsMatch(path))
            return true;
        return false;
      }

      bool match2(Path path, int item)
      {
        foreach (var rule in rules)
          if (rule.IsMatch(path, item))
            return true;
        return false;
      }

      var trueTwigs = new ITwig[PathCount];
      var falseTwigs = new ITwig[PathCount];
      for (int pathIndex = 0; pathIndex < Paths.Length; ++pathIndex)
      {
        var path = Paths[pathIndex];
        var twig = Twigs[pathIndex];
        if (match1(path))
        {
          trueTwigs[pathIndex] = twig;
          falseTwigs[pathIndex] = new Twig<object>.TwigAllNulls(twig.LeafCount);
          continue;
        }

        // Starts from two copies of the pears: a matching leaf is nulled in the negative copy and
        // a non-matching leaf in the positive one, so each leaf has its item in exactly one
        // output.
        var pX = twig.ToPearArray(ToArrayMethod.Always);
        var pY = pX.Duplicate();

        for (int ldx = 0; ldx < twig.LeafCount; ++ldx)
        {
          if (match2(path, ldx))
          {
            pY[ldx] = pY[ldx].WithItem(null);
            continue;
          }

          pX[ldx] = pX[ldx].WithItem(null);
        }

        trueTwigs[pathIndex] = Garden.ITwigFromPears(pX);
        falseTwigs[pathIndex] = Garden.ITwigFromPears(pY);
      }

      positive = Garden.ITreeFromITwigs(Paths, trueTwigs);
      negative = Garden.ITreeFromITwigs(Paths, falseTwigs);
    }
    #endregion
  }
}
