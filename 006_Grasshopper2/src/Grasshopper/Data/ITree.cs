using Grasshopper.Data.Meta;
using Grasshopper.Data.Rules;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Grasshopper.Data
{
    /// <summary>
    /// A tree of items.
    /// </summary>
    public interface ITree
    {
        /// <summary>
        /// If the <see cref="TypeFlavour"/> is <see cref="TypeFlavour.Any"/>, 
        /// then you can quickly find out if what types of objects are contained within.
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Describes what kind of tree this is.
        /// </summary>
        TypeFlavour TypeFlavour { get; }

        /// <summary>
        /// Allows you to refine/constrain the type of a tree.
        /// </summary>
        ITypeAssistant TypeAssistant { get; }

        /// <summary>
        /// Number of data paths in this tree.
        /// </summary>
        int PathCount { get; }

        /// <summary>
        /// Number of data leaves in this tree.
        /// </summary>
        int LeafCount { get; }

        /// <summary>
        /// Number of null pearls in this tree.
        /// </summary>
        int NullCount { get; }
        
        /// <summary>
        /// Number of data leaves with non-null items in this tree.
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        /// MetaCount counts leaves that carry metadata; CommonMetaData is the part shared by every
        /// leaf.
        /// </summary>
        int MetaCount { get; }
        MetaData CommonMetaData { get; }

        #region Compatibility

        /// <summary>
        /// Gets a value indicating whether this <see cref="ITree"/> instance contains elements at exactly the same tree element.
        /// </summary>
        bool IsCoincidentWith(Site site);
        /// <summary>
        /// Coverage overload checks a whole pattern of sites instead of a single one.
        /// </summary>
        bool IsCoincidentWith(Coverage coverage);

        #endregion
        #region Simple manipulation

        /// <summary>
        /// Removes all common leading/trailing tree elements.
        /// </summary>
        ITree WithSimplifiedPaths(PathAlignment options);

        /// <summary>
        /// Replaces all paths with numeric indices.
        /// </summary>
        ITree WithIncrementalPaths();

        /// <summary>
        /// In depth first order, replaces all paths with numeric indices.
        /// </summary>
        ITree WithRenumberedPaths();

        /// <summary>
        /// Replaces all paths with numeric indices.
        /// </summary>
        ITree WithRenumberedPaths(int start);

        /// <summary>
        /// Finds the first twig with given path and replaces all leaves with the given index.
        /// </summary>
        ITree WithRenumberedPaths(Path path, int index);

        /// <summary>
        /// Replaces all instances of a Path with another Path.
        /// </summary>
        ITree ReplacePath(Path find, Path replace);

        /// <summary>
        /// Shifts all paths up one by inserting a new first element.
        /// </summary>
        ITree WithPathPrefix(int element);

        /// <summary>
        /// Adds a new prefix path to all existing paths.
        /// </summary>
        ITree WithPathPrefix(Path path);

        /// <summary>
        /// Shifts all paths up one by inserting a new last element.
        /// </summary>
        ITree WithPathSuffix(int element);

        /// <summary>
        /// Adds a new suffix path to all existing paths.
        /// </summary>
        ITree WithPathSuffix(Path path);

        /// <summary>
        /// Without a count the trimming amount is chosen by the implementation; the int overload
        /// trims the given number of path elements.
        /// </summary>
        ITree WithTrimmedPaths();
        ITree WithTrimmedPaths(int count);

        /// <summary>
        /// Metadata methods return new trees; the MetaData overload takes primary and secondary
        /// values.
        /// </summary>
        ITree WithoutMetaData();
        /// <summary>
        /// Metadata is copied from a source tree; MergeBehaviour decides whether existing values
        /// are kept or overwritten.
        /// </summary>
        ITree WithMetaData(ITree source, MergeBehaviour mergeBehaviour);
        ITree WithMetaData(MetaData primary, MetaData secondary);

        /// <summary>
        /// Returns a new tree using the same paths, but with individual twigs reversed.
        /// </summary>
        ITree WithReversedTwigs();

        /// <summary>
        /// Returns a new tree using the same paths, but with individual twig sorted in 'natural' order.
        /// </summary>
        ITree WithSortedTwigs();

        /// <summary>
        /// Returns a new tree using the same paths, but with individual twigs randomly shuffled.
        /// </summary>
        ITree WithRandomisedTwigs();

        /// <summary>
        /// Returns a new tree using the same paths, but with individual twigs randomly shuffled.
        /// </summary>
        /// <param name="random">Preconfigured random number generator.</param>
        ITree WithRandomisedTwigs(Random random);

        #endregion
        #region Diagnostics

        /// <summary>
        /// Description gives a short summary; ToString(style) lays out the contents in one of the
        /// TwigFormatStyle shapes.
        /// </summary>
        string Description { get; }
        string ToString(TwigFormatStyle style);

        #endregion
        #region Topology

        /// <summary>
        /// Replaces the paths of this tree with those from a different collection.
        /// The data structure of the paths must be identical.
        /// </summary>
        ITree WithPaths(Paths source);

        /// <summary>
        /// Replaces the topology of this tree with the topology from a different tree.
        /// The data structure of both trees must be identical.
        /// </summary>
        ITree WithTopology(ITree source);

        /// <summary>
        /// Conversion into another item type returns a new tree; the overloads add cancellation and
        /// a record of the conversions made.
        /// </summary>
        Tree<TQ> TryConvert<TQ>();
        Tree<TQ> TryConvert<TQ>(CancellationToken token);
        Tree<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record);

        #endregion
        #region Pattern matching

        /// <summary>
        /// Returns object so callers must cast according to the Coverage they passed in.
        /// </summary>
        object GetCoverage(Coverage coverage);

        #endregion
        #region Similarity checks

        /// <summary>
        /// Evaluates the data elements contained in <paramref name="tree"/> and
        /// reports the first (at best!) disjunction shape-wise.
        /// </summary>
        /// 
        /// <param name="tree">Tree to compare against.</param>
        /// 
        /// <returns>
        ///   <see cref="TreeSimilarity.Distinct"/> iff trees differ in shape (paths).
        ///   <see cref="TreeSimilarity.Paths"/> iff trees are equally-shaped (paths).
        ///   <see cref="TreeSimilarity.PathsTwigs"/> iff trees are equally-shaped and paths and
        ///   twigs for each path are equally-lengthed.
        ///   <see cref="TreeSimilarity.PathsTwigsItems"/> iff trees are equally-shaped and paths,
        ///   twigs, and elements of corresponding twigs are pair-wise type-wise equal.
        ///   <see cref="TreeSimilarity.PathsTwigsItemsMeta"/> iff trees are equal shaped and paths,
        ///   twigs, elements of corresponding twigs are all pair-wise type-wise equal and meta-wise 
        ///   equal.
        /// </returns>
        TreeSimilarity Similarity(ITree tree);

        #endregion
        #region Path/Twig cropping

        /// <summary>
        /// Flatten gathers every item into a single twig; the Path overload names the path of that
        /// twig.
        /// </summary>
        ITree Flatten();
        ITree Flatten(Path path);

        /// <summary>
        /// If the data structure is already identical to the reference structure,
        /// simply returns the original object; otherwise returns the grafted tree.
        /// </summary>
        ITree Graft();

        /// <summary>
        /// Reversess the order of items in a single path element.
        /// </summary>
        ITree Flip(int elementIndex);

        /// <summary>
        /// params and IEnumerable overloads do the same work, so either form serves a caller.
        /// </summary>
        ITree WithoutPaths(params Path[] paths);
        ITree WithoutPaths(IEnumerable<Path> paths);

        /// <summary>
        /// Sites name single leaves; WithSite places a given pear at that site.
        /// </summary>
        ITree WithoutSites(params Site[] sites);
        ITree WithoutSites(IEnumerable<Site> sites);
        ITree WithSite(Site site, IPear pear);

        /// <summary>
        /// WithoutNullItems drops null leaves but leaves empty twigs in place; WithoutEmptyTwigs
        /// removes the empty twigs.
        /// </summary>
        ITree WithoutNullItems();

        ITree WithoutEmptyTwigs();

        /// <summary>
        /// Keeps the leaves that pass the rules; the params and sequence overloads behave the same.
        /// </summary>
        ITree Filter(params SiteRule[] rules);
        ITree Filter(IEnumerable<SiteRule> rules);

        /// <summary>
        /// Split puts every leaf in exactly one of the two outputs, depending on the rule or rules.
        /// </summary>
        void Split(SiteRule rule, out ITree positive, out ITree negative);
        void Split(IEnumerable<SiteRule> rules, out ITree positive, out ITree negative);

        /// <summary>
        /// Create a new tree by iterating through this ones leaves,
        /// replacing non-null items by using a user-provided function,
        /// or replacing null items using another user-provided function.
        /// </summary>
        Tree<Q> ModifyItems<Q>(Func<IPear, Q> replaceItem, Func<Q> replaceNull, CancellationToken token);

        /// <summary>
        /// Tests for a null leaf by path or by twig index.
        /// </summary>
        bool NullAt(Path path, int itemIndex);
        bool NullAt(int twigIndex, int itemIndex);

        #endregion
        #region Accessors

        /// <summary>
        /// Paths holds one path per twig, in the same order the Twigs accessor indexes them.
        /// </summary>
        Paths Paths { get; }

        ITwigAccessor Twigs { get; }
        IItemAccessor Items { get; }
        IPearAccessor Pears { get; }

        /// <summary>
        /// Enumerators over the whole tree; NonNullItems skips nulls, while AllItems and AllPears
        /// keep them.
        /// </summary>
        IEnumerable<ITwig>      AllTwigs { get; }
        IEnumerable<object>     AllItems { get; }
        IEnumerable<object>     NonNullItems { get; }
        IEnumerable<IPear>      AllPears { get; }

        #endregion
    }
}
