using Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eto.Typesetting
{
    /// <summary>
    /// The final layout: each box with the top-left corner where it is drawn, plus one rectangle
    /// per line. It does not change after it is built, and Move returns a new instance.
    /// </summary>
    public sealed class TeXCache
    {
        private readonly TeXBox[] _boxes;
        private readonly PointF[] _points;
        private readonly RectangleF[] _lines;

        public static TeXCache CreateFromPlainText(string text,
                                                   RectangleF frame,
                                                   Font font,
                                                   Color colour,
                                                   TeXSpacing spacing = null,
                                                   TeXLayout layout = null,
                                                   TeXDemerits demerits = null,
                                                   bool justify = true
        )
        {
            // The default layout uses the frame width with zero line and paragraph spacing. The
            // frame height is never used, so text can overflow it.
            if(layout is null)
                layout = TeXLayout.Create(frame.Width, 0, 0);

            var body = new TeXBody();
            body.AddPlainContent(text, font, colour, spacing);
            var breaks = body.BestBreak(layout, demerits, default);

            return new TeXCache(breaks, frame.TopLeft, layout, justify);
        }


        public static TeXCache CreateFromTeXText(string text,
                                                 RectangleF frame,
                                                 TeXFonts fonts,
                                                 TeXSpacing spacing = null,
                                                 TeXLayout layout = null,
                                                 TeXDemerits demerits = null,
                                                 bool justify = true
        )
        {
            if(layout is null)
                layout = TeXLayout.Create(frame.Width, 0, 0);

            var body = new TeXBody();
            body.AddTeXContent(text, fonts, spacing);
            var breaks = body.BestBreak(layout, demerits, default);

            return new TeXCache(breaks, frame.TopLeft, layout, justify);
        }

        public TeXCache(TeXBreak breaks, PointF anchor, TeXLayout layout, bool justify = true) : this(breaks, anchor, layout, justify ? TeXAlignment.Justify : TeXAlignment.Left)
        {

        }
        /// <summary>
        /// Lays out the lines from top to bottom, starting at the anchor. Paragraph spacing is
        /// added only between lines whose ParagraphIndex differs, never before the first line.
        /// </summary>
        public TeXCache(TeXBreak breaks, PointF anchor, TeXLayout layout, TeXAlignment alignment)
        {
            if(breaks == null)
                throw new ArgumentNullException(nameof(breaks));

            var boxes = new List<TeXBox>();
            var points = new List<PointF>();
            var lines = new List<RectangleF>();

            var x = anchor.X;
            var y = anchor.Y;

            var bx0 = float.MaxValue;
            var bx1 = float.MinValue;
            var by0 = float.MaxValue;
            var by1 = float.MinValue;

            var justify = alignment == TeXAlignment.Justify;
            var localBoxes = new List<(TeXBox box, double offset)>();

            var currentParagraphIndex = -1;
            foreach(var b in breaks.BreakSequence)
            {
                // Skips the initial break, which holds no elements.
                if(b.Root is null)
                    continue;

                if(currentParagraphIndex >= 0 && currentParagraphIndex != b.ParagraphIndex)
                    y += (float)layout.ParagraphSpace;

                currentParagraphIndex = b.ParagraphIndex;

                //Give us a list with boxes and their offset. 
                localBoxes.Clear();
                // Stretching is allowed only when justifying. Other alignments keep ideal glue and
                // shift the whole line with shim.
                localBoxes.AddRange(b.BoxesAndOffsets(justify, justify));

                //The width might vary from the configured width due to hyphenation and justification. 
                var actualWidth = 0.0;
                var localHeight = 0.0;

                foreach(var (box, offset) in localBoxes)
                {
                    actualWidth = Math.Max(actualWidth, offset + box.Width);
                    localHeight = Math.Max(localHeight, box.Height);
                }

                var shim = 0.0;
                switch(alignment)
                {
                    // Centre and right alignment use the configured LineWidth. A line wider than
                    // that gets a negative shim and starts left of the anchor.
                    case TeXAlignment.Centre: shim = 0.5 * (layout.LineWidth - actualWidth); break;
                    case TeXAlignment.Right: shim = layout.LineWidth - actualWidth; break;
                }

                var localBx0 = float.MaxValue;
                var localBx1 = float.MinValue;

                foreach(var (box, offset) in localBoxes)
                {
                    var p = new PointF(x + (float)(offset + shim), y + box.VerticalOffset);

                    boxes.Add(box);
                    points.Add(p);

                    localBx0 = Math.Min(localBx0, p.X);
                    localBx1 = Math.Max(localBx1, p.X + (float)box.Width);

                    bx0 = Math.Min(bx0, p.X);
                    bx1 = Math.Max(bx1, p.X + (float)box.Width);
                    by0 = Math.Min(by0, p.Y);
                    by1 = Math.Max(by1, p.Y + (float)box.Height);
                }

                // A line with no boxes still gets a zero-width rectangle at its aligned start, so
                // each break keeps exactly one line entry.
                if(localBx0 > localBx1)
                    localBx0 = localBx1 = x + (float)shim;

                lines.Add(RectangleF.FromSides(localBx0, y, localBx1, y + (float)localHeight));
                y += (float)localHeight;
                y += (float)layout.LineSpace;
            }

            _boxes = boxes.ToArray();
            _points = points.ToArray();
            _lines = lines.ToArray();
            Anchor = anchor;
            // With no boxes at all, the bounds collapse to an empty rectangle at the anchor.
            Bounds = boxes.Count == 0
                ? new RectangleF(anchor, SizeF.Empty)
                : RectangleF.FromSides(bx0, by0, bx1, by1);
        }

        /// <summary>
        /// Shares the box array with the source cache. Only the points, lines, anchor and bounds
        /// are new.
        /// </summary>
        private TeXCache(TeXBox[] boxes, PointF[] points, RectangleF[] lines, PointF anchor, RectangleF bounds)
        {
            Anchor = anchor;
            Bounds = bounds;
            _boxes = boxes;
            _points = points;
            _lines = lines;
        }

        /// <summary>
        /// The location the Cache was anchored to, the first line will start at the same height. 
        /// </summary>
        /// <remarks>
        /// When the cache is moved anchor gets moved too. 
        /// </remarks>
        public PointF Anchor { get; }

        /// <summary>
        /// The tightest bounding box possible which contains all the Text. 
        /// </summary>
        /// <remarks>
        /// When the cache is moved the bounding box gets moved too. 
        /// </remarks>
        public RectangleF Bounds { get; }

        /// <summary>
        /// The number of boxes in the Cache. 
        /// </summary>
        public int Count => _boxes.Length;

        /// <summary>
        /// Get the box and location at the given index. 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public (TeXBox box, PointF corner) this[int index] => (_boxes[index], _points[index]);

        /// <summary>
        /// Access to the lines. 
        /// </summary>
        public RectangleF[] Lines => _lines;

        /// <summary>
        /// Creates a new cache which has been moved by the given distances. 
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public TeXCache Move(float dx, float dy)
        {
            var v = new SizeF(dx, dy);

            var points = new PointF[_points.Length];
            for(var i = 0; i < _points.Length; i++)
                points[i] = _points[i] + v;

            var lines = new RectangleF[_lines.Length];
            for(var i = 0; i < _lines.Length; i++)
                lines[i] = _lines[i].Move(dx, dy);

            return new TeXCache(_boxes, points, lines, Anchor.Move(dx, dy), Bounds.Move(dx, dy));
        }

        /// <summary>
        /// Instructs the context to draw all of the Text in the cache. 
        /// </summary>
        /// <remarks>
        /// Boxes which are visually represented by a Bitmap, or used for spacing fillers and similar are ignored. 
        /// </remarks>
        /// <param name="context"></param>
        public void RenderTextBoxes(Context context)
        {
            RenderTextBoxes(context, SizeF.Empty);
        }

        /// <summary>
        /// Instructs the context to draw all of the Text in the cache. 
        /// </summary>
        /// <remarks>
        /// Boxes which are visually represented by a Bitmap, or used for spacing fillers and similar are ignored. 
        /// </remarks>
        /// <param name="context"></param>
        public void RenderTextBoxes(Context context, SizeF offset)
        {
            for(var i = 0; i < _boxes.Length; i++)
            {
                var b = _boxes[i];
                if(b.Text != null && b.Font != null)
                    context.Graphics.DrawText(b.Font, b.Colour, _points[i] + offset, b.Text);
            }
        }

        /// <summary>
        /// Paints Rectangles which have been prepared for application specific localized usage. 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="method"></param>
        public void RenderEmptyBoxes(Context context, Action<Context, TeXBox, RectangleF> method)
        {
            for(var i = 0; i < _boxes.Length; i++)
            {
                var b = _boxes[i];
                if(b.Text is null || b.Font is null)
                {
                    var size = new SizeF((float)b.Width, (float)b.Height);
                    var bounds = new RectangleF(_points[i], size);
                    method(context, b, bounds);
                }
            }
        }
    }
}
