/*
 * Draws number sequences as line graphs inside a resizable canvas parameter. When the data is
 * solved, each non-empty branch becomes a QuickGraphSequence. Values that are null, NaN or
 * infinite split the sequence into QuickGraphElement runs. The attributes combine every sequence
 * into one shared index and value range and build one QuickGraphMapping from that range and the
 * drawing frame. That mapping turns (index, value) pairs into screen points for both the grid and
 * the curves. Each element caches its screen points and recomputes them only when the mapping
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Eto.Drawing;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.UI.Attributes;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Random;
using Grasshopper.UI;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;

using GrasshopperIO;

namespace Grasshopper.Parameters.Special
{
    /// <summary>
    /// One unbroken run of finite values, starting at FirstIndex within its sequence. It remembers
    /// the absolute indices of its lowest and highest values so it can mark them when drawn.
    /// </summary>
    internal sealed class QuickGraphElement
    {
        public QuickGraphElement(int index, double[] values)
        {
            // A null or empty array throws here, so every element holds at least one value.
            if (values.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(values));
            }

            _values = values;
            FirstIndex = index;
            LastIndex = FirstIndex + _values.Length - 1;
            MinimumIndex = index;
            MaximumIndex = index;

            if (values.Length == 0)
            {
                return;
            }

            // Finds the first occurrence of each extreme, because the comparisons are strict.
            // Example: index 10 with values {3, 1, 5, 1} gives MinimumIndex 11 and MaximumIndex
            // 12. The else is safe because element 0 already seeds both the minimum and the
            // maximum.
            var min = values[0];
            var max = values[0];
            for (var i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                    MinimumIndex = index + i;
                }
                else
                    if (values[i] > max)
                    {
                        max = values[i];
                        MaximumIndex = index + i;
                    }
            }
        }

        private int FirstIndex { get; }

        private int LastIndex { get; }

        private int MinimumIndex { get; }

        private int MaximumIndex { get; }

        /// <summary>
        /// The indices are absolute, so FirstIndex is subtracted to get back a position within
        /// _values.
        /// </summary>
        private double MinimumValue => _values[MinimumIndex - FirstIndex];

        private double MaximumValue => _values[MaximumIndex - FirstIndex];

        private readonly Double[] _values;

        /// <summary>
        /// Screen points for _values, in the same order, valid for _cachedMapping.
        /// </summary>
        private PointF[] _cachedTrack;
        private QuickGraphMapping _cachedMapping;

        public void Draw(Context context, Pen edge, QuickGraphMapping mapping)
        {
            // On first use the array is allocated and the cached mapping is reset. The track is
            // only rebuilt by the comparison below.
            if (_cachedTrack is null)
            {
                _cachedMapping = default;
                _cachedTrack = new PointF[_values.Length];
            }
            
            // Remapping is skipped while the mapping is unchanged, so repeated redraws of the same
            // layout reuse the points.
            if (mapping != _cachedMapping)
            {
                _cachedMapping = mapping;
                for (var i = 0; i < _values.Length; i++)
                {
                    _cachedTrack[i] = mapping.Map(FirstIndex + i, _values[i]);
                }
            }

            // A single value cannot form a polyline, so it is drawn as a circle whose radius is
            // twice the pen thickness.
            if (_cachedTrack.Length == 1)
            {
                context.Graphics.DrawCircle(edge, new CircleF(_cachedTrack[0], edge.Thickness * 2f));
                return;
            }

            // Screen Y grows downward, so the minimum marker sits 5 pixels below its point and the
            // maximum marker 5 pixels above.
            var min = _cachedTrack[MinimumIndex - FirstIndex].Move(0f, 5f);
            var max = _cachedTrack[MaximumIndex - FirstIndex].Move(0f, -5f);

            // Each arrow is an 8-pixel segment that starts further out and ends at the offset
            // point, so both markers point toward the curve.
            context.Graphics.DrawArrow(edge, new LineF(min.Move(0, 8f), min), 2f);
            context.Graphics.DrawArrow(edge, new LineF(max.Move(0, -8f), max), 2f);
            context.Graphics.DrawLines(edge, _cachedTrack);
        }
    }

    /// <summary>
    /// A linear map from (index, value) to frame coordinates. It also serves as the cache key that
    /// decides whether elements must recompute their points.
    /// </summary>
    internal readonly struct QuickGraphMapping : IEquatable<QuickGraphMapping>
    {
        private readonly float _x0;
        private readonly float _y0;

        private readonly float _i2x;
        private readonly float _v2y;

        /// <summary>
        /// Index 0 maps to frame.Left and maximumIndex maps to frame.Right. The value minimum maps
        /// to frame.Bottom and maximum maps to frame.Top. The caller must keep maximumIndex above
        /// zero and maximum above minimum, or the scale factors divide by zero.
        /// </summary>
        public QuickGraphMapping(double minimum, double maximum, int maximumIndex, RectangleF frame)
        {
            Frame = frame;

            _x0 = frame.Left;
            _i2x = frame.Width / maximumIndex;

            _v2y = -frame.Height / (float)(maximum - minimum);
            // Worked example: bottom 100, height 100, minimum -1, maximum 1. This gives _v2y = -50
            // and _y0 = 50. Value 1 then maps to 50 - 50 = 0, the top of the frame.
            _y0 = frame.Bottom - (float)minimum * _v2y;
        }

        /// <summary>
        /// Exact float comparison of all four factors and the frame. Any tiny layout change
        /// therefore counts as a new mapping.
        /// </summary>
        public static bool operator ==(QuickGraphMapping a, QuickGraphMapping b)
        {
            if (a._x0 != b._x0)
            {
                return false;
            }
            if (a._y0 != b._y0)
            {
                return false;
            }
            if (a._i2x != b._i2x)
            {
                return false;
            }
            if (a._v2y != b._v2y)
            {
                return false;
            }
            return a.Frame.Equals(b.Frame);
        }

        public static bool operator !=(QuickGraphMapping a, QuickGraphMapping b)
        {
            if (a._x0 != b._x0)
            {
                return true;
            }
            if (a._y0 != b._y0)
            {
                return true;
            }
            if (a._i2x != b._i2x)
            {
                return true;
            }
            if (a._v2y != b._v2y)
            {
                return true;
            }
            return !a.Frame.Equals(b.Frame);
        }

        /// <summary>
        /// Built from the same fields the equality operators compare, so equal mappings produce
        /// equal hash codes.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return $"{Frame}{_x0}{_y0}{_i2x}{_v2y}".GetHashCode();
        }

        public override Boolean Equals(Object obj)
        {
            if (obj is QuickGraphMapping mapping)
            {
                return Equals(mapping);
            }
            return false;
        }

        public Boolean Equals(QuickGraphMapping other)
        {
            return this == other;
        }

        public RectangleF Frame { get; }

        /// <summary>
        /// The reciprocal of the horizontal pixels per index step.
        /// </summary>
        public Double ValuesPerPixel => 1d / _i2x;

        /// <summary>
        /// Example: left 0 and width 200 with maximumIndex 4 gives _i2x = 50. Index 2 then maps to
        /// x = 100.
        /// </summary>
        public PointF Map(Int32 index, Double value)
        {
            var x = _x0 + index * _i2x;
            var y = _y0 + (Single)(value * _v2y);

            return new PointF(x, y);
        }
    }

    /// <summary>
    /// One branch of numbers, split into drawable runs, with its own value range and last index.
    /// </summary>
    internal sealed class QuickGraphSequence
    {
        private readonly QuickGraphElement[] _elements;

        /// <summary>
        /// The values array is edited in place, with nulls and infinities replaced by NaN. A nulls
        /// array that is present must have the same length as values.
        /// </summary>
        public QuickGraphSequence(double[] values, bool[] nulls = null)
        {
            if (values.IsNullOrEmpty())
            {
                throw new ArgumentException("Values array may not be empty.");
            }

            NullsToNaNs(values, nulls);

            MinimumValue = double.PositiveInfinity;
            MaximumValue = double.NegativeInfinity;

            MaximumIndex = values.Length - 1;

            var elements = new List<QuickGraphElement>();
            // Starts at 0 so a run that begins at index 0 needs no reset. After each gap it
            // becomes -1 until the next finite value records where the new run starts.
            var section = 0;
            var cache = new List<double>(values.Length);
            // The loop runs one step past the end. The index == Length test closes the last run,
            // and short-circuit evaluation keeps values[index] from being read out of range.
            for (var index = 0; index <= values.Length; index++)
            {
                if (index == values.Length || double.IsNaN(values[index]))
                {
                    if (cache.Count > 0)
                    {
                        elements.Add(new QuickGraphElement(section, cache.ToArray()));
                    }

                    // Example: {1, NaN, 2, 3} yields elements (0, [1]) and (2, [2, 3]), with
                    // minimum 1 and maximum 3.
                    section = -1;
                    cache.Clear();
                    continue;
                }

                if (section < 0)
                {
                    section = index;
                    cache.Clear();
                }

                var value = values[index];

                cache.Add(value);

                MinimumValue = Math.Min(MinimumValue, value);
                MaximumValue = Math.Max(MaximumValue, value); ;
            }

            // Only true when no finite value was seen. The NaN range tells the attributes to
            // ignore this sequence.
            if (MinimumValue > MaximumValue)
            {
                MinimumValue = double.NaN;
                MaximumValue = double.NaN;
            }

            _elements = elements.ToArray();
        }

        /// <summary>
        /// Without a null mask, only infinities are turned into gaps. With a mask, flagged entries
        /// are turned into gaps as well.
        /// </summary>
        private static void NullsToNaNs(double[] values, bool[] nulls)
        {
            if (nulls.IsNullOrEmpty())
            {
                for (var i = 0; i < values.Length; i++)
                {
                    if (double.IsInfinity(values[i]))
                    {
                        values[i] = double.NaN;
                    }
                }

                return;
            }

            if (values.Length != nulls.Length)
            {
                throw new ArgumentException("Value and null arrays must be of the same size.");
            }

            for (var i = 0; i < values.Length; i++)
            {
                if (nulls[i] || double.IsInfinity(values[i]))
                {
                    values[i] = double.NaN;
                }
            }
        }

        public double MinimumValue { get; }

        public double MaximumValue { get; }

        /// <summary>
        /// Always the last array position, even when trailing values are gaps. Graphs of different
        /// branches therefore line up by index.
        /// </summary>
        public int MaximumIndex { get; }

        public void Draw(Context context, Pen edge, QuickGraphMapping mapping)
        {
            foreach (var element in _elements)
            {
                element.Draw(context, edge, mapping);
            }
        }
    }

    /// <summary>
    /// Canvas attributes that own the sequences and the shared range used for drawing.
    /// ProcessResult assigns the sequences and Draw reads them.
    /// </summary>
    public sealed class QuickGraphAttributes : ResizableAttributes<QuickGraphObject>, IParameterAttributes, IAttributes
    {
        private QuickGraphMapping _mapping;
        private QuickGraphSequence[] _sequences = new QuickGraphSequence[0];

        /// <summary>
        /// The defaults give a usable range of 0 to 1 by index and -1 to 1 by value until data
        /// arrives.
        /// </summary>
        public QuickGraphAttributes(QuickGraphObject owner) : base(owner, new SizeF(64, 64), new SizeF(10000, 10000))
        {
            MaxIndex = 1;
            MinValue = -1d;
            MaxValue = 1d;
        }

        IParameter IParameterAttributes.Owner => Owner;

        /// <summary>
        /// Setting this recomputes MaxIndex, MinValue and MaxValue across all sequences. Assigning
        /// null is treated as an empty array.
        /// </summary>
        internal QuickGraphSequence[] Sequences
        {
            get { return _sequences; }
            set
            {
                if (value is null)
                {
                    value = new QuickGraphSequence[0];
                }

                // Assigning the same array instance again skips the recompute.
                if (_sequences == value)
                {
                    return;
                }

                _sequences = value;

                MaxIndex = 1;
                MinValue = double.MaxValue;
                MaxValue = double.MinValue;

                // Sequences made entirely of gaps carry a NaN range and are left out. MaxIndex
                // never falls below 1, which keeps the mapping's X scale finite.
                foreach (var sequence in value)
                {
                    if (double.IsNaN(sequence.MinimumValue))
                    {
                        continue;
                    }

                    MaxIndex = Math.Max(MaxIndex, sequence.MaximumIndex);
                    MinValue = Math.Min(MinValue, sequence.MinimumValue);
                    MaxValue = Math.Max(MaxValue, sequence.MaximumValue);
                }

                // Adds 10% headroom on each side. For example, 0 to 10 becomes -1 to 11.
                if (MinValue < MaxValue)
                {
                    var expand = 0.1d * (MaxValue - MinValue);

                    MinValue -= expand;
                    MaxValue += expand;
                }
                else
                {
                    // Reached when no sequence has finite values or when every value is equal. The
                    // NaN range makes the grid and the curves skip drawing.
                    MinValue = double.NaN;
                    MaxValue = double.NaN;
                }
            }
        }

        private int MaxIndex { get; set; }

        private double MinValue { get; set; }

        private double MaxValue { get; set; }

        /// <summary>
        /// Clearing the mapping here keeps a stale layout from persisting. DrawSequences builds a
        /// fresh one on each draw.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();
            _mapping = default;
        }

        public PointF Inlet => Bounds.MiddleLeft;
        public PointF Outlet => Bounds.MiddleRight;

        public Boolean HasInlet => true;
        public Boolean HasOutlet => true;

        /// <summary>
        /// The plugs are added before the capsule is drawn. The grid and the curves are clipped to
        /// the inner frame, and the border is drawn after the clip is reset so it stays fully
        /// visible.
        /// </summary>
        protected override void Draw(Context context, Skin skin, Capsule capsule)
        {
            var shade = skin.Shades[Owner];
            var frame = capsule.Slab.Apex.AdjustSides(-6f);

            capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
            capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);

            context.Graphics.SetClip(frame);
            DrawGrid(context, shade, frame);
            DrawSequences(context, skin, frame);
            context.Graphics.ResetClip();

            DrawFrame(context, shade, frame);
        }

        private void DrawGrid(Context context, Shade shade, RectangleF frame)
        {
            var minimum = MinValue;
            var maximum = MaxValue;
            var maximumIndex = MaxIndex;

            if (double.IsNaN(minimum))
            {
                return;
            }
            var grid = OrthoGrid.DefaultTight;

            grid = grid.WithAxisColours(grid.XLines.MajorColour, grid.YLines.MajorColour);
            // The grid uses the same index and value ranges as the mapping, so its lines line up
            // with the plotted points.
            grid.Setup(frame, (0d, maximumIndex), (minimum, maximum));
            grid.Draw(context, GridElements.All);
        }

        private void DrawSequences(Context context, Skin skin, RectangleF frame)
        {
            var minimum = MinValue;
            var maximum = MaxValue;
            var maximumIndex = MaxIndex;

            if (double.IsNaN(minimum))
            {
                return;
            }
            // Rebuilt on every draw from the current frame. Elements then compare it with their
            // cached mapping and remap only when it differs.
            _mapping = new QuickGraphMapping(minimum, maximum, maximumIndex, frame);
            var sequences = Sequences;

            if (sequences.IsNullOrEmpty())
            {
                return;
            }

            // Spreads the gradient over the sequence positions, so each branch gets its own colour
            // in order.
            var palette = StandardGradients.HappyHappy.Remap(0d, sequences.Length - 1d);

            for (var i = 0; i < sequences.Length; i++)
            {
                // One darkened, 2-pixel pen per sequence, disposed after that sequence is drawn.
                using (var pen = new Pen(palette.ColourAt(i).Darken(0.2f), 2f))
                {
                    pen.LineJoin = PenLineJoin.Round;
                    sequences[i].Draw(context, pen, _mapping);
                }
            }
        }

        private void DrawFrame(Context context, Shade shade, RectangleF frame)
        {
            context.Graphics.DrawRectangle(shade.Edge, frame);
        }
    }

    [IoId("00000000-DFA2-464E-A6C5-CE2E0F3D7CE7")]
    public sealed class QuickGraphObject : Parameter<Double>, ISolutionPriority
    {
        public QuickGraphObject() : base("Params.Util.Quick Graph//A graphical representation of number sequences.", Access.Tree)
        {
            // The default data is 100 samples of the standard normal density between -4 and 4,
            // with a little random noise added.
            var normal = ContinuousDistribution.CreateNormal(0d, 1d);
            var values = FloatingPointExtensionMethods.ArrayTo(-4d, 4d, 100);

            values = values.Convert(normal.ProbabilityAt);

            var random = new Random();

            for (var i = 0; i < values.Length; i++)
            {
                // The noise bound grows with position. At i = 50 of 100, p = 0.005, so that sample
                // moves by up to ±0.005.
                var p = 0.01d * i / values.Length;

                values[i] += random.NextDouble(-p, p);
            }

            PersistentData = Garden.TreeFromList(values);
        }

        public QuickGraphObject(IReader reader) : base(reader)
        {
        }

        protected override IAttributes CreateAttributes()
        {
            return new QuickGraphAttributes(this);
        }

        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            solution.Token.ThrowIfCancellationRequested();

            // Each twig with items becomes one sequence. The tree is handed on unchanged, so the
            // parameter also passes its data through.
            var target = intermediateResult.Tree() as Tree<double>;
            var sequences = new List<QuickGraphSequence>(target.PathCount);

            foreach (var twig in target.AllTwigs)
            {
                var values = twig.ToItemArray(ToArrayMethod.Always);
                // Empty twigs are skipped, including branches that failed conversion.
                // QuickGraphSequence would throw on them.
                if (values.IsNullOrEmpty())
                {
                    continue;
                }
                sequences.Add(new QuickGraphSequence(values, twig.ToNullArray(ToArrayMethod.IfExists)));
            }
            solution.Token.ThrowIfCancellationRequested();

            var attributes = (QuickGraphAttributes)Attributes;

            // Invalidate follows the assignment so the canvas redraws with the new range.
            attributes.Sequences = sequences.ToArray();
            Attributes.Invalidate();

            return intermediateResult;
        }

        protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
        {
            var (tree, duration) = GraphTree(solution, stack, inputs);

            return SolutionData.FromData(solution.Id, duration, tree);
        }

        private (Tree<double> Tree, TimeSpan Duration) GraphTree(Solution solution, CallStack stack, Guid[] inputs)
        {
            var trees = GetAllSourceTrees(solution, stack, inputs);
            // The stopwatch starts after the source trees are fetched. The reported duration
            // therefore covers only flattening and conversion.
            var gctimer = Stopwatch.StartNew();

            // With Flatten set, all sources merge into one tree and then into one branch, which
            // gives a single sequence.
            if (Modifiers.Flatten)
            {
                var flattened = Garden.MergeITrees(trees);
                trees = new[] { flattened.Flatten() };
            }

            // Convert input trees to run-time double trees.
            var record = new ConversionRecord();
            var paths = new List<Path>();
            var twigs = new List<Twig<double>>();

            for (var i = 0; i < trees.Length; i++)
            {
                for (var j = 0; j < trees[i].PathCount; j++)
                {
                    var source = trees[i].Paths[j];
                    var target = trees[i].Twigs[j].TryConvert<double>(solution.Token, record);

                    // Each path is combined with its source index i, which keeps branches from
                    // different sources apart.
                    paths.Add(i + source);
                    // A branch that fails to convert still keeps its path as an empty twig.
                    // Empty twigs are skipped when the sequences are built.
                    twigs.Add(target ?? Twig<double>.Empty);
                }
            }

            return (Garden.TreeFromTwigs(new Paths(paths), twigs), gctimer.Elapsed);
        }
    }
    public sealed class QuickGraphUpgrader : IUpgradeGh1Object
    {
        Guid IUpgradeGh1Object.Grasshopper1Id => new Guid("2B69BF71-4E69-43aa-B7BE-4F6CE7E45BEF");

        IDocumentObject IUpgradeGh1Object.Upgrade(IGH_DocumentObject wrapper)
        {
            var result = new QuickGraphObject();

            // Maps the Grasshopper 1 sort order: 1 adds sorting, and 2 adds sorting and then
            // reversing. Any other value keeps the default modifiers.
            switch ((int)wrapper.UnderlyingObject.SortOrder)
            {
                case 1:
                    result.Modifiers = result.Modifiers.WithSorting();
                    break;
                case 2:
                    result.Modifiers = result.Modifiers.WithSorting().WithReverse();
                    break;
            }

            return result;
        }
    }
}
