/*
 * Core data-tree contracts. A tree holds twigs addressed by index or by Path. A twig position
 * exposes an IPear along with its item, metadata, type and null flag. Read access comes through
 * accessor interfaces, and write access through stencils, whose ToTree produces an ITree. Each
 * generic interface restates its base members with typed results. The tree and twig operations
 * return ITree or ITwig, so they can be chained.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Rules;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Data;

/// <summary>
/// An item can be reached in four ways: by twig index and item index, by Path and item index, by
/// Site, or by flat index.
/// </summary>
public interface IItemAccessor
{
  object this[int twigIndex, int itemIndex] { get; }
  object this[Path path, int itemIndex] { get; }
  object this[Site site] { get; }
  object this[int flatIndex] { get; }
}

/// <summary>
/// The new modifier hides the object-typed indexers. A caller holding only the base interface still
/// gets object.
/// </summary>
public interface IItemAccessor<T> : IItemAccessor
{
  new T this[int twigIndex, int itemIndex] { get; }
  new T this[Path path, int itemIndex] { get; }
  new T this[Site site] { get; }
  new T this[int flatIndex] { get; }
}

/// <summary>
/// Pairs a pear with the Site it sits at.
/// </summary>
public interface ILeaf
{
  IPear Pear { get; }
  Site Site { get; }
}

/// <summary>
/// EditorBrowsable(Never) hides this from code completion, but it stays fully usable.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public interface IPathAccessor
{
  Path this[int index] { get; }
  Path First { get; }
  Path Last { get; }
  Path Implied(int index);
}

[EditorBrowsable(EditorBrowsableState.Never)]
public interface IPearAccessor
{
  IPear this[int twigIndex, int itemIndex] { get; }
  IPear this[Path path, int itemIndex] { get; }
  IPear this[Site site] { get; }
  IPear this[int flatIndex] { get; }
}

[EditorBrowsable(EditorBrowsableState.Never)]
public interface IPearAccessor<T> : IPearAccessor
{
  new Pear<T> this[int twigIndex, int itemIndex] { get; }
  new Pear<T> this[Path path, int itemIndex] { get; }
  new Pear<T> this[Site site] { get; }
  new Pear<T> this[int flatIndex] { get; }
}

/// <summary>
/// The write side of the data model: values are placed by twig index, then ToTree builds the
/// resulting ITree.
/// </summary>
public interface IStencil
{
  Access StencilAccess { get; }

  void SetItem(int twigIndex, int itemIndex, object item);
  void SetItem(int twigIndex, int itemIndex, object item, MetaData meta);
  void SetPear(int twigIndex, int itemIndex, IPear pear);
  void SetTwig(int twigIndex, ITwig twig);
  /// <summary>
  /// metas and nulls are optional in the shorter overloads, as they are in
  /// IDataAccess.SetTwig&lt;T&gt;.
  /// </summary>
  void SetArray(int twigIndex, Array items);
  void SetArray(int twigIndex, Array items, MetaData[] metas);
  void SetArray(int twigIndex, Array items, MetaData[] metas, bool[] nulls);
  /// <summary>
  /// This one is addressed by pathIndex, not by twigIndex.
  /// </summary>
  void SetTree(int pathIndex, ITree tree);

  ITree ToTree();
}

/// <summary>
/// The typed members here are overloads rather than new members, because their parameter types
/// differ from the object-based ones.
/// </summary>
public interface IStencil<T> : IStencil
{
  void SetItem(int twigIndex, int itemIndex, T item);
  void SetItem(int twigIndex, int itemIndex, T item, MetaData meta);
  void SetPear(int twigIndex, int itemIndex, Pear<T> pear);
  void SetTwig(int twigIndex, Twig<T> twig);
  void SetArray(int twigIndex, T[] items);
  void SetArray(int twigIndex, T[] items, MetaData[] metas);
  void SetArray(int twigIndex, T[] items, MetaData[] metas, bool[] nulls);

  /// <summary>
  /// This has its own name because C# cannot overload ToTree by return type alone.
  /// </summary>
  Tree<T> ToTreeOfT();
}

/// <summary>
/// The main tree contract, with type and count summaries, path rewrites, metadata merges,
/// conversions, filters and enumerations.
/// </summary>
public interface ITree
{
  Type Type { get; }
  TypeFlavour TypeFlavour { get; }
  ITypeAssistant TypeAssistant { get; }
  /// <summary>
  /// Five separate counts are exposed, for paths, leaves, nulls, items and metadata.
  /// </summary>
  int PathCount { get; }
  int LeafCount { get; }
  int NullCount { get; }
  int ItemCount { get; }
  int MetaCount { get; }
  MetaData CommonMetaData { get; }

  bool IsCoincidentWith(Site site);
  bool IsCoincidentWith(Coverage coverage);

  /// <summary>
  /// Each path rewrite returns an ITree, so several can be chained.
  /// </summary>
  ITree WithSimplifiedPaths(PathAlignment options);
  ITree WithIncrementalPaths();
  ITree WithRenumberedPaths();
  ITree WithRenumberedPaths(int start);
  ITree WithRenumberedPaths(Path path, int index);
  ITree ReplacePath(Path find, Path replace);
  ITree WithPathPrefix(int element);
  ITree WithPathPrefix(Path path);
  ITree WithPathSuffix(int element);
  ITree WithPathSuffix(Path path);
  ITree WithTrimmedPaths();
  ITree WithTrimmedPaths(int count);

  ITree WithoutMetaData();
  ITree WithMetaData(ITree source, MergeBehaviour mergeBehaviour);
  ITree WithMetaData(MetaData primary, MetaData secondary);

  ITree WithReversedTwigs();
  ITree WithSortedTwigs();
  ITree WithRandomisedTwigs();
  /// <summary>
  /// Passing a Random built with a fixed seed gives the same order on every run.
  /// </summary>
  ITree WithRandomisedTwigs(Random random);

  string Description { get; }
  string ToString(TwigFormatStyle style);

  ITree WithPaths(Paths source);
  ITree WithTopology(ITree source);

  /// <summary>
  /// The TryConvert overloads add, in turn, a cancellation token and a ConversionRecord.
  /// </summary>
  Tree<TQ> TryConvert<TQ>();
  Tree<TQ> TryConvert<TQ>(CancellationToken token);
  Tree<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record);

  object GetCoverage(Coverage coverage);
  TreeSimilarity Similarity(ITree tree);

  ITree Flatten();
  ITree Flatten(Path path);

  ITree Graft();

  ITree Flip(int elementIndex, IndexModifier indexing);

  ITree WithoutPaths(params Path[] paths);
  ITree WithoutPaths(IEnumerable<Path> paths);
  ITree WithoutSites(params Site[] sites);
  ITree WithoutSites(IEnumerable<Site> sites);

  ITree WithSite(Site site, IPear pear);

  ITree WithoutNullItems();
  ITree WithoutEmptyTwigs();

  ITree Filter(params SiteRule[] rules);
  ITree Filter(IEnumerable<SiteRule> rules);

  /// <summary>
  /// Unlike Filter, Split returns both the matching part and the rest, through two out trees.
  /// </summary>
  void Split(SiteRule rule, out ITree positive, out ITree negative);
  void Split(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative);

  /// <summary>
  /// The caller supplies a replacement function, a pear to use where an item is null, and a
  /// cancellation token.
  /// </summary>
  Tree<Q> ConvertItems<Q>(Func<object, Q> replaceItem, Pear<Q> nullReplacement, CancellationToken token);
  Tree<Q> ConvertPears<Q>(Func<IPear, Pear<Q>> replacePear, Pear<Q> nullReplacement, CancellationToken token);
  ITree ConvertPears(Func<IPear, IPear> replacePear, IPear nullReplacement, CancellationToken token);

  Paths Paths { get; }
  ITwigAccessor Twigs { get; }
  IItemAccessor Items { get; }
  IPearAccessor Pears { get; }

  bool NullAt(Path path, int itemIndex);
  bool NullAt(int twigIndex, int itemIndex);

  /// <summary>
  /// Each All enumeration has a NonNull counterpart that leaves out null entries.
  /// </summary>
  IEnumerable<ITwig> AllTwigs { get; }
  IEnumerable<object> AllItems { get; }
  IEnumerable<object> NonNullItems { get; }
  IEnumerable<IPear> AllPears { get; }
  IEnumerable<IPear> NonNullPears { get; }
}

/// <summary>
/// A single list of pears with per-index access to item, metadata, type and null flag.
/// </summary>
public interface ITwig
{
  int LeafCount { get; }
  int NullCount { get; }
  int ItemCount { get; }
  int MetaCount { get; }
  MetaData CommonMetaData { get; }
  string TypeName();
  string TypeName(Prose.GrammarNumber number, Prose.GrammarArticle article, Prose.GrammarCasing casing);
  TypeFlavour Flavour { get; }

  /// <summary>
  /// Two type constraints are exposed, Constraint and TightConstraint.
  /// </summary>
  Type Constraint { get; }
  Type TightConstraint { get; }

  IPear this[int index] { get; }
  object ItemAt(int index);
  MetaData MetaAt(int index);
  Type TypeAt(int index);
  bool NullAt(int index);

  MetaData[] ToMetaArray(ToArrayMethod method);
  bool[] ToNullArray(ToArrayMethod method);
  IPear[] ToPearArray(ToArrayMethod method);

  ITwig ClearMetaData();
  ITwig RemoveMetaData(params MetaName[] names);
  ITwig MergeMetaData(ITwig source, MergeBehaviour mergeBehaviour);
  ITwig MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour);

  Twig<TQ> TryConvert<TQ>(CancellationToken token);
  Twig<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record);
  Twig<TQ> Cast<TQ>();
  ITwig Cast(Type type);

  /// <summary>
  /// Every removal returns an ITwig. RemovePattern and RemoveAll use RemovalMethod to decide
  /// whether true or false removes an entry.
  /// </summary>
  ITwig RemoveAt(int index);
  ITwig RemoveRange(int index, int length);
  ITwig RemoveIndices(IEnumerable<int> indices);
  ITwig RemoveNulls();
  ITwig RemovePattern(IEnumerable<bool> pattern, RemovalMethod method);
  /// <summary>
  /// An implicitly typed lambda can fit both Predicate&lt;object&gt; and Predicate&lt;IPear&gt;, so
  /// callers may need to give its parameter a type.
  /// </summary>
  ITwig RemoveAll(Predicate<object> filter, RemovalMethod method, CancellationToken token);
  ITwig RemoveAll(Predicate<IPear> filter, RemovalMethod method, CancellationToken token);

  ITwig Reverse();
  /// <summary>
  /// Sort hands back an IndexMap through out, and Map accepts one, so a sort order can be passed on
  /// to another twig.
  /// </summary>
  ITwig Sort(out Maths.IndexMap map);
  ITwig Sort(double[] keys);
  ITwig Sort(int[] keys);
  ITwig Sort(string[] keys);
  ITwig Map(Maths.IndexMap map);

  /// <summary>
  /// The expression report comes back through out, next to the resulting twig.
  /// </summary>
  ITwig Apply(Expressions.Expression expression, Expressions.Resolver resolver, out IExpressionReport report);

  ITwig Shrink(int targetCount, ShrinkMethod method);
  ITwig Expand(int targetCount, ExpandMethod method);

  /// <summary>
  /// Format appends into a StringBuilder the caller supplies, so no string is returned.
  /// </summary>
  void Format(TwigFormatStyle style, System.Text.StringBuilder builder);
  void Format(TwigFormatting formatting, System.Text.StringBuilder builder);

  IEnumerable<object> Items { get; }
  IEnumerable<object> NonNullItems { get; }
  IEnumerable<IPear> Pears { get; }
  IEnumerable<IPear> NonNullPears { get; }
}

/// <summary>
/// Indexed twig access by position or by Path, with direct pear access and LongestLength.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public interface ITwigAccessor
{
  ITwig this[int index] { get; }
  ITwig this[Path path] { get; }

  IPear this[int twigIndex, int itemIndex] { get; }
  int LongestLength { get; }
}

/// <summary>
/// As with the other generic accessors, new hides the untyped indexers with typed ones.
/// </summary>
public interface ITwigAccessor<T> : ITwigAccessor
{
  new Twig<T> this[int index] { get; }
  new Twig<T> this[Path path] { get; }

  new Pear<T> this[int twigIndex, int itemIndex] { get; }
}
