using Grasshopper2.Eto.Drawing;
using Eto.Drawing;
using System;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// A TeXBox is the simplest TeX elements and in its most basic form it
  /// simply encapsulates a string.
  /// </summary>
  public sealed class TeXBox : ITeXElement
  {
    /// <summary>
    /// The default box has null text and font, no size and a deep pink colour; renderers treat
    /// boxes with a null font as custom-painted space.
    /// </summary>
    public TeXBox()
      : this(null, null, Colors.DeepPink, 0, 0, 0f, TeXBoxTraits.None)
    { }
    /// <summary>
    /// Useful for creating empty boxes at the head of a TeXBody, e.g. for
    /// empty lines and indents.
    /// </summary>
    public TeXBox(double width, double height, string id = null)
      : this(id, null, Colors.DeepPink, width, height, 0f, TeXBoxTraits.None)
    { }
    public TeXBox(string text, Font font, Color colour = default)
      : this(text, font, colour, double.NaN, double.NaN, 0f, TeXBoxTraits.None)
    {
      // Text is stored as empty instead of null, while the measurement still uses the original
      // argument.
      Text = text ?? string.Empty;
      Font = font ?? throw new ArgumentNullException("font");
      // The box is measured a second time here, although the private constructor already measured
      // it because of the NaN size.
      var size = font.MeasureString(text);
      Width = size.Width; Height = size.Height;
      if (colour == default) { Colour = Colors.Black; }
      else { Colour = colour; }
    }
    internal TeXBox(string text, Font font, Color colour, TeXBoxTraits traits)
    : this(text, font, colour, double.NaN, double.NaN, 0f, traits)
    {
      Text = text ?? string.Empty; Font = font ?? throw new ArgumentNullException("font");
    }
    private TeXBox(string text, Font font, Color colour, double width, double height, float offset, TeXBoxTraits traits)
    {
      Text = text; Font = font; Colour = colour; Width = width; Height = height;
      VerticalOffset = offset;
      Traits = traits;
      // The colour default means "unset" and becomes black, so a caller cannot pass the default
      // colour itself.
      if (colour == default) { Colour = Colors.Black; } else { Colour = colour; }
      // NaN width or height means the size comes from measuring the text with the font, so the
      // font must not be null in that case.
      if (double.IsNaN(width) || double.IsNaN(height))
      {
        var size = font.MeasureString(text);
        Width = size.Width; Height = size.Height;
      }
    }
    /// <summary>
    /// The TeXType of element; a TeXBox.
    /// </summary>
    public TeXType Type { get { return TeXType.Box; } }
    /// <summary>
    /// The font used to typeset the text. If this is null, TeXBoxes are used
    /// to generated space for custom renditions.
    /// </summary>
    public Font Font { get; }
    /// <summary>
    /// The text value of this TeXBox.
    /// </summary>
    public string Text { get; }
    /// <summary>
    /// The colour used to typeset the text. Or the colour of custom empty
    /// boxes.
    /// </summary>
    public Color Colour { get; }
    /// <summary>
    /// Qualities such as superscript/subscript or colour change affect the
    /// TeXState while the box is being interpreted by the KP algorithm.
    /// </summary>
    internal TeXBoxTraits Traits { get; }
    /// <summary>
    /// The width in absolute terms of this box.
    /// </summary>
    public double Width { get; }
    /// <summary>
    /// The height in absolute terms of this box.
    /// </summary>
    public double Height { get; }
    /// <summary>
    /// Returns the box's distance above the baseline. Positive numbers bring
    /// a box above the baseline, and negative bring it below. E.g. this allows
    /// a first letter to be bigger than the it's neighbours.
    /// </summary>
    public float VerticalOffset { get; }
    /// <summary>
    /// Returns a box with the logical vertical offset applied. While box
    /// render transforms are multiplied by StandardFonts.ScaleFactor, this
    /// transform is not. This gives finer control over resolution.
    /// </summary>
    public TeXBox WithLogicalOffset(float offset)
    {
      // An unchanged offset returns the same instance and does not allocate.
      if (offset.Equals(VerticalOffset)) { return this; }
      return new TeXBox(Text, Font, Colour, Width, Height, offset, Traits);
    }
    public TeXBox WithTypographicOffset(float offset)
    { return WithLogicalOffset(offset * StandardFonts.PixelsPerPoint); }
    public override string ToString()
    {
      if (string.IsNullOrEmpty(Text))
      { return string.Format("[w:{0:0.#}]", Width); }
      string str;
      if (Text.Length <= 6) { str = Text; }
      // Truncate longer strings with an ellipsis.
      else { str = Text.Substring(0, Math.Min(Text.Length, 5)) + "…"; }
      return string.Format("['{0}' w:{1:0.#}]", str, Width);
    }
    public TeXBox Append(string text)
    { return new TeXBox(Text + text, Font, Colour, Traits); }
  }
}
