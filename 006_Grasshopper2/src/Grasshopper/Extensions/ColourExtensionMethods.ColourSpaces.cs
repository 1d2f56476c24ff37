using System;

using Drawing = Eto.Drawing;
using Color = Eto.Drawing.Color;
using Colors = Eto.Drawing.Colors;
using ColorHSL = Eto.Drawing.ColorHSL;
using ColorHSB = Eto.Drawing.ColorHSB;

namespace Grasshopper.Extensions
{
  public static partial class ColourExtensionMethods
  {
    /// <summary>
    /// The exponent applied to gamma-adjusted luminance in the HSP and sinusoidal mappings.
    /// Sinusoidal_Rgb applies its reciprocal to invert it.
    /// </summary>
    private const double LuminanceCoefficient = 1.4;

    public static void Rgb_CubeStandard(this Color colour, out double x, out double y, out double z)
    {
      x = colour.R;
      y = colour.G;
      z = colour.B;
    }

    public static void Rgb_CubeGamma(this Color colour, out double x, out double y, out double z)
    {
      x = Gamma(colour.R, 2.4f);
      y = Gamma(colour.G, 2.4f);
      z = Gamma(colour.B, 2.4f);
    }

    public static void Rgb_CubeSquare(this Color colour, out double x, out double y, out double z)
    {
      x = colour.R * colour.R;
      y = colour.G * colour.G;
      z = colour.B * colour.B;
    }

    public static void Rgb_CylinderHsl(this Color colour, out double x, out double y, out double z)
    {
      var hsl = colour.ToHSL();
      var a = Math.PI * hsl.H / 180.0;
      double l = hsl.L;
      double s = hsl.S;


      x = s * Math.Cos(a);
      y = s * Math.Sin(a);
      // Lightness in the range 0–1 is mapped onto a height of −1 to +1; the radius is the
      // saturation and the angle is the hue in radians.
      z = (2.0 * l) - 1.0;
    }

    public static void Rgb_CylinderHsv(this Color colour, out double x, out double y, out double z)
    {
      var hsv = colour.ToHSB();
      var a = Math.PI * hsv.H / 180.0;
      double v = hsv.B;
      double s = hsv.S;

      x = s * Math.Cos(a);
      y = s * Math.Sin(a);
      z = (2.0 * v) - 1.0;
    }

    public static void Rgb_CylinderHsp(this Color colour, out double x, out double y, out double z)
    {
      var hsp = colour.ToHSL();
      var a = Math.PI * hsp.H / 180.0;
      double p = colour.GetLuminance(metric: LuminanceMetric.YCbCrGammaAdjusted);
      p = Math.Pow(p, LuminanceCoefficient);
      double s = hsp.S;

      x = s * Math.Cos(a);
      y = s * Math.Sin(a);
      z = (2.0 * p) - 1.0;
    }

    public static void Rgb_Sinusoidal(this Color colour, out double x, out double y, out double z)
    {
      var hsp = colour.ToHSL();
      var a = (Math.PI / 180.0) * hsp.H;
      double p = colour.GetLuminance(metric: LuminanceMetric.YCbCrGammaAdjusted);
      p = Math.Pow(p, LuminanceCoefficient);
      double s = hsp.S;

      // The radius shrinks to zero at both luminance ends and reaches 0.5 at mid-luminance, so
      // black and white become the tips of the solid.
      var m = 0.5 * Math.Sin(Math.PI * p);

      x = m * s * Math.Cos(a);
      y = m * s * Math.Sin(a);
      z = (2.0 * p) - 1.0;
    }

    /// <summary>
    /// Converts a sinusoidal XYZ coordinate inside a unit cylinder into an Eto Colour object.
    /// </summary>
    /// <param name="x">Scaled X Coordinate within the cylinder. The horizontal component.</param>
    /// <param name="y">Scaled Y Coordinate within the cylinder. The vertical component.</param>
    /// <param name="z">Scaled Z Coordinate within the cylinder. The height component.</param>
    /// <returns>Eto colour object corresponding to an input coordinate on a sinusoidal colour space.</returns>
    public static Color Sinusoidal_Rgb(double x, double y, double z)
    {
      // Strictly speaking, if z is on the limit, this means only 0 or 1 for lightness, and forces us to
      // return either solid white or black; forregoing the need to execute the following computations.
      if (z <= -1.0) return Colors.Black;
      // These are the tips of the solid, where the radius is always zero, so hue and saturation
      // are irrelevant.
      if (z >= +1.0) return Colors.White;

      double l = 0.5 * z + 0.5;
      double p = Math.Sin(Math.PI * l);
      p /= 2.0;
      // The height is mapped back to luminance by undoing the 1.4 exponent; p is the largest
      // radius allowed at this height.
      l = Math.Pow(l, 1.0 / LuminanceCoefficient);

      double s = 0.0;
      double h = 0.0;

      if (Math.Abs(x) < 1e-6 && Math.Abs(y) < 1e-6)
      {
        // Zero saturation => hue has no effect => black/white/grey.
        // If XY = 0, this could be interpreted as 'hue is undefined', and just fixed at an arbitrary 0 degree, since saturation is still 0 because of the division by p.
      }
      else
      {
        // Dividing by the largest allowed radius recovers the saturation; points outside the solid
        // are clipped to full saturation.
        if (p > 1e-6) s = Math.Sqrt((x * x) + (y * y)) / p;
        s = s.Clip(0.0, 1.0);
        h = 180.0 * Math.Atan2(y, x) / Math.PI;
        h = Maths.Wrap(h, 0.0, 360.0);
      }

      // The HSL colour is then corrected so that its gamma-adjusted luminance matches l, since HSL
      // lightness and that luminance differ for most hues.
      return ((Color)new ColorHSL((float)h, (float)s, (float)l, 1.0f)).SetLuminance((float)l, LuminanceMetric.YCbCrGammaAdjusted);
    }



  }
}
