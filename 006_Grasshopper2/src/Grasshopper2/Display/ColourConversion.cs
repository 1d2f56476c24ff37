/*
 * Packs colours into one 64-bit value with four 16-bit channels: red in the lowest 16 bits, then
 * green, then blue, with alpha in the top 16. The three ShadingColour overloads first bring their
 * input to an Eto colour with float channels, clamp each channel to 0..1 and scale it to 0..65535.
 * ToEto and ToSystemDrawing unpack the value again, and ShadingColourToGH2 goes through ToEto.
 * WithTransparency and WithOpacity rewrite only the alpha word and leave the colour bits alone.
 */
using System;

using Grasshopper2.Extensions;

using Rhino;

namespace Grasshopper2.Display
{
  internal static class ColourConversion
  {
    private static ushort Float01ToU16(float x)
    {
      // Clamping before the scale keeps the ushort cast in range. For example, 1.2 becomes 65535
      // and 0.5 gives 32767.5, which Math.Round's default to-even rounding turns into 32768.
      x = x < 0.0f ? 0.0f : x > 1.0f ? 1.0f : x;
      return (ushort) Math.Round(x * ushort.MaxValue);
    }

    private static ushort Double01ToU16(double x)
    {
      x = x < 0.0 ? 0.0 : x > 1.0 ? 1.0 : x;
      return (ushort) Math.Round(x * ushort.MaxValue);
    }

    internal static ulong ShadingColour(Types.Colour.Colour c)
    {
      var eto = c.ToEto();
      var r = Float01ToU16(eto.R);
      var g = Float01ToU16(eto.G);
      var b = Float01ToU16(eto.B);
      var a = Float01ToU16(eto.A);
      // Example of the layout: opaque pure red packs to 0xFFFF00000000FFFF, with alpha in bits 48
      // to 63 and red in bits 0 to 15.
      return ((ulong) a << 48) | ((ulong) b << 32) | ((ulong) g << 16) | (ulong) r;
    }

    internal static ulong ShadingColour(System.Drawing.Color c)
    {
      var eto = c.ToEto();
      var r = Float01ToU16(eto.R);
      var g = Float01ToU16(eto.G);
      var b = Float01ToU16(eto.B);
      var a = Float01ToU16(eto.A);
      return ((ulong) a << 48) | ((ulong) b << 32) | ((ulong) g << 16) | (ulong) r;
    }

    internal static ulong ShadingColour(global::Eto.Drawing.Color eto)
    {
      var r = Float01ToU16(eto.R);
      var g = Float01ToU16(eto.G);
      var b = Float01ToU16(eto.B);
      var a = Float01ToU16(eto.A);
      return ((ulong) a << 48) | ((ulong) b << 32) | ((ulong) g << 16) | (ulong) r;
    }

    internal static global::Eto.Drawing.Color ToEto(ulong v)
    {
      // The cast to ushort keeps only the low 16 bits of the shifted value, so each channel is
      // extracted without a mask.
      ushort a = (ushort)(v >> 48);
      ushort b = (ushort)(v >> 32);
      ushort g = (ushort)(v >> 16);
      ushort r = (ushort) v;

      var r0 = r / (float) ushort.MaxValue;
      var g0 = g / (float) ushort.MaxValue;
      var b0 = b / (float) ushort.MaxValue;
      var a0 = a / (float) ushort.MaxValue;

      return new global::Eto.Drawing.Color(r0, g0, b0, a0);
    }

    internal static System.Drawing.Color ToSystemDrawing(ulong v)
    {
      ushort a = (ushort) (v >> 48);
      ushort b = (ushort) (v >> 32);
      ushort g = (ushort) (v >> 16);
      ushort r = (ushort) v;

      // Scaling to bytes truncates rather than rounds. So 65535 maps to 255, but 32768 gives
      // 127.50… and becomes 127, and a round trip through the 16-bit form can drop a value by one
      // step.
      byte r0 = (byte) (r * (double) byte.MaxValue / (double) ushort.MaxValue);
      byte g0 = (byte) (g * (double) byte.MaxValue / (double) ushort.MaxValue);
      byte b0 = (byte) (b * (double) byte.MaxValue / (double) ushort.MaxValue);
      byte a0 = (byte) (a * (double) byte.MaxValue / (double) ushort.MaxValue);

      // FromArgb takes alpha first, unlike the packed order.
      return System.Drawing.Color.FromArgb(a0, r0, g0, b0);
    }

    internal static Types.Colour.Colour ShadingColourToGH2(ulong v)
    {
      return Types.Colour.Colour.FromEto(ColourConversion.ToEto(v));
    }

    internal static ulong WithTransparency(ulong orig, double transp)
    {
      // A transparency of 0.25 gives alpha round(0.75 × 65535) = 49151, so full transparency
      // stores alpha 0.
      transp = transp < 0.0 ? 0.0 : transp > 1.0 ? 1.0 : transp;
      var alpha = (ushort)Math.Round((1.0 - transp) * ushort.MaxValue);
      // & binds tighter than |, so the old alpha word is cleared before the new one is ORed in,
      // and the RGB bits are kept.
      return orig & ~(0xFFFF000000000000ul) | ((ulong)alpha << 48);
    }

    internal static ulong WithOpacity(ulong orig, double o)
    {
      o = o < 0.0 ? 0.0 : o > 1.0 ? 1.0 : o;
      // Unlike WithTransparency, this uses the value as alpha directly, so an opacity of 0.25
      // stores 16384.
      var alpha = (ushort)Math.Round(o * ushort.MaxValue);
      return orig & ~(0xFFFF000000000000ul) | ((ulong)alpha << 48);
    }
  }
}
