/*
 * Modifies colours in several styles, each through its own private Apply method. Some methods use
 * Eto's HSB and HSL types or the MoveTo and saturation and luminance helpers. Others work in a
 * cylindrical space built by ToCylinder and FromCylinder, where hue is an angle, saturation a
 * radius and a powered lightness the height, so a blend toward a reference colour is a
 * straight-line move in 3D. The flat style reuses one cubic remapping curve, which Smooth builds
 * once into a static field. Every member shown is private, and none keeps mutable state.
 */
using System;

using Eto.Drawing;

using Rhino.Geometry;

using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;

namespace Grasshopper.Extensions
{
  public static class ColourModifierMethods
  {
    #region private methods
    /// <summary>
    /// Remapping curve for brightness, built from the points (0, 0.3) and (1, 0.85). ApplyFlat
    /// evaluates it and then clips the result.
    /// </summary>
    private static readonly Function _eqFlatLum =
      Smooth(0.3, 0.85);

    /// <summary>
    /// Spreads the y values evenly over x in [0, 1] and returns a cubic blend through them. For
    /// example, three values land at x = 0, 0.5 and 1. A null or empty array throws, and a single
    /// value yields a constant function.
    /// </summary>
    private static Function Smooth(params double[] y)
    {
      if (y == null || y.Length == 0) throw new ArgumentNullException(nameof(y));
      if (y.Length == 1) return new ConstantFunction(y[0]);

      // get all y-axis values, this will be the parameter of the function
      var n = new Point2d[y.Length];
      for (int i = 0; i < y.Length; i++)
      {
        // Dividing by Length - 1 puts the last value exactly at x = 1. This needs at least two
        // values, which the early return for one value guarantees.
        double x = i / (double)(y.Length - 1);
        n[i] = new Point2d(x, y[i]);
      }

      return new BlendFunction(BlendFunction.Kind.Cubic, n);
    }
    #endregion

    /// <summary>
    /// Exponent used to reshape lightness. ToCylinder raises lightness to this power, FromCylinder
    /// takes the inverse root so the round trip keeps lightness, and ApplyDeep uses the same power
    /// to darken mid tones.
    /// </summary>
    private const double LuminanceCoefficient = 1.4;

    #region HSL Cylinder colours

    private static Point3d ToCylinder(Color colour)
    {
#pragma warning disable CS0618 // Type or member is obsolete
      var hsl = colour.ToHSL();
#pragma warning restore CS0618 // Type or member is obsolete
      double h = hsl.H * (Math.PI / 180.0);
      // Lightness becomes the cylinder height after the power. For example, L = 0.5 gives a height
      // of about 0.38.
      double l = Math.Pow(hsl.L, LuminanceCoefficient);
      double s = hsl.S;
      double x = s * Math.Cos(h);
      double y = s * Math.Sin(h);
      double z = l;
      return new Point3d(x, y, z);
    }

    private static Color FromCylinder(Point3d point)
    {
      double x = point.X;
      double y = point.Y;
      double z = point.Z;
      double s = Math.Sqrt(x * x + y * y);
      double l = Math.Pow(z, 1.0 / LuminanceCoefficient);
      double h = 0.0;
      // When the radius is zero the hue angle has no meaning, so grey colours come back with hue
      // 0.
      if (s > 0) h = Math.Atan2(y, x);
      h *= 180.0 / Math.PI;
      // Atan2 returns angles in (-180, 180] after conversion, so wrapping moves negative hues into
      // [0, 360).
      h = Maths.Wrap(h, 0, 360);
      s = s.Clip(0, 1);
      l = l.Clip(0, 1);
      return new ColorHSL((float)h, (float)s, (float)l);
    }

    #endregion

    #region Algorithms

    private static Color ApplyDark(Color c)
    {
      c = c.MoveTo(Colors.Black, 0.40f);
      return c;
    }

    private static Color ApplyDim(Color c)
    {
      c = c.MoveTo(Colors.Black, 0.25f);
      return c;
    }

    private static Color ApplyMedium(Color c)
    {
      var p = ToCylinder(c);
      // Remaps the height into [0.6, 0.9]. For example, a height of 0.5 becomes 0.75.
      p.Z = (0.6 + 0.3 * p.Z).Clip(0, 1);
      return FromCylinder(p);
    }

    private static Color ApplyLight(Color c)
    {
      c = c.MoveTo(Colors.White, 0.40f);
      return c;
    }

    private static Color ApplyFaint(Color c)
    {
      c = c.MoveTo(Colors.White, 0.5f);
      float s = c.GetSaturation();
      c = c.SetSaturation(0.3f * s);
      return c;
    }

    private static Color ApplyBright(Color c)
    {
      var p = new ColorHSB(c);
      p.B += 0.4f * (1 - p.B);
      // A power below one raises saturations inside (0, 1). For example, 0.25 becomes about 0.38.
      // Brightness moves 40% of the way toward 1.
      p.S = (float)Math.Pow(p.S, 0.7).Clip(0, 1);
      return p;
    }

    private static Color ApplyDull(Color c)
    {
      var p = new ColorHSB(c);
      p.S *= 0.4f;
      return p;
    }

    private static Color ApplyFlat(Color c)
    {
      var p = new ColorHSB(c);
      // Brightness is replaced by the curve value, so dark and bright inputs are pulled toward the
      // curve's range. Saturation is then cut to 30%.
      var l = _eqFlatLum.Y(p.B);
      l = l.Clip(0, 1);
      p.B = (float)l;
      p.S *= 0.3f;
      return p;
    }

    private static Color ApplyDirty(Color c)
    {
      var clay = new Color(0.54f, 0.47f, 0.39f); // muddy brown, classically the color of mud
      var mud = ToCylinder(clay);
      var d = ToCylinder(c);
      // The mud target keeps 80% of the source height, so the 75% move mainly shifts hue and
      // saturation toward the clay tone while lightness changes only a little.
      mud.Z = (0.2 * mud.Z) + (0.8 * d.Z);

      var v = mud - d;
      d += 0.75 * v;

      return FromCylinder(d);
    }

    private static Color ApplyWarm(Color c)
    {
      var horange = new Color(1f, 0.3f, 0f);
      var warm = ToCylinder(horange);
      var d = ToCylinder(c);

      // Moves a quarter of the way toward the orange point in the cylinder. Height is then
      // restored, so only hue and saturation change.
      var r = d + 0.25 * (warm - d);
      r.Z = d.Z;
      return FromCylinder(r);
    }

    private static Color ApplyCold(Color c)
    {
      var cold = ToCylinder(new Color(0f, 0.3f, 1f));
      var d = ToCylinder(c);

      // Same as ApplyWarm, but with a blue reference point.
      var r = d + 0.25 * (cold - d);
      r.Z = d.Z;
      return FromCylinder(r);
    }

    private static Color ApplyDeep(Color c)
    {
      var p = new ColorHSL(c);
      p.L = (float)Math.Pow(p.L, LuminanceCoefficient).Clip(0, 1);
      // The square root raises low saturations. For example, 0.25 becomes 0.5.
      p.S = (float)Math.Pow(p.S, 0.5).Clip(0, 1);
      return p;
    }

    private static Color ApplyNeon(Color c)
    {
      var l = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var s = c.GetSaturation();
      // The target luminance runs from 0.45 at black to 0.95 at full luminance. The same holds in
      // ApplyPastel.
      var lmin = 0.45f + 0.5f * l;
      // The fourth root of s times l gives stronger saturation than the square root that
      // ApplyPastel uses.
      var smax = (float)Math.Pow(s * l, 0.25).Clip(0, 1);
      c = c.SetSaturation(smax);
      c = c.SetLuminance(lmin, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }

    private static Color ApplyPastel(Color c)
    {
      var l = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var s = c.GetSaturation();
      var lmin = 0.45f + 0.5f * l;
      var smax = (float)Math.Pow(s * l, 0.5).Clip(0, 1);
      c = c.SetSaturation(smax);
      c = c.SetLuminance(lmin, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }

    private static Color ApplyMuted(Color c)
    {
      var p = new ColorHSL(c);
      // Lightness moves a quarter of the way toward 0.5, and saturation is halved.
      p.L += 0.25f * (0.5f - p.L);
      p.S *= 0.5f;
      return p;
    }

    private static Color ApplyInverse(Color c)
    {
      // Inverts each channel and keeps the alpha.
      return new Color(1 - c.R, 1 - c.G, 1 - c.B, c.A);
    }

    private static Color ApplyOpposite(Color c)
    {
      // Rotates the hue half a turn.
      var h = Maths.Wrap(c.GetHue() + 180f, 0f, 360f);
      var s = c.GetSaturation();
      var l = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      c = new global::Eto.Drawing.ColorHSL(h, s, l);
      // Luminance is set again after building from HSL, so the opposite colour matches the
      // original's gamma-adjusted luminance and not just its HSL lightness.
      c = c.SetLuminance(l, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }

    #endregion
  }
}
