/*
 * Adjusts Eto colours in named ways: darker, dimmer, lighter, fainter, brighter, duller, flatter,
 * dirtier, warmer, colder, deeper, neon, pastel, muted, inverted and hue-flipped. Several
 * modifiers convert the colour to a point in a cylinder with ToCylinder, where hue is the angle,
 * saturation the radius and lightness raised to the 1.4 power the height. They shift the point
 * there and map it back to HSL with FromCylinder. The others work directly on HSB or HSL
 * components or through the luminance and saturation helpers. ApplyFlat reads its brightness curve
 * from a field built once by Smooth.
 */
using System;
using Eto.Drawing;
using Cd = Eto.Drawing;
using Rhino.Geometry;
using Grasshopper2.Types;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Extensions {
  public static class ColourModifierMethods {
    private const double LuminanceCoefficient = 1.4;
    /// <summary>
    /// Brightness curve for ApplyFlat, a cubic blend built from the points (0, 0.3) and (1, 0.85).
    /// </summary>
    private static readonly Function _eqFlatLum = Smooth(0.3, 0.85);

    /// <summary>
    /// Spaces the given y values evenly along x from 0 to 1 and blends them cubically. A single
    /// value gives a constant function, and a null or empty array throws.
    /// </summary>
    private static Function Smooth(params double[] y) {
      if (y == null || y.Length == 0)
        throw new ArgumentNullException(nameof(y));
      if (y.Length == 1)
        return new ConstantFunction(y[0]);

      Point2d[] p = new Point2d[y.Length];
      for (var i = 0; i < y.Length; i++) {
        // Reached only with at least two values, so the divisor is never zero; three values give x
        // = 0, 0.5 and 1.
        var x = i / (y.Length - 1.0);
        p[i] = new Point2d(x, y[i]);
      }

      return new BlendFunction(BlendFunction.Kind.Cubic, p);
    }

    /// <summary>
    /// Example: pure red, HSL(0, 1, 0.5), maps to (1, 0, 0.5^1.4 ≈ 0.379).
    /// </summary>
    private static Point3d ToCylinder(Color colour) {
      var hsl = colour.ToHSL();
      var h = hsl.H * (Math.PI / 180.0);
      var r = Math.Pow(hsl.L, LuminanceCoefficient);
      var t = hsl.S;
      var x = t * Math.Cos(h);
      var y = t * Math.Sin(h);
      var z = r;
      return new Point3d(x, y, z);
    }
    private static Color FromCylinder(Point3d point) {
      var x = point.X;
      var y = point.Y;
      var z = point.Z;
      // The radius becomes saturation again, and the 1/1.4 power undoes the height's 1.4 power
      // from ToCylinder.
      var r = Math.Sqrt(x * x + y * y);
      var l = Math.Pow(z, 1 / 1.4);
      var h = 0.0;
      // A grey point has no angle, so its hue stays 0.
      if(r > 0)
        h = Math.Atan2(y, x);
      h *= 180.0 / Math.PI;
      // Atan2 returns −180 to 180 degrees, so the result is wrapped into the 0 to 360 hue range.
      h = Maths.Wrap(h, 0, 360);
      r = r.Clip();
      l = l.Clip();
      return new Cd.ColorHSL((float)h, (float)r, (float)l, 1.0f);
    }
    
    private static Color ApplyDark(Color c) {
      c = c.MoveTo(Cd.Colors.Black, 0.4f, false);
      return c;
    }

    private static Color ApplyDim(Color c) {
      c = c.MoveTo(Cd.Colors.Black, 0.25f, false);
      return c;
    }

    private static Color ApplyMedium(Color c) {
      var point = ToCylinder(c);
      // Squeezes the height into 0.6 to 0.9, so black (height 0) ends at 0.6 and white at 0.9.
      point.Z = (0.6 + 0.3 * point.Z).Clip();

      return FromCylinder(point);
    }

    private static Color ApplyLight(Color c) {
      c = c.MoveTo(Cd.Colors.White, 0.4f, false);
      return c;
    }

    private static Color ApplyFaint(Color c) {
      c = c.MoveTo(Cd.Colors.White, 0.5f, false);
      var sat = (float)c.GetSaturation();
      c = c.SetSaturation(0.3f * sat);
      return c;
    }

    private static Color ApplyBright(Color c) {
      var mod = new ColorHSB(c);
      // Closes 40% of the gap to full brightness, so 0.5 becomes 0.7; the 0.7 power then raises
      // saturation, taking 0.5 to about 0.62.
      mod.B += 0.4f * (1 - mod.B);
      mod.S = (float)(Math.Pow(mod.S, 0.7)).Clip();
      return mod;
    }

    private static Color ApplyDull(Color c) {
      var hsb = new ColorHSB(c);
      hsb.S *= 0.4f;
      return hsb;
    }

    private static Color ApplyFlat(Color c) {
      var hsb = new ColorHSB(c);
      double lum = hsb.B;
      lum = _eqFlatLum.Y(lum);
      lum = lum.Clip();
      hsb.B = (float)lum;
      hsb.S *= 0.3f;
      return hsb;
    }

    private static Color ApplyDirty(Color c) {
      var dirt = new Color(0.54f, 0.47f, 0.39f, 1.0f);
      var dirtPoint = ToCylinder(dirt);
      var col = ToCylinder(c);
      // The target keeps 80% of the colour's own height, so the 75% move below mostly shifts hue
      // and saturation toward brown.
      dirtPoint.Z = 0.2 * dirtPoint.Z + 0.8 * col.Z;
      var delta = dirtPoint - col;
      col = col + 0.75 * delta;
      return FromCylinder(col);
    }

    private static Color ApplyWarm(Color c) {
      var warmth = new Color(1.0f, 0.3f, 0.0f, 1.0f);
      var warmPoint = ToCylinder(warmth);
      var col = ToCylinder(c);
      var newCol = col + 0.25 * (warmPoint - col);
      // Restoring the original height means only hue and saturation move toward the tint;
      // ApplyCold does the same.
      newCol.Z = col.Z;
      return FromCylinder(newCol);
    }

    private static Color ApplyCold(Color c) {
      var coldness = new Color(0.0f, 0.3f, 1.0f, 1.0f);
      var coldPoint = ToCylinder(coldness);
      var col = ToCylinder(c);
      var newCol = col + 0.25 * (coldPoint - col);
      newCol.Z = col.Z;
      return FromCylinder(newCol);
    }

    private static Color ApplyDeep(Color c) {
      var hsl = new ColorHSL(c);
      // Power 1.4 darkens mid lightness, while the square root lifts saturation, for example 0.25
      // to 0.5.
      hsl.L = (float)(Math.Pow(hsl.L, LuminanceCoefficient)).Clip();
      hsl.S = (float)(Math.Pow(hsl.S, 0.5)).Clip();
      return hsl;
    }
    private static Color ApplyNeon(Color c) {
      var lum = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var sat = c.GetSaturation();
      // Luminance is remapped into 0.45 to 0.95; with saturation 0.5 and luminance 0.5 the fourth
      // root gives about 0.71, where ApplyPastel's square root gives 0.5.
      var newLum = 0.45f + 0.50f * lum;
      var newSat = (float)(Math.Pow(sat * lum, 0.25)).Clip();
      c = c.SetSaturation(newSat);
      c = c.SetLuminance(newLum, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }

    private static Color ApplyPastel(Color c) {
      var lum = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var sat = c.GetSaturation();
      var newLum = 0.45f + 0.50f * lum;
      var newSat = (float)(Math.Pow(sat * lum, 0.5)).Clip();
      c = c.SetSaturation(newSat);
      c = c.SetLuminance(newLum, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }

    private static Color ApplyMuted(Color c) {
      var mod = new ColorHSL(c);
      // Moves lightness a quarter of the way toward 0.5 and halves saturation.
      mod.L += 0.25f * (0.5f - mod.L);
      mod.S *= 0.5f;
      return mod;
    }

    private static Color ApplyInverse(Color c) {
      return new Color(1-c.R, 1-c.G, 1 - c.B, c.A);
    }

    private static Color ApplyOpposite(Color c) {
      var hue = c.GetHue();
      var sat = c.GetSaturation();
      var lum = c.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      // The YCbCr luminance is passed in as HSL lightness, so it is set again below in its own
      // metric.
      var mod = new ColorHSL(Maths.Wrap(hue + 180f, 0f, 360f), sat, lum, 1.0f);
      c = mod;
      c = c.SetLuminance(lum, LuminanceMetric.YCbCrGammaAdjusted);
      return c;
    }
  }
}
