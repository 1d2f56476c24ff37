/*
 * Represents one candidate line break as a node in a chain that points back to the previous break,
 * so a chain starting at the initial break describes a full layout of the text. Each node covers
 * the inclusive element range Index0..Index1 of a shared TeXBody. It records its own demerits and
 * adds them to its root's total, and it tracks line and paragraph numbers. Width and glue
 * properties summarise the covered elements, and BoxesAndOffsets turns them into horizontal box
 * positions by matching, shrinking or stretching glue to LineWidth. TeXCache walks BreakSequence
 * to lay out every line, and RenderLines draws through such a cache.
 */
using Eto.Drawing;
using Grasshopper2;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using static Grasshopper2.Prose;

namespace Eto.Typesetting
{
    public sealed class TeXBreak
    {
        //initial break
        public TeXBreak(TeXBody stream)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));

            Root = null;

            // Index -1 places the initial break before the first element, and
            // ComputeParagraphIndex treats a root with a negative Index1 as the start of paragraph
            // 0.
            Index0 = -1;
            Index1 = -1;

            LineWidth = 0;
            StretchRatio = 0;

            LocalDemerits = 0;
            TotalDemerits = 0;

            LineIndex = 0;
            ParagraphIndex = 0;
        }

        //next breakpoint
        public TeXBreak(TeXBreak root, (int index0, int index1) range, double lineWidth, double ratio)
        {
            Root = root ?? throw new ArgumentNullException(nameof(root));
            // Every following break reuses its root's stream, so all breaks in one chain index
            // into the same TeXBody.
            Stream = root.Stream;

            Index0 = range.index0;
            Index1 = range.index1;

            StretchRatio = ratio;
            LineWidth = lineWidth;
            LocalDemerits = ComputeDemerits(this);
            // Demerits accumulate along the chain: a break that follows lines costing 120 and 40
            // carries 160 plus its own.
            TotalDemerits = root.TotalDemerits + LocalDemerits;
            LineIndex = root.LineIndex + 1;
            ParagraphIndex = ComputeParagraphIndex(root);
        }

        /// <summary>
        /// A line starts a new paragraph only when the line before it ended at a mandatory break;
        /// lines directly after the initial break are paragraph 0.
        /// </summary>
        private static int ComputeParagraphIndex(TeXBreak root)
        {
            if(root.Index1 < 0)
                return 0;

            if(root.Stream.IsMandatoryBreak(root.Index1))
                return root.ParagraphIndex + 1;

            return root.ParagraphIndex;
        }

        private static long ComputeDemerits(TeXBreak b)
        {
            // A line ending in a mandatory break costs nothing, so forced breaks add nothing to
            // the total demerits.
            if(b.Stream.IsMandatoryBreak(b.Index1))
                return 0;

            long penalty = b.Stream.PenaltyAt(b.Index1);

            var expandingClass = TeX.ComputeStretchCategory(b.StretchRatio);

            // One is added to the badness before squaring, so even a line with zero badness
            // contributes 1.
            var baseLineDemerits = TeX.ComputeBadnessDemerits(b.StretchRatio) + 1L;

            var bonintDemerits = TeX.ComputeFlaggedDemerits(b.Stream[b.Root.Index1], b.Stream[b.Index1]);

            var stretchDemerits = TeX.ComputeStretchDemerits(b.Root.StretchCategory, expandingClass);

            var result = 0L;

            // Ratios above 1 add a flat million on top of the other terms.
            if(b.StretchRatio > 1)
                result += 1000000;

            // Positive penalties add their square, penalties between -1000000 and 0 subtract it,
            // and a penalty at or below -1000000 drops out. For example, badness 9 and penalty 50
            // give 10*10 + 50*50 = 2600 before the flagged and stretch terms, while penalty -20
            // gives 100 - 400 = -300.
            if(penalty >= 0)
                result += baseLineDemerits * baseLineDemerits + penalty * penalty + bonintDemerits + stretchDemerits;
            else if(penalty > -1000000)
                result += baseLineDemerits * baseLineDemerits - penalty * penalty + bonintDemerits + stretchDemerits;
            else
                result += baseLineDemerits * baseLineDemerits + bonintDemerits + stretchDemerits;

            return result;
        }

        public override string ToString()
        {
            // Builds a one-line debug view: box text or ☐ for text-less boxes, ⁘ for glue, ¶ for
            // forced breaks, ↓ for negative penalties and ↑ for other penalties, followed by the
            // line's badness passed through ToSubscript.
            var sb = new StringBuilder();
            foreach(var element in Elements)
            {
                if(element is TeXBox box)
                {
                    if(box.Text == null)
                        sb.Append("☐"); //Represent blank image box
                    else
                        sb.Append(box.Text);
                }
                else if(element is TeXGlue)
                {
                    sb.Append("⁘"); //Present white space that can stretch and shrink
                }
                else if(element is TeXPenalty p)
                {
                    if(p.MustBreak)
                        sb.Append("¶"); //Must break!!
                    else if(p.Demerits < 0)
                        sb.Append("↓");
                    else
                        sb.Append("↑");
                }
            }

            var ds = $"  ({TeX.ComputeBadnessDemerits(StretchRatio)})";
            return sb.ToString() + ToSubscript(ds);
        }

        public int Index0 { get; }
        public int Index1 { get; }
        public double LineWidth { get; }
        public int ParagraphIndex { get; }
        public int LineIndex { get; }

        public TeXBreak Root { get; }
        public TeXBody Stream { get; }
        public long LocalDemerits { get; }
        public long TotalDemerits { get; }
        public double StretchRatio { get; }
        
        public LineStretchClass StretchCategory => TeX.ComputeStretchCategory(StretchRatio);

        public double CumulativeBoxWidth
        {
            get
            {
                var sum = 0.0;
                // Boxes yields the result of Append("-") at an automatically hyphenated position,
                // so that box's width is the one summed here.
                foreach(var b in Boxes)
                    sum += b.Width;
                return sum;
            }
        }

        public double CumulativeGlueWidth
        {
            get
            {
                var sum = 0.0;
                foreach(var g in Glue)
                    sum += g.Width;
                return sum;
            }
        }

        public double MinimumGlueWidth
        {
            get
            {
                var sum = 0.0;
                foreach(var g in Glue)
                    sum += g.MinimumWidth;
                return sum;
            }
        }

        public double MaximumGlueWidth
        {
            get
            {
                var sum = 0.0;
                foreach(var g in Glue)
                    sum += g.MaximumWidth;
                return sum;
            }
        }

        /// <summary>
        /// Only a penalty at the closing index counts, as the width it adds when the line ends
        /// there; penalties inside the line add nothing here.
        /// </summary>
        public double PenaltyWidth => Stream[Index1] is TeXPenalty p ? p.Width : 0;

        private double TotalShrinkability
        {
            get
            {
                var sum = 0.0;
                foreach(var g in Glue)
                    sum += g.Shrink;
                return sum;
            }
        }

        private double TotalStretchability
        {
            get
            {
                var sum = 0.0;
                foreach(var g in Glue)
                    sum += g.Stretch;
                return sum;
            }
        }

        public int Aleph0GlueCount
        {
            get
            {
                var count = 0;
                foreach(var g in Glue)
                {
                    // Only glue whose InfiniteStretchClass is 0 is counted; glue of any other
                    // class is ignored.
                    if(g.InfiniteStretchClass == 0)
                        count++;
                }
                return count;
            }
        }

        public int Aleph1GlueCount
        {
            get
            {
                var count = 0;
                foreach(var g in Glue)
                {
                    if(g.InfiniteStretchClass == 1)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Minimum and maximum include the closing penalty's width while IdealWidth does not.
        /// Overfull means the line cannot shrink to LineWidth, and UnderFull means it cannot
        /// stretch to it.
        /// </summary>
        public double MinimumWidth => CumulativeBoxWidth + MinimumGlueWidth + PenaltyWidth;
        public double IdealWidth => CumulativeBoxWidth + CumulativeGlueWidth;
        public double MaximumWidth => CumulativeBoxWidth + MaximumGlueWidth + PenaltyWidth;
        public bool Overfull => MinimumWidth > LineWidth;
        public bool UnderFull => MaximumWidth < LineWidth;

        public IEnumerable<TeXBreak>
        BreakSequence
        {
            get
            {
                if(Root is null)
                {
                    // The initial break on its own forms a sequence of one.
                    yield return this;
                    yield break;
                }

                var sequence = new List<TeXBreak>();

                // The chain is walked from this break back through Root to the initial break and
                // then yielded in reverse, so callers see the initial break first and this break
                // last.
                for(var iter = this; iter != null; iter = iter.Root)
                    sequence.Add(iter);

                for(var i = sequence.Count - 1; i >= 0; i--)
                    yield return sequence[i];
            }
        }

        private bool IsAutomaticallyHyphenated
        {
            get
            {
                // A single-element range cannot hold both a text box and a hyphenation penalty
                // after it.
                if(Index0 == Index1) // Was there at least one element?
                    return false;

                // Automatic hyphenation requires the line to end at a hyphenation penalty directly
                // preceded by a box with both text and font; only then is a hyphen shown.
                if(Stream[Index1] is TeXPenalty p && p.Hyphenation)
                {
                    if(Stream[Index1 - 1] is TeXBox b && b.Text != null && b.Font != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public IEnumerable<ITeXElement> Elements
        {
            get
            {
                for(var i = Index0; i <= Index1; i++)
                {
                    // The box just before the closing penalty is replaced by the result of
                    // Append("-"); every other element passes through unchanged.
                    if(i == Index1 - 1 && IsAutomaticallyHyphenated)
                        yield return ((TeXBox)Stream[i]).Append("-");
                    else
                        yield return Stream[i];
                }
            }
        }

        public IEnumerable<TeXBox> Boxes
        {
            get
            {
                for(var i = Index0; i <= Index1; i++)
                {
                    if(Stream[i] is TeXBox b)
                    {
                        if(i == Index1 - 1 && IsAutomaticallyHyphenated)
                            yield return b.Append("-");
                        else
                            yield return b;
                    }
                }
            }
        }

        public IEnumerable<TeXGlue> Glue
        {
            get
            {
                for(var i = Index0; i <= Index1; i++)
                {
                    if(Stream[i] is TeXGlue g)
                        yield return g;
                }
            }
        }

        public IEnumerable<TeXPenalty> Penalties
        {
            get
            {
                for(var i = Index0; i <= Index1; i++)
                {
                    if(Stream[i] is TeXPenalty p)
                        yield return p;
                }
            }
        }

        public IEnumerable<(TeXBox box, double offset)>
        BoxesAndOffsets(bool allowStretching, bool allowStretchingPastMaximum)
        {
            // A positive delta means the natural width is too wide and glue must shrink, and a
            // negative delta means it is too narrow. Differences under 0.001 count as a match.
            var delta = IdealWidth - LineWidth;

            //Match. 
            if(Math.Abs(delta) < 0.001)
                return OffsetIdeal();

            //Shrink. 
            if(delta > 0)
                return OffsetShrink(delta);

            //Caller doesn't want us to stretch. 
            if(!allowStretching)
                return OffsetIdeal();

            //Attempt aleph-1.
            var a1 = Aleph1GlueCount;
            // All extra space goes to aleph-1 glue when there is any, split evenly. For example,
            // 10 units short with two such glues gives each 5 more, while aleph-0 and finite glue
            // keep their natural width.
            if(a1 > 0)
                return OffsetAleph(aleph0: 0, aleph1: -delta / a1);

            //Attempt aleph-0.
            var a0 = Aleph0GlueCount;
            // Only when there is no aleph-1 glue does aleph-0 glue take the slack, split evenly in
            // the same way.
            if(a0 > 0)
                return OffsetAleph(aleph0: -delta / a0, aleph1: 0);

            //Stretch. 
            return OffsetStretch(-delta, allowStretchingPastMaximum);
        }

        private IEnumerable<(TeXBox box, double offset)> OffsetIdeal()
        {
            // Offsets are measured from the line start; elements other than boxes and glue take no
            // space.
            var offset = 0.0;

            foreach(var e in Elements)
            {
                if(e is TeXGlue g)
                {
                    offset += g.Width;
                    continue;
                }

                if(e is TeXBox box)
                {
                    yield return (box, offset);
                    offset += box.Width;
                }
            }
        }

        private IEnumerable<(TeXBox box, double offset)> OffsetShrink(double dx)
        {
            var total = TotalShrinkability;
            var offset = 0.0;

            foreach(var e in Elements)
            {
                if(e is TeXBox box)
                {
                    yield return (box, offset);
                    offset += box.Width;
                    continue;
                }

                if(e is TeXGlue glue)
                {
                    if(!glue.CanShrink)
                    {
                        offset += glue.Width;
                        continue;
                    }
                    else
                    {
                        // Each shrinkable glue gives up a share of the excess in proportion to its
                        // Shrink, capped at that Shrink. Excess 6 over glues shrinking 2 and 4
                        // takes 2 and 4; excess 12 still takes only 2 and 4, so the line stays too
                        // wide.
                        var share = dx * glue.Shrink / total;
                        offset += glue.Width - Math.Min(share, glue.Shrink);
                        continue;
                    }
                }
            }
        }

        private IEnumerable<(TeXBox box, double offset)>
        OffsetAleph(double aleph0, double aleph1)
        {
            var offset = 0.0;

            foreach(var e in Elements)
            {
                if(e is TeXGlue glue)
                {
                    // Glue of class 0 or 1 gets the fixed extra for its class, and any other glue
                    // keeps its width.
                    if(glue.InfiniteStretchClass == 0)
                        offset += glue.Width + aleph0;
                    else if(glue.InfiniteStretchClass == 1)
                        offset += glue.Width + aleph1;
                    else
                        offset += glue.Width;
                }
                else if(e is TeXBox box)
                {
                    yield return (box, offset);
                    offset += box.Width;
                }
            }
        }

        private IEnumerable<(TeXBox box, double offset)>
        OffsetStretch(double dx, bool overstretch)
        {
            var total = TotalStretchability;
            var offset = 0.0;

            foreach(var e in Elements)
            {
                if(e is TeXBox box)
                {
                    yield return (box, offset);
                    offset += box.Width;
                    continue;
                }

                if(e is TeXGlue glue)
                {
                    if(glue.CanStretch)
                    {
                        var share = dx * glue.Stretch / total;
                        if(!overstretch)
                            share = Math.Min(share, glue.Stretch);
                        offset += glue.Width + share;
                        continue;
                    }
                    else
                    {
                        offset += glue.Width;
                        continue;
                    }
                }
            }
        }

        public void RenderLines(Context context, PointF anchor, TeXLayout layout, Action<Context, TeXBox, RectangleF> customPainter = null)
        {
            // The cache fixes each box's corner for this whole chain of lines starting at anchor,
            // so drawing uses the same positions TeXCache reports.
            var cache = ToTeXCache(anchor, layout);

            cache.RenderTextBoxes(context);

            for(var i = 0; i < cache.Count; i++)
            {
                var e = cache[i];

                if(e.box.Font is null || e.box.Text is null)
                {
                    // Boxes lacking a font or text are drawn only through customPainter, which
                    // receives a rectangle at the cache corner sized to the box.
                    if(customPainter != null)
                    {
                        var bounds = new RectangleF(e.corner, new SizeF((float)e.box.Width, (float)e.box.Height));
                        customPainter(context, e.box, bounds);
                    }
                    continue;
                }

                if(string.IsNullOrWhiteSpace(e.box.Text))
                    continue;

                if(e.box.Colour.A <= 0)
                    continue;

                context.Graphics.DrawText(e.box.Font, e.box.Colour, e.corner, e.box.Text);
            }
        }

        /// <summary>
        /// The three-argument call resolves to TeXCache's justified constructor, which walks
        /// BreakSequence and skips the initial break.
        /// </summary>
        public TeXCache ToTeXCache(PointF anchor, TeXLayout layout) => new TeXCache(this, anchor, layout);
    }
}
