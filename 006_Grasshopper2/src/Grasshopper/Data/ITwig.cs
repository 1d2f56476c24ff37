using Grasshopper.Data.Meta;
using Grasshopper.Expressions;
using Grasshopper.Maths;
using Grasshopper.Types;
using Prose;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Grasshopper.Data
{
    /// <summary>
    /// A twig is a list of pears. Methods that reshape it return a twig, so the chained calls work
    /// on the result.
    /// </summary>
    public interface ITwig
    {
        /// <summary>
        /// LeafCount is ItemCount plus NullCount; MetaCount counts leaves that carry metadata.
        /// </summary>
        int LeafCount { get; }
        int NullCount { get; }
        int ItemCount { get; }
        int MetaCount { get; }
        MetaData CommonMetaData { get; }

        string TypeName();
        /// <summary>
        /// The overload inflects the type name for number, article and casing, so it can be used
        /// inside prose.
        /// </summary>
        string TypeName(GrammarNumber number, GrammarArticle article, GrammarCasing casing);

        TypeFlavour Flavour { get; }
        /// <summary>
        /// Constraint is the declared item type; TightConstraint is a narrower type for the
        /// contents.
        /// </summary>
        Type Constraint { get; }
        Type TightConstraint { get; }

        IPear this[int index] { get; }

        object ItemAt(int index);
        MetaData MetaAt(int index);
        Type TypeAt(int index);
        bool NullAt(int index);

        /// <summary>
        /// ToArrayMethod.IfExists allows these to return no array when there is nothing to report;
        /// Always forces an array.
        /// </summary>
        MetaData[] ToMetaArray(ToArrayMethod method);
        bool[] ToNullArray(ToArrayMethod method);
        IPear[] ToPearArray(ToArrayMethod method);

        ITwig ClearMetaData();
        ITwig RemoveMetaData(MetaName name);
        ITwig MergeMetaData(ITwig source, MergeBehaviour mergeBehaviour);
        ITwig MergeMetaData(MetaData metaData, MergeBehaviour mergeBehaviour);

        Twig<TQ> TryConvert<TQ>(CancellationToken token);
        Twig<TQ> TryConvert<TQ>(CancellationToken token, ConversionRecord record);

        /// <summary>
        /// Cast reinterprets items as a type, whereas TryConvert converts them and takes a
        /// cancellation token.
        /// </summary>
        Twig<TQ> Cast<TQ>();
        ITwig Cast(Type type);

        ITwig RemoveAt(int index);
        ITwig RemoveRange(int index, int length);
        ITwig RemoveIndices(IEnumerable<int> indices);
        ITwig RemoveNulls();
        /// <summary>
        /// The pattern is applied to items by position; RemovalMethod picks whether true or false
        /// entries are removed.
        /// </summary>
        ITwig RemovePattern(IEnumerable<bool> pattern, RemovalMethod method);
        ITwig RemoveAll(Predicate<object> filter, RemovalMethod method, CancellationToken token);
        ITwig RemoveAll(Predicate<IPear> filter, RemovalMethod method, CancellationToken token);

        ITwig Reverse();
        /// <summary>
        /// The out IndexMap records the reordering so Map can apply the same order to a parallel
        /// twig.
        /// </summary>
        ITwig Sort(out IndexMap map);
        /// <summary>
        /// Key arrays are expected to match the twig length, one key per item.
        /// </summary>
        ITwig Sort(double[] keys);
        ITwig Sort(int[] keys);
        ITwig Sort(string[] keys);

        ITwig Map(IndexMap map);

        /// <summary>
        /// The report counts successes, failures and nulls added or removed while the expression
        /// runs.
        /// </summary>
        ITwig Apply(Expression expression, Resolver resolver, out IExpressionReport report);

        /// <summary>
        /// Shrink and Expand move the item count towards targetCount by the chosen method.
        /// </summary>
        ITwig Shrink(int targetCount, ShrinkMethod method);
        ITwig Expand(int targetCount, ExpandMethod method);

        /// <summary>
        /// Appends to a caller-supplied builder so many twigs can share one buffer.
        /// </summary>
        void Format(TwigFormatStyle style, StringBuilder builder);
        void Format(TwigFormatting formatting, StringBuilder builder);
        /// <summary>
        /// Iterate through non-null and null items in this <see cref="ITwig"/> instance.
        /// If there are no items, an empty sequence is returned.
        /// </summary>
        IEnumerable<object> Items { get; }
        /// <summary>
        /// Iterate through only non-null items in this <see cref="ITwig"/> instance.
        /// If there are no items, an empty sequence is returned.
        /// </summary>
        IEnumerable<object> NonNullItems { get; }
        /// <summary>
        /// Iterate through non-null and null pearls in this <see cref="ITwig"/> instance.
        /// If there are no items, an empty sequence is returned.
        /// </summary>
        IEnumerable<IPear> Pears { get; }

        /// <summary>
        /// Iterate through only non-null pearls in this <see cref="ITwig"/> instance.
        /// If there are no items, an empty sequence is returned.
        /// </summary>
        IEnumerable<IPear> NonNullPears { get; }
    }
}
