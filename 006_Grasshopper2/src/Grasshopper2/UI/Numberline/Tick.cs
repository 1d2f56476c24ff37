/*
 * One tick laid out on the numberline. It records its numeric value, the boxes for its mark and
 * its label, the label's text, font and colour, and whether the mark is round.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.UI.Numberline
{
public sealed class Tick
{
  internal Tick(decimal value, RectangleF labelBox, string labelText, Color labelColour, Font labelFont, RectangleF tickBox, Color tickColour)
  {
    Value = value;
    LabelBox = labelBox;
    LabelFont = labelFont;
    LabelText = labelText;
    LabelColour = labelColour;
    TickBox = tickBox;
    TickColour = tickColour;
    // The tick counts as circular only when its box is exactly square. For example, 3 by 3 gives
    // true, while 3 by 3.0001 gives false.
    CircularTick = tickBox.Width.Equals(tickBox.Height);
  }

  public decimal Value { get; }
  public Font LabelFont { get; }
  public string LabelText { get; }
  public Color LabelColour { get; }
  public RectangleF LabelBox { get; }
  public RectangleF TickBox { get; }
  public Color TickColour { get; }
  public bool CircularTick { get; }
}
}
