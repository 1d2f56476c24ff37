/*
 * Sorts one list of intervals by a chosen rule and outputs the sorted list together with the index
 * map that Sort reports. Each named rule selects a comparer that orders by one interval property
 * and breaks ties with a second. A shared base class handles null entries before handing real
 * intervals to that key comparison. The None rule skips comparers entirely.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals;

[IoId("00000000-76a5-4a51-a85b-bcd9090bcb54")]
[Author("ObleDor")]
public sealed class SortIntervals : Component
{
    /// <inheritdoc />
    public SortIntervals()
        : base(
            new Nomen(
                "Sort Intervals",
                "Sort a collection of intervals using a variety of sorting rules.",
                "Vector",
                "Interval",
                10,
                (Rank)10))
    {
    }

    /// <inheritdoc />
    public SortIntervals(IReader reader)
        : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddInterval("Intervals", "In", "Intervals to sort.", Access.Twig)
            .Set(new Interval(0.0, 1.0), new Interval(0.5, 2.0), new Interval(0.8, 0.9));

        // With the default rule and the default inputs, the ends 1.0, 2.0 and 0.9 give the order
        // [0.8,0.9], [0,1], [0.5,2].
        inputs.AddEnum<IntervalSortingRule>("Sorting Rule", "Ru", "Sorting rule to apply.", IntervalSortingRule.FirstEndThenLength);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInterval("Sorted Intervals", "In", "List of sorted intervals.", Access.Twig);
        outputs.AddInteger("Index Map", "Im", "Index map representing the sort order.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetTwig<Interval>(0, out Twig<Interval> tree);
        access.GetItem(1, out IntervalSortingRule rule);

        // None means no sorting: the list passes through unchanged and the index map comes from
        // 0.ArrayTo over the leaf count.
        if (rule == IntervalSortingRule.None)
        {
            access.SetTwig(0, tree);
            access.SetTwig(1, 0.ArrayTo(tree.LeafCount));
            return;
        }

        var comparer = CreateComparer(rule);
        // Sort works on Pear wrappers, not bare intervals, which is why every comparer derives
        // from IntervalComparer.
        var sorted = tree.Sort(comparer, out var indexMap);

        access.SetTwig(0, sorted);
        access.SetTwig(1, indexMap.Array);
    }

    /// <summary>
    /// None is the only rule that Process handles before calling this, so every other rule must
    /// appear in this switch. Any rule left out of the switch, and None itself if it ever reaches
    /// here, throws ArgumentException.
    /// </summary>
    private static IComparer<Pear<Interval>> CreateComparer(IntervalSortingRule rule)
    {
        return rule switch
        {
            IntervalSortingRule.FirstStartThenLength => new StartLengthComparer(),
            IntervalSortingRule.FirstStartThenEnd => new StartEndComparer(),
            IntervalSortingRule.FirstLengthThenStart => new LengthStartComparer(),
            IntervalSortingRule.FirstLengthThenEnd => new LengthEndComparer(),
            IntervalSortingRule.FirstEndThenStart => new EndStartComparer(),
            IntervalSortingRule.FirstEndThenLength => new EndLengthComparer(),
            IntervalSortingRule.FirstMiddleThenLength => new MiddleLengthComparer(),
            _ => throw new ArgumentException($"Unrecognised interval sorting rule: {rule}")
        };
    }

    /// <summary>
    /// Adapts a comparison of plain intervals to the Pear-level IComparer that Twig.Sort expects.
    /// Subclasses supply only the interval comparison.
    /// </summary>
    private abstract class IntervalComparer : IComparer<Pear<Interval>>
    {
        protected abstract int Compare(Interval a, Interval b);

        public int Compare(Pear<Interval> a, Pear<Interval> b)
        {
            // Null entries come before every non-null entry, and two nulls count as equal, so the
            // ordering stays consistent when a list holds gaps.
            if (a is null && b is null)
                return 0;

            if (a is null)
                return -1;

            if (b is null)
                return 1;

            // Only pairs where both entries are present get this far.
            return Compare(a.Item, b.Item);
        }
    }

    private sealed class StartLengthComparer : IntervalComparer
    {
        /// <summary>
        /// T0 orders first, and a tie falls back to Length, which is T1 − T0 and so is negative for
        /// decreasing intervals. For example, [0,1] comes before [0,3] because 1 &lt; 3.
        /// </summary>
        protected override int Compare(Interval a, Interval b)
        {
            int res = a.T0.CompareTo(b.T0);
            if (res == 0)
                res = a.Length.CompareTo(b.Length);
            return res;
        }
    }

    private sealed class StartEndComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            // Two intervals equal in both T0 and T1 compare as 0, so their relative order is left
            // to Sort.
            int res = a.T0.CompareTo(b.T0);
            if (res == 0)
                res = a.T1.CompareTo(b.T1);
            return res;
        }
    }

    private sealed class LengthStartComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            // Length is signed, so a decreasing interval such as [2,1], with length −1, comes
            // before any increasing one.
            int res = a.Length.CompareTo(b.Length);
            if (res == 0)
                res = a.T0.CompareTo(b.T0);
            return res;
        }
    }

    private sealed class LengthEndComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            int res = a.Length.CompareTo(b.Length);
            if (res == 0)
                res = a.T1.CompareTo(b.T1);
            return res;
        }
    }

    private sealed class EndStartComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            // T1 orders first, and a tie falls back to T0. For example, [1,2] comes before
            // [1.5,2].
            int res = a.T1.CompareTo(b.T1);
            if (res == 0)
                res = a.T0.CompareTo(b.T0);
            return res;
        }
    }

    private sealed class EndLengthComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            // T1 orders first, and a tie falls back to signed Length.
            int res = a.T1.CompareTo(b.T1);
            if (res == 0)
                res = a.Length.CompareTo(b.Length);
            return res;
        }
    }

    private sealed class MiddleLengthComparer : IntervalComparer
    {
        protected override int Compare(Interval a, Interval b)
        {
            // Mid is (T0 + T1) / 2. For example, [0,4] and [1,3] both have a Mid of 2, and their
            // lengths 4 and 2 put [1,3] first.
            int res = a.Mid.CompareTo(b.Mid);
            if (res == 0)
                res = a.Length.CompareTo(b.Length);
            return res;
        }
    }
}
