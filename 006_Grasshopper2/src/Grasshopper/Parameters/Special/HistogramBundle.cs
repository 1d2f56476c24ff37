/*
 * Groups histograms that share a bucket count and limits, gives each one a colour, and turns them
 * into per-bucket bars made of coloured segments for one of four bar styles. The constructor
 * checks that the histograms agree and records the tallest single bucket and the tallest bucket
 * sum, which the drawing code uses to scale heights. Bars builds segments lowest first and caches
 * the result by style and state key; Recolour replaces the state colours and clears that cache.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Extensions;
using Maths;

namespace Grasshopper.Parameters.Special
{
    /// <summary>
    /// Pairs a histogram with its drawing colour; Recolour can replace the colour.
    /// </summary>
    internal sealed class HistogramState
    {
        public HistogramState(Histogram histogram, Color colour)
        {
            Colour = colour;
            Histogram = histogram;
        }

        public Color Colour { get; set; }

        public Histogram Histogram { get; }
    }

    /// <summary>
    /// An intermediate format containing all the data we need to draw the component.
    /// We have to produce bundles of data so that:
    /// * we can tell all the histograms to share the same bucket ranges, and
    /// * we can iterate through the buckets and identify the visible ones easily.
    /// </summary>
    internal sealed class HistogramBundle
    {
        /// <summary>
        /// Largest count of any single bucket across all histograms; used as the vertical scale for
        /// non-stacked styles.
        /// </summary>
        public readonly int HighestBar;
        /// <summary>
        /// Largest per-bucket sum over all histograms; used as the vertical scale for stacked
        /// style.
        /// </summary>
        public readonly int HighestStack;
        public readonly HistogramState[] States;

        /// <summary>
        /// Last Bars result, together with the style and state key it was built for.
        /// </summary>
        private (HistogramStyle, string, BundleBar[]) _cache;

        /// <summary>
        /// Bundle a number of histograms together.
        /// </summary>
        public HistogramBundle(Histogram[] histograms, Color[] colours)
        {
            HighestBar = 0;
            HighestStack = 0;

            // No histograms gives an empty bundle with zero heights, and Bars then returns null.
            if (histograms.IsNullOrEmpty())
            {
                States = new HistogramState[0];
                return;
            }

            if (colours.Length < histograms.Length)
                throw new ArgumentException("The colour array must be at least as long as the histogram array.");

            States = new HistogramState[histograms.Length];
            for (var i = 0; i < histograms.Length; i++)
                States[i] = new HistogramState(histograms[i], colours[i]);

            // The first histogram is the pattern. Every other histogram must match its bucket
            // count, and its limits within a combined tolerance of 1e-7, or the constructor
            // throws.
            var pattern = histograms[0];
            for (var i = 1; i < histograms.Length; i++)
            {
                var histogram = histograms[i];
                if (pattern.BucketCount != histogram.BucketCount)
                    throw new ArgumentException("All the histograms in a bundle must have the same number of buckets.");
                if (Math.Abs(pattern.LowerLimit - histogram.LowerLimit) + Math.Abs(pattern.UpperLimit - histogram.UpperLimit) > 0.0000001)
                    throw new ArgumentException("All the histograms in a bundle must have the same limits.");
            }

            // Example: two histograms with counts 3,5 and 4,1 give HighestBar 5 and HighestStack
            // max(7, 6) = 7.
            for (var i = 0; i < pattern.BucketCount; i++)
            {
                var totalStack = 0;
                for (var j = 0; j < States.Length; j++)
                {
                    var histogram = histograms[j];
                    var bucketCount = histogram[i].Count;

                    HighestBar = Math.Max(HighestBar, bucketCount);
                    totalStack += bucketCount;
                }
                HighestStack = Math.Max(HighestStack, totalStack);
            }
        }

        /// <summary>
        /// Makes a bundle explicitly from data.
        /// </summary>
        internal HistogramBundle(HistogramState[] states, int maxBar, int maxStack)
        {
            // Takes states and heights exactly as given, without the consistency checks of the
            // other constructor.
            States = states;

            HighestBar = maxBar;
            HighestStack = maxStack;
        }

        public void Recolour(ExtendingPalette palette)
        {
            if (States.IsNullOrEmpty())
                return;

            for (var i = 0; i < States.Length; i++)
                States[i].Colour = palette[i];
            // Bar segments carry colours, so the cache is cleared to force a rebuild.
            _cache = (0, null, null);
        }

        public BundleBar[] Bars(HistogramStyle style)
        {
            if (States.IsNullOrEmpty())
                return null;

            // Cache key built by joining the string form of every state.
            var key = string.Join<HistogramState>(string.Empty, States); // Oh boy, this is ugly.

            var cache = _cache;
            if (cache.Item1 == style && _cache.Item3 != null)
            {
                if (string.Equals(key, cache.Item2))
                    return cache.Item3;
            }

            BundleBar[] result;
            switch (style)
            {
                case HistogramStyle.Occlude:
                    result = BarsOcclude();
                    break;

                case HistogramStyle.Overlap:
                    result = BarsOverlay();
                    break;

                case HistogramStyle.Sorted:
                    result = BarsSorted();
                    break;

                case HistogramStyle.Stacked:
                    result = BarsStacked();
                    break;

                default:
                    throw new ArgumentException("Unknown histogram styling: " + style);
            }

            _cache = (style, key, result);
            return result;
        }

        private Histogram Hλ(int index) => States[index].Histogram;

        private HistogramBucket Bλ(int histogramIndex, int bucketIndex) => States[histogramIndex].Histogram[bucketIndex];

        private Color Cλ(int index) => States[index].Colour;

        /// <summary>
        /// Walks the histograms from last to first and keeps one only if its count beats every
        /// count seen so far, so later histograms win ties and shorter ones hidden behind taller
        /// ones are dropped. Example: counts 4, 6, 2 for histograms 0 to 2 give segments (2, height
        /// 2) and (1, height 6), and histogram 0 is hidden.
        /// </summary>
        private BundleBar[] BarsOcclude()
        {
            var bars = new BundleBar[Hλ(0).BucketCount];
            for (var i = 0; i < bars.Length; ++i)
            {
                // Order: lowest height first.
                var highest = 0;
                var fragments = new List<BundleBarSegment>();
                for (var j = States.Length - 1; j >= 0; j--)
                {
                    var bucket = Bλ(j, i);
                    if (bucket.Count > highest)
                    {
                        highest = bucket.Count;
                        fragments.Add(new BundleBarSegment(j, highest, Cλ(j)));
                    }
                }
                bars[i] = new BundleBar(i, Bλ(0, i).Lower, Bλ(0, i).Upper, fragments.ToArray());
            }
            return bars;
        }

        /// <summary>
        /// Starts from white at the tallest segment and multiplies each colour into a running
        /// colour going down, so each band shows the blend of every histogram that reaches it. With
        /// sorted heights 2, 4, 6 from histograms 2, 0, 1, the top band is white times C1, the
        /// middle C1 times C0, and the bottom all three.
        /// </summary>
        private BundleBar[] BarsOverlay()
        {
            var result = BarsSorted();
            for (var i = 0; i < result.Length; i++)
            {
                var bundle = result[i];
                var colour = Colors.White; // First iteration is always on top of the white.
                for (var j = bundle.Segments.Length - 1; j >= 0; j--)
                {
                    // Segments must be sorted by height.
                    var segment = bundle.Segments[j];
                    colour = colour.MultiplyLinear(segment.C);
                    bundle.Segments[j] = new BundleBarSegment(segment.H, segment.Y, colour);
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps every nonzero count, sorted by count and then by histogram index. Counts 4, 6, 2
        /// become heights 2, 4 and 6, which the drawing turns into bands 0-2, 2-4 and 4-6.
        /// </summary>
        private BundleBar[] BarsSorted()
        {
            var bars = new BundleBar[Hλ(0).BucketCount];

            for (var i = 0; i < bars.Length; ++i)
            {
                // For each bucket column in an overlay:
                var fragments = new List<BundleBarSegment>();
                for (var j = 0; j < States.Length; j++)
                {
                    var bucket = Bλ(j, i);
                    if (bucket.Count > 0)
                    {
                        fragments.Add(new BundleBarSegment(j, bucket.Count, Cλ(j)));
                    }
                }
                // Order: lowest height first.
                fragments.Sort((a, b) =>
                {
                    var result = a.Y.CompareTo(b.Y);
                    if (result == 0)
                        result = a.H.CompareTo(b.H);
                    return result;
                }
                );

               bars[i] = new BundleBar(i, Bλ(0, i).Lower, Bλ(0, i).Upper, fragments.ToArray());
            }
            return bars;
        }

        /// <summary>
        /// Produce a histogram that is stacked, with lowest input at the base of the stack.
        /// </summary>
        private BundleBar[] BarsStacked()
        {
            // Segment heights are running totals in histogram order, skipping zero counts, so
            // counts 4, 6, 2 give tops 4, 10 and 12.
            var bars = new BundleBar[Hλ(0).BucketCount];

            for (var i = 0; i < bars.Length; ++i)
            {
                // For each bucket column in an overlay:
                var top = 0;
                var fragments = new List<BundleBarSegment>();
                for (var j = 0; j < States.Length; j++)
                {
                    var bucket = Bλ(j, i);
                    if (bucket.Count > 0)
                    {
                        top += bucket.Count;
                        fragments.Add(new BundleBarSegment(j, top, Cλ(j)));
                    }
                }
                bars[i] = new BundleBar(i, Bλ(0, i).Lower, Bλ(0, i).Upper, fragments.ToArray());
            }
            return bars;
        }
    }
}
