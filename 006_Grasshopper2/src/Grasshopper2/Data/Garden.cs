/*
 * Builds, merges, converts, compares and serialises the nested data structure used throughout: a
 * tree pairs sorted paths with twigs, a twig is an ordered run of leaves, and each leaf holds a
 * pear (an item with optional meta data) or is null. Public entry points funnel into a few
 * internal builders, above all TwigUnsafeInternal, which picks a twig variant from the null and
 * meta-data pattern, and ITreeFromITwigs or TreeFromTwigs, which check that paths and twigs pair
 * one to one. Untyped inputs reach the generic methods through reflection via GetMethod, closed
 * over a common item type found by TypeOverlap. Serialisation writes a type key, leaf and null
 * counts and either one bulk array or per-item entries, and reading mirrors those same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Expressions;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parallel;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Runtime;
using BigInteger = System.Numerics.BigInteger;
using Complex = System.Numerics.Complex;
using EtoColor = Eto.Drawing.Color;
using Point = Eto.Drawing.Point;
using PointF = Eto.Drawing.PointF;
using Size = Eto.Drawing.Size;
using SizeF = Eto.Drawing.SizeF;
using Rectangle = Eto.Drawing.Rectangle;
using RectangleF = Eto.Drawing.RectangleF;

namespace Grasshopper2.Data;

/// <summary>
/// All members are static and the only fields are constants and readonly values, so the class keeps
/// no mutable state of its own between calls.
/// </summary>
public static class Garden
{
    /// <summary>
    /// One display glyph per level of the structure: tree, twig, pear, leaf and meta data.
    /// </summary>
    public const string TreeSymbol = "🌳";
    public const string TwigSymbol = "🌿";
    public const string PearSymbol = "🍐";
    public const string LeafSymbol = "🍃";
    public const string MetaSymbol = "💬";

    /// <summary>
    /// Untyped accessor for the empty tree; most of the empty-result branches below return this
    /// value.
    /// </summary>
    public static ITree ITreeEmpty() => Tree.Empty;

    public static Tree<T> TreeEmpty<T>() => Tree<T>.Empty;

    /// <summary>
    /// Wraps a flat untyped sequence as a one-twig tree at the zero path. TypeOverlap picks the
    /// narrowest type the items share; when none is found the result is a twig of nulls whose
    /// length counts every element, so the leaf count still matches the input. Otherwise ToT copies
    /// the items into a typed array and TreeFromListInternal is invoked through reflection with
    /// that element type.
    /// </summary>
    public static ITree ITreeFromList(IEnumerable items, IEnumerable<MetaData>? metas = null, IEnumerable<bool>? nulls = null)
    {
        Type commonType = TypeOverlap.DetermineOverlap(items);
        if (commonType is null)
        {
            //Junk typed enumerable of mostly Nulls
            int count = 0;
            // Every element is counted, null or not, because no type could be settled on; metas
            // and nulls are not consulted in this branch.
            foreach (object unset in items)
                count++;

            return new Tree(Paths.Zero, new ITwig[] { new Twig<object>.TwigAllNulls(count) });
        }

        //Make one that is typed correctly
        object typedItems = GetMethod("ToT", commonType).Invoke(null, new object[] { items })!;
        // GetMethod closes TreeFromListInternal over commonType, so the T[] produced by ToT
        // matches its IEnumerable<T> parameter.
        return GetMethod("TreeFromListInternal", commonType).Invoke(null, new object[] { Path.Zero, typedItems, metas, nulls }) as ITree;
    }

    /// <summary>
    /// Extension entry point that places the list at the zero path; metas and nulls, when given,
    /// must match the item count, which TreeFromArraysInternal checks.
    /// </summary>
    public static Tree<T> TreeFromList<T>(this IEnumerable<T> items, IEnumerable<MetaData>? metas = null, IEnumerable<bool>? nulls = null)
        => TreeFromListInternal(Path.Zero, items, metas, nulls);

    public static Tree<T> TreeFromList<T>(Path path, IEnumerable<T> items, IEnumerable<MetaData>? metas = null, IEnumerable<bool>? nulls = null)
        => TreeFromListInternal(path, items, metas, nulls);

    /// <summary>
    /// Wraps each of the three sequences in a one-element jagged array so the single-list case
    /// reuses the multi-twig path of TreeFromArrays; a null path falls back to the zero path.
    /// </summary>
    private static Tree<T> TreeFromListInternal<T>(Path path, IEnumerable<T> items, IEnumerable<MetaData>? metas, IEnumerable<bool>? nulls)
    => TreeFromArrays(
        new Paths(path ?? Path.Zero),
        items is null ? null : new T[][] { items.ToArray() },
        metas is null ? null : new MetaData[][] { metas.ToArray() },
        nulls is null ? null : new bool[][] { nulls.ToArray() });

    #region ---- Convert IEnumerable<IPear> to ITree or Tree ----

    /// <inheritdoc cref="ITreeFromIPears(Path?, IEnumerable{IPear})"/>
    public static ITree ITreeFromIPears(IEnumerable<IPear> pears)
        => ITreeFromIPears(Path.Zero, pears);

    /// <remarks>
    /// Even pears only with null values produce a tree with one <see cref="ITwig"/> containing those nulls.
    /// To create an empty <see cref="Tree"/> you can use <see cref="Tree.Empty"/> directly.
    /// </remarks>
    public static ITree ITreeFromIPears(Path? path, IEnumerable<IPear> pears)
    {
        // Null or empty input still yields a tree with one path holding an empty twig rather than
        // Tree.Empty, so the result always has exactly one path.
        if (pears is null || !pears.Any()) return new Tree(new Paths(path ?? Path.Zero), new ITwig[] { ITwigEmpty() });
        else return new Tree(new Paths(path ?? Path.Zero), new ITwig[] { ITwigFromPears(pears) });
    }

    /// <inheritdoc cref="TreeFromPears{T}(Path?, IEnumerable{Pear{T}})"/>
    public static Tree<T> TreeFromPears<T>(IEnumerable<Pear<T>?> pears) => TreeFromPearsInternal<T>(Path.Zero, pears);

    /// <summary>
    /// Typed counterpart placing the pears at the given path, or at the zero path when none is
    /// given.
    /// </summary>
    public static Tree<T> TreeFromPears<T>(Path? path, IEnumerable<Pear<T>?> pears) => TreeFromPearsInternal<T>(path, pears);

    private static Tree<T> TreeFromPearsInternal<T>(Path? path, IEnumerable<Pear<T>?> pears)
    {
        // As in the untyped version, empty input gives one path with an empty twig, not a pathless
        // tree.
        if (pears is null || !pears.Any()) return new Tree<T>.TreeOneTwig(path ?? Path.Zero, Twig<T>.Empty);
        // TwigFromPears picks the compact twig variant from the pattern of nulls and meta data in
        // the pears.
        Twig<T> twig = TwigFromPears(pears);
        return new Tree<T>.TreeOneTwig(path ?? Path.Zero, twig);
    }
    #endregion

    #region ---- Convert IEnumerable<Leaf<T>> into Tree of Twigs ----

    /// <summary>
    /// Groups leaves by path into twigs. Each leaf carries a site (path plus item index) and the
    /// item index decides where its pear lands, so gaps become null leaves and a later leaf at the
    /// same site replaces an earlier one. Paths are kept sorted as they are found, so the tree's
    /// paths come out ascending whatever the input order.
    /// </summary>
    public static Tree<T> TreeFromLeaves<T>(IEnumerable<Leaf<T?>?> leaves)
    {
        // Null or empty input gives the empty tree with no paths.
        if (IsEmpty(leaves)) return TreeEmpty<T>();

        //Validate and store the twigs in an easier to manipulate format
        List<Path> distinctPaths = new List<Path>();
        // containerPears runs parallel to distinctPaths: entry k holds the pear slots for path k,
        // and every insertion into one list happens at the same index in the other.
        List<List<Pear<T?>?>> containerPears = new List<List<Pear<T?>?>>();

        //This is more dense and inefficient with memory than the other approach, but... I remember this.
        foreach (Leaf<T?>? leaf in leaves)
        {
            // Null leaves are skipped outright and add no slot to any twig.
            if (leaf is null) continue;
            // BinarySearch on the sorted list returns the index when the path is present, or the
            // bitwise complement of the insertion point when not. Example: searching {1} in
            // [{0},{2}] returns ~1 = -2, so ~indexOfPath = 1 places {1} between the two. The
            // default comparer of Path sets the order.
            int indexOfPath = distinctPaths!.BinarySearch(leaf.Site.Path);
            if (indexOfPath < 0)
            {
                //Never seen before
                List<Pear<T?>?> piles = new List<Pear<T?>?>();
                InsertSiteIntoList(leaf.Pear, leaf.Site.Item, piles);
                // Both lists are inserted at the same position, keeping them aligned and sorted.
                distinctPaths.Insert(~indexOfPath, leaf.Site.Path);
                containerPears.Insert(~indexOfPath, piles);
            }
            else
            {
                //Seen before
                List<Pear<T?>?> piles = containerPears[indexOfPath];
                InsertSiteIntoList(leaf.Pear, leaf.Site.Item, piles);
            }
        }

        // Reached when every leaf was null, since only non-null leaves add paths.
        if (distinctPaths.Count == 0) return TreeEmpty<T>();

        //Convert
        Twig<T>[] twigs = new Twig<T>[containerPears.Count];
        // Each slot list becomes one twig; slots never filled are null pears and become null
        // leaves.
        for (int i = 0; i < twigs.Length; i++) twigs[i] = TwigFromPears(containerPears[i].ToArray());

        //Make tree
        return TreeFromTwigs(new Paths(distinctPaths.ToArray()), twigs);
    }

    /// <summary>
    /// Grows the list with nulls until index is valid, then stores the pear there. Example: an
    /// empty list and index 3 gives four entries, nulls at 0 to 2 and the pear at 3. A second pear
    /// at the same index overwrites the first; a negative index throws from the list indexer.
    /// </summary>
    private static void InsertSiteIntoList<T>(Pear<T?>? pear, int index, List<Pear<T?>?> list)
    {
        while (list.Count <= index) list.Add(null);
        list[index] = pear;
    }

    /// <summary>
    /// Untyped twin of TreeFromLeaves with the same sorted grouping, but each twig is built by
    /// ITwigFromPears, which finds a common item type per twig, and the tree by ITreeFromITwigs,
    /// which may then narrow all twigs to one shared type.
    /// </summary>
    public static ITree ITreeFromILeaves(IEnumerable<ILeaf?>? leaves)
    {
        if (IsEmpty(leaves)) return Tree.Empty;

        //Validate and store the twigs in an easier to manipulate format
        List<Path> distinctPaths = new List<Path>();
        List<List<IPear?>?> containerPears = new List<List<IPear?>?>();

        //This is more dense and inefficient with memory than the other approach, but... I remember this.
        foreach (ILeaf? leaf in leaves)
        {
            if (leaf is null) continue;
            int indexOfPath = distinctPaths!.BinarySearch(leaf.Site.Path);
            if (indexOfPath < 0)
            {
                //Never seen before
                List<IPear?>? piles = new List<IPear?>();
                InsertSiteIntoList(leaf.Pear, leaf.Site.Item, piles);
                distinctPaths.Insert(~indexOfPath, leaf.Site.Path);
                containerPears.Insert(~indexOfPath, piles);
            }
            else
            {
                //Seen before
                List<IPear?> piles = containerPears[indexOfPath]!;
                InsertSiteIntoList(leaf.Pear, leaf.Site.Item, piles);
            }
        }

        if (distinctPaths.Count == 0) return Tree.Empty;

        //Convert
        ITwig[] twigs = new ITwig[containerPears.Count];
        // Twigs are typed independently here; unifying their item types is left to
        // ITreeFromITwigs.
        for (int i = 0; i < twigs.Length; i++) twigs[i] = ITwigFromPears(containerPears[i]!.ToArray());

        //Make tree
        return ITreeFromITwigs(new Paths(distinctPaths.ToArray()), twigs);
    }

    /// <summary>
    /// Same padding and overwrite rule as the generic overload, for untyped pears.
    /// </summary>
    private static void InsertSiteIntoList(IPear? pear, int index, List<IPear?> list)
    {
        while (list.Count <= index) list.Add(null);
        list[index] = pear;
    }
    #endregion

    #region ---- Convert IEnumerable<ITwig> (or Twig<T>) to ITree or Tree ----

    /// <inheritdoc cref="ITreeFromITwigs(Paths?, IEnumerable{ITwig})"/>
    public static ITree ITreeFromITwigs(IEnumerable<ITwig> twigs) => (twigs is null || !twigs.Any()) ? Tree.Empty : ITreeFromITwigs(null, twigs);
    
    /// <summary>
    /// Create a non-generic tree from twigs and paths. If no paths are provided, consecutive paths from the zero root are assumed. 
    /// Otherwise, each twig is assigned to the corresponding path in the same order. The number of twigs and the number of paths must match.
    /// </summary>
    public static ITree ITreeFromITwigs(Paths? paths, IEnumerable<ITwig>? twigs)
    {
        // With no twigs, only a missing or empty path list is consistent; paths without twigs
        // break the one-to-one pairing and throw.
        if (twigs is null || !twigs.Any())
        {
            return (paths is null || paths.Count == 0) ? Tree.Empty : throw new TreeBijectionException();
        }

        // Materialised once so the count check and the indexing below work on a single
        // enumeration.
        ITwig[] twigarray = twigs.ToArray();
        // Without paths, one consecutive path per twig is generated from the zero root.
        paths ??= Paths.CreateConsecutive(twigarray.Length, Path.Zero, 0);
        // Paths and twigs pair by position, so their counts must be equal.
        if (paths.Count != twigarray.Length) throw new TreeBijectionException();

        //Try to collapse into a single twig or small number of twigs
        if (paths.Count == 1)
        {
            // A lone twig becomes a TreeOneTwig closed by reflection over the twig's own item
            // type, so no type reduction is needed.
            ITwig onetwig = twigarray[0];
            // A null twig is swapped for an empty one and the method re-enters with the same
            // single path.
            if (onetwig is null) return ITreeFromITwigs(paths, new ITwig[] { ITwigEmpty() });
            else return typeof(Tree<>.TreeOneTwig).MakeGenericType(TwigTType(onetwig)).GetConstructors()[0].Invoke(new object[] { paths[0], onetwig }) as ITree;
        }

        // ReduceTwigs looks for one item type shared by every twig that has items and returns a
        // Twig<T> array recast to it. Null means no useful common type, so the mixed twigs go into
        // a non-generic Tree; a zero-length array gives the empty tree; otherwise a
        // TreeManyTwigs<T> is built by reflection from the typed array.
        Array? reduced = ReduceTwigs(twigs, out Type commonT);
        if (reduced is null) return new Tree(paths, twigarray);
        else if (reduced.Length == 0) return ITreeEmpty();
        else return typeof(Tree<>.TreeManyTwigs).MakeGenericType(commonT).GetConstructors()[0].Invoke(new object[] { paths, reduced }) as ITree;
    }

    /// <inheritdoc cref="TreeFromTwigs{T}(Paths, IEnumerable{Twig{T}})"/>
    public static Tree<T> TreeFromTwigs<T>(this IEnumerable<Twig<T>> twigs)
    {
        // Null or empty input gives the empty tree; otherwise the internal method generates
        // consecutive paths.
        if (twigs is null || !twigs.Any()) return Tree<T>.Empty;
        else return TreeFromTwigsInternal(null, twigs);
    }

    /// <summary>
    /// <para>This is an alternative version of <see cref="ITreeFromITwigs(Paths, IEnumerable{ITwig})"/> for fully-typed trees</para>
    /// Create a typed tree from twigs and paths. If no paths are provided, consecutive paths from the zero root are assumed. 
    /// Otherwise, each twig is assigned to the corresponding path in the same order. The number of twigs and the number of paths must match.</summary>
    public static Tree<T> TreeFromTwigs<T>(Paths paths, IEnumerable<Twig<T>> twigs) => TreeFromTwigsInternal(paths, twigs);

    /// <summary>
    /// Typed version: every twig already shares T, so no type reduction is needed and the method
    /// only checks the pairing and chooses between the one-twig and many-twig forms.
    /// </summary>
    private static Tree<T> TreeFromTwigsInternal<T>(Paths? paths, IEnumerable<Twig<T>> twigs)
    {
        if (twigs is null || !twigs.Any())
        {
            // With no twigs, a null or empty path list gives the empty tree and any paths throw,
            // as in the untyped version.
            return (paths is null || paths.Count == 0) ? Tree<T>.Empty : throw new TreeBijectionException();
        }

        Twig<T>[] twigarray = twigs.ToArray();
        // Missing paths become consecutive ones from the zero root, one per twig.
        paths ??= Paths.CreateConsecutive(twigarray.Length, Path.Zero, 0);
        if (paths.Count != twigarray.Length) throw new TreeBijectionException();

        //Try to collapse into a single twig
        return (paths.Count == 1) ? new Tree<T>.TreeOneTwig(paths[0], twigarray[0]) : new Tree<T>.TreeManyTwigs(paths, twigarray);
    }
    #endregion

    #region ---- Convert Array of arrays of items (T[][]) to Tree ----

    /// <summary>
    /// Convenience overload with consecutive paths generated from the zero root.
    /// </summary>
    public static Tree<T> TreeFromArrays<T>(T[][] items, MetaData[][]? metas = null, bool[][]? nulls = null) => TreeFromArrays(null, items, metas, nulls);

    /// <inheritdoc cref="TreeFromArraysInternal{T}(Paths?, T[][], MetaData[][]?, bool[][]?)"/>
    public static Tree<T> TreeFromArrays<T>(Paths? paths, T[][] items, MetaData[][]? metas = null, bool[][]? nulls = null) => TreeFromArraysInternal(paths, items, metas, nulls);

    /// <summary>
    /// Builds one twig per sub-array. The outer arrays must all have the same length as paths, and
    /// each metas or nulls sub-array, where present, must match its item sub-array in length.
    /// </summary>
    private static Tree<T> TreeFromArraysInternal<T>(Paths? paths, T[][] items, MetaData[][]? metas = null, bool[][]? nulls = null)
    {
        // Null flags matter only for struct items, whose slots cannot hold null; for every other
        // flavour a null item already marks the null, so the flags are dropped.
        if (Types.TypeUtility.DetermineFlavour<T>() != TypeFlavour.Struct) nulls = null;

        // One consecutive path per sub-array when no paths are given.
        paths ??= Paths.CreateConsecutive(items.Length, Path.Zero, 0);
        if (paths.Count != items.Length) throw new TreeBijectionException();
        // The first check requires items to be non-null and the three outer arrays to agree in
        // length; the second also compares each inner array against the items sub-array at the
        // same index. Example: items {[a,b],[c]} with metas {[m,n],[o,p]} fails the inner check
        // because 1 differs from 2.
        ValidateBijectionʹ(1, items, metas, nulls); //Only the first array may not be null
        ValidateBijectionʺ(1, items, metas, nulls); //Only the first array may not be null
        // Checked only after validation, so a zero-length items array paired with non-empty metas
        // or nulls still throws.
        if (paths.Count == 0) return Tree<T>.Empty;

        //Make twigs. As paths are of equal length as twigs, this should work just fine.
        Twig<T>[] twigs = new Twig<T>[paths.Count];
        // Paths and sub-arrays share one index, so twig b lands at path b.
        for (int b = 0; b < paths.Count; b++)
            twigs[b] = TwigFromArraysInternal<T>(
                items[b],
                metas is null ? null : metas[b],
                nulls is null ? null : nulls[b]);

        //Make tree
        return (paths.Count == 1) ? new Tree<T>.TreeOneTwig(paths[0], twigs[0]) : new Tree<T>.TreeManyTwigs(paths, twigs);
    }

    /// <summary>
    /// <para>This is an alternative version of <see cref="TreeFromArrays{T}(T[][], MetaData[][]?, bool[][]?)"/> for non-generic arrays.</para>
    /// Create a non-generic tree from an array of arrays of items. Each sub-array is used to create a twig at a consecutive path from the zero root.
    /// </summary>
    public static ITree ITreeFromArrays(Array items, MetaData[][]? metas = null, bool[][]? nulls = null)
        => ITreeFromArrays(Paths.CreateConsecutive(items.Length, Path.Zero, 0), items, metas, nulls);

    /// <inheritdoc cref="ITreeFromArrays(Array, MetaData[][]?, bool[][]?)"/>
    public static ITree ITreeFromArrays(Paths paths, Array items, MetaData[][]? metas = null, bool[][]? nulls = null)
    {
        // items must have one entry per path; metas and nulls are held to the same count only when
        // given.
        if (paths.Count != items.Length) throw new TreeBijectionException();
        if (metas is not null && metas.Length != paths.Count) throw new TreeBijectionException();
        if (nulls is not null && nulls.Length != paths.Count) throw new TreeBijectionException();

        // Twigs are typed one by one, so sub-arrays may hold different item types; ITreeFromITwigs
        // then tries to unify them.
        ITwig[] twigs = new ITwig[paths.Count];
        for (int b = 0; b < twigs.Length; b++)
        {
            // Each element of items must itself be an array; anything else throws.
            if (items.GetValue(b) is Array itemlist)
                twigs[b] = ITwigFromList(itemlist,
                    metas is null ? null : metas[b],
                    nulls is null ? null : nulls[b]);
            else throw new ArgumentException("The 'items' array must contain arrays.");
        }

        // ITreeFromITwigs repeats the count check and may narrow all twigs to one common type.
        return ITreeFromITwigs(paths, twigs);
    }
    #endregion

    #region ---- Convert directly to Tree ----

    /// <summary>
    /// Builds a tree from paths that may be unsorted or repeated. Null twigs become empty twigs,
    /// twigs at a repeated path are concatenated onto its first occurrence, and the result is
    /// sorted by path. Missing paths are replaced by consecutive ones from the zero root; a null
    /// path throws.
    /// </summary>
    public static Tree<T> TreeFromUnchecked<T>(IEnumerable<Path>? paths, IEnumerable<Twig<T>>? twigs)
    {
        bool hasPaths = paths is not null && paths.Any();
        bool hasTwigs = twigs is not null && twigs.Any();
        if (!hasPaths && !hasTwigs) return Tree<T>.Empty; //This is valid: "no paths... no twigs"

        // Paths without any twigs cannot be paired and throw.
        if (!hasTwigs) throw new TreeBijectionException();

        Twig<T>[] twigarray = twigs.ToArray();
        Path[]? patharray = null;
        if (hasPaths) patharray = paths.ToArray();
        else patharray = Paths.CreateConsecutive(twigarray.Length, Path.Zero, 0).ToArray();

        // Counts must agree before the per-index checks that follow.
        if (patharray.Length != twigarray.Length) throw new TreeBijectionException();
        for (int i = 0; i < patharray.Length; i++)
        {
            if (patharray[i] is null) throw new ArgumentException("Path collection may not contain null paths.");
            // Null twigs are replaced so the concatenation below never sees null.
            if (twigarray[i] is null) twigarray[i] = TwigEmpty<T>();
        }

        //Quick and dirty interrogation
        for (int i = patharray.Length - 1; i > 0; i--)
        {
            // Scanning i from the end downward and j from i - 1 downward folds each repeat into
            // its nearest earlier twin, and removing index i never shifts the indices still to be
            // visited, which are all smaller. Example: the same path at 0, 2 and 4: i = 4 joins
            // into 2, then i = 2 (now holding 2 and 4) joins into 0, so the final twig keeps the
            // order 0, 2, 4.
            for (int j = i - 1; j >= 0; j--)
            {
                if (patharray[j] == patharray[i])
                {
                    twigarray[j] = twigarray[j].AddRange(twigarray[i]);
                    // Both arrays drop index i together and are reassigned, so paths and twigs
                    // stay aligned.
                    patharray = patharray.RemoveAt(i);
                    twigarray = twigarray.RemoveAt(i);
                    break;
                }
            }
        }

        // Array.Sort with a keys array reorders twigarray in step with patharray, so each twig
        // stays with its path.
        Array.Sort(patharray, twigarray);
        return TreeFromTwigs(new Paths(patharray), twigarray);
    }
    #endregion

    #region ---- Convert items into Twigs ----

    /// <summary>
    /// Typed accessor for the empty twig of T.
    /// </summary>
    public static Twig<T> TwigEmpty<T>() => Twig<T>.Empty;
    /// <summary>
    /// The untyped empty twig is an empty Twig&lt;object&gt;.
    /// </summary>
    public static ITwig ITwigEmpty() => Twig<object>.Empty;

    /// <summary>
    /// Zero gives the empty twig and a positive count a twig in which every leaf is null; a
    /// negative count throws.
    /// </summary>
    public static Twig<T> TwigNulls<T>(int count)
    {
        if (count < 0) throw new ArgumentException("count may not be negative.");
        else if (count == 0) return TwigEmpty<T>();
        else return new Twig<T>.TwigAllNulls(count);
    }

    /// <summary>
    /// Reflection bridge closing TwigNulls over a runtime type; ReduceTwigs uses it to retype
    /// item-less twigs.
    /// </summary>
    public static ITwig ITwigNulls(Type type, int count) => GetMethod("TwigNulls", type).Invoke(null, new object[] { count }) as ITwig;

    /// <summary>
    /// Builds a one-leaf twig from a runtime value. Null gives one null leaf of type object; a pear
    /// is forwarded with its first generic argument as T, so its meta data is kept; any other value
    /// is wrapped in a new pear typed by its runtime type.
    /// </summary>
    public static ITwig ITwigFromOneValue(object? item)
    {
        if (item is null) return new Twig<object>.TwigAllNulls(1);
        else if (item is IPear pear) return GetMethod("TwigFromOnePearInternal", pear.GetType().GenericTypeArguments[0]).Invoke(null, new object[] { pear }) as ITwig;
        else return GetMethod("TwigFromOneItemInternal", item.GetType()).Invoke(null, new object[] { item }) as ITwig;
    }

    public static Twig<T> TwigFromOneValue<T>(T? item) => TwigFromOneItemInternal(item);

    public static Twig<T> TwigFromOneValue<T>(Pear<T?>? pear) => TwigFromOnePearInternal(pear);

    /// <summary>
    /// Pear.Create wraps the bare item with no meta data before it becomes a single-value twig.
    /// </summary>
    private static Twig<T> TwigFromOneItemInternal<T>(T? item) => TwigFromOnePearInternal(Grasshopper2.Data.Pear<T>.Create(item));

    private static Twig<T> TwigFromOnePearInternal<T>(Pear<T?>? pear) => new Twig<T>.TwigSingleValue(pear);

    /// <summary>
    /// Types an untyped sequence by its common type and hands it to TwigFromArraysInternal. When no
    /// common type exists, only null elements are counted, metas and nulls must match that count,
    /// and the result is a twig of that many nulls.
    /// </summary>
    public static ITwig ITwigFromList(IEnumerable items, IEnumerable<MetaData>? metas = null, IEnumerable<bool>? nulls = null)
    {
        if (IsEmpty(items)) return ITwigEmpty();

        // Taken as arrays up front so their lengths can be checked against the item count.
        MetaData[]? metaarray = metas is not null ? metas.ToArray() : null;
        bool[]? nullarray = nulls is not null ? nulls.ToArray() : null;

        //Determine type
        Type commonType = TypeOverlap.DetermineOverlap(items);
        if (commonType is null)
        {
            int count = 0;
            foreach (object? unset in items)
                if (unset is null)
                    count++;

            //This might be redundant, actually Type can be null in many ways...
            if (metaarray is not null && metaarray.Length != count) throw new TreeBijectionException();
            if (nullarray is not null && nullarray.Length != count) throw new TreeBijectionException();

            // An object-typed twig of nulls, since no item type was found.
            return new Twig<object>.TwigAllNulls(count);
        }

        //Create typed output
        object? typedItems = GetMethod("ToT", commonType).Invoke(null, new object[] { items });
        // ToT gives a T[] in which elements not of that type become default, then
        // TwigFromArraysInternal validates lengths and builds the twig.
        return GetMethod("TwigFromArraysInternal", commonType).Invoke(null, new object[] { typedItems, metaarray, nullarray }) as ITwig;
    }

    /// <summary>
    /// Copies a sequence into a T[] of the same length. Elements that are not T, nulls included,
    /// are stored as default so every position is kept. The buffer starts at 64 and doubles when
    /// full, then is trimmed to the exact count. Example: 70 items fill 64 slots, grow to 128, and
    /// end trimmed to 70.
    /// </summary>
    private static T[]? ToT<T>(IEnumerable collection)
    {
        int count = 0;
        int capacity = 64; // Start with a small capacity
        T[] array = new T[capacity];

        foreach (object item in collection)
        {
            if (item is T t) array[count++] = t;

            // By setting to default and counting we get a version that structurally aligns with other data.
            else array[count++] = default;

            // The check runs right after each store, so the write index is always in range for the
            // next element.
            if (count == capacity)
            {
                capacity *= 2; // Double the capacity
                Array.Resize(ref array, capacity); // Resize the array
            }
        }

        // An empty sequence ends as a zero-length array.
        Array.Resize(ref array, count); // Trim the array to the actual count of items
        return array;
    }

    /// <inheritdoc cref="TwigFromOneValue{T}(T?)"/>
    public static Twig<T> TwigFromValues<T>(params T?[] items)
    {
        // Zero and one items take the dedicated empty and single-value forms; more go through the
        // list path.
        if (items.Length == 0) return TwigEmpty<T>();
        if (items.Length == 1) return TwigFromOneValue(items[0]);
        return TwigFromList<T>(items);
    }

    /// <summary>
    /// Extension that materialises items and the optional sequences into arrays for
    /// TwigFromArraysInternal.
    /// </summary>
    public static Twig<T> TwigFromList<T>(this IEnumerable<T?> items, IEnumerable<MetaData>? metas = null, IEnumerable<bool>? nulls = null)
    => TwigFromArraysInternal(items.ToArray(), metas is not null ? metas.ToArray() : null, nulls is not null ? nulls.ToArray() : null);

    /// <remarks>
    /// If a struct array has null values, nulls must be specified. Nullable structs are not currently handled.
    /// </remarks>
    private static Twig<T> TwigFromArraysInternal<T>(T?[] items, MetaData[]? metas = null, bool[]? nulls = null)
    {
        // Items must be non-null, and any metas or nulls given must match its length.
        ValidateBijectionʹ(1, items, metas, nulls); //Only the items array may not be null.
        // A meta array with no entries set counts as no meta array, which lets the variants
        // without meta data be chosen.
        if (ArrayEx.IsNullOrOnlyHasNulls(metas)) metas = null;
        // Null flags only matter for struct items, so they are dropped for every other flavour.
        if (Twig<T?>.StaticFlavour != TypeFlavour.Struct) nulls = null;
        return TwigUnsafeInternal(items, metas, nulls);
    }
    #endregion

    #region ---- Create twigs from collections of pears ----

    /// <summary>
    /// An array of pears can contain objects of any type.
    /// </summary>
    public static ITwig ITwigFromPears(this IEnumerable<IPear?> pears)
    {
        // Scans the pears once, counting them and widening a TypeOverlap with each non-null pear's
        // type. The scan stops early once the overlap has widened to object, since no later pear
        // can narrow it again; the count is only used when every pear is null.
        int count = 0;
        TypeOverlap? commonType = null;
        foreach (IPear? pear in pears)
        {
            count++;
            if (pear is not null)
            {
                if (commonType is null) commonType = new TypeOverlap(pear.Type);
                else if (commonType.Include(pear.Type) is Overlap.Modified && commonType.CommonType == typeof(object)) break;
            }
        }

        // No non-null pear was seen, so the twig is count nulls of type object.
        if (commonType is null) return new Twig<object>.TwigAllNulls(count);

        //Create typed output
        object? typedPears = typeof(Garden).GetMethod("ToPearOfT", _flags).MakeGenericMethod(commonType.CommonType!).Invoke(null, new object[] { pears });
        // ToPearOfT rewraps each pear as a pear of the common type and TwigFromPearsInternal
        // builds the twig; both are reached by reflection because that type is only known at run
        // time.
        return typeof(Garden).GetMethod("TwigFromPearsInternal", _flags).MakeGenericMethod(commonType.CommonType!).Invoke(null, new object[] { typedPears }) as ITwig;
    }

    /// <summary>
    /// Lazily casts each item to T, keeping its meta data and passing nulls through. The cast
    /// throws if an item is not a T, so the caller must supply a type every item is assignable to.
    /// </summary>
    private static IEnumerable<Pear<T?>?> ToPearOfT<T>(IEnumerable<IPear?> pears)
    {
        foreach (IPear? pear in pears)
        {
            if (pear is null) yield return null;
            else yield return Grasshopper2.Data.Pear<T?>.Create((T?)pear.Item, pear.Meta);
        }
    }

    /// <summary>
    /// Extension entry point for typed pears; null pears become null leaves.
    /// </summary>
    public static Twig<T?> TwigFromPears<T>(this IEnumerable<Pear<T?>?> pears) => TwigFromPearsInternal(pears);

    /// <summary>Create a twig from items with optional meta-data.</summary>
    /// <remarks>
    /// A null pear is flagged in the nulls array.
    /// </remarks>
    private static Twig<T?> TwigFromPearsInternal<T>(IEnumerable<Pear<T?>?> pears)
    {
        // Zero and one pears take the empty and single-value forms directly; a single null pear is
        // handed to TwigSingleValue as it is.
        Pear<T?>?[] pears1D = pears.ToArrayUnsafe();

        if (pears1D.Length == 0) return new Twig<T>.TwigEmpty();

        if (pears1D.Length == 1) return new Twig<T>.TwigSingleValue(pears1D[0]);

        // If no pear is non-null the twig is all nulls and none of the arrays below are allocated.
        bool hasValues = false;
        for (int i = 0; i < pears1D.Length; i++)
            if (pears1D[i] is not null)
            {
                hasValues = true;
                break;
            }
        if (!hasValues) return new Twig<T>.TwigAllNulls(pears1D.Length);

        // values, metas and nulls run in parallel; metas and nulls are created only on first need,
        // so a twig with no meta data and no null pears passes null for both. Example: pears [p0,
        // null, p2 with meta] give nulls [f, t, f] and metas [null, null, m].
        T?[] values = new T?[pears1D.Length];
        MetaData[]? metas = null;
        bool[]? nulls = null;
        for (int i = 0; i < pears1D.Length; i++)
        {
            Pear<T?>? pear = pears1D[i];
            if (pear is null)
            {
                if (nulls is null) nulls = new bool[pears1D.Length];
                nulls[i] = true;
            }
            else
            {
                values[i] = pear.Item;
                // Only pears that actually carry meta data cause the meta array to be made.
                if (Grasshopper2.Data.Pear.HasMeta(pear))
                {
                    if (metas is null) metas = new MetaData[pears1D.Length];
                    metas[i] = pear.Meta;
                }
            }
        }

        // TwigUnsafeInternal decides the variant; for non-struct T it discards the flags and
        // counts null items instead, which agrees here because a null pear leaves values[i] at
        // default.
        return TwigUnsafeInternal(values, metas, nulls);
    }
    #endregion

    #region ---- internal array constructors ----

    /// <summary>
    /// <para>Create a Twig from correlated arrays of items, meta-data and nulls. There is no validation of inputs.</para>
    /// <para><b>The purpose of the Garden and TwigFromArraysInternal</b> overloads is to offer high performance creation of twigs, resulting in relatively 'low-level' use cases.</para>
    /// </summary>
    /// <param name="items">An array of correlated values.</param>
    /// <param name="metas">An array of correlated meta-data that may be null, or contain nulls or be empty.</param>
    /// <param name="nulls">If valid, an array of correlated booleans, overriding any null values in the items array.</param>
    internal static Twig<T> TwigUnsafeInternal<T>(T?[] items, MetaData[]? metas, bool[]? nulls)
    {
        // Lengths 0 and 1 short-circuit before any counting: a single item becomes one null leaf
        // when it is null or flagged, otherwise a single value with its meta data if any.
        if (items.Length == 0) return Twig<T>.Empty;
        if (items.Length == 1)
        {
            if (items[0] is null || (nulls is not null && nulls[0])) return new Twig<T>.TwigAllNulls(1);
            else return new Twig<T>.TwigSingleValue(Grasshopper2.Data.Pear<T>.Create(items[0]!, metas is not null ? metas[0] : null));
        }

        // For structs the null flags are the only source of nulls and are counted; for other
        // flavours the flags are discarded and null items are counted instead. Example: a
        // reference-type array [a, null, c] gives nullcount 1.
        TypeFlavour flavour = Twig<T>.StaticFlavour;
        int nullcount = 0;
        if (flavour == TypeFlavour.Struct)
        {
            if (nulls is not null)
                for (int i = 0; i < nulls.Length; i++)
                    if (nulls[i])
                        nullcount++;
        }
        else
        {
            nulls = null;
            for (int i = 0; i < items.Length; i++)
                if (items[i] is null)
                    nullcount++;
        }

        // The variant follows from nullcount and metas: all nulls, no nulls with or without meta
        // data, or a mix in which structs keep the flag array and other types keep only the count.
        if (nullcount == items.Length) return new Twig<T?>.TwigAllNulls(items.Length);
        else if (nullcount == 0)
        {
            if (metas is null) return new Twig<T>.TwigNoNulls(items);
            else return new Twig<T>.TwigNoNullsWithMeta(items, metas);
        }
        else if (flavour == TypeFlavour.Struct)
        {
            // nulls is non-null here, since with struct flavour a nonzero count can only come from
            // the flag array.
            if (metas is null) return new Twig<T>.TwigValueTypes(items, nulls!, nullcount);
            else return new Twig<T>.TwigValueTypesWithMeta(items, metas, nulls!, nullcount);
        }
        else
        {
            // Reference items mark their own nulls, so only the count is passed along.
            if (metas is null) return new Twig<T>.TwigNullableTypes(items, nullcount);
            else return new Twig<T>.TwigNullableTypesWithMeta(items, metas, nullcount);
        }
    }
    #endregion

    #region ---- Constructing Pears ----
    /// <summary>
    /// Untyped pear factory: a null value gives no pear, otherwise PearInternal is closed over the
    /// value's runtime type by reflection.
    /// </summary>
    public static IPear? IPear(object? value, MetaData? meta = null)
    {
        if (value is null) return null;
        return GetMethod("PearInternal", value.GetType()).Invoke(null, new object[] { value, meta }) as IPear;
    }

    /// <summary>
    /// Typed factory; a null value gives a null pear rather than a pear holding null.
    /// </summary>
    public static Pear<T?>? Pear<T>(T? value, MetaData? meta = null) => PearInternal(value, meta);

    /// <summary>
    /// A null value produces no pear, so a null item and a missing pear mean the same thing here.
    /// </summary>
    private static Pear<T?>? PearInternal<T>(T? value, MetaData? meta)
    {
        if (value is null) return null;
        return Grasshopper2.Data.Pear<T>.Create(value, meta);
    }
    #endregion

    #region ---- TryConvert ----

    /// <inheritdoc cref="TryCast(Array, out T[])"/>
    public static bool TryCast<T>(Array? source, out T?[]? target)
    {
        // Tries to view an untyped array as T[]. Null and empty arrays always succeed; an array
        // that already is T[] is handed back as it is.
        if (source is null)
        {
            target = null;
            return true;
        }

        if (source.Length == 0)
        {
            target = Array.Empty<T>();
            return true;
        }

        if (source is T?[] casted)
        {
            target = casted;
            return true;
        }

        target = null;
        // Only one-dimensional arrays are converted element by element; others fail with a null
        // target.
        if (source.Rank != 1) return false;

        // A null element fails the cast for struct T, whose slots cannot hold it, and becomes
        // default for other flavours; any non-null element that is not a T fails the whole cast,
        // leaving target null.
        TypeFlavour fl = TypeUtility.DetermineFlavour<T>();
        casted = new T[source.Length];
        for (int i = 0; i < source.Length; i++)
        {
            object? o = source.GetValue(i);
            if (o is null)
            {
                if (fl == TypeFlavour.Struct) return false;
                else casted[i] = default!;
            }
            else if (o is T t) casted[i] = t;
            else return false;
        }

        // Reached only when every element was converted.
        target = casted;
        return true;
    }

    /// <inheritdoc cref="TwigFromList{T}(IEnumerable{T}, IEnumerable{MetaData}?, IEnumerable{bool}?)"/>
    public static bool TryCast<T>(ITwig? source, out Twig<T?>? target)
    {
        // A null source succeeds with a null target.
        if (source is null)
        {
            target = null;
            return true;
        }

        // A twig whose leaves are all null converts to a T-typed all-null twig of the same length,
        // whatever its item type was.
        if (source.LeafCount == source.NullCount)
        {
            target = new Twig<T>.TwigAllNulls(source.LeafCount);
            return true;
        }

        // A twig already of the target type is passed through unchanged.
        if (source is Twig<T?> casted)
        {
            target = casted;
            return true;
        }

        target = null;
        // Otherwise each pear is rewrapped one by one with its meta data kept; the first item that
        // is not a T aborts with false.
        Pear<T?>?[] newpears = new Pear<T?>[source.LeafCount];
        for (int i = 0; i < newpears.Length; i++)
        {
            IPear? pear = source[i];
            if (pear is null) newpears[i] = null;
            else if (pear.Item is T tt) newpears[i] = Pear<T?>(tt, pear.Meta);
            else return false;
        }

        // TwigFromPears picks the variant from the rewrapped pears.
        target = TwigFromPears(newpears);
        return true;
    }
    #endregion

    #region ---- Comparison ----

    /// <summary>
    /// Two nulls or the same instance are equal; one null is not. Pears with different runtime item
    /// types are never equal. Items are compared by the registered type assistant when one exists,
    /// else by Equals, and meta data counts only when includeMetaData is set.
    /// </summary>
    public static bool PearEquality(IPear? a, IPear? b, bool includeMetaData)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a is null || b is null) return false;
        if (a.Type != b.Type) return false;

        ITypeAssistant? assistant = TypeAssistantServer.FindByType(a.Type);
        if (assistant is not null)
        {
            if (!assistant.Same(a.Item, b.Item)) return false;
        }
        else if (!a.Item.Equals(b.Item)) return false;

        if (!includeMetaData) return true;
        return MetaData.Equals(a.Meta, b.Meta);
    }

    /// <summary>
    /// Orders null first, then pears of different types by their full type names. Same-typed items
    /// are compared by the type assistant when one exists; if that finds them equal, or there is no
    /// assistant, meta data decides when includeMetaData is set, and otherwise the pears compare as
    /// equal. Example: a null against a non-null gives -1.
    /// </summary>
    public static int PearComparison(IPear? a, IPear? b, bool includeMetaData)
    {
        if (ReferenceEquals(a, b)) return 0;
        else if (a is null) return -1;
        else if (b is null) return 1;
        else if (a.Type != b.Type) return a.Type.FullName!.CompareTo(b.Type.FullName);

        ITypeAssistant? assistant = TypeAssistantServer.FindByType(a.Type);
        if (assistant is not null)
        {
            int result = assistant.Sort(a.Item, b.Item);
            if (result != 0) return result;
        }

        if (includeMetaData) return MetaData.Compare(a.Meta, b.Meta);
        return 0;
    }
    #endregion

    #region ---- Merge twigs & trees ----

    /// <summary>
    /// Combines trees path by path: twigs at a path found in several trees are joined in input
    /// order, and paths are kept sorted as they are found. Null trees are skipped and a single tree
    /// comes back as it is.
    /// </summary>
    public static ITree MergeITrees(params ITree[] trees)
    {
        if (trees.IsNullOrEmpty()) return ITreeEmpty();
        if (trees.Length == 1) return trees[0] ?? ITreeEmpty();

        //These lists are for building, they will be centralised. We want all the paths in order with the merged twigs in order.
        var distinctpaths = new List<Path>(trees.Length);
        var mergedtwigs = new List<ITwig>(trees.Length);

        foreach (ITree? tree in trees)
        {
            if (tree is null) continue;
            for (int i = 0; i < tree.PathCount; i++)
            {
                Path pth = tree.Paths[i];
                ITwig twg = tree.Twigs[i];
                // Same sorted insert as in TreeFromLeaves: a hit joins the twig onto what is
                // stored, a miss inserts path and twig at the complement index. Example: trees
                // with paths [{0},{1}] and [{1},{2}] give {0}, {1} holding both twigs joined, and
                // {2}.
                int indexOfPath = distinctpaths.BinarySearch(pth);
                if (indexOfPath >= 0) mergedtwigs[indexOfPath] = Conjoin(mergedtwigs[indexOfPath], twg); // We have this path already. Just concatenate the twigs        
                else // We haven't seen this path before. It needs to be inserted in sequence.
                {
                    distinctpaths.Insert(~indexOfPath, pth);
                    mergedtwigs.Insert(~indexOfPath, twg);
                }
            }
        }

        // Only when every tree was null or had no paths.
        if (distinctpaths.Count == 0) return ITreeEmpty();
        // ITreeFromITwigs may narrow the merged twigs to one common type.
        return ITreeFromITwigs(new Paths(distinctpaths.ToArray()), mergedtwigs);
    }

    /// <summary>
    /// Typed version; twigs at a shared path are joined with ConjoinT, so no type checks are
    /// needed.
    /// </summary>
    public static Tree<T> MergeTrees<T>(params Tree<T>[] trees)
    {
        if (trees.Length == 0) return TreeEmpty<T>();
        if (trees.Length == 1) return trees[0];

        //These lists are for building, they will be centralised. We want all the paths in order with the merged twigs in order.
        var distinctpaths = new List<Path>(trees.Length);
        var mergedtwigs = new List<Twig<T>>(trees.Length);

        foreach (Tree<T>? tree in trees)
        {
            for (int i = 0; i < tree.PathCount; i++)
            {
                Path pth = tree.Paths[i];
                Twig<T> twg = tree.Twigs[i];
                int indexOfPath = distinctpaths.BinarySearch(pth);
                if (indexOfPath >= 0) mergedtwigs[indexOfPath] = ConjoinT(mergedtwigs[indexOfPath], twg); // We have this path already. Just concatenate the twigs        
                else // We haven't seen this path before. It needs to be inserted in sequence.
                {
                    distinctpaths.Insert(~indexOfPath, pth);
                    mergedtwigs.Insert(~indexOfPath, twg);
                }
            }
        }

        if (distinctpaths.Count == 0) return TreeEmpty<T>();
        return TreeFromTwigs(new Paths(distinctpaths.ToArray()), mergedtwigs);
    }

    /// <summary>
    /// Folds the non-null twigs left to right with Conjoin, so leaves stay in argument order; with
    /// no non-null twig the result is the empty twig.
    /// </summary>
    public static ITwig MergeTwigs(params ITwig[] twigs)
    {
        if (twigs.IsNullOrEmpty()) return ITwigEmpty();

        //Work to insert the new twig inside
        ITwig? conjoined = null;
        foreach (ITwig twig in twigs)
        {
            if (twig is null) continue;
            if (conjoined is null) conjoined = twig;
            else conjoined = Conjoin(conjoined, twig);
        }

        return conjoined ?? ITwigEmpty();
    }

    /// <summary>
    /// Concatenates twigs, skipping null and leafless ones. When exactly one twig has leaves it is
    /// returned as it is. When all such twigs share one item type, ConcatT copies them into fresh
    /// arrays in one pass; mixed types fall back to MergeTwigs, which joins them pairwise.
    /// </summary>
    public static ITwig ConcatenateITwigs(IReadOnlyList<ITwig?>? twigs)
    {
        if (twigs == null || twigs.Count == 0)
            return ITwigEmpty();

        ITwig? firstNonNullTwig = null;
        int nonNullTwigCount = 0;
        Type? firstTwigType = null;
        bool allSameType = true;

        // Single pass: identify non-null twigs, check for single non-null twig, and check for type consistency
        for (int i = 0; i < twigs.Count; i++)
        {
            ITwig? twig = twigs[i];
            if (twig == null || twig.LeafCount == 0)
                continue;

            if (nonNullTwigCount == 0)
            {
                firstNonNullTwig = twig;
                // The first twig with leaves sets the reference type for the same-type test.
                firstTwigType = TwigTType(twig);
            }
            else if (allSameType)
            {
                Type twigType = TwigTType(twig);
                if (twigType != firstTwigType)
                {
                    allSameType = false;
                }
            }

            nonNullTwigCount++;
        }

        if (nonNullTwigCount == 0) return ITwigEmpty();
        if (nonNullTwigCount == 1) return firstNonNullTwig!;

        // ConcatT is closed over the shared type by reflection and given the full list, skipping
        // the same entries again.
        if (allSameType && firstTwigType != null)
            return GetMethod("ConcatT", firstTwigType).Invoke(null, new object[] { twigs }) as ITwig;

        // MergeTwigs receives the full list including null and empty twigs; it skips nulls and
        // Conjoin returns the other side when one is empty.
        return MergeTwigs(twigs as ITwig[] ?? twigs.ToArray());
    }

    /// <summary>
    /// Two passes: the first sums leaf counts and notes whether any twig carries meta data or, for
    /// structs, nulls; the second copies each twig's data at a running offset through CopyArraysTo.
    /// Example: twigs of 3 and 2 leaves fill a 5-slot array, the second starting at index 3.
    /// </summary>
    internal static Twig<T> ConcatT<T>(IReadOnlyList<ITwig?>? twigs)
    {
        if (twigs == null || twigs.Count == 0)
            return Twig<T>.Empty;

        // Calculate total size and check if only one non-null twig exists
        int totalSize = 0;
        bool hasMetaData = false;
        bool hasNulls = false;
        TypeFlavour flavour = Twig<T>.StaticFlavour;
        Twig<T>? singleNonNullTwig = null;
        int nonNullTwigCount = 0;

        for (int i = 0; i < twigs.Count; i++)
        {
            // Entries that are not Twig<T> are skipped, as are leafless ones.
            if (twigs[i] is not Twig<T> t  || t.LeafCount == 0) continue;

            totalSize += t.LeafCount;
            if (t.MetaCount > 0) hasMetaData = true;
            // Null flags are gathered only for structs, matching TwigUnsafeInternal, which ignores
            // them for other flavours.
            if (flavour == TypeFlavour.Struct && t.NullCount > 0) hasNulls = true;

            singleNonNullTwig = t;
            nonNullTwigCount++;
        }

        if (nonNullTwigCount == 0) return Twig<T>.Empty;
        if (nonNullTwigCount == 1) return singleNonNullTwig;

        // Prepare arrays and copy data
        T?[] items = new T?[totalSize];
        // Meta and null arrays are allocated only when some twig needs them; null is passed
        // through otherwise.
        MetaData[] metaData = hasMetaData ? new MetaData[totalSize] : null;
        bool[] nulls = hasNulls ? new bool[totalSize] : null;

        int currentIndex = 0;
        for (int i = 0; i < twigs.Count; i++)
        {
            if (twigs[i] is not Twig<T> twig || twig.LeafCount == 0) continue;

            // The offset advances by each twig's leaf count, so the copies never overlap.
            twig.CopyArraysTo(items, metaData, nulls, currentIndex);
            currentIndex += twig.LeafCount;
        }

        return TwigUnsafeInternal(items, metaData, nulls);
    }

    /// <summary>
    /// Joins two untyped twigs. An empty side returns the other one. Twigs with the same generic
    /// argument are joined by the typed ConjoinT; otherwise both are expanded to pear arrays and
    /// rebuilt by ITwigFromPears, which finds a type covering both.
    /// </summary>
    private static ITwig Conjoin(ITwig a, ITwig b)
    {
        if (a.LeafCount == 0) return b;
        if (b.LeafCount == 0) return a;
        // The generic argument is read from the runtime twig type, so a nested variant inside
        // Twig<T> still reports T.
        Type typeA = a.GetType().GenericTypeArguments[0];
        Type typeB = b.GetType().GenericTypeArguments[0];
        if (typeA == typeB) return GetMethod("ConjoinT", typeA).Invoke(null, new object[] { a, b }) as ITwig;
        var pearsA = a.ToPearArray(ToArrayMethod.Always);
        var pearsB = b.ToPearArray(ToArrayMethod.Always);
        return ITwigFromPears(pearsA.Append(pearsB));
    }

    /// <summary>
    /// Typed fold with ConjoinT in argument order.
    /// </summary>
    public static Twig<T> MergeTwigs<T>(params Twig<T>[] twigs)
    {
        if (twigs.IsNullOrEmpty()) return TwigEmpty<T>();

        Twig<T>? conjoined = null;
        foreach (Twig<T> twig in twigs)
        {
            if (conjoined is null) conjoined = twig;
            else if (twig is null) continue;
            else conjoined = ConjoinT(conjoined, twig);
        }

        return conjoined ?? TwigEmpty<T>();
    }

    /// <summary>
    /// Joining is done by AddRange, with a's leaves first and b's after.
    /// </summary>
    private static Twig<T> ConjoinT<T>(Twig<T> a, Twig<T> b) => a.AddRange(b);
    #endregion

    #region ---- Apply to Tree ----

    /// <summary>
    /// Takes two trees containing any kind of data (presumably arithmetic of some kind), and performs a specified operation on each pair of items, finding the pairs
    /// in twig order.
    /// </summary>
    public static ITree PairWiseOp(ITree a, ITree b, Func<object?, object?, object?> process, CancellationToken token = default)
    {
        //Deal with trivial trees early
        if (a.PathCount == 0) return a;
        // An empty tree on either side makes the result that same empty tree.
        if (b.PathCount == 0) return b;

        //Prepare the landing zone
        int howmanypaths = Math.Max(a.PathCount, b.PathCount);
        // Trees of unequal size are matched longest-list style: the output has as many paths as
        // the larger tree and takes its path structure, and the shorter tree's last twig is reused
        // for every extra path.
        Paths paths = PathsFromMostComplexTree(a, b);

        //Process each twig pair in turn
        ITwig[] outputtwigs = new ITwig[howmanypaths];
        // Example: a with 3 twigs and b with 1 pairs a0 with b0, a1 with b0 and a2 with b0,
        // because previndexb is clamped to b.PathCount - 1 = 0.
        for (int twigindex = 0; twigindex < howmanypaths; twigindex++)
        {
            //Tree extension method 3A) Ensure the ancestor twig is the last similar ancestor
            int previndexa = Math.Min(twigindex, a.PathCount - 1);
            int previndexb = Math.Min(twigindex, b.PathCount - 1);
            ITwig taxl = a.Twigs[previndexa];
            ITwig tbxl = b.Twigs[previndexb];

            //Tree extension method 1A) Cross Reference with NULL (in this however it will be covered by 2ii., but should be checked first for performance)
            if (taxl.LeafCount == 0 || tbxl.LeafCount == 0)
            {
                // If either twig has no leaves the output twig is empty, whatever the other one
                // holds.
                outputtwigs[twigindex] = Twig<object>.Empty;
                continue;
            }

            //Ok it lives, create storage for data:
            int howmanyleaves = Math.Max(taxl.LeafCount, tbxl.LeafCount);
            // Leaves follow the same rule within a twig: the output has as many as the longer twig
            // and the shorter one's last leaf repeats. Example: 5 and 2 leaves pair (0,0), (1,1),
            // (2,1), (3,1), (4,1).
            object?[] items = new object?[howmanyleaves];
            // The flags are handed to ITwigFromList, which keeps them only when the common result
            // type is a struct.
            bool[] nulls = new bool[howmanyleaves];
            MetaData[]? metas = null;
            // Meta storage is created only when either input twig carries meta data.
            if (taxl.MetaCount + tbxl.MetaCount > 0) metas = new MetaData[howmanyleaves];

            //Measure out the twigs somewhat, according to their count of 'leaves':
            ParallelBudget.For(0, howmanyleaves, token, (int leafindex) =>
            {
                //Tree extension method 3A) Ensure the ancestor twig is the last similar ancestor
                int previndexa = Math.Min(leafindex, taxl.LeafCount - 1);
                int previndexb = Math.Min(leafindex, tbxl.LeafCount - 1);

                //Cross reference with NULL.
                if (taxl.NullAt(previndexa) || tbxl.NullAt(previndexb))
                {
                    // A null on either side gives a null output leaf without calling process.
                    nulls.SetValue(true, leafindex);
                    return;
                }

                //Loop this through the enumerations:
                items[leafindex] = process(taxl.ItemAt(previndexa), tbxl.ItemAt(previndexb));

                // Merge meta data if present
                MetaData meta1 = taxl.MetaAt(previndexa);
                // Meta data from both sides is combined with MergeBehaviour.Keep when both have
                // some; otherwise whichever side has it is copied. Each call writes only its own
                // leafindex slot of the shared arrays.
                MetaData meta2 = tbxl.MetaAt(previndexb);
                if (!meta1.IsNullOrEmpty())
                {
                    if (!meta2.IsNullOrEmpty()) metas[leafindex] = MetaData.Merge(MergeBehaviour.Keep, meta1, meta2);
                    else metas[leafindex] = meta1;
                }
                else if (!meta2.IsNullOrEmpty()) metas[leafindex] = meta2;
            });

            // 4B) Assemble output from leaves (or add to the output collection).
            outputtwigs[twigindex] = ITwigFromList(items, metas, nulls);
        }

        // ITreeFromITwigs looks for one common type across the result twigs.
        return ITreeFromITwigs(paths, outputtwigs);
    }

    /// <summary>
    /// Typed counterpart with the same longest-list pairing of twigs and leaves, building each
    /// output twig with TwigFromArraysInternal&lt;TOut&gt;.
    /// </summary>
    public static Tree<TOut> PairWiseOp<TA, TB, TOut>(Tree<TA> a, Tree<TB> b, Func<TA, TB, TOut?> process, CancellationToken token = default)
    {
        //Deal with trivial trees early
        if (a.PathCount == 0 || b.PathCount == 0) return TreeEmpty<TOut>();

        //Prepare the landing zone
        int howmanypaths = Math.Max(a.PathCount, b.PathCount);
        Paths paths = PathsFromMostComplexTree(a, b);

        //Process each twig pair in turn
        Twig<TOut>[] outputtwigs = new Twig<TOut>[howmanypaths];
        bool nullable = !TypeUtility.IsNullable<TOut>();
        for (int twigindex = 0; twigindex < howmanypaths; twigindex++)
        {
            //Tree extension method 3A) Ensure the ancestor twig is the last similar ancestor
            int previndexa = Math.Min(twigindex, a.PathCount - 1);
            int previndexb = Math.Min(twigindex, b.PathCount - 1);
            Twig<TA> taxl = a.Twigs[previndexa];
            Twig<TB> tbxl = b.Twigs[previndexb];

            //Tree extension method 1A) Cross Reference with NULL (in this however it will be covered by 2ii., but should be checked first for performance)
            if (taxl.LeafCount == 0 || tbxl.LeafCount == 0)
            {
                outputtwigs[twigindex] = Twig<TOut>.Empty;
                continue;
            }

            //Ok it lives, create storage for data:
            int howmanyleaves = Math.Max(taxl.LeafCount, tbxl.LeafCount);
            TOut?[] items = new TOut[howmanyleaves];
            bool[]? nulls = null;
            MetaData[]? metas = null;
            // Null flags are kept only when the flag computed above is set and an input twig has
            // nulls; otherwise a null pairing leaves its slot at default, which TwigUnsafeInternal
            // counts as null for non-struct TOut.
            if (nullable && taxl.NullCount + tbxl.NullCount > 0) nulls = new bool[howmanyleaves];
            if (taxl.MetaCount + tbxl.MetaCount > 0) metas = new MetaData[howmanyleaves];

            //Measure out the twigs somewhat, according to their count of 'leaves':
            ParallelBudget.For(0, howmanyleaves, token, (int leafindex) =>
            {
                //Twig extension method 3A) Ensure the ancestor twig is the last similar ancestor
                int previndexa = Math.Min(leafindex, taxl.LeafCount - 1);
                int previndexb = Math.Min(leafindex, tbxl.LeafCount - 1);

                //Cross reference with NULL
                if (taxl.NullAt(previndexa) || tbxl.NullAt(previndexb))
                {
                    // nulls may be null here, hence the conditional call.
                    nulls?.SetValue(true, leafindex);
                    return;
                }

                //Process:
                items[leafindex] = process(taxl.ItemAt(previndexa), tbxl.ItemAt(previndexb));


                // Merge meta data if present
                {
                    MetaData meta1 = taxl.MetaAt(previndexa);
                    MetaData meta2 = tbxl.MetaAt(previndexb);
                    if (!meta1.IsNullOrEmpty())
                    {
                        if (!meta2.IsNullOrEmpty()) metas[leafindex] = MetaData.Merge(MergeBehaviour.Keep, meta1, meta2);
                        else metas[leafindex] = meta1;
                    }
                    else if (!meta2.IsNullOrEmpty()) metas[leafindex] = meta2;
                }
            });

            // 4B) Assemble output from leaves (or add to the output collection).
            outputtwigs[twigindex] = TwigFromArraysInternal<TOut>(items, metas, nulls);
        }

        // Paths come from the lead tree chosen above, one per output twig.
        return TreeFromTwigs(paths, outputtwigs);
    }

    /// <summary>
    /// Visits each item individually, without considering items in relation to other items.
    /// </summary>
    public static ITree PearWiseOp(ITree tree, Func<IPear?, IPear?> process, CancellationToken token = default)
    {
        //Loop out an ITreeITwigs
        ITwig[] twigs = new ITwig[tree.PathCount];
        // Runs process once per leaf index; each call fills only its own slot, and the twig is
        // rebuilt by ITwigFromPears, so process may return pears of other types, or null to blank
        // a leaf.
        for (int twigi = 0; twigi < tree.PathCount; twigi++)
        {
            ITwig twig = tree.Twigs[twigi];
            IPear?[] items = new IPear?[twig.LeafCount];
            ParallelBudget.For(0, items.Length, token, (int i) =>
            {
                items[i] = process(twig[i]);
            });
            twigs[twigi] = ITwigFromPears(items);
        }

        // Paths are kept and twig types are unified again by ITreeFromITwigs.
        return ITreeFromITwigs(tree.Paths, twigs);
    }

    /// <summary>
    /// Typed version; results are rebuilt with TwigFromPears, so returning null gives a null leaf.
    /// </summary>
    public static Tree<T> PearWiseOp<T>(Tree<T> tree, Func<Pear<T?>?, Pear<T?>?> process, CancellationToken token = default)
    {
        //Loop out an ITreeITwigs
        Twig<T>[] twigs = new Twig<T>[tree.PathCount];
        for (int twigi = 0; twigi < tree.PathCount; twigi++)
        {
            Twig<T> twig = tree.Twigs[twigi];
            Pear<T?>?[] pears = new Pear<T?>?[twig.LeafCount];
            ParallelBudget.For(0, pears.Length, token, (int i) =>
            {
                pears[i] = process(twig[i]);
            });
            twigs[twigi] = TwigFromPears(pears);
        }

        return TreeFromTwigs(tree.Paths, twigs);
    }
    #endregion

    #region ---- Remove meta-data from a tree employing regex or not ----

    public static ITree RemoveMeta(ITree tree, params MetaName[] names)
    {
        // Strips the named meta-data entries from every twig; a tree with no meta data is returned
        // as it is.
        if (tree.MetaCount == 0) return tree;
        bool modified = false;
        ITwig[]? twigs = null; // Only create new array if needed (allows directly returning the 'given back' objects)

        for (int twigindex = 0; twigindex < tree.PathCount; twigindex++)
        {
            ITwig twig = tree.Twigs[twigindex];
            ITwig result = twig.RemoveMetaData(names);
            // A twig counts as changed when RemoveMetaData returns a different instance; only then
            // is the twig array copied from the tree, once, and the changed slot replaced.
            if (twig != result)
            {
                if (twigs is null)
                {
                    twigs = new ITwig[tree.PathCount];
                    for (int i = 0; i < tree.PathCount; i++) twigs[i] = tree.Twigs[i];
                }

                twigs[twigindex] = result;
                modified = true;
            }
        }

        // If no twig changed, the same tree instance comes back, so an unchanged tree keeps its
        // identity.
        return !modified ? tree : ITreeFromITwigs(tree.Paths, twigs);
    }

    public static Tree<T> RemoveMeta<T>(Tree<T> tree, params MetaName[] names)
    {
        // Typed version working leaf by leaf; an empty name list also returns the tree unchanged.
        if (tree.MetaCount == 0 || names.IsNullOrEmpty()) return tree;
        Twig<T>[]? modifiedtwigs = null; // Only create new array if needed (allows directly returning the 'given back' objects)


        for (int twigindex = 0; twigindex < tree.PathCount; twigindex++)
        {
            //1) A twig has to have meta to be seriously considered.
            Twig<T> staticTwig = tree.Twigs[twigindex];
            // A twig without meta data cannot lose any and keeps its slot.
            if (staticTwig.MetaCount == 0) continue;

            Pear<T?>?[]? newpears = null;
            for (int leafindex = 0; leafindex < staticTwig.LeafCount; leafindex++)
            {
                //1 'isn't null'
                if (staticTwig.NullAt(leafindex)) continue;

                //2 'has meta data'
                MetaData metas = staticTwig.MetaAt(leafindex);
                if (metas.IsNullOrEmpty()) continue;

                //3 'contains a matching name'
                MetaData newmeta = metas.Remove(names);
                // An equal result means nothing was removed, so the leaf is left as it is.
                if (metas == newmeta) continue;

                //4) Produce a new set of pears if we've not already opened a can of worms (pears!)
                newpears ??= staticTwig.ToPearArray(ToArrayMethod.Always);
                // The pear array is made on the first changed leaf; that leaf keeps its item and
                // gets the trimmed meta data.
                newpears[leafindex] = Grasshopper2.Data.Pear.WithMeta(newpears[leafindex], newmeta);
            }

            if (newpears is not null)
            {
                // The twig array is copied from the tree once, on the first changed twig.
                if (modifiedtwigs is null)
                {
                    modifiedtwigs = new Twig<T>[tree.PathCount];
                    for (int i = 0; i < tree.PathCount; i++)
                        modifiedtwigs[i] = tree.Twigs[i];
                }
                modifiedtwigs[twigindex] = TwigFromPears(newpears!);
            }
        }

        // Paths are reused and only changed twigs are replaced; with no change the input tree is
        // returned.
        return modifiedtwigs is null || modifiedtwigs.All(t => t is null) ? tree : TreeFromTwigs(tree.Paths, modifiedtwigs!);
    }
    #endregion

    #region ---- Post-process ghost data pacakges ----

    /// <summary>
    /// Scrubs meta data leaf by leaf before a tree is kept. A leaf whose meta data holds a Rhino Id
    /// for which wipePredicate returns true becomes null; otherwise that Id entry is renamed to
    /// IdOrigin. Any UserText entry is removed. Pear and twig arrays are copied only when a leaf
    /// changes.
    /// </summary>
    internal static ITree PersistentTreeCleanup(ITree tree, Func<Guid, bool> wipePredicate)
    {
        //Avoid needless computing:
        if (tree is null || tree.PathCount == 0 || tree.MetaCount == 0) return tree;

        ITwig[]? newtwigs = null;

        for (int twigi = 0; twigi < tree.PathCount; twigi++)
        {
            ITwig twig = tree.Twigs[twigi];
            if (twig.MetaCount == 0) continue;

            IPear[]? newpearray = null; // This will only be created if it is required and 'null' is an acceptable default value as all items and metadata do NOT need to be clean and fresh simultaneously.
            for (int leafi = 0; leafi < twig.LeafCount; leafi++)
            {
                MetaData meta = twig.MetaAt(leafi);
                if (meta.IsNullOrEmpty()) continue;

                if (meta.TryGet(StandardNames.Rhino.Id, out Guid id)) //If an Id has wandered into the document, don't just remove it, wipe out that object
                {
                    // A wiped leaf skips the UserText step, since its pear is gone.
                    if (wipePredicate(id))
                    {
                        SetPear(leafi, null);
                        continue;
                    }
                    else
                    {
                        //Strategy 1 for Guids
                        meta = meta.Rename(StandardNames.Rhino.Id, StandardNames.Rhino.IdOrigin);
                        // The renamed meta data stays in the local variable, so the UserText step
                        // below builds on it rather than on the stored meta data.
                        SetPear(leafi, Grasshopper2.Data.Pear.WithMeta(twig[leafi], meta));
                    }
                }

                // Runs for leaves with or without an Id entry.
                if (meta.ContainsName(StandardNames.Record.UserText))
                {
                    meta = meta.Remove(StandardNames.Record.UserText);
                    SetPear(leafi, Grasshopper2.Data.Pear.WithMeta(twig[leafi], meta));
                }

                // Local helper shared by both steps: copies the twig's pears on first use, then
                // writes one slot. A later write to the same slot replaces an earlier one, so the
                // UserText step overwrites the pear made by the rename step.
                void SetPear(int index, IPear? p)
                {
                    newpearray ??= twig.ToPearArray(ToArrayMethod.Always);
                    newpearray[index] = p;
                }
            }

            if (newpearray is not null)
            {
                // The tree's twigs are copied once, on the first changed twig.
                newtwigs ??= tree.AllTwigs.ToArray();
                // ITwigFromPears retypes the twig from the cleaned pears.
                newtwigs[twigi] = ITwigFromPears(newpearray);
            }
        }

        return newtwigs is null ? tree : ITreeFromITwigs(tree.Paths, newtwigs);
    }

    /// <summary>
    /// Typed copy of the same cleanup, rebuilding changed twigs with TwigFromPears.
    /// </summary>
    internal static Tree<T> PersistentTreeCleanup<T>(Tree<T> tree, Func<Guid, bool> wipePredicate)
    {
        //Avoid needless computing:
        if (tree is null || tree.PathCount == 0 || tree.MetaCount == 0) return tree;

        Twig<T>[]? newtwigs = null;

        for (int twigi = 0; twigi < tree.PathCount; twigi++)
        {
            Twig<T> twig = tree.Twigs[twigi];

            if (twig.MetaCount == 0) continue;

            Pear<T?>?[]? newpearray = null; // This will only be created if it is required and 'null' is an acceptable default value as all items and metadata do NOT need to be clean and fresh simultaneously.
            for (int leafi = 0; leafi < twig.LeafCount; leafi++)
            {
                MetaData meta = twig.MetaAt(leafi);
                if (meta.IsNullOrEmpty()) continue;

                if (meta.TryGet(StandardNames.Rhino.Id, out Guid id)) //If an Id has wandered into the document, don't just remove it, wipe out that object
                {
                    if (wipePredicate(id))
                    {
                        SetPear(leafi, null);
                        continue;
                    }
                    else
                    {
                        //Strategy 1 for Guids
                        meta = meta.Rename(StandardNames.Rhino.Id, StandardNames.Rhino.IdOrigin);
                        SetPear(leafi, Grasshopper2.Data.Pear.WithMeta(twig[leafi], meta));
                    }
                }

                if (meta.ContainsName(StandardNames.Record.UserText))
                {
                    meta = meta.Remove(StandardNames.Record.UserText);
                    SetPear(leafi, Grasshopper2.Data.Pear.WithMeta(twig[leafi], meta));
                }

                void SetPear(int index, Pear<T?>? p)
                {
                    newpearray ??= twig.ToPearArray(ToArrayMethod.Always);
                    newpearray[index] = p;
                }
            }

            if (newpearray is not null)
            {
                newtwigs ??= tree.AllTwigs.ToArray();
                newtwigs[twigi] = TwigFromPears(newpearray);
            }
        }

        return newtwigs is null ? tree : TreeFromTwigs(tree.Paths, newtwigs);
    }
    #endregion

    #region ---- Tree creation from existing structures ----

    /// <summary>
    /// Creates a copy of the tree in which reference-type items are duplicated wherever a type assistant is able to copy them,
    /// so that several operations can be performed without fear of damaging the original data.
    /// </summary>
    public static ITree TryCreateDeepCopy(ITree tree)
    {
        // Trees with no paths or no items are returned as they are.
        if (tree is null || tree.PathCount == 0 || tree.ItemCount == 0) return tree;

        // newTwigs starts as the input twigs; a twig is replaced only when at least one of its
        // items was copied.
        ITwig[] newTwigs = new ITwig[tree.PathCount];
        for (int i = 0; i < newTwigs.Length; i++)
        {
            ITwig twig = tree.Twigs[i];
            newTwigs[i] = twig;

            if (twig.ItemCount == 0) continue;
            // Struct twigs hold values, so there is no shared reference to copy.
            if (twig.Flavour is TypeFlavour.Struct or TypeFlavour.NullableStruct) continue;

            IPear?[]? pears = null; // Only create if something needs copying
            for (int j = 0; j < twig.LeafCount; j++)
            {
                if (twig.NullAt(j)) continue;

                //Try-clone the Items
                IPear item = twig[j];
                // A twig over a wider type may still hold boxed value items; those are skipped
                // too.
                if (item.Type.IsValueType) continue;

                ITypeAssistant? assistant = TypeAssistantServer.FindByType(item.Type);
                // Only items whose type has a registered type assistant are copied; other
                // reference items stay shared with the input tree.
                if (assistant is not null)
                {
                    IPear newItem = Grasshopper2.Data.Pear.WithItem(item, assistant.Copy(item.Item));
                    pears ??= twig.ToPearArray(ToArrayMethod.Always);
                    pears[j] = newItem;
                }
            }

            if (pears is not null) newTwigs[i] = ITwigFromPears(pears);
        }

        // Built through ITreeFromITwigs, so the copy may be regrouped under a common type.
        var t = ITreeFromITwigs(tree.Paths, newTwigs);

        return t;
    }

    /// <summary>
    /// Applies an expression to each pear in the tree, returning a new tree with the results.
    /// Items for which the evaluation fails become null and the error is reported.
    /// </summary>
    public static ITree ApplyExpression(ITree tree, Expression expression, Resolver resolver, out string[]? errors)
    {
        // errors stays null only for the early returns; after evaluation it is an array, empty
        // when nothing failed.
        errors = null;
        if (tree is null) return null;
        if (tree.PathCount == 0) return tree;
        if (expression is null) return tree;

        ITwig[] twigs = new ITwig[tree.PathCount];
        // A set, so an error message raised by many items is reported once.
        HashSet<string> errs = new HashSet<string>();
        for (int i = 0; i < tree.PathCount; i++)
        {
            // The twig's pears are copied into an array that is then overwritten slot by slot with
            // results.
            IPear?[] pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
            for (int j = 0; j < pears.Length; j++)
            {
                IPear? pear = pears[j];
                // Null leaves stay null and are not evaluated.
                if (pear is null) continue;

                try
                {
                    // Each item gets its own resolver with the item bound to x and the path and
                    // item indices set, so the expression can refer to them.
                    Resolver itemResolver = resolver.Append("x", pear is null ? null : pear.Item);
                    itemResolver.PathIndex = i;
                    itemResolver.ItemIndex = j;
                    object? result = expression.Evaluate(itemResolver);
                    // The result keeps the source pear's meta data; a null result gives a null
                    // leaf.
                    pears[j] = IPear(result, pear.Meta); // Keep meta data
                }
                catch (Exception ex)
                {
                    pears[j] = null; // Throw away data if there is an error.
                    errs.Add("Error in expression: " + ex.Message);
                }
            }

            // Each twig is retyped from the results, so the output type can differ from the input.
            twigs[i] = ITwigFromPears(pears);
        }

        errors = errs.ToArray();
        return ITreeFromITwigs(tree.Paths, twigs);
    }
    #endregion

    #region ---- IoExtensionMethods Functions ----

    /// <summary>
    /// Maps a runtime type to a delegate that writes one value under a name. Arrays are handled
    /// recursively by element type; known primitives, Eto and Rhino structures each map to a
    /// dedicated writer call; then CommonObject subclasses, IStorable types and finally any type
    /// assistant that supports reading and writing. A null result means the type cannot be written.
    /// </summary>
    private static Action<IWriter, Name, object?>? WriteMethod(Type type)
    {
        if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            // If the element type has no writer, the array falls through to the checks below.
            Action<IWriter, Name, object?>? method = WriteMethod(elementType);
            if (method is not null)
            {
                // An array is written into its own child writer: a length entry, then each
                // non-null element under an indexed item name. Null elements are omitted and come
                // back as the element default.
                return (IWriter writer, Name loc, object? obj) =>
                {
                    Array array = (Array)obj!;
                    writer = writer.CreateWriter(loc);
                    writer.Integer32("length", array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        object? item = array.GetValue(i);
                        if (item is not null) method(writer, new Name(ArrayItemName, i), item);
                    }
                };
            }
        }
        if (type == typeof(bool)) return (IWriter writer, Name loc, object? data) => writer.Boolean(loc, (bool)data!);
        if (type == typeof(byte)) return (IWriter writer, Name loc, object? data) => writer.Integer8(loc, (byte)data!);
        if (type == typeof(int)) return (IWriter writer, Name loc, object? data) => writer.Integer32(loc, (int)data!);
        if (type == typeof(long)) return (IWriter writer, Name loc, object? data) => writer.Integer64(loc, (long)data!);
        if (type == typeof(BigInteger)) return (IWriter writer, Name loc, object? data) => writer.IntegerXx(loc, (BigInteger)data!);
        if (type == typeof(DateTime)) return (IWriter writer, Name loc, object? data) => writer.DateTime(loc, (DateTime)data!);
        if (type == typeof(TimeSpan)) return (IWriter writer, Name loc, object? data) => writer.TimeSpan(loc, (TimeSpan)data!);
        if (type == typeof(Guid)) return (IWriter writer, Name loc, object? data) => writer.Guid128(loc, (Guid)data!);
        if (type == typeof(float)) return (IWriter writer, Name loc, object? data) => writer.Number32(loc, (float)data!);
        if (type == typeof(double)) return (IWriter writer, Name loc, object? data) => writer.Number64(loc, (double)data!);
        if (type == typeof(decimal)) return (IWriter writer, Name loc, object? data) => writer.Decimal128(loc, (decimal)data!);
        if (type == typeof(Complex)) return (IWriter writer, Name loc, object? data) => writer.Complex128(loc, (Complex)data!);
        if (type == typeof(string)) return (IWriter writer, Name loc, object? data) => writer.String(loc, (string)data!);
        if (type == typeof(EtoColor)) return (IWriter writer, Name loc, object? data) => writer.EtoColor(loc, (EtoColor)data!);
        if (type == typeof(Point)) return (IWriter writer, Name loc, object? data) => writer.EtoPoint(loc, (Point)data!);
        if (type == typeof(PointF)) return (IWriter writer, Name loc, object? data) => writer.EtoPointF(loc, (PointF)data!);
        if (type == typeof(Size)) return (IWriter writer, Name loc, object? data) => writer.EtoSize(loc, (Size)data!);
        if (type == typeof(SizeF)) return (IWriter writer, Name loc, object? data) => writer.EtoSizeF(loc, (SizeF)data!);
        if (type == typeof(Rectangle)) return (IWriter writer, Name loc, object? data) => writer.EtoRectangle(loc, (Rectangle)data!);
        if (type == typeof(RectangleF)) return (IWriter writer, Name loc, object? data) => writer.EtoRectangleF(loc, (RectangleF)data!);
        if (type == typeof(Point2d)) return (IWriter writer, Name loc, object? data) => writer.Point2d(loc, (Point2d)data!);
        if (type == typeof(Point3d)) return (IWriter writer, Name loc, object? data) => writer.Point3d(loc, (Point3d)data!);
        if (type == typeof(Vector2d)) return (IWriter writer, Name loc, object? data) => writer.Vector2d(loc, (Vector2d)data!);
        if (type == typeof(Vector3d)) return (IWriter writer, Name loc, object? data) => writer.Vector3d(loc, (Vector3d)data!);
        if (type == typeof(Interval)) return (IWriter writer, Name loc, object? data) => writer.Interval(loc, (Interval)data!);
        if (type == typeof(Plane)) return (IWriter writer, Name loc, object? data) => writer.Plane(loc, (Plane)data!);
        if (type == typeof(Line)) return (IWriter writer, Name loc, object? data) => writer.Line(loc, (Line)data!);
        if (type == typeof(Circle)) return (IWriter writer, Name loc, object? data) => writer.Circle(loc, (Circle)data!);
        if (type == typeof(Arc)) return (IWriter writer, Name loc, object? data) => writer.Arc(loc, (Arc)data!);
        if (type == typeof(Rectangle3d)) return (IWriter writer, Name loc, object? data) => writer.Rectangle(loc, (Rectangle3d)data!);
        if (type == typeof(Polyline)) return (IWriter writer, Name loc, object? data) => writer.Polyline(loc, (Polyline)data!);
        if (type == typeof(BoundingBox)) return (IWriter writer, Name loc, object? data) => writer.BoundingBox(loc, (BoundingBox)data!);
        if (type == typeof(Box)) return (IWriter writer, Name loc, object? data) => writer.Box(loc, (Box)data!);
        if (type == typeof(Tube)) return (IWriter writer, Name loc, object? data) => writer.Tube(loc, (Tube)data!);
        if (type == typeof(Sphere)) return (IWriter writer, Name loc, object? data) => writer.Sphere(loc, (Sphere)data!);
        if (type == typeof(Transform)) return (IWriter writer, Name loc, object? data) => writer.Transform(loc, (Transform)data!);
        // Checked after the exact matches, so every subclass of CommonObject uses the general
        // CommonObject writer.
        if (typeof(CommonObject).IsAssignableFrom(type)) return (IWriter writer, Name loc, object? data) => writer.CommonObject(loc, (CommonObject)data!);
        if (type.IsKindOf(typeof(IStorable))) return (IWriter w, Name l, object? o) => w.Storable(l, (IStorable)o!);

        var assistant = TypeAssistantServer.FindByType(type);
        // The assistant found here is captured by the returned delegate.
        if (assistant is not null && assistant.ZupportsReadWrite) return (IWriter w, Name l, object? o) => assistant.Write(w, l, o);

        return null;
    }

    /// <summary>
    /// Mirror of WriteMethod; every case here pairs with the same-named writer call, and the two
    /// must list the same cases for values to round-trip. A null type returns null.
    /// </summary>
    private static Func<IReader, Name, object?>? ReadMethod(Type? type)
    {
        if (type is null) return null;
        if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            Func<IReader, Name, object?>? method = ReadMethod(elementType);
            if (method is not null)
            {
                // Reads the length, creates an array of the element type and fills only elements
                // whose indexed entry exists; absent or null ones stay default.
                return (IReader reader, Name loc) =>
                {
                    reader = reader.FindReader(loc);
                    int length = reader.Integer32("length");
                    Array array = Array.CreateInstance(elementType, length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        var newloc = new Name(ArrayItemName, i);
                        if (reader.HasItemOrNode(newloc))
                        {
                            object? item = method(reader, newloc);
                            if (item is not null) array.SetValue(item, i);
                        }
                    }
                    return array;
                };
            }
        }
        if (type == typeof(bool)) return (IReader reader, Name loc) => reader.Boolean(loc);
        if (type == typeof(byte)) return (IReader reader, Name loc) => reader.Integer8(loc);
        if (type == typeof(int)) return (IReader reader, Name loc) => reader.Integer32(loc);
        if (type == typeof(long)) return (IReader reader, Name loc) => reader.Integer64(loc);
        if (type == typeof(BigInteger)) return (IReader reader, Name loc) => reader.IntegerXx(loc);
        if (type == typeof(DateTime)) return (IReader reader, Name loc) => reader.DateTime(loc);
        if (type == typeof(TimeSpan)) return (IReader reader, Name loc) => reader.TimeSpan(loc);
        if (type == typeof(Guid)) return (IReader reader, Name loc) => reader.Guid128(loc);
        if (type == typeof(float)) return (IReader reader, Name loc) => reader.Number32(loc);
        if (type == typeof(double)) return (IReader reader, Name loc) => reader.Number64(loc);
        if (type == typeof(decimal)) return (IReader reader, Name loc) => reader.Decimal128(loc);
        if (type == typeof(Complex)) return (IReader reader, Name loc) => reader.Complex128(loc);
        if (type == typeof(string)) return (IReader reader, Name loc) => reader.String(loc);
        if (type == typeof(EtoColor)) return (IReader reader, Name loc) => reader.EtoColor(loc);
        if (type == typeof(Point)) return (IReader reader, Name loc) => reader.EtoPoint(loc);
        if (type == typeof(PointF)) return (IReader reader, Name loc) => reader.EtoPointF(loc);
        if (type == typeof(Size)) return (IReader reader, Name loc) => reader.EtoSize(loc);
        if (type == typeof(SizeF)) return (IReader reader, Name loc) => reader.EtoSizeF(loc);
        if (type == typeof(Rectangle)) return (IReader reader, Name loc) => reader.EtoRectangle(loc);
        if (type == typeof(RectangleF)) return (IReader reader, Name loc) => reader.EtoRectangleF(loc);
        if (type == typeof(Point2d)) return (IReader reader, Name loc) => reader.Point2d(loc);
        if (type == typeof(Point3d)) return (IReader reader, Name loc) => reader.Point3d(loc);
        if (type == typeof(Vector2d)) return (IReader reader, Name loc) => reader.Vector2d(loc);
        if (type == typeof(Vector3d)) return (IReader reader, Name loc) => reader.Vector3d(loc);
        if (type == typeof(Interval)) return (IReader reader, Name loc) => reader.Interval(loc);
        if (type == typeof(Plane)) return (IReader reader, Name loc) => reader.Plane(loc);
        if (type == typeof(Line)) return (IReader reader, Name loc) => reader.Line(loc);
        if (type == typeof(Circle)) return (IReader reader, Name loc) => reader.Circle(loc);
        if (type == typeof(Arc)) return (IReader reader, Name loc) => reader.Arc(loc);
        if (type == typeof(Rectangle3d)) return (IReader reader, Name loc) => reader.Rectangle(loc);
        if (type == typeof(Polyline)) return (IReader reader, Name loc) => reader.Polyline(loc);
        if (type == typeof(BoundingBox)) return (IReader reader, Name loc) => reader.BoundingBox(loc);
        if (type == typeof(Box)) return (IReader reader, Name loc) => reader.Box(loc);
        if (type == typeof(Tube)) return (IReader reader, Name loc) => reader.Tube(loc);
        if (type == typeof(Sphere)) return (IReader reader, Name loc) => reader.Sphere(loc);
        if (type == typeof(Transform)) return (IReader reader, Name loc) => reader.Transform(loc);
        if (typeof(CommonObject).IsAssignableFrom(type)) return (IReader reader, Name loc) => reader.CommonObject(loc);
        if (type.IsKindOf(typeof(IStorable))) return (IReader reader, Name loc) => reader.Storable(loc);

        var assistant = TypeAssistantServer.FindByType(type);
        // Read returns its value through an out parameter, so it is wrapped to fit the delegate
        // shape.
        if (assistant is not null && assistant.ZupportsReadWrite) return (IReader reader, Name loc) => { assistant.Read(reader, loc, out object? result); return result; };

        return null;
    }
    #endregion

    #region ---- Serialisation ---

    /// <summary>
    /// Writes a single pear: a null pear is just a true null flag. Otherwise it returns false and
    /// writes nothing when no writer exists for the item type, else it writes the type, the item
    /// and any non-empty meta data.
    /// </summary>
    public static bool WritePear(IWriter writer, IPear? pear)
    {
        if (pear is null)
        {
            writer.Boolean(IsNull, true);
            return true;
        }

        Action<IWriter, Name, object?>? itemWriter = WriteMethod(pear.Type);
        if (itemWriter is null) return false;

        writer.Type(PearTypeName, pear.Type);
        itemWriter(writer, ItemsName, pear.Item);
        if (!pear.Meta.IsNullOrEmpty()) writer.Storable(MetaName, pear.Meta);
        return true;
    }

    /// <summary>
    /// A set null flag means null. The stored type picks the reader; an unresolved type or one
    /// without a reader gives null. IPear rebuilds the pear with the stored meta data.
    /// </summary>
    public static IPear? ReadPear(IReader reader)
    {
        if (reader.HasItem(IsNull) && reader.Boolean(IsNull)) return null;

        var itemReader = ReadMethod(reader.Type(PearTypeName));
        if (itemReader is null) return null;

        var item = itemReader(reader, ItemsName);
        var metaData = reader.Storable<MetaData>(MetaName);
        return IPear(item, metaData);
    }

    /// <summary>
    /// Falls back to the reader for T when the stored type has none; an item that is not a T gives
    /// null.
    /// </summary>
    public static Pear<T?>? ReadPear<T>(IReader reader)
    {
        if (reader.HasItem(IsNull) && reader.Boolean(IsNull)) return null;

        var itemReader = ReadMethod(reader.Type(PearTypeName)) ?? ReadMethod(typeof(T));
        if (itemReader is null) return null;

        var item = itemReader(reader, ItemsName);
        var metaData = reader.Storable<MetaData>(MetaName);
        if (item is T tt) return Pear(tt, metaData);
        return null;
    }

    /// <summary>
    /// Dispatches to WriteTwig&lt;T&gt; with the twig's generic argument; if the reflective call
    /// does not yield the expected tuple, (0, int.MaxValue) signals failure.
    /// </summary>
    public static (int numSimple, int numFail) WriteITwig(IWriter writer, ITwig twig)
    {
        Type gtype = twig.GetType().GenericTypeArguments[0];
        object? result = GetMethod("WriteTwig", gtype).Invoke(null, new object[] { writer, twig });

        if (result is ValueTuple<int, int> tuple) return tuple;
        return (0, int.MaxValue);
    }

    /// <summary>
    /// Writes T, then the leaf count and the null count when nonzero. Types with a bulk encoding
    /// write all items as one array through WriteBulkTwig; others write each non-null leaf under an
    /// indexed item name, plus an indexed type entry when the runtime item type differs from T.
    /// Returns the count written and the count with no writer.
    /// </summary>
    public static (int numSimple, int numFail) WriteTwig<T>(IWriter writer, Twig<T> twig)
    {
        if (twig is null) twig = TwigEmpty<T>();

        int numberSimple = 0;
        int numberToUnknown = 0;
        writer.Type(TypeName, typeof(T));

        // An empty twig writes only its type, which ReadTwig turns back into an empty twig because
        // the leaf count is missing.
        if (twig.LeafCount > 0)
        {
            writer.Integer32(LeafCountName, twig.LeafCount);
            // The null count is omitted when zero; ReadTwig then takes it as 0.
            if (twig.NullCount > 0) writer.Integer32(NullCountName, twig.NullCount);

            // A twig of all nulls stops after the counts; ReadTwig turns equal leaf and null
            // counts into an all-null twig.
            if (twig.ItemCount > 0)
            {
                // The bulk decision depends on T alone, not on the runtime types of the items.
                Action<IWriter, Name, Array>? writeBulkMethod = BulkWriteMethod(typeof(T));

                //Add bulk typed data
                if (writeBulkMethod is not null) return WriteBulkTwig(writer, twig, writeBulkMethod);

                // Fallback to non-typed structural data
                Action<IWriter, Name, object?>? itemWriteMethod = WriteMethod(typeof(T));

                for (int i = 0; i < twig.LeafCount; i++)
                {
                    if (twig.NullAt(i)) continue;
                    Action<IWriter, Name, object?>? writeMethod = itemWriteMethod;
                    Pear<T> staticPear = twig[i];

                    //the type of the item isn't actually the same as the declared type T...
                    if (staticPear.Type != typeof(T))
                    {
                        // An item of a derived type records its own type so it can be read back as
                        // that type; the writer for T is dropped in favour of one for the runtime
                        // type.
                        writer.Type(new Name(TypeItemName, i), staticPear.Type);
                        writeMethod = null;
                    }

                    //The onto typed Method failed
                    if (writeMethod is null) writeMethod = WriteMethod(staticPear.Type);

                    //Write to chunk
                    if (writeMethod is null) numberToUnknown++;
                    else
                    {
                        // Meta data is written only for items that were written, under the same
                        // index; items with no writer are counted and left out, so they read back
                        // as null leaves.
                        writeMethod(writer, new Name(ItemsName, i), (object)staticPear.Item);
                        if (!staticPear.Meta.IsNullOrEmpty()) writer.Storable(new Name(MetaName, i), staticPear.Meta);
                        numberSimple++;
                    }
                }
            }
        }

        return (numberSimple, numberToUnknown);
    }

    /// <summary>
    /// Types with a one-array encoding. Most Rhino structs go through Packed, which flattens each
    /// value into a fixed number of doubles; the stride given here must equal the doubles the pack
    /// function writes, and BulkReadMethod must pass the same stride to the matching unpack. A null
    /// result means per-item writing.
    /// </summary>
    private static Action<IWriter, Name, Array>? BulkWriteMethod(Type type)
    {
        // primitives without nullable
        if (type == typeof(bool)) return (writer, loc, array) => writer.BooleanArray(loc, (bool[])array);
        if (type == typeof(int)) return (writer, loc, array) => writer.Integer32Array(loc, (int[])array);
        if (type == typeof(double)) return (writer, loc, array) => writer.Number64Array(loc, (double[])array);
        if (type == typeof(string)) return (writer, loc, array) => writer.StringArray(loc, (string[])array);
        if (type == typeof(Guid)) return (writer, loc, array) => writer.GuidArray(loc, (Guid[])array);

        // primitives with custom bulk
        if (type == typeof(BigInteger)) return (writer, loc, array) => writer.AddItem(new GrasshopperIO.DataBase.Item(loc, (BigInteger[])array));

        // rhino structures
        if (type == typeof(Point2d)) return (writer, loc, array) => writer.Point2dArray(loc, (Point2d[])array);
        if (type == typeof(Point3d)) return (writer, loc, array) => writer.Point3dArray(loc, (Point3d[])array);
        if (type == typeof(Vector3d)) return (writer, loc, array) => writer.Vector3dArray(loc, (Vector3d[])array);
        // Strides: Interval 2; Line two points, 6; Plane origin and two axes, 9; Circle and Sphere
        // plane plus radius, 10; Arc adds an angle interval, 12; Rectangle3d plane plus two
        // intervals, 13; Box plane plus three intervals, 15; Triangle three points plus a
        // circumcircle, 19.
        if (type == typeof(Interval)) return Packed<Interval>(2, PackInterval);
        if (type == typeof(Line)) return Packed<Line>(6, PackLine);
        if (type == typeof(Plane)) return Packed<Plane>(3 * 3, PackPlane);
        if (type == typeof(Circle)) return Packed<Circle>(3 * 3 + 1, PackCircle);
        if (type == typeof(Arc)) return Packed<Arc>(3 * 3 + 1 + 2, PackArc);
        if (type == typeof(Sphere)) return Packed<Sphere>(3 * 3 + 1, PackSphere);
        if (type == typeof(Rectangle3d)) return Packed<Rectangle3d>(3 * 3 + 2 * 2, PackRectangle);
        if (type == typeof(Box)) return Packed<Box>(3 * 3 + 3 * 2, PackBox);
        if (type == typeof(Triangle)) return Packed<Triangle>(3 * 3 + 3 * 3 + 1, PackTriangle);

        // custom classes
        if (type == typeof(Colour)) return Packed<Colour>(6, PackColour); // four channels, alpha and colour space

        return null;
    }

    /// <summary>
    /// Reader counterpart; each case must mirror BulkWriteMethod's encoding and stride.
    /// </summary>
    private static Func<IReader, Name, Array?>? BulkReadMethod(Type type)
    {
        // primitives without nullable
        if (type == typeof(bool)) return (reader, loc) => reader.BooleanArray(loc);
        if (type == typeof(int)) return (reader, loc) => reader.Integer32Array(loc);
        if (type == typeof(double)) return (reader, loc) => reader.Number64Array(loc);
        if (type == typeof(string)) return (reader, loc) => reader.StringArray(loc);
        if (type == typeof(Guid)) return (reader, loc) => reader.GuidArray(loc);

        // primitives with custom bulk
        if (type == typeof(BigInteger)) return (reader, loc) => reader.FindItem(loc)?.RawData as BigInteger[];

        // rhino structures
        if (type == typeof(Point2d)) return (reader, loc) => reader.Point2dArray(loc);
        if (type == typeof(Point3d)) return (reader, loc) => reader.Point3dArray(loc);
        if (type == typeof(Vector3d)) return (reader, loc) => reader.Vector3dArray(loc);
        if (type == typeof(Interval)) return Unpacked<Interval>(2, UnpackInterval);
        if (type == typeof(Line)) return Unpacked<Line>(6, UnpackLine);
        if (type == typeof(Plane)) return Unpacked<Plane>(3 * 3, UnpackPlane);
        if (type == typeof(Circle)) return Unpacked<Circle>(3 * 3 + 1, UnpackCircle);
        if (type == typeof(Arc)) return Unpacked<Arc>(3 * 3 + 1 + 2, UnpackArc);
        if (type == typeof(Sphere)) return Unpacked<Sphere>(3 * 3 + 1, UnpackSphere);
        if (type == typeof(Rectangle3d)) return Unpacked<Rectangle3d>(3 * 3 + 2 * 2, UnpackRectangle);
        if (type == typeof(Box)) return Unpacked<Box>(3 * 3 + 3 * 2, UnpackBox);
        if (type == typeof(Triangle)) return Unpacked<Triangle>(3 * 3 + 3 * 3 + 1, UnpackTriangle);

        // custom classes
        if (type == typeof(Colour)) return Unpacked<Colour>(6, UnpackColour);

        return null;
    }

    /// <summary>
    /// Returns a writer that packs a T[] into one double array of length count times stride, value
    /// i starting at i times stride. Example: two Lines give 12 doubles, the second line starting
    /// at offset 6.
    /// </summary>
    private static Action<IWriter, Name, Array> Packed<T>(int stride, Action<T, double[], int> pack)
        => (IWriter writer, Name loc, Array array) =>
           {
               T[] struc = (T[])array;
               double[] n = new double[struc.Length * stride];
               for (int i = 0; i < struc.Length; i++)
                   pack(struc[i], n, i * stride);
               writer.Number64Array(loc, n);
           };

    /// <summary>
    /// Reverses Packed; a double array whose length is not a multiple of stride gives null, which
    /// ReadBulkTwig logs and turns into nulls.
    /// </summary>
    private static Func<IReader, Name, Array?> Unpacked<T>(int stride, Func<double[], int, T> unpack)
        => (IReader reader, Name loc) =>
           {
               double[] n = reader.Number64Array(loc);
               if (n.Length % stride != 0) return null;
               T[] struc = new T[n.Length / stride];
               for (int i = 0; i < struc.Length; i++)
                   struc[i] = unpack(n, i * stride);
               return struc;
           };

    #region ---- Pack/Unpack Actions ----
    // methods to pack/unpack structs in bulk serialisation
    private static void PackPoint(Point3d point, double[] n, int i)
    {
        // Point and vector helpers each use three consecutive doubles and are the building blocks
        // of the larger layouts.
        n[i] = point.X;
        n[i + 1] = point.Y;
        n[i + 2] = point.Z;
    }

    private static Point3d UnpackPoint(double[] n, int i)
        => new Point3d(n[i], n[i + 1], n[i + 2]);

    private static void PackVector(Vector3d vector, double[] n, int i)
    {
        n[i] = vector.X;
        n[i + 1] = vector.Y;
        n[i + 2] = vector.Z;
    }

    private static Vector3d UnpackVector(double[] n, int i)
        => new Vector3d(n[i], n[i + 1], n[i + 2]);
    // stride 2

    private static void PackInterval(Interval interval, double[] n, int i)
    {
        // Start and end of the interval at offsets 0 and 1.
        n[i] = interval.T0;
        n[i + 1] = interval.T1;
    }

    private static Interval UnpackInterval(double[] n, int i)
        => new Interval(n[i], n[i + 1]);
    // stride 2 * 3 = 6

    private static void PackLine(Line line, double[] n, int i)
    {
        // Start point at offset 0, end point at offset 3.
        PackPoint(line.From, n, i);
        PackPoint(line.To, n, i + 3);
    }

    private static Line UnpackLine(double[] n, int i)
        => new Line(UnpackPoint(n, i), UnpackPoint(n, i + 3));
    // stride 3 * 3 = 9

    private static void PackPlane(Plane plane, double[] n, int i)
    {
        // Origin at 0, X axis at 3, Y axis at 6; the normal is not stored, so UnpackPlane rebuilds
        // the plane from the origin and the two axes.
        PackPoint(plane.Origin, n, i);
        PackVector(plane.XAxis, n, i + 3);
        PackVector(plane.YAxis, n, i + 6);
    }

    private static Plane UnpackPlane(double[] n, int i)
        => new Plane(
            UnpackPoint(n, i),
            UnpackVector(n, i + 3),
            UnpackVector(n, i + 6));
    // stride 3 * 3 + 1 = 10

    private static void PackCircle(Circle circle, double[] n, int i)
    {
        // Plane in the first 9 slots, radius at offset 9.
        PackPlane(circle.Plane, n, i);
        n[i + 9] = circle.Radius;
    }

    private static Circle UnpackCircle(double[] n, int i)
        => new Circle(UnpackPlane(n, i), n[i + 9]);
    // stride 3 * 3 + 1 + 2 = 12

    private static void PackArc(Arc arc, double[] n, int i)
    {
        // Offsets: plane 0 to 8, radius 9, angle domain 10 and 11; UnpackArc reads the first 10
        // slots as a circle, then the interval.
        PackPlane(arc.Plane, n, i);
        n[i + 9] = arc.Radius;
        PackInterval(arc.AngleDomain, n, i + 10);
    }

    private static Arc UnpackArc(double[] n, int i)
        => new Arc(UnpackCircle(n, i), UnpackInterval(n, i + 10));
    // stride 3 * 3 + 1 = 10

    private static void PackSphere(Sphere sphere, double[] n, int i)
    {
        // Equatorial plane in the first 9 slots, radius at offset 9.
        PackPlane(sphere.EquatorialPlane, n, i);
        n[i + 9] = sphere.Radius;
    }

    private static Sphere UnpackSphere(double[] n, int i)
        => new Sphere(UnpackPlane(n, i), n[i + 9]);
    // stride 3 * 3 + 2 * 2 = 13

    private static void PackRectangle(Rectangle3d rectangle, double[] n, int i)
    {
        // Plane at 0 to 8, X interval at 9 and 10, Y interval at 11 and 12.
        PackPlane(rectangle.Plane, n, i);
        PackInterval(rectangle.X, n, i + 9);
        PackInterval(rectangle.Y, n, i + 11);
    }

    private static Rectangle3d UnpackRectangle(double[] n, int i)
        => new Rectangle3d(
            UnpackPlane(n, i),
            UnpackInterval(n, i + 9),
            UnpackInterval(n, i + 11));
    // stride 3 * 3 + 3 * 2 = 15

    private static void PackBox(Box box, double[] n, int i)
    {
        // Plane at 0 to 8, then the X, Y and Z intervals at 9, 11 and 13.
        PackPlane(box.Plane, n, i);
        PackInterval(box.X, n, i + 9);
        PackInterval(box.Y, n, i + 11);
        PackInterval(box.Z, n, i + 13);
    }

    private static Box UnpackBox(double[] n, int i)
        => new Box(
            UnpackPlane(n, i),
            UnpackInterval(n, i + 9),
            UnpackInterval(n, i + 11),
            UnpackInterval(n, i + 13));
    // stride 3 * 3 + 3 * 3 + 1 = 19

    private static void PackTriangle(Triangle triangle, double[] n, int i)
    {
        // Three corners at 0, 3 and 6 and the circumcircle at 9 to 18, which is restored from the
        // data on reading rather than derived from the corners.
        PackPoint(triangle.A, n, i);
        PackPoint(triangle.B, n, i + 3);
        PackPoint(triangle.C, n, i + 6);
        PackCircle(triangle.CircumCircle, n, i + 9);
    }

    private static Triangle UnpackTriangle(double[] n, int i)
        => new Triangle(
            UnpackPoint(n, i),
            UnpackPoint(n, i + 3),
            UnpackPoint(n, i + 6),
            UnpackCircle(n, i + 9));
    // stride 6

    private static void PackColour(Colour colour, double[] n, int i)
    {
        // A null colour leaves its six slots at zero.
        if (colour is null) return;
        // Four channel values, then alpha, then the colour space as its integer value.
        n[i] = colour[0];
        n[i + 1] = colour[1];
        n[i + 2] = colour[2];
        n[i + 3] = colour[3];
        n[i + 4] = colour.Alpha;
        n[i + 5] = (int)colour.Space;
    }

    /// <summary>
    /// The space is read back by casting the double to int, and alpha is narrowed to float.
    /// </summary>
    private static Colour UnpackColour(double[] n, int i)
        => new Colour((Space)(int)n[i + 5], n[i], n[i + 1], n[i + 2], n[i + 3], (float)n[i + 4]);
    #endregion

    /// <summary>
    /// Writes all leaves as one typed array, with null slots left at default and their indices
    /// listed in a separate int array. Meta data is written per leaf under indexed names, followed
    /// by a count entry only when at least one was written; ReadBulkTwig looks for meta data only
    /// when that entry exists. Example: leaves [a, null, c] write items [a, default, c] and nulls
    /// [1].
    /// </summary>
    private static (int numSimple, int numFailed) WriteBulkTwig<T>(IWriter writer, Twig<T> twig, Action<IWriter, Name, Array> bulk)
    {
        var items = new T[twig.LeafCount];
        int[] nulls = null;
        if (twig.NullCount > 0) nulls = new int[twig.NullCount];

        int nullIndex = 0;
        for (int i = 0; i < items.Length; i++)
        {
            if (twig.NullAt(i)) nulls[nullIndex++] = i;
            else items[i] = twig.ItemAt(i);
        }

        // write items in bulk
        bulk(writer, BulkItemsName, items);

        // write nulls 
        if (nulls is not null) writer.Integer32Array(BulkNullsName, nulls);

        // write meta data individually
        if (twig.MetaCount > 0)
        {
            int count = 0;
            for (int i = 0; i < items.Length; i++)
            {
                var meta = twig.MetaAt(i);
                if (!meta.IsNullOrEmpty())
                {
                    writer.Storable(new Name(MetaName, i), meta);
                    count++;
                }
            }
            if (count > 0) writer.Integer32(BulkMetaCountName, count);
        }

        // Every non-null item goes into the bulk array, so none counts as failed.
        return (twig.ItemCount, 0);
    }

    /// <summary>
    /// If the array is missing, unreadable or of the wrong length, an error is logged and the twig
    /// becomes all nulls of the recorded length.
    /// </summary>
    private static Twig<T> ReadBulkTwig<T>(IReader reader, int leafCount, int nullCount)
    {
        var itemArray = BulkReadMethod(typeof(T))?.Invoke(reader, BulkItemsName) as T[];
        if (itemArray is null || itemArray.Length != leafCount)
        {
            Logger.Add(Diagnostics.Level.Error, $"Bulk twig of {typeof(T).Name} could not be deserialised.");
            return TwigNulls<T>(leafCount);
        }

        bool[] nulls = null;
        if (nullCount > 0)
        {
            nulls = new bool[leafCount];
            // Each listed index is flagged and its item reset to default, so whatever that slot
            // held does not matter.
            foreach (int item in reader.Integer32Array(BulkNullsName)) { nulls[item] = true; itemArray[item] = default; }
        }

        MetaData[] metaArray = null;
        // Meta entries are looked up only when the writer recorded a meta count.
        if (reader.HasItem(BulkMetaCountName))
        {
            metaArray = new MetaData[leafCount];
            for (int i = 0; i < leafCount; i++)
            {
                var loc = new Name(MetaName, i);
                if (reader.HasNode(loc)) metaArray[i] = reader.Storable<MetaData>(loc);
            }
        }

        // TwigFromArraysInternal validates lengths and drops the flags for non-struct T, where the
        // default item already reads as null.
        return TwigFromArraysInternal(itemArray, metaArray, nulls);
    }

    /// <summary>
    /// The stored type key picks the ReadTwig&lt;T&gt; instantiation by reflection.
    /// </summary>
    public static ITwig ReadITwig(IReader reader)
    {
        Type typeOfT = reader.Type(TypeName);
        return GetMethod("ReadTwig", typeOfT).Invoke(null, new object?[] { reader }) as ITwig;
    }

    /// <summary>
    /// Mirror of WriteTwig: no leaf count means an empty twig, equal leaf and null counts mean all
    /// nulls, a bulk items entry switches to ReadBulkTwig, and otherwise leaves are read one by one
    /// with missing entries becoming null.
    /// </summary>
    public static Twig<T> ReadTwig<T>(IReader reader)
    {
        if (!reader.HasItem(LeafCountName)) return TwigEmpty<T>();

        int leafcount = reader.Integer32(LeafCountName);
        int nullcount = 0; //default
        if (reader.HasItem(NullCountName)) nullcount = reader.Integer32(NullCountName);

        // Checked before the bulk test, because an all-null twig writes only its counts; the bulk
        // entry uses the item key without an index, while per-leaf entries are indexed.
        if (nullcount == leafcount) return TwigNulls<T>(leafcount);

        //Test for a 'Bulk' data encoding
        if (reader.HasItem(BulkItemsName)) return ReadBulkTwig<T>(reader, leafcount, nullcount);

        //Otherwise:
        Func<IReader, Name, object?>? itemReadMethod = ReadMethod(typeof(T));

        Pear<T?>?[] pears = new Pear<T?>[leafcount];
        for (int i = 0; i < leafcount; i++)
        {
            if (!reader.HasItemOrNode(new Name(ItemsName, i))) pears[i] = null;
            else
            {
                //Try to find a different type to read and hope that object is T (this should be guaranteed)
                Func<IReader, Name, object?>? readMethodDynamic = itemReadMethod;
                Type typeOfThisPear = typeof(T);
                // An indexed type entry marks an item whose runtime type differs from T; a reader
                // is sought for that type, falling back to the reader for T.
                if (reader.HasItem(new Name(TypeItemName, i)))
                {
                    typeOfThisPear = reader.Type(new Name(TypeItemName, i));
                    readMethodDynamic = null; // Successfully required a more specialist type. Remove default reader. It could still be null though.

                    //The type could not be resolved directly
                    if (typeOfThisPear is null)
                    {
                        //Try harder:
                        var list = new List<Type>();
                        // When the stored type does not resolve directly, the exported types of
                        // all loaded plugins are offered to the reader as candidates.
                        foreach (Plugin plugin in PluginServer.State.LoadedPlugins) list.AddRange(plugin.ExportedTypes);
                        reader.Type(new Name(TypeItemName, i), list, out typeOfThisPear);
                    }
                }

                //We now either have a default type to read, or a dynamically retrieved type to read + a default failover
                if (readMethodDynamic is null) readMethodDynamic = ReadMethod(typeOfThisPear) ?? itemReadMethod;

                //Neither type to read method worked - leave this slot is a null
                if (readMethodDynamic is null) pears[i] = null;

                else //For sure, the method is able to read a specific type into an IPear or Pear
                {
                    var deserialisedOutput = readMethodDynamic(reader, new Name(ItemsName, i));

                    if (deserialisedOutput is null) pears[i] = null;
                    else
                    {
                        var metaData = reader.Storable<MetaData>(new Name(MetaName, i));
                        // The cast to T throws if the value read is not a T.
                        pears[i] = Grasshopper2.Data.Pear<T>.Create((T)deserialisedOutput, metaData);
                    }
                }
            }
        }

        // TwigFromPears picks the twig variant from the pears read.
        return TwigFromPears(pears);
    }

    /// <summary>
    /// A non-generic Tree writes no type key, which is how ReadITree tells the two layouts apart;
    /// generic trees dispatch to WriteTree&lt;T&gt;, which writes the key first.
    /// </summary>
    public static (int numSimplePears, int numFailedPears) WriteITree(IWriter writer, ITree tree)
    {
        if (tree is Tree casted) return WriteNonGenericTree(writer, casted);

        Type gtype = tree.GetType().GenericTypeArguments[0];
        object? result = GetMethod("WriteTree", gtype).Invoke(null, new object[] { writer, tree });

        if (result is ValueTuple<int, int> tuple) return tuple;
        else return (0, int.MaxValue);
    }

    public static (int numSimplePears, int numFailedPears) WriteTree<T>(IWriter writer, Tree<T> tree)
    {
        writer.Type(TypeName, typeof(T));
        return WriteNonGenericTree(writer, tree);
    }

    private static (int numSimplePears, int numFailedPears) WriteNonGenericTree(IWriter writer, ITree tree)
    {
        // Paths first, then each twig in its own child writer under an indexed twig name; simple
        // and failed counts are summed over all twigs.
        writer.Storable(PathsName, tree.Paths);

        int simple = 0, failed = 0;
        for (int i = 0; i < tree.PathCount; i++)
        {
            //go back around and get the local information
            (int numSimplePears, int numFailedPears) = WriteITwig(writer.CreateWriter(new Name(TwigName, i)), tree.Twigs[i]);
            simple += numSimplePears;
            failed += numFailedPears;
        }

        return (simple, failed);
    }

    public static ITree ReadITree(IReader reader)
    {
        if (reader.HasItem(TypeName))
        {
            Type gtype = reader.Type(TypeName);
            // A stored type that does not resolve is logged with its stored string and read as an
            // empty tree.
            if (gtype is null)
            {
                string typeFound = reader.String(TypeName);
                Logger.Add(Diagnostics.Level.Error, $"Unknown type can not be deserialised: {typeFound}");
                return ITreeEmpty();
            }

            return GetMethod("ReadTree", gtype).Invoke(null, new object?[] { reader }) as ITree;
        }
        else
        {
            // No type key means the tree was written by WriteNonGenericTree directly.
            return ReadNonGenericTree(reader);
        }
    }

    /// <summary>
    /// Missing paths give null and no paths the empty tree; a twig that reads as null is replaced
    /// by an empty one so every path keeps a twig.
    /// </summary>
    public static Tree<T> ReadTree<T>(IReader reader)
    {
        Paths paths = reader.Storable<Paths>(PathsName);
        if (paths is null) return null;
        if (paths.Count == 0) return TreeEmpty<T>();

        Twig<T>[] twigs = new Twig<T>[paths.Count];
        for (int i = 0; i < paths.Count; i++)
        {
            twigs[i] = ReadTwig<T>(reader.FindReader(new Name(TwigName, i)));
            if (twigs[i] is null) twigs[i] = TwigEmpty<T>();
        }

        return TreeFromTwigs(paths, twigs);
    }

    /// <summary>
    /// Each twig is read with its own stored type, so twigs may differ in type, and the tree is
    /// assembled as a non-generic Tree without type reduction.
    /// </summary>
    private static ITree ReadNonGenericTree(IReader reader)
    {
        Paths paths = reader.Storable<Paths>(PathsName);
        if (paths.Count == 0) return ITreeEmpty();

        ITwig[] twigs = new ITwig[paths.Count];
        for (int i = 0; i < paths.Count; i++)
        {
            twigs[i] = ReadITwig(reader.FindReader(new Name(TwigName, i)));
            if (twigs[i] is null) twigs[i] = ITwigEmpty();
        }

        return new Tree(paths, twigs);
    }
    #endregion

    #region ---- Internal helper methods ----
    /// <summary>
    /// Binding flags for the reflective lookups, covering private generic helpers as well as public
    /// ones.
    /// </summary>
    private static readonly BindingFlags _flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Keys for serialised entries. Some share a spelling and are told apart by context or by an
    /// attached index; since writing and reading use the same keys, changing any of them leaves
    /// data written earlier unreadable.
    /// </summary>
    private const string IsNull = "ν";
    private const string TypeName = "τ";
    private const string PearTypeName = "τ";
    private const string TypeItemName = "τ";
    private const string ItemsName = "ι";
    private const string ArrayItemName = "ι";
    private const string MetaName = "μ";
    private const string LeafCountName = "λκ";
    private const string NullCountName = "νκ";
    private const string PathsName = "π";
    private const string TwigName = "β";
    /// <summary>
    /// Keys of the bulk layout are prebuilt Name values without an index.
    /// </summary>
    private static readonly Name BulkItemsName = new Name("ι");
    private static readonly Name BulkNullsName = new Name("ν");
    private static readonly Name BulkMetaCountName = new Name("μκ");

    /// <summary>
    /// A null collection counts as empty.
    /// </summary>
    private static bool IsEmpty<T>(IEnumerable<T?> collection)
    {
        if (collection is null) return true;
        return !collection.Any();
    }

    /// <summary>
    /// Non-generic version that stops at the first element found.
    /// </summary>
    private static bool IsEmpty(IEnumerable? collection)
    {
        if (collection is null) return true;
        foreach (object unset in collection) return false;

        return true;
    }

    /// <summary>If a ITwig is not ITwig&lt;object&gt; this method returns the typeof(T)</summary>
    private static Type TwigTType(ITwig twig)
    {
        // Falls back to object for a null twig, a non-generic twig type, or a generic one that is
        // not a Twig of its first argument; otherwise returns that argument. Example: any variant
        // nested in Twig<double> gives double.
        if (twig is null) return typeof(object);
        Type socalledGenericType = twig.GetType();
        var gtypes = socalledGenericType.GenericTypeArguments;
        if (gtypes is null || gtypes.Length == 0) return typeof(object);
        if (typeof(Twig<>).MakeGenericType(gtypes[0]).IsAssignableFrom(socalledGenericType)) return gtypes[0];
        return typeof(object);
    }

    /// <summary>
    /// Finds one item type all item-bearing twigs share and returns them as a Twig array of that
    /// type. Twigs without items take no part in the type search but are kept as all-null twigs of
    /// the chosen type, and null twigs stay null. It returns null as soon as the overlap is object
    /// or ValueType. Example: Twig&lt;string&gt;, an empty twig and Twig&lt;string&gt; give string,
    /// the middle one becoming nulls of string.
    /// </summary>
    private static Array? ReduceTwigs(IEnumerable<ITwig> twigs, out Type commonT)
    {
        //1A) Run through the twigs to determine type overlap
        commonT = null;
        if (twigs is null || !twigs.Any()) return null;
        int howmanytwigs = 0;
        TypeOverlap? typeOverlap = null;
        foreach (ITwig twig in twigs)
        {
            howmanytwigs++;
            if (twig is null || twig.ItemCount == 0) continue; // None of these are going to add anything !type overlap!

            if (typeOverlap is null)
            {
                typeOverlap = new TypeOverlap(TwigTType(twig));
                // A first twig already typed as object or ValueType ends the search at once.
                if (typeOverlap.CommonType == typeof(object) || typeOverlap.CommonType == typeof(ValueType)) return null; // Abort condition 1

            }
            else if (typeOverlap.Include(TwigTType(twig)) is Overlap.Modified) // The common type has changed.
            {
                if (typeOverlap.CommonType == typeof(object) || typeOverlap.CommonType == typeof(ValueType)) return null; // Abort condition 2
            }
        }

        if (howmanytwigs == 0) return null; // Abort condition 3
        if (typeOverlap is null) return null; // Abort condition 4

        //2A) Reassign twigs to ensure the new matches the tree
        commonT = typeOverlap.CommonType;
        // The array's element type is Twig of commonT, which TreeManyTwigs of commonT expects.
        Array modifiedtwigs =  Array.CreateInstance(typeof(Twig<>).MakeGenericType(commonT), howmanytwigs);
        howmanytwigs = 0;
        foreach (ITwig twig in twigs)
        {
            // Order and count follow the input; twigs already constrained to commonT are reused
            // and the others go through Cast.
            if (twig is null) modifiedtwigs.SetValue(null, howmanytwigs++);
            else if (twig.ItemCount == 0) modifiedtwigs.SetValue(ITwigNulls(commonT, twig.LeafCount), howmanytwigs++);
            else if (twig.Constraint == commonT) modifiedtwigs.SetValue(twig, howmanytwigs++);
            else modifiedtwigs.SetValue(twig.Cast(commonT), howmanytwigs++);
        }

        return modifiedtwigs as Array;
    }

    private static MethodInfo? GetMethod(string name) => typeof(Garden).GetMethod(name, _flags);
    /// <summary>
    /// Closes a generic method found by name alone over the given type, so each method reached this
    /// way must not be overloaded; a second method with the same name would make GetMethod throw an
    /// ambiguity error.
    /// </summary>
    private static MethodInfo? GetMethod(string name, Type type) => typeof(Garden).GetMethod(name, _flags).MakeGenericMethod(type);

    /// <summary>
    /// <para>Checks that all non-null arrays have the same length. Arrays before index 'firstAllowedNull' may not be null.</para>
    /// <para>Throws ArgumentException(s) if array is null</para>
    /// </summary>
    /// <param name="firstAllowedNull">The default index (-1) of the first allowed 'null' references</param>
    private static void ValidateBijectionʹ(int firstAllowedNull = -1, params Array[] arrays)
    {
        // All non-null arrays must share one length, and an array before firstAllowedNull must not
        // be null; a negative firstAllowedNull allows no nulls at all. Example: called with 1 and
        // (items, metas, nulls), items is required while metas and nulls are optional.
        if (arrays.IsNullOrEmpty()) return;

        //Check all the arrays agree on valid indexing:
        if (firstAllowedNull < 0) firstAllowedNull = int.MaxValue;
        int length = -1;
        for (int i = 0; i < arrays.Length; i++)
        {
            if (arrays[i] is null)
            {
                if (i < firstAllowedNull) throw new ArgumentNullException();
            }
            else
            {
                // The first non-null array sets the length the others are held to.
                if (length < 0) length = arrays[i].Length;
                if (arrays[i].Length != length) throw new TreeBijectionException();
            }
        }
    }

    /// <summary>
    /// <para>Validates that arrays of arrays agree in length, both at the outer and at the inner level.</para>
    /// <para>Throws ArgumentException(s) if array is null</para>
    /// </summary>
    /// <param name="firstAllowedNull">The default index (-1) of the first allowed 'null' references</param>
    private static void ValidateBijectionʺ(int firstAllowedNull = -1, params Array[] arrays)
    {
        // Like the single-level check, but every non-null array is compared with the first
        // non-null one both in outer length and, element by element, in the lengths of their inner
        // arrays; pairs where either element is not an array are not compared.
        if (arrays.IsNullOrEmpty()) return;

        //Firstly, get all the arrays to agree on valid indexing:
        if (firstAllowedNull < 0) firstAllowedNull = int.MaxValue;
        Array? template = default;
        for (int i = 0; i < arrays.Length; i++)
        {
            if (arrays[i] is null)
            {
                if (i < firstAllowedNull) throw new ArgumentNullException();
            }
            else if (template is null) template = arrays[i];
            else
            {
                if (template.Length != arrays[i].Length) throw new TreeBijectionException();
                for (int j = 0; j < template.Length; j++)
                {
                    if (template.GetValue(j) is Array innerTemplate && arrays[i].GetValue(j) is Array innerArray)
                        if (innerTemplate.Length != innerArray.Length)
                            throw new TreeBijectionException();
                }
            }
        }
    }

    /// <summary>
    /// Chooses the lead tree: the one with more paths or, on a tie, the one whose longest path is
    /// longer, with a winning any further tie. The result is a new Paths built from the lead's
    /// paths.
    /// </summary>
    internal static Paths PathsFromMostComplexTree(ITree a, ITree b)
    {
        int howmanypaths = Math.Max(a.PathCount, b.PathCount);
        Path[] distinctarray = new Path[howmanypaths];
        ITree lead = a;
        if (a.PathCount < b.PathCount) lead = b;
        //Both have the same number of paths, prefer the tree with the longest path
        else if (a.PathCount == b.PathCount && a.Paths.Longest.Length < b.Paths.Longest.Length) lead = b; // Otherwise a is the lead tree

        //Feed the lead, output path structure.
        for (int i = 0; i < howmanypaths; i++) distinctarray[i] = lead.Paths[i, PathsIndexing.Implied];

        //Set as the new path structure
        return new Paths(distinctarray);
    }
    #endregion

    /// <summary>
    /// Gives a header such as "tree with 2 paths and 5 items" followed by one line per path with
    /// its leaf count in brackets; the trailing newline is trimmed.
    /// </summary>
    internal static string Describe(ITree tree)
    {
        StringBuilder description = new StringBuilder();

        string pathsMessage, dataMessage;
        int paths = tree.PathCount;
        int leaves = tree.LeafCount;
        if (paths == 0) pathsMessage = "no paths";
        else if (paths == 1) pathsMessage = "1 path";
        else pathsMessage = paths + " paths";

        if (leaves == 0) dataMessage = "no items";
        else if (leaves == 1) dataMessage = "1 item";
        else dataMessage = leaves + " items";
        description.AppendLine($"tree with {pathsMessage} and {dataMessage}");

        for (int i = 0; i < tree.PathCount; i++) description.AppendLine($"{tree.Paths[i]} [{tree.Twigs[i].LeafCount}]");

        return description.ToString().TrimEnd();
    }

    /// <summary>
    /// Topology and Array prefix each twig with its path, padded to a common width, and let the
    /// twig format itself; List writes a heading line before each twig. Any other style throws.
    /// </summary>
    internal static string Describe(ITree tree, TwigFormatStyle style)
    {
        if (tree.PathCount == 0) return "Empty tree";

        StringBuilder description = new StringBuilder(1000);
        switch (style)
        {
            case TwigFormatStyle.Topology:
                {
                    string[] pathstr = FormatPaths(tree.Paths);
                    for (int i = 0; i < tree.PathCount; i++)
                    {
                        if (i > 0) description.AppendLine();
                        description.Append(pathstr[i]);
                        tree.Twigs[i].Format(TwigFormatStyle.Topology, description);
                    }
                }
                break;
            case TwigFormatStyle.Array:
                {
                    string[] pathstr = FormatPaths(tree.Paths);
                    for (int i = 0; i < tree.PathCount; i++)
                    {
                        if (i > 0) description.AppendLine();
                        description.Append(pathstr[i] + "  ");
                        tree.Twigs[i].Format(TwigFormatStyle.Array, description);
                    }
                }
                break;
            case TwigFormatStyle.List:
                for (int i = 0; i < tree.PathCount; i++)
                {
                    description.AppendLine($"Path {tree.Paths[i]}:");
                    tree.Twigs[i].Format(style, description);
                }
                break;
            default: throw new ArgumentOutOfRangeException("Unrecognised formatting type: " + style.ToString());
        }

        return description.ToString();
    }

    /// <summary>
    /// Left-pads every path string to the longest one so twig output lines up. Example: strings of
    /// length 3 and 5 both come out 5 characters wide.
    /// </summary>
    private static string[] FormatPaths(IEnumerable<Path> paths)
    {
        List<string> str = new List<string>();
        int maxlen = 0;
        foreach (Path pth in paths)
        {
            string sp = pth.ToString();
            maxlen = Math.Max(maxlen, sp.Length);
            str.Add(sp);
        }

        for (int i = 0; i < str.Count; i++) str[i] = str[i].PadLeft(maxlen);

        return str.ToArray();
    }

    #region  ---- Advanced querying ----

    /// <summary>
    /// Grades how alike two trees are: Distinct if either is null or the path counts or paths
    /// differ, Paths if some twig pair differs in leaf count, else PathsTwigs. The same instance at
    /// once gives PathsTwigsItemsMeta; items are not compared here.
    /// </summary>
    internal static TreeSimilarity Similarity(ITree a, ITree b)
    {
        if (ReferenceEquals(a, b)) return TreeSimilarity.PathsTwigsItemsMeta;

        //Assumption: they are the same base type, as this won't be called with incompatible arguments.

        //0) We should check for a null reference.
        if (a is null || b is null) return TreeSimilarity.Distinct;

        //1) Do they have the same numbers of paths
        if (a.PathCount != b.PathCount) return TreeSimilarity.Distinct;

        //2) Is the path values equal
        for (int i = 0; i < a.PathCount; i++) if (a.Paths != b.Paths) return TreeSimilarity.Distinct;

        //3) Do they have the same sub-structure...
        for (int i = 0; i < a.PathCount; i++)
        {
            // Twigs pair by index, which is valid because path counts and paths already matched.
            int leavesA = a.Twigs[i].LeafCount;
            int leavesB = b.Twigs[i].LeafCount;
            if (leavesA != leavesB) return TreeSimilarity.Paths;
        }

        return TreeSimilarity.PathsTwigs;
    }

    /// <summary>
    /// Extends the untyped grading by comparing items and meta data leaf by leaf once the structure
    /// matches; a null comparer falls back to Comparer of T default. Any item difference or null
    /// mismatch gives PathsTwigs, equal items with some meta-data difference give PathsTwigsItems,
    /// full agreement gives PathsTwigsItemsMeta.
    /// </summary>
    internal static TreeSimilarity Similarity<T>(Tree<T> a, Tree<T> b, Comparison<T?> comparer)
    {
        //Invoke untyped checks
        TreeSimilarity result = Similarity(a, b);
        if (result == TreeSimilarity.Paths) return result;
        if (result is TreeSimilarity.Distinct) return result;
        if (result == TreeSimilarity.PathsTwigsItemsMeta) return result; //Natural terminating point

        //4) Are the items equal
        if (comparer is null) comparer = ((x, y) => Comparer<T>.Default.Compare(x, y));
        // Meta differences are only noted while scanning, because an item difference found later
        // still takes precedence.
        bool metaflags = false;
        for (int i = 0; i < a.PathCount; i++)
        {
            Twig<T> twigA = a.Twigs[i];
            Twig<T> twigB = b.Twigs[i];
            for (int j = 0; j < twigA.LeafCount; j++)
            {
                //Get the info fast
                bool aisnull = twigA.NullAt(j);
                bool bisnull = twigB.NullAt(j);

                //Deal with nulls
                if (aisnull && bisnull) continue;          // { t, t }//Keep going
                if (aisnull) return TreeSimilarity.PathsTwigs; // { t, f }//Definately not the same
                if (bisnull) return TreeSimilarity.PathsTwigs; // { f, t }//Definately not the same

                //Assert both are non-null
                Pear<T?> pearA = twigA[j];
                Pear<T?> pearB = twigB[j];
                if (comparer(pearA.Item, pearB.Item) != 0) return TreeSimilarity.PathsTwigs; // The data has changed
                if (!metaflags) metaflags = !MetaData.Equals(pearA.Meta, pearB.Meta);
            }
        }

        if (metaflags) return TreeSimilarity.PathsTwigsItems;

        return TreeSimilarity.PathsTwigsItemsMeta;
    }
    #endregion

    #region ---- Convert trees between two types ----

    /// <summary>
    /// Converts a tree to the item type of a guide tree.
    /// </summary>
    /// <param name="tree">The tree to convert.</param>
    /// <param name="guide">The tree whose item type is to be matched.</param>
    /// <param name="conversion">A record of the conversion, or null if no conversion was needed.</param>
    /// <returns>The converted tree.</returns>
    internal static ITree MakeTreeTypeLikeOtherTreeType(ITree tree, ITree guide, out ConversionRecord? conversion)
    {
        // Same item type means no conversion and a null record. Otherwise MatchTreeType closed
        // over the guide's type is invoked by reflection and its two-element result is unpacked:
        // the converted tree first, the record second.
        Type typeFrom = tree.Type;
        Type typeTo = guide.Type;

        if (typeFrom == typeTo)
        {
            conversion = null;
            return tree;
        }

        object?[]? result = GetMethod("MatchTreeType", typeTo).Invoke(null, new object[] { tree }) as object[];
        conversion = result[1] as ConversionRecord;
        return result[0] as ITree;
    }

    /// <summary>
    /// Packs the TryConvert result and its record into an object array so the reflective caller
    /// receives both; the tree slot may be null when TryConvert yields none.
    /// </summary>
    private static object?[]? MatchTreeType<T>(ITree tree)
    {
        ConversionRecord record = new ConversionRecord();
        Tree<T>? typedTree = tree.TryConvert<T>(CancellationToken.None, record);
        return new object?[] { typedTree, record };
    }
    #endregion

}
