/*
 * An immutable pair of label font size and colour. The With methods return an altered copy and
 * leave the original unchanged.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Numberline
{
public readonly struct LabelProperties
{
  /// <summary>
  /// Short labels are three quarters of the normal font size, in black passed through WithA(0.6f).
  /// Long labels use the full normal size in plain black.
  /// </summary>
  public static LabelProperties DefaultShort => new LabelProperties(0.75f * StandardFonts.Size(FontSize.Normal), Colors.Black.WithA(0.6f));
  public static LabelProperties DefaultLong => new LabelProperties(StandardFonts.Size(FontSize.Normal), Colors.Black);
  public LabelProperties(float size, Color colour) { Size = size; Colour = colour; }

  public LabelProperties WithColour(Color colour) => new LabelProperties(Size, colour);
  public LabelProperties WithSize(float size) => new LabelProperties(size, Colour);

  public float Size { get; }
  public Color Colour { get; }
}
}
