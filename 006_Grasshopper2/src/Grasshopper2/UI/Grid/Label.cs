using System;

using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Grid
{
  /// <summary>
  /// Container of text label properties.
  /// </summary>
  public class Label
  {
    /// <summary>
    /// Initialize a new instance.
    /// </summary>
    public Label(Font font, Color colour, string text, PointF position, LabelAlignment horizontal, LabelAlignment vertical, SizeF padding, LabelFreedom freedom)
    {
      // Font and text must not be null, because both are measured right away.
      this.Font = font ?? throw new ArgumentNullException(nameof(font));
      this.Text = text ?? throw new ArgumentNullException(nameof(text));
      this.Colour = colour;
      this.Freedom = freedom;

      var textSize = font.MeasureString(text);
      // Near keeps the anchor, Centre shifts by half the size, Far by the full size; e.g. width 40
      // with Centre at x 100 starts at 80.
      float x = AlignmentOffset(position.X, textSize.Width, horizontal);
      float y = AlignmentOffset(position.Y, textSize.Height, vertical);
      this.Point = new PointF(x, y);
      var box = new RectangleF(this.Point, textSize);
      // The padding only grows the spacing box; the drawing origin Point is not moved.
      box.Inflate(padding);
      this.Box = box;
    }

    static float AlignmentOffset(float anchor, float size, LabelAlignment alignment)
    {
      switch (alignment)
      {
        case LabelAlignment.Near: return anchor;
        case LabelAlignment.Centre: return anchor - 0.5f * size;
        case LabelAlignment.Far: return anchor - size;
      }
      // Any alignment other than the three handled values throws.
      throw new ArgumentOutOfRangeException($"Unrecognized label alignment '{alignment}'");
    }

    /// <summary>
    /// Gets the font to use to draw the label.
    /// </summary>
    public Font Font { get; }

    /// <summary>
    /// Gets the text of the label.
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Gets the label colour.
    /// </summary>
    public Color Colour { get; }

    /// <summary>
    /// Gets the origin of the label (bottom-left corner of the text box).
    /// </summary>
    public PointF Point { get; }

    /// <summary>
    /// Gets the label box including exterior padding.
    /// </summary>
    public RectangleF Box { get; }

    /// <summary>
    /// Gets the freedom of the label.
    /// This specifies whether the label can stick outside the bounds of its container.
    /// </summary>
    public LabelFreedom Freedom { get; }
  }
}
