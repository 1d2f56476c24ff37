using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Pre-processed rendering that should improve performance.
  /// </summary>
  public sealed class TeXCache
  {
    private readonly TeXBox[] _boxes;
    private readonly PointF[] _points;
    private readonly RectangleF[] _lines;

    /// <summary>
    /// Simple external constructor: generates a TeXCache from plain text.
    /// </summary>
    public static TeXCache CreateFromPlainText(string text, RectangleF frame, Font font, Color colour, TeXSpacing spacing = null, TeXLayout layout = null, TeXDemerits demerits = null, bool justify = true) {
      // Without a layout, the frame width becomes the line width, and TeXLayout clamps it to at
      // least 1.
      if (layout == null) {
        layout = TeXLayout.Create(frame.Width);
      }

      var body = new TeXBody();
      body.AddPlainContent(text, font, colour, spacing);

      TeXBreak bestBreak = body.BestBreak(layout, demerits, CancellationToken.None);
      return new TeXCache(bestBreak, frame.TopLeft, layout, justify);
    }

    /// <summary>
    /// Simple external constructor: generates a TeXCache from TeX text.
    /// </summary>
    public static TeXCache CreateFromTeXText(string text, RectangleF frame, TeXFonts fonts, TeXSpacing spacing = null, TeXLayout layout = null, TeXDemerits demerits = null, bool justify = true) {
      if (layout == null) {
        layout = TeXLayout.Create(frame.Width);
      }

      var body = new TeXBody();
      body.AddTeXContent(text, fonts, spacing);

      TeXBreak bestBreak = body.BestBreak(layout, demerits, CancellationToken.None);
      return new TeXCache(bestBreak, frame.TopLeft, layout, justify);
    }

    /// <summary>
    /// Creates a pre-processed rendering for a TeXBreak, using justified text or plain text.
    /// </summary>
    public TeXCache(TeXBreak breaks, PointF anchor, TeXLayout layout, bool justify = true) : this(breaks, anchor, layout, justify
      ? TeXAlignment.Justify
      : TeXAlignment.Left) { }

    /// <summary>
    /// Creates a pre-processed rendering for a TeXBreak, using full control over alignment.
    /// </summary>
    public TeXCache(TeXBreak breaks, PointF anchor, TeXLayout layout, TeXAlignment alignment) {
      // Builds absolute box positions line by line from the anchor, plus one rectangle per line
      // and the overall bounds.
      if (breaks == null) {
        throw new ArgumentNullException("breaks");
      }

      var boxes = new List<TeXBox>();
      var points = new List<PointF>();
      var lines = new List<RectangleF>();

      float x = anchor.X;
      float y = anchor.Y;
      float minX = float.MaxValue;
      float maxX = float.MinValue;
      float minY = float.MaxValue;
      float maxY = float.MinValue;

      bool adjust = alignment == TeXAlignment.Justify;

      // Reused across lines so each line only clears it instead of allocating a new list.
      var tuples = new List<(TeXBox, double)>();

      int index = -1;
      foreach (TeXBreak b in breaks.BreakSequence) {
        // Breaks without a Root carry no line content and are skipped without advancing y.
        if (b.Root == null) {
          continue;
        }
        // Paragraph spacing goes only between lines whose ParagraphIndex differs, never before the
        // first line.
        if (index >= 0 && index != b.ParagraphIndex) {
          y += (float) layout.ParagraphSpace;
        }
        index = b.ParagraphIndex;

        tuples.Clear();
        // Glue is adjusted only when justifying; other alignments place boxes at natural widths
        // and shift the whole line.
        tuples.AddRange(b.BoxesAndOffsets(adjust, adjust));

        double width = 0;
        double height = 0;
        foreach ((TeXBox box1, double offset1) in tuples) {
          width = Math.Max(width, offset1 + box1.Width);
          height = Math.Max(height, box1.Height);
        }

        double alignmentOffset = 0;
        switch (alignment) {
          case TeXAlignment.Centre:
            // Centre splits the slack evenly, so line width 100 and content 80 gives an offset of
            // 10.
            alignmentOffset = 0.5 * (layout.LineWidth - width);
            break;
          case TeXAlignment.Right:
            alignmentOffset = layout.LineWidth - width;
            break;
        }

        float lineMinX = float.MaxValue;
        float lineMaxX = float.MinValue;

        foreach ((TeXBox element, double offset) in tuples) {
          var point = new PointF(x + (float) (offset + alignmentOffset), y + element.VerticalOffset);

          boxes.Add(element);
          points.Add(point);

          lineMinX = Math.Min(lineMinX, point.X);
          lineMaxX = Math.Max(lineMaxX, point.X + (float) element.Width);

          minX = Math.Min(minX, point.X);
          maxX = Math.Max(maxX, point.X + (float) element.Width);
          minY = Math.Min(minY, point.Y);
          maxY = Math.Max(maxY, point.Y + (float) element.Height);
        }

        // A line with no boxes leaves the extremes inverted, so it collapses to a zero-width
        // rectangle at the aligned start.
        if (lineMinX > lineMaxX) {
          lineMinX = lineMaxX = x + (float) alignmentOffset;
        }
        lines.Add(RectangleF.FromSides(lineMinX, y, lineMaxX, y + (float) height));

        y += (float) height;
        y += (float) layout.LineSpace;
      }

      _boxes = boxes.ToArray();
      _points = points.ToArray();
      _lines = lines.ToArray();

      Anchor = anchor;
      // If no boxes were placed at all, the bounds collapse to an empty rectangle at the anchor.
      Bounds = boxes.Count == 0
        ? new RectangleF(anchor, SizeF.Empty)
        : RectangleF.FromSides(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Private constructor used to form from scratch or lazy-copy caches.
    /// </summary>
    private TeXCache(TeXBox[] boxes, PointF[] points, RectangleF[] lines, PointF anchor, RectangleF bounds) {
      Anchor = anchor;
      Bounds = bounds;
      _boxes = boxes;
      _points = points;
      _lines = lines;
    }

    /// <summary>
    /// Where the text should correspond to on the canvas.
    /// Note that because this will not be top-left in general, it means that pre-processed
    /// canvases can be trivially moved by transforming the canvas itself, so there can be some
    /// advantages to re-using the same pre-processed object if the text is moving a lot.
    /// </summary>
    public PointF Anchor { get; }

    /// <summary>
    /// Read-only bounds derived from the anchor and text on creation.
    /// </summary>
    public RectangleF Bounds { get; }

    /// <summary>
    /// The number of boxes in the underlying TeXBreak.
    /// </summary>
    public int Count {
      get {
        return _boxes.Length;
      }
    }

    /// <summary>
    /// Indexing lets us access reference-level boxes, and points in absolute global coordinates.
    /// </summary>
    public (TeXBox box, PointF point) this[int index] {
      get {
        return (_boxes[index], _points[index]);
      }
    }

    /// <summary>
    /// Read-only access to line boundaries.
    /// </summary>
    public RectangleF[] Lines {
      get {
        return _lines;
      }
    }

    #region Graphics extensions

    /// <summary>
    /// Provides a new copy of the pre-processed canvas that has had its canvas offset by a specified amount.
    /// </summary>
    public TeXCache Move(float dx, float dy) {
      SizeF delta = new SizeF(dx, dy);

      var points = new PointF[_points.Length];
      for (int i = 0; i < _points.Length; i++) {
        points[i] = _points[i] + delta;
      }

      var lines = new RectangleF[_lines.Length];
      for (int i = 0; i < _lines.Length; i++) {
        lines[i] = _lines[i].Move(dx, dy);
      }

      // The box array is reused and only positions move, so moved copies share TeXBox instances.
      return new TeXCache(_boxes, points, lines, Anchor.Move(dx, dy), Bounds.Move(dx, dy));
    }

    /// <summary>
    /// Renders the TeXCache with respect to its anchor point, with no offset.
    /// </summary>
    public void RenderTextBoxes(Context context) {
      RenderTextBoxes(context, SizeF.Empty);
    }

    /// <summary>
    /// Renders the TeXCache relative to its anchor point, with an extra canvas offset.
    /// </summary>
    public void RenderTextBoxes(Context context, SizeF offset) {
      for (int i = 0; i < _boxes.Length; i++) {
        TeXBox box = _boxes[i];
        // Boxes lacking text or font are drawn only through RenderEmptyBoxes.
        if (box.Text != null && box.Font != null) {
          context.Graphics.DrawText(box.Font, box.Colour, _points[i] + offset, box.Text);
        }
      }
    }

    /// <summary>
    /// Renders all the empty boxes in a pre-processed canvas.
    /// </summary>
    /// <param name="context">Rendering context to use.</param>
    /// <param name="method">Action to perform for each empty box.</param>
    public void RenderEmptyBoxes(Context context, Action<Context, TeXBox, RectangleF> method) {
      for (int i = 0; i < _boxes.Length; i++) {
        TeXBox box = _boxes[i];
        if (box.Text == null || box.Font == null) {
          var size = new SizeF((float) box.Width, (float) box.Height);
          RectangleF rect = new RectangleF(_points[i], size);
          method(context, box, rect);
        }
      }
    }
    #endregion
  }
}
