/*
 * A number-tree parameter that bins each branch of its data into a histogram and hands the
 * results, with one colour per branch, to its attributes for drawing. Input trees are gathered
 * from all sources and converted to doubles in CollectFromSources. ProcessResult then strips NaN
 * and infinite values and passes the branches to ComputeAndAssign, which picks a range and a
 * bucket strategy and builds the histograms. The cleaned branches are cached in mostRecentData, so
 * changing the bucket count or range through the input panel can rebuild the display without a new
 * solution. Style, palette, bucket count, range and the user palette all live in CustomValues, and
 * an optional gradient pin feeds the Gradient palette.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using Grasshopper2.UI;
using Grasshopper2.UI.EntryGrid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.Commands;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{

    /// <summary>
    /// Represents a histogram.
    /// </summary>
    [IoId("00000000-993f-43be-979d-f7106dad4dc2")]
    [Author("ObleDor")]
    public sealed class HistogramObject : Parameter<double>, IPinCushion, ISolutionPriority
    {

        /// <summary>
        /// Creates a fresh parameter with sample persistent data and a four-entry default user
        /// palette, so the object shows a histogram as soon as it is placed.
        /// </summary>
        public HistogramObject()
        : base(
            new Nomen(
                "Histogram", "A histogram representation of number distributions.",
                "Params", "Util"), Access.Tree)
        {
            // The sample data is a normal distribution created with arguments 5 and 2, sampled
            // 1000 times with an unseeded Random.
            var distro = Types.Random.ContinuousDistribution.CreateNormal(5, 2);
            var randomData = distro.CreateSampling(new Random(), 1000);
            // Samples outside 0 to 10 are dropped, so fewer than 1000 values usually remain and
            // they all lie within that interval.
            randomData = randomData.RemoveAll(x => x < 0 || x > 10);
            // All kept samples go into one tree built from the list.
            PersistentData = Garden.TreeFromList(randomData);

            // Custom palette entries are colour texts joined with '|'; CreateCustomPalette and
            // ShowUserPaletteEditUi both split on that character.
            CustomValues.Set("UserPalette", "Blue 3|Teal 3|Cyan 3|Lime 4");

            Pins = new Pins(this);
        }

        /// <summary>
        /// Deserialising constructor; base state is read first, then the pins are restored from the
        /// same reader.
        /// </summary>
        public HistogramObject(GrasshopperIO.IReader reader)
        : base(reader)
        {
            Pins = new Pins(this, reader);
        }

        /// <summary>
        /// Writes the pin data to the same writer as the base parameter state, so the reader
        /// constructor can restore both.
        /// </summary>
        public override void Store(GrasshopperIO.IWriter writer)
        {
            Pins.Store(writer);
            base.Store(writer);
        }

        /// <summary>
        /// The attributes must be HistogramAttributes for any histogram to appear: ColourAndAssign
        /// and the Palette setter only touch a bundle when the cast succeeds.
        /// </summary>
        protected override IAttributes CreateAttributes() => new HistogramAttributes(this);

        public HistogramStyle Style
        {
            // Stored as an integer under "HistogramStyle"; an object with no stored value draws
            // stacked histograms.
            get => (HistogramStyle)CustomValues.Get("HistogramStyle", (int)HistogramStyle.Stacked);
            set => CustomValues.Set("HistogramStyle", (int)value);
        }

        /// <summary>
        /// Palette choice, stored as an integer under "HistogramPalette" and defaulting to the
        /// full-gamut palette.
        /// </summary>
        public HistogramPalette Palette
        {
            get => (HistogramPalette)CustomValues.Get("HistogramPalette", (int)HistogramPalette.Gamut);
            set
            {
                // Changing the palette only recolours the existing bundle, reusing its histograms;
                // no bucketing is redone.
                CustomValues.Set("HistogramPalette", (int)value);
                // If we have data, then re-colour it.
                if (Attributes is HistogramAttributes atts && atts.Bundle is not null)
                {
                    // One colour is needed per histogram state already in the bundle.
                    var colours = ResolvePalette(atts.Bundle.States.Length);
                    atts.Bundle.Recolour(colours);
                    atts.InvalidateLayout();
                    OnLayoutChanged();
                }
            }
        }

        /// <summary>
        /// Builds the palette for the Custom choice from the stored '|'-separated colour texts, one
        /// colour per entry.
        /// </summary>
        private ExtendingPalette CreateCustomPalette(int count)
        {
            // Parse the custom values into a palette.
            string[] strings = CustomValues.Get("UserPalette", string.Empty).Split('|');
            Color[] colours = new Color[strings.Length];
            for (int i = 0; i < strings.Length; i++)
            {
                var result = Interpret.Colour(Fragments.Create(strings[i], Fragmentation.Default), false);
                // An entry that cannot be read as a colour becomes Pink8 instead of being skipped,
                // so entry positions and histogram colours stay aligned.
                colours[i] = result.Success ? result.Value.ToEto() : OpenColor.Pink8;
            }

            return new ExtendingPalette(colours);
        }

        /// <summary>
        /// The number of buckets that should be used when displaying the histogram.
        /// A positive number indicates a literal count of buckets to use.
        /// A negative number indicates one of the following preset methods:
        /// <list type="table">
        /// <item><term>-1:</term><description>Bar per integer (<see cref="BucketsIntegral"/>)</description></item>
        /// <item><term>-2:</term><description>Bar per integer, centred around integers (<see cref="BucketsIntegralHalf"/>)</description></item>
        /// <item><term>-3:</term><description>Square-root method (<see cref="BucketsSquareRoot"/>)</description></item>
        /// <item><term>-4:</term><description>Cube-root method (<see cref="BucketsCubeRoot"/>)</description></item>
        /// <item><term>-5:</term><description>Sturges method of computing the number of buckets (<see cref="BucketsSturges"/>)</description></item>
        /// <item><term>-6:</term><description>Sturges method, rounded to a "nice" number (<see cref="BucketSturgesRounded"/>)</description></item>
        /// </list>
        /// </summary>
        public int BucketCount
        {
            // Defaults to the Sturges preset when nothing has been stored.
            get => CustomValues.Get("BucketCount", BucketsSturges);
            set
            {
                // Values below the lowest preset are clamped, e.g. setting -10 stores -6 (Sturges
                // Rounded); zero is kept and later yields a single bucket in ComputeAndAssign.
                value = Math.Max(value, BucketSturgesRounded);

                // The comparison uses the getter before the new value is written, so a recompute
                // only happens on an actual change.
                bool changed = BucketCount != value;
                CustomValues.Set("BucketCount", value);
                if (changed)
                {
                    // Rebuilds the histograms from the cached branches of the last solution, then
                    // forces a relayout and redraw.
                    this.ComputeAndAssign(mostRecentData, CancellationToken.None);
                    Attributes.InvalidateLayout();
                    OnLayoutChanged();
                }
            }
        }

        /// <summary>
        /// Gets the value of <see cref="BucketCount"/> as a string.
        /// </summary>
        /// <remarks>
        /// It implements the special case for the preset method values.
        /// </remarks>
        public string BucketCountText
        {
            // Gives the preset name for negative values, the number for positive values, and
            // "Sturges" for zero, which matches the text the bucket count field accepts back.
            get
            {
                switch (BucketCount)
                {
                    case BucketsIntegral:
                        return "Integral";

                    case BucketsIntegralHalf:
                        return "Integral Half";

                    case BucketsSquareRoot:
                        return "Square Root";

                    case BucketsCubeRoot:
                        return "Cube Root";

                    case BucketsSturges:
                        return "Sturges";

                    case BucketSturgesRounded:
                        return "Sturges Rounded";

                    default:
                        return BucketCount > 0 ? BucketCount.ToString() : "Sturges";

                }
            }
        }

        /// <summary>
        /// Lower and upper bounds of the binned range; a NaN bound means that side is taken from
        /// the data in ComputeAndAssign.
        /// </summary>
        public Interval BucketRange
        {
            get
            {
                // Both bounds default to NaN, so a new object uses the full data range on both
                // sides.
                double min = CustomValues.Get("LowerRange", double.NaN);
                double max = CustomValues.Get("UpperRange", double.NaN);
                return new Interval(min, max);
            }
            set
            {
                // Equality that treats two NaNs as equal, which plain == does not, so an unchanged
                // automatic bound is not seen as a change.
                static bool NaNEq(double d, double e)
                {
                    if (double.IsNaN(d) && double.IsNaN(e))
                    {
                        return true;
                    }
                    return d.Equals(e);
                }
                double min = value.T0;
                double max = value.T1;

                // Infinite values and double.MinValue count as "no lower bound" and are stored as
                // NaN; the blank-text case in AppendRangeControls relies on this by passing
                // negative infinity.
                if (double.IsNaN(min) || double.IsInfinity(min) || min == double.MinValue)
                {
                    min = double.NaN;
                }
                // Likewise infinite values and double.MaxValue become an automatic upper bound.
                if (double.IsNaN(max) || double.IsInfinity(max) || max == double.MaxValue)
                {
                    max = double.NaN;
                }

                // Two fixed bounds are put in order, e.g. (8, 2) is stored as (2, 8); with a NaN
                // on one side no sort is possible, so ComputeAndAssign sorts again later.
                if (!double.IsNaN(min) && !double.IsNaN(max))
                {
                    // Sort
                    Maths.Sort(ref min, ref max);
                }

                // Same, so no need to re-assign data.
                Interval existing = BucketRange;
                // Skips writing and recomputing when both bounds equal the stored ones after
                // normalisation.
                if (NaNEq(min, existing.T0) && NaNEq(max, existing.T1))
                {
                    return;
                }

                // The new bounds are written before recomputing because ComputeAndAssign reads
                // them back through the getter.
                CustomValues.Set("LowerRange", min);
                CustomValues.Set("UpperRange", max);
                this.ComputeAndAssign(mostRecentData, CancellationToken.None);
                Attributes.InvalidateLayout();
                OnLayoutChanged();
            }
        }

        #region Lower-level computation.

        /// <summary>
        /// It is possible to specify a particular type of method for computing the number of buckets.
        /// Negative <see cref="BucketCount"/>s correspond to one of them.
        /// </summary>
        public const int BucketsIntegral = -1;
        public const int BucketsIntegralHalf = -2;
        public const int BucketsSquareRoot = -3;
        public const int BucketsCubeRoot = -4;
        public const int BucketsSturges = -5;
        public const int BucketSturgesRounded = -6;

        /// <summary>
        /// Cleaned branches from the last ComputeAndAssign that finished, reused by the BucketCount
        /// and BucketRange setters; null when the last input had no number tree.
        /// </summary>
        IEnumerable<double>[]? mostRecentData = null;

        /// <summary>
        /// Runs after data collection: stores any gradient pin data, bins the numbers for display,
        /// and returns the collected data unchanged so the parameter's output is not altered by the
        /// histogram.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // Bails out before any work if the solution has already been cancelled.
            solution.Token.ThrowIfCancellationRequested();
            IParameter<Types.Colour.Gradient>? gradientParam;
            Tree<Types.Colour.Gradient> gradients;
            // Gradients are stored only when the pin yields a tree with at least one item;
            // otherwise any previously stored array is left as it was.
            if (Pins.GetTree(solution, DisplayGradientPin.Id, out gradientParam, out gradients) && gradients.ItemCount > 0)
            {
                var array = gradients.NonNullItems.ToArray();
                intermediateResult.CustomData.Set("Gradients", array);
                // Also written into the current state, because ResolvePalette reads gradients from
                // State rather than from this intermediate result.
                State?.Data?.CustomData.Set("Gradients", array);
            }

            if (intermediateResult.Tree() is Tree<double> tree)
            {
                // One entry per branch, so each branch becomes its own histogram and gets its own
                // colour.
                var data = new IEnumerable<double>[tree.PathCount];
                for (int i = 0; i < tree.PathCount; i++)
                {
                    Twig<double> twig = tree.Twigs[i];
                    // NaN and infinite values are removed here as well as nulls; they would
                    // otherwise break the range measurement and bucketing.
                    data[i] = twig.NonNullItems.ToArray().RemoveAll(x => double.IsNaN(x) || double.IsInfinity(x));
                }

                this.ComputeAndAssign(data, solution.Token);
            }
            else
            {
                // A result that is not a number tree clears the display.
                this.ComputeAndAssign(null, solution.Token);
            }

            return intermediateResult;
        }

        /// <summary>
        /// Collects inputs as a tree of doubles and wraps it as solution data with the time spent
        /// flattening and converting.
        /// </summary>
        protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
        {
            (Tree<double> tree, TimeSpan timeSpan) = DataTree(solution, stack, inputs);
            return SolutionData.FromData(solution.Id, timeSpan, tree);
        }

        /// <summary>
        /// Merges every source tree into one tree of doubles, returning it with the elapsed time.
        /// </summary>
        private (Tree<double>, TimeSpan) DataTree(Solution solution, CallStack stack, Guid[] inputs)
        {
            var sources = GetAllSourceTrees(solution, stack, inputs);

            // The stopwatch starts after the sources are fetched, so the reported time covers only
            // flattening and conversion.
            Stopwatch sw = Stopwatch.StartNew();

            // Flatten when flagged
            if (Modifiers.Flatten)
            {
                // With the flatten modifier, all sources are merged and flattened into one tree,
                // so the loop below sees one source and every value lands in a single histogram.
                var flat = Garden.MergeITrees(sources);
                sources = new[] { flat.Flatten() };
            }

            // Gather all the resulting data
            var conversionRecord = new ConversionRecord();
            List<Path> paths = new List<Path>();
            List<Twig<double>> twigs = new List<Twig<double>>();

            for (int i = 0; i < sources.Length; i++)
            {
                for (int p = 0; p < sources[i].PathCount; p++)
                {
                    Path path = sources[i].Paths[p];
                    // Items are converted to doubles per twig; conversion problems are noted in
                    // the shared record.
                    Twig<double> converted = sources[i].Twigs[p].TryConvert<double>(solution.Token, conversionRecord);
                    // The source index i is combined with each path so that branches from
                    // different sources are kept under separate paths.
                    paths.Add(i + path);
                    // A twig that fails to convert is kept as an empty twig, so the list of twigs
                    // stays aligned with the list of paths.
                    twigs.Add(converted ?? Twig<double>.Empty);
                }
            }

            var tree = Garden.TreeFromTwigs(new Paths(paths), twigs);
            return (tree, sw.Elapsed);
        }

        /// <summary>
        /// Builds one histogram per branch using the stored range and bucket setting, then colours
        /// and assigns them; callers pass either freshly cleaned solution data or the cached
        /// mostRecentData.
        /// </summary>
        private void ComputeAndAssign(IEnumerable<double>[]? data, CancellationToken token)
        {
            // Handle empty/null input early.
            if (data is null)
            {
                // Null input clears the display and the cache, so later setter changes also
                // produce an empty display.
                ColourAndAssign(null);
                mostRecentData = data;
                return;
            }

            // Define ranges.
            double min = BucketRange.T0;
            double max = BucketRange.T1;
            // Only bounds left as NaN are taken from the data; a fixed bound is kept even if the
            // data lies beyond it.
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                // The data extents are measured only when at least one bound is automatic.
                var extents = MeasureRange(data);
                if (double.IsNaN(min))
                {
                    min = extents.min;
                }
                if (double.IsNaN(max))
                {
                    max = extents.max;
                }
            }

            // Needed because a fixed bound can cross the measured one, e.g. a fixed lower bound of
            // 8 with data ending at 6 gives 8 and 6, sorted to 6 to 8.
            Maths.Sort(ref min, ref max);

            // Create bucket strategy
            Maths.HowManyBuckets? method = null;
            // The delegate receives the range and a count (n) from Maths.Histogram.CreateMultiple
            // and returns how many buckets to use.
            int buckets = BucketCount;
            if (buckets > 0)
            {
                // A positive setting is a literal bucket count, used regardless of range or sample
                // count.
                method = (_, _, _) => buckets;
            }
            else
            {
                switch (buckets)
                {
                    case HistogramObject.BucketsIntegral:
                        // Bounds are widened to whole numbers so every bucket spans exactly one
                        // integer, e.g. data from 0.3 to 9.7 gives 0 to 10.
                        min = Math.Floor(min);
                        max = Math.Ceiling(max);
                        // The lambda's min and max are its own parameters, the values
                        // CreateMultiple passes in; with the 0 to 10 range this yields 10 buckets.
                        method = (min, max, _) => (int)max - (int)min;
                        break;

                    case HistogramObject.BucketsIntegralHalf:
                        // Bounds move to half-integers so buckets centre on integers, e.g. 0.3 to
                        // 9.7 gives -0.5 to 10.5.
                        min = Math.Floor(min + 0.5) - 0.5;
                        max = Math.Ceiling(max - 0.5) + 0.5;
                        // Rounding guards against floating error in the width; the -0.5 to 10.5
                        // range gives 11 buckets centred on 0 through 10.
                        method = (min, max, _) => (int)Math.Round(max - min);
                        break;

                    case HistogramObject.BucketsSquareRoot:
                        // The square root is truncated, e.g. n = 1000 gives 31 buckets.
                        method = (_, _, n) => (int)Math.Sqrt(n);
                        break;

                    case HistogramObject.BucketsCubeRoot:
                        // The cube root is truncated, e.g. n = 1100 gives 10 buckets.
                        method = (_, _, n) => (int)Maths.Cbrt(n);
                        break;

                    case BucketsSturges:
                        method = (min, max, n) => Maths.Histogram.BucketsAccordingToSturges(min, max, n);
                        break;

                    case BucketSturgesRounded:
                        method = (min, max, n) =>
                        {
                            int num = Maths.Histogram.BucketsAccordingToSturges(min, max, n);
                            // Same as Sturges, then the count is passed through
                            // RoundBucketsToNiceNumber.
                            return Maths.Histogram.RoundBucketsToNiceNumber(num);
                        };
                        break;

                    default:
                        // Reached for a stored zero, which the setter allows; everything then
                        // falls into a single bucket.
                        method = (_, _, _) => 1;
                        break;
                }
            }

            // Compute histograms
            var histograms = Maths.Histogram.CreateMultiple(data, min, max, method);
            // Cancellation is checked after the expensive binning so a cancelled solution does not
            // touch the display.
            token.ThrowIfCancellationRequested();

            // Colour and assign to attributes.
            ColourAndAssign(histograms);
            token.ThrowIfCancellationRequested();

            // The cache is updated last, so a cancellation after assignment leaves mostRecentData
            // holding the previous data.
            mostRecentData = data;
        }

        /// <summary>
        /// Pairs each histogram with a palette colour and gives the bundle to the attributes, or
        /// clears the bundle when there is nothing to draw.
        /// </summary>
        private void ColourAndAssign(Maths.Histogram[]? histograms)
        {
            // Null or empty results clear the bundle on the attributes, so the display is
            // cleared.
            if (histograms.IsNullOrEmpty())
            {
                if (Attributes is HistogramAttributes empty)
                {
                    empty.Bundle = null;
                    empty.InvalidateLayout();
                }
                return;
            }

            // The palette is resolved for the number of histograms, and colour i goes to histogram
            // i.
            var palette = ResolvePalette(histograms.Length);
            var colours = new Color[histograms.Length];
            for (int i = 0; i < colours.Length; i++)
            {
                colours[i] = palette[i];
            }

            // The bundle is set only when the attributes are HistogramAttributes; otherwise the
            // histograms are discarded.
            if (Attributes is HistogramAttributes atts)
            {
                atts.Bundle = new HistogramBundle(histograms, colours);
                atts.InvalidateLayout();
            }
        }

        /// <summary>
        /// Chooses colours for the current Palette setting; count is the number of histograms
        /// needing colours.
        /// </summary>
        private ExtendingPalette ResolvePalette(int count)
        {
            // Resolve the required number of colours.
            if (count <= 0)
            {
                // Non-positive counts get a one-colour Pink8 palette.
                return new ExtendingPalette(OpenColor.Pink8);
            }

            ExtendingPalette colours;
            // Each case produces an ExtendingPalette that ColourAndAssign and the Palette setter
            // index by histogram position.
            switch (Palette)
            {
                case HistogramPalette.Gamut:
                    colours = ExtendingPalette.CreateOpenColorPalette();
                    break;

                case HistogramPalette.Custom:
                    colours = CreateCustomPalette(count);
                    break;

                case HistogramPalette.Gradient:
                    Types.Colour.Gradient[]? gradients = null;
                    // Gradients come from the current state, where ProcessResult stored the
                    // gradient pin data.
                    State?.Data?.CustomData.Get("Gradients", out gradients);
                    if (gradients.IsNullOrEmpty())
                    {
                        // With no gradient input the palette falls back to the standard HappyHappy
                        // gradient.
                        gradients = new[] { Types.Colour.StandardGradients.HappyHappy };
                    }

                    // Try to create a palette based on constant colours.
                    var constColours = new Color[gradients.Length];
                    // If every gradient is constant, each one supplies one palette entry, e.g.
                    // three single-colour gradients give a three-colour palette; one non-constant
                    // gradient cancels this.
                    for (int i = 0; i < gradients.Length; i++)
                    {
                        if (gradients[i].IsConstant(out var col))
                        {
                            constColours[i] = col.ToEto();
                        }
                        else
                        {
                            constColours = null;
                            break;
                        }
                    }

                    // Otherwise the first gradient alone is sampled into count colours and any
                    // further gradients are ignored.
                    if (constColours is null)
                    {
                        // Fallback to evaluating the first gradient.
                        colours = ExtendingPalette.CreateGradientPalette(gradients[0], count);
                    }
                    else
                    {
                        colours = new ExtendingPalette(constColours);
                    }

                    break;

                default:
                    // Unrecognised palette values colour every histogram Pink8.
                    colours = new ExtendingPalette(ArrayEx.Create(OpenColor.Pink8, count));
                    break;
            }
            return colours;
        }

        /// <summary>
        /// Smallest and largest value over all branches; with no values at all it returns positive
        /// infinity and negative infinity.
        /// </summary>
        private static (double min, double max) MeasureRange(IEnumerable<double>[] data)
        {
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;

            foreach (var branch in data)
            {
                foreach (double value in branch)
                {
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }

            return (min, max);
        }

        #endregion
        #region IPinCushion.

        /// <summary>
        /// The gradient pin is the only pin this object supports; ProcessResult reads it and the
        /// Gradient palette uses it.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return DisplayGradientPin.Id;
            }
        }

        public Pins Pins { get; }

        #endregion
        #region Special Input Panel.

        /// <summary>
        /// Builds the input panel; the order of calls is the order in which the sections appear.
        /// </summary>
        public override void AppendToInputPanel(InputPanel panel)
        {
            AppendUserNameInput(panel);
            AppendStateInput(panel, true, false);
            AppendStyle(panel);
            AppendColouring(panel);
            AppendBarControls(panel);
            AppendRangeControls(panel);
            AppendExpressionModifier(panel);
        }

        /// <summary>
        /// Adds a row of radio toggles, one per histogram style.
        /// </summary>
        private void AppendStyle(InputPanel panel)
        {
            using (panel.BeginCategory("Display"))
            {
                var bar = new Bar();
                // The bar is made 1.5 times taller than its default element height.
                bar.ElementHeight = (int)(bar.ElementHeight * 1.5);
                bar.Style = bar.Style.WithCategories();

                string rOccluded = "Style.Style.Occluded Histogram//Bars of later histograms fully cover bars of earlier ones.";
                string rOverlap = "Style.Style.Overlapping Histogram//Bars of earlier histograms can be seen through bars of later ones.";
                string rSorted = "Style.Style.Sorted Histogram//Shorter bars are drawn on top of longer bars.";
                string rStacked = "Style.Style.Stacked Histogram//Bars are stacked on top of each other.";
                string rBoxPlot = "Style.Style.Box Plot//Numeric data are drawn as box-plots instead of histograms.";

                var iconOccluded = AbstractIcon.FromName("HistogramOcclude");
                var iconOverlap = AbstractIcon.FromName("HistogramOverlap");
                var iconSorted = AbstractIcon.FromName("HistogramSorted");
                var iconStacked = AbstractIcon.FromName("HistogramStacked");
                var iconBoxPlot = AbstractIcon.FromName("HistogramBoxplot");

                // Each toggle acts only when switched on, then sets the style and forces relayout
                // and redraw, since the style is read only at draw time.
                bar.AddRadioToggle(
                    iconOccluded, rOccluded, Style == HistogramStyle.Occlude,
                    arg =>
                    {
                        if (arg)
                        {
                            Style = HistogramStyle.Occlude;
                            Attributes?.InvalidateLayout();
                            OnLayoutChanged();
                        }
                    });

                bar.AddRadioToggle(
                    iconOverlap, rOverlap, Style == HistogramStyle.Overlap,
                    arg =>
                    {
                        if (arg)
                        {
                            Style = HistogramStyle.Overlap;
                            Attributes?.InvalidateLayout();
                            OnLayoutChanged();
                        }
                    });

                bar.AddRadioToggle(
                    iconSorted, rSorted, Style == HistogramStyle.Sorted,
                    arg =>
                    {
                        if (arg)
                        {
                            Style = HistogramStyle.Sorted;
                            Attributes?.InvalidateLayout();
                            OnLayoutChanged();
                        }
                    });

                bar.AddRadioToggle(
                    iconStacked, rStacked, Style == HistogramStyle.Stacked,
                    arg =>
                    {
                        if (arg)
                        {
                            Style = HistogramStyle.Stacked;
                            Attributes?.InvalidateLayout();
                            OnLayoutChanged();
                        }
                    });

                bar.AddRadioToggle(
                    iconBoxPlot, rBoxPlot, Style == HistogramStyle.BoxPlot,
                    arg =>
                    {
                        if (arg)
                        {
                            Style = HistogramStyle.BoxPlot;
                            Attributes?.InvalidateLayout();
                            OnLayoutChanged();
                        }
                    });

                panel.Add(new BarControl(bar));
            }
        }

        /// <summary>
        /// Adds palette radio toggles plus a button that opens the custom palette editor.
        /// </summary>
        private void AppendColouring(InputPanel panel)
        {
            using (panel.BeginCategory("Display"))
            {
                var bar = new Bar();
                bar.Style = bar.Style.WithCategories();

                string rSpectral = "Palette.Palette.Spectral//Colours for histograms are picked from the full colour gamut.";
                string rGradient = "Palette.Palette.Gradient//Colours of histograms are picked from a gradient.";
                string rCustom = "Palette.Palette.Custom//Apply user-defined colours.";

                string rEdit = "Palette.Palette.Edit Custom…//Edit the custom colour palette.";

                var iconGamut = AbstractIcon.FromName("HistogramGamut");
                var iconGradient = AbstractIcon.FromName("HistogramGradient");
                var iconUser = AbstractIcon.FromName("HistogramUserPalette");

                var iconEdit = AbstractIcon.FromName("HistogramEditPalette");
                
                // These handlers just assign Palette; its setter already recolours and relayouts.
                var r1 = bar.AddRadioToggle(
                    iconGamut, rSpectral, Palette == HistogramPalette.Gamut,
                    arg =>
                    {
                        if (arg)
                        {
                            Palette = HistogramPalette.Gamut;
                        }
                    });
                r1.OnColour = OpenColor.Orange1;

                var r2 = bar.AddRadioToggle(
                    iconGradient, rGradient, Palette == HistogramPalette.Gradient,
                    arg =>
                    {
                        if (arg)
                        {
                            Palette = HistogramPalette.Gradient;
                        }
                    });
                r2.OnColour = OpenColor.Orange2;

                var r3 = bar.AddRadioToggle(
                    iconUser, rCustom, Palette == HistogramPalette.Custom,
                    arg =>
                    {
                        if (arg)
                        {
                            Palette = HistogramPalette.Custom;
                        }
                    });
                r3.OnColour = OpenColor.Orange3;

                // The edit button opens the editor without switching the palette to Custom.
                bar.AddPushButton(
                    iconEdit, rEdit, () =>
                    {
                        ShowUserPaletteEditUi();
                    });

                panel.Add(new BarControl(bar));
            }

        }

        /// <summary>
        /// Adds a text field for the bucket count and a button offering the preset methods.
        /// </summary>
        private void AppendBarControls(InputPanel panel)
        {
            using (panel.BeginCategory("Statistics"))
            {
                string rCount = "Bars.Bars.Bar Count//Number of bars to display, or the name of a preset method.";

                // The field starts from BucketCountText, so presets show as names and literal
                // counts as numbers.
                var text = new TextField(null, rCount, BucketCountText)
                {
                    Placeholder = "Sturges"
                };
                text.TextChanged += (a, _) =>
                {
                    // Check if we have an integer value, otherwise attempt parse as method.
                    string content = text.Text.Text.Trim();
                    // Plain integers are parsed first with invariant culture, so typing "-3" also
                    // selects square root and "-9" is clamped to Sturges Rounded by the setter.
                    if (int.TryParse(content, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out int number))
                    {
                        BucketCount = number;
                        return;
                    }
                    // Lower-case and remove common characters that might exist.
                    content = content.ToLowerInvariant();
                    // Spaces and hyphens are removed, e.g. "Square-Root" becomes "squareroot".
                    content = content.Replace(" ", string.Empty);
                    content = content.Replace("-", string.Empty);
                    // "sturges" itself has no case and falls to the default, which selects
                    // Sturges.
                    switch (content)
                    {
                        case "sturgesrounded":
                            BucketCount = BucketSturgesRounded;
                            break;

                        case "integer":
                        case "integral":
                            BucketCount = BucketsIntegral;
                            break;

                        case "integerhalf":
                        case "integralhalf":
                            BucketCount = BucketsIntegralHalf;
                            break;

                        case "root":
                        case "sqrt":
                        case "square":
                        case "squareroot":
                            BucketCount = BucketsSquareRoot;
                            break;

                        case "cuberoot":
                        case "cube":
                        case "cbrt":
                            BucketCount = BucketsCubeRoot;
                            break;

                        default:
                            // Any unrecognised text, including blank, selects Sturges.
                            BucketCount = BucketsSturges;
                            break;
                    }
                };

                // The menu writes a preset name into the text field; after lowercasing and
                // removing spaces each name matches a case above, e.g. "Integral Half" becomes
                // "integralhalf".
                PushButton methodSelect = new PushButton(
                    AbstractIcon.FromName("HistogramMethod"),
                    "Bars.Bars.Method//Select one of the available methods.",
                    () =>
                    {
                        void SetMethod(string method)
                        {
                            text.SetText(method);
                            text.Bar.Invalidate();
                        }

                        ContextMenu menu = new ContextMenu();

                        menu.AddItem(Cmd.Create("Integral", "Create bars between all integers.", (_, _) => SetMethod("Integral")));
                        menu.AddItem(Cmd.Create("Integral Half", "Create bars centred at integers.", (_, _) => SetMethod("Integral Half")));
                        menu.AddItem(Cmd.Create("Square Root", "Number of bars equals the square root of all samples.", (_, _) => SetMethod("Square Root")));
                        menu.AddItem(Cmd.Create("Cube Root", "Number of bars equals the cube root of all samples.", (_, _) => SetMethod("Cube Root")));
                        menu.AddItem(Cmd.Create("Sturges", "Use Sturges' algorithm to compute the number of bars.", (_, _) => SetMethod("Sturges")));
                        menu.AddItem(Cmd.Create("Sturges Rounded", "Use Sturges' algorithm and round the number of bars to a \"nice\" integer.", (_, _) => SetMethod("Sturges Rounded")));

                        menu.Show();
                    });
                panel.AddBar(true, text, methodSelect);
            }
        }

        /// <summary>
        /// Adds a text field for the bucket range in "a to b" form and a button that restores the
        /// automatic range.
        /// </summary>
        private void AppendRangeControls(InputPanel panel)
        {
            using (panel.BeginCategory("Statistics"))
            {
                string rCount = "Range.Range.Range//Numeric range to sample using `a to b` notation, or leave blank to use the full data range.";
                string lower = "min";
                string upper = "max";
                var existingRange = BucketRange;
                // Fixed bounds are shown in round-trip invariant format, automatic ones as "min"
                // and "max".
                if (!double.IsNaN(existingRange.T0))
                {
                    lower = existingRange.T0.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!double.IsNaN(existingRange.T1))
                {
                    upper = existingRange.T1.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                }

                var text = new TextField(null, rCount, lower + " to " + upper)
                {
                    Placeholder = "min to max"
                };
                text.TextChanged += (_, __) =>
                {
                    string content = text.Text.Text.Trim().ToLowerInvariant();
                    // Blank text passes an infinite interval, which the BucketRange setter turns
                    // into two NaN bounds, i.e. a fully automatic range.
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        BucketRange = new Interval(double.NegativeInfinity, double.PositiveInfinity);
                        return;
                    }

                    // The text is split on " to " with spaces on both sides, and any result other
                    // than two parts is ignored, e.g. "2 to 8" gives (2, 8) while "2-8" changes
                    // nothing.
                    var parts = content.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        lower = parts[0].Trim();
                        upper = parts[1].Trim();

                        // Each side is parsed on its own, so "min to 5" fixes only the upper bound
                        // at 5.
                        double min = ParseBound(parts[0]);
                        double max = ParseBound(parts[1]);
                        BucketRange = new Interval(min, max);
                    }
                };

                // Writing "min to max" parses to two NaN bounds, which restores the automatic
                // range.
                PushButton methodSelect = new PushButton(
                    AbstractIcon.FromName("HistogramMethod"),
                    "Range.Range.Automatic//Revert to the automatic range.",
                    () =>
                    {
                        text.SetText("min to max");
                    });
                panel.AddBar(true, text, methodSelect);
            }
        }

        /// <summary>
        /// The user-facing palette editing command form.
        /// </summary>
        private Form? _paletteEditForm;

        /// <summary>
        /// Opens a floating window with a colour grid seeded from the stored user palette; each
        /// edit rewrites the palette and recolours the display.
        /// </summary>
        private void ShowUserPaletteEditUi()
        {
            // Create the form.
            string[] strings = CustomValues.Get("UserPalette", String.Empty).Split('|');
            // Without a colour type assistant the grid cannot be built, so no editor appears.
            var presets = Types.Assistant.TypeAssistantServer.Find<Types.Colour.Colour>();
            if (presets is null)
            {
                return;
            }
            // Stored entries become items on path zero; blank or unparseable entries are skipped
            // here, unlike CreateCustomPalette, which keeps them as Pink8.
            var tree = Garden.TreeEmpty<Types.Colour.Colour>();
            foreach (string txt in strings)
            {
                if (!string.IsNullOrWhiteSpace(txt))
                {
                    var col = Interpret.Colour(Fragments.Create(txt, Fragmentation.Default), false);
                    if (col.Success)
                    {
                        tree = tree.Add(Path.Zero, col.Value);
                    }
                }
            }

            var grid = new GridControl(tree, presets);
            var size = grid.IdealSize;
            // One flag per opened editor, so all edits in one window share a single undo record.
            bool undo = true;

            void UpdatePalette(object? sender, EventArgs? e)
            {
                // Record an undo action only for the first modification.
                if (undo)
                {
                    undo = false;
                    // The undo record is created before the new palette text is written below.
                    AddUndoRecord(new VerbNoun("Edit", "Palette"), new CustomValueAction(this, "UserPalette", Effects.ExpireSolution));
                }

                // Blank entries are left out, so an empty grid stores an empty palette string.
                List<string> colours = new List<string>();
                foreach (var entry in grid.Entries)
                {
                    if (entry is DataEntry d && !string.IsNullOrWhiteSpace(d.ItemT.Text))
                    {
                        colours.Add(d.ItemT.Text);
                    }
                }
                // Entry texts are stored as written, joined with '|', the format
                // CreateCustomPalette parses.
                CustomValues.Set("UserPalette", string.Join("|", colours));

                // Re-assign so the on-screen colours are correct.
                Palette = Palette;
            }

            // Grid edits call UpdatePalette.
            grid.StateModified += UpdatePalette;

            // The window is centred on the mouse, uses the utility style on Windows and is owned
            // by the editor or the host window.
            _paletteEditForm = new Form
            {
                Location = Mouse.Position.Move(-size / 2).ToPoint(),
                ClientSize = size,
                MinimumSize = new Size(200, 100),
                ShowActivated = true,
                ShowInTaskbar = false,
                Title = "Custom Palette in '" + Nomen.Name + "'",
                Content = grid,
                WindowStyle = Rhino.Runtime.HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
                Owner = Editor.ThisOrRhino
            };

            // When the form closes, remove the event(s).
            void OnClose(object? sender, EventArgs e)
            {
                // Clean up the event.
                try
                {
                    // The handler removes itself from the closed form.
                    if (sender is Form form)
                    {
                        form.Closed -= OnClose;
                    }
                    // The field is cleared only if it still points to this form, since a later
                    // call may have replaced it with a new editor.
                    if (sender == _paletteEditForm)
                    {
                        _paletteEditForm = null;
                    }
                }
                catch { }
            }
            // Subscribed before Show so the close handler is in place as soon as the window
            // appears.
            _paletteEditForm.Closed += OnClose;

            // Show the form.
            _paletteEditForm.Show();
        }

        /// <summary>
        /// Reads one side of the range text; NaN means "automatic" for that side.
        /// </summary>
        internal static double ParseBound(string t)
        {
            // NOTE: user can "clear" the bounds by entering min, max, or auto.
            string tlo = t.Trim().ToLowerInvariant();
            // The keywords min, max, auto, lower and upper all return NaN, leaving that bound
            // automatic.
            if (tlo == "min" || tlo == "max" || tlo == "auto" || tlo == "lower" || tlo == "upper")
            {
                return double.NaN;
            }

            // Other text is parsed with invariant culture and float style, e.g. "1e3" gives 1000;
            // unparseable text also yields NaN, so a typo makes the bound automatic.
            if (double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out double value))
            {
                return value;
            }

            // Can't determine.
            return double.NaN;
        }

        #endregion
    }
}
