#region Header

using System;
using System.Numerics;

using MathNet.Numerics;

using Eto.Drawing;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

#endregion

namespace Grasshopper2.UI.Grid
{
    /// <summary>
    /// Describes grid lines for one direction: colours, dash type, and how spacing grows by
    /// Frequency between orders of magnitude.
    /// </summary>
    public class LineStyle
    {
        public LineStyle
            (Color minorColour, Color majorColour, LineType lineType, float thickness, float spacing, int frequency)
        {
            MinorColour = minorColour;
            MajorColour = majorColour;
            LineType = lineType;
            // Thickness is floored at 0.1 and Frequency at 2, so a magnitude step always at least
            // doubles spacing and Math.Log base is valid.
            Thickness = Math.Max(thickness, 0.1f);
            Frequency = Math.Max(2, frequency);
            // Spacing is clipped to [2, 1000] pixels, so ComputeFade and
            // FullyVisibleOrderOfMagnitude never divide by zero.
            Spacing = spacing.Clip(2.0f, 1000.0f);
        }

        /// <summary>
        /// Get the line type.
        /// </summary>
        public LineType LineType { get; }
        /// <summary>
        /// Get the line thickness.
        /// </summary>
        public float Thickness { get; }
        /// <summary>
        /// Get the minor line colour.
        /// </summary>
        public Color MinorColour { get; }
        /// <summary>
        /// Get the major line colour.
        /// </summary>
        public Color MajorColour { get; }
        /// <summary>
        /// Get the multiplication factor between successive orders of magnitude.
        /// </summary>
        public int Frequency { get; }
        /// <summary>
        /// Get the desired distance between unit lines, in control pixels.
        /// </summary>
        public float Spacing { get; }
        
        /// <summary>
        /// Compute the fade factor between minor and major colours. Values between 0 and 1 signify a fade
        /// from transparent to minor colour. Values between 1 and 2 signify a fade from minor to major colour.
        /// Value 2 means 'entirely major'.
        /// </summary>
        /// <param name="spacing">The line spacing to work with.</param>
        /// <returns>The fade factor.</returns>
        private float ComputeFade(float spacing)
        {
            // Example with Spacing 12 and Frequency 10: below 12 gives 0, 12 to 24 ramps 0 to 1,
            // 24 to 120 ramps 1 to 2, above 120 gives 2.
            float s = Spacing;
            float s1 = Spacing * Frequency;
            float s2 = 2.0f * s;
            if (spacing < s)
                return 0.0f;
            else if (spacing > s1)
                return 2.0f;
            else if (spacing < s2)
                return (spacing - s)/s;
            else if (spacing > s2)
                return 1.0f + (spacing - s2)/(s1 - s2);
            else
                return 1.0f; // equal return
        }

        /// <summary>
        /// Get a modified copy of this line style.
        /// </summary>
        public LineStyle WithColours(Color minor, Color major) =>
            new LineStyle(minor, major, LineType, Thickness, Spacing, Frequency);
        /// <summary>
        /// Get a modified copy of this line style.
        /// </summary>
        public LineStyle WithThickness(float thickness) =>
            new LineStyle(MinorColour, MajorColour, LineType, thickness, Spacing, Frequency);
        /// <summary>
        /// Get a modified copy of this line style.
        /// </summary>
        public LineStyle WithLineType(LineType type) =>
            new LineStyle(MinorColour, MajorColour, type, Thickness, Spacing, Frequency);
        /// <summary>
        /// Get a modified copy of this line style.
        /// </summary>
        public LineStyle WithSpacing(float spacing) =>
            new LineStyle(MinorColour, MajorColour, LineType, Thickness, spacing, Frequency);
        /// <summary>
        /// Get a modified copy of this line style.
        /// </summary>
        public LineStyle WithFrequency(int frequency) =>
            new LineStyle(MinorColour, MajorColour, LineType, Thickness, Spacing, frequency);

        /// <summary>
        /// Have a pre-made default line style. It's a VERY pale grey with a theoretical spacing of 12 pixels.
        /// </summary>
        public static LineStyle Default { get; } = new LineStyle
        (new Color(0, 0, 0, 0.05f), new Color(0, 0, 0, 0.25f), LineType.Solid, 1.0f, 12.0f, 10);

        /// <summary>
        /// Have a pre-made 'tighter' default line style that uses a max value of 6 pixels spacing for the minor
        /// grid lines. Use this if you plan to zoom a lot.
        /// </summary>
        public static LineStyle DefaultTight { get; } = new LineStyle
        (new Color(0, 0, 0, 0.15f), new Color(0, 0, 0, 0.30f), LineType.Solid, 0.5f, 6.0f, 10);

        /// <summary>
        /// Returns null when the line would not show, so callers must check for null and dispose
        /// any pen they get.
        /// </summary>
        public Pen CreatePen(float fade)
        {
            // Determine line type. If we don't need the line, not sense in wasting cpu cycles.
            if (LineType == LineType.Hide)
                return null;
            // A fade of zero or less is fully transparent, so no pen is created.
            if (fade <= 0.0f)
                return null;

            Color colour = MinorColour;
            // Fade above 1 blends minor toward major by fade-1; fade below 1 fades the minor
            // colour from transparent; exactly 1 keeps the minor colour.
            if (fade >= 2.0f)
                colour = MajorColour;
            else if (fade > 1.0f)
                colour = colour.MoveTo(MajorColour, fade - 1.0f);
            else if
                (fade < 1.0f) colour = colour.Fade(0.0f, 1.0f, fade);

            var rc = new Pen(colour, Thickness);
            // Solid and any other type fall through with no dash pattern.
            switch (LineType)
            {
                case LineType.Faint:
                    rc.SetDash(DashFaint);
                    break;
                case LineType.Medium:
                    rc.SetDash(DashMedium);
                    break;
                case LineType.Heavy:
                    rc.SetDash(DashHeavy);
                    break;
                default:
                    break;
            }
            return rc;
        }
        /// <summary>
        /// Compute the current optimal order of magnitude for the sequence. The order of magnitude is
        /// the order at which line distance under the current unit system allows for the configured line
        /// spacing.
        /// </summary>
        /// <param name="unit">in control system units</param>
        internal int FullyVisibleOrderOfMagnitude(double unit)
        {
            // Math.Log truncates toward zero, so the result can be one order too small; the check
            // below bumps it up when the spacing is not reached.
            unit = Math.Abs(unit);
            // Example with Spacing 12, Frequency 10, unit 0.5: log10(24) is about 1.38, giving 1;
            // 0.5*10 = 5 < 12, so 2 is returned and lines sit 50 pixels apart.
            var rc = (int) Math.Log(Spacing/unit, Frequency);
            if (unit*Math.Pow(Frequency, rc) >= Spacing)
                return rc;
            else
                return rc + 1;
        }

        /// <summary>
        /// Compute the grid line sequence. The optimal sequence is symmetric around the origin and covers the entire
        /// range. At t0 and t1, it may or may not have additional entries beyond [t0,t1], such that t0 and t1 always
        /// lie either between values, or at precise-equal locations.
        /// 
        /// Fine-detail mode includes at t0 and t1 all values that are a multiple of the detail level. Value at
        /// those levels will not have exponents (since its value can be decomposed exactly).
        /// 
        /// Coarse-detail mode includes at t0 and t1 all but the fine-detail values.
        /// 
        /// Fine-detail and coarse-detail mode combined are mutually exclusive and fully contain all line
        /// values in [t0,t1].
        /// 
        /// Return items are chronological.
        /// </summary>
        /// <param name="t0">Lower bound for parameter range.</param>
        /// <param name="t1">Upper bound for parameter range.</param>
        /// <returns>A list of sequence items.</returns>
        internal SeqItem[] ComputeSequence(double origin, double unit, double t0, double t1)
        {
            // The span is the pixel distance between lines at this magnitude, always at least
            // Spacing.
            int magnitude = FullyVisibleOrderOfMagnitude(unit); // the representation 'order' to use
            var span = (double) (unit*Math.Pow(Frequency, magnitude));
            var context = new SeqContext(origin, unit, t0, t1, span, magnitude);

            // Fine branches use even indices and coarse branches odd ones, so the four calls
            // together cover every index once without duplicates.
            var rc = new System.Collections.Generic.List<SeqItem>(100);

            // Add the center value.
            long baseIndex = InsertZeroElement(context, rc);
            // Add each of the 4 branches.
            InsertPositiveElements(context, baseIndex, 2, 2, rc);
            // Fine and coarse branches both step by 2 in index space; offset 2 takes the even
            // indices and offset 1 the odd ones, on each side of the base.
            InsertPositiveElements(context, baseIndex, 1, 2, rc);
            InsertNegativeElements(context, baseIndex, 2, 2, rc);
            InsertNegativeElements(context, baseIndex, 1, 2, rc);

            return rc.ToArray();
        }
        /// <summary>
        /// Insert the zero element. This is the one with no representation part - it is always fully visible.
        /// </summary>
        /// <returns>the base index - the index of the fully visible element. If the origin is not visible, then
        /// this element will actually not be inside the range - but it is still returned as the baseline.</returns>
        private long InsertZeroElement(SeqContext context, System.Collections.Generic.List<SeqItem> sequence)
        {
            // If the origin/center is inside the range, then we have it easy: it's the zero element, and
            // it's the base index. Done.
            if (context.IsInRange(context.Origin))
            {
                // The origin carries the zero value and is always fully faded in.
                sequence.Add(new SeqItem(context.Origin, PowerMultiple.Zero, 2.0f));
                return 0;
            }
            // Is origin in range w.r.t. span? If yes, then there cannot be any element!
            // In that case the actual base element is the closest to the range _inside_ the range.
            if (context.IsInRange(context.Origin, context.Span))
            {
                // The origin is outside the range but within one span of it, so no element is
                // inserted and index 0 stays the base for the branches.
                return 0;
            }
            
            // Ok so we need to figure out the index by which we match the range, in the least negative fashion.
            if (context.Origin < context.T0)
            {
                // So that range is entirely positive; however T1 is not guaranteed to be on a span. Hence, we
                // have to test one or two more ahead.
                var k = (int) ((context.T0-context.Origin)/context.Span);
                // The base index is kept even so the fine branches stay on even indices relative
                // to the origin.
                if (k.IsOdd())
                    k--; // we can only continue in negative direction
                // When truncation overshoots past T0, stepping back one even pair keeps the base
                // at or before the range start.
                if (context.Origin + k*context.Span > context.T0)
                    return k - 2;
                else
                    return k;
            }
            else if (context.Origin > context.T1)
            {
                // This index is negative because the origin lies above T1; it is rounded toward
                // zero to an even value.
                var k = (int) ((context.T1-context.Origin)/context.Span);
                if (k.IsOdd())
                    k++;
                if (context.Origin + k*context.Span < context.T1)
                    return k + 2;
                else
                    return k;
            }
            // Reached only when none of the in-range cases applies, for example with a NaN origin
            // or bound.
            throw new InvalidOperationException("Invalid line reached in function 'InsertZeroElement'");
        }
        /// <summary>
        /// Insert either the coarse or the fine-detail negative-index elements into the sequence.
        /// Note: "initialOffset" and "stepSize" are always interpreted in fine-detail coordinates; this means that
        /// if stepSize = 2, you are in fine-detail mode, elements are at index={detail},multiple of 2.
        /// In coarse-detail mode, stepSize=1* makes you reach at 'detail', hence effectively skipping every 2nd
        /// fine-detail line, hence covering the entire range completely but the area of "origin", or values that
        /// are multiples of the detail.
        /// </summary>
        /// <param name="baseIndex">Infinite-index offset.</param>
        /// <param name="initialOffset">>=0 offset of start of negative range (first index is baseIndex+initialOffset)</param>
        /// <param name="stepSize">1 for coarse-detail mode, 2 for fine-detail mode.</param>
        private void InsertNegativeElements(SeqContext context, long baseIndex, long initialOffset, long stepSize,
                                            System.Collections.Generic.List<SeqItem> sequence) =>
                                                			InsertMainElements(context, baseIndex, initialOffset, stepSize, -1, sequence);

        /// <summary>
        /// See <see cref="InsertNegativeElements"/>.
        /// </summary>
        private void InsertPositiveElements(SeqContext context, long baseIndex, long initialOffset, long stepSize,
                                            System.Collections.Generic.List<SeqItem> sequence) =>
                                                			InsertMainElements(context, baseIndex, initialOffset, stepSize, 1, sequence);

        /// <summary>
        /// k0 is the base index, dk the initial offset, kpp the step, and kf the direction: +1
        /// walks up, -1 walks down.
        /// </summary>
        private void InsertMainElements
            (SeqContext context, long k0, long dk, long kpp, int kf, System.Collections.Generic.List<SeqItem> sequence)
        {
            // Fade computation:
            // - Anything with a high order of magnitude (low-magnitude) is not fading at all (fade factor 2).
            // - Anything with a low order of magnitude (high magnitude) is fading.
            float fade = ComputeFade((float) context.Span);
            // At most 1000 index steps are taken per branch, which bounds the work for extreme
            // zoom levels.
            for (long j = 0;
                 j < 1000;
                 j += kpp)
            {
                // Compute the "infinite index" first.
                // Then translate that into parameter with respect to origin and unit.
                long k = k0 + kf*(j + dk);
                // Example: origin 100, span 50, k = -3 gives t = -50.
                double t = context.Origin + k*context.Span;

                // Then early out at either side depending on what side we're taking (based on the sign of the kf
                // multiplier).
                if (kf < 0)
                {
                    // Elements on the near side of the range are skipped, and walking stops once
                    // the far side is passed, because t moves monotonically with j.
                    if (t > context.T1)
                        continue;
                    if (t < context.T0)
                        return;
                }
                else
                {
                    if (t < context.T0)
                        continue;
                    if (t > context.T1)
                        return;
                }

                // Compute the exponent multiple (representation value) out of our infinite-index, and
                // reduce it to its minimal form.
                var rep = new PowerMultiple(k, Frequency, context.Magnitude);
                // Reducing shifts factors of Frequency into the exponent, so values from coarser
                // magnitudes end up with a larger exponent.
                rep = rep.Reduce();
                
                // Add the sequence item.
                // Compute element fading.
                // We know the magnitude and thus the fade. Based on that, apply fading to the element.
                if (rep.Exponent > context.Magnitude)
                    sequence.Add(new SeqItem(t, rep, 2.0f));
                else
                    sequence.Add(new SeqItem(t, rep, fade));
            }
        }

        /// <summary>
        /// Dash arrays are passed to Pen.SetDash; these are shared static arrays and must not be
        /// changed.
        /// </summary>
        internal static readonly float[] DashFaint = { 2.0f, 4.0f, };
        internal static readonly float[] DashMedium = { 2.0f, 2.0f, };
        internal static readonly float[] DashHeavy = { 3.0f, 1.0f, };
    }
}
