using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Represents a style of gridline. Grid lines are lines found in a set of gridlines.
    /// Grid lines must all be parallel, and the same distance apart.
    /// </summary>
    public class LineStyle
    {
        public LineStyle(Color minorColour, Color majorColour, LineType lineType, float thickness, float spacing, int frequency)
        {
            MinorColour = minorColour;
            MajorColour = majorColour;

            LineType = lineType;
            // Frequency is at least 2 so the logarithm base stays valid. Spacing is clamped to
            // [2,1000] pixels.
            Thickness = Math.Max(thickness, 0.1f);
            Frequency = Math.Max(2, frequency);
            Spacing = spacing.Clip(2f, 1000f);
        }

        public static LineStyle Default { get; } = new LineStyle(
            new Color(0f, 0f, 0f, 0.05f),
            new Color(0f, 0f, 0f, 0.25f),
            LineType.Solid, 1f, 12f, 10);
        public static LineStyle DefaultTight { get; } = new LineStyle(
            new Color(0f, 0f, 0f, 0.15f),
            new Color(0f, 0f, 0f, 0.3f),
            LineType.Solid, 0.5f, 6f, 10);

        /// <summary>
        /// Dash arrays give dash and gap lengths; AxisStyle shares them, so changing them affects
        /// both kinds of line.
        /// </summary>
        internal static readonly float[] DashFaint = new[] { 2f, 4f };
        internal static readonly float[] DashMedium = new[] { 2f, 2f };
        internal static readonly float[] DashHeavy = new[] { 3f, 1f };

        /// <summary>
        /// Gets the line type of this style.
        /// </summary>
        public LineType LineType { get; }
        /// <summary>
        /// Gets the thickness (expressed in physical units) of lines drawn in this style.
        /// </summary>
        public float Thickness { get; }
        /// <summary>
        /// Gets the minor line colour.
        /// </summary>
        public Color MinorColour { get; }
        /// <summary>
        /// Gets the major line colour.
        /// </summary>
        public Color MajorColour { get; }
        /// <summary>
        /// Gets the minor-major line frequency.
        /// </summary>
        public int Frequency { get; }
        /// <summary>
        /// Gets the minimum matte distance [pixels] between this and the next (minor) gridline.
        /// Model-space part distances can be computed that match as closely as possible the required
        /// screen visibility threshold (minimum line spacing). Zooming in will push the part distances
        /// further apart, zooming out will push the part distances closer together.
        /// </summary>
        public float Spacing { get; }

        /// <summary>
        /// Maps on-screen line spacing to a fade in [0,2]. With Spacing 12 and Frequency 10: below
        /// 12 gives 0, 18 gives 0.5, 24 gives 1, 72 gives 1.5, and above 120 gives 2.
        /// </summary>
        private float ComputeFade(float spacing)
        {
            var a = Spacing;
            var b = Spacing * Frequency;
            var c = 2 * a;

            if (spacing < a) return 0f;
            if (spacing > b) return 2f;

            if (spacing < c) return (spacing - a) / (a);
            if (spacing > c) return 1f + (spacing - c) / (b - c);
            return 1f;
        }

        #region [Modification API]

        public LineStyle WithColours(Color minor, Color major)
        {
            return new LineStyle(minor, major, LineType, Thickness, Spacing, Frequency);
        }
        public LineStyle WithThickness(float thickness)
        {
            return new LineStyle(MinorColour, MajorColour, LineType, thickness, Spacing, Frequency);
        }
        public LineStyle WithLineType(LineType type)
        {
            return new LineStyle(MinorColour, MajorColour, type, Thickness, Spacing, Frequency);
        }
        public LineStyle WithSpacing(float spacing)
        {
            return new LineStyle(MinorColour, MajorColour, LineType, Thickness, spacing, Frequency);
        }
        public LineStyle WithFrequency(int frequency)
        {
            return new LineStyle(MinorColour, MajorColour, LineType, Thickness, Spacing, frequency);
        }

        #endregion

        #region [utility]

        /// <summary>
        /// Creates a pen with which to draw gridlines in this style.
        /// </summary>
        /// <param name="fade">
        /// Fade factor to apply to the pen. 0 means invisible, 1 means fully visible.
        /// </param>
        public Pen CreatePen(float fade)
        {
            if (LineType == LineType.None) { return null; }
            // A fade of 0 or less yields no pen. Values up to 1 fade the minor colour, and values
            // above 1 blend it toward the major colour.
            if (fade <= 0f) { return null; }

            var c = MinorColour;

            if (fade >= 2f) { c = MajorColour; }
            else if (fade > 1f) { c = c.MoveTo(MajorColour, fade - 1f); }
            else if (fade < 1f) { c = c.Fade(0, 1, fade); }

            var pen = new Pen(c, Thickness);

            switch (LineType)
            {
                case LineType.Faint: pen.SetDash(DashFaint); break;
                case LineType.Medium: pen.SetDash(DashMedium); break;
                case LineType.Heavy: pen.SetDash(DashHeavy); break;
            }

            return pen;
        }

        #endregion

        /// <summary>
        /// Determines the first index of the gridline sequence with appropriate spacing.
        /// </summary> 
        internal int FullyVisibleOrderOfMagnitude(double unit)
        {
            // Gives the smallest n with unit*Frequency^n >= Spacing. For unit 0.5, Spacing 12 and
            // Frequency 10: log10(24) truncates to 1, and 0.5*10 = 5 < 12, so n = 2.
            unit = Math.Abs(unit);
            var m = (int)Math.Log(Spacing / unit, Frequency);
            return unit * Math.Pow(Frequency, m) < Spacing ? m + 1 : m;
        }

        #region [sequencing]

        internal SeqItem[] ComputeSequence(double origin, double unit, double t0, double t1)
        {
            var n = FullyVisibleOrderOfMagnitude(unit);
            var span = unit * Math.Pow(Frequency, n);
            var context = new SeqContext(origin, unit, t0, t1, span, n);

            var seq = new List<SeqItem>(100);

            // The zero element returns the base index. Even offsets, which form every other line,
            // are added before odd ones, so the order of the result is not sorted by parameter.
            var index = InsertZeroElement(context, seq);
            InsertPositiveElements(context, index, 2, 2, seq);
            InsertPositiveElements(context, index, 1, 2, seq);
            InsertNegativeElements(context, index, 2, 2, seq);
            InsertNegativeElements(context, index, 1, 2, seq);

            return seq.ToArray();
        }

        private long InsertZeroElement(SeqContext context, List<SeqItem> sequence)
        {
            if (context.IsInRange(context.Origin))
            {
                sequence.Add(new SeqItem(context.Origin, PowerMultiple.Zero, 2f));
                return 0;
            }

            // When the origin lies within one span of the visible range, indexing starts at 0 and
            // no origin line is drawn.
            if (context.IsInRange(context.Origin, context.Span))
            {
                return 0;
            }

            if (context.Origin < context.T0)
            {
                var d = (int)((context.T0 - context.Origin) / context.Span);
                // The base index is kept even so the step-2 passes still land on the same lines
                // relative to the origin.
                if (d.IsOdd()) d--;

                if (context.Origin + d * context.Span > context.T0)
                {
                    // Stepping back two keeps the first visible line from being skipped when the
                    // even index overshoots T0.
                    return d - 2;
                }

                return d;
            }

            if (context.Origin > context.T1)
            {
                var d = (int)((context.T1 - context.Origin) / context.Span);
                if (d.IsOdd()) d++;

                if (context.Origin + d * context.Span < context.T1)
                {
                    return d + 2;
                }

                return d;
            }

            throw new InvalidOperationException("Invalid line reached in function 'InsertZeroElement'");
        }

        private void InsertNegativeElements(SeqContext context, long baseIndex, long initialOffset, long stepSize, List<SeqItem> sequence)
        {
            InsertMainElements(context, baseIndex, initialOffset, stepSize, -1, sequence);
        }
        private void InsertPositiveElements(SeqContext context, long baseIndex, long initialOffset, long stepSize, List<SeqItem> sequence)
        {
            InsertMainElements(context, baseIndex, initialOffset, stepSize, 1, sequence);
        }
        private void InsertMainElements(SeqContext context, long k0, long dk, long kpp, int kf, List<SeqItem> sequence)
        {
            var fade = (float)ComputeFade((float)context.Span);

            // MaxIter is counted in index steps, which caps the number of lines per pass.
            const long MaxIter = 1000;

            for (long i = 0; i < MaxIter; i += kpp)
            {
                const bool CheckVisibility = true;

                var index = k0 + kf * (i + dk);
                var value = context.Origin + index * context.Span;

                if (kf < 0)
                {
                    if (CheckVisibility)
                    {
                        // Going downward, values above T1 are skipped until the range is reached,
                        // and the pass stops once it falls below T0.
                        if (value > context.T1) continue;
                        if (value < context.T0) return;
                    }
                }
                else
                {
                    if (CheckVisibility)
                    {
                        if (value < context.T0) continue;
                        if (value > context.T1) return;
                    }
                }

                var pm = new PowerMultiple(new BigInteger(index), Frequency, context.Magnitude);
                // When the reduced exponent exceeds the current magnitude, the index is a multiple
                // of Frequency, so the line is a major line drawn at full fade 2.
                pm = pm.Reduce();
                if (pm.Exponent > context.Magnitude)
                {
                    // Full visibility
                    sequence.Add(new SeqItem(value, pm, 2f));
                }
                else
                {
                    sequence.Add(new SeqItem(value, pm, fade));
                }
            }
        }

        #endregion
    }
}
