using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Rules;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Data
{
    [DebuggerDisplay("Tree p:{Paths.Count} i:{LeafCount}")]
    public sealed class Tree : ITree
    {
        private readonly ITwig[] _twigs;
        private (Type type, TypeFlavour flavour, ITypeAssistant assistant) _typeCache;
        private volatile bool _typeCacheFilled;
        private MetaData _commonMeta;
        internal static Tree Empty { get; } = new Tree(Data.Paths.Empty, new ITwig[0]);

        /// <summary>
        /// The paths and twigs are parallel arrays: twig i belongs to path i. A length mismatch
        /// throws before anything is stored.
        /// </summary>
        internal Tree(Paths paths, ITwig[] twigs)
        {
            if (paths.Count != twigs.Length)
                throw new ArgumentException("Path and twig arrays must be of equal length.");

            Paths = paths;
            _twigs = twigs;

            // Any null entry in the twig array is replaced with an empty twig before the counts
            // are taken, so a null slot counts as an empty branch. The caller's array is written
            // to in place, and trees built from the same array share the substitution.
            for (int i = 0; i < _twigs.Length; i++)
                if (_twigs[i] is null) _twigs[i] = Garden.ITwigEmpty();

            // The four totals are computed once here and never change, because the twigs are not
            // replaced after construction. Each property getter is therefore O(1).
            foreach (var twig in twigs)
            {
                LeafCount += twig.LeafCount;
                NullCount += twig.NullCount;
                ItemCount += twig.ItemCount;
                MetaCount += twig.MetaCount;
            }
        }

        #region Common Properties

        /// <summary>
        /// Gets a <paramref name="type"/>, <paramref name="flavour"/> and <paramref name="assistant"/> that matches all non-null items in this tree.
        /// <br/>This subsumes all cavity-related properties.
        /// </summary>
        private (Type type, TypeFlavour flavour, ITypeAssistant assistant) TypeCache
        {
            get
            {
                // The first check runs without the lock so that later reads do not block. The
                // flag is set only after the whole cache is stored, so this never sees a half-built
                // cache.
                if (_typeCacheFilled)
                    return _typeCache;

                // The lock is on the Paths instance. Trees made by the With* methods that reuse
                // this tree's Paths share that lock with this tree.
                lock (Paths)
                {
                    // This is checked again under the lock, so when several threads miss the cache
                    // at once, only the first one to enter runs the scan and the others return its
                    // result.
                    var cache2 = _typeCache;
                    if (cache2.type != null)
                        return cache2;


                    Type type = null;

                    // A tree with no branches reports object, because there are no items to narrow
                    // the type.
                    if (Paths.Count == 0)
                    {
                        type = typeof(object);
                    }
                    else
                    {
                        TypeOverlap overlap = null;
                        foreach (var twig in _twigs)
                        {
                            // Null leaves are skipped, so a branch made only of nulls, or an empty
                            // branch, has no effect on the common type.
                            for (int i = 0; i < twig.LeafCount; i++)
                            {
                                if (!twig.NullAt(i))
                                {
                                    if (overlap is null)
                                        overlap = new TypeOverlap(twig.TypeAt(i));
                                    else
                                        overlap.Include(twig.TypeAt(i));
                                }
                            }
                        }

                        // No non-null item was found anywhere, so the type falls back to object,
                        // the same as for a tree with no branches.
                        if (overlap is null)
                            type = typeof(object);
                        else
                            type = overlap.CommonType;
                    }

                    // The flavour and the assistant are derived from the type once and cached
                    // together with it. The assistant may be null when none is registered for the
                    // type.
                    var cache3 = (type, TypeUtility.DetermineFlavour(type), TypeAssistantServer.FindByType(type));

                    _typeCache = cache3;
                    _typeCacheFilled = true;
                    return cache3;
                }
            }
        }

        /// <summary>
        /// Gets the concrete Type of all non-null items in this tree. 
        /// Empty branches and null items are not taken into consideration.
        /// <list type = "bullet" >
        /// <item>Leaf elements of type <see cref="Nullable"/> will be considered of type <see cref="object"/>.</item>
        /// <item>If multiple concrete types are encountered, then <see cref="object"/> will be returned.</item>
        /// </list></summary>
        public Type Type => TypeCache.type;

        /// <summary>
        /// Gets the <see cref="TypeFlavour"/> indicator of <see cref="Type"/>.
        /// Empty branches and null items are not taken into consideration.
        /// </summary>
        public TypeFlavour TypeFlavour => TypeCache.flavour;

        /// <summary>
        /// Gets the <see cref="ITypeAssistant"/> for <see cref="Type"/>. If there is no applicable assistant,
        /// then <see langword="null"/> will be returned.<br/>
        /// Empty branches and null items are not taken into consideration.
        /// </summary>
        public ITypeAssistant TypeAssistant => TypeCache.assistant;

        /// <summary>
        /// Gets the amount of <see cref="Paths"/> that are populated. 
        /// Empty branches are always counted. This property is O(1).
        /// </summary>
        public int PathCount => Paths.Count;

        /// <summary>
        /// Gets the amount of leaves in this tree across all branches.
        /// </summary>
        public int LeafCount { get; }

        /// <summary>
        /// Gets the amount of <see cref="Pear"/>s that are <see langword="null"/> in this tree.
        /// </summary>
        public int NullCount { get; }

        /// <summary>
        /// Gets the amount of non-<see langword="null"/> items in this tree.
        /// </summary>
        public int ItemCount { get; }

        /// <summary>
        /// Gets the amount of non-<see langword="null"/> meta data entries in this tree.
        /// </summary>
        public int MetaCount { get; }

        /// <summary>
        /// Gets the meta data that is common to all pears in this tree.
        /// </summary>
        public MetaData CommonMetaData
        {
            get
            {
                // Returns null rather than empty metadata when no leaf carries metadata, and it
                // skips the scan in that case.
                if (MetaCount == 0) return null;
                // The result is computed lazily under a lock on the twig array and then reused, so
                // the common data is found at most once per tree once it is non-null.
                if (_commonMeta is null) lock (_twigs)
                        _commonMeta = MetaData.FindCommonData(AllMetaData());

                return _commonMeta;
            }
        }


        /// <summary>
        /// Determines whether a particular site contains an item that is null.
        /// </summary>
        /// <param name="path">Path to search.</param>
        /// <param name="itemIndex">Item index to search.</param>
        /// <returns>True if <paramref name="path"/> and <paramref name="itemIndex"/> refer to an existing location.</returns>
        public bool NullAt(Path path, int itemIndex)
        {
            // A path that is not in this tree gives -1 here, and the index lookup that follows
            // throws IndexOutOfRangeException instead of returning false.
            int twigIndex = PathIndex(path);
            return NullAt(twigIndex, itemIndex);
        }

        /// <summary>
        /// Determines whether a particular site contains an item that is null.
        /// </summary>
        /// <param name="twigIndex">The index of the path to search.</param>
        /// <param name="itemIndex">Item index to search.</param>
        /// <returns>True if <paramref name="twigIndex"/> and <paramref name="itemIndex"/> refer to an existing location.</returns>
        public bool NullAt(int twigIndex, int itemIndex)
        {
            var twig = _twigs[twigIndex];
            return twig.NullAt(itemIndex);
        }

        public override string ToString()
        {
            return ToString(TwigFormatStyle.Topology);
        }

        public string ToString(TwigFormatStyle style)
        {
            return Garden.Describe(this, style);
        }

        public string Description
        {
            get => Garden.Describe(this);
        }

        public TreeSimilarity Similarity(ITree tree)
        {
            return Garden.Similarity(this, tree);
        }

        #endregion

        #region Accessors

        public Paths Paths { get; }
        public ITwigAccessor Twigs
        {
            get
            {
                if (_twigAccessor == null)
                    _twigAccessor = new TwigAccessor(this);
                return _twigAccessor;
            }
        }
        private ITwigAccessor _twigAccessor;
        public IItemAccessor Items
        {
            get
            {
                if (_itemAccessor == null)
                    _itemAccessor = new ItemAccessor(this);
                return _itemAccessor;
            }
        }
        private IItemAccessor _itemAccessor;
        public IPearAccessor Pears
        {
            get
            {
                if (_pearAccessor == null)
                    _pearAccessor = new PearAccessor(this);
                return _pearAccessor;
            }
        }
        private IPearAccessor _pearAccessor;

        public IEnumerable<ITwig> AllTwigs
        {
            get { for (int i = 0; i < _twigs.Length; i++) yield return _twigs[i]; }
        }

        public IEnumerable<object> AllItems
        {
            get { for(int i = 0; i < _twigs.Length; i++) foreach (var leaf in _twigs[i].Items) yield return leaf; }
        }

        public IEnumerable<object> NonNullItems
        {
            get { for(int i = 0; i < _twigs.Length; i++) foreach (var leaf in _twigs[i].NonNullItems) yield return leaf; }
        }

        public IEnumerable<IPear> AllPears
        {
            get { for(int i = 0; i < _twigs.Length; i++) foreach (var leaf in _twigs[i].Pears) yield return leaf; }
        }

        public IEnumerable<IPear> NonNullPears
        {
            get { for(int i = 0; i < _twigs.Length; i++) foreach (var leaf in _twigs[i].NonNullPears) yield return leaf; }
        }

        #endregion

        #region Coverage

        /// <summary>
        /// Determines whether a site is within a particular tree.
        /// </summary>
        /// <param name="location">Location to test.</param>
        /// <returns>True if the location is inside this coverage's range.</returns>
        public bool IsCoincidentWith(Coverage coverage)
        {
            switch (coverage.Access)
            {
                case Access.Item:
                    // The twig index is checked before the item index, so the second check never
                    // reads LeafCount from a branch that does not exist.
                    if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length)
                        return false;
                    if (coverage.ItemIndex < 0 || coverage.ItemIndex >= _twigs[coverage.TwigIndex].LeafCount)
                        return false;
                    return true;

                case Access.Twig:
                    if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length)
                        return false;
                    return true;

                // A tree-wide coverage always coincides, whatever indices it carries.
                case Access.Tree:
                    return true;

                default:
                    throw new ArgumentException($"Unrecodnigsed coverage: {coverage}");
            }
        }
        /// <summary>
        /// Gets the value of a particular coverage within this tree.
        /// </summary>
        /// <returns>The resulting object or null if outside range.</returns>

        public object GetCoverage(Coverage coverage)
        {
            // A null return can mean either that the site is out of range or that the pear stored
            // at that site is null.
            switch (coverage.Access)
            {
                case Access.Item:
                    if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length)
                        return null;
                    if (coverage.ItemIndex < 0 || coverage.ItemIndex >= _twigs[coverage.TwigIndex].LeafCount)
                        return null;
                    return _twigs[coverage.TwigIndex][coverage.ItemIndex];

                case Access.Twig:
                    if (coverage.TwigIndex < 0 || coverage.TwigIndex >= _twigs.Length)
                        return null;
                    return _twigs[coverage.TwigIndex];

                case Access.Tree:
                    return this;

                default:
                    throw new ArgumentException($"Unrecognised coverage: {coverage}");
            }
        }
        /// <summary>
        /// Determines whether a site is contained in the paths and items of this tree.
        /// </summary>
        /// <param name="site">Site to test.</param>
        /// <returns>True if the site is found in this tree.</returns>
        public bool IsCoincidentWith(Site site)
        {
            int twigIndex = PathIndex(site.Path);
            if (twigIndex < 0) return false;

            // Item indices are zero-based and must be less than that branch's leaf count. An empty
            // branch never contains a site.
            if (site.Item < 0 || site.Item >= _twigs[twigIndex].LeafCount) return false;
            return true;
        }

        #endregion

        #region Topology

        /// <summary>
        /// Determines whether a particular path is part of the paths in this tree.
        /// </summary>
        /// <param name="path">Path to test.</param>
        /// <returns>True if the path is found in this tree.</returns>
        public bool PathExists(Path path)
        {
            return PathIndex(path) >= 0;
        }

        /// <summary>
        /// Finds the index of a particular path.
        /// Paths that are invalid in this tree return -1.
        /// </summary>
        /// <param name="path">Path to test.</param>
        /// <returns>Index of the path if found, otherwise -1.</returns>
        public int PathIndex(Path path)
        {
            return Paths.Index(path);
        }

        #endregion

        #region Editing

        /// <summary>
        /// Creates a new tree with the same paths as this tree, except that
        /// <paramref name="element"/> is prefixed.
        /// <para>(null, 0).WithPathPrefix(5) => {5;0}</para>
        /// </summary>
        /// <param name="element">Element to prefix.</param>
        /// <returns>A modified tree including <paramref name="element"/> as a prefix on all paths.</returns>
        public ITree WithPathPrefix(int element)
        {
            // The new tree shares this tree's twig array and changes only the paths. For example,
            // {0} and {1} prefixed with 5 become {5;0} and {5;1}.
            return new Tree(element + Paths, _twigs);
        }

        /// <summary>
        /// Creates a new tree with the same paths as this tree, except that
        /// <paramref name="path"/> is prefixed.
        /// <para>{0}.WithPathPrefix(5) => {5;0}</para>
        /// </summary>
        /// <param name="path">Path to prefix.</param>
        /// <returns>A modified tree including <paramref name="path"/> as a prefix on all paths.</returns>
        public ITree WithPathPrefix(Path path)
        {
            return new Tree(path + Paths, _twigs);
        }

        /// <summary>
        /// Creates a new tree with the same paths as this tree, except that
        /// <paramref name="element"/> is suffixed.
        /// <para>(null, 0).WithPathSuffix(5) => {0;5}</para>
        /// </summary>
        /// <param name="element">Element to suffix.</param>
        /// <returns>A modified tree including <paramref name="element"/> as a suffix on all paths.</returns>
        public ITree WithPathSuffix(int element)
        {
            // A suffix may reorder the paths, so the twigs are sorted along with them.
            var paths = Paths.FromUnsorted(Paths.Select(p => p + element), _twigs, out ITwig[] twigs);
            return new Tree(paths, twigs);
        }

        /// <summary>
        /// Creates a new tree with the same paths as this tree, except that
        /// <paramref name="path"/> is suffixed.
        /// <para>{0}.WithPathSuffix(5) => {0;5}</para>
        /// </summary>
        /// <param name="path">Path to suffix.</param>
        /// <returns>A modified tree including <paramref name="path"/> as a suffix on all paths.</returns>
        public ITree WithPathSuffix(Path path)
        {
            var paths = Paths.FromUnsorted(Paths.Select(p => p + path), _twigs, out ITwig[] twigs);
            return new Tree(paths, twigs);
        }

        /// <summary>
        /// Creates a new tree with an entirely new set of paths.
        /// The input paths count must match the count of this data tree.
        /// </summary>
        /// <param name="paths">New paths to replace the existing paths in this tree. Must have the same amount of paths as this tree.</param>
        /// <returns>A new data tree with different paths, but the same topology as this tree.</returns>
        /// <exception cref="TreeBijectionException">Path count doesn't match the number of branches.</exception>
        public ITree WithPaths(Paths paths)
        {
            // The count is checked here so that a mismatch raises TreeBijectionException rather
            // than the constructor's ArgumentException.
            if (paths.Count != Paths.Count)
                throw new TreeBijectionException();

            return new Tree(paths, _twigs);
        }

        /// <summary>
        /// Creates a new tree with the same paths and items, but with a topology that
        /// mirrors the structure of another tree. The source tree must have a leaf count
        /// equal to the leaf count of this tree.
        /// </summary>
        /// <param name="source">Source tree to copy the topology from.</param>
        /// <returns>A new tres with the same items as this tree, but with a topology that matches <paramref name="source"/>.</returns>
        public ITree WithTopology(ITree source)
        {
            // Only the total leaf count has to match. The branch lengths of the two trees may
            // differ.
            if (source.LeafCount != LeafCount)
                throw new ArgumentException("Source tree must have the same leaf count as this tree.");

            // All pears are flattened in branch order and then dealt out in order according to the
            // source's branch lengths. For example, with 5 leaves and source lengths 2, 0 and 3,
            // the result has the first two pears, an empty branch, then the last three pears, all
            // under the source's paths.
            var pears = AllPears.ToArray();
            var twigs = new ITwig[source.PathCount];
            int ptr = 0;
            for (int i = 0; i < source.PathCount; i++)
            {
                int length = source.Twigs[i].LeafCount;
                if (length == 0)
                {
                    twigs[i] = Garden.ITwigEmpty();
                }
                else
                {
                    // ptr advances only past the pears that were consumed, so zero-length branches
                    // in the source take no items.
                    var pear = pears.Slice(ptr, ptr + length);
                    twigs[i] = Garden.ITwigFromPears(pear);
                    ptr += length;
                }
            }
            return Garden.ITreeFromITwigs(source.Paths, twigs);
        }

        /// <summary>
        /// Creates a new tree with the same items and paths, but with all meta data removed.
        /// </summary>
        /// <returns>A duplicate data structure without any meta data.</returns>
        public ITree WithoutMetaData()
        {
            var twigs = _twigs.Convert(t => t.ClearMetaData());
            return new Tree(Paths, twigs);
        }

        /// <summary>
        /// Creates a new tree by removing branches that do not satisfy a list of rules.
        /// </summary>
        /// <param name="rules">Rules to determine which branches to keep.</param>
        /// <returns>The original tree if it has no branches or <paramref name="rules"/> is empty, otherwise a new tree with a subset of branches.
        /// The items in the new tree are shared with the original tree.</returns>
        public ITree Filter(params SiteRule[] rules)
        {
            // An empty tree and an empty rule list both return this same instance, not a copy. An
            // empty rule list therefore keeps every branch instead of removing them all.
            if (PathCount == 0)
                return this;
            if (rules.IsNullOrEmpty())
                return this;

            var paths = Data.Paths.Empty;
            var twigs = new List<ITwig>();
            for (int i = 0; i < PathCount; i++)
            {
                bool include = false;
                // The rules are ORed: a branch is kept as soon as any one rule matches its path.
                // Kept branches stay in their original order.
                for (int j = 0; j < rules.Length; j++)
                {
                    if (rules[j].IsMatch(Paths[i]))
                    {
                        include = true;
                        break;
                    }
                }
                if (include)
                {
                    paths = paths.Append(Paths[i]);
                    twigs.Add(_twigs[i]);
                }
            }

            return Garden.ITreeFromITwigs(paths, twigs);
        }

        /// <summary>
        /// Creates a new tree by removing branches that do not satisfy a list of rules.
        /// </summary>
        /// <param name="rules">Rules to determine which branches to keep.</param>
        /// <returns>The original tree if it has no branches or <paramref name="rules"/> is empty, otherwise a new tree with a subset of branches.
        /// The items in the new tree are shared with the original tree.</returns>
        public ITree Filter(IEnumerable<SiteRule> rules)
        {
            return Filter(rules.ToArray());
        }

        /// <summary>
        /// Creates a new tree with all branches merged into a single branch.
        /// The path for this branch will be {0}.
        /// </summary>
        /// <returns>A tree with a single branch.</returns>
        public ITree Flatten()
        {
            return Flatten(Path.Zero);
        }

        /// <summary>
        /// Creates a new tree with all branches merged into a single branch.
        /// </summary>
        /// <param name="path">The path to use for the single remaining branch. Null uses {0}.</param>
        /// <returns>A tree with a single branch.</returns>
        public ITree Flatten(Path path)
        {
            // All branches are merged in path order into one twig. Empty branches add no items.
            var single = Garden.MergeTwigs(_twigs);
            return new Tree(new Paths(path), new ITwig[] { single });
        }

        /// <summary>
        /// Creates a new tree with every item moved into its own branch.
        /// For example:
        /// <list type="bullet">
        /// <item>{0} null[4] => {0;0} null</item>
        /// <item>{0} null[4] => {0;1} null</item>
        /// <item>{0} null[4] => {0;2} null</item>
        /// <item>{0} null[4] => {0;3} null</item>
        /// </list></summary>
        public ITree Graft()
        {
            // len is only a capacity hint. Empty branches each add one leaf, so the grafted tree
            // can have more leaves than this tree.
            int len = LeafCount;
            var grafts = new List<Pear<object>>(len);
            var paths = new List<Path>(len);
            var nulls = new List<bool>(len);

            for (int i = 0; i < _twigs.Length; i++)
            {
                var path = Paths[i];
                var twig = _twigs[i];

                // An empty branch becomes one placeholder null under path;0, so its path survives
                // the graft. For example, {0} empty and {1} [a, null] become {0;0} null, {1;0} a
                // and {1;1} null.
                if (twig.LeafCount == 0)
                {
                    // We must preserve empty twigs as single null values.
                    // S: {0} [empty] => T: {0;0} null
                    nulls.Add(true);
                    grafts.Add(null);
                    paths.Add(path + 0);
                    continue;
                }

                for (int j = 0; j < twig.LeafCount; j++)
                {
                    paths.Add(path + j);
                    // The nulls list records which entries are placeholders for empty branches. A
                    // real null item is recorded as false here, even though its pear is also null.
                    nulls.Add(false);

                    if (twig.NullAt(j))
                        grafts.Add(null);
                    else
                        grafts.Add(Pear.ToType<object>(twig[j]));
                }
            }

            return new Tree<object>.TreeGrafted(new Paths(paths), grafts.ToArray(), nulls.ToArray());
        }

        /// <summary>
        /// Switch branch index with item index.
        /// </summary>
        public ITree Flip(int elementIndex, IndexModifier indexing)
        {
            var leaves = new List<ILeaf>(LeafCount);
            for (int i = 0; i < PathCount; i++)
            {
                var path = Paths[i];
                var twig = Twigs[i];

                for (int j = 0; j < twig.LeafCount; j++)
                {
                    int index = elementIndex;
                    // An element index outside the path's length is corrected according to the
                    // indexing mode.
                    if (index < 0 || index >= path.Length)
                    {
                        switch (indexing)
                        {
                            case IndexModifier.None:
                                // This continue skips the current leaf only and goes on to the
                                // next item of the same branch. The leaf is dropped from the
                                // result.
                                continue; // NOT break.

                            case IndexModifier.Wrap:
                                index = Maths.Wrap(index, 0, path.Length);
                                break;

                            case IndexModifier.Clip:
                                index = Maths.Clip(index, 0, path.Length - 1);
                                break;

                            case IndexModifier.Ping:
                                index = Maths.Ping(index, 0, path.Length - 1);
                                break;
                        }
                    }

                    // Branch: remove item from where is comes and move it down. 
                    leaves.Add(new Leaf(twig[j], new Site(path.Replace(index, j), path[index])));
                }
            }
            // The tree is rebuilt from individual leaves, so leaves whose new sites share a path
            // are gathered into a single branch.
            return Garden.ITreeFromILeaves(leaves);
        }

        /// <summary>
        /// Creates a new tree by randomising all the items in each branch.
        /// Null items are not touched.
        /// </summary>
        /// <returns>A new tree with randomly ordered items in each branch.</returns>
        public ITree WithRandomisedTwigs()
        {
            // The seed comes from the tree's description, so trees with equal descriptions get the
            // same ordering whenever GetHashCode returns the same value for those strings.
            var random = new Random(Description.GetHashCode());
            return WithRandomisedTwigs(random);
        }

        /// <summary>
        /// Creates a new tree by randomising all the items in each branch.
        /// Null items are not touched.
        /// </summary>
        /// <param name="random">The <see cref="Random"/> instance to use for element sorting.</param>
        /// <returns>A new tree with randomly ordered items in each branch.</returns>
        public ITree WithRandomisedTwigs(Random random)
        {
            if (PathCount == 0)
                return this;

            ITwig randomise(ITwig twig)
            {
                // Branches with fewer than two leaves, or with only nulls, are returned as they
                // are, because shuffling cannot change them. No random values are drawn for these
                // branches.
                if (twig.LeafCount < 2)
                    return twig;
                if (twig.NullCount == twig.LeafCount)
                    return twig;

                // One random key is drawn per leaf and the twig is sorted by those keys. The draw
                // order follows the branch order, so a seeded Random gives a repeatable result.
                var randoms = RandomExtensionMethods.CreateDoubleArray(random, twig.LeafCount);
                return twig.Sort(randoms);
            }

            return new Tree(Paths, _twigs.Convert(t => randomise(t)));
        }

        /// <summary>
        /// Creates a tree without any empty branches. 
        /// </summary>
        /// <returns>A new tree without empty branches.</returns>
        public ITree WithoutEmptyTwigs()
        {
            var paths = Paths;
            var twigs = _twigs;
            // Removal runs from the end so that each RemoveAt leaves the indices of the entries
            // still to be checked unchanged.
            for (int i = twigs.Length - 1; i >= 0; i--)
            {
                if (twigs[i].LeafCount == 0)
                {
                    twigs = twigs.RemoveAt(i);
                    paths = paths.RemoveAt(i);
                }
            }

            // If no branch is empty, the result is a new tree over the same paths and twigs.
            return new Tree(paths, twigs);
        }

        /// <summary>
        /// Creates a new tree without any null items inside.
        /// Branches that become empty as a result will be preserved as empty branches.
        /// </summary>
        /// <returns>A new tree with nulls removed.</returns>
        public ITree WithoutNullItems()
        {
            // Every branch is kept, including those that end up empty, so the path count does not
            // change.
            return new Tree(Paths, _twigs.Convert(t => t.RemoveNulls()));
        }

        /// <summary>
        /// Creates a tree without the branches located at <paramref name="paths"/>.
        /// </summary>
        /// <param name="paths">Branch paths to remove.</param>
        /// <returns>A new tree without the selected branches.</returns>
        public ITree WithoutPaths(params Path[] paths)
        {
            var removedPaths = Paths;
            var removedTwigs = _twigs;

            foreach (var path in paths) {
                // Each path is looked up in the already reduced list, so indices stay consistent
                // after earlier removals. Paths that are missing, or that are listed twice, are
                // ignored.
                int twigIndex = removedPaths.Index(path);
                if (twigIndex >= 0) {
                    removedPaths = removedPaths.RemoveAt(twigIndex);
                    removedTwigs = removedTwigs.RemoveAt(twigIndex);
                }
            }

            return new Tree(removedPaths, removedTwigs);
        }

        /// <summary>
        /// Creates a tree without the branches located at <paramref name="paths"/>.
        /// </summary>
        /// <param name="paths">Branch paths to remove.</param>
        /// <returns>A new tree without the selected branches.</returns>
        public ITree WithoutPaths(IEnumerable<Path> paths)
        {
            return WithoutPaths(paths.ToArray());
        }

        /// <summary>
        /// Creates a tree without the items located at <paramref name="sites"/>.
        /// </summary>
        /// <param name="sites">Items to remove. Only items that exist will be removed.</param>
        /// <returns>A new tree with the selected items removed, or the current instance if no items were found.</returns>
        public ITree WithoutSites(params Site[] sites)
        {
            return WithoutSites((IEnumerable<Site>) sites);
        }

        /// <summary>
        /// Creates a tree without the items located at <paramref name="sites"/>.
        /// </summary>
        /// <param name="sites">Items to remove. Only items that exist will be removed.</param>
        /// <returns>A new tree with the selected items removed, or the current instance if no items were found.</returns>
        public ITree WithoutSites(IEnumerable<Site> sites)
        {
            bool modified = false;
            // The array is copied so that this tree's twigs are never overwritten.
            var twigs = _twigs.Duplicate();
            
            for (int i = 0; i < twigs.Length; i++)
            {
                var path  = Paths[i];
                var twig = twigs[i];
                var mask  = new bool[twig.LeafCount];
                
                // The site sequence is enumerated once per branch, so it must be safe to enumerate
                // more than once. Sites with a missing path or an out-of-range item never set the
                // flag.
                foreach (var site in sites)
                {
                    if (site.Path == path && site.Item >= 0 && site.Item < mask.Length)
                    {
                        modified = true;
                        // A site listed twice marks the same slot again, so each item is removed
                        // at most once.
                        mask[site.Item]  = true;
                    }
                }
                
                twigs[i] = twig.RemovePattern(mask, RemovalMethod.RemoveWhenTrue);
            }
            
            // When no site matched, this same instance is returned, even though every twig was
            // passed through RemovePattern.
            return modified ? new Tree(Paths, twigs) : this;
        }

        /// <summary>
        /// Creates a new tree with the item at <paramref name="site"/> replaced, if that site exists.
        /// </summary>
        /// <param name="site">The path to apply the change to.</param>
        public ITree WithSite(Site site, IPear pear)
        {
            if (PathCount == 0)
                return this;

            // A missing path or an out-of-range item leaves the tree unchanged and returns this
            // same instance.
            int twigIndex = Paths.Index(site.Path);
            if (twigIndex < 0)
                return this;

            var twigs = AllTwigs.ToArray();

            if (site.Item < 0 || site.Item >= twigs[twigIndex].LeafCount)
                return this;

            // Only the target branch is rebuilt. All other branches keep their existing twig
            // instances.
            var pears = twigs[twigIndex].ToPearArray(ToArrayMethod.Always);
            pears[site.Item] = pear;

            twigs[twigIndex] = Garden.ITwigFromPears(pears);
            return Garden.ITreeFromITwigs(Paths, twigs);
        }

        /// <summary>
        /// Creates a tree with all the paths renumbered from {0} with an integer-only increment of 1.
        /// </summary>
        /// <returns>A tree with new paths.</returns>
        public ITree WithRenumberedPaths()
        {
            // This gives {0}, {1}, {2} and so on, one path per branch, in the current branch
            // order.
            return WithRenumberedPaths(Path.Zero, 0);
        }

        /// <summary>
        /// Creates a tree with all the paths renumbered from {[<paramref name="start"/>]} 
        /// with an integer-only increment of 1.
        /// </summary>
        /// <param name="start">Starting path element.</param>
        /// <returns>A tree with new paths.</returns>
        public ITree WithRenumberedPaths(int start)
        {
            // The base path has a single element, so the result is {start}, {start+1} and so on.
            return WithRenumberedPaths(new Path(start), 0);
        }

        /// <summary>
        /// Creates a tree with all the paths updated to make them incremental along a certain axis.
        /// </summary>
        /// <param name="path">Base path.</param>
        /// <param name="index">Index increment.</param>
        /// <returns>A tree with new paths.</returns>
        public ITree WithRenumberedPaths(Path path, int index)
        {
            // An empty tree returns itself, because there are no paths to renumber.
            if (Paths.Count == 0) return this;

            var newPaths = new Path[Paths.Count];
            for (int i = 0; i < newPaths.Length; i++)
                newPaths[i] = path.Offset(index, i);

            return new Tree(new Paths(newPaths), _twigs);
        }

        /// <summary>
        /// Creates a tree with all the paths updated to make them increment by 1 in the last element.
        /// </summary>
        /// <returns>A tree with new paths.</returns>
        public ITree WithIncrementalPaths()
        {
            return new Tree(Paths.MakeIncremental(), _twigs);
        }

        /// <summary>
        /// Creates a new tree with the same items as this tree, but with simplified branch paths.
        /// </summary>
        /// <param name="options">Simplification options to use.</param>
        /// <returns>A new tree with simplified paths.</returns>

        public ITree WithSimplifiedPaths(PathAlignment options)
        {
            return new Tree(Paths.Simplify(options), _twigs);
        }

        /// <summary>
        /// Replaces a path with another path.
        /// If <paramref name="find"/> does not exist in this tree, then no change is made.
        /// If <paramref name="replace"/> already exists in this tree, then <paramref name="find"/>'s
        /// branch is merged with <paramref name="replace"/>'s branch, with the replaced branch
        /// getting the items at the end.
        /// </summary>
        /// <param name="find">Path to find.</param>
        /// <param name="replace">Replacement path.</param>
        /// <returns>A new tree with the path replaced, or the current instance if the path was not found.</returns>
        public ITree ReplacePath(Path find, Path replace)
        {
            var paths = Paths;
            var twigs = _twigs;

            int findIndex = paths.Index(find);
            if (findIndex < 0) return this;

            // If the paths are identical, then we are not actually replacing anything.
            int replaceIndex = paths.Index(replace);
            // The paths in a tree are unique, so equal indices mean find and replace are the same
            // path. The path is still removed and inserted again, and the twigs are reused as they
            // are.
            if (findIndex == replaceIndex)
            {
                paths = paths.Remove(find);
                paths = paths.Insert(replace);
                return new Tree(paths, _twigs);
            }

            // If there was no collision, then shove the twig into the slot specified by the replacing path.
            if (replaceIndex < 0)
            {
                // Insert chooses where the new path goes, which may not be the old slot, so the
                // twig is moved to the index that Insert assigned.
                paths = paths.Remove(find);
                paths = paths.Insert(replace);
                replaceIndex = paths.Index(replace);
                if (findIndex != replaceIndex)
                {
                    var twig = twigs[findIndex];
                    twigs = twigs.RemoveAt(findIndex);
                    twigs = twigs.Insert(replaceIndex, twig);
                }
                return new Tree(paths, twigs);
            }

            // Merge the twigs together.

            var twig1 = twigs[findIndex];
            var twig2 = twigs[replaceIndex];

            // The higher index is removed first so that the lower index still points at the right
            // twig for the second removal.
            twigs = twigs.RemoveAt(Math.Max(findIndex, replaceIndex));
            twigs = twigs.RemoveAt(Math.Min(findIndex, replaceIndex));

            paths = paths.Remove(find);
            // The index of replace is looked up again because removing find can shift it down by
            // one.
            replaceIndex = paths.Index(replace);

            // The branch already at replace comes first and find's items are appended after it.
            // The merged branch goes into replace's slot.
            twigs = twigs.Insert(replaceIndex, Garden.MergeTwigs(twig2, twig1));

            return new Tree(paths, twigs);
        }

        /// <summary>
        /// Produces a new tree with sorted children (leaves in each branch).
        /// </summary>
        public ITree WithSortedTwigs()
        {
            return new Tree(Paths, _twigs.Convert(t => t.Sort(out _)));
        }

        /// <summary>
        /// Creates a new tree with all items (leaves) in each branch reversed.
        /// </summary>
        /// <returns>A new tree with reversed items.</returns>
        public ITree WithReversedTwigs()
        {
            return new Tree(Paths, _twigs.Convert(t => t.Reverse()));
        }

        /// <summary>
        /// Creates a tree with all paths "collapsed" by removing the last element. 
        /// <para>For example:</para>
        /// <para>{0;1} A[5]</para>
        /// <para>=></para>
        /// <para>{0} AAAAA</para>
        /// <para>The resulting tree will have merged branches where they previously had different paths.</para>
        /// </summary>
        /// <returns>A new tree with slightly modified paths.</returns>
        public ITree WithTrimmedPaths()
        {
            return WithTrimmedPaths(1);
        }

        /// <summary>
        /// Creates a tree with all paths "collapsed" by removing the last <paramref name="count"/> elements.
        /// Paths are never shortened to less than one element.
        /// <para>For example:</para>
        /// <para>{0;1;2} A[5]</para>
        /// <para>=></para>
        /// <para>{0} AAAAA</para>
        /// <para>The resulting tree will have merged branches where they previously had different paths.</para>
        /// </summary>
        /// <param name="count">Amount of elements to remove from each path.</param>
        /// <returns>A new tree with slightly modified paths.</returns>
        public ITree WithTrimmedPaths(int count)
        {
            // An empty tree returns itself. Otherwise a new tree is built even when no path gets
            // shorter.
            if (Paths.Count == 0)
                return this;

            var paths = Data.Paths.Empty;
            var twigs = new List<ITwig>(PathCount);

            for (int i = 0; i < Paths.Count; i++)
            {
                var path = Paths[i];
                var twig = Twigs[i];

                int len = path.Length - count;
                // Paths keep at least one element. For example, {0;1;2} trimmed by 5 becomes {0}.
                len = len.Clip(1, int.MaxValue);
                path = path.SubPath(0, len);

                // Paths that become equal after trimming are merged in the order the branches are
                // met, and the first occurrence fixes the position of the merged branch.
                int existingIndex = paths.Index(path);
                if (existingIndex < 0)
                {
                    paths = paths.Append(path);
                    twigs.Add(twig);
                }
                else
                {
                    twigs[existingIndex] = Garden.MergeTwigs(twigs[existingIndex], twig);
                }
            }

            return Garden.ITreeFromITwigs(paths, twigs);
        }

        /// <summary>
        /// Creates a new tree with meta data merged and/or overwritten as per 
        /// <paramref name="source"/> and <paramref name="mergeBehaviour"/>.
        /// </summary>
        /// <param name="source">Source of meta data. This tree must be identically nested.</param>
        /// <returns>A new tree with modified items.</returns>
        /// <exception cref="TreeBijectionException">Source tree is not identically nested to the current tree</exception>
        public ITree WithMetaData(ITree source, MergeBehaviour mergeBehaviour)
        {
            // Every path and leaf count is checked before any merge starts, so a mismatch throws
            // without doing any partial work.
            if (source.PathCount != PathCount)
                throw new TreeBijectionException();
            for (int p = 0; p < PathCount; p++)
            {
                if (_twigs[p].LeafCount != source.Twigs[p].LeafCount)
                    throw new TreeBijectionException();
            }

            var newTwigs = _twigs.Duplicate();
            for (int p = 0; p < PathCount; p++)
            {
                // Branches are matched by index, not by path, so the source's path names are never
                // compared.
                newTwigs[p] = newTwigs[p].MergeMetaData(source.Twigs[p], mergeBehaviour);
            }
            return new Tree(Paths, newTwigs);
        }

        /// <summary>
        /// Creates a new tree with meta data in <paramref name="primary"/> and/or <paramref name="secondary"/>
        /// added to each item, giving priority to <paramref name="primary"/> when necessary.
        /// </summary>
        /// <returns>A new tree with modified items, or the original tree if no modifications were made.</returns>
        public ITree WithMetaData(MetaData primary, MetaData secondary)
        {
            // If neither set holds any data, this same instance is returned.
            if (primary.IsNullOrEmpty() && secondary.IsNullOrEmpty())
                return this;

            bool modified = false;
            var twigs = _twigs.Duplicate();
            for (int i = 0; i < twigs.Length; i++)
            {
                // Branches with no non-null items are skipped and keep their twig instances.
                if (twigs[i].ItemCount == 0)
                    continue; // Nothing to do.

                bool localChange = false;

                var pears = twigs[i].ToPearArray(ToArrayMethod.Always);

                // Primary is applied with Overwrite and secondary afterwards with Keep, so primary
                // wins wherever both define the same entry.
                if (!primary.IsNullOrEmpty())
                {
                    for (int p = 0; p < pears.Length; p++)
                    {
                        var pear = Pear.MergeMetaData(pears[p], primary, MergeBehaviour.Overwrite);
                        // A changed pear is detected by reference, so a merge that returns the
                        // same instance counts as no change.
                        if (!ReferenceEquals(pears[p], pear))
                        {
                            pears[p] = pear;
                            modified = true;
                            localChange = true;
                        }
                    }
                }

                if (!secondary.IsNullOrEmpty())
                {
                    for (int p = 0; p < pears.Length; p++)
                    {
                        var pear = Pear.MergeMetaData(pears[p], secondary, MergeBehaviour.Keep);
                        if (!ReferenceEquals(pears[p], pear))
                        {
                            pears[p] = pear;
                            modified = true;
                            localChange = true;
                        }
                    }
                }

                // The branch is rebuilt only when at least one of its pears changed. Otherwise the
                // original twig is kept.
                if (localChange)
                {
                    twigs[i] = Garden.ITwigFromPears(pears);
                }
            }

            if (modified)
            {
                return new Tree(Paths, twigs);
            }

            return this;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Attempts to convert all leaf items in this tree to <typeparamref name="TQ"/>.
        /// <br/>X % conversion will be guaranteed, and any unconvertble, non-null items
        /// will simply be threated as null items of type <typeparamref name="TQ"/> in the data tree.
        /// </summary>
        /// <typeparam name="TQ">Type of elements in return tree.</typeparam>
        /// <returns>Partially converted tree of type <see cref="Tree{T}"/>.</returns>

        public Tree<TQ> TryConvert<TQ>()
        {
            return TryConvert<TQ>(CancellationToken.None);
        }

        /// <summary>
        /// Attempts to convert all leaf items in this tree to <typeparamref name="TQ"/>.
        /// <br/>X % conversion will be guaranteed, and any unconvertble, non-null items
        /// will simply be threated as null items of type <typeparamref name="TQ"/> in the data tree.
        /// </summary>
        /// <typeparam name="TQ">Type of elements in return tree.</typeparam>
        /// <returns>Partially converted tree of type <see cref="Tree{T}"/>.</returns>
        public Tree<TQ> TryConvert<TQ>(CancellationToken token)
        {
            return TryConvert<TQ>(token, null);
        }

        /// <summary>
        /// Attempts to convert all leaf items in this tree to <typeparamref name="TQ"/>.
        /// <br/>X% conversion will be guaranteed, and any unconvertble, non-null items
        /// will simply be threated as null items of type <typeparamref name="TQ"/> in the data tree.
        /// </summary>
        /// <typeparam name="TQ">Type of elements in return tree.</typeparam>
        /// <returns>Partially converted tree of type <see cref="Tree{T}"/>.</returns>

        public Tree<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record)
        {
            // Each branch is converted on its own, and the paths are reused as they are.
            var twigs = _twigs.Convert(t=>t.TryConvert<TQ>(token, record));
            return Garden.TreeFromTwigs<TQ>(Paths, twigs);
        }

        public Tree<Q> ConvertItems<Q>(Func<object, Q> replaceItem, Pear<Q> nullReplacement = null, CancellationToken token = default)
        {
            if (replaceItem == null) throw new ArgumentNullException(nameof(replaceItem));

            if (PathCount == 0)
                return Garden.TreeEmpty<Q>();

            var twigs = new Twig<Q>[PathCount];

            for (int twigIndex = 0; twigIndex < PathCount; twigIndex++)
            {
                // Cancellation is checked once per branch here, and the token is also passed to
                // the parallel loop.
                token.ThrowIfCancellationRequested();

                var twig = Twigs[twigIndex];

                // Empty branches and branches with only nulls are built directly. nullReplacement
                // is used only inside branches that hold at least one item, so an all-null branch
                // stays all nulls.
                if (twig.LeafCount == 0)
                    twigs[twigIndex] = Garden.TwigEmpty<Q>();
                else if (twig.ItemCount == 0)
                    twigs[twigIndex] = Garden.TwigNulls<Q>(twig.LeafCount);
                else {
                    var pears = new Pear<Q>[twig.LeafCount];

                    // The loop may run in parallel, so replaceItem can be called on several
                    // threads at once and in any order. Each iteration writes only its own slot of
                    // the array.
                    ParallelBudget.For(0, pears.Length, token, (i) => {
                        if (twig.NullAt(i))
                            pears[i] = nullReplacement;
                        else
                            pears[i] = Pear<Q>.Create(replaceItem(twig.ItemAt(i)), twig.MetaAt(i));
                    });

                    twigs[twigIndex] = Garden.TwigFromPears(pears);
                }
            }
            return Garden.TreeFromTwigs(Paths, twigs);
        }

        public Tree<Q> ConvertPears<Q>(Func<IPear, Pear<Q>> replacePear, Pear<Q> nullReplacement = null, CancellationToken token = default)
        {
            if (replacePear == null) throw new ArgumentNullException(nameof(replacePear));

            if (PathCount == 0)
                return Garden.TreeEmpty<Q>();

            var twigs = new Twig<Q>[PathCount];

            for (int twigIndex = 0; twigIndex < PathCount; twigIndex++)
            {
                token.ThrowIfCancellationRequested();

                var twig = Twigs[twigIndex];

                if (twig.LeafCount == 0)
                    twigs[twigIndex] = Garden.TwigEmpty<Q>();
                else if (twig.ItemCount == 0)
                    twigs[twigIndex] = Garden.TwigNulls<Q>(twig.LeafCount);
                else
                {
                    var pears = new Pear<Q>[twig.LeafCount];

                    // replacePear is called only for non-null pears and may run on several threads
                    // at once. Nulls get nullReplacement, which is null by default.
                    ParallelBudget.For(0, pears.Length, token, (i) => {
                        if (twig.NullAt(i))
                            pears[i] = nullReplacement;
                        else
                            pears[i] = replacePear(twig[i]);
                    });

                    twigs[twigIndex] = Garden.TwigFromPears(pears);
                }
            }


            return Garden.TreeFromTwigs(Paths, twigs);
        }


        public ITree ConvertPears(Func<IPear, IPear> replacePear, IPear nullReplacement = null, CancellationToken token = default)
        {
            if (replacePear == null) throw new ArgumentNullException(nameof(replacePear));

            if (PathCount == 0)
                return Garden.ITreeEmpty();

            var twigs = new ITwig[PathCount];

            for (int twigIndex = 0; twigIndex < PathCount; twigIndex++)
            {
                token.ThrowIfCancellationRequested();

                var twig = Twigs[twigIndex];

                // An all-null branch becomes object-typed nulls of the same length, whatever
                // replacePear would have returned.
                if (twig.LeafCount == 0)
                    twigs[twigIndex] = Garden.ITwigEmpty();
                else if (twig.ItemCount == 0)
                    twigs[twigIndex] = Garden.TwigNulls<object>(twig.LeafCount);
                else
                {
                    var pears = new IPear[twig.LeafCount];

                    ParallelBudget.For(0, pears.Length, token, (i) => {
                        if (twig.NullAt(i))
                            pears[i] = nullReplacement;
                        else
                            pears[i] = replacePear(twig[i]);
                    });

                    twigs[twigIndex] = Garden.ITwigFromPears(pears);
                }
            }

            return Garden.ITreeFromITwigs(Paths, twigs);
        }

        /// <summary>
        /// Splits this tree into two separate trees.
        /// </summary>
        public void Split(SiteRule rule, out ITree positive, out ITree negative)
        {
            Split(new SiteRule[]{ rule }, out positive, out negative);
        }

        public void Split(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
        {
            // An empty tree sends the shared Empty instance to both outputs.
            if (PathCount == 0)
            {
                positive = Empty;
                negative = Empty;
                return;
            }

            // Evaluate 'hasItemRule', because this is a design flaw in the API.
            bool hasItemRule = false;
            // Path-only rules can be applied to whole branches. Item rules need the per-item
            // split, so a single item rule switches the whole call over to it.
            foreach (var rule in rules) {
                if (rule.HasItemRule) {
                    hasItemRule = true;
                    break;
                }
            }

            if (!hasItemRule) {
                SplitPathRulesOnly(rules, out positive, out negative);
                return;
            }
            
            SplitPathAndItemRules(rules, out positive, out negative);
        }

        private void SplitPathRulesOnly(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative) {

            bool Matches(Path path) {
                foreach (var rule in rules)
                    if (rule.IsMatch(path)) return true;
                return false;
            }

            var twigs1 = new ITwig[PathCount];
            var twigs2 = new ITwig[PathCount];
            for (int i = 0; i < Paths.Count; i++)
            {
                var twig = Twigs[i];
                // Both outputs keep every path and every branch length. The side that does not get
                // the branch receives an all-null twig of the same length, so the two trees have
                // identical topology.
                var f = new Twig<object>.TwigAllNulls(twig.LeafCount);

                if (Matches(Paths[i]))
                {
                    twigs1[i] = twig;
                    twigs2[i] = f;
                }
                else
                {
                    twigs1[i] = f;
                    twigs2[i] = twig;
                }
            }

            positive = Garden.ITreeFromITwigs(Paths, twigs1);
            negative = Garden.ITreeFromITwigs(Paths, twigs2);
        }

        private void SplitPathAndItemRules(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative)
        {
            // Match1 checks only the path-only rules. A match there sends the whole branch to the
            // positive side without testing any items.
            bool Match1(Path path)
            {
                foreach (var rule in rules)
                    if (!rule.HasItemRule)
                        if (rule.IsMatch(path)) return true;
                return false;
            }
            // Match2 tests every rule, path-only rules included, against each path and item pair.
            bool Match2(Path path, int item)
            {
                foreach (var rule in rules)
                    if (rule.IsMatch(path, item)) return true;
                return false;
            }

            var twigs1 = new ITwig[PathCount];
            var twigs2 = new ITwig[PathCount];
            for (int i = 0; i < Paths.Count; i++)
            {
                var path = Paths[i];
                var twig = Twigs[i];

                if (Match1(path))
                {
                    twigs1[i] = twig;
                    twigs2[i] = new Twig<object>.TwigAllNulls(twig.LeafCount);
                    continue;
                }

                // Both arrays start as full copies of the branch, and each item is then nulled on
                // exactly one side. Every leaf therefore keeps its item in exactly one of the two
                // trees.
                var positiveTwig = twig.ToPearArray(ToArrayMethod.Always);
                var negativeTwig = positiveTwig.Duplicate();

                for (int j = 0; j < twig.LeafCount; j++)
                {
                    if (Match2(path, j))
                    {
                        // Result for 'true' gates.
                        negativeTwig[j] = Pear.WithItem(negativeTwig[j], null);
                    }
                    else
                    {
                        // Result for 'false' gates.
                        positiveTwig[j] = Pear.WithItem(positiveTwig[j], null);
                    }
                }

                twigs1[i] = Garden.ITwigFromPears(positiveTwig);
                twigs2[i] = Garden.ITwigFromPears(negativeTwig);
            }

            positive = Garden.ITreeFromITwigs(Paths, twigs1);
            negative = Garden.ITreeFromITwigs(Paths, twigs2);
        }

        #endregion

        #region Private Methods

        private IEnumerable<MetaData> AllMetaData()
        {
            foreach (var twig in _twigs)
            { 
                // Branches with no metadata are skipped without reading their leaves, and empty
                // entries are never yielded.
                if (twig.MetaCount > 0)
                {
                    for (int j = 0; j < twig.LeafCount; j++)
                    {
                        var meta = twig.MetaAt(j);
                        if (!meta.IsNullOrEmpty())
                            yield return meta;
                    }
                }
            }
        }

        #endregion

        #region Accessors

        private sealed class TwigAccessor : ITwigAccessor
        {
            private readonly Tree _tree;

            public TwigAccessor(Tree tree)
            {
                _tree = tree;
                // The longest branch length is computed once, when the accessor is first created,
                // and reused from then on.
                LongestLength = 0;
                for (int i = 0; i < _tree._twigs.Length; i++)
                    LongestLength = Math.Max(LongestLength, _tree._twigs[i].LeafCount);
            }

            ITwig ITwigAccessor.this[int index] { get => _tree._twigs[index]; }
            /// <summary>
            /// A path that is not in the tree gives index -1, and the array access then throws.
            /// </summary>
            ITwig ITwigAccessor.this[Path path] { get => _tree._twigs[_tree.PathIndex(path)]; }
            IPear ITwigAccessor.this[int twigIndex, int itemIndex] { get => _tree._twigs[twigIndex][itemIndex]; }
            public int LongestLength { get; }
        }

        private sealed class ItemAccessor : IItemAccessor
        {
            private readonly Tree _tree;
            public ItemAccessor(Tree tree) { _tree = tree; }
            object IItemAccessor.this[Site site] { get => _tree._twigs[_tree.PathIndex(site.Path)].ItemAt(site.Item); }
            object IItemAccessor.this[int twigIndex, int itemIndex] { get => _tree._twigs[twigIndex].ItemAt(itemIndex); }
            object IItemAccessor.this[Path path, int itemIndex] { get => _tree._twigs[_tree.PathIndex(path)].ItemAt(itemIndex); }
            object IItemAccessor.this[int flatIndex] {
                get {
                    // The flat index walks the branches in order. For example, with branch lengths
                    // 3 and 2, flat index 4 is item 1 of the second branch.
                    foreach (var twig in _tree._twigs)
                    {
                        if (flatIndex < twig.LeafCount)
                            return twig.ItemAt(flatIndex);
                        flatIndex -= twig.LeafCount;
                    }
                    // This is reached only when the flat index is at least the total leaf count.
                    throw new IndexOutOfRangeException("Flat index exceeds tree data.");
                }
            }
        }

        private sealed class PearAccessor : IPearAccessor
        {
            private readonly Tree _tree;
            public PearAccessor(Tree tree) { _tree = tree; }
            IPear IPearAccessor.this[Site site] { get => _tree._twigs[_tree.PathIndex(site.Path)][site.Item]; }
            IPear IPearAccessor.this[int twigIndex, int itemIndex] { get => _tree._twigs[twigIndex][itemIndex]; }
            IPear IPearAccessor.this[Path path, int itemIndex] { get => _tree._twigs[_tree.PathIndex(path)][itemIndex]; }
            IPear IPearAccessor.this[int flatIndex] {
                get {
                    // This uses the same flat indexing as the item accessor, but it returns the
                    // pear instead of its item.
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

        #endregion
    }
}
