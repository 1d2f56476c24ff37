namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// How line-width and stretch should be handled during typesetting.
  /// </summary>
  public sealed class TeXLayout
  {
    /// <summary>
    /// Create a simple default layout with the given width.
    /// </summary>
    public static TeXLayout Create(double lineWidth, double lineSpace = 0, double paragraphSpace = 0) {
      // Every layout made here uses a stretch limit of 2 and punctuation stretching on.
      return new TeXLayout(lineWidth, lineSpace, paragraphSpace, 2.0, true);
    }

    private TeXLayout(double lineWidth, double lineSpace, double paragraphSpace, double stretchLimit, bool stretchPunctuation) {
      // NaN and widths below 1 are forced to 1, so LineWidth is always at least 1 and alignment
      // arithmetic stays finite.
      if (double.IsNaN(lineWidth) || lineWidth < 1.0) { 
        lineWidth = 1.0;
      }

      LineWidth = lineWidth;
      LineSpace = lineSpace;
      ParagraphSpace = paragraphSpace;
      StretchLimit = stretchLimit;
      StretchPunctuation = stretchPunctuation;
    }

    /// <summary>
    /// Ideal width of a line of text, before centering or justification occurs.
    /// </summary>
    public double LineWidth { get; }

    /// <summary>
    /// Ideal space between the bottom of one line and the top of the next.
    /// </summary>
    public double LineSpace { get; }

    /// <summary>
    /// Ideal space between the last line of one paragraph and the top of first line of the next.
    /// </summary>
    public double ParagraphSpace { get; }

    /// <summary>
    /// Maximum permitted stretch (or shrink) factor for a single glue piece. Larger values usually reduce the number of candidate
    /// linebreaks, thereby causing less work for the solver, but can lead to suboptimal results during fitting.
    /// </summary>
    public double StretchLimit { get; }

    /// <summary>
    /// Unbreakable glue following a punctuation mark (but not inside of one) that can stretch if needed.
    /// </summary>
    public bool StretchPunctuation { get; }

    #region Convenience methods

    /// <summary>
    /// Provides a new layout of the desired width, matching other parameters of the previous layout.
    /// </summary>
    /// <param name="newWidth">Width of the layout, clamped to at least 1.</param>
    public TeXLayout WithLineWidth(double newWidth) {
      // Goes through the same constructor, so the clamp to 1 applies here as well.
      return new TeXLayout(newWidth, LineSpace, ParagraphSpace, StretchLimit, StretchPunctuation);
    }

    /// <summary>
    /// Provides a new layout with the given vertical line spacings, matching other parameters of the previous layout.
    /// </summary>
    /// <param name="newLineSpace">Space between lines.</param>
    /// <param name="newParagraphSpace">Space between paragraphs.</param>
    public TeXLayout WithVerticalSpacing(double newLineSpace, double newParagraphSpace) {
      return new TeXLayout(LineWidth, newLineSpace, newParagraphSpace, StretchLimit, StretchPunctuation);
    }

    /// <summary>
    /// Provides a new layout with the given stretch limit, matching other parameters of the previous layout.
    /// </summary>
    public TeXLayout WithStretchLimit(double newLimit) {
      return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, newLimit, StretchPunctuation);
    }

    /// <summary>
    /// Provides a new configuration with punctuation stretching enabled.
    /// </summary>
    public TeXLayout WithPunctuationStretching() {
      return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, StretchLimit, true);
    }

    /// <summary>
    /// Provides a new configuration with punctuation stretching disabled.
    /// </summary>
    public TeXLayout WithoutPunctuationStretching() {
      return new TeXLayout(LineWidth, LineSpace, ParagraphSpace, StretchLimit, false);
    }

    #endregion
  }
}
