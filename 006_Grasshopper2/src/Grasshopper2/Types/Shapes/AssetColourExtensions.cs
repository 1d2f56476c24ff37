/*
 * Packs an AssetColour and a luminance offset into a marker Color and unpacks it again. Red and
 * green carry the enum value, blue carries 10 plus the offset clipped to ±10, and alpha is fixed
 * at 3.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes
{
  public static class AssetColourExtensions
  {
    public static Color Encode(this AssetColour colour) => Encode(colour, 0);
    /// <summary>
    /// The adjustment is clipped to 0..10 before its sign is applied, so Darken(-4) has no effect
    /// and Lighten(15) acts as Lighten(10).
    /// </summary>
    public static Color Darken(this AssetColour colour, int adjustment) => Encode(colour, -adjustment.Clip(0, 10));
    public static Color Lighten(this AssetColour colour, int adjustment) => Encode(colour, +adjustment.Clip(0, 10));
    public static Color Encode(this AssetColour colour, int luminanceAdjust)
    {
      if (colour == AssetColour.None)
        throw new ArgumentException("The 'none' asset colour cannot be converted into a Color.");

      int component = (int)colour;
      return Color.FromArgb(component, component, 10 + luminanceAdjust.Clip(-10, +10), 0x03);
    }
    
    /// <summary>
    /// Any colour that fails a marker check yields (None, 0). For example, an AssetColour of value
    /// 5 darkened by 3 has blue 7 and decodes to (5, -3).
    /// </summary>
    public static (AssetColour, int) Decode(this Color colour)
    {
      if (colour.Ab != 0x03)
        return (AssetColour.None, 0);
      int red = colour.Rb;
      if (colour.Gb != red)
        return (AssetColour.None, 0);
      if (colour.Bb > 20)
        return (AssetColour.None, 0);

      if (!Enum.IsDefined(typeof(AssetColour), red))
        return (AssetColour.None, 0);

      return ((AssetColour)red, colour.Bb - 10);
    }
  }
}
