using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Web;

using Color = Eto.Drawing.Color;
using Colors = Eto.Drawing.Colors;

using ColorHSL = Eto.Drawing.ColorHSL;
using ColorHSB = Eto.Drawing.ColorHSB;

using MathNet.Numerics.Interpolation;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Extensions
{
  public static partial class ColourExtensionMethods
  {
    private static IInterpolation _darkCurve = null;

    // https://computergraphics.stackexchange.com/questions/8369/formula-to-correct-the-gamma-encoded-pictures-to-make-them-look-natural
    // For standard 8-bit images, a gamma correction of 2.4 is recommended

    // https://stackoverflow.com/questions/596216/formula-to-determine-perceived-brightness-of-rgb-color

    // https://en.wikipedia.org/wiki/Luma_(video)#Rec._709_luma_coefficients
    //   linear: 0.2126 * red + 0.7152 * green + 0.0722 * blue

    // https://en.wikipedia.org/wiki/Perceived_brightness
    //   perceived: sqrt ( color.R * color.R * 0.299 + color.G * color.G * 0.587 + color.B * color.B * 0.114 )
    //   roughly: 0.299 * red + 0.587 * green + 0.114 * blue

    // https://stats.stackexchange.com/questions/385316/how-to-compute-perceived-brightness-of-a-color#
    //   0.299 r + 0.587 g + 0.114 b
    //   0.299 red + 0.587 green + 0.114 blue

    /// <summary>
    /// Round all component colour values to the nearest 1000th. This will also round the alpha values.
    /// </summary>
    /// <returns>Rounded colour.</returns>
    public static Color Round(this Color colour)
    {
      var r = (float)Math.Round(colour.R, 3);
      var g = (float)Math.Round(colour.G, 3);
      var b = (float)Math.Round(colour.B, 3);
      var a = (float)Math.Round(colour.A, 3);
      return new Color((float)r, (float)g, (float)b, (float)a);
    }

    /// <summary>
    /// Constrain all component colour values to the range [0.0, 1.0]. This will also apply to the alpha values.
    /// </summary>
    /// <returns>Limited colour.</returns>
    public static Color Clip(this Color colour)
    {
      return new Color
      (
        colour.R.Clip(0.0f, 1.0f),
        colour.G.Clip(0.0f, 1.0f),
        colour.B.Clip(0.0f, 1.0f),
        colour.A.Clip(0.0f, 1.0f)
      );
    }

    public static float GetHue(this Color colour)
    {
      var hsb = new ColorHSB(colour);
      return hsb.H;
    }

    public static float GetSaturation(this Color colour)
    {
      var hsb = new ColorHSB(colour);
      return hsb.S;
    }

    public static float GetLuminance(this Color colour)
    {
      return colour.GetLuminance(metric: LuminanceMetric.YCbCrGammaAdjusted);
    }

    public static float GetLuminance(this Color colour, LuminanceMetric metric)
    {
      float r = colour.R;
      float g = colour.G;
      float b = colour.B;

      switch (metric)
      {
        case LuminanceMetric.Average:
          return (0.33333f * r) + (0.33333f * g) + (0.33333f * b);
        case LuminanceMetric.Desaturate:
          // Finds the minimum and maximum channels to take their midpoint. The names are reversed,
          // since min ends up holding the larger value, but the result is the same because both
          // halves are weighted equally.
          var min = r;
          var max = r;
          if (b > min) min = b;
          else max = b;
          if (g > min) min = g;
          else if (g < max) max = g;
          return (0.5f * min) + (0.5f * max);
        case LuminanceMetric.YCbCrPhotometric:
          return (0.299f * r) + (0.587f * g) + (0.114f * b);
        case LuminanceMetric.HdtvPhotometric:
          return (0.2126f * r) + (0.7152f * g) + (0.0722f * b);
        // The channels are linearised with an exponent of 2.4, weighted, and then re-encoded, so
        // the result stays in the same gamma-encoded 0–1 scale as the input.
        case LuminanceMetric.YCbCrGammaAdjusted:
          r = Ungamma(r, 2.4f);
          g = Ungamma(g, 2.4f);
          b = Ungamma(b, 2.4f);
          return Gamma((0.299f * r) + (0.587f * g) + (0.114f * b), 2.4f);
        case LuminanceMetric.HdtvGammaAdjusted:
          r = Ungamma(r, 2.4f);
          g = Ungamma(g, 2.4f);
          b = Ungamma(b, 2.4f);
          return Gamma((0.2126f * r) + (0.7152f * g) + (0.0722f * b), 2.4f);
        // The square root of a weighted sum of squares. A white of (1, 1, 1) gives exactly 1
        // because the weights add up to 1.
        case LuminanceMetric.YCbCrPerceived:
          r = ((0.299f * r) * (r));
          g = ((0.587f * g) * (g));
          b = ((0.114f * b) * (b));
          return (float)(Math.Sqrt(r + g + b));
        case LuminanceMetric.HdtvPerceived:
          r = ((0.2126f * r) * (r));
          g = ((0.7152f * g) * (g));
          b = ((0.0722f * b) * (b));
          return (float)(Math.Sqrt(r + g + b));
        default:
          throw new InvalidOperationException($"Unknown luminance metric: {metric}");
      }
    }

    /// <summary>
    /// Convert between linear and gamma space.
    /// </summary>
    /// <param name="colour">Enclosing colour.</param>
    /// <param name="factor">Gamma factor.</param>
    /// <returns>Converted colour.</returns>
    public static Color Gamma(this Color colour, float factor = 2.2f)
    {
      if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");
      // Gamma encoding is implemented as ungamma with the reciprocal exponent, so 2.2 becomes a
      // power of about 0.4545.
      return colour.Ungamma(1.0f / factor);
    }

    /// <summary>
    /// Convert between gamma and linear space.
    /// </summary>
    /// <param name="colour">Enclosing colour.</param>
    /// <param name="factor">Gamma factor.</param>
    /// <returns>Converted colour.</returns>
    public static Color Ungamma(this Color colour, float factor = 2.2f)
    {
      if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");
      // This method has no guard for negative channels, unlike the scalar overload, so a negative
      // channel with a fractional factor produces NaN.
      var r = (float)Math.Pow(colour.R, factor);
      var g = (float)Math.Pow(colour.G, factor);
      var b = (float)Math.Pow(colour.B, factor);
      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Convert between linear and gamma space.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <param name="factor">Gamma factor.</param>
    /// <returns>Converted value.</returns>
    public static float Gamma(float value, float factor)
    {
      if (factor <= 0f) throw new ArgumentException("Factor must be strictly positive.");
      // Zero and negative inputs return 0 rather than reaching Math.Pow, where a negative base
      // with a fractional exponent would give NaN.
      if (value <= 0f) return 0f;
      return (float)Math.Pow(value, 1.0 / factor);
    }

    /// <summary>
    /// Convert between linear and gamma space.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <param name="factor">Gamma factor.</param>
    /// <returns>Converted value.</returns>
    public static float Ungamma(float value, float factor)
    {
      if (factor <= 0) throw new ArgumentException("Factor must be strictly positive.");
      if (value <= 0) return 0f;
      return (float)Math.Pow(value, factor);
    }

    public static Color SetHue(this Color colour, float hue)
    {
      // Hue is wrapped into [0, 360), so for example −30 becomes 330.
      hue = Maths.Wrap(hue, 0.0f, 360.00f);
      var hsl = new ColorHSL(colour) { H = hue };
      return hsl.ToColor();
    }

    public static Color SetSaturation(this Color colour, float saturation)
    {
      var hsb = new ColorHSB(colour) { S = saturation };
      return hsb.ToColor();
    }

    public static Color SetBrightness(this Color colour, float brightness)
    {
      var hsb = new ColorHSB(colour) { B = brightness };
      return hsb.ToColor();
    }

    public static Color Desaturate(this Color colour, float amount, LuminanceMetric metric = LuminanceMetric.YCbCrGammaAdjusted)
    {
      // An amount of zero or less leaves the colour untouched; larger amounts are capped at 1,
      // which is full greyscale at the measured luminance.
      if (amount <= 0) return colour;
      amount = amount.Clip(0.0f, 1.0f);

      var lum = colour.GetLuminance(metric);
      var red = (1f - amount) * colour.R + amount * lum;
      var gre = (1f - amount) * colour.G + amount * lum;
      var blu = (1f - amount) * colour.B + amount * lum;

      return new Color(red, gre, blu, colour.A);
    }

    public static Color SetLuminance(this Color colour, float luminance, LuminanceMetric metric)
    {
      return (Color)colour.ToHSL().SetLuminance(luminance, metric);
    }

    public static ColorHSL SetLuminance(this ColorHSL colour, float luminance, LuminanceMetric metric)
    {
      // Targets at or beyond the ends of the range are answered directly with lightness 0 or 1, so
      // the search only runs for values strictly inside it.
      if (luminance <= 0f) return new ColorHSL(colour.H, colour.S, 0f, colour.A);
      if (luminance >= 1f) return new ColorHSL(colour.H, colour.S, 1f, colour.A);

      float lower = 0f;
      float upper = 1f;

      // The first guess is the target value itself, not the midpoint, which often lands close on
      // the first try.
      float half = luminance;

      // A bisection on HSL lightness, kept between lower and upper. It gives up after 16 rounds,
      // by which point the interval is 1/65536 wide, or stops once the measured luminance is
      // within 0.0001 of the target. The search assumes luminance rises with lightness for a fixed
      // hue and saturation.
      for (int i = 1; ; i += 1)
      {
        var m = new ColorHSL(colour.H, colour.S, half, colour.A);
        if (i > 16) return m;

        var lum = ((Color)m).GetLuminance(metric) - luminance;
        if (Math.Abs(lum) < 0.0001f) return m;

        if (lum < 0.0f) lower = half;
        else upper = half;

        half = 0.5f * lower + 0.5f * upper;
      }
    }

    public static Color Invert(this Color colour, bool maintainLuminance)
    {
      if (maintainLuminance)
      {
        var hsl = colour.ToHSL();
        // The hue is rotated by 180° while saturation and lightness are kept. Alpha is forced to 1
        // here, and the original alpha is put back on the next line.
        hsl = new ColorHSL((hsl.H + 180.0f) % 360.0f, hsl.S, hsl.L, 1.0f);
        return new Color((Color)hsl, colour.A);
      }
      return new Color(1f - colour.R, 1f - colour.G, 1f - colour.B, colour.A);
    }

    /// <summary>
    /// Gets the correct contrast colour for a specific background. The
    /// correct background has a hue that is shifted towards this colour's hue
    /// and a brightness that is visibly different from the background's. The
    /// colour's saturation and alpha are preserved.
    /// </summary>
    /// <param name="colour">The enclosing colour; the background of interest.</param>
    /// <param name="contrast">Amount of contrast, between 0.0 (enclosing colour) and 1.0 (black or white).</param>
    public static Color Contrast(this Color colour, float contrast = +0.8f)
    {
      var target = Colors.Black;
      if (colour.IsDarkBackground()) target = Colors.White;
      // The colour moves towards black on a light backdrop and towards white on a dark one. Alpha
      // moves too, which makes an already opaque colour stay opaque.
      return colour.MoveTo(target, contrast, moveAlpha: true);
    }

    /// <summary>
    /// Determines if background colour is darker than foregrounds.
    /// </summary>
    public static bool IsDarkBackground(this Color colour)
    {
      // The spline is built lazily on first use and cached in a static field. Its knots mark the
      // boundary between dark and light in the red/green plane: a red of 0.0 puts the threshold
      // for green at 0.64, and a red of 0.975 brings it down to 0.0.
      if (_darkCurve is null) _darkCurve = CubicSpline.InterpolateNatural
      (
        new double[] { 0.000, 0.5000, 0.8200, 0.9330, 0.9750 },
        new double[] { 0.640, 0.6100, 0.4500, 0.2000, 0.0000 }
      );

      // 1.0, 1.0, 1.0 => False
      float r = colour.R;
      // Only red and green take part in this test; blue never affects the result.
      if (r > 0.974f) return false;

      // 1.0, 0.6, 1.0 => False
      float g = colour.G;
      if (g > 0.650f) return false;

      // 0.0, 0.0, 0.0 => True
      if (r < 0.82f && g < 0.45f) return true;

      // 0.5, 0.5, 0.0 => True
      if (r < 0.50f && g < 0.61f) return true;

      // For example, with red 0.9 the curve gives green a threshold of about 0.26, so a green of
      // 0.2 counts as dark and a green of 0.3 counts as light.
      return g < _darkCurve.Interpolate(r);
    }

    /// <summary>
    /// Offset all R, G and B components by the same amount.
    /// </summary>
    /// <param name="colour">The enclosing colour.</param>
    /// <param name="amount">The amount to offset by.</param>
    public static Color Offset(this Color colour, float amount)
    {
      return colour.Offset(amount, amount, amount);
    }

    /// <summary>
    /// Offset each of the R, G and B components by distinct amounts.
    /// </summary>
    /// <param name="colour">The enclosing colour.</param>
    /// <param name="amountRed">The amount to offset the red component by.</param>
    /// <param name="amountGreen">The amount to offset the green component by.</param>
    /// <param name="amountBlue">The amount to offset the blue component by.</param>
    public static Color Offset(this Color colour, float amountRed, float amountGreen, float amountBlue)
    {
      var r = colour.R + amountRed;
      var g = colour.G + amountGreen;
      var b = colour.B + amountBlue;

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);

      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Multiply all R, G and B components by a factor.
    /// </summary>
    public static Color Multiply(this Color colour, float factor)
    {
      // Any factor of zero or less collapses the colour to black and keeps its alpha.
      if (factor <= 0.0) return new Color(0f, 0f, 0f, colour.A);
      var r = colour.R * factor;
      var g = colour.G * factor;
      var b = colour.B * factor;

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);

      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Multiply this colour with an overlay. Neither input may have pre-multiplied alpha.
    /// </summary>
    /// <param name="colour">Backdrop colour.</param>
    /// <param name="overlay">Overlay colour.</param>
    /// <returns>Blended colour.</returns>
    public static Color Multiply(this Color colour, Color overlay)
    {
      var r = colour.R * overlay.R;
      var g = colour.G * overlay.G;
      var b = colour.B * overlay.B;
      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Multiply this colour with an overlay in linear colour space. Neither
    /// input may have pre-multiplied alpha.
    /// </summary>
    /// <param name="colour">Backdrop colour.</param>
    /// <param name="overlay">Overlay colour.</param>
    /// <returns>Blended colour.</returns>
    public static Color MultiplyLinear(this Color colour, Color overlay)
    {
      // Both inputs are linearised with the default gamma of 2.2, multiplied, and then re-encoded.
      // The result keeps the backdrop's alpha.
      var bottom = colour.Ungamma();
      var top = overlay.Ungamma();
      var r = bottom.R * top.R;
      var g = bottom.G * top.G;
      var b = bottom.B * top.B;
      return new Color(r, g, b, colour.A).Gamma();
    }

    /// <summary>
    /// Add R, G and B components of colours. Neither input may have
    /// pre-multiplied alpha.
    /// </summary>
    /// <param name="colour">Backdrop colour.</param>
    /// <param name="overlay">Overlay colour.</param>
    /// <returns>Blended colour.</returns>
    public static Color Add(this Color colour, Color overlay)
    {
      var r = (colour.R + overlay.R).Clip(0.0f, 1.0f);
      var g = (colour.G + overlay.G).Clip(0.0f, 1.0f);
      var b = (colour.B + overlay.B).Clip(0.0f, 1.0f);
      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Alpha-composite the top colour over the bottom colour according to the
    /// Porter-Duff composition rules. Neither input may have pre-multiplied
    /// alpha.
    /// </summary>
    /// <param name="bottom">Backdrop colour.</param>
    /// <param name="top">Overlay colour.</param>
    /// <returns>Blended colour.</returns>
    public static Color Composite(this Color bottom, Color top)
    {
      // Given the foreground αF, straight alpha Cf, background αB and straight alpha Cb.

      // The final colour to be composited

      // vi) αF + (1.0f - αF) * αB
      // vii) [ Cf * αF + (1 - αF) * Cb * αB ] / αF

      if (bottom.A <= 0.0) return top;
      if (top.A <= 0.0) return bottom;
      if (top.A >= 1.0f) return top;

      // For example, a bottom alpha of 0.5 and a top alpha of 0.5 give 0.5 + 0.5 × 0.5 = 0.75.
      var a = bottom.A + (1.0f - bottom.A) * top.A;
      a = a.Clip(0.0f, 1.0f);

      if (a <= 0.0f) return Colors.Transparent;

      // Dividing by the combined alpha turns the weighted sum back into straight,
      // non-premultiplied colour.
      var inv = 1.0f / a;
      var r = inv * (top.R * top.A + (1.0f - top.A) * bottom.R * bottom.A);
      var g = inv * (top.G * top.A + (1.0f - top.A) * bottom.G * bottom.A);
      var b = inv * (top.B * top.A + (1.0f - top.A) * bottom.B * bottom.A);

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);

      return new Color(r, g, b, a);
    }

    /// <summary>
    /// Darkens a colour by a certain amount.
    /// </summary>
    /// <param name="colour">The colour to darken.</param>
    /// <param name="factor">The amount to darken by; between 0.0 (no darkening) and 1.0 (darkest).</param>
    public static Color Darken(this Color colour, float factor)
    {
      // A factor above 1 makes the multiplier negative, so the clip is what holds such results at
      // black.
      var r = colour.R * (1.0f - factor);
      var g = colour.G * (1.0f - factor);
      var b = colour.B * (1.0f - factor);

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);

      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Lightens a colour by a certain amount.
    /// </summary>
    /// <param name="colour">The colour to lighten.</param>
    /// <param name="factor">The amount to lighten by; between 0.0 (no lightening) and 1.0 (lightest).</param>
    public static Color Lighten(this Color colour, float factor)
    {
      var r = colour.R + factor * (1.0f - colour.R);
      var g = colour.G + factor * (1.0f - colour.G);
      var b = colour.B + factor * (1.0f - colour.B);

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);

      return new Color(r, g, b, colour.A);
    }

    /// <summary>
    /// Moves a colour towards another target colour. If moveAlpha is true, the alpha channel also moves towards a target.
    /// </summary>
    public static Color MoveTo(this Color colour, Color target, float factor, bool moveAlpha = true)
    {
      var r = colour.R + factor * (target.R - colour.R);
      var g = colour.G + factor * (target.G - colour.G);
      var b = colour.B + factor * (target.B - colour.B);

      var a = colour.A;
      if (moveAlpha) a = colour.A + factor * (target.A - colour.A);

      r = r.Clip(0.0f, 1.0f);
      g = g.Clip(0.0f, 1.0f);
      b = b.Clip(0.0f, 1.0f);
      a = a.Clip(0.0f, 1.0f);

      return new Color(r, g, b, a);
    }

    /// <summary>
    /// Fades the alpha channel between two parametres.
    /// </summary>
    /// <param name="colour">Original colour.</param>
    /// <param name="t0">Start point. Alpha will be zero for all parameters t less than t0.</param>
    /// <param name="t1">End point. Alpha will be maximal for all parameters t greater than t1.</param>
    /// <param name="t">The input parameter.</param>
    public static Color Fade(this Color colour, float t0, float t1, float t)
    {
      // Equal bounds define no fade range, so the colour is returned unchanged.
      if (t0 == t1) return colour;
      // When the bounds are reversed, all three values are negated, so the fade runs the other way
      // while the same comparisons below still apply.
      if (t0 > t1)
      {
        t0 = -t0;
        t1 = -t1;
        t = -t;
      }

      if (t >= t1) return colour;
      if (t <= t0) return new Color(colour, 0.0f);

      t = (t - t0) / (t1 - t0);
      // The parameter is mapped linearly onto 0–1 and scales the existing alpha. For example, with
      // bounds 2 and 4 and t = 3, alpha is halved.
      return new Color(colour, colour.A * t);
    }

    /// <summary>
    /// Return a new colour with new alpha channel.
    /// </summary>
    /// <param name="colour">Original colour.</param>
    /// <param name="alpha">New alpha channel value (between 0.0 and 1.0).</param>
    public static Color WithA(this Color colour, float alpha)
    {
      return new Color(colour.R, colour.G, colour.B, alpha.Clip(0.0f, 1.0f));
    }

    /// <summary>
    /// Determines whether the colour matches any of the named colours defined by / available in Eto.Drawing.Colors.
    /// </summary>
    /// <param name="colour">Input colour.</param>
    /// <param name="name">Output string. If the method is true, this is the name of the colour in question.</param>
    /// <returns>If **colour** is one of the known colours, return its name as a string, and method as **true**</returns>
    public static bool TryMatchEtoColorName(this Color colour, out string name)
    {
      // Black, White and Transparent are checked directly. After that, any colour that is not
      // fully opaque is rejected without searching the rest of the named colours.
      if (colour.Equals(Colors.Black)) { name = "Black"; return true; }
      if (colour.Equals(Colors.White)) { name = "White"; return true; }
      if (colour.Equals(Colors.Transparent)) { name = "Transparent"; return true; }

      if (colour.A < 1f) { name = null; return false; }
      // Every public static property of Colors is read through reflection. The first one whose
      // value equals this colour supplies the name, so when two names share a value, the
      // reflection order decides which is returned.
      var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Static;
      var properties = typeof(Colors).GetProperties(flags);
      foreach (var property in properties)
      {
        var value = property.GetValue(null);
        if (!(value is Color)) continue;

        var compare = (Color)value;
        if (compare.Equals(colour))
        {
          name = property.Name;
          return true;
        }
      }

      name = null;
      return false;
    }

    /// <summary>
    /// Try to convert an Eto Colour into a Grasshopper Special Colour.
    /// </summary>
    /// <param name="colour">Eto Colour to parse.</param>
    /// <returns>The corresponding special colour on success, or SpecialColour.None.</returns>
    public static SpecialColour TryParseSpecialColour(this Color colour)
    {
      // Special colours are encoded with alpha 3/255, red 1/255 and green 2/255, so only the blue
      // byte varies; any other colour is rejected before the packed ARGB range check.
      if (!colour.A.Equals(0.011764706f)) return SpecialColour.None;
      if (!colour.R.Equals(3.921569E-3f)) return SpecialColour.None;
      if (!colour.G.Equals(7.843138E-3f)) return SpecialColour.None;

      var value = colour.ToArgb();
      // Only packed values strictly above the lower bound and up to the upper bound are cast to
      // the enum; everything else, including the lower bound itself, reports None.
      if (value is <= 50397700 or > 50397737) return SpecialColour.None;
      return (SpecialColour)value;
    }

    /// <summary>
    /// <para>Converts a colour into a contextual colour.</para>
    /// <para>If the colour represents a special UI colour, it is resolved.</para>
    /// </summary>
    /// <param name="colour">Colour to convert.</param>
    /// <returns>Resolved colour.</returns>
    public static Color ToUiColour(this Color colour, bool removeAlpha = true)
    {
      var special = colour.TryParseSpecialColour();
      if (special != SpecialColour.None) return special.UiColour();
      // The alpha is dropped only when removeAlpha is set and the colour is not already opaque;
      // resolved special colours come back from UiColour unchanged.
      if (removeAlpha && !colour.A.Equals(1.0f)) colour = colour.WithA(1.0f);
      return colour;
    }

    /// <summary>
    /// <para>Gets a formal, title-cased name of the special colour.</para>
    /// <para>This is used mostly for UI. For a name for the binary colour, use normal enum ToString().</para>
    /// </summary>
    public static string UiName(this SpecialColour colour)
    {
      switch (colour)
      {
        case SpecialColour.None: return "Unset icon colour…";
        case SpecialColour.BackgroundWeak: return "Background (weak)";
        case SpecialColour.BackgroundFirm: return "Background (firm)";
        case SpecialColour.BackgroundStark: return "Background (stark)";
        case SpecialColour.ForegroundWeak: return "Foreground (weak)";
        case SpecialColour.ForegroundFirm: return "Foreground (firm)";
        case SpecialColour.ForegroundStark: return "Foreground (stark)";
        case SpecialColour.AnalysisEdge: return "Analysis (edge)";
        case SpecialColour.AnalysisDark: return "Analysis (dark)";
        case SpecialColour.AnalysisLight: return "Analysis (light)";
        case SpecialColour.AnalysisShine: return "Analysis (shine)";
        case SpecialColour.InputEdge: return "Input (edge)";
        case SpecialColour.InputDark: return "Input (dark)";
        case SpecialColour.InputLight: return "Input (light)";
        case SpecialColour.InputShine: return "Input (shine)";
        case SpecialColour.OutputEdge: return "Output (edge)";
        case SpecialColour.OutputDark: return "Output (dark)";
        case SpecialColour.OutputLight: return "Output (light)";
        case SpecialColour.OutputShine: return "Output (shine)";
        case SpecialColour.SymbolicEdge: return "Symbolic (edge)";
        case SpecialColour.SymbolicDark: return "Symbolic (dark)";
        case SpecialColour.SymbolicLight: return "Symbolic (light)";
        case SpecialColour.SymbolicShine: return "Symbolic (shine)";
        default: return $"{colour}";
      }
    }

    public static string UiInfo(this SpecialColour colour)
    {
      switch (colour)
      {
        case SpecialColour.None:
          return "This is not a known icon contextual colour.";
        case SpecialColour.Background:
          return "Colour underneath the icon.";
        case SpecialColour.BackgroundWeak:
          return "Transparent version of the normal background colour.";
        case SpecialColour.BackgroundFirm:
          return "An amplified version of the background colour.";
        case SpecialColour.BackgroundStark:
          return "An extreme version of the background colour.";
        case SpecialColour.Foreground:
          return "Colour which contrasts with the background while retaining a similar hue.";
        case SpecialColour.ForegroundWeak:
          return "Transparent version of the normal foreground colour.";
        case SpecialColour.ForegroundFirm:
          return "Strong contrast with the background.";
        case SpecialColour.ForegroundStark:
          return "Extreme contrast with the background. Always either pure black or pure white.";
        case SpecialColour.Unselected:
          return "Colour of unselected objects. Usually a dim grey.";
        case SpecialColour.Selected:
          return "Colour of selected objects. Usually a vibrant yellow.";
        case SpecialColour.Hint:
          return "Standard information colour. Usually a deep blue.";
        case SpecialColour.Success:
          return "Standard success colour. Usually a cool green.";
        case SpecialColour.Warning:
          return "Standard warning colour. Usually a warm yellow.";
        case SpecialColour.Error:
          return "Standard error colour. Usually a full red.";
        case SpecialColour.Shine:
          return "Standard highlight colour. A transparent white.";
        case SpecialColour.Shade:
          return "Standard shadow colour. A transparent black.";
        case SpecialColour.Bland:
          return "Standard blanding colour. A transparent grey.";
        case SpecialColour.Analysis:
          return "Standard colour for hinting at analytical icon elements.";
        case SpecialColour.AnalysisDark:
          return "Standard colour for shaded analytic areas.";
        case SpecialColour.AnalysisLight:
          return "Standard colour for lit analytic areas.";
        case SpecialColour.AnalysisShine:
          return "Standard colour for highlighted analytic areas.";
        case SpecialColour.AnalysisEdge:
          return "Standard colour for the edges of analytic elements bordering on the background.";
        case SpecialColour.Input:
          return "Standard colour for hinting at input or contextual icon elements.";
        case SpecialColour.InputDark:
          return "Standard colour for shaded input or contextual areas.";
        case SpecialColour.InputLight:
          return "Standard colour for lit input or contextual areas.";
        case SpecialColour.InputShine:
          return "Standard colour for highlighted input or contextual areas.";
        case SpecialColour.InputEdge:
          return "Standard colour for the edges of input or contextual elements bordering on the background.";
        case SpecialColour.Output:
          return "Standard colour for hinting at output or geometric icon elements.";
        case SpecialColour.OutputDark:
          return "Standard colour for shaded output or geometric areas.";
        case SpecialColour.OutputLight:
          return "Standard colour for lit output or geometric areas.";
        case SpecialColour.OutputShine:
          return "Standard colour for highlighted output or geometric areas.";
        case SpecialColour.OutputEdge:
          return "Standard colour for the edges of output or geometric elements bordering on the background.";
        case SpecialColour.Symbolic:
          return "Standard colour for hinting at symbolic icon elements.";
        case SpecialColour.SymbolicDark:
          return "Standard colour for shaded symbolic areas.";
        case SpecialColour.SymbolicLight:
          return "Standard colour for lit symbolic areas.";
        case SpecialColour.SymbolicShine:
          return "Standard colour for highlighted symbolic areas.";
        case SpecialColour.SymbolicEdge:
          return "Standard colour for the edges of symbolic elements bordering on the background.";
        default: return string.Empty;
      }
    }

    /// <summary>
    /// <para>Resolves a special colour to the context of the current Eto style.</para>
    /// <para>Fun fact: The resulting colour has pre-multiplied alpha which only works when rendering the colour on an opaque background.</para>
    /// </summary>
    /// <param name="colour">Special colour to resolve into a standard Eto Colour.</param>
    /// <returns>The resolved colour, or its (better) fallback.</returns>
    public static Color UiColour(this SpecialColour colour)
    {
      if (colour == SpecialColour.None) return Colors.Transparent;

      var background = new Color(0.9f, 0.9f, 0.9f, 1.0f);
      // Reading the system control colour can throw when no platform style is available, so a
      // light grey of 0.9 is kept as the fallback.
      try
      {
        background = Eto.Drawing.SystemColors.Control;
      }
      catch { }

      var resolved = colour.Resolve(background);

      // Partly transparent results are pushed halfway towards opaque and then flattened onto the
      // backdrop, so the returned colour is always opaque and carries the backdrop's tint, which
      // is why it is only valid on that backdrop.
      if (resolved.A < 1f) resolved = background.Composite(resolved.WithA(0.5f * resolved.A + 0.5f));

      return resolved;
    }

    /// <summary>
    /// <para>Converts a special colour into its Eto colour equivalent.</para>
    /// <para>The name is kept from when Eto Forms were still called Eto Parts.</para>
    /// <para>Note that the resulting colour contains pre-multiplied alpha components and is intended for rendering on a flat, opaque backdrop.</para>
    /// </summary>
    public static Color ToEto(this SpecialColour colour)
    {
      if (colour == SpecialColour.None) throw new ArgumentException("The SpecialColour.None may not be used in the ToEto() method.");
      return Color.FromArgb((int)colour);
    }

    /// <summary>
    /// Resolves a colour into a context-valid colour for UI usage. If necessary, the colour is amplified or reduced
    /// in such a way that a sufficient contrast to the background colour is maintained.
    /// </summary>
    /// <param name="colour">The colour to amplify or reduce.</param>
    /// <param name="background">The supplied background colour.</param>
    /// <param name="palette">User-defined icon colours. If this is unspecified, the fallback values are used.</param>
    public static Color Resolve(this SpecialColour colour, Color background, IconPalette palette = null)
    {
      // When no palette is supplied, the fallback palette is used.
      palette ??= IconPalette.Fallback;

      var backdrop = background;
      // A fully transparent background gives no context for contrast, so the system control colour
      // stands in as the backdrop.
      if (background.A == 0f) backdrop = Eto.Drawing.SystemColors.Control;

      // Malleable colours, universally applicable
      switch (colour)
      {
        case SpecialColour.Background: return backdrop;
        case SpecialColour.BackgroundWeak: return backdrop.WithA(0.4f);
        case SpecialColour.Foreground: return backdrop.Contrast(0.5f);
        case SpecialColour.ForegroundWeak: return backdrop.Contrast(0.5f).WithA(0.4f);
        case SpecialColour.ForegroundFirm: return backdrop.Contrast(0.8f);
        // Saturation is removed, so the result is pure black or pure white.
        case SpecialColour.ForegroundStark: return backdrop.Contrast(1.0f).SetSaturation(0f);

        case SpecialColour.Shine: return new Color(r: 1.0f, g: 1.0f, b: 1.0f, a: 0.7f);
        case SpecialColour.Shade: return new Color(r: 0.0f, g: 0.0f, b: 0.0f, a: 0.3f);
        case SpecialColour.Bland: return new Color(r: 0.5f, g: 0.5f, b: 0.5f, a: 0.5f);

        case SpecialColour.Unselected: return palette.Unselected;
        case SpecialColour.Selected: return palette.Selected;
        case SpecialColour.Hint: return palette.Hint;
        case SpecialColour.Success: return palette.Success;
        case SpecialColour.Warning: return palette.Warning;
        case SpecialColour.Error: return palette.Error;

        case SpecialColour.Analysis: return palette.Analysis;
        case SpecialColour.AnalysisDark: return palette.AnalysisDark;
        case SpecialColour.AnalysisLight: return palette.AnalysisLight;
        case SpecialColour.AnalysisShine: return palette.AnalysisShine;

        case SpecialColour.Input: return palette.Input;
        case SpecialColour.InputDark: return palette.InputDark;
        case SpecialColour.InputLight: return palette.InputLight;
        case SpecialColour.InputShine: return palette.InputShine;

        case SpecialColour.Output: return palette.Output;
        case SpecialColour.OutputDark: return palette.OutputDark;
        case SpecialColour.OutputLight: return palette.OutputLight;
        case SpecialColour.OutputShine: return palette.OutputShine;

        case SpecialColour.Symbolic: return palette.Symbolic;
        case SpecialColour.SymbolicDark: return palette.SymbolicDark;
        case SpecialColour.SymbolicLight: return palette.SymbolicLight;
        case SpecialColour.SymbolicShine: return palette.SymbolicShine;
      }

      // Only the colours that need to know whether the backdrop is dark reach this point; the
      // first switch returns all the others before the luminance test runs.
      var dark = backdrop.IsDarkBackground();

      // Malleable colours, dark or light context
      switch (colour)
      {
        // Firm backgrounds move halfway towards black when dark and towards white when light,
        // keeping the backdrop's alpha.
        case SpecialColour.BackgroundFirm: return backdrop.MoveTo(dark ? Colors.Black : Colors.White, 0.5f, moveAlpha: false);
        case SpecialColour.BackgroundStark: return dark ? Colors.Black : Colors.White;

        case SpecialColour.AnalysisEdge: return dark ? palette.AnalysisShine : palette.AnalysisDark;
        case SpecialColour.InputEdge: return dark ? palette.InputShine : palette.InputDark;
        case SpecialColour.OutputEdge: return dark ? palette.OutputShine : palette.OutputDark;
        case SpecialColour.SymbolicEdge: return dark ? palette.SymbolicShine : palette.SymbolicDark;
      }

      // Any special colour handled by neither switch comes back as a loud pink, so that an
      // unmapped value is visible in icons rather than silently transparent.
      return Colors.DeepPink;
    }

    public static SpecialColour AdjustLevel(this SpecialColour colour, int level)
    {
      // Levels outside ±3 are clamped. Each family steps in the order Dark, base, Light, Shine and
      // stops at either end. Shine and Light do not step down by exactly the level, and every
      // colour outside these four families is returned unchanged.
      if (level == 0) return colour;
      level = Maths.Clip(level, -3, +3);

      switch (colour)
      {
        case SpecialColour.AnalysisShine: switch (level)
          {
            case -3: return SpecialColour.AnalysisDark;
            case -2: return SpecialColour.Analysis;
            case -1: return SpecialColour.AnalysisLight;
            case +1: case+2: case +3: return SpecialColour.AnalysisShine;
            default: return colour; }

        case SpecialColour.AnalysisLight: switch (level)
          {
            case -3 : case  -2: return SpecialColour.AnalysisDark;
            case -1: return SpecialColour.Analysis;
            case +1: case +2: case +3: return SpecialColour.AnalysisShine;
            default: return colour; }

        case SpecialColour.Analysis: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.AnalysisDark;
            case +1: return SpecialColour.AnalysisLight;
            case +2: case +3: return SpecialColour.AnalysisShine;
            default: return colour; }

        case SpecialColour.AnalysisDark: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.AnalysisDark;
            case +1: return SpecialColour.Analysis;
            case +2: return SpecialColour.AnalysisLight;
            case +3: return SpecialColour.AnalysisShine;
            default: return colour;
          }

        case SpecialColour.InputShine: switch (level)
          {
            case -3: return SpecialColour.InputDark;
            case -2: return SpecialColour.Input;
            case -1: return SpecialColour.InputLight;
            case +1: case +2: case +3: return SpecialColour.InputShine;
            default: return colour; }

        case SpecialColour.InputLight: switch (level)
          {
            case -3: case -2: return SpecialColour.InputDark;
            case -1: return SpecialColour.Input;
            case +1: case +2: case +3: return SpecialColour.InputShine;
            default: return colour; }

        case SpecialColour.Input: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.InputDark;
            case +1: return SpecialColour.InputLight;
            case +2: case +3: return SpecialColour.InputShine;
            default: return colour; }

        case SpecialColour.InputDark: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.InputDark;
            case +1: return SpecialColour.Input;
            case +2: return SpecialColour.InputLight;
            case +3: return SpecialColour.InputShine;
            default: return colour;
          }

        case SpecialColour.OutputShine: switch (level)
          {
            case -3: return SpecialColour.OutputDark;
            case -2: return SpecialColour.Output;
            case -1: return SpecialColour.OutputLight;
            case +1: case +2: case +3: return SpecialColour.OutputShine;
            default: return colour; }

        case SpecialColour.OutputLight: switch (level)
          {
            case -3: case -2: return SpecialColour.OutputDark;
            case -1: return SpecialColour.Output;
            case +1: case +2: case +3: return SpecialColour.OutputShine;
            default: return colour; }

        case SpecialColour.Output: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.OutputDark;
            case +1: return SpecialColour.OutputLight;
            case +2: case +3: return SpecialColour.OutputShine;
            default: return colour; }

        case SpecialColour.OutputDark: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.OutputDark;
            case +1: return SpecialColour.Output;
            case +2: return SpecialColour.OutputLight;
            case +3: return SpecialColour.OutputShine;
            default: return colour;
          }

        case SpecialColour.SymbolicShine: switch (level)
          {
            case -3: return SpecialColour.SymbolicDark;
            case -2: return SpecialColour.Symbolic;
            case -1: return SpecialColour.SymbolicLight;
            case +1: case +2: case +3: return SpecialColour.SymbolicShine;
            default: return colour; }

        case SpecialColour.SymbolicLight: switch (level)
          {
            case -3: case -2: return SpecialColour.SymbolicDark;
            case -1: return SpecialColour.Symbolic;
            case +1: case +2: case +3: return SpecialColour.SymbolicShine;
            default: return colour; }

        case SpecialColour.Symbolic: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.SymbolicDark;
            case +1: return SpecialColour.SymbolicLight;
            case +2: case +3: return SpecialColour.SymbolicShine;
            default: return colour; }

        case SpecialColour.SymbolicDark: switch (level)
          {
            case -3: case -2: case -1: return SpecialColour.SymbolicDark;
            case +1: return SpecialColour.Symbolic;
            case +2: return SpecialColour.SymbolicLight;
            case +3: return SpecialColour.SymbolicShine;
            default: return colour;
          }

        default: return colour; // No adjustment.
      }
    }

    public static System.Drawing.Color ToGdi(this Color color)
    {
      // The byte components are clamped to 0–255 before the GDI colour is built, since FromArgb
      // throws on values out of range.
      return System.Drawing.Color.FromArgb
      (
        color.Ab.Clip(0, 255),
        color.Rb.Clip(0, 255),
        color.Gb.Clip(0, 255),
        color.Bb.Clip(0, 255)
      );
    }

    public static Color ToEto(this System.Drawing.Color color)
    {
      return Color.FromArgb
      (
        color.R,
        color.G,
        color.B,
        color.A
      );
    }

    public static Eto.Drawing.Bitmap ToBitmap(this Color color, int width, int height)
    {
      if (width <= 0 || height <= 0) throw new ArgumentException("Width and height must be strictly positive numbers.");
      var storage = new Eto.Drawing.Bitmap(width, height, Eto.Drawing.PixelFormat.Format32bppRgba);

      // The lock is released by the using declaration when the method returns, before the caller
      // gets the bitmap.
      using var accessor = storage.Lock();
      accessor.ClearRectangle(new Eto.Drawing.Rectangle(0, 0, width, height), color);

      return storage;
    }

    public static (Color background, Color foreground) Palette(this DocumentationPlatform.ProcessState state)
    {
      switch (state)
      {
        case DocumentationPlatform.ProcessState.Dormant:
          return (Colors.Black, Colors.White);
        case DocumentationPlatform.ProcessState.Queued:
          return (Colors.Gold, Colors.Black);
        case DocumentationPlatform.ProcessState.Outdated:
          return (Colors.LightGrey, Colors.DimGray);
        case DocumentationPlatform.ProcessState.Processing:
          return (Colors.SkyBlue, Colors.RoyalBlue);
        case DocumentationPlatform.ProcessState.Failure:
          return (Colors.OrangeRed, Colors.White);
        case DocumentationPlatform.ProcessState.Blocked:
          return (Colors.Purple, Colors.White);
        case DocumentationPlatform.ProcessState.Success:
          return (Colors.PaleGreen, Colors.DarkGreen);
      }

      return (Colors.LightGrey, Colors.Black);
    }

    public static Color PickLeastAlike(this Color[] palette, IEnumerable<Color> colours)
    {
      var cols = colours.ToArray();
      // Tracks the palette index whose nearest distance to the given colours is largest; the index
      // starts at −1 until a candidate is considered.
      var best = new Maths.MaximumSearch<int>((0.0, double.MaxValue), 0.0, -1);

      for (int i = 0; i < palette.Length; i++)
      {
        // With no colours to compare against, every candidate keeps the maximum distance.
        var worst = double.MaxValue;
        for (int k = 0; k < cols.Length; k++)
        {
          var dist = Maths.Distance(Maths.ColourMetric.HspNormalised, palette[i], cols[k]);
          worst = Maths.Min(worst, dist);
          // Once this candidate's nearest distance falls below the best one found so far, it
          // cannot win, so the inner loop stops early.
          if (worst < best.Boundary) break;
        }

        best.Consider(worst, i);
      }

      return palette[best.Instance];
    }
  }
}
