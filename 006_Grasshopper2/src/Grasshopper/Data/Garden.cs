/*
 * Builds and transforms Grasshopper's three-level data model: trees of paths mapped to twigs,
 * twigs as ordered lists of pears, and pears as items carrying optional metadata. Each operation
 * comes in a generic form (Tree<T>, Twig<T>, Pear<T>) and a non-generic form (ITree, ITwig,
 * IPear). The non-generic forms find an item type at runtime, from TypeOverlap or from a twig's
 * generic argument, and then reflect into a private generic counterpart through GetMethod(name,
 * type). Most twig builders end in TwigUnsafeInternal, which picks the most compact twig variant
 * from the null count, the metadata and whether T is a value type. Tree builders end in
 * TreeOneTwig or TreeManyTwigs. The same class also merges trees and twigs, pairs items across two
 * trees, maps pears, strips metadata, evaluates expressions, compares and formats trees, and
 * serialises pears, twigs and trees through IWriter/IReader under short fixed keys that the write
 * and read methods must agree on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Eto.Drawing;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using GrasshopperIO;

namespace Grasshopper.Data
{
    /// <summary>
    /// Stateless static class; the only static field is the reflection binding flags, so every
    /// method can be called from any thread without setup.
    /// </summary>
    public static class Garden
    {
        /// <summary>
        /// Display glyphs for the tree, twig, pear, leaf and metadata concepts; the trailing
        /// comment on each gives its code point and Unicode name.
        /// </summary>
        public const string TreeSymbol = "🌳";  // '\U1F333', "DECIDUOUS TREE"

        public const string TwigSymbol = "🌿";  // '\U1F33f', "HERB"

        public const string PearSymbol = "🍐";  // '\U1F350', "PEAR"

        public const string LeafSymbol = "🍃";  // '\U1F343', "LEAF FLUTTERING IN WIND"

        public const string MetaSymbol = "💬";  // '\U1F4AC', "SPEECH BALLOON"

        #region Trees

        /// <summary>
        /// A tree with no paths and zero leaves.
        /// </summary>
        public static ITree ITreeEmpty()
        {
            // Returns the shared non-generic empty tree rather than allocating a new one.
            return Tree.Empty;
        }

        public static Tree<T> TreeEmpty<T>()
        {
            // Returns the shared empty tree for T; callers must not rely on getting a fresh
            // instance.
            return Tree<T>.Empty;
        }

        /// <summary>
        /// Construct an ITree that contains a single twig representing an item list.
        /// </summary>
        /// <param name="metas">Optional collection of metadata instances to accompany each item.</param>
        /// <param name="nulls">Optional collection of booleans telling us which items are actually null.</param>
        public static ITree ITreeFromList(IEnumerable items,
          IEnumerable<MetaData> metas = null,
          IEnumerable<bool> nulls = null)
        {
            // A null overlap is taken to mean that no item contributed a type, so the items are
            // treated as all null and only their count is kept.
            var ts = TypeOverlap.DetermineOverlap(items, null);
            if (ts == null)
            {
                // Construct a tree with only null items.
                var count = 0;
                // Enumerates items a second time after DetermineOverlap, so items must be a
                // collection that can be enumerated more than once.
                foreach (var obj in items)
                    count++;
                // The all-null list becomes a non-generic tree with a single TwigAllNulls of
                // object; metas and nulls are not used on this path.
                return new Tree(Paths.Zero, new ITwig[] { new Twig<object>.TwigAllNulls(count) });
            }

            // ToT copies the untyped items into a T[] of the overlap type; any item that is not a
            // T becomes default(T).
            var typedItems = GetMethod("ToT", ts).Invoke(null, new object[] { items });
            // Reflects into the generic TreeFromListInternal so the result is a Tree<T> of the
            // overlap type, returned through the ITree interface.
            return GetMethod("TreeFromListInternal", ts).Invoke(null, new object[] { Path.Zero, typedItems, metas, nulls }) as ITree;
        }

        /// <summary>
        /// Construct a tree of a certain type which only contains a single twig representing the supplied item list.
        /// </summary>
        public static Tree<T> TreeFromList<T>(IEnumerable<T> items,
          IEnumerable<MetaData> metas = null,
          IEnumerable<bool> nulls = null)
        {
            // With no path supplied, the single twig is stored under Path.Zero.
            return TreeFromListInternal(Path.Zero, items, metas, nulls);
        }

        public static Tree<T> TreeFromList<T>(Path path, IEnumerable<T> items,
          IEnumerable<MetaData> metas = null,
          IEnumerable<bool> nulls = null)
        {
            return TreeFromListInternal(path, items, metas, nulls);
        }

        /// <summary>
        /// Wraps the single list into one-row jagged arrays so that TreeFromArrays applies the same
        /// validation as for many branches; a null items, metas or nulls collection stays null
        /// rather than becoming an empty row.
        /// </summary>
        static private Tree<T> TreeFromListInternal<T>(Path path, IEnumerable<T> items, IEnumerable<MetaData> metas, IEnumerable<bool> nulls)
        {
            T[][] itemsArray = items == null ? null : new T[][] { items.ToArray() };
            bool[][] nullsArray = nulls == null ? null : new bool[][] { nulls.ToArray() };
            MetaData[][] metaArray = metas == null ? null : new MetaData[][] { metas.ToArray() };
            // A null path falls back to Path.Zero, so the result always has exactly one path.
            return TreeFromArrays(new Paths(path ?? Path.Zero), itemsArray, metaArray, nullsArray);
        }
        
        public static ITree ITreeFromIPears(IEnumerable<IPear> pears)
        {
            return ITreeFromIPears(Path.Zero, pears);
        }
        
        /// <summary>
        /// A null or empty pear collection still gives a one-path tree holding an empty twig, not
        /// the zero-path empty tree; the pears are enumerated once by Any and again when the twig
        /// is built.
        /// </summary>
        public static ITree ITreeFromIPears(Path path, IEnumerable<IPear> pears)
        {
            if (pears == null || !pears.Any())
                return new Tree(new Paths(path ?? Path.Zero), ITwigEmpty());
            return new Tree(new Paths(path ?? Path.Zero), ITwigFromPears(pears));
        }

        public static Tree<T> TreeFromPears<T>(IEnumerable<Pear<T>> pears)
        {
            return TreeFromPearsInternal(Path.Zero, pears);
        }
        
        public static Tree<T> TreeFromPears<T>(Path path, IEnumerable<Pear<T>> pears)
        {
            return TreeFromPearsInternal(path, pears);
        }
        
        /// <summary>
        /// Like ITreeFromIPears, an empty input gives a single-path tree with an empty twig of T
        /// rather than Tree&lt;T&gt;.Empty.
        /// </summary>
        private static Tree<T> TreeFromPearsInternal<T>(Path path, IEnumerable<Pear<T>> pears)
        {
            if (pears == null || !pears.Any())
                return new Tree<T>.TreeOneTwig(path ?? Path.Zero, Twig<T>.Empty);
            var v = TwigFromPears(pears);
            return new Tree<T>.TreeOneTwig(path ?? Path.Zero, v);
        }

        /// <summary>
        /// Groups leaves by their site path into twigs, placing each pear at its site's item index;
        /// sitePaths is kept sorted by binary-search insertion, so the resulting paths are in
        /// sorted order without a final sort.
        /// </summary>
        public static Tree<T> TreeFromLeaves<T>(IEnumerable<Leaf<T>> leaves)
        {
            if (IsEmpty(leaves))
                return TreeEmpty<T>();

            var sitePaths = new List<Path>();
            var siteTwigs = new List<List<Pear<T>>>();

            foreach (var leaf in leaves)
            {
                // Null leaves are skipped; if every leaf is null the check after the loop returns
                // the empty tree.
                if (leaf == null) continue;

                // A negative BinarySearch result is the bitwise complement of the insertion point,
                // so ~index inserts the new path and its list at the same position and keeps both
                // lists aligned.
                var index = sitePaths.BinarySearch(leaf.Site.Path);
                if (index < 0)
                {
                    var twig = new List<Pear<T>>();
                    InsertSiteIntoList(leaf.Pear, leaf.Site.Item, twig);
                    sitePaths.Insert(~index, leaf.Site.Path);
                    siteTwigs.Insert(~index, twig);
                }
                else
                {
                    var twig = siteTwigs[index];
                    // A second leaf with the same path and item index overwrites the earlier pear
                    // at that slot.
                    InsertSiteIntoList(leaf.Pear, leaf.Site.Item, twig);
                }
            }

            if (sitePaths.Count == 0)
                return TreeEmpty<T>();

            // Each padded list becomes a twig through TwigFromPears, which picks the compact twig
            // variant for its contents.
            var twigs = new Twig<T>[siteTwigs.Count];
            for (var i = 0; i < twigs.Length; ++i)
                twigs[i] = TwigFromPears(siteTwigs[i].ToArray());

            return TreeFromTwigs(new Paths(sitePaths.ToArray()), twigs);
        }

        /// <summary>
        /// Grows the list with default entries until index is valid, then stores the pear. Example:
        /// a list of 1 entry and index 3 gets 3 defaults appended (count 4) and slot 3 is set,
        /// leaving slots 1 and 2 as gaps. A negative index makes the indexer throw.
        /// </summary>
        private static void InsertSiteIntoList<T>(Pear<T> pear, int index, List<Pear<T>> list)
        {
            while (list.Count <= index)
                list.Add(default);
            list[index] = pear;
        }

        /// <summary>
        /// Non-generic twin of TreeFromLeaves: the same sorted grouping by site path, but gaps are
        /// null IPear entries and the twigs are typed later by ITwigFromPears.
        /// </summary>
        public static ITree ITreeFromILeaves(IEnumerable<ILeaf> leaves)
        {
            if (IsEmpty(leaves))
                return Tree.Empty;

            var sitePaths = new List<Path>();
            var siteTwigs = new List<List<IPear>>();

            foreach (var leaf in leaves)
            {
                if (leaf == null) continue;

                var index = sitePaths.BinarySearch(leaf.Site.Path);
                if (index < 0)
                {
                    var twig = new List<IPear>();
                    InsertSiteIntoList(leaf.Pear, leaf.Site.Item, twig);
                    sitePaths.Insert(~index, leaf.Site.Path);
                    siteTwigs.Insert(~index, twig);
                }
                else
                {
                    var twig = siteTwigs[index];
                    InsertSiteIntoList(leaf.Pear, leaf.Site.Item, twig);
                }
            }

            if (sitePaths.Count == 0)
                return Tree.Empty;

            var twigs = new ITwig[siteTwigs.Count];
            for (var i = 0; i < twigs.Length; ++i)
                twigs[i] = ITwigFromPears(siteTwigs[i].ToArray());

            return ITreeFromITwigs(new Paths(sitePaths.ToArray()), twigs);
        }

        /// <summary>
        /// Same padding as the generic overload, except that gaps are filled with null references.
        /// </summary>
        private static void InsertSiteIntoList(IPear pear, int index, List<IPear> list)
        {
            while (list.Count <= index)
                list.Add(null);
            list[index] = pear;
        }

        /// <summary>
        /// Evaluate a collection of twigs to produce a non-generic tree.
        /// </summary>
        /// <remarks>
        /// This method follows the same rules as TreeFromTwigs&lt;T&gt;, however we need to reflect calls into generic
        /// members such as `GetLeaf` a lot more, so if we have an array of twig instances which all share the same generic
        /// type parameter, we were build a tree with that type. This will promote faster lookups when performing pairwise
        /// operations.
        /// </remarks>
        public static ITree ITreeFromITwigs(IEnumerable<ITwig> twigs)
        {
            // A null or empty input returns the empty tree here; otherwise null paths make the
            // overload below assign consecutive paths.
            if (twigs == null || !twigs.Any())
                return Tree.Empty;
            return ITreeFromITwigs(null, twigs);
        }

        /// <summary>
        /// Paths and twigs must pair one to one: no twigs with a non-empty path list, or differing
        /// counts, throws TreeBijectionException.
        /// </summary>
        public static ITree ITreeFromITwigs(Paths paths, IEnumerable<ITwig> twigs)
        {
            if (twigs == null || !twigs.Any())
            {
                if (paths == null || paths.Length == 0)
                    return Tree.Empty;
                throw new TreeBijectionException();
            }
            var vs = twigs.ToArray();
            // With no paths supplied, CreateConsecutive generates one path per twig starting from
            // Path.Zero.
            if (paths == null) paths = Paths.CreateConsecutive(vs.Length, Path.Zero, 0);
            if (paths.Length != vs.Length)
                throw new TreeBijectionException();

            if (paths.Length == 1)
            {
                // There is no point looking for a shared type.
                var v = vs[0];
                // A null single twig is replaced by the empty object twig and the method recurses
                // once with it.
                if (v == null)
                    return ITreeFromITwigs(paths, new ITwig[] { ITwigEmpty() });
                // Builds Tree<X>.TreeOneTwig for the twig's own item type X by reflection,
                // invoking the first public constructor with (path, twig); TwigTType falls back to
                // object when the twig is not a Twig<X>.
                return typeof(Tree<>.TreeOneTwig).MakeGenericType(TwigTType(v))
                                                 .GetConstructors()[0]
                                                 .Invoke(new object[] { paths[0], v }) as ITree;
            }

            // ReduceTwigs either returns a Twig<C>[] all of one common type C, or null when no
            // type narrower than object or ValueType fits every twig that has items.
            var array = ReduceTwigs(twigs, out Type common_T);
            if (array == null)
            {
                // We couldn't reduce the twigs to a given shared type
                // `Twig[k]` for some `k`, so we can only build a flat tree.
                return new Tree(paths, vs);
            }
            if (array.Length == 0)
            {
                // We have reduced the twigs to an empty collection
                // so we might as well return the empty tree.
                return ITreeEmpty();
            }
            // Builds Tree<C>.TreeManyTwigs through its first public constructor with the paths and
            // the retyped twig array.
            return typeof(Tree<>.TreeManyTwigs).MakeGenericType(common_T)
                                               .GetConstructors()[0]
                                               .Invoke(new object[] { paths, array }) as ITree;
        }

        /// <summary>
        /// Build a tree from a collection of twigs.
        /// </summary>
        /// <remarks>
        /// This method constructs a tree where <paramref name="twigs"/> contains all the values of a tree sorted by
        /// path. If there are more than one twigs, the path for the i`th twig is i. Otherwise, if there is only a single
        /// twig, the path given is `{ 0 }`. If you would like to specify your own list of paths, then you need to
        /// call the alternative `TreeFromTwigs(Paths paths, twigs)` overload.
        /// </remarks>
        public static Tree<T> TreeFromTwigs<T>(IEnumerable<Twig<T>> twigs)
        {
            // Null or empty input gives the shared empty tree; otherwise paths are generated in
            // TreeFromTwigsInternal.
            if (twigs == null || !twigs.Any())
                return Tree<T>.Empty;
            return TreeFromTwigsInternal<T>(null, twigs);
        }

        public static Tree<T> TreeFromTwigs<T>(Paths paths, IEnumerable<Twig<T>> twigs)
        {
            // Passes null or empty twigs straight through, so supplying non-empty paths with no
            // twigs throws TreeBijectionException.
            return TreeFromTwigsInternal<T>(paths, twigs);
        }

        /// <summary>
        /// Build a tree from a set of paths and twigs.
        /// </summary>
        private static Tree<T> TreeFromTwigsInternal<T>(Paths paths, IEnumerable<Twig<T>> twigs)
        {
            // Same pairing rules as ITreeFromITwigs, but no type reduction is needed because every
            // twig is already a Twig<T>.
            if (twigs == null || !twigs.Any())
            {
                if (paths == null || paths.Length == 0)
                    return Tree<T>.Empty;
                throw new TreeBijectionException();
            }

            var vs = twigs.ToArray();
            if (paths == null) paths = Paths.CreateConsecutive(vs.Length, Path.Zero, 0);
            if (paths.Length != vs.Length)
                throw new TreeBijectionException();

            // A single path always uses the one-twig variant; two or more use TreeManyTwigs.
            if (paths.Length == 1)
            {
                // I guess 99% of trees are single branch trees...
                return new Tree<T>.TreeOneTwig(paths[0], vs[0]);
            }

            return new Tree<T>.TreeManyTwigs(paths, vs);
        }
        
        public static Tree<T> TreeFromArrays<T>(T[][] items,
                                                MetaData[][] metas = null,
                                                bool[][] nulls = null)
        {
            return TreeFromArrays(null, items, metas, nulls);
        }
        
        public static Tree<T> TreeFromArrays<T>(Paths paths,
                                                T[][] items,
                                                MetaData[][] metas = null,
                                                bool[][] nulls = null)
        {
            return TreeFromArraysInternal(paths, items, metas, nulls);
        }

        private static Tree<T> TreeFromArraysInternal<T>(Paths paths, T[][] items, MetaData[][] metas = null, bool[][] nulls = null)
        {
            // The null flags are only meaningful for value types; for reference and other flavours
            // nulls are detected from the items themselves, so the flags are dropped before
            // validation.
            if (TypeUtility.DetermineFlavour<T>() != TypeFlavour.Struct)
                nulls = null;

            // Null paths mean one consecutive path per row of items, starting at Path.Zero.
            if (paths == null)
                paths = Paths.CreateConsecutive(items.Length, Path.Zero, 0);

            if (paths.Length != items.Length)
                throw new TreeBijectionException();

            // With firstAllowedNull 1, items (position 0) must be non-null while metas and nulls
            // may be null. The first check makes all present arrays have the same row count, the
            // second makes every row the same length across arrays. Example: items [[a,b],[c]]
            // with metas [[m],[m]] passes the first check and fails the second.
            ValidateBijectionʹ(1, items, metas, nulls);
            ValidateBijectionʺ(1, items, metas, nulls);

            // Zero rows give the shared empty tree, after validation has already rejected any
            // mismatch.
            if (paths.Length == 0)
                return Tree<T>.Empty;

            var twigs = new Twig<T>[paths.Length];
            for (var i = 0; i < paths.Length; ++i)
            {
                // Row i of metas and nulls, when present, goes with row i of items;
                // TwigFromArraysInternal validates the row again and picks its twig variant.
                twigs[i] = TwigFromArraysInternal<T>(
                  items[i],
                  (metas != null) ? metas[i] : null,
                  (nulls != null) ? nulls[i] : null);
            }

            if (paths.Length == 1)
                return new Tree<T>.TreeOneTwig(paths[0], twigs[0]);
            else
                return new Tree<T>.TreeManyTwigs(paths, twigs);
        }

        /// <summary>
        /// Paths are generated consecutively from Path.Zero, one per element of items.
        /// </summary>
        public static ITree ITreeFromArrays(Array items, MetaData[][] metas = null, bool[][] nulls = null)
        {
            return ITreeFromArrays(Paths.CreateConsecutive(items.Length, Path.Zero, 0), items, metas, nulls);
        }

        /// <summary>
        /// Unlike TreeFromArrays, items is an untyped Array whose every element must itself be an
        /// array; each row's type is inferred separately and then unified by ITreeFromITwigs.
        /// </summary>
        public static ITree ITreeFromArrays(Paths paths, Array items, MetaData[][] metas = null, bool[][] nulls = null)
        {
            if (paths.Length != items.Length)
                throw new TreeBijectionException();

            // Metas and nulls are only checked for row count here; per-row length checks happen
            // inside ITwigFromList.
            if (metas != null)
                if (metas.Length != paths.Length)
                    throw new TreeBijectionException();

            if (nulls != null)
                if (nulls.Length != paths.Length)
                    throw new TreeBijectionException();

            var twigs = new ITwig[paths.Length];

            for (var i = 0; i < twigs.Length; ++i)
            {
                // A row that is null or not an array fails the as-cast and raises
                // ArgumentException.
                var item = items.GetValue(i) as Array;
                if (item == null)
                    throw new ArgumentException("The 'items' array must contain arrays.");
                else
                    twigs[i] = ITwigFromList(item, (metas != null) ? metas[i] : null, (nulls != null) ? nulls[i] : null);
            }

            return ITreeFromITwigs(paths, twigs);
        }

        /// <summary>
        /// Accepts paths in any order and with duplicates. Twigs of duplicate paths are
        /// concatenated, null twigs become empty, and the pairs are sorted before the tree is
        /// built. Null paths are rejected.
        /// </summary>
        public static Tree<T> TreeFromUnchecked<T>(
          IEnumerable<Path> paths,
          IEnumerable<Twig<T>> twigs)
        {
            var hasPaths = (paths != null && paths.Any());
            var hasTwigs = (twigs != null && twigs.Any());
            // No paths and no twigs is the empty tree; paths without twigs cannot be paired and
            // throw.
            if (!hasPaths && !hasTwigs)
                return Tree<T>.Empty;
            if (!hasTwigs)
                throw new TreeBijectionException();

            var ys = twigs.ToArray();

            Path[] xs = null;
            if (hasPaths)
                xs = paths.ToArray();
            else
                xs = Paths.CreateConsecutive(ys.Length, Path.Zero, 0).ToArray();

            if (xs.Length != ys.Length)
                throw new TreeBijectionException();

            for (var i = 0; i < xs.Length; ++i)
            {
                if (xs[i] == null)
                    throw new ArgumentException("Path collection may not contain null paths.");
                if (ys[i] == null)
                    ys[i] = TwigEmpty<T>();
            }

            // Walks from the last entry backwards and, for each path, looks for an earlier one
            // that compares equal with ==. The later twig is appended to the earlier one and the
            // later entry is removed, so content order follows the input. Example: paths [A, B, A]
            // with twigs [t0, t1, t2] become [A, B] with [t0+t2, t1].
            for (var i = xs.Length - 1; i > 0; --i)
            {
                for (var j = i - 1; j >= 0; --j)
                {
                    if (xs[j] == xs[i])
                    {
                        ys[j] = ys[j].AddRange(ys[i]);
                        // RemoveAt is used for its returned array, which the loop assigns back to
                        // xs and ys; the break moves on to the next i once a merge is done.
                        xs = xs.RemoveAt(i);
                        ys = ys.RemoveAt(i);
                        break;
                    }
                }
            }
            // This method is unchecked, so we'll end up sorting
            // if the caller hasn't already sorted.
            Array.Sort(xs, ys);

            // TreeFromTwigs checks the pairing again and chooses the one- or many-twig tree.
            return TreeFromTwigs(new Paths(xs), ys);
        }

        #endregion

        #region Twigs

        public static ITwig ITwigEmpty()
        {
            // The non-generic empty twig is typed as object.
            return Twig<object>.Empty;
        }

        public static Twig<T> TwigEmpty<T>()
        {
            return Twig<T>.Empty;
        }

        /// <summary>
        /// Zero gives the shared empty twig rather than an all-null twig with no leaves; a negative
        /// count throws.
        /// </summary>
        public static Twig<T> TwigNulls<T>(int count)
        {
            if (count < 0)
                throw new ArgumentException("count may not be negative.");
            if (count == 0)
                return TwigEmpty<T>();
            return new Twig<T>.TwigAllNulls(count);
        }

        /// <summary>
        /// Reflects TwigNulls for a runtime type; used by ReduceTwigs to give item-less twigs the
        /// common type.
        /// </summary>
        public static ITwig ITwigNulls(Type type, int count)
        {
            return GetMethod("TwigNulls", type).Invoke(null, new object[] { count }) as ITwig;
        }

        /// <summary>
        /// Construct a one member twig from one raw item or pear whose type is not known at compile time.
        /// </summary>
        public static ITwig ITwigFromOneValue(object item)
        {
            if (item == null)
            {
                // A null value has no runtime type, so it becomes a one-leaf all-null twig of
                // object.
                return new Twig<object>.TwigAllNulls(1);
            }
            else if (item is IPear p)
            {
                return GetMethod("TwigFromOnePearInternal", p.GetType().GenericTypeArguments[0]).Invoke(null, new object[] { p }) as ITwig;
            }
            else
            {
                return GetMethod("TwigFromOneItemInternal", item.GetType()).Invoke(null, new object[] { item }) as ITwig;
            }
        }
        
        public static Twig<T> TwigFromOneValue<T>(T item)
        {
            return TwigFromOneItemInternal<T>(item);
        }
        
        public static Twig<T> TwigFromOneValue<T>(Pear<T> pear)
        {
            return TwigFromOnePearInternal<T>(pear);
        }

        /// <summary>
        /// Wraps the raw item in a Pear&lt;T&gt; with no metadata before building the single-value
        /// twig.
        /// </summary>
        private static Twig<T> TwigFromOneItemInternal<T>(T item)
        {
            return TwigFromOnePearInternal<T>(new Pear<T>(item));
        }
        
        private static Twig<T> TwigFromOnePearInternal<T>(Pear<T> pear)
        {
            return new Twig<T>.TwigSingleValue(pear);
        }

        /// <summary>
        /// Infers the item type of an untyped list, converts the items to a typed array and builds
        /// the twig. Metas and nulls, when given, must match the item count.
        /// </summary>
        public static ITwig ITwigFromList(IEnumerable items, IEnumerable<MetaData> metas = null, IEnumerable<bool> nulls = null)
        {
            // IsEmpty only enumerates up to the first element, so an empty or null list returns
            // the empty twig without computing an overlap.
            if (IsEmpty(items))
                return ITwigEmpty();

            var ms = (metas != null) ? metas.ToArray() : null;
            var ns = (nulls != null) ? nulls.ToArray() : null;
            var ts = TypeOverlap.DetermineOverlap(items, null);

            if (ts == null)
            {
                // Seems like all items are null... This may not be true.
                var count = 0;
                foreach (var item in items)
                    if (item == null)
                        count++;

                if (ms != null && ms.Length != count)
                    throw new TreeBijectionException();
                if (ns != null && ns.Length != count)
                    throw new TreeBijectionException();

                return new Twig<object>.TwigAllNulls(count);
            }
            else
            {
                // Same conversion as ITreeFromList: non-T items become default, then the reflected
                // TwigFromArraysInternal validates lengths and picks the variant.
                var typedItems = GetMethod("ToT", ts).Invoke(null, new object[] { items });
                return GetMethod("TwigFromArraysInternal", ts).Invoke(null, new object[] { typedItems, ms, ns }) as ITwig;
            }
        }

        /// <summary>
        /// Copies an untyped collection into a T[], storing default(T) for any element that is not
        /// a T (null included). Capacity starts at 64 and doubles whenever it fills, and a final
        /// resize trims to the real count. Example: 65 items grow the array to 128 on the 64th and
        /// trim it to 65 at the end; an empty collection gives a zero-length array.
        /// </summary>
        private static T[] ToT<T>(IEnumerable collection)
        {
            var count = 0;
            var capacity = 64;
            var array = new T[capacity];
            foreach (var raw in collection)
            {
                if (raw is T cast)
                    array[count++] = cast;
                else
                    array[count++] = default;
                if (count == capacity)
                {
                    capacity *= 2;
                    Array.Resize(ref array, capacity);
                }
            }
            Array.Resize(ref array, count);
            return array;
        }

        /// <summary>
        /// Return a twig created from a flat collection of items.<br/>
        /// Likely to be the most consistently used low level method.
        /// </summary>
        /// <param name="metas">Optional collection of metadata instances to accompany each item.</param>
        /// <param name="nulls">Optional collection of booleans telling us which items are actually null.</param>
        public static Twig<T> TwigFromList<T>(IEnumerable<T> items, IEnumerable<MetaData> metas = null, IEnumerable<bool> nulls = null)
        {
            // items is materialised with ToArray, so a null items collection throws; metas and
            // nulls stay null when not given.
            return TwigFromArraysInternal(items.ToArray(), metas?.ToArray(), nulls?.ToArray());
        }

        /// <summary>
        /// Shortcut by count: none gives the shared empty twig, one gives a single-value twig, more
        /// go through TwigFromList and its validation.
        /// </summary>
        public static Twig<T> TwigFromValues<T>(params T[] items)
        {
            if (items.Length == 0)
                return TwigEmpty<T>();
            if (items.Length == 1)
                return TwigFromOneValue<T>(items[0]);
            return TwigFromList<T>(items);
        }

        private static Twig<T> TwigFromArraysInternal<T>(T[] items, MetaData[] metas = null, bool[] nulls = null)
        {
            // With firstAllowedNull 1, items must not be null, and metas and nulls must match its
            // length when they are given.
            ValidateBijectionʹ(1, items, metas, nulls);

            // Metadata made up only of null entries is dropped so that the cheaper no-meta twig
            // variants can be chosen.
            if (metas.IsNullOrOnlyHasNulls())
                metas = null;

            // Null flags are kept only for value-type items; other flavours detect nulls from the
            // items in TwigUnsafeInternal.
            if (Twig<T>.StaticFlavour != TypeFlavour.Struct)
                nulls = null;

            return TwigUnsafeInternal(items, metas, nulls);
        }

        /// <summary>
        /// Finds the common item type of the non-empty pears, then reflects into ToPearOfT and
        /// TwigFromPearsInternal to build a Twig of that type. The pear collection is enumerated
        /// again by ToPearOfT and once more when the typed pears are materialised.
        /// </summary>
        public static ITwig ITwigFromPears(IEnumerable<IPear> pears)
        {
            var count = 0;
            TypeOverlap ts = null;
            foreach (var pear in pears)
            {
                count++;
                // Null and empty pears are counted as leaves but add no type to the overlap.
                if (pear == null) continue;
                if (pear.IsEmpty) continue;
                if (ts == null)
                {
                    ts = new TypeOverlap(pear.Type);
                    continue;
                }

                // Once the common type has widened to object the scan stops early. count is only
                // used when no typed pear was found, so stopping early does not affect it.
                if (ts.Include(pear.Type) == Overlap.Modified)
                {
                    if (ts.CommonType == typeof(object))
                        break;
                }
            }

            // No typed pear at all means every leaf is null, giving an all-null object twig with
            // one leaf per input entry.
            if (ts == null)
                return new Twig<object>.TwigAllNulls(count);

            // Cast the collection.
            var temp = typeof(Garden).GetMethod("ToPearOfT", _flags)
                         .MakeGenericMethod(ts.CommonType)
                         .Invoke(null, new object[] { pears });

            return typeof(Garden).GetMethod("TwigFromPearsInternal", _flags)
                          .MakeGenericMethod(ts.CommonType)
                          .Invoke(null, new object[] { temp }) as ITwig;
        }

        /// <summary>
        /// Lazily converts IPears to Pear&lt;T&gt;. Empty pears become Pear&lt;T&gt;.Null and the
        /// rest are cast to T with their metadata kept; the cast is expected to hold because T is
        /// the overlap of the pears' types.
        /// </summary>
        private static IEnumerable<Pear<T>> ToPearOfT<T>(IEnumerable<IPear> pears)
        {
            foreach (var pear in pears)
            {
                if (pear.IsEmpty)
                    yield return Grasshopper.Data.Pear<T>.Null;
                else
                    yield return new Pear<T>((T)pear.Item, pear.Meta);
            }
        }

        public static Twig<T> TwigFromPears<T>(IEnumerable<Pear<T>> pears)
        {
            return TwigFromPearsInternal<T>(pears);
        }

        /// <summary>
        /// Builds a typed twig from pears: zero gives an empty twig and one gives a single-value
        /// twig. Pears that are all empty give an all-null twig. Otherwise the pears are split into
        /// parallel item, meta and null-flag arrays for TwigUnsafeInternal.
        /// </summary>
        private static Twig<T> TwigFromPearsInternal<T>(IEnumerable<Pear<T>> pears)
        {
            // ToArrayUnsafe is an extension from Grasshopper.Extensions; its result is only read
            // here, never written.
            var p = pears.ToArrayUnsafe();
            if (p.Length == 0)
                return new Twig<T>.TwigEmpty();
            if (p.Length == 1)
                return new Twig<T>.TwigSingleValue(p[0]);

            // Stops at the first non-empty pear; only a twig made entirely of empty pears takes
            // the all-null path.
            var nulls = true;
            for (var i = 0; i < p.Length; ++i)
            {
                if (!p[i].IsEmpty)
                {
                    nulls = false;
                    break;
                }
            }

            if (nulls)
                return new Twig<T>.TwigAllNulls(p.Length);

            var v = new T[p.Length];
            var m = new MetaData[p.Length];
            var n = new bool[p.Length];
            // Each pear contributes its Item, Meta and IsEmpty at the same index, keeping the
            // three arrays aligned for the variant selection.
            for (var i = 0; i < p.Length; ++i)
            {
                var pear = p[i];
                v[i] = pear.Item;
                m[i] = pear.Meta;
                n[i] = pear.IsEmpty;
            }

            return TwigUnsafeInternal<T>(v, m, n);
        }

        /// <summary>
        /// Chooses the twig variant from the arrays without checking their lengths, so callers must
        /// validate first or build metas and nulls at the item length. The choice depends on the
        /// item count, the null count, whether T is a value type and whether metas were given.
        /// </summary>
        internal static Twig<T> TwigUnsafeInternal<T>(T[] items, MetaData[] metas, bool[] nulls)
        {
            if (items.Length == 0)
                return Twig<T>.Empty;

            // A single leaf is an all-null twig when its item is null or flagged null; otherwise
            // it is a single-value twig carrying its metadata if any.
            if (items.Length == 1)
            {
                if (items[0] == null || (nulls != null && nulls[0]))
                    return new Twig<T>.TwigAllNulls(1);
                else
                    return new Twig<T>.TwigSingleValue(new Pear<T>(items[0], (metas != null) ? metas[0] : null));
            }

            var flavour = Twig<T>.StaticFlavour;
            var nullCount = 0;

            // For value types the null count comes only from the flags, so with no flags the twig
            // is treated as having no nulls.
            if (flavour == TypeFlavour.Struct)
            {
                // If we know that the items are ValueTypes then we won't need to call a
                // potentially expensive equality (typically boxing). Rather, we'll just
                // iterate through the boolean provider if one was given.
                if (nulls != null)
                    for (var i = 0; i < nulls.Length; ++i)
                        if (nulls[i]) nullCount++;
            }
            else
            {
                // If we hope to contain ReferenceTypes then we'll just have to suck it
                // up and call equality on every member.
                nulls = null;
                // For other flavours the flags were discarded above, so each item is compared with
                // null instead.
                for (var i = 0; i < items.Length; ++i)
                    if (items[i] == null) nullCount++;
            }

            // Example: T = string with items [null, null] gives nullCount 2 = Length, hence an
            // all-null twig of two leaves.
            if (nullCount == items.Length)
                return new Twig<T>.TwigAllNulls(items.Length);

            // No nulls means the flags are not needed; the presence of metas alone decides between
            // the plain and the with-meta variant.
            if (nullCount == 0)
            {
                if (metas == null)
                    return new Twig<T>.TwigNoNulls(items);

                return new Twig<T>.TwigNoNullsWithMeta(items, metas);
            }

            // Mixed content: value types keep the flags array and its count. Example: doubles [1,
            // 2, 3] with flags [false, true, false] and no metas give a TwigValueTypes with
            // nullCount 1.
            if (flavour == TypeFlavour.Struct)
            {
                if (metas == null)
                    return new Twig<T>.TwigValueTypes(items, nulls, nullCount);

                return new Twig<T>.TwigValueTypesWithMeta(items, metas, nulls, nullCount);
            }
            else
            {
                // Reference-type mixes such as ["a", null] carry only the null count, since the
                // null entries are in the items themselves.
                if (metas == null)
                    return new Twig<T>.TwigNullableTypes(items, nullCount);

                return new Twig<T>.TwigNullableTypesWithMeta(items, metas, nullCount);
            }
        }

        #endregion

        #region Pears

        public static IPear IPearEmpty()
        {
            // The empty pear of object is returned through the IPear interface.
            return (IPear)PearEmpty<object>();
        }

        public static Pear<T> PearEmpty<T>()
        {
            return Grasshopper.Data.Pear<T>.Null;
        }

        /// <summary>
        /// Constructs a pear of unknown type. We cast the item to its runtime type and
        /// invoke the internal pear constructor with parameters collected by
        /// reflection. Typically this method only gets called when we know that the
        /// desired type is unknown, ie. when unpacking pears from a twig one by one.
        /// </summary>
        public static IPear IPear(object value, MetaData meta = null)
        {
            if (value == null)
                return (IPear)PearEmpty<object>();

            return GetMethod("PearInternal", value.GetType()).Invoke(null, new object[] { value, meta }) as IPear;
        }

        /// <summary>
        /// Construct a pear (data-fruit) with a known item type,
        /// which tightly packages a data _item_ with its associated _meta-data_.
        /// A null value results in an empty pear.
        /// </summary>
        /// <typeparam name="T">The runtime type of the item.</typeparam>
        /// <param name="value">The data instance, which may be null.</param>
        /// <param name="meta">An object storing key:value pairs of meta-data for this item.</param>
        public static Pear<T> Pear<T>(T value, MetaData meta = null)
        {
            // Public typed wrapper; PearInternal is the variant that the reflected calls target.
            return PearInternal<T>(value, meta);
        }

        static private Pear<T> PearInternal<T>(T value, MetaData meta)
        {
            // For a non-nullable value type this comparison is never true, so value-type items
            // always give a real pear.
            if (value == null)
                return PearEmpty<T>();

            return new Pear<T>(value, meta);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Null counts as empty; otherwise LINQ Any checks for at least one element.
        /// </summary>
        static bool IsEmpty<T>(IEnumerable<T> collection)
        {
            if (collection == null)
                return true;
            return !collection.Any();
        }

        /// <summary>
        /// Non-generic version: returns on the first element found, so at most one element is
        /// enumerated.
        /// </summary>
        static bool IsEmpty(IEnumerable collection)
        {
            if (collection == null)
                return true;
            foreach (var item in collection)
                return false;
            return true;
        }

        /// <summary>
        /// Gives the item type of a twig from its runtime type. Nested twig variants such as
        /// Twig&lt;int&gt;.TwigNoNulls carry T as their first generic argument, and the
        /// Twig&lt;&gt; assignability check confirms that argument really is the item type. Null,
        /// non-generic or other twigs give object.
        /// </summary>
        static Type TwigTType(ITwig twig)
        {
            if (twig == null)
                return typeof(object);

            var gen = twig.GetType().GenericTypeArguments;
            if (gen == null || gen.Length == 0)
                return typeof(object);

            if (typeof(Twig<>).MakeGenericType(gen[0]).IsAssignableFrom(twig.GetType()))
                return gen[0];
            else
                return typeof(object);
        }

        /// <summary>
        /// Finds one common item type for a twig collection and retypes every twig to it. Returns
        /// null (commonT null) when the collection is empty or when the common type of the twigs
        /// with items is object or ValueType, because such a type would give no useful typed tree.
        /// </summary>
        static Array ReduceTwigs(IEnumerable<ITwig> twigs, out Type commonT)
        {
            commonT = null;

            // First iterate through rounding up the types of the values
            // in each twig. Twigs without items are skipped.
            if (twigs == null || !twigs.Any())
                return null;

            var count = 0;
            TypeOverlap overlap = null;
            foreach (var twig in twigs)
            {
                count++;
                // Twigs without items (empty or all null) add no type but still count, so they
                // keep their slot in the output array.
                if (twig.ItemCount == 0)
                    continue;
                if (overlap == null)
                {
                    overlap = new TypeOverlap(TwigTType(twig));
                    if (overlap.CommonType == typeof(object) || overlap.CommonType == typeof(System.ValueType))
                        return null;
                }
                else
                {

                    // The common type is only checked again when Include reports that it widened.
                    if (overlap.Include(TwigTType(twig)) == Overlap.Modified)
                    {
                        if (overlap.CommonType == typeof(object) || overlap.CommonType == typeof(System.ValueType))
                        {
                            return null;
                        }
                    }
                }
            }

            if (count == 0)
                return null;

            // A null overlap here means no twig had any items; the caller then builds a flat
            // non-generic tree.
            if (overlap == null)
                return null;

            commonT = overlap.CommonType;

            // Now copy the twigs into an array of twigs of the common type.
            var copy = Array.CreateInstance(typeof(Twig<>).MakeGenericType(commonT), count);
            count = 0;
            foreach (var twig in twigs)
            {
                if (twig.ItemCount == 0)
                    copy.SetValue(ITwigNulls(commonT, twig.LeafCount), count++);
                else if (twig.Constraint == commonT)
                    copy.SetValue(twig, count++);
                else
                    copy.SetValue(twig.Cast(commonT), count++);
            }
            return copy;
        }

        /// <summary>
        /// NonPublic is included so reflection can reach the private generic helpers such as ToT
        /// and TwigFromArraysInternal.
        /// </summary>
        private readonly static BindingFlags _flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Type.GetMethod(name, flags) throws AmbiguousMatchException when more than one method has
        /// that name, so every method looked up this way by string must stay a single overload.
        /// </summary>
        private static MethodInfo GetMethod(string name)
        {
            return typeof(Garden).GetMethod(name, _flags);
        }

        /// <summary>
        /// Closes the single generic method of that name over type; the target must have exactly
        /// one type parameter, or MakeGenericMethod throws.
        /// </summary>
        private static MethodInfo GetMethod(string name, Type type)
        {
            return typeof(Garden).GetMethod(name, _flags).MakeGenericMethod(type);
        }

        /// <summary>
        /// Checks that parallel arrays have equal lengths. Arrays before position firstAllowedNull
        /// must not be null, and a negative value means none may be null. Example: (1, items[3],
        /// null, nulls[2]) skips the null metas and then throws TreeBijectionException because 2
        /// differs from 3.
        /// </summary>
        static void ValidateBijectionʹ(int firstAllowedNull = -1, params Array[] arrays)
        {
            if (arrays.IsNullOrEmpty()) return;
            if (firstAllowedNull < 0)
                firstAllowedNull = int.MaxValue;
            var count = -1;
            for (var i = 0; i < arrays.Length; ++i)
            {
                if (arrays[i] == null)
                {
                    if (i < firstAllowedNull)
                        throw new ArgumentNullException();
                    continue;
                }

                // The first non-null array fixes the length that all later non-null arrays must
                // match.
                if (count < 0)
                    count = arrays[i].Length;

                if (arrays[i].Length != count)
                    throw new TreeBijectionException();
            }
        }

        /// <summary>
        /// Jagged counterpart of the check above. The first non-null array is the template, and
        /// every later array must match its row count and, row by row, the length of each inner
        /// array. Elements are read as Array through the untyped Array API so any jagged element
        /// type works.
        /// </summary>
        static void ValidateBijectionʺ(int firstAllowedNull = -1, params Array[] arrays)
        {
            if (arrays.IsNullOrEmpty()) return;
            if (firstAllowedNull < 0)
                firstAllowedNull = int.MaxValue;
            Array template = null;
            for (var i = 0; i < arrays.Length; ++i)
            {
                if (arrays[i] == null)
                {
                    if (i < firstAllowedNull)
                        throw new ArgumentNullException();
                    continue;
                }

                if (template == null)
                {
                    template = arrays[i];
                    continue;
                }

                if (template.Length != arrays[i].Length)
                    throw new TreeBijectionException();

                for (var j = 0; j < template.Length; ++j)
                {
                    var ji = template.GetValue(j) as Array;
                    var aj = arrays[i].GetValue(j) as Array;
                    if (ji.Length != aj.Length)
                        throw new TreeBijectionException();
                }
            }
        }

        /// <summary>
        /// Picks the paths of the tree with more paths, or with a strictly longer longest path when
        /// the counts tie (so a wins a full tie). The pairwise operations use these as the output
        /// paths. Example: a with 3 paths and b with 1 gives a's three paths.
        /// </summary>
        internal static Paths PathsFromMostComplexTree(ITree a, ITree b)
        {
            var target = Math.Max(a.PathCount, b.PathCount);
            var paths = new Path[target];
            var most = a;
            if (a.PathCount < b.PathCount)
                most = b;
            else if (a.PathCount == b.PathCount && a.Paths.Longest.Length < b.Paths.Longest.Length)
                most = b;
            for (var i = 0; i < target; ++i)
                paths[i] = most.Paths[i, PathsIndexing.Implied];
            return new Paths(paths);
        }

        #endregion

        #region Formatting & Comparisons

        /// <summary>
        /// Builds a short summary: a header line with path and item counts, then one line per path
        /// with its leaf count in brackets. Example header: "tree with 2 paths and 5 items".
        /// TrimEnd with an empty array trims trailing white-space, removing the final line break.
        /// </summary>
        internal static string Describe(ITree tree)
        {
            var sb = new StringBuilder();
            var pathCountString = tree.PathCount == 0 ? "no paths" : (tree.PathCount == 1 ? "1 path" : tree.PathCount.ToString() + " paths");
            var leaveCountString = tree.LeafCount == 0 ? "no items" : (tree.LeafCount == 1 ? "1 item" : tree.LeafCount.ToString() + " items");

            sb.AppendLine("tree with " + pathCountString + " and " + leaveCountString);
            for (var i = 0; i < tree.PathCount; ++i)
                sb.AppendLine(string.Format("{0} [{1}]", tree.Paths[i], tree.Twigs[i].LeafCount));
            return sb.ToString().TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// Formats the whole tree in one of three styles. Topology and Array put each path's
        /// right-aligned label before the twig's own formatting, with line breaks only between
        /// paths. List writes a "Path X:" header line before each twig. Any other style throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string Describe(ITree tree, TwigFormatStyle style)
        {
            if (tree.PathCount == 0) return "Empty tree";
            // Initial capacity 1000 only presizes the builder; longer output simply grows it.
            var sb = new StringBuilder(1000);
            switch (style)
            {
                case TwigFormatStyle.Topology:
                    {
                        var strings = FormatPaths(tree.Paths);
                        for (var i = 0; i < tree.PathCount; ++i)
                        {
                            if (i > 0)
                                sb.AppendLine();
                            sb.Append(strings[i]);
                            tree.Twigs[i].Format(TwigFormatStyle.Topology, sb);
                        }
                        break;
                    }
                case TwigFormatStyle.Array:
                    {
                        var strings = FormatPaths(tree.Paths);
                        for (var i = 0; i < tree.PathCount; ++i)
                        {
                            if (i > 0)
                                sb.AppendLine();
                            // Array style separates the label from the twig text with two spaces;
                            // Topology appends the twig text directly.
                            sb.Append(strings[i] + "  ");
                            tree.Twigs[i].Format(TwigFormatStyle.Array, sb);
                        }
                        break;
                    }
                case TwigFormatStyle.List:
                    {
                        for (var i = 0; i < tree.PathCount; ++i)
                        {
                            sb.AppendLine(string.Format("Path {0}:", tree.Paths[i]));
                            tree.Twigs[i].Format(style, sb);
                        }
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException("Unrecognised formatting type: " + style.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Right-aligns path labels by padding each to the longest one's length. Example: labels of
        /// lengths 3 and 6 give the shorter one 3 leading spaces.
        /// </summary>
        static string[] FormatPaths(IEnumerable<Path> paths)
        {
            var list = new List<string>();
            var max = 0;
            foreach (var path in paths)
            {
                var s = path.ToString();
                max = Math.Max(max, s.Length);
                list.Add(s);
            }
            for (var i = 0; i < list.Count; ++i)
                list[i] = list[i].PadLeft(max);
            return list.ToArray();
        }

        /// <summary>
        /// Structural comparison only. Reference-equal trees score the highest level at once;
        /// otherwise the result is Distinct, Paths (same paths, some leaf count differs) or
        /// PathsTwigs (same paths and leaf counts). Item values are never compared here.
        /// </summary>
        internal static TreeSimilarity Similarity(ITree a, ITree b)
        {
            if (ReferenceEquals(a, b))
                return TreeSimilarity.PathsTwigsItemsMeta;
            if (a == null || b == null)
                return TreeSimilarity.Distinct;
            if (a.PathCount != b.PathCount)
                return TreeSimilarity.Distinct;

            // The Paths collections are compared as whole values with !=, so how they are judged
            // equal depends on that operator for Paths.
            for (var i = 0; i < a.PathCount; ++i)
                if (a.Paths != b.Paths)
                    return TreeSimilarity.Distinct;

            for (var i = 0; i < a.PathCount; ++i)
            {
                var twigCountA = a.Twigs[i].LeafCount;
                var twigCountB = b.Twigs[i].LeafCount;
                if (twigCountA != twigCountB)
                    return TreeSimilarity.Paths;
            }

            return TreeSimilarity.PathsTwigs;
        }

        /// <summary>
        /// Refines a PathsTwigs result by comparing items at every leaf. Distinct, Paths and
        /// same-instance results are returned as they are. Item mismatches stop at PathsTwigs;
        /// metadata differences only lower a full match to PathsTwigsItems.
        /// </summary>
        internal static TreeSimilarity Similarity<T>(Tree<T> a, Tree<T> b, Comparison<T> comparer)
        {
            var structural = Similarity(a, b);
            if (structural == TreeSimilarity.Paths ||
                structural == TreeSimilarity.Distinct ||
                structural == TreeSimilarity.PathsTwigsItemsMeta)
                return structural;

            // Without a comparer, Comparer<T>.Default orders the items, and 0 counts as equal.
            if (comparer == null)
                comparer = new Comparison<T>(Comparer<T>.Default.Compare);

            var metaMismatch = false;
            for (var i = 0; i < a.PathCount; ++i)
            {
                var twigA = a.Twigs[i];
                var twigB = b.Twigs[i];
                for (var j = 0; j < twigA.LeafCount; ++j)
                {
                    var nullA = twigA.NullAt(j);
                    var nullB = twigB.NullAt(j);
                    // Two nulls at the same index count as equal; a null on one side only counts
                    // as an item mismatch.
                    if (nullA && nullB)
                        continue;
                    if (nullA)
                        return TreeSimilarity.PathsTwigs;
                    if (nullB)
                        return TreeSimilarity.PathsTwigs;

                    var pearA = twigA[j];
                    var pearB = twigB[j];
                    if (comparer.Invoke(pearA.Item, pearB.Item) != 0)
                        return TreeSimilarity.PathsTwigs;

                    // After the first metadata mismatch further metadata checks are skipped, but
                    // item comparison continues so that an item difference still lowers the result
                    // to PathsTwigs.
                    if (!metaMismatch)
                        metaMismatch = !MetaData.Equals(pearA.Meta, pearB.Meta);
                }
            }

            if (metaMismatch)
                return TreeSimilarity.PathsTwigsItems;
            return TreeSimilarity.PathsTwigsItemsMeta;
        }

        #endregion

        #region TreeGuides

        /// <summary>
        /// When both trees have the same path count, any branch whose guide twig has no leaves and
        /// whose own twig has no items (for example only nulls) is replaced by an empty twig.
        /// Example: guide branch 1 is empty and tree branch 1 holds 3 nulls, so branch 1 becomes
        /// empty. Otherwise the tree is returned unchanged.
        /// </summary>
        internal static ITree MakeTreeLikeOtherTree(ITree tree, ITree guide)
        {
            if (tree.PathCount == 0)
                return tree;
            if (guide.PathCount == 0)
                return ITreeEmpty();
            if (tree.PathCount == guide.PathCount)
            {
                ITwig[] arrayFormValues = null;  // 'Twigs' property or array form copy.
                for (var i = 0; i < tree.PathCount; ++i)
                {
                    var twigValues = tree.Twigs[i];
                    if (guide.Twigs[i].LeafCount == 0 && twigValues.ItemCount == 0)
                    {
                        // The twig array is copied from AllTwigs only when the first replacement
                        // is needed, so unchanged trees allocate nothing.
                        if (arrayFormValues == null)
                            arrayFormValues = tree.AllTwigs.ToArray();
                        arrayFormValues[i] = ITwigEmpty();
                    }
                }
                if (arrayFormValues != null)
                    return ITreeFromITwigs(tree.Paths, arrayFormValues);
            }
            return tree;
        }

        #endregion

        #region TreeConversions

        /// <summary>
        /// Converts tree to the item type of guide. When the types already match, tree is returned
        /// and conversion is null; otherwise MatchTreeType is reflected over the guide's type and
        /// its record of the conversion is returned.
        /// </summary>
        internal static ITree MakeTreeTypeLikeOtherTreeType(ITree tree, ITree guide, out ConversionRecord conversion)
        {
            var scope = tree.Type;
            var target = guide.Type;
            if (scope == target)
            {
                conversion = null;
                return tree;
            }

            // MatchTreeType returns a two-element object array, [converted tree, record], because
            // a reflected call yields a single object.
            var array = GetMethod("MatchTreeType", target).Invoke(null, new object[] { tree }) as object[];
            conversion = array[1] as ConversionRecord;
            return array[0] as ITree;
        }

        static object[] MatchTreeType<T>(ITree tree)
        {
            var record = new ConversionRecord();
            // The conversion runs with CancellationToken.None, so it cannot be cancelled from
            // here.
            var result = tree.TryConvert<T>(System.Threading.CancellationToken.None, record);
            return new object[] { result, record };
        }

        /// <summary>
        /// Tries to turn an untyped one-dimensional array into T[]. A null source counts as success
        /// with a null target, an empty one as an empty T[], and an existing T[] is returned as the
        /// same instance. Example: object[] {1, 2} to int gives [1, 2]; object[] {1, "a"} fails.
        /// </summary>
        public static bool TryCast<T>(Array source, out T[] target)
        {
            if (source == null)
            {
                target = null;
                return true;
            }
            if (source.Length == 0)
            {
                target = new T[0];
                return true;
            }

            if (source is T[] ts)
            {
                target = ts;
                return true;
            }
            target = null;
            // Multi-dimensional arrays are rejected; only rank 1 is converted element by element.
            if (source.Rank != 1)
                return false;

            var isnt = TypeUtility.DetermineFlavour<T>() != TypeFlavour.Struct;
            ts = new T[source.Length];
            for (var i = 0; i < source.Length; ++i)
            {
                var item = source.GetValue(i);
                // A null element is kept as default(T) only when T is not a value type; for value
                // types it makes the whole cast fail.
                if (item == null)
                {
                    if (!isnt)
                        return false;
                    ts[i] = default;
                    continue;
                }

                if (item is T t)
                {
                    ts[i] = t;
                    continue;
                }

                return false;
            }

            target = ts;
            return true;
        }

        /// <summary>
        /// Attempt to cast an ITwig instance to a Twig&lt;T&gt;.
        /// Because we're dealing with IPears, whose .Item properties are not
        /// type safe, we must check every pear.
        /// </summary>
        public static bool TryCast<T>(ITwig source, out Twig<T> target)
        {
            if (source == null)
            {
                target = null;
                return true;
            }

            if (source.LeafCount == source.NullCount)
            {
                target = new Twig<T>.TwigAllNulls(source.LeafCount);
                return true;
            }

            if (source is Twig<T> ts)
            {
                target = ts;
                return true;
            }

            // Otherwise each pear is checked: empty pears stay empty, items that are a T keep
            // their metadata, and any other item makes the whole cast fail with a null target.
            target = null;
            var pears = new Pear<T>[source.LeafCount];
            for (var i = 0; i < pears.Length; ++i)
            {
                var pear = source[i];
                if (pear.IsEmpty)
                {
                    pears[i] = PearEmpty<T>();
                    continue;
                }

                var item = pear.Item;
                if (item is T t)
                {
                    pears[i] = Pear<T>(t, pear.Meta);
                    continue;
                }

                return false;
            }

            // The checked pears are rebuilt into a compact twig of T through TwigFromPears.
            target = TwigFromPears<T>(pears);
            return true;
        }

        #endregion

        #region Pear Fun

        /// <summary>
        /// Checks run in order: same reference, null, emptiness, runtime type, then item equality,
        /// using the registered type assistant's Same when there is one and Equals otherwise.
        /// Metadata is compared last and only when includeMetaData is set.
        /// </summary>
        public static bool PearEquality(IPear a, IPear b, bool includeMetaData)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a.IsEmpty != b.IsEmpty) return false;
            if (a.Type != b.Type) return false;
            var assistant = TypeAssistantServer.FindByType(a.Type);
            if (assistant != null)
            {
                if (!assistant.Same(a.Item, b.Item))
                    return false;
            }
            else
            {
                if (!a.Item.Equals(b.Item))
                    return false;
            }
            return !includeMetaData || MetaData.Equals(a.Meta, b.Meta);
        }

        /// <summary>
        /// Compare pears. 
        /// </summary>
        public static int PearComparison(IPear a, IPear b, bool includeMetaData)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return +1;
            if (a.IsEmpty && b.IsEmpty)
                return 0;
            if (a.IsEmpty)
                return -1;
            if (b.IsEmpty)
                return +1;
            if (a.Type != b.Type)
                return a.Type.FullName.CompareTo(b.Type.FullName);
            var assistant = TypeAssistantServer.FindByType(a.Type);
            if (assistant != null)
            {
                // Without an assistant, or when Sort returns 0, items of the same type are treated
                // as equal and metadata (if requested) decides.
                var test = assistant.Sort(a.Item, b.Item);
                if (test != 0)
                    return test;
            }
            if (includeMetaData)
                return MetaData.Compare(a.Meta, b.Meta);
            return 0;
        }

        #endregion

        #region Merging Trees

        /// <summary>
        /// Merges any number of `ITree` instances into a single `ITree` instance. <c>Null</c> collections and <c>null</c> trees are
        /// ignored. This method generates the fewest number of reflected generic calls as possible.
        /// </summary>
        public static ITree MergeITrees(params ITree[] trees)
        {
            if (trees.IsNullOrEmpty())
                return ITreeEmpty();
            if (trees.Length == 1)
                return trees[0] ?? ITreeEmpty();
            var paths = new List<Path>(trees.Length);
            var twigs = new List<ITwig>(trees.Length);

            foreach (var tree in trees)
            {
                if (tree == null) continue;
                for (var i = 0; i < tree.PathCount; ++i)
                {
                    // Ensure that the paths are set up in lexicographical order.
                    var path = tree.Paths[i];
                    var twig = tree.Twigs[i];
                    var index = paths.BinarySearch(path);
                    if (index >= 0)
                    {
                        // The path already exists, so add this twig's contents to the existing twigs.
                        twigs[index] = Conjoin(twigs[index], twig);
                        continue;
                    }

                    // The complement of a negative BinarySearch result is the insertion point, so
                    // paths and twigs stay aligned and sorted.
                    paths.Insert(~index, path);
                    twigs.Insert(~index, twig);
                }
            }

            if (paths.Count == 0)
                return ITreeEmpty();

            return ITreeFromITwigs(new Paths(paths.ToArray()), twigs);
        }

        /// <summary>
        /// Merge any number of Tree&lt;T&gt; instances into a single
        /// Tree&lt;T&gt; instance where twigs/paths with the same path have
        /// their contents joined. Null trees and null 
        /// collections are ignored.
        /// </summary>
        public static Tree<T> MergeTrees<T>(params Tree<T>[] trees)
        {
            if (trees.IsNullOrEmpty())
                return TreeEmpty<T>();
            if (trees.Length == 1)
                return trees[0] ?? TreeEmpty<T>();
            var paths = new List<Path>(trees.Length);
            var twigs = new List<Twig<T>>(trees.Length);

            foreach (var tree in trees)
            {
                if (tree == null) continue;
                for (var i = 0; i < tree.PathCount; ++i)
                {
                    // Ensure that the paths are set up in lexicographical order.
                    var path = tree.Paths[i];
                    var twig = tree.Twigs[i];
                    var index = paths.BinarySearch(path);
                    if (index >= 0)
                    {
                        // The path already exists, so add this twig's contents to the existing twigs.
                        twigs[index] = ConjoinT(twigs[index], twig);
                        continue;
                    }
                    paths.Insert(~index, path);
                    twigs.Insert(~index, twig);
                }
            }

            if (paths.Count == 0)
                return TreeEmpty<T>();

            return TreeFromTwigs(new Paths(paths.ToArray()), twigs);
        }

        /// <summary>
        /// Merges any number of `ITwig` instances into a single `ITwig` instance. <c>Null</c> collections and <c>null</c> twigs are
        /// ignored. This method generates the fewest number of reflected generic calls as possible.
        /// </summary>
        public static ITwig MergeTwigs(params ITwig[] twigs)
        {
            if (twigs.IsNullOrEmpty())
                return ITwigEmpty();
            ITwig conjoined = null;

            foreach (var twig in twigs)
            {
                if (conjoined == null)
                    conjoined = twig;
                else if (twig != null)
                    conjoined = Conjoin(conjoined, twig);
            }

            return conjoined ?? ITwigEmpty();
        }

        /// <summary>
        /// Joins two twigs. If either has no leaves the other is returned without copying. Same
        /// generic item type means a reflected ConjoinT (AddRange). Different types are joined as
        /// pears and typed again by ITwigFromPears. Both runtime types must be generic, since the
        /// first generic argument is read directly.
        /// </summary>
        static ITwig Conjoin(ITwig a, ITwig b)
        {
            if (a.LeafCount == 0) return b;
            if (b.LeafCount == 0) return a;

            Type aT = a.GetType().GenericTypeArguments[0];
            Type bT = b.GetType().GenericTypeArguments[0];

            if (aT == bT)
                return GetMethod("ConjoinT", aT).Invoke(null, new object[] { a, b }) as ITwig;

            // ToArrayMethod.Always is passed on both sides so that each twig's pears come back as
            // an array before they are appended.
            var aPears = a.ToPearArray(ToArrayMethod.Always);
            var bPears = b.ToPearArray(ToArrayMethod.Always);
            return ITwigFromPears(aPears.Append(bPears));
        }

        /// <summary>
        /// Merges any number of Twig&lt;T&gt; instances into a single
        /// Twig&lt;T&gt; instance. Null twigs and null 
        /// collections are ignored.
        /// </summary>
        public static Twig<T> MergeTwigs<T>(params Twig<T>[] twigs)
        {
            if (twigs.IsNullOrEmpty())
                return TwigEmpty<T>();
            Twig<T> conjoined = null;

            foreach (var twig in twigs)
            {
                if (conjoined == null)
                    conjoined = twig;
                else if (twig != null)
                    conjoined = ConjoinT(conjoined, twig);
            }

            return conjoined ?? TwigEmpty<T>();
        }

        /// <summary>
        /// Returns the twig produced by AddRange; the caller's reference is replaced with it.
        /// </summary>
        static Twig<T> ConjoinT<T>(Twig<T> a, Twig<T> b)
        {
            return a.AddRange(b);
        }

        #endregion

        #region Pairwise Association

        /// <summary>
        /// An operation directly upon `ITree` objects.<br/>
        /// Pairs containing a null are skipped by default.
        /// </summary>
        public static ITree PairWiseOp(ITree a, ITree b,
          Func<object, object, object> process, bool skipNulls = true)
        {
            if (a.PathCount == 0) return a;
            if (b.PathCount == 0) return b;
            var target = Math.Max(a.PathCount, b.PathCount);
            var paths = PathsFromMostComplexTree(a, b);
            var twigs = new ITwig[target];
            for (var i = 0; i < target; ++i)
            {
                var indexA = Math.Min(i, a.PathCount - 1);
                var indexB = Math.Min(i, b.PathCount - 1);
                var twigA = a.Twigs[indexA];
                var twigB = b.Twigs[indexB];

                // If either twig in a pair has no leaves, the output branch is an empty twig and
                // process is not called.
                if (twigA.LeafCount == 0 || twigB.LeafCount == 0)
                {
                    twigs[i] = Twig<object>.Empty;
                    continue;
                }

                var j = Math.Max(twigA.LeafCount, twigB.LeafCount);
                var values = new object[j];
                var newNulls = new bool[j];
                MetaData[] meta;

                // The metadata array is only allocated when either twig carries metadata, so pure
                // data yields a no-meta twig.
                if (twigA.MetaCount + twigB.MetaCount == 0)
                    meta = null;
                else
                    meta = new MetaData[j];

                for (var k = 0; k < j; ++k)
                {
                    var indexVA = Math.Min(k, twigA.LeafCount - 1);
                    var indexVB = Math.Min(k, twigB.LeafCount - 1);
                    if (skipNulls)
                    {
                        // When skipNulls is set and either side is null, the slot in values stays
                        // null, and ITwigFromList later treats that null item as a null leaf.
                        if (twigA.NullAt(indexVA) || twigB.NullAt(indexVB))
                        {
                            if (newNulls is not null)
                                newNulls.SetValue(true, k);
                            continue;
                        }
                    }

                    var pearA = twigA[indexVA];
                    var pearB = twigB[indexVB];
                    values[k] = process(pearA.Item, pearB.Item);

                    // Metadata from both pears is merged with MergeBehaviour.Keep whenever either
                    // side has any.
                    if (!pearA.Meta.IsNullOrEmpty() || !pearB.Meta.IsNullOrEmpty())
                        meta[k] = MetaData.Merge(MergeBehaviour.Keep, pearA.Meta, pearB.Meta);
                }
                // The output type of each branch is inferred from the returned objects, and
                // ITreeFromITwigs then tries to unify types across branches.
                twigs[i] = ITwigFromList(values, meta, null);
            }
            return ITreeFromITwigs(paths, twigs);
        }

        /// <summary>
        /// An operation directly upon `Tree&lt;T&gt;` objects.<br/>
        /// Pairs containing a null are skipped by default.
        /// </summary>
        public static Tree<TOut> PairWiseOp<TA, TB, TOut>(
          Tree<TA> a, Tree<TB> b, Func<TA, TB, TOut> process, bool skipNulls = true)
        {
            if (a.PathCount == 0 || b.PathCount == 0)
                return TreeEmpty<TOut>();

            var target = Math.Max(a.PathCount, b.PathCount);
            var paths = PathsFromMostComplexTree(a, b);
            var twigs = new Twig<TOut>[target];
            // Null flags are only allocated when TOut is not nullable (a value type), since such
            // items cannot hold null to mark a skipped pair.
            var newNullableTypes = !Types.TypeUtility.IsNullable<TOut>();
            for (var i = 0; i < target; ++i)
            {
                var indexA = Math.Min(i, a.PathCount - 1);
                var indexB = Math.Min(i, b.PathCount - 1);
                var twigA = a.Twigs[indexA];
                var twigB = b.Twigs[indexB];

                if (twigA.LeafCount == 0 || twigB.LeafCount == 0)
                {
                    twigs[i] = TwigEmpty<TOut>();
                    continue;
                }

                var j = Math.Max(twigA.LeafCount, twigB.LeafCount);

                var values = new TOut[j];
                bool[] newNulls = null;
                MetaData[] meta = null;

                if (newNullableTypes)
                    newNulls = new bool[j];

                if (twigA.MetaCount + twigB.MetaCount > 0)
                    meta = new MetaData[j];

                for (var k = 0; k < j; ++k)
                {
                    var indexVA = Math.Min(k, twigA.LeafCount - 1);
                    var indexVB = Math.Min(k, twigB.LeafCount - 1);
                    if (skipNulls)
                    {
                        if (twigA.NullAt(indexVA) || twigB.NullAt(indexVB))
                        {
                            // A skipped slot keeps default(TOut) in values; for value types the
                            // flag set here is what marks it as null.
                            if (newNulls is not null)
                                newNulls.SetValue(true, k);
                            continue;
                        }
                    }

                    var pearA = twigA[indexVA];
                    var pearB = twigB[indexVB];
                    values[k] = process(pearA.Item, pearB.Item);

                    if (!pearA.Meta.IsNullOrEmpty() || !pearB.Meta.IsNullOrEmpty())
                        meta[k] = MetaData.Merge(MergeBehaviour.Keep, pearA.Meta, pearB.Meta);
                }

                // TwigUnsafeInternal receives arrays of length j that were built here at matching
                // lengths; for reference TOut it ignores the null array and counts the null items
                // itself.
                twigs[i] = TwigUnsafeInternal(values, meta, newNulls);
            }

            return TreeFromTwigs(paths, twigs);
        }
        #endregion

        #region Pears In Trees

        /// <summary>
        /// Per item pear operations directly upon ITree objects.<br/>
        /// This operation uses the `Twig.ToPearArray` method to skip nulls by default.
        /// </summary>
        /// <param name="process">The process function to apply to each pear instance;
        /// return another pear (even the same one if desired) in this function to be
        /// added into the resulting tree at the same place. If there are no changes made
        /// to _any_ tree items the original tree instance will be returned!</param>
        /// <param name="skipNulls">If true, <c>process</c> will only be applied to pears who hold an actual item (not a null);
        /// if false, <c>process</c> is applied to all pears, including removed and empty ones.</param>
        /// <returns>A new tree including any new pear instances from <c>process</c>; if there
        /// are no changes to the tree, the original instance will be returned.</returns>
        public static ITree PearWiseOp(ITree tree, Func<IPear, IPear> process, bool skipNulls = true)
        {
            var twigs = new ITwig[tree.PathCount];
            var changes = false;
            for (var i = 0; i < tree.PathCount; ++i)
            {
                // ToPearArray with ToArrayMethod.Always gives an array that is then written to in
                // place with the replacement pears.
                var pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
                var branchChanges = false;
                for (var j = 0; j < pears.Length; ++j)
                {
                    var pear = pears[j];
                    // With skipNulls false, empty pears are passed to process as well and may be
                    // replaced by real values.
                    if (pear.IsEmpty && skipNulls)
                        continue;
                    var res = process(pear);
                    if (ReferenceEquals(res, pear))
                        continue;
                    pears[j] = res;
                    branchChanges = true;
                }
                if (branchChanges)
                {
                    changes = true;
                    // The changed branch is typed again from its pears, so process may return
                    // pears of a different item type.
                    twigs[i] = ITwigFromPears(pears);
                }
            }
            if (!changes)
                return tree;
            return ITreeFromITwigs(tree.Paths, twigs);
        }

        /// <summary>
        /// Per item pear operations directly upon Tree&lt;T&gt; objects.<br/>
        /// This operation uses the `Twig.ToPearArray` method to skip nulls by default.
        /// </summary>
        /// <param name="process">The process function to apply to each pear instance;
        /// return another pear (even the same one if desired) in this function to be
        /// added into the resulting tree at the same place. If there are no changes made
        /// to _any_ tree items the original tree instance will be returned!</param>
        /// <param name="skipNulls">If true, `process` will only be applied to pears who
        /// hold an actual item (not a null); if false, <c>process</c> is applied to all
        /// pears, including removed and empty ones.</param>
        /// <returns>A new tree including any new pear instances from <c>process</c>; if there
        /// are no changes to the tree, the original instance will be returned.</returns>
        public static Tree<T> PearWiseOp<T>(Tree<T> tree, Func<Pear<T>, Pear<T>> process, bool skipNulls = true)
        {
            var twigs = new Twig<T>[tree.PathCount];
            var changes = false;
            for (var i = 0; i < tree.PathCount; ++i)
            {
                var pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
                var branchChanges = false;
                for (var j = 0; j < pears.Length; ++j)
                {
                    var pear = pears[j];
                    if (pear.IsEmpty && skipNulls)
                        continue;
                    var res = process(pear);
                    if (ReferenceEquals(res, pear))
                        continue;
                    pears[j] = res;
                    branchChanges = true;
                }
                if (branchChanges)
                {
                    changes = true;
                    twigs[i] = TwigFromPears(pears);
                }
            }
            if (!changes)
                return tree;
            return TreeFromTwigs(tree.Paths, twigs);
        }

        #endregion

        #region Remove Metadata

        /// <summary>
        /// Removes the named metadata from every twig. Trees without metadata are returned at once;
        /// changes are detected by reference inequality of each twig's RemoveMetaData result, and
        /// the twig array is allocated lazily at the first change.
        /// </summary>
        public static ITree RemoveMeta(ITree tree, MetaName name)
        {
            if (tree.MetaCount == 0)
                return tree;

            var removing = false;
            ITwig[] twigs = null;
            for (var i = 0; i < tree.PathCount; ++i)
            {
                var ta = tree.Twigs[i];
                var tb = ta.RemoveMetaData(name);
                if (ta != tb)
                {
                    twigs = twigs ?? new ITwig[tree.PathCount];
                    twigs[i] = tb;
                    removing = true;
                }
            }

            if (!removing)
                return tree;

            return ITreeFromITwigs(tree.Paths, twigs);
        }

        /// <summary>
        /// Typed metadata removal working pear by pear. A twig is only rebuilt when the Remove call
        /// on some pear's metadata returns a different instance, and unchanged branches are copied
        /// back from the original tree before the new tree is built.
        /// </summary>
        public static Tree<T> RemoveMeta<T>(Tree<T> tree, MetaName name)
        {
            if (tree.MetaCount == 0)
                return tree;

            Twig<T>[] twigs = null;
            for (var i = 0; i < tree.PathCount; ++i)
            {
                var twigA = tree.Twigs[i];
                if (twigA.MetaCount > 0)
                {
                    // This twig has meta data, so we need to do some work.
                    Pear<T>[] pears = null;
                    for (var k = 0; k < twigA.LeafCount; ++k)
                    {
                        // Null leaves and pears without metadata are skipped, so only metadata
                        // that actually holds entries is asked to remove the name.
                        if (twigA.NullAt(k)) continue;  // Pear is empty.
                        var meta = twigA.MetaAt(k);
                        if (meta.IsNullOrEmpty()) continue; // Pear has no meta data to remove.
                        var removed = meta.Remove(name);
                        if (!ReferenceEquals(meta, removed))
                        {
                            // The pear array is copied from the twig only at the first actual
                            // removal, and each changed pear is replaced with a copy carrying the
                            // reduced metadata.
                            pears = pears ?? twigA.ToPearArray(ToArrayMethod.Always);
                            pears[k] = pears[k].WithMeta(removed);
                        }
                    }
                    if (pears != null)
                    {
                        twigs = twigs ?? new Twig<T>[tree.PathCount];
                        twigs[i] = TwigFromPears(pears);
                    }
                }
            }

            // If no twig changed, the original tree is returned instead of an equal copy.
            if (twigs == null || twigs.All(t => t == null))
                return tree; // No meta data would be removed.

            for (var i = 0; i < twigs.Length; ++i)
                if (twigs[i] == null)
                    twigs[i] = tree.Twigs[i];

            return TreeFromTwigs(tree.Paths, twigs);
        }

        #endregion

        #region Expression

        /// <summary>
        /// Evaluates an expression once per pear. The item is bound to "x" through resolver.Append,
        /// the path and item index are set on the returned resolver, and the result is wrapped with
        /// the original metadata. A null tree gives null, and an empty tree or null expression
        /// gives the tree unchanged; errors stays null on these early returns.
        /// </summary>
        public static ITree ApplyExpression(ITree tree, Expressions.Expression expression, Expressions.Resolver resolver, out string[] errors)
        {
            errors = null;

            if (tree == null) return null;
            if (tree.PathCount == 0) return tree;
            if (expression == null) return tree;

            var twigs = new ITwig[tree.PathCount];
            // Distinct error messages are collected in a HashSet, so one repeated failure is
            // reported once however many pears hit it.
            var errs = new HashSet<string>();
            for (var i = 0; i < tree.PathCount; ++i)
            {
                var pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
                for (var j = 0; j < pears.Length; ++j)
                {
                    var pear = pears[j];
                    try
                    {
                        // Empty pears are evaluated too, with x bound to null, so an expression
                        // can turn a null into a value.
                        var prefreshed = resolver.Append("x", pear.IsEmpty ? null : pear.Item);
                        prefreshed.PathIndex = i;
                        prefreshed.ItemIndex = j;
                        var output = expression.Evaluate(prefreshed);
                        // IPear infers the pear type from the output's runtime type, so branches
                        // may change item type; a null output becomes an empty pear.
                        pears[j] = Garden.IPear(output, pear.Meta);
                    }
                    catch (Exception e)
                    {
                        // A failing evaluation turns only that pear into an empty pear; the other
                        // pears are still processed.
                        pears[j] = Garden.IPearEmpty();
                        errs.Add("Error in expression: " + e.Message);
                    }
                }
                twigs[i] = Garden.ITwigFromPears(pears);
            }

            errors = errs.ToArray();
            // ITreeFromITwigs tries to give the result a shared item type across branches.
            return Garden.ITreeFromITwigs(tree.Paths, twigs);
        }

        #endregion

        #region IO

        /// <summary>
        /// Returns a writer delegate for a runtime type, or null when the type cannot be
        /// serialised. Exact primitive, Eto and Rhino value types are tested first, then
        /// CommonObject subclasses, then IStorable, then a type assistant that supports read and
        /// write. The first match wins, so a type that is both IStorable and has an assistant is
        /// written as IStorable.
        /// </summary>
        static Action<IWriter, Name, object> WriteMethod(System.Type type)
        {
            // Arrays are written recursively. A child writer at loc holds "length" and each
            // non-null element under Name("ι", i). Null elements are omitted, and the reader
            // leaves those slots at their default. If the element type has no writer, the array
            // type goes through the checks below.
            if (type.IsArray)
            {
                var elemTy = type.GetElementType();
                var action = WriteMethod(elemTy);
                if (action != null)
                {
                    return (writer, loc, obj) =>
                    {
                        var array = (Array)obj;
                        writer = writer.CreateWriter(loc);
                        writer.Integer32("length", array.Length);
                        for (var i = 0; i < array.Length; ++i)
                        {
                            var item = array.GetValue(i);
                            if (item == null)
                                continue;
                            action(writer, new Name("ι", i), item);
                        }
                    };
                }
            }

            // Each lambda casts data back to its type; the delegate is only valid for the exact
            // type it was chosen for.
            if (type == typeof(Boolean))
                return (writer, loc, data) => writer.Boolean(loc, (Boolean)data);
            if (type == typeof(Byte))
                return (writer, loc, data) => writer.Integer8(loc, (Byte)data);
            if (type == typeof(System.Int32))
                return (writer, loc, data) => writer.Integer32(loc, (System.Int32)data);
            if (type == typeof(System.Int64))
                return (writer, loc, data) => writer.Integer64(loc, (System.Int64)data);
            if (type == typeof(System.Numerics.BigInteger))
                return (writer, loc, data) => writer.IntegerXx(loc, (System.Numerics.BigInteger)data);
            if (type == typeof(System.DateTime))
                return (writer, loc, data) => writer.DateTime(loc, (System.DateTime)data);
            if (type == typeof(System.TimeSpan))
                return (writer, loc, data) => writer.TimeSpan(loc, (System.TimeSpan)data);
            if (type == typeof(System.Guid))
                return (writer, loc, data) => writer.Guid128(loc, (System.Guid)data);
            if (type == typeof(System.Single))
                return (writer, loc, data) => writer.Number32(loc, (System.Single)data);
            if (type == typeof(System.Double))
                return (writer, loc, data) => writer.Number64(loc, (System.Double)data);
            if (type == typeof(System.Decimal))
                return (writer, loc, data) => writer.Decimal128(loc, (System.Decimal)data);
            if (type == typeof(System.Numerics.Complex))
                return (writer, loc, data) => writer.Complex128(loc, (System.Numerics.Complex)data);
            if (type == typeof(System.String))
                return (writer, loc, data) => writer.String(loc, (System.String)data);
            if (type == typeof(Color))
                return (writer, loc, data) => writer.EtoColor(loc, (Color)data);
            if (type == typeof(Point))
                return (writer, loc, data) => writer.EtoPoint(loc, (Point)data);
            if (type == typeof(PointF))
                return (writer, loc, data) => writer.EtoPointF(loc, (PointF)data);
            if (type == typeof(Size))
                return (writer, loc, data) => writer.EtoSize(loc, (Size)data);
            if (type == typeof(SizeF))
                return (writer, loc, data) => writer.EtoSizeF(loc, (SizeF)data);
            if (type == typeof(Rectangle))
                return (writer, loc, data) => writer.EtoRectangle(loc, (Rectangle)data);
            if (type == typeof(RectangleF))
                return (writer, loc, data) => writer.EtoRectangleF(loc, (RectangleF)data);
            if (type == typeof(Rhino.Geometry.Point2d))
                return (writer, loc, data) => writer.Point2d(loc, (Rhino.Geometry.Point2d)data);
            if (type == typeof(Rhino.Geometry.Point3d))
                return (writer, loc, data) => writer.Point3d(loc, (Rhino.Geometry.Point3d)data);
            if (type == typeof(Rhino.Geometry.Vector2d))
                return (writer, loc, data) => writer.Vector2d(loc, (Rhino.Geometry.Vector2d)data);
            if (type == typeof(Rhino.Geometry.Vector3d))
                return (writer, loc, data) => writer.Vector3d(loc, (Rhino.Geometry.Vector3d)data);
            if (type == typeof(Rhino.Geometry.Interval))
                return (writer, loc, data) => writer.Interval(loc, (Rhino.Geometry.Interval)data);
            if (type == typeof(Rhino.Geometry.Plane))
                return (writer, loc, data) => writer.Plane(loc, (Rhino.Geometry.Plane)data);
            if (type == typeof(Rhino.Geometry.Line))
                return (writer, loc, data) => writer.Line(loc, (Rhino.Geometry.Line)data);
            if (type == typeof(Rhino.Geometry.Circle))
                return (writer, loc, data) => writer.Circle(loc, (Rhino.Geometry.Circle)data);
            if (type == typeof(Rhino.Geometry.Arc))
                return (writer, loc, data) => writer.Arc(loc, (Rhino.Geometry.Arc)data);
            if (type == typeof(Rhino.Geometry.Rectangle3d))
                return (writer, loc, data) => writer.Rectangle(loc, (Rhino.Geometry.Rectangle3d)data);
            if (type == typeof(Rhino.Geometry.Polyline))
                return (writer, loc, data) => writer.Polyline(loc, (Rhino.Geometry.Polyline)data);
            if (type == typeof(Rhino.Geometry.BoundingBox))
                return (writer, loc, data) => writer.BoundingBox(loc, (Rhino.Geometry.BoundingBox)data);
            if (type == typeof(Rhino.Geometry.Box))
                return (writer, loc, data) => writer.Box(loc, (Rhino.Geometry.Box)data);
            if (type == typeof(Tube))
                return (writer, loc, data) => writer.Tube(loc, (Tube)data);
            if (type == typeof(Rhino.Geometry.Sphere))
                return (writer, loc, data) => writer.Sphere(loc, (Rhino.Geometry.Sphere)data);
            if (type == typeof(Rhino.Geometry.Transform))
                return (writer, loc, data) => writer.Transform(loc, (Rhino.Geometry.Transform)data);
            if (typeof(Rhino.Runtime.CommonObject).IsAssignableFrom(type))
                return (writer, loc, data) => writer.CommonObject(loc, (Rhino.Runtime.CommonObject)data);
            // IsKindOf is an extension from Grasshopper.Extensions; types that pass it are written
            // through the writer's Storable method.
            if (type.IsKindOf(typeof(IStorable)))
                return (w, l, o) => w.Storable(l, (IStorable)o);
            var assistant = TypeAssistantServer.FindByType(type);
            // The assistant is captured in the closure, so the registry lookup happens once per
            // WriteMethod call rather than per item.
            if (assistant != null && assistant.ZupportsReadWrite)
                return (w, l, o) => assistant.Write(w, l, o);

            return null;
        }

        /// <summary>
        /// Mirror of WriteMethod: the same type checks in the same order must map to the matching
        /// reader calls, or stored data will not round-trip. Returns null for a null or unsupported
        /// type.
        /// </summary>
        static Func<IReader, Name, object> ReadMethod(System.Type type)
        {
            if (type == null)
                return null;
            if (type.IsArray)
            {
                var elemTy = type.GetElementType();
                var action = ReadMethod(elemTy);
                if (action != null)
                {
                    // Reads the child node at loc, creates an array of "length" elements, and
                    // fills only the indices present under Name("ι", i); absent or null-read
                    // elements stay at the element type's default.
                    return (reader, loc) =>
                    {
                        reader = reader.FindReader(loc);
                        var count = reader.Integer32("length");
                        var array = Array.CreateInstance(elemTy, count);
                        for (var i = 0; i < array.Length; ++i)
                        {
                            var name = new Name("ι", i);
                            if (!reader.HasItemOrNode(name))
                                continue;
                            var item = action(reader, name);
                            if (item == null)
                                continue;
                            array.SetValue(item, i);
                        }
                        return array;
                    };
                }
            }

            if (type == typeof(Boolean))
                return (reader, loc) => reader.Boolean(loc);
            if (type == typeof(Byte))
                return (reader, loc) => reader.Integer8(loc);
            if (type == typeof(System.Int32))
                return (reader, loc) => reader.Integer32(loc);
            if (type == typeof(System.Int64))
                return (reader, loc) => reader.Integer64(loc);
            if (type == typeof(System.Numerics.BigInteger))
                return (reader, loc) => reader.IntegerXx(loc);
            if (type == typeof(System.DateTime))
                return (reader, loc) => reader.DateTime(loc);
            if (type == typeof(System.TimeSpan))
                return (reader, loc) => reader.TimeSpan(loc);
            if (type == typeof(System.Guid))
                return (reader, loc) => reader.Guid128(loc);
            if (type == typeof(System.Single))
                return (reader, loc) => reader.Number32(loc);
            if (type == typeof(System.Double))
                return (reader, loc) => reader.Number64(loc);
            if (type == typeof(System.Decimal))
                return (reader, loc) => reader.Decimal128(loc);
            if (type == typeof(System.Numerics.Complex))
                return (reader, loc) => reader.Complex128(loc);
            if (type == typeof(System.String))
                return (reader, loc) => reader.String(loc);
            if (type == typeof(Color))
                return (reader, loc) => reader.EtoColor(loc);
            if (type == typeof(Point))
                return (reader, loc) => reader.EtoPoint(loc);
            if (type == typeof(PointF))
                return (reader, loc) => reader.EtoPointF(loc);
            if (type == typeof(Size))
                return (reader, loc) => reader.EtoSize(loc);
            if (type == typeof(SizeF))
                return (reader, loc) => reader.EtoSizeF(loc);
            if (type == typeof(Rectangle))
                return (reader, loc) => reader.EtoRectangle(loc);
            if (type == typeof(RectangleF))
                return (reader, loc) => reader.EtoRectangleF(loc);
            if (type == typeof(Rhino.Geometry.Point2d))
                return (reader, loc) => reader.Point2d(loc);
            if (type == typeof(Rhino.Geometry.Point3d))
                return (reader, loc) => reader.Point3d(loc);
            if (type == typeof(Rhino.Geometry.Vector2d))
                return (reader, loc) => reader.Vector2d(loc);
            if (type == typeof(Rhino.Geometry.Vector3d))
                return (reader, loc) => reader.Vector3d(loc);
            if (type == typeof(Rhino.Geometry.Interval))
                return (reader, loc) => reader.Interval(loc);
            if (type == typeof(Rhino.Geometry.Plane))
                return (reader, loc) => reader.Plane(loc);
            if (type == typeof(Rhino.Geometry.Line))
                return (reader, loc) => reader.Line(loc);
            if (type == typeof(Rhino.Geometry.Circle))
                return (reader, loc) => reader.Circle(loc);
            if (type == typeof(Rhino.Geometry.Arc))
                return (reader, loc) => reader.Arc(loc);
            if (type == typeof(Rhino.Geometry.Rectangle3d))
                return (reader, loc) => reader.Rectangle(loc);
            if (type == typeof(Rhino.Geometry.Polyline))
                return (reader, loc) => reader.Polyline(loc);
            if (type == typeof(Rhino.Geometry.BoundingBox))
                return (reader, loc) => reader.BoundingBox(loc);
            if (type == typeof(Rhino.Geometry.Box))
                return (reader, loc) => reader.Box(loc);
            if (type == typeof(Tube))
                return (reader, loc) => reader.Tube(loc);
            if (type == typeof(Rhino.Geometry.Sphere))
                return (reader, loc) => reader.Sphere(loc);
            if (type == typeof(Rhino.Geometry.Transform))
                return (reader, loc) => reader.Transform(loc);
            if (typeof(Rhino.Runtime.CommonObject).IsAssignableFrom(type))
                return (reader, loc) => reader.CommonObject(loc);
            if (type.IsKindOf(typeof(IStorable)))
                return (reader, loc) => reader.Storable(loc);
            var assistant = TypeAssistantServer.FindByType(type);
            if (assistant != null && assistant.ZupportsReadWrite)
                return (reader, loc) =>
                {
                    assistant.Read(reader, loc, out object temp);
                    return temp;
                };

            return null;
        }

        /// <summary>
        /// Writes one pear into the current node. An empty pear writes only "ν" as true. Otherwise
        /// the type goes under "τ", the item under "ι" and non-empty metadata under "μ". Returns
        /// false without writing anything when the pear's type has no writer.
        /// </summary>
        public static bool WritePear(IWriter writer, IPear pear)
        {
            if (pear.IsEmpty)
            {
                writer.Boolean("ν", true);
                return true;
            }
            else
            {
                var action = WriteMethod(pear.Type);
                if (action == null) return false;
                writer.Type("τ", pear.Type);
                action(writer, "ι", pear.Item);
                if (!pear.Meta.IsNullOrEmpty())
                    writer.Storable("μ", pear.Meta);
                return true;
            }
        }

        /// <summary>
        /// Reads what WritePear wrote. "ν" set to true gives the empty pear. A stored type with no
        /// read method gives null, which callers must tell apart from an empty pear. Otherwise the
        /// pear's type is inferred again from the read item's runtime type.
        /// </summary>
        public static IPear ReadPear(IReader reader)
        {
            if (reader.HasItem("ν") && reader.Boolean("ν"))
                return Garden.IPearEmpty(); // Null

            var action = ReadMethod(reader.Type("τ"));
            if (action == null)
                return null;
            var item = action(reader, "ι");
            var meta = reader.Storable<MetaData>("μ");
            return Garden.IPear(item, meta);
        }

        /// <summary>
        /// Typed read: uses the stored type's reader, or T's own reader if that fails. Returns
        /// default(Pear&lt;T&gt;) when nothing can read the item or when the read object is not a
        /// T.
        /// </summary>
        public static Pear<T> ReadPear<T>(IReader reader)
        {
            if (reader.HasItem("ν") && reader.Boolean("ν"))
                return Garden.PearEmpty<T>(); // Null

            var action = ReadMethod(reader.Type("τ")) ?? ReadMethod(typeof(T));
            if (action == null)
                return default;
            var item = action(reader, "ι");
            var meta = reader.Storable<MetaData>("μ");
            if (item is T t)
                return Garden.Pear<T>(t, meta);
            return default;
        }
        #region Twigs

        /// <summary>
        /// Reflects WriteTwig over the twig's first generic argument. A result that is not an (int,
        /// int) tuple gives (0, int.MaxValue) as the failure count.
        /// </summary>
        public static (int, int) WriteITwig(IWriter writer, ITwig twig)
        {
            var temp = twig.GetType().GenericTypeArguments[0];
            var action = GetMethod("WriteTwig", temp).Invoke(null, new object[] { writer, twig });
            if (action is ValueTuple<int, int> counts)
                return counts;
            return (0, int.MaxValue);
        }

        /// <summary>
        /// Writes the items of a typed twig.
        /// </summary>
        /// <typeparam name="T">A supported type to be read and written.</typeparam>
        /// <param name="writer">The writer to write to.</param>
        /// <param name="twig">The twig to be written.</param>
        /// <returns>A pair of numbers representing the number of items written and the number of items that could not be written.</returns>
        public static (int, int) WriteTwig<T>(IWriter writer, Twig<T> twig)
        {
            // A null twig is written as an empty twig of T: only "τ" and no leaf count.
            if (twig == null)
                twig = Garden.TwigEmpty<T>();

            var items = 0;
            var unknowns = 0;

            writer.Type("τ", typeof(T));
            if (twig.LeafCount > 0)
            {
                writer.Integer32("λκ", twig.LeafCount);

                // Optimisation to keep serialised files small.
                if (twig.NullCount > 0)
                    writer.Integer32("νκ", twig.NullCount);

                // A twig made only of nulls writes its counts but no items, since the reader
                // rebuilds it from the counts alone.
                if (twig.ItemCount > 0)
                {
                    var action = WriteMethod(typeof(T));

                    for (int i = 0; i < twig.LeafCount; ++i)
                    {
                        if (twig.NullAt(i))
                            continue;

                        var actionʹ = action;
                        var pear = twig[i];
                        // A pear whose runtime type differs from T, such as a derived instance in
                        // a twig typed to a base class, stores its own type and is written with
                        // that type's writer.
                        if (pear.Type != typeof(T))
                        {
                            writer.Type(new Name("τ", i), pear.Type);
                            actionʹ = null;
                        }

                        if (actionʹ == null)
                            actionʹ = WriteMethod(pear.Type);

                        if (actionʹ == null)
                        {
                            // Items with no writer are counted as unknowns and left out, so they
                            // read back as empty pears.
                            unknowns++;
                        }
                        else
                        {
                            actionʹ(writer, new Name("ι", i), pear.Item);
                            if (!pear.Meta.IsNullOrEmpty())
                                writer.Storable(new Name("μ", i), pear.Meta);
                            items++;
                        }
                    }
                }
            }

            return (items, unknowns);
        }

        /// <summary>
        /// Reads the twig's "τ" type and reflects into ReadTwig of that type; the stored type must
        /// resolve for the reflection to work.
        /// </summary>
        public static ITwig ReadITwig(IReader reader)
        {
            var ty = reader.Type("τ");
            return GetMethod("ReadTwig", ty).Invoke(null, new object[] { reader }) as ITwig;
        }

        /// <summary>
        /// The method to call when you want to read the items of a typed twig.
        /// </summary>
        /// <typeparam name="T">The runtime type of item to read.</typeparam>
        /// <param name="reader">The reader to read from.</param>
        /// <returns>A new twig instance of the desired type.</returns>
        public static Twig<T> ReadTwig<T>(IReader reader)
        {
            if (!reader.HasItem("λκ"))
                return Garden.TwigEmpty<T>();
            var leaveCount = reader.Integer32("λκ");
            var nullCount = 0;
            if (reader.HasItem("νκ"))
                nullCount = reader.Integer32("νκ");
            if (nullCount == leaveCount)
                return Garden.TwigNulls<T>(leaveCount);

            var action = ReadMethod(typeof(T));
            var pears = new Pear<T>[leaveCount];
            for (var i = 0; i < pears.Length; ++i)
            {
                var name = new Name("ι", i);
                // An index with no stored item was null or unwritable when saved, and becomes an
                // empty pear.
                if (!reader.HasItemOrNode(name))
                {
                    pears[i] = Garden.PearEmpty<T>();
                    continue;
                }

                var actionʹ = action;
                var ty = typeof(T);
                if (reader.HasItem(new Name("τ", i)))
                {
                    ty = reader.Type(new Name("τ", i));
                    // If the per-item type does not resolve directly, the read is tried again
                    // against the exported types of every loaded plugin.
                    if (ty == null)
                    {
                        var types = new List<Type>();
                        foreach (var plugin in Framework.PluginServer.State.LoadedPlugins)
                            types.AddRange(plugin.ExportedTypes);
                        reader.Type(new Name("τ", i), types, out ty);
                    }
                    actionʹ = null;
                }

                if (actionʹ == null)
                    actionʹ = ReadMethod(ty) ?? action;

                if (actionʹ == null)
                {
                    pears[i] = Garden.PearEmpty<T>();
                    continue;
                }

                var item = actionʹ(reader, name);
                // Items that cannot be read, or read as null, become empty pears instead of
                // failing the whole twig.
                if (item == null)
                {
                    pears[i] = Garden.PearEmpty<T>();
                    continue;
                }

                var meta = reader.Storable<MetaData>(new Name("μ", i));

                pears[i] = new Pear<T>((T)item, meta);
            }

            // TwigFromPears picks the compact twig variant for the pears that were read.
            return Garden.TwigFromPears(pears);
        }

        #endregion

        #region Trees

        /// <summary>
        /// Simple client facing method to write trees working on ITree types.
        /// The preferred way to write a tree is to use the generic WriteTree method as
        /// you can guarantee the conversion will be type safe. This method may be useful
        /// if you're writing algorithms that work on ITree types directly and can't guarantee
        /// access to the underlying type.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <param name="tree">The data tree.</param>
        /// <returns>A pair of numbers representing the number of items written and the number of items that could not be written. If the tree could not be written then `(0, int.MaxValue)`.</returns>
        public static (int, int) WriteITree(IWriter writer, ITree tree)
        {
            if (tree is Tree raw)
                return WriteNonGenericTree(writer, raw);

            var ty = tree.GetType().GenericTypeArguments[0];
            var action = GetMethod("WriteTree", ty).Invoke(null, new object[] { writer, tree });
            if (action is ValueTuple<int, int> counts)
                return counts;
            return (0, int.MaxValue);
        }

        /// <summary>
        /// Writes a generic tree instance to file, preceded by its item type.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <param name="tree">The data tree.</param>
        /// <returns>A pair of numbers representing the number of items written and the number of items that could not be written.</returns>
        public static (int, int) WriteTree<T>(IWriter writer, Tree<T> tree)
        {
            // Storing T at "τ" before the paths is what lets ReadITree rebuild a Tree<T>.
            writer.Type("τ", typeof(T));
            return WriteNonGenericTree(writer, tree);
        }

        /// <summary>
        /// Writes the paths as a storable under "π", then each twig into its own child node
        /// Name("β", i) through WriteITwig, which stores each twig's own type. Item and unknown
        /// counts are summed over all branches.
        /// </summary>
        private static (int, int) WriteNonGenericTree(IWriter writer, ITree tree)
        {
            writer.Storable("π", tree.Paths);
            var itemCount = 0;
            var unknowns = 0;
            for (var i = 0; i < tree.PathCount; ++i)
            {
                var (item, unknown) = WriteITwig(writer.CreateWriter(new Name("β", i)), tree.Twigs[i]);
                itemCount += item;
                unknowns += unknown;
            }
            return (itemCount, unknowns);
        }

        /// <summary>
        /// Generic tree reading. Returned value may be null if there was an error. Must be
        /// declared upon a type, as generic trees do not read additional information as does
        /// the ambigious ITree format.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <typeparam name="T">The runtime type to assume.</typeparam>
        public static Tree<T> ReadTree<T>(IReader reader)
        {
            var paths = reader.Storable<Paths>("π");
            if (paths == null)
                return null;
            if (paths.Length == 0)
                return Garden.TreeEmpty<T>();
            var twigs = new Twig<T>[paths.Length];

            for (var i = 0; i < paths.Length; ++i)
            {
                twigs[i] = ReadTwig<T>(reader.FindReader(new Name("β", i)));
                if (twigs[i] == null)
                    twigs[i] = Garden.TwigEmpty<T>();
            }

            return Garden.TreeFromTwigs(paths, twigs);
        }

        /// <summary>
        /// Multi-purpose and ambiguous tree reading. This method should always be favoured
        /// over the generic&lt;T&gt; typed method as it reads both typed and untyped trees.
        /// If the stored item type is unknown, an error is logged and the empty tree is returned.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <returns>The complete tree read.</returns>
        public static ITree ReadITree(IReader reader)
        {
            if (reader.HasItem("τ"))
            {
                var ty = reader.Type("τ");
                if (ty == null)
                {
                    // The unresolved "τ" entry is read as a string so the log message can name the
                    // type that could not be found.
                    var name = reader.String("τ");
                    var message = $"Unknown type can not be deserialised: " + name;
                    Logger.Add(Diagnostics.Level.Error, message);
                    return Garden.ITreeEmpty();
                }
                return GetMethod("ReadTree", ty).Invoke(null, new object[] { reader }) as ITree;
            }
            else
            {
                return ReadNonGenericTree(reader);
            }
        }

        /// <summary>
        /// Reads paths from "π" and each branch through ReadITwig, so every twig gets its own
        /// stored type. The twigs go straight into a non-generic Tree without the common-type
        /// reduction that ITreeFromITwigs performs.
        /// </summary>
        private static ITree ReadNonGenericTree(IReader reader)
        {
            var paths = reader.Storable<Paths>("π");
            if (paths.Length == 0)
                return Garden.ITreeEmpty();
            var twigs = new ITwig[paths.Length];

            for (var i = 0; i < paths.Length; ++i)
            {
                twigs[i] = ReadITwig(reader.FindReader(new Name("β", i)));
                if (twigs[i] == null)
                    twigs[i] = Garden.ITwigEmpty();
            }

            return new Tree(paths, twigs);
        }

        #endregion
        #endregion
    }
}
