using System;
using System.Collections.Generic;
using System.Text;
using Grasshopper2.Eto.Drawing;
using Eto.Drawing;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Represents a break between two indices in the body of a TeXBody. Breaks
  /// are best accessed via their own TeXBreaks container.
  /// </summary>
  public sealed class TeXBreak
  {
    public TeXBreak(TeXBody stream)
    {
      Stream = stream ?? throw new System.ArgumentNullException("stream");
      Root = null;
      // The root break uses the range (-1,-1), so the first real line starts its search at index
      // 0.
      Index0 = Index1 = -1;
      LineWidth = 0; StretchRatio = 0; LocalDemerits = 0; TotalDemerits = 0;
      LineIndex = 0; ParagraphIndex = 0;
    }
    public TeXBreak(TeXBreak root, (int, int) range,
      double lineWidth, double ratio)
    {
      Root = root ?? throw new System.ArgumentNullException("root");
      Stream = root.Stream;
      Index0 = range.Item1; Index1 = range.Item2;
      StretchRatio = ratio;
      LineWidth = lineWidth;
      LocalDemerits = ComputeDemerits(this);
      TotalDemerits = root.TotalDemerits + LocalDemerits;
      LineIndex = root.LineIndex + 1;
      ParagraphIndex = ComputeParagraphIndex(root);
    }
    static int ComputeParagraphIndex(TeXBreak root)
    {
      // A negative Index1 identifies the root, so the first line is in paragraph 0.
      if (root.Index1 < 0) { return 0; }
      if (root.Stream.IsMandatoryBreak(root.Index1))
      { return root.ParagraphIndex + 1; }
      return root.ParagraphIndex;
    }
    static long ComputeDemerits(TeXBreak b)
    {
      // A line that ends at a mandatory break has no demerits, so lines before a forced break are
      // never penalised.
      if (b.Stream.IsMandatoryBreak(b.Index1)) { return 0; }
      long p = b.Stream.PenaltyAt(b.Index1);
      var ratioCategory = b.StretchCategory;
      // Adding 1 keeps the squared badness above zero even for a perfect line.
      long ratioDemerits = TeX.ComputeBadnessDemerits(b.StretchRatio) + 1;
      long breakDemerits = TeX.ComputeFlaggedDemerits(b.Stream[(b.Root.Index1)],
        b.Stream[b.Index1]);
      long stretchDemerits = TeX.ComputeStretchDemerits(
        b.Root.StretchCategory, ratioCategory);
      long demerits = 0;
      // Stretching past ratio 1 adds a flat 1000000, so any line inside its stretch limit costs
      // less.
      if (b.StretchRatio > 1.0) { demerits += 1000000; }
      // Positive penalties add their square and negative ones subtract it, so preferred break
      // points lower the cost; at -1000000 or below the penalty adds nothing.
      if (p >= 0) { demerits += ratioDemerits * ratioDemerits + p * p + breakDemerits + stretchDemerits; }
      else if (p > -1000000) { demerits += ratioDemerits * ratioDemerits - p * p + breakDemerits + stretchDemerits; }
      else { demerits += ratioDemerits * ratioDemerits + breakDemerits + stretchDemerits; }
      return demerits;
    }
    /// <summary>
    /// Just use this for debugging purposes; this is not a nice Grasshopper
    /// string representation of the break.
    /// </summary>
    public override string ToString()
    {
      var str = new StringBuilder();
      foreach (var e in Elements)
      {
        if (e is TeXBox box)
        { if (box.Text == null) { str.Append("☐"); } else { str.Append(box.Text); } }
        else if (e is TeXGlue) { str.Append("⁘"); }
        else if (e is TeXPenalty penalty)
        {
          if (penalty.MustBreak) { str.Append("¶"); }
          else if (penalty.Demerits < 0) { str.Append("↓"); }
          else { str.Append("↑"); }
        }
      }
      var suffix =  string.Format("  ({0})", TeX.ComputeBadnessDemerits(StretchRatio));

      return str.ToString() + Prose.ToSubscript(suffix);
    }
    /// <summary>
    /// The start index, before glue, in the TeXBody of this break.
    /// </summary>
    public int Index0 { get; }
    /// <summary>
    /// The end index, at box or penalty, in the TeXBody of this break.
    /// </summary>
    public int Index1 { get; }
    public double LineWidth { get; }
    public int ParagraphIndex { get; }
    public int LineIndex { get; }
    /// <summary>
    /// A reference to the root break in this break sequence. The root breaks
    /// may have breaks but does not have a range.
    /// </summary>
    public TeXBreak Root { get; }
    public TeXBody Stream { get; }
    public long LocalDemerits { get; }
    public long TotalDemerits { get; }
    public double StretchRatio { get; }
    public LineStretchClass StretchCategory
    { get { return TeX.ComputeStretchCategory(StretchRatio); } }
    public double CumulativeBoxWidth
    {
      get
      {
        double w = 0;
        foreach (var b in Boxes) { w += b.Width; }
        return w;
      }
    }
    public double CumulativeGlueWidth
    {
      get
      {
        double w = 0;
        foreach (var g in Glue) { w += g.Width; }
        return w;
      }
    }
    public double MinimumGlueWidth
    {
      get
      {
        double w = 0;
        foreach (var g in Glue) { w += g.MinimumWidth; }
        return w;
      }
    }
    public double MaximumGlueWidth
    {
      get
      {
        double w = 0;
        foreach (var g in Glue) { w += g.MaximumWidth; }
        return w;
      }
    }
    public double PenaltyWidth
    {
      get
      {
        if (Stream[Index1] is TeXPenalty p) { return p.Width; }
        return 0;
      }
    }
    /// <summary>
    /// The sum of the glues' shrink values in the current break.
    /// </summary>
    double TotalShrinkability
    {
      get
      {
        double sum = 0;
        foreach (var g in Glue) { sum += g.Shrink; }
        return sum;
      }
    }
    /// <summary>
    /// The sum of the glues' stretch values in the current break.
    /// </summary>
    double TotalStretchability
    {
      get
      {
        double sum = 0;
        foreach (var g in Glue) { sum += g.Stretch; }
        return sum;
      }
    }
    /// <summary>
    /// The count of aleph-0 stretching (fil) glue in the current break.
    /// </summary>
    public int Aleph0GlueCount
    {
      get
      {
        int count = 0;
        foreach (var g in Glue) { if (g.InfiniteStretchClass == 0) { count++; } }
        return count;
      }
    }
    /// <summary>
    /// The count of aleph-1 stretching (fill) glue in the current break.
    /// </summary>
    public int Aleph1GlueCount
    {
      get
      {
        int count = 0;
        foreach (var g in Glue) { if (g.InfiniteStretchClass == 1) { count++; } }
        return count;
      }
    }
    public double MinimumWidth
    { get { return CumulativeBoxWidth + MinimumGlueWidth + PenaltyWidth; } }
    public double IdealWidth
    { get { return CumulativeBoxWidth + CumulativeGlueWidth; } }
    public double MaximumWidth
    { get { return CumulativeBoxWidth + MaximumGlueWidth + PenaltyWidth; } }
    /// <summary>
    /// A check for whether the line overflows beyond the maximum width of the
    /// line.
    /// </summary>
    public bool Overfull { get { return MinimumWidth > LineWidth; } }
    public bool UnderFull { get { return MaximumWidth < LineWidth; } }
    /// <summary>
    /// The exports this break sequence back out to a TeXBody sequence, in the
    /// correct order. This includes the first (root) break.
    /// </summary>
    public IEnumerable<TeXBreak> BreakSequence
    {
      get
      {
        // Yield breaks in chronological order, beginning with the sentinel
        // that represents the beginning of the TeXBody. See Knuth's TeX on
        // "postlinebreak".
        if (Root == null) { yield return this; yield break; }
        var sequence = new System.Collections.Generic.List<TeXBreak>();
        for (var node = this; node != null; node = node.Root) { sequence.Add(node); }
        for (int i = sequence.Count - 1; i >= 0; i--) { yield return sequence[i]; }
      }
    }
    /// <summary>
    /// A flag used to render <c>Elements</c> with a trailing dash. The
    /// penalty for a hyphenation break comes at least 1 index after the end
    /// of the word it follows.
    /// </summary>
    bool IsAutomaticallyHyphenated
    {
      get
      {
        // A line of a single element cannot have a word before its end, so no hyphen is added.
        if (Index0 == Index1) { return false; }
        if (Stream[Index1] is TeXPenalty p)
        {
          if (p.Hyphenation && Stream[Index1 - 1] is TeXBox b)
          {
            // A hyphen is added only when the element before a hyphenation penalty is a box with
            // text and a font, so empty spacer boxes are never hyphenated.
            if (b.Text != null && b.Font != null) { return true; }
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Horizontal renderable content for a line.
    /// </summary>
    public IEnumerable<ITeXElement> Elements
    {
      get
      {
        // Note that <c>TeXBreak.Index1</c> is inclusive; that's the TeXBreak's
        // purpose; track breaks within a TeXBody collection.
        for (int i = Index0; i <= Index1; i++)
        {
          // The hyphenated box is a new instance built by Append, so its width includes the dash.
          if (i == Index1 - 1 && IsAutomaticallyHyphenated)
          { yield return ((TeXBox)Stream[i]).Append("-"); }
          else { yield return Stream[i]; }
        }
      }
    }
    /// <summary>
    /// Horizontal text content for the line.
    /// </summary>
    public IEnumerable<TeXBox> Boxes
    {
      get
      {
        for (int i = Index0; i <= Index1; i++)
        {
          if (Stream[i] is TeXBox box)
          {
            if (i == Index1 - 1 && IsAutomaticallyHyphenated)
            { yield return box.Append("-"); }
            else { yield return box; }
          }
        }
      }
    }
    /// <summary>
    /// Horizontal glue for the content of a line.
    /// </summary>
    public IEnumerable<TeXGlue> Glue
    {
      get
      {
        for (int i = Index0; i <= Index1; i++)
        { if (Stream[i] is TeXGlue glue) { yield return glue; } }
      }
    }
    /// <summary>
    /// Content penalties. This will at-most have 1 item, i.e. the penalty for
    /// a mid-line hyphenation if applicable.
    /// </summary>
    public IEnumerable<TeXPenalty> Penalties
    {
      get
      {
        for (int i = Index0; i <= Index1; i++)
        { if (Stream[i] is TeXPenalty penalty) { yield return penalty; } }
      }
    }
    public IEnumerable<(TeXBox, double)> BoxesAndOffsets(
      bool allowStretching, bool allowStretchingPastMaximum)
    {
      // If dx is positive, the the line will need to shrink to fit.
      double dx = IdealWidth - LineWidth;
      // A line within 0.001 of its width keeps every glue at its natural width.
      if (System.Math.Abs(dx) < 0.001) { return OffsetIdeal(); }
      if (dx > 0) { return OffsetShrink(dx); }
      if (!allowStretching) { return OffsetIdeal(); }
      // Support 'fil' and 'fill' style stretching.
      int count = Aleph1GlueCount;
      // Infinite-stretch glue of class 1 takes all the extra space before class 0; ordinary
      // stretch is used only when neither is present.
      if (count > 0) { return OffsetAleph(0, -dx / count); }
      count = Aleph0GlueCount;
      if (count > 0) { return OffsetAleph(-dx / count, 0); }
      return OffsetStretch(-dx, allowStretchingPastMaximum);
    }
    private IEnumerable<(TeXBox, double)> OffsetIdeal()
    {
      double offset = 0;
      foreach (var e in Elements)
      {
        if (e is TeXGlue glue) { offset += glue.Width; }
        else if (e is TeXBox box) { yield return (box, offset); offset += box.Width; }
      }
    }
    private IEnumerable<(TeXBox, double)> OffsetShrink(double dx)
    {
      double total = TotalShrinkability;
      double offset = 0;
      foreach (var e in Elements)
      {
        if (e is TeXBox box) { yield return (box, offset); offset += box.Width; }
        else if (e is TeXGlue glue)
        {
          if (!glue.CanShrink) { offset += glue.Width; }
          else
          {
            // The shrink is shared out by each glue's share of the total. Example: dx 6, total 10,
            // shrink 4 gives 2.4, and never more than the glue's own shrink.
            double delta = dx * glue.Shrink / total;
            offset += glue.Width - Math.Min(delta, glue.Shrink);
          }
        }
      }
    }
    private IEnumerable<(TeXBox, double)> OffsetAleph(double aleph0, double aleph1)
    {
      double offset = 0;
      foreach (var e in Elements)
      {
        if (e is TeXGlue glue)
        {
          if (glue.InfiniteStretchClass == 0) { offset += glue.Width + aleph0; }
          else if (glue.InfiniteStretchClass == 1) { offset += glue.Width + aleph1; }
          else { offset += glue.Width; }
        }
        else if (e is TeXBox box) { yield return (box, offset); offset += box.Width; }
      }
    }
    private IEnumerable<(TeXBox, double)> OffsetStretch(double dx, bool overstretch)
    {
      double total = TotalStretchability;
      double offset = 0;
      foreach (var e in Elements)
      {
        if (e is TeXBox box) { yield return (box, offset); offset += box.Width; }
        else if (e is TeXGlue glue)
        {
          if (!glue.CanStretch) { offset += glue.Width; }
          else
          {
            double delta = dx * glue.Stretch / total;
            // Unless overstretching is allowed, each glue grows by at most its own stretch, so the
            // line can end up short of the target width.
            if (!overstretch) { delta = Math.Min(delta, glue.Stretch); }
            offset += glue.Width + delta;
          }
        }
      }
    }
    public void RenderLines(Context context, PointF anchor, TeXLayout layout,
      System.Action<Context, TeXBox, RectangleF> customPainter = null)
    {
      var cache = ToTeXCache(anchor, layout);
      cache.RenderTextBoxes(context);
      for (int i = 0; i < cache.Count; i++)
      {
        var (box, position) = cache[i];
        // Boxes without a font or text are reserved space; they are drawn only by the custom
        // painter and never as text.
        if (box.Font == null || box.Text == null)
        {
          if (customPainter != null)
          {
            var size = new SizeF((float)box.Width, (float)box.Height);
            var rect = new RectangleF(position, size);
            customPainter.Invoke(context, box, rect);
          }
          continue;
        }
        if (string.IsNullOrWhiteSpace(box.Text)) { continue; }
        if (box.Colour.A <= 0) { continue; } // Transparent text is no rendering.
        context.Graphics.DrawText(box.Font, box.Colour, position, box.Text);
      }
    }
    public TeXCache ToTeXCache(PointF anchor, TeXLayout layout)
    { return new TeXCache(this, anchor, layout, true); }
  }
}
