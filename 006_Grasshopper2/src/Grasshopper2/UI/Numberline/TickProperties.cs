/*
 * An immutable length, thickness and colour for one class of tick mark. WithColour returns a
 * recoloured copy with the same length and thickness.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Numberline
{
public readonly struct TickProperties
{
  /// <summary>
  /// Short ticks are half the length of long ones (4 versus 8) and drawn in a fainter black. Both
  /// are 1 unit thick.
  /// </summary>
  public static TickProperties DefaultShort => new TickProperties(4f, 1f, Colors.Black.WithA(0.6f));
  public static TickProperties DefaultLong => new TickProperties(8f, 1f, Colors.Black);
  public TickProperties(float length, float thickness, Color colour)
  {
    Colour = colour;
    Length = length;
    Thickness = thickness;
  }

  public TickProperties WithColour(Color colour) => new TickProperties(Length, Thickness, colour);

  public float Length { get; }
  public float Thickness { get; }
  public Color Colour { get; }
}
}
