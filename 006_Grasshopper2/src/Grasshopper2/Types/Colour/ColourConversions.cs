/*
 * Converts colour components between sRGB, linear RGB, CMY and CMYK, CIE XYZ, Lab and Yxy, Oklab
 * and Oklch, and the hue-based HSV, HSL and HSP models, with float and double overloads computing
 * the same formulas, and also turns colour names into Eto colours. Conversions chain through one
 * another: Rgb_Xyz linearises with RgbStandard_RgbLinear before its matrix, Xyz_Rgb re-encodes
 * with RgbLinear_RgbStandard, and the HSV, HSL and HSP paths all take hue from one internal
 * Rgb_Hue. Fixed CIE xy tables of the spectral and Planckian loci and the RGB gamut corners are
 * placed into a drawing rectangle by the MapYxy methods. TryParseNamedColour tries random
 * keywords, OpenColor codes, the standard palette, multi-word mixtures with adjectives and hex
 * codes in turn. The only mutable shared state is a pair of hue-map interpolation functions that
 * are built on first use and then cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Colour
{
  public static class ColourConversions
  {
    /// <summary>
    /// XYZ of the reference white on a scale where Y is 100. The float Lab_Xyz multiplies its
    /// normalised results by these, and the float Rgb_Xyz and Xyz_Rgb use YLimit alone as their
    /// factor of 100.
    /// </summary>
    public const float XLimit = 95.047f;
    public const float YLimit = 100.000f;
    public const float ZLimit = 108.883f;

    /// <summary>
    /// Double counterparts of the limits above, used by the double Lab overloads; keeping both sets
    /// equal keeps float and double Lab results in step.
    /// </summary>
    internal const double LabX = 95.047;
    internal const double LabY = 100.0;
    internal const double LabZ = 108.883;

    /// <summary>
    /// Reciprocals of the white point so Xyz_Lab can multiply rather than divide; X = 95.047 times
    /// LabXʹ gives the normalised value 1.
    /// </summary>
    internal const double LabXʹ = 1.0 / LabX;
    internal const double LabYʹ = 1.0 / LabY;
    internal const double LabZʹ = 1.0 / LabZ;

    /// <summary>
    /// LabLinear and LabSixteenth form the straight segment that replaces the cube root for small
    /// normalised values, and LabThreshold is where the two meet: at 0.008856 the cube root is
    /// about 0.2069, and 7.787 × 0.008856 + 16/116 is also about 0.2069, so Lab stays continuous
    /// across the switch. LabLinearʹ undoes the slope in Lab_Xyz.
    /// </summary>
    internal const double LabLinear    = 7.787;
    internal const double LabLinearʹ   = 1.0 / LabLinear;
    internal const double LabSixteenth = 16.0 / 116.0;   // For speed.
    internal const double LabThreshold = 0.008856;

    /// <summary>
    /// Encodes linear light as standard RGB, one channel at a time through the local γ. Inputs at
    /// or below zero give 0, inputs up to 0.0031308 scale by 12.92, and larger ones follow the
    /// 1/2.4 power curve, so 0.5 becomes 1.055 × 0.5^(1/2.4) − 0.055 ≈ 0.7354. Values above 1 are
    /// not clamped: 1 maps to exactly 1, and larger inputs exceed it.
    /// </summary>
    public static void RgbLinear_RgbStandard(float r, float g, float b, out float rʹ, out float gʹ, out float bʹ)
    {
      static float γ(float u)
      {
        if (u <= 0.0031308f)
        {
          if (u <= 0) return 0f;
          return u * 12.92f;
        }
        return 1.055f * (float)Math.Pow(u, 1.0 / 2.4) - 0.055f;

      }
      rʹ = γ(r);
      gʹ = γ(g);
      bʹ = γ(b);
    }
    /// <summary>
    /// Same curve as the float overload in double precision; the double Xyz_Rgb feeds it channels
    /// already clipped to 0..1, so there its output stays within 0..1.
    /// </summary>
    public static void RgbLinear_RgbStandard(double r, double g, double b, out double rʹ, out double gʹ, out double bʹ)
    {
      static double γ(double u)
      {
        if (u <= 0.0031308)
        {
          if (u <= 0) return 0.0;
          return u * 12.92;
        }
        return 1.055 * Math.Pow(u, 1.0 / 2.4) - 0.055;
      }
      rʹ = γ(r);
      gʹ = γ(g);
      bʹ = γ(b);
    }
    /// <summary>
    /// Inverse of RgbLinear_RgbStandard: at or below 0.04045 the channel is divided by 12.92,
    /// otherwise ((u + 0.055) / 1.055)^2.4 is taken, so 0.7354 returns to about 0.5. There is no
    /// clamp here, so a negative input stays negative after the division instead of becoming 0.
    /// </summary>
    public static void RgbStandard_RgbLinear(float r, float g, float b, out float rʹ, out float gʹ, out float bʹ)
    {
      static float γʹ(float u)
      {
        if (u <= 0.04045f) return u / 12.92f;
        return (float)Math.Pow((u + 0.055f) / 1.055f, 2.4);
      }
      rʹ = γʹ(r);
      gʹ = γʹ(g);
      bʹ = γʹ(b);
    }
    /// <summary>
    /// Double form of the decoding curve; the double Rgb_Xyz calls this first so its matrix acts on
    /// linear light.
    /// </summary>
    public static void RgbStandard_RgbLinear(double r, double g, double b, out double rʹ, out double gʹ, out double bʹ)
    {
      static double γʹ(double u)
      {
        if (u <= 0.04045) return u / 12.92;
        return Math.Pow((u + 0.055) / 1.055, 2.4);
      }
      rʹ = γʹ(r);
      gʹ = γʹ(g);
      bʹ = γʹ(b);
    }
    /// <summary>
    /// Raises each channel to the given exponent with no clamping; 0.25 with exponent 0.5 becomes
    /// 0.5. Math.Pow returns NaN for a negative channel with a fractional exponent.
    /// </summary>
    public static void RgbGammaAdjust(float r, float g, float b, double exponent, out float rʹ, out float gʹ, out float bʹ)
    {
      rʹ = (float)Math.Pow(r, exponent);
      gʹ = (float)Math.Pow(g, exponent);
      bʹ = (float)Math.Pow(b, exponent);
    }
    public static void RgbGammaAdjust(double r, double g, double b, double exponent, out double rʹ, out double gʹ, out double bʹ)
    {
      rʹ = Math.Pow(r, exponent);
      gʹ = Math.Pow(g, exponent);
      bʹ = Math.Pow(b, exponent);
    }
    /// <summary>
    /// Applies the reciprocal exponent, so reverting with the same exponent undoes RgbGammaAdjust
    /// up to rounding: 0.5 adjusted by 2 gives 0.25, and 0.25 reverted by 2 gives 0.5 again.
    /// </summary>
    public static void RgbGammaRevert(float r, float g, float b, double exponent, out float rʹ, out float gʹ, out float bʹ)
    {
      RgbGammaAdjust(r, g, b, 1.0 / exponent, out rʹ, out gʹ, out bʹ);
    }
    public static void RgbGammaRevert(double r, double g, double b, double exponent, out double rʹ, out double gʹ, out double bʹ)
    {
      RgbGammaAdjust(r, g, b, 1.0 / exponent, out rʹ, out gʹ, out bʹ);
    }

    #region Colour models

    /// <summary>
    /// CMY is the plain complement of RGB, channel by channel, so red 0.2 becomes cyan 0.8; Cmy_Rgb
    /// applies the same step back.
    /// </summary>
    public static void Rgb_Cmy(float r, float g, float b, out float c, out float m, out float y)
    {
      c = 1 - r;
      m = 1 - g;
      y = 1 - b;
    }
    public static void Rgb_Cmy(double r, double g, double b, out double c, out double m, out double y)
    {
      c = 1.0 - r;
      m = 1.0 - g;
      y = 1.0 - b;
    }
    public static void Cmy_Rgb(float c, float m, float y, out float r, out float g, out float b)
    {
      r = 1 - c;
      g = 1 - m;
      b = 1 - y;
    }
    public static void Cmy_Rgb(double c, double m, double y, out double r, out double g, out double b)
    {
      r = 1.0 - c;
      g = 1.0 - m;
      b = 1.0 - y;
    }
    /// <summary>
    /// Convert from RGB to CMYK.
    /// </summary>
    public static void Rgb_Cmyk(float r, float g, float b, out float c, out float m, out float y, out float k)
    {
      Rgb_Cmy(r, g, b, out c, out m, out y);
      // K is the smallest of c, m and y, which is 1 minus the brightest RGB channel.
      k = Maths.Min(c, m, y);
      // A K of 1 or more means no channel carries light, so the result is fixed to pure black with
      // zero CMY instead of dividing by 1 − K.
      if (k >= 1.0f)
      {
        c = 0;
        m = 0;
        y = 0;
        k = 1;
        return;
      }
      // Skipped when K is 0, meaning some RGB channel is 1; the CMY values are then already the
      // plain complement and need no rescaling.
      if (k > 0)
      {
        // Apply black correction.
        // When the K component has a value of 100 % (i.e. in pure black colors) 
        // the C, M, and Y components have no effect on the final color. 
        // However, the resulting CMY color values do not necessarily have 
        // valid values of zero. When CMYK color values are converted to 
        // device-dependent RGB values, the CMY components must be corrected 
        // first. These values are normalized by dividing them by (1-K) so that 
        // they have valid values.
        var adjust = 1.0f / (1.0f - k);
        // Worked example: RGB (0.2, 0.6, 0.4) gives CMY (0.8, 0.4, 0.6) and K = 0.4, so adjust is
        // 1/0.6 and the outputs are c ≈ 0.667, m = 0 and y ≈ 0.333. The channel that set K always
        // ends at 0.
        c = (c - k) * adjust;
        y = (y - k) * adjust;
        m = (m - k) * adjust;
      }
    }
    /// <summary>
    /// Convert from RGB to CMYK.
    /// </summary>
    public static void Rgb_Cmyk(double r, double g, double b, out double c, out double m, out double y, out double k)
    {
      // Double twin of the float Rgb_Cmyk; the double Cmyk_Rgb reverses it, so K and the rescaled
      // CMY lead back to the input RGB.
      Rgb_Cmy(r, g, b, out c, out m, out y);
      k = Maths.Min(c, m, y);
      if (k >= 1.0)
      {
        c = 0;
        m = 0;
        y = 0;
        k = 1;
        return;
      }
      if (k > 0)
      {
        // Apply black correction.
        // When the K component has a value of 100 % (i.e. in pure black colors) 
        // the C, M, and Y components have no effect on the final color. 
        // However, the resulting CMY color values do not necessarily have 
        // valid values of zero. When CMYK color values are converted to 
        // device-dependent RGB values, the CMY components must be corrected 
        // first. These values are normalized by dividing them by (1-K) so that 
        // they have valid values.
        var adjust = 1.0 / (1.0 - k);
        c = (c - k) * adjust;
        y = (y - k) * adjust;
        m = (m - k) * adjust;
      }
    }
    /// <summary>
    /// Convert from CMYK to RGB.
    /// </summary>
    public static void Cmyk_Rgb(float c, float m, float y, float k, out float r, out float g, out float b)
    {
      // With no black the CMY values are simply complemented, matching Cmy_Rgb.
      if (k <= 0.0f)
      {
        r = 1 - c;
        g = 1 - m;
        b = 1 - y;
        return;
      }
      // Full black wins over any CMY values.
      if (k >= 1.0f)
      {
        r = 0.0f;
        g = 0.0f;
        b = 0.0f;
        return;
      }

      // Undoes the normalisation from Rgb_Cmyk with c × (1 − K) + K. Continuing the example, c ≈
      // 0.667 with K = 0.4 gives 0.8 and so red 0.2, and m = 0 gives 0.4 and so green 0.6. The
      // parameters are reassigned locally before being handed to Cmy_Rgb.
      c = (c * (1.0f - k)) + k;
      y = (y * (1.0f - k)) + k;
      m = (m * (1.0f - k)) + k;
      Cmy_Rgb(c, m, y, out r, out g, out b);
    }
    /// <summary>
    /// Convert from CMYK to RGB.
    /// </summary>
    public static void Cmyk_Rgb(double c, double m, double y, double k, out double r, out double g, out double b)
    {
      // Same three cases as the float overload: no black, full black, and in between the rescaling
      // of CMY by (1 − K) plus K.
      if (k <= 0.0)
      {
        r = 1.0 - c;
        g = 1.0 - m;
        b = 1.0 - y;
        return;
      }
      if (k >= 1.0)
      {
        r = 0.0;
        g = 0.0;
        b = 0.0;
        return;
      }

      c = (c * (1.0 - k)) + k;
      y = (y * (1.0 - k)) + k;
      m = (m * (1.0 - k)) + k;
      Cmy_Rgb(c, m, y, out r, out g, out b);
    }
    /// <summary>
    /// Convert from RGB standard to CIE XYZ.
    /// </summary>
    public static void Rgb_Xyz(float r, float g, float b, out float x, out float y, out float z)
    {
      // Decoding first matters because the matrix below applies to linear light; the decoded
      // values overwrite r, g and b. Traced with white (1, 1, 1), the rows sum to x = 0.9505, y =
      // 1.0 and z = 1.089, which after the scaling below come to about 95.05, 100 and 108.9, close
      // to XLimit, YLimit and ZLimit.
      RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
      x = r * 0.4124f + g * 0.3576f + b * 0.1805f;
      y = r * 0.2126f + g * 0.7152f + b * 0.0722f;
      z = r * 0.0193f + g * 0.1192f + b * 0.9505f;

      // The matrix already maps white onto the D65 white with Y = 1, so all three scale by 100.
      x *= YLimit;
      y *= YLimit;
      z *= YLimit;
    }
    /// <summary>
    /// Convert from RGB standard to CIE XYZ.
    /// </summary>
    public static void Rgb_Xyz(double r, double g, double b, out double x, out double y, out double z)
    {
      // Same path as the float overload, but scaled by the literal 100 rather than YLimit, which
      // holds the same value.
      RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
      x = r * 0.4124 + g * 0.3576 + b * 0.1805;
      y = r * 0.2126 + g * 0.7152 + b * 0.0722;
      z = r * 0.0193 + g * 0.1192 + b * 0.9505;

      // The matrix already maps white onto the D65 white with Y = 1, so all three scale by 100.
      x *= 100;
      y *= 100;
      z *= 100;
    }
    /// <summary>
    /// Convert from CIE XYZ to RGB.
    /// </summary>
    public static void Xyz_Rgb(float x, float y, float z, out float r, out float g, out float b)
    {
      // Dividing by 100 returns to the unit scale that the inverse matrix expects; the inline
      // ranges describe the inputs before division.
      x /= YLimit; //    X from 0 to  95.047
      y /= YLimit; //    Y from 0 to 100.000
      z /= YLimit; //    Z from 0 to 108.883

      // These three rows invert the Rgb_Xyz matrix. The float overload does not clip, so XYZ
      // outside the RGB gamut can give a negative channel, which RgbLinear_RgbStandard turns into
      // 0, or one above 1 that stays above 1.
      r = x * 3.2404542f + y * -1.5371385f + z * -0.4985314f;
      g = x * -0.9692660f + y * 1.8760108f + z * 0.0415560f;
      b = x * 0.0556434f + y * -0.2040259f + z * 1.0572252f;
      RgbLinear_RgbStandard(r, g, b, out r, out g, out b);
    }
    /// <summary>
    /// Convert from CIE XYZ to RGB.
    /// </summary>
    public static void Xyz_Rgb(double x, double y, double z, out double r, out double g, out double b)
    {
      x /= 100;  //    X from 0 to  95.047
      y /= 100;  //    Y from 0 to 100.000
      z /= 100;  //    Z from 0 to 108.883

      // The double overload clips each linear channel to 0..1 before re-encoding, so its outputs
      // always land in 0..1.
      r = (x * 3.2404542 + y * -1.5371385 + z * -0.4985314).Clip(0.0, 1.0);
      g = (x * -0.9692660 + y * 1.8760108 + z * 0.0415560).Clip(0.0, 1.0);
      b = (x * 0.0556434 + y * -0.2040259 + z * 1.0572252).Clip(0.0, 1.0);
      RgbLinear_RgbStandard(r, g, b, out r, out g, out b);
    }
    /// <summary>
    /// Convert from CIE XYZ to CIE Lab.
    /// </summary>
    public static void Xyz_Lab(float x, float y, float z, out float l, out float a, out float b)
    {
      // Normalising by the reference white makes white 1, 1, 1; after the cube roots that gives L
      // = 116 − 16 = 100 and a = b = 0.
      x *= (float)LabXʹ;
      y *= (float)LabYʹ;
      z *= (float)LabZʹ;

      // Each axis takes the cube root above LabThreshold and the linear segment below it; black
      // (0, 0, 0) takes the linear branch on every axis, giving 16/116 each and hence L = 0.
      if (x > LabThreshold)
        x = (float)Math.Pow(x, 1.0f / 3.0f);
      else
        x = (float)LabLinear * x + (float)LabSixteenth;
      if (y > LabThreshold)
        y = (float)Math.Pow(y, 1.0f / 3.0f);
      else
        y = (float)LabLinear * y + (float)LabSixteenth;
      if (z > LabThreshold)
        z = (float)Math.Pow(z, 1.0f / 3.0f);
      else
        z = (float)LabLinear * z + (float)LabSixteenth;

      // a and b are differences of the transformed axes, so any colour whose normalised X, Y and Z
      // are equal, such as a neutral grey, gets a = b = 0.
      l = 116.0f * y - 16.0f;
      a = 500.0f * (x - y);
      b = 200.0f * (y - z);
    }
    /// <summary>
    /// Convert from CIE XYZ to CIE Lab.
    /// </summary>
    public static void Xyz_Lab(double x, double y, double z, out double l, out double a, out double b)
    {
      // Double form of Xyz_Lab, using the double constants directly with no casts.
      x *= LabXʹ;
      y *= LabYʹ;
      z *= LabZʹ;

      if (x > LabThreshold)
        x = Math.Pow(x, 1 / 3.0);
      else
        x = LabLinear * x + LabSixteenth;
      if (y > LabThreshold)
        y = Math.Pow(y, 1 / 3.0);
      else
        y = LabLinear * y + LabSixteenth;
      if (z > LabThreshold)
        z = Math.Pow(z, 1 / 3.0);
      else
        z = LabLinear * z + LabSixteenth;

      l = 116.0 * y - 16.0;
      a = 500.0 * (x - y);
      b = 200.0 * (y - z);
    }
    /// <summary>
    /// Convert from CIE Lab to CIE XYZ.
    /// </summary>
    public static void Lab_Xyz(float l, float a, float b, out float x, out float y, out float z)
    {
      // Rebuilds the transformed axes from L, a and b, the reverse of the last three lines of
      // Xyz_Lab: L = 100 with a = b = 0 gives 1 on every axis.
      y = (l + 16.0f) / 116.0f;
      x = a / 500.0f + y;
      z = y - (b / 200.0f);

      // The cubes are taken before any branch because each test compares the cube against
      // LabThreshold, mirroring the test Xyz_Lab made on the value before its cube root.
      var cub1 = x * x * x;
      var cub2 = y * y * y;
      var cub3 = z * z * z;

      // Below the threshold the linear segment is undone by subtracting 16/116 and dividing by
      // 7.787; for L = 0 the axis is exactly 16/116, its cube is about 0.0026, and the result is
      // 0.
      if (cub2 > LabThreshold)
        y = cub2;
      else
        y = (float)(y - LabSixteenth) * (float)LabLinearʹ;

      if (cub1 > LabThreshold)
        x = cub1;
      else
        x = (float)(x - LabSixteenth) * (float)LabLinearʹ;

      if (cub3 > LabThreshold)
        z = cub3;
      else
        z = (float)(z - LabSixteenth) * (float)LabLinearʹ;

      // Scales back from white-normalised values, so L = 100 with zero a and b returns XLimit,
      // YLimit and ZLimit.
      x *= XLimit;
      y *= YLimit;
      z *= ZLimit;
    }
    /// <summary>
    /// Convert from CIE Lab to CIE XYZ.
    /// </summary>
    public static void Lab_Xyz(double l, double a, double b, out double x, out double y, out double z)
    {
      // Double form of Lab_Xyz; it scales by LabX, LabY and LabZ, which equal the float limits.
      y = (l + 16.0) / 116.0;
      x = a / 500.0 + y;
      z = y - (b / 200.0);

      var cub1 = x * x * x;
      var cub2 = y * y * y;
      var cub3 = z * z * z;

      if (cub2 > LabThreshold)
        y = cub2;
      else
        y = (y - LabSixteenth) * LabLinearʹ;

      if (cub1 > LabThreshold)
        x = cub1;
      else
        x = (x - LabSixteenth) * LabLinearʹ;

      if (cub3 > LabThreshold)
        z = cub3;
      else
        z = (z - LabSixteenth) * LabLinearʹ;

      x *= LabX;
      y *= LabY;
      z *= LabZ;
    }
    /// <summary>
    /// Math.Pow returns NaN for a negative base with a fractional exponent, so the sign is split
    /// off and restored: Cbrt(−8) gives −2. This lets RgbLinear_Oklab accept LMS values below zero
    /// from out-of-range RGB.
    /// </summary>
    static double Cbrt(double x) => x < 0 ? -Math.Pow(-x, 1.0 / 3.0) : Math.Pow(x, 1.0 / 3.0);
    /// <summary>
    /// Widens to double, runs the double conversion and narrows the results. The inputs are linear
    /// RGB, so standard RGB must first pass through RgbStandard_RgbLinear.
    /// </summary>
    public static void RgbLinear_Oklab(float r, float g, float b, out float L, out float a, out float bʹ)
    {
      RgbLinear_Oklab((double)r, g, b, out var oL, out var oa, out var oB);
      L = (float)oL;
      a = (float)oa;
      bʹ = (float)oB;
    }
    public static void RgbLinear_Oklab(double r, double g, double b, out double L, out double a, out double bʹ)
    {
      // Constants
      const double m1 = 0.4122214708;
      // m1 to m9 are the rows of the RGB to LMS matrix and m10 to m18 the rows of the LMS to Oklab
      // matrix. Each row of the first sums to 1 within rounding, so white (1, 1, 1) gives l = m =
      // s = 1.
      const double m2 = 0.5363325363;
      const double m3 = 0.0514459929;
      const double m4 = 0.2119034982;
      const double m5 = 0.6806995451;
      const double m6 = 0.1073969566;
      const double m7 = 0.0883024619;
      const double m8 = 0.2817188376;
      const double m9 = 0.6299787005;
      const double m10 = 0.2104542553;
      const double m11 = 0.7936177850;
      const double m12 = -0.0040720468;
      const double m13 = 1.9779984951;
      const double m14 = -2.4285922050;
      const double m15 = 0.4505937099;
      const double m16 = 0.0259040371;
      const double m17 = 0.7827717662;
      const double m18 = -0.8086757660;

      // Step 1: Linear RGB to LMS
      var l = m1 * r + m2 * g + m3 * b;
      var m = m4 * r + m5 * g + m6 * b;
      var s = m7 * r + m8 * g + m9 * b;

      // The cube root sits between the two matrices; with l = m = s = 1 it leaves 1, and the
      // second matrix then gives L = 1, a = 0 and b = 0 for white, while black gives all zeros.
      l = Cbrt(l);
      m = Cbrt(m);
      s = Cbrt(s);

      // Step 2: LMS to Oklab
      L = m10 * l + m11 * m + m12 * s;
      // The a and b rows each sum to zero (1.978 − 2.4286 + 0.4506 and 0.0259 + 0.7828 − 0.8087),
      // so equal l, m and s, as for any grey, give no a or b.
      a = m13 * l + m14 * m + m15 * s;
      bʹ = m16 * l + m17 * m + m18 * s;
    }
    /// <summary>
    /// Float wrapper over the double Oklab_RgbLinear, narrowing each result.
    /// </summary>
    public static void Oklab_RgbLinear(float L, float a, float b, out float r, out float g, out float bʹ)
    {
      Oklab_RgbLinear((double)L, a, b, out var dr, out var dg, out var dB);
      r = (float)dr;
      g = (float)dg;
      bʹ = (float)dB;
    }
    public static void Oklab_RgbLinear(double L, double a, double b, out double r, out double g, out double bʹ)
    {
      // Constants for the conversion matrix from Oklab to LMS
      const double m1 = 0.3963377774;
      const double m2 = 0.2158037573;
      const double m3 = 0.1055613458;
      const double m4 = 0.0638541728;
      const double m5 = 0.0894841775;
      const double m6 = 1.2914855480;

      // Constants for the conversion matrix from LMS to linear RGB
      const double m7 = 4.0767416621;
      const double m8 = -3.3077115913;
      const double m9 = 0.2309699292;
      const double mA = -1.2684380046;
      const double mB = 2.6097574011;
      const double mC = -0.3413193965;
      const double mD = -0.0041960863;
      const double mE = -0.7034186147;
      const double mF = 1.7076147010;

      // Step 1: Oklab to LMS
      var l = L + m1 * a + m2 * b;
      var m = L - m3 * a - m4 * b;
      var s = L - m5 * a - m6 * b;

      // Step 2: LMS to linear RGB
      l *= l * l;
      m *= m * m;
      s *= s * s;

      // The result is linear RGB with no clamping; Oklab values outside the RGB gamut give
      // channels below 0 or above 1. Traced with L = 1 and a = b = 0, r = 4.0767 − 3.3077 + 0.2310
      // = 1.
      r = m7 * l + m8 * m + m9 * s;
      g = mA * l + mB * m + mC * s;
      bʹ = mD * l + mE * m + mF * s;
    }
    /// <summary>
    /// Chroma is the length of (a, b), and hue is its Atan2 angle in degrees, moved into the range
    /// from 0 up to 360: a = 0 with b = −0.1 gives −90°, stored as 270°, with chroma 0.1. When a
    /// and b are both 0, Atan2 returns 0, so the hue is 0.
    /// </summary>
    public static void Oklab_Oklch(double a, double b, out double chroma, out double hue)
    {
      chroma = Math.Sqrt(a * a + b * b);
      var radians = Math.Atan2(b, a);
      hue = radians * (180.0 / Math.PI);
      if (hue < 0) hue += 360d;
    }
    public static void Oklch_Oklab(double chroma, double hue, out double a, out double b)
    {
      // Inverse of Oklab_Oklch: chroma 0.1 at 270° gives a ≈ 0 up to rounding and b = −0.1. Hue
      // needs no wrapping here because Cos and Sin accept any angle.
      var radians = hue * (Math.PI / 180.0);
      a = chroma * Math.Cos(radians);
      b = chroma * Math.Sin(radians);
    }
    /// <summary>
    /// Convert from CIE XYZ to CIE Yxy.
    /// </summary>
    public static void Xyz_Yxy(float x, float y, float z, out float Y, out float Yx, out float Yy)
    {
      // Y passes through unchanged, while x and y become shares of the sum X + Y + Z. For the
      // reference white 95.047, 100, 108.883 the sum is about 303.93, giving x ≈ 0.3127 and y ≈
      // 0.3290.
      Y = y;
      var div = x + y + z;

      // float.Epsilon is the smallest positive float, so only a sum of zero or one extremely close
      // to it takes this branch, which reports chromaticity 0, 0 instead of dividing.
      if (Math.Abs(div) < float.Epsilon)
      {
        Yx = 0.0f;
        Yy = 0.0f;
        return;
      }

      Yx = x / div;
      Yy = y / div;
    }
    /// <summary>
    /// Convert from CIE XYZ to CIE Yxy.
    /// </summary>
    public static void Xyz_Yxy(double x, double y, double z, out double Y, out double Yx, out double Yy)
    {
      Y = y;
      var div = x + y + z;

      // Double overload with its own near-zero bound of 1e-64 for the same guard.
      if (Math.Abs(div) < 1e-64)
      {
        Yx = 0.0;
        Yy = 0.0;
        return;
      }

      Yx = x / div;
      Yy = y / div;
    }
    /// <summary>
    /// Convert from CIE Yxy to CIE XYZ.
    /// </summary>
    public static void Yxy_Xyz(float Y, float Yx, float Yy, out float x, out float y, out float z)
    {
      // Clipping chromaticity y to at least 0.0001 keeps Y / Yy finite, and Y of exactly 0 gives
      // black whatever the chromaticity. With Y = 100, x = 0.3127 and y = 0.3290, div ≈ 303.95, X
      // ≈ 95.05 and Z ≈ 303.95 × 0.3583 ≈ 108.9, matching the Xyz_Yxy example.
      Yy = Yy.Clip(0.0001f, 1);

      if (Y.Equals(0.0f))
      {
        x = 0.0f;
        y = 0.0f;
        z = 0.0f;
        return;
      }

      var div = Y / Yy;
      y = Y;
      x = div * Yx;
      z = div * (1 - Yx - Yy);
    }
    /// <summary>
    /// Convert from CIE Yxy to CIE XYZ.
    /// </summary>
    public static void Yxy_Xyz(double Y, double Yx, double Yy, out double x, out double y, out double z)
    {
      // Same clip and zero test as the float overload.
      Yy = Yy.Clip(0.0001, 1);

      if (Y.Equals(0.0))
      {
        x = 0.0;
        y = 0.0;
        z = 0.0;
        return;
      }

      var div = Y / Yy;
      y = Y;
      x = div * Yx;
      z = div * (1 - Yx - Yy);
    }
    /// <summary>
    /// Convert from RGB to HSV hue.
    /// </summary>
    public static float Rgb_Hue(float r, float g, float b)
    {
      // Finds the extremes and hands over to the internal overload, which Rgb_Hsv and Rgb_Hsl call
      // directly with extremes they have already computed.
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;
      return Rgb_Hue(r, g, b, max, delta);
    }
    internal static float Rgb_Hue(float r, float g, float b, float max, float delta)
    {
      if (delta.Equals(0.0f))
        return 0.0f;     // h is undefined, but s is 0 so it shouldn't matter.

      // Each of red, green and blue equals ((max − channel) / 6 + delta / 2) / delta, so the
      // channel at max gives 0.5 and the one at min gives 2/3. The branches pick the sextant from
      // which channel is largest, with ties going to red, then green. Pure red gives h = 2/3 − 2/3
      // = 0, pure green 1/3 + 2/3 − 2/3 = 1/3 or 120°, and yellow (1, 1, 0) has red at max and
      // gives 2/3 − 1/2 = 1/6 or 60°.
      var f = 1.0f / delta;
      var red = (1.0f / 6.0f * (max - r) + 1.0f / 2.0f * delta) * f;
      var green = (1.0f / 6.0f * (max - g) + 1.0f / 2.0f * delta) * f;
      var blue = (1.0f / 6.0f * (max - b) + 1.0f / 2.0f * delta) * f;

      float h;
      if (r.Equals(max))
        h = blue - green;
      else if (g.Equals(max))
        h = 1.0f / 3.0f + red - blue;
      else
        h = 2.0f / 3.0f + green - red;

      // Raw h can fall below 0, as magenta (1, 0, 1) gives −1/6, so it goes through Maths.Wrap
      // with bounds 0 and 1 before scaling to degrees.
      return Maths.Wrap(h, 0f, 1f) * 360.0f;
    }
    /// <summary>
    /// Convert from RGB to HSV hue.
    /// </summary>
    public static double Rgb_Hue(double r, double g, double b)
    {
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;
      return Rgb_Hue(r, g, b, max, delta);
    }
    internal static double Rgb_Hue(double r, double g, double b, double max, double delta)
    {
      if (delta.Equals(0.0))
        return 0.0;     // h is undefined, but s is 0 so it shouldn't matter.

      // Double form of the same sextant formula; a delta of exactly 0 is screened first, so
      // 1/delta never divides by zero.
      var f = 1.0 / delta;
      var red = (1.0 / 6.0 * (max - r) + 1.0 / 2.0 * delta) * f;
      var green = (1.0 / 6.0 * (max - g) + 1.0 / 2.0 * delta) * f;
      var blue = (1.0 / 6.0 * (max - b) + 1.0 / 2.0 * delta) * f;

      double h;
      if (r.Equals(max))
        h = blue - green;
      else if (g.Equals(max))
        h = 1.0 / 3.0 + red - blue;
      else
        h = 2.0 / 3.0 + green - red;

      return Maths.Wrap(h, 0.0, 1.0) * 360.0;
    }
    /// <summary>
    /// Convert from RGB to HSV.
    /// </summary>
    public static void Rgb_Hsv(float r, float g, float b, out float h, out float s, out float v)
    {
      // v is the largest channel and s the spread relative to it: (0.5, 0.25, 0.25) gives v = 0.5,
      // s = 0.5 and hue 0. For non-negative inputs a max of 0 forces delta 0, so the grey branch
      // also prevents dividing by max.
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;

      v = max;
      if (delta.Equals(0.0f))
      {
        h = 0.0f;
        s = 0.0f;
        return;
      }

      s = delta / max;
      h = Rgb_Hue(r, g, b, max, delta);
    }
    /// <summary>
    /// Convert from RGB to HSV.
    /// </summary>
    public static void Rgb_Hsv(double r, double g, double b, out double h, out double s, out double v)
    {
      // Double overload with the same steps and the same grey shortcut before any division.
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;

      v = max;
      if (delta.Equals(0.0))
      {
        h = 0.0;
        s = 0.0;
        return;
      }

      s = delta / max;
      h = Rgb_Hue(r, g, b, max, delta);
    }
    /// <summary>
    /// Convert from HSV to RGB.
    /// </summary>
    public static void Hsv_Rgb(float hue, float sat, float val, out float r, out float g, out float b)
    {
      // Zero saturation is grey, so every channel takes the value and hue is ignored.
      if (sat.Equals(0.0f))
      {
        r = val;
        g = val;
        b = val;
        return;
      }

      // Hue in degrees becomes a sextant position: i is its whole part and hue − i the fraction
      // within it. p0 is the lowest channel, p1 falls from val towards p0 across the sextant, and
      // p2 rises from p0 towards val. Hue 90 with sat = val = 1 gives 1.5, i = 1, p0 = 0 and p1 =
      // p2 = 0.5, so case 1 yields (0.5, 1, 0).
      hue /= 60.0f;
      hue = Maths.Wrap(hue, 0.0f, 6.0f);
      var i = (int)hue;
      var p0 = val * (1.0f - sat);
      var p1 = val * (1.0f - (sat * (hue - i)));
      var p2 = val * (1.0f - (sat * (1.0f - (hue - i))));

      switch (i)
      {
        case 0:
          r = val;
          g = p2;
          b = p0;
          break;
        case 1:
          r = p1;
          g = val;
          b = p0;
          break;
        case 2:
          r = p0;
          g = val;
          b = p2;
          break;
        case 3:
          r = p0;
          g = p1;
          b = val;
          break;
        case 4:
          r = p2;
          g = p0;
          b = val;
          break;
        default:                    // Case 5 or 6.
          r = val;
          g = p0;
          b = p1;
          break;
      }
    }
    /// <summary>
    /// Convert from HSV to RGB.
    /// </summary>
    public static void Hsv_Rgb(double hue, double sat, double val, out double r, out double g, out double b)
    {
      if (sat.Equals(0.0))
      {
        r = val;
        g = val;
        b = val;
        return;
      }

      // Moving an exact 6 back to 0 keeps a hue of 360 on the case 0 branch, so it gives the same
      // channels as hue 0.
      hue /= 60.0;
      hue = Maths.Wrap(hue, 0.0, 6.0);
      if (hue.Equals(6.0)) hue = 0.0;
      var i = (int)hue;
      var p0 = val * (1.0 - sat);
      var p1 = val * (1.0 - (sat * (hue - i)));
      var p2 = val * (1.0 - (sat * (1.0 - (hue - i))));

      switch (i)
      {
        case 0:
          r = val;
          g = p2;
          b = p0;
          break;
        case 1:
          r = p1;
          g = val;
          b = p0;
          break;
        case 2:
          r = p0;
          g = val;
          b = p2;
          break;
        case 3:
          r = p0;
          g = p1;
          b = val;
          break;
        case 4:
          r = p2;
          g = p0;
          b = val;
          break;
        default:                    // Case 5 or 6.
          r = val;
          g = p0;
          b = p1;
          break;
      }
    }
    /// <summary>
    /// Convert from RGB to HSL.
    /// </summary>
    public static void Rgb_Hsl(float r, float g, float b, out float h, out float s, out float l)
    {
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;
      // l is the midpoint of the extremes.
      l = 0.5f * (min + max);

      if (delta.Equals(0.0f))
      {
        h = 0;
        s = 0;
        return;
      }

      // Saturation divides the spread by 1 − |2l − 1|, which is largest at l = 0.5: (0.75, 0.25,
      // 0.25) gives l = 0.5 and s = 0.5, while (1, 0.5, 0.5) gives l = 0.75, a divisor of 0.5 and
      // s = 1. For channels in 0..1 the divisor is zero only when l is 0 or 1, where delta is also
      // 0 and the method has already returned.
      s = delta / (1 - Math.Abs(2.0f * l - 1));
      h = Rgb_Hue(r, g, b, max, delta);
    }
    /// <summary>
    /// Convert from RGB to HSL.
    /// </summary>
    public static void Rgb_Hsl(double r, double g, double b, out double h, out double s, out double l)
    {
      var min = Maths.Min(r, g, b);
      var max = Maths.Max(r, g, b);
      var delta = max - min;
      // Double overload on the same path, again taking hue from the internal Rgb_Hue.
      l = 0.5 * (min + max);

      if (delta.Equals(0.0))
      {
        h = 0;
        s = 0;
        return;
      }

      s = delta / (1 - Math.Abs(2.0 * l - 1));
      h = Rgb_Hue(r, g, b, max, delta);
    }
    /// <summary>
    /// Convert from HSL to RGB.
    /// </summary>
    public static void Hsl_Rgb(float h, float s, float l, out float r, out float g, out float b)
    {
      // Zero saturation returns l on every channel, unclipped.
      if (s.Equals(0.0f))
      {
        r = l;
        g = l;
        b = l;
        return;
      }

      // u is the chroma, x the middle channel inside the sextant and m the offset that lifts all
      // channels to the requested lightness. With h = 90, s = 1 and l = 0.5: u = 1, h / 60 % 2 is
      // 1.5 so x = 0.5, m = 0, and the h < 120 branch gives (0.5, 1, 0), the same as Hsv_Rgb for
      // hue 90.
      h = Maths.Wrap(h, 0f, 360f);
      var u = (1.0f - Math.Abs(2.0f * l - 1.0f)) * s;
      var x = u * (1.0f - Math.Abs(h / 60.0f % 2 - 1.0f));
      var m = l - (0.5f * u);

      if (h < 60)
      {
        r = u;
        g = x;
        b = 0.0f;
      }
      else if (h < 120)
      {
        r = x;
        g = u;
        b = 0.0f;
      }
      else if (h < 180)
      {
        r = 0.0f;
        g = u;
        b = x;
      }
      else if (h < 240)
      {
        r = 0.0f;
        g = x;
        b = u;
      }
      else if (h < 300)
      {
        r = x;
        g = 0.0f;
        b = u;
      }
      else
      {
        r = u;
        g = 0.0f;
        b = x;
      }

      // Each channel gets the offset and is clipped to 0..1, so out-of-range saturation or
      // lightness cannot produce channels outside that range.
      r = Maths.Clip(r + m, 0.0f, 1.0f);
      g = Maths.Clip(g + m, 0.0f, 1.0f);
      b = Maths.Clip(b + m, 0.0f, 1.0f);
    }
    /// <summary>
    /// Convert from HSL to RGB.
    /// </summary>
    public static void Hsl_Rgb(double h, double s, double l, out double r, out double g, out double b)
    {
      if (s.Equals(0.0))
      {
        r = l;
        g = l;
        b = l;
        return;
      }

      // Double overload with the same sextant table and the same final clip.
      h = Maths.Wrap(h, 0.0, 360.0);
      var u = (1.0 - Math.Abs(2.0 * l - 1.0)) * s;
      var x = u * (1.0 - Math.Abs(h / 60.0 % 2 - 1.0));
      var m = l - (0.5 * u);

      if (h < 60)
      {
        r = u;
        g = x;
        b = 0.0;
      }
      else if (h < 120)
      {
        r = x;
        g = u;
        b = 0.0;
      }
      else if (h < 180)
      {
        r = 0.0;
        g = u;
        b = x;
      }
      else if (h < 240)
      {
        r = 0.0;
        g = x;
        b = u;
      }
      else if (h < 300)
      {
        r = x;
        g = 0.0;
        b = u;
      }
      else
      {
        r = u;
        g = 0.0;
        b = x;
      }

      r = Maths.Clip(r + m, 0.0, 1.0);
      g = Maths.Clip(g + m, 0.0, 1.0);
      b = Maths.Clip(b + m, 0.0, 1.0);
    }
    /// <summary>
    /// Convert from RGB to HSP.
    /// </summary>
    public static void Rgb_Hsp(float r, float g, float b, out float hue, out float sat, out float lum)
    {
      // Hue and saturation come from HSL, with the hue remapped by ToAdjustedHue. The HSL
      // lightness is discarded and replaced by the Eto luminance under the YCbCrGammaAdjusted
      // metric. Hsp_Rgb performs the reverse steps.
      Rgb_Hsl(r, g, b, out var hslHue, out var hslSat, out var hslLum);
      hue = ToAdjustedHue(hslHue);
      sat = hslSat;
      lum = new global::Eto.Drawing.Color(r, g, b, 1.0f).GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    }
    /// <summary>
    /// Convert from RGB to HSP.
    /// </summary>
    public static void Rgb_Hsp(double r, double g, double b, out double hue, out double sat, out double lum)
    {
      Rgb_Hsl(r, g, b, out var hslHue, out var hslSat, out var hslLum);
      hue = ToAdjustedHue(hslHue);
      sat = hslSat;
      // The double overload narrows to float to build the Eto colour, so its luminance has float
      // precision.
      lum = new global::Eto.Drawing.Color((float)r, (float)g, (float)b, 1.0f).GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    }
    /// <summary>
    /// Convert from HSP to RGB.
    /// </summary>
    public static void Hsp_Rgb(float hue, float sat, float lum, out float r, out float g, out float b)
    {
      // Undoes the hue remapping of Rgb_Hsp and builds an HSL colour that also uses lum as its
      // starting lightness. SetLuminance then reaches the requested luminance under the same
      // metric as Rgb_Hsp, and the clip keeps each channel in 0..1.
      hue = ToTraditionalHue(hue);
      var hsl = new global::Eto.Drawing.ColorHSL(hue, sat, lum, 1.0f);
      global::Eto.Drawing.Color newHsl = hsl.SetLuminance(lum, LuminanceMetric.YCbCrGammaAdjusted);
      // Some shade of grey always compares close enough to lum,
      // a clip will suffice to set the correct shade of pure red into view.
      r = newHsl.R.Clip(0.0f, 1.0f);
      g = newHsl.G.Clip(0.0f, 1.0f);
      b = newHsl.B.Clip(0.0f, 1.0f);
    }
    /// <summary>
    /// Convert from HSP to RGB.
    /// </summary>
    public static void Hsp_Rgb(double hue, double sat, double lum, out double r, out double g, out double b)
    {
      // Narrows every input to float for the Eto types, so results carry float precision despite
      // the double signature.
      hue = ToTraditionalHue(hue);
      var hsl = new global::Eto.Drawing.ColorHSL((float)hue, (float)sat, (float)lum, 1.0f);
      global::Eto.Drawing.Color newHsl = hsl.SetLuminance((float)lum, LuminanceMetric.YCbCrGammaAdjusted);
      // Some shade of grey always compares close enough to lum,
      // a clip will suffice to set the correct shade of pure red into view.
      r = newHsl.R.Clip(0.0f, 1.0f);
      g = newHsl.G.Clip(0.0f, 1.0f);
      b = newHsl.B.Clip(0.0f, 1.0f);
    }

    public static float ToAdjustedHue(float hsvHue) => (float)ToAdjustedHue((double)hsvHue);
    /// <summary>
    /// Scales degrees to 0..1, evaluates the map built from HspSamples as given, with X as input
    /// and Y as output, and scales back. At a sample point the value is the table entry: 90° is t =
    /// 0.25 and gives 0.21156, about 76.2°. Rgb_Hsp calls this on the HSL hue.
    /// </summary>
    public static double ToAdjustedHue(double hsvHue)
    {
      var func = HspToHsvHueMap();
      var t = hsvHue / 360.0;
      var y = func.Y(t);
      return 360.0 * y;
    }

    public static float ToTraditionalHue(float hspHue) => (float)ToTraditionalHue((double)hspHue);
    /// <summary>
    /// Uses the map with X and Y swapped, the reverse of ToAdjustedHue: at the same sample, 76.2°
    /// gives t ≈ 0.21156 and so 90°. Hsp_Rgb calls this before building its HSL colour.
    /// </summary>
    public static double ToTraditionalHue(double hspHue)
    {
      var func = HsvToHspHueMap();
      var t = hspHue / 360.0;
      var y = func.Y(t);
      return 360.0 * y;
    }
    /// <summary>
    /// Returns 201 sample pairs with X rising in steps of 0.005 from 0 to 1. Y also rises at every
    /// step, and both ends are fixed at 0 and 1, so hue 0 and 360 map to themselves and the swapped
    /// table serves as an inverse. A fresh array is built on each call, which lets HsvToHspHueMap
    /// swap coordinates in place without affecting the other map.
    /// </summary>
    static Point2d[] HspSamples()
    {
      // Nominal hue conversion.
      return [
        new Point2d(0.0, 0.0),
        new Point2d(0.005, 0.00593665),
        new Point2d(0.01, 0.01174886),
        new Point2d(0.015, 0.01743995),
        new Point2d(0.02, 0.02301316),
        new Point2d(0.025, 0.02847170),
        new Point2d(0.030, 0.03381868),
        new Point2d(0.035, 0.03905719),
        new Point2d(0.04, 0.04419027),
        new Point2d(0.045, 0.04922090),
        new Point2d(0.050, 0.05415207),
        new Point2d(0.055, 0.05898668),
        new Point2d(0.06, 0.06372767),
        new Point2d(0.065, 0.06837793),
        new Point2d(0.070, 0.07294035),
        new Point2d(0.075, 0.07741782),
        new Point2d(0.08, 0.08181323),
        new Point2d(0.085, 0.08612949),
        new Point2d(0.09, 0.09036953),
        new Point2d(0.095, 0.09453629),
        new Point2d(0.1, 0.09863279),
        new Point2d(0.105, 0.10266206),
        new Point2d(0.11, 0.10662721),
        new Point2d(0.115, 0.1105314),
        new Point2d(0.12, 0.11437791),
        new Point2d(0.125, 0.11817008),
        new Point2d(0.13, 0.12191139),
        new Point2d(0.135, 0.12560545),
        new Point2d(0.14, 0.12925602),
        new Point2d(0.145, 0.13286705),
        new Point2d(0.15, 0.13644267),
        new Point2d(0.155, 0.13998729),
        new Point2d(0.16, 0.14350554),
        new Point2d(0.165, 0.14700242),
        new Point2d(0.17, 0.15048326),
        new Point2d(0.175, 0.15395384),
        new Point2d(0.18, 0.15742041),
        new Point2d(0.185, 0.16088982),
        new Point2d(0.19, 0.16436961),
        new Point2d(0.195, 0.16786810),
        new Point2d(0.20, 0.17139461),
        new Point2d(0.205, 0.17495958),
        new Point2d(0.21, 0.17857488),
        new Point2d(0.215, 0.18225406),
        new Point2d(0.22, 0.18601282),
        new Point2d(0.225, 0.18986945),
        new Point2d(0.23, 0.19384563),
        new Point2d(0.235, 0.19796733),
        new Point2d(0.24, 0.20226621),
        new Point2d(0.245, 0.20678155),
        new Point2d(0.25, 0.21156312),
        new Point2d(0.255, 0.21666598),
        new Point2d(0.26, 0.22212683),
        new Point2d(0.265, 0.22798007),
        new Point2d(0.27, 0.23426238),
        new Point2d(0.275, 0.24101142),
        new Point2d(0.28, 0.24826334),
        new Point2d(0.285, 0.25604856),
        new Point2d(0.29, 0.26438505),
        new Point2d(0.295, 0.27326876),
        new Point2d(0.3, 0.28266191),
        new Point2d(0.305, 0.29248173),
        new Point2d(0.31, 0.30259514),
        new Point2d(0.315, 0.31282568),
        new Point2d(0.32, 0.32297509),
        new Point2d(0.325, 0.33285382),
        new Point2d(0.33, 0.34230843),
        new Point2d(0.335, 0.35123590),
        new Point2d(0.34, 0.35958329),
        new Point2d(0.345, 0.36733801),
        new Point2d(0.35, 0.37451517),
        new Point2d(0.355, 0.38114623),
        new Point2d(0.36, 0.38727466),
        new Point2d(0.365, 0.39298027),
        new Point2d(0.37, 0.39834325),
        new Point2d(0.375, 0.40342367),
        new Point2d(0.38, 0.40826783),
        new Point2d(0.385, 0.41291240),
        new Point2d(0.39, 0.41738713),
        new Point2d(0.395, 0.42171661),
        new Point2d(0.4, 0.42592153),
        new Point2d(0.405, 0.43001957),
        new Point2d(0.41, 0.43402609),
        new Point2d(0.415, 0.43795454),
        new Point2d(0.42, 0.44181693),
        new Point2d(0.425, 0.44562406),
        new Point2d(0.43, 0.44938577),
        new Point2d(0.435, 0.45311114),
        new Point2d(0.44, 0.45680860),
        new Point2d(0.445, 0.46048612),
        new Point2d(0.45, 0.46415130),
        new Point2d(0.455, 0.46781141),
        new Point2d(0.46, 0.47147358),
        new Point2d(0.465, 0.47514478),
        new Point2d(0.47, 0.47883196),
        new Point2d(0.475, 0.48254208),
        new Point2d(0.48, 0.48628221),
        new Point2d(0.485, 0.49005961),
        new Point2d(0.49, 0.49388175),
        new Point2d(0.495, 0.49775648),
        new Point2d(0.5, 0.50169205),
        new Point2d(0.505, 0.50569726),
        new Point2d(0.51, 0.50978155),
        new Point2d(0.515, 0.51395520),
        new Point2d(0.52, 0.51822942),
        new Point2d(0.525, 0.52261663),
        new Point2d(0.53, 0.52713068),
        new Point2d(0.535, 0.53178384),
        new Point2d(0.54, 0.53657439),
        new Point2d(0.545, 0.54149512),
        new Point2d(0.55, 0.54653719),
        new Point2d(0.555, 0.55169010),
        new Point2d(0.56, 0.55694184),
        new Point2d(0.565, 0.56227903),
        new Point2d(0.57, 0.56768720),
        new Point2d(0.575, 0.57315104),
        new Point2d(0.58, 0.57865476),
        new Point2d(0.585, 0.58418245),
        new Point2d(0.59, 0.58971838),
        new Point2d(0.595, 0.59524739),
        new Point2d(0.6, 0.60075512),
        new Point2d(0.605, 0.60622826),
        new Point2d(0.61, 0.61165473),
        new Point2d(0.615, 0.61702376),
        new Point2d(0.62, 0.62232597),
        new Point2d(0.625, 0.62755337),
        new Point2d(0.63, 0.63269928),
        new Point2d(0.635, 0.63775832),
        new Point2d(0.64, 0.64272625),
        new Point2d(0.645, 0.64760038),
        new Point2d(0.65, 0.65238795),
        new Point2d(0.655, 0.65710326),
        new Point2d(0.66, 0.66175893),
        new Point2d(0.665, 0.66636606),
        new Point2d(0.67, 0.67093465),
        new Point2d(0.675, 0.67547393),
        new Point2d(0.68, 0.67999266),
        new Point2d(0.685, 0.68449935),
        new Point2d(0.69, 0.68900248),
        new Point2d(0.695, 0.69351075),
        new Point2d(0.7, 0.69803335),
        new Point2d(0.705, 0.70258023),
        new Point2d(0.71, 0.7071625),
        new Point2d(0.715, 0.71179285),
        new Point2d(0.72, 0.71648076),
        new Point2d(0.725, 0.72122832),
        new Point2d(0.73, 0.7260368),
        new Point2d(0.735, 0.73090729),
        new Point2d(0.74, 0.73584065),
        new Point2d(0.745, 0.74083748),
        new Point2d(0.75, 0.74589798),
        new Point2d(0.755, 0.7510219),
        new Point2d(0.76, 0.75620844),
        new Point2d(0.765, 0.76145612),
        new Point2d(0.77, 0.76676266),
        new Point2d(0.775, 0.77212486),
        new Point2d(0.78, 0.77753847),
        new Point2d(0.785, 0.78299806),
        new Point2d(0.79, 0.78849695),
        new Point2d(0.795, 0.79402714),
        new Point2d(0.8, 0.79957926),
        new Point2d(0.805, 0.8051427),
        new Point2d(0.81, 0.81070568),
        new Point2d(0.815, 0.81625551),
        new Point2d(0.82, 0.82177885),
        new Point2d(0.825, 0.82726212),
        new Point2d(0.83, 0.83269187),
        new Point2d(0.835, 0.83805522),
        new Point2d(0.84, 0.84334024),
        new Point2d(0.845, 0.84853631),
        new Point2d(0.85, 0.85363434),
        new Point2d(0.855, 0.85862695),
        new Point2d(0.86, 0.86351175),
        new Point2d(0.865, 0.86830126),
        new Point2d(0.87, 0.87301065),
        new Point2d(0.875, 0.87765373),
        new Point2d(0.88, 0.88224317),
        new Point2d(0.885, 0.88679070),
        new Point2d(0.89, 0.89130721),
        new Point2d(0.895, 0.89580291),
        new Point2d(0.9, 0.90028742),
        new Point2d(0.905, 0.90476986),
        new Point2d(0.91, 0.90925894),
        new Point2d(0.915, 0.91376300),
        new Point2d(0.92, 0.91829010),
        new Point2d(0.925, 0.92284807),
        new Point2d(0.93, 0.92744454),
        new Point2d(0.935, 0.93208700),
        new Point2d(0.94, 0.93678282),
        new Point2d(0.945, 0.94153934),
        new Point2d(0.95, 0.94636385),
        new Point2d(0.955, 0.95126364),
        new Point2d(0.96, 0.95624604),
        new Point2d(0.965, 0.96131848),
        new Point2d(0.97, 0.96648846),
        new Point2d(0.975, 0.97176364),
        new Point2d(0.98, 0.97715187),
        new Point2d(0.985, 0.98266118),
        new Point2d(0.99, 0.98829986),
        new Point2d(0.995, 0.99407650),
        new Point2d(1.0, 1.0)
      ];
    }
    /// <summary>
    /// Builds the inverse map once by swapping X and Y of every sample, then caches it in
    /// _hsvToHsp; later calls return the cached function.
    /// </summary>
    internal static Function HsvToHspHueMap()
    {
      if (_hsvToHsp is null)
      {
        var points = HspSamples();
        for (int i = 0; i < points.Length; ++i)
        {
          points[i] = new Point2d(points[i].Y, points[i].X);
        }
        _hsvToHsp = new InterpolationFunction(InterpolationAlgorithm.Linear, points);
      }
      return _hsvToHsp;
    }
    /// <summary>
    /// Caches the map built from the samples as given, the one ToAdjustedHue evaluates.
    /// </summary>
    internal static Function HspToHsvHueMap()
    {
      if (_hspToHsv is null)
        _hspToHsv = new InterpolationFunction(InterpolationAlgorithm.Linear, HspSamples());
      return _hspToHsv;
    }
    /// <summary>
    /// Both are null until their accessor first runs and are never reset afterwards.
    /// </summary>
    static Function? _hsvToHsp;
    static Function? _hspToHsv;

    /// <summary>
    /// Specifies a single point in the CIE 1931 diagram that helps identify the
    /// location of the spectral colour that corresponds to that point.
    /// </summary>
    public struct SpectralLocus
    {
      /// <summary>
      /// Angle is the direction in degrees from the location to the perpendicular point, measured
      /// in the already mapped frame coordinates: a perpendicular point straight along +X gives 0°,
      /// and one with equal X and larger Y gives 90°.
      /// </summary>
      public SpectralLocus(PointF location, PointF perpendicular, int value)
      {
        Location = location;
        Perpendicular = perpendicular;
        Value = value;

        // SpectralLocus values create a full perpendicular crossing the spectral locus.
        // To work with respect to this perpendicular, there must also be a measurement
        // of angle.
        var deltaX = perpendicular.X - location.X;
        var deltaY = perpendicular.Y - location.Y;
        Angle = (float)(180.0 / Math.PI * Math.Atan2(deltaY, deltaX));
      }
      public PointF Location { get; }
      public PointF Perpendicular { get; }
      public float Angle { get; }
      public int Value { get; }
    }

    /// <summary>
    /// Specifies a single point in the CIE 1931 diagram that helps identify the
    /// location of the colour temperature that corresponds to that point.
    /// </summary>
    public struct PlanckianLocus
    {
      /// <summary>
      /// Iso1 is Iso0 reflected through the location, so the two form a segment centred on the
      /// locus point: location (10, 10) with iso (12, 15) gives Iso1 (8, 5). Value holds the
      /// matching entry of the Kelvin table.
      /// </summary>
      public PlanckianLocus(PointF location, PointF iso, int value)
      {
        Location = location;
        Iso0 = iso;
        Iso1 = new PointF((location.X - (iso.X - location.X)), (location.Y - (iso.Y - location.Y)));
        Value = value;
      }
      public PointF Location { get; }
      public PointF Iso0 { get; }
      public PointF Iso1 { get; }
      public int Value { get; }
    }
    // https://en.wikipedia.org/wiki/CIE_1931_color_space#Definitions
    // Coordinates of the spectral colors, in linear, Y-normalized CIE RGB,
    // which in turn also encode the sRGB primaries.
    // Source: CVRL.org, data in Jan 2014 release of table: 
    // http://www.cvrl.org/database/text/cmfs/ciexyz31.htm
    static readonly PointF[] _cieSpectralLocus =
    [
      new(0.17271f, 0.004431f),
      new(0.169272f, 0.006426f),
      new(0.165824f, 0.008742f),
      new(0.162369f, 0.011380f),
      new(0.158908f, 0.014337f),
      new(0.155441f, 0.017614f),
      new(0.151971f, 0.021210f),
      new(0.148497f, 0.025125f),
      new(0.145021f, 0.029358f),
      new(0.138068f, 0.038776f),
      new(0.131120f, 0.049460f),
      new(0.124187f, 0.061405f),
      new(0.117276f, 0.074606f),
      new(0.110396f, 0.089061f),
      new(0.103557f, 0.104764f),
      new(0.096767f, 0.121710f),
      new(0.090034f, 0.139896f),
      new(0.083369f, 0.159317f),
      new(0.076778f, 0.179969f),
      new(0.070272f, 0.201847f),
      new(0.063858f, 0.224948f),
      new(0.059343f, 0.242177f),
      new(0.054905f, 0.259941f),
      new(0.050568f, 0.278151f),
      new(0.046357f, 0.296721f),
      new(0.042297f, 0.315564f),
      new(0.038413f, 0.334592f),
      new(0.034729f, 0.353719f),
      new(0.031271f, 0.372856f),
      new(0.025664f, 0.407110f),
      new(0.020845f, 0.440900f),
      new(0.016792f, 0.474008f),
      new(0.013482f, 0.506217f),
      new(0.010893f, 0.537310f),
      new(0.009003f, 0.567068f),
      new(0.007789f, 0.595273f),
      new(0.007229f, 0.621709f),
      new(0.007231f, 0.640929f),
      new(0.007599f, 0.658987f),
      new(0.008321f, 0.675924f),
      new(0.009380f, 0.691778f),
      new(0.010763f, 0.706592f),
      new(0.012456f, 0.720404f),
      new(0.014442f, 0.733255f),
      new(0.016708f, 0.745185f),
      new(0.019239f, 0.756234f),
      new(0.022021f, 0.766444f),
      new(0.025039f, 0.775853f),
      new(0.028278f, 0.784501f),
      new(0.031724f, 0.792431f),
      new(0.035361f, 0.799680f),
      new(0.039177f, 0.806291f),
      new(0.043155f, 0.812302f),
      new(0.047291f, 0.817743f),
      new(0.051614f, 0.822599f),
      new(0.056164f, 0.826843f),
      new(0.060980f, 0.830449f),
      new(0.066102f, 0.833390f),
      new(0.071567f, 0.835641f),
      new(0.074442f, 0.836499f),
      new(0.077417f, 0.837174f),
      new(0.080497f, 0.837663f),
      new(0.083689f, 0.837963f),
      new(0.090423f, 0.837982f),
      new(0.097659f, 0.837205f),
      new(0.105435f, 0.835605f),
      new(0.113790f, 0.833155f),
      new(0.122765f, 0.829829f),
      new(0.132398f, 0.825602f),
      new(0.142728f, 0.820445f),
      new(0.153795f, 0.814334f),
      new(0.162501f, 0.809164f),
      new(0.171695f, 0.803380f),
      new(0.181441f, 0.796910f),
      new(0.191800f, 0.789677f),
      new(0.202835f, 0.781608f),
      new(0.214610f, 0.772629f),
      new(0.227186f, 0.762665f),
      new(0.240627f, 0.751642f),
      new(0.254994f, 0.739485f),
      new(0.270350f, 0.726120f),
      new(0.286759f, 0.711474f),
      new(0.304283f, 0.695470f),
      new(0.322983f, 0.678036f),
      new(0.342924f, 0.659097f),
      new(0.364167f, 0.638578f),
      new(0.386775f, 0.616405f),
      new(0.437607f, 0.565717f),
      new(0.580939f, 0.421788f),
      new(0.663764f, 0.338123f),
      new(0.734434f, 0.266082f)
    ];

    // https://en.wikipedia.org/wiki/CIE_1931_color_space#Definitions
    // CIE specified Planckian locus in CIE 1931 XYZ colour space,
    // most noteably lists correlated colour temperature of points in the
    // xy-projection.
    static readonly PointF[] _ciePlanckianLocus =
    [
      new PointF(0.667781f, 0.334050f),
      new PointF(0.651650f, 0.348935f),
      new PointF(0.635887f, 0.362560f),
      new PointF(0.628097f, 0.368877f),
      new PointF(0.620346f, 0.374850f),
      new PointF(0.612614f, 0.380470f),
      new PointF(0.604883f, 0.385728f),
      new PointF(0.597136f, 0.390615f),
      new PointF(0.589355f, 0.395120f),
      new PointF(0.581520f, 0.399235f),
      new PointF(0.573615f, 0.402950f),
      new PointF(0.565622f, 0.406256f),
      new PointF(0.557521f, 0.409144f),
      new PointF(0.549296f, 0.411603f),
      new PointF(0.540928f, 0.413625f),
      new PointF(0.534662f, 0.414831f),
      new PointF(0.528330f, 0.415801f),
      new PointF(0.521956f, 0.416541f),
      new PointF(0.515561f, 0.417058f),
      new PointF(0.509168f, 0.417357f),
      new PointF(0.502799f, 0.417446f),
      new PointF(0.490223f, 0.417017f),
      new PointF(0.479698f, 0.416029f),
      new PointF(0.469338f, 0.414448f),
      new PointF(0.459039f, 0.412242f),
      new PointF(0.448697f, 0.409379f),
      new PointF(0.438209f, 0.405827f),
      new PointF(0.427472f, 0.401555f),
      new PointF(0.416383f, 0.396530f),
      new PointF(0.404838f, 0.390720f),
      new PointF(0.391833f, 0.383545f),
      new PointF(0.378309f, 0.375310f),
      new PointF(0.371391f, 0.370761f),
      new PointF(0.364392f, 0.365904f),
      new PointF(0.357326f, 0.360725f),
      new PointF(0.350210f, 0.355211f),
      new PointF(0.343255f, 0.349519f),
      new PointF(0.336260f, 0.343502f),
      new PointF(0.322115f, 0.330525f),
      new PointF(0.307713f, 0.316334f),
      new PointF(0.292987f, 0.300983f),
      new PointF(0.277876f, 0.284527f),
      new PointF(0.262314f, 0.267021f),
      new PointF(0.229582f, 0.229075f),
    ];

    /// <summary>
    /// These 32 entries pair by index with _cieSpectralPerp and _cieSpectralWavelengths, which have
    /// the same length; MapYxySpectralLoci indexes all three with one counter, so they must keep
    /// the same length and order.
    /// </summary>
    static readonly PointF[] _cieSpectralLoci = [
      new PointF(0.1727f, 0.0044f),
      new PointF(0.1443f, 0.0303f),
      new PointF(0.1258f, 0.0584f),
      new PointF(0.1116f, 0.0865f),
      new PointF(0.0923f, 0.1335f),
      new PointF(0.0708f, 0.2002f),
      new PointF(0.0470f, 0.2936f),
      new PointF(0.0248f, 0.4129f),
      new PointF(0.0107f, 0.5402f),
      new PointF(0.0076f, 0.6576f),
      new PointF(0.0180f, 0.7510f),
      new PointF(0.0440f, 0.8135f),
      new PointF(0.0796f, 0.8375f),
      new PointF(0.1210f, 0.8305f),
      new PointF(0.1605f, 0.8104f),
      new PointF(0.1979f, 0.7853f),
      new PointF(0.2358f, 0.7557f),
      new PointF(0.2705f, 0.7260f),
      new PointF(0.3050f, 0.6948f),
      new PointF(0.3420f, 0.6600f),
      new PointF(0.3772f, 0.6259f),
      new PointF(0.4124f, 0.5909f),
      new PointF(0.4506f, 0.5528f),
      new PointF(0.4817f, 0.5215f),
      new PointF(0.5149f, 0.4882f),
      new PointF(0.5521f, 0.4508f),
      new PointF(0.5768f, 0.4260f),
      new PointF(0.6043f, 0.3982f),
      new PointF(0.6290f, 0.3733f),
      new PointF(0.6678f, 0.3340f),
      new PointF(0.6996f, 0.3018f),
      new PointF(0.7267f, 0.2740f)];

    /// <summary>
    /// Each point is the far end of a short perpendicular from the matching _cieSpectralLoci point,
    /// which gives SpectralLocus its direction.
    /// </summary>
    static readonly PointF[] _cieSpectralPerp =
    {
      new PointF(0.168f, -0.0044f),
      new PointF(0.1364f, 0.0241f),
      new PointF(0.1171f, 0.0535f),
      new PointF(0.1025f, 0.0823f),
      new PointF(0.0830f, 0.1301f),
      new PointF(0.0612f, 0.1974f),
      new PointF(0.0373f, 0.2914f),
      new PointF(0.0149f, 0.4114f),
      new PointF(0.0007f, 0.5395f),
      new PointF(-0.0024f, 0.6579f),
      new PointF(0.0082f, 0.7532f),
      new PointF(0.0359f, 0.8193f),
      new PointF(0.0782f, 0.8474f),
      new PointF(0.1247f, 0.8398f),
      new PointF(0.1657f, 0.8189f),
      new PointF(0.2038f, 0.7933f),
      new PointF(0.2421f, 0.7634f),
      new PointF(0.2771f, 0.7335f),
      new PointF(0.3118f, 0.7022f),
      new PointF(0.3489f, 0.6672f),
      new PointF(0.3842f, 0.6330f),
      new PointF(0.4195f, 0.5980f),
      new PointF(0.4576f, 0.5598f),
      new PointF(0.4888f, 0.5286f),
      new PointF(0.5220f, 0.4953f),
      new PointF(0.5592f, 0.4578f),
      new PointF(0.5839f, 0.4330f),
      new PointF(0.6114f, 0.4053f),
      new PointF(0.6361f, 0.3804f),
      new PointF(0.6749f, 0.3411f),
      new PointF(0.7067f, 0.3088f),
      new PointF(0.7339f, 0.2810f),
    };

    /// <summary>
    /// Integer labels stored as SpectralLocus.Value, one per locus point in the same order.
    /// </summary>
    static readonly int[] _cieSpectralWavelengths =
    [
      380, 460, 470, 475, 480, 485, 490, 495,
      500, 505, 510, 515, 520, 525, 530, 535,
      540, 545, 550, 555, 560, 565, 570, 575,
      580, 585, 590, 595, 600, 610, 620, 640
    ];

    /// <summary>
    /// 15 points paired by index with _ciePlanckianPerp and _ciePlanckianKelvin; all three must
    /// stay equal in length for MapYxyPlanckianLoci.
    /// </summary>
    static readonly PointF[] _ciePlanckianLoci =
    [
      new(0.5890f, 0.3953f),
      new(0.5302f, 0.4155f),
      new(0.4805f, 0.4161f),
      new(0.4403f, 0.4066f),
      new(0.4085f, 0.3926f),
      new(0.3836f, 0.3787f),
      new(0.3639f, 0.3656f),
      new(0.3479f, 0.3534f),
      new(0.3354f, 0.3427f),
      new(0.3249f, 0.3332f),
      new(0.3093f, 0.3179f),
      new(0.2979f, 0.3062f),
      new(0.2893f, 0.2971f),
      new(0.2829f, 0.2900f),
      new(0.2296f, 0.2291f)
    ];

    /// <summary>
    /// Iso0 ends for the matching Planckian points; PlanckianLocus mirrors each one to get Iso1.
    /// </summary>
    static readonly PointF[] _ciePlanckianPerp =
    [
      new PointF(0.5991f, 0.4035f),
      new PointF(0.5440f, 0.4334f),
      new PointF(0.4940f, 0.4373f),
      new PointF(0.4514f, 0.4309f),
      new PointF(0.4171f, 0.4189f),
      new PointF(0.3904f, 0.4057f),
      new PointF(0.3681f, 0.3925f),
      new PointF(0.3497f, 0.3800f),
      new PointF(0.3354f, 0.3690f),
      new PointF(0.3231f, 0.3586f),
      new PointF(0.3039f, 0.3407f),
      new PointF(0.2906f, 0.3274f),
      new PointF(0.2804f, 0.3167f),
      new PointF(0.2725f, 0.3083f),
      new PointF(0.2149f, 0.2427f),
    ];

    /// <summary>
    /// Labels stored as PlanckianLocus.Value, in the same order as the points.
    /// </summary>
    static readonly int[] _ciePlanckianKelvin =
    [
      1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000,
      5500, 6000, 7000, 8000, 9000, 10000, int.MaxValue
    ];

    /// <summary>
    /// Corners of the RGB gamut triangle in xy chromaticity, mapped by MapYxyRgbGamut.
    /// </summary>
    static readonly PointF _cieRedGamutPoint = new PointF(0.6401f, 0.3300f);
    static readonly PointF _cieGreenGamutPoint = new PointF(0.3000f, 0.6000f);
    static readonly PointF _cieBlueGamutPoint = new PointF(0.1500f, 0.0600f);

    /// <summary>
    /// Passes X unchanged and Y as 1 − Y to frame.PointAt, so chromaticity y runs opposite to the
    /// frame's vertical parameter; every MapYxy method goes through here.
    /// </summary>
    static PointF MapPoint(PointF point, RectangleF frame) => frame.PointAt(point.X, 1.0f - point.Y);
    /// <summary>
    /// Each MapYxy method allocates a new array, so callers may change the result without touching
    /// the static tables.
    /// </summary>
    public static PointF[] MapYxySpectralLocus(RectangleF frame)
    {
      var pts = new PointF[_cieSpectralLocus.Length];
      for (int i = 0; i < _cieSpectralLocus.Length; ++i)
        pts[i] = MapPoint(_cieSpectralLocus[i], frame);
      return pts;
    }
    public static PointF[] MapYxyPlanckianLocus(RectangleF frame)
    {
      var pts = new PointF[_ciePlanckianLocus.Length];
      for (int i = 0; i < _ciePlanckianLocus.Length; ++i)
        pts[i] = MapPoint(_ciePlanckianLocus[i], frame);
      return pts;
    }
    public static SpectralLocus[] MapYxySpectralLoci(RectangleF frame)
    {
      var sloci = new SpectralLocus[_cieSpectralLoci.Length];
      for (int i = 0; i < _cieSpectralLoci.Length; ++i)
      {
        var loc = MapPoint(_cieSpectralLoci[i], frame);
        var perp = MapPoint(_cieSpectralPerp[i], frame);
        var val = _cieSpectralWavelengths[i];
        sloci[i] = new SpectralLocus(loc, perp, val);
      }
      return sloci;
    }
    public static PlanckianLocus[] MapYxyPlanckianLoci(RectangleF frame)
    {
      var ploci = new PlanckianLocus[_ciePlanckianLoci.Length];
      for (int i = 0; i < _ciePlanckianLoci.Length; ++i)
      {
        var loc = MapPoint(_ciePlanckianLoci[i], frame);
        var iso = MapPoint(_ciePlanckianPerp[i], frame);
        var val = _ciePlanckianKelvin[i];
        ploci[i] = new PlanckianLocus(loc, iso, val);
      }
      return ploci;
    }
    public static void MapYxyRgbGamut(RectangleF frame, out PointF red, out PointF green, out PointF blue)
    {
      red = MapPoint(_cieRedGamutPoint, frame);
      green = MapPoint(_cieGreenGamutPoint, frame);
      blue = MapPoint(_cieBlueGamutPoint, frame);
    }

    #endregion

    #region Colour names

    /// <summary>
    /// The order of the tests decides precedence: "Random" becomes a random colour before the
    /// palette is consulted, and OpenColor codes win over standard names. The out colour starts as
    /// black and stays black when None is returned; null, empty or whitespace text returns None at
    /// once.
    /// </summary>
    public static ColourParseSource TryParseNamedColour(string text, out global::Eto.Drawing.Color colour, bool includeFuzzyParsing, bool includeMixedParsing)
    {
      colour = new global::Eto.Drawing.Color(Colors.Black);
      if (string.IsNullOrWhiteSpace(text))
        return ColourParseSource.None;
      if (TryParseRandomColour(text, out colour))
        return ColourParseSource.Random;
      if (TryParseOpenColor(text, out colour))
        return ColourParseSource.OpenColor;
      if (TryParseStandardColour(text, includeFuzzyParsing, out colour))
        return ColourParseSource.Standard;
      // Mixed parsing calls back into this method with both flags false, so the recursion stops
      // after one level.
      if (includeMixedParsing && TryParseMixedColour(text, out colour))
        return ColourParseSource.Interpreted;
      if (text[0] == '#')
      { 
        // Not that semver hex codes can come in several different
        // formats, but this is what Eto supports natively.
        var hexText = text.Substring(1);
        // Only six or eight hex digits after '#' are accepted. Eight digits go to FromArgb as
        // given, so the first two are alpha. Six digits get 0xff OR'd into the top byte, turning
        // "#FF8000" into 0xFFFF8000, an opaque colour.
        if (hexText.Length is 6 or 8 && int.TryParse(hexText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgba))
        {
          if (hexText.Length == 6) rgba |= unchecked((int)0xff000000);
          colour = global::Eto.Drawing.Color.FromArgb(rgba);
          return ColourParseSource.Eto;
        }
      }
      return ColourParseSource.None;
    }

    private static bool TryParseRandomColour(string text, out global::Eto.Drawing.Color colour)
    {
      // Each keyword must match the whole text, ignoring case.
      if (text.Equals("Any",      StringComparison.OrdinalIgnoreCase)
       || text.Equals("Random",   StringComparison.OrdinalIgnoreCase)
       || text.Equals("Octarine", StringComparison.OrdinalIgnoreCase))
      {
        // Use the current time as a seed to enable time-dependent animation
        var random = new System.Random((int)(DateTime.Now.Ticks % 10000));
        // The seed is the current tick count modulo 10000, so there are at most 10000 distinct
        // colours, and calls within the same tick produce the same one.
        var r = (float)random.NextDouble();
        var g = (float)random.NextDouble();
        var b = (float)random.NextDouble();
        colour = new global::Eto.Drawing.Color(r, g, b, 1.0f);
        return true;
      }
      colour = new global::Eto.Drawing.Color(Colors.Black);
      return false;
    }

    private static bool TryParseOpenColor(string text, out global::Eto.Drawing.Color colour)
    {
      // Works on a lowered copy with spaces removed; the caller's text is unchanged for the
      // parsers tried afterwards.
      text = text.ToLowerInvariant().Replace("gray", "Gray");
      text = text.ToLowerInvariant().Replace("grey", "Gray");
      text = text.ToLowerInvariant().Replace("colour", "color");
      text = text.Replace(" ", string.Empty);
      // At most one prefix is removed, followed by any run of space, tab, ':', ';' or '=', so
      // "oc:b5" becomes "b5". A hyphen is not among these separators.
      var prefix = new string[] { "oc", "opencolor", "open-color" };
      foreach (var p in prefix)
      {
        if (text.StartsWith(p, StringComparison.OrdinalIgnoreCase))
        {
          text = text.Substring(p.Length);
          text = text.TrimStart(' ', '\t', ':', ';', '=');
          break;
        }
      }

      // Check for colour family:
      if (text.Length == 2)
      {
        // A two-character text must be a family initial followed by a digit, as "r7" gives the Red
        // family at 7; any other two-character text fails here without trying the full family
        // names.
        if (int.TryParse(text.Substring(1), out var p))
        {
          switch (text[0])
          {
            case 'b':
              colour = OpenColor.Create(OpenColor.Family.Blue, p);
              return true;
            case 'c':
              colour = OpenColor.Create(OpenColor.Family.Cyan, p);
              return true;
            case 'g':
              colour = OpenColor.Create(OpenColor.Family.Green, p);
              return true;
            case 'i':
              colour = OpenColor.Create(OpenColor.Family.Indigo, p);
              return true;
            case 'l':
              colour = OpenColor.Create(OpenColor.Family.Lime, p);
              return true;
            case 'o':
              colour = OpenColor.Create(OpenColor.Family.Orange, p);
              return true;
            case 'p':
              colour = OpenColor.Create(OpenColor.Family.Pink, p);
              return true;
            case 'r':
              colour = OpenColor.Create(OpenColor.Family.Red, p);
              return true;
            case 't':
              colour = OpenColor.Create(OpenColor.Family.Teal, p);
              return true;
            case 'v':
              colour = OpenColor.Create(OpenColor.Family.Violet, p);
              return true;
            case 'y':
              colour = OpenColor.Create(OpenColor.Family.Yellow, p);
              return true;
          }
        }
        colour = new global::Eto.Drawing.Color(Colors.Black);
        return false;
      }

      // Check for families:
      foreach (var name in Enum.GetNames(typeof(OpenColor.Family)))
      {
        // Longer forms start with a family name, ignoring case, followed by an integer: "opencolor
        // red 7" becomes "red7", which matches Red with 7. Text that matches no family, or has no
        // number after the name, falls through to return false.
        if (text.StartsWith(name, StringComparison.OrdinalIgnoreCase))
        {
          var numText = text.Substring(name.Length).Trim();
          if (Maths.Parse(numText, out int th) && Enum.TryParse(name, out OpenColor.Family family))
          {
            colour = OpenColor.Create(family, th);
            return true;
          }
        }
      }

      colour = new global::Eto.Drawing.Color(Colors.Black);
      return false;
    }

    static bool TryParseStandardColour(string text, bool fuzzySearch, out global::Eto.Drawing.Color colour)
    {
      // An exact Find is tried before the fuzzy search.
      var namedColour = NamedPalette.StandardFullPalette.Find(text);
      if (namedColour is not null)
      {
        colour = namedColour.Colour;
        return true;
      }

      if (fuzzySearch)
      {
        namedColour = NamedPalette.StandardFullPalette.FindFuzzy(text, out int cost);
        // A fuzzy match is accepted only if its cost is at most the smaller of 2 and a quarter of
        // the text length: 3 characters allow 0, 5 allow 1, and 8 or more allow 2.
        if (namedColour is not null && cost <= Math.Min(2, text.Length / 4))
        {
          colour = namedColour.Colour;
          return true;
        }
      }

      colour = new global::Eto.Drawing.Color(Colors.Black);
      return false;
    }

    /// <summary>
    /// One word or phrase of a mixed colour name, holding exactly one of text, colour or adjective;
    /// the Is flags tell which, and the unused members keep black, None or empty defaults.
    /// </summary>
    readonly struct MixedFragment
    {
      public MixedFragment(string text)
      {
        Text = text;
        Colour = Colors.Black;
        Adjective = ColourAdjective.None;
        IsText = true;
        IsColour = false;
        IsAdjective = false;
      }
      public MixedFragment(global::Eto.Drawing.Color colour)
      {
        Text = string.Empty;
        Colour = colour;
        Adjective = ColourAdjective.None;
        IsText = false;
        IsColour = true;
        IsAdjective = false;
      }
      public MixedFragment(ColourAdjective adjective)
      {
        Text = string.Empty;
        Colour = Colors.Black;
        Adjective = adjective;
        IsText = false;
        IsColour = false;
        IsAdjective = true;
      }
      public string Text { get; }
      public global::Eto.Drawing.Color Colour { get; }
      public ColourAdjective Adjective { get; }
      public bool IsText { get; }
      public bool IsColour { get; }
      public bool IsAdjective { get; }
      public override string ToString()
      {
        if (IsText) return "txt: '" + Text + "'";
        if (IsColour) return $"col: '{Colour}'";
        if (IsAdjective) return $"adj: '{Adjective}'";
        return base.ToString();
      }
      /// <summary>
      /// Adjectives stay as they are, and text is matched against the ColourAdjective names
      /// ignoring case; colours and unmatched text give a None adjective, which MergeMixedFragments
      /// treats as failure.
      /// </summary>
      public MixedFragment AsAdjective()
      {
        if (IsAdjective) return this;
        if (IsText)
        {
          var options = Enum.GetNames(typeof(ColourAdjective));
          foreach (var option in options)
          {
            if (string.Equals(option, Text, StringComparison.OrdinalIgnoreCase))
              return new MixedFragment((ColourAdjective)Enum.Parse(typeof(ColourAdjective), option));
          }
        }
        return new MixedFragment(ColourAdjective.None);
      }
    }

    /// <summary>
    /// Needs at least two words. After merging, the rightmost fragment must be a colour; when
    /// MergeMixedFragments fails the fragments are still text, so that same check rejects them
    /// without using its return value.
    /// </summary>
    static bool TryParseMixedColour(string text, out global::Eto.Drawing.Color colour)
    {
      colour = Colors.Black;
      var parts = text.Split([' '], StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length < 2) return false;
      var fragments = parts.Convert(s => new MixedFragment(s));
      MergeMixedFragments(ref fragments);
      if (!fragments.Last().IsColour)
        return false;
      // After reversal the rightmost colour comes first, and each fragment to its left is applied
      // to the running colour in turn: a colour is mixed in, an adjective transforms it. For "dark
      // red blue", if "blue" and "red" parse but "red blue" does not, the result is dark applied
      // to the mix of blue and red.
      Array.Reverse(fragments);
      colour = fragments[0].Colour;
      for (int i = 1; i < fragments.Length; ++i)
      {
        if (fragments[i].IsColour)
        {
          colour = MixColourNames(colour, fragments[i].Colour);
        }
        else if (fragments[i].IsAdjective)
        {
          colour = ApplyAdjective(colour, fragments[i].Adjective);
        }
        else
          return false;
      }
      return true;
    }

    static bool MergeMixedFragments(ref MixedFragment[] fragments)
    {
      // Joins the texts from start to the end with single spaces; the leading space added when
      // start is above 0 is removed by Trim.
      static string Join(MixedFragment[] fragments, int start)
      {
        var txt = new System.Text.StringBuilder();
        for (int i = start; i < fragments.Length; ++i)
        {
          if (i > 0) txt.Append(" ");
          txt.Append(fragments[i].Text);
        }
        return txt.ToString().Trim();
      }

      var array = fragments;
      var result = new Stack<MixedFragment>();
      var found = false;

      // Finds the longest trailing run of words, short of the whole phrase, that parses as a
      // colour; starting at 1 leaves the whole phrase out. Without such a run the merge fails.
      for (int start = 1; start < array.Length; ++start)
      {
        if (TryParseNamedColour(Join(array, start), out var q, false, false) != ColourParseSource.None)
        {
          array = array.RemoveRange(start, array.Length - start);
          result.Push(new MixedFragment(q));
          found = true;
          break;
        }
      }

      if (!found)
        return false;

      // Repeatedly peels off the longest remaining suffix that parses as a colour. When none does,
      // the last remaining word must be an adjective, otherwise the whole merge fails. Each pass
      // shortens the array, so the loop ends once it is empty.
      while (found)
      {
        found = false;
        for (int end = 0; end < array.Length; ++end)
        {
          if (TryParseNamedColour(Join(array, end), out var q, false, false) != ColourParseSource.None)
          {
            array = array.RemoveRange(end, array.Length - end);
            result.Push(new MixedFragment(q));
            found = true;
            break;
          }
        }
        if (!found)
        {
          var last = array.Last().AsAdjective();
          if (last.Adjective == ColourAdjective.None)
            return false;
          array = array.RemoveAt(array.Length - 1);
          result.Push(last);
          found = true;
        }
        if (array.IsNullOrEmpty())
          break;
      }

      // Pushes went from right to left, and Stack.ToArray returns the most recent push first, so
      // the array comes out in the original left-to-right order.
      fragments = result.ToArray();
      return true;
    }

    /// <summary>
    /// Both colours go through the Rgb_Sinusoidal extension, the components are averaged with equal
    /// weights, and Sinusoidal_Rgb turns the average back into a colour, so the mix is taken in
    /// that representation rather than directly in RGB. Swapping the arguments gives the same
    /// result.
    /// </summary>
    public static global::Eto.Drawing.Color MixColourNames(global::Eto.Drawing.Color a, global::Eto.Drawing.Color b)
    {
      a.Rgb_Sinusoidal(out var a0, out var a1, out var a2);
      b.Rgb_Sinusoidal(out var b0, out var b1, out var b2);
      var c0 = a0 * 0.5 + b0 * 0.5;
      var c1 = a1 * 0.5 + b1 * 0.5;
      var c2 = a2 * 0.5 + b2 * 0.5;
      return ColourExtensionMethods.Sinusoidal_Rgb(c0, c1, c2);
    }

    public static global::Eto.Drawing.Color ApplyAdjective(global::Eto.Drawing.Color colour, ColourAdjective adjective)
    {
      // This first switch handles adjectives that return at once: Warm and Hot move towards (1,
      // 0.3, 0) by 0.15 and 0.3, Cool and Cold towards (0, 0.2, 1) by 0.1 and 0.2, Negative
      // inverts RGB while keeping alpha, and Antipodal turns the HSP hue half way round the
      // circle, keeping saturation and luminance.
      switch (adjective)
      {
        case ColourAdjective.Warm:
          return colour.MoveTo(new global::Eto.Drawing.Color(1.0f, 0.3f, 0.0f, 1), 0.15f, false);
        case ColourAdjective.Hot:
          return colour.MoveTo(new global::Eto.Drawing.Color(1.0f, 0.3f, 0.0f, 1), 0.3f, false);
        case ColourAdjective.Cool:
          return colour.MoveTo(new global::Eto.Drawing.Color(0.0f, 0.2f, 1.0f, 1), 0.1f, false);
        case ColourAdjective.Cold:
          return colour.MoveTo(new global::Eto.Drawing.Color(0.0f, 0.2f, 1.0f, 1), 0.2f, false);
        case ColourAdjective.Negative:
          return new global::Eto.Drawing.Color(1.0f - colour.R, 1.0f - colour.G, 1.0f - colour.B, colour.A);
        case ColourAdjective.Antipodal:
          {
            Rgb_Hsp(colour.R, colour.G, colour.B, out var h, out var s, out var l);
            h = Maths.Wrap(h + 180, 0.0f, 360.0f);
            Hsp_Rgb(h, s, l, out var r, out var g, out var b);
            return new global::Eto.Drawing.Color(r, g, b, colour.A);
          }
      }

      // Every other adjective edits an HSL copy of the colour through the local helpers, which
      // capture hsl and change it in place.
      var hsl = new global::Eto.Drawing.ColorHSL(colour);
      // Sets a floor or ceiling before a power step, so Light's power never acts on a lightness
      // below 0.1.
      void ClipLightness(double α, double β)
        => hsl.L = hsl.L.Clip((float)α, (float)β);
      // Raises the value to γ, scales it by φ and clips to 0..1; an exponent below 1 raises values
      // between 0 and 1, and one above 1 lowers them. Light turns L = 0.2 into 0.2^0.3 ≈ 0.617,
      // and Dark turns L = 0.5 into 0.5^1.5 × 0.7 ≈ 0.248.
      void PowerLightness(double γ, double φ = 1.0)
      {
        hsl.L = (float)Math.Pow(hsl.L, γ) * (float)φ;
        hsl.L = hsl.L.Clip(0f, 1f);
      }
      void PowerSaturation(double γ, double φ = 1.0)
      {
        hsl.S = (float)Math.Pow(hsl.S, γ) * (float)φ;
        hsl.S = hsl.S.Clip(0f, 1f);
      }

      switch (adjective)
      {
        case ColourAdjective.None:
          return colour;
        case ColourAdjective.Light:
          ClipLightness(0.1, 1.0);
          PowerLightness(0.3, 1.0);
          break;
        case ColourAdjective.Bright:
        case ColourAdjective.Brilliant:
          ClipLightness(0.2, 1.0);
          PowerLightness(0.5, 1.0);
          PowerSaturation(0.75, 1.0);
          break;
        case ColourAdjective.Dim:
          PowerSaturation(1.0, 0.7);
          PowerLightness(1.0, 0.9);
          break;
        case ColourAdjective.Dark:
          PowerSaturation(0.8, 0.8);
          PowerLightness(1.5, 0.7);
          break;
        case ColourAdjective.Deep:
          ClipLightness(0.0, 0.9);
          PowerLightness(1.5, 1.0);
          PowerSaturation(0.3, 1.0);
          break;
        case ColourAdjective.Dull:
          // Dull pulls lightness halfway towards 0.5, so 0.9 becomes 0.7 and 0.1 becomes 0.3,
          // before reducing saturation.
          hsl.L += 0.5f * (0.5f - hsl.L);
          PowerSaturation(1.3, 0.6);
          break;
        case ColourAdjective.Faint:
          ClipLightness(0.4, 1.0);
          PowerLightness(0.25, 1.0);
          break;
        case ColourAdjective.Pale:
        case ColourAdjective.Dusty:
        case ColourAdjective.Pastel:
          ClipLightness(0.2, 1.0);
          PowerLightness(0.5, 1.0);
          PowerSaturation(1.0, 0.7);
          break;
        case ColourAdjective.Loud:
          PowerSaturation(0.4, 1.0);
          PowerLightness(0.8, 1.0);
          break;
        case ColourAdjective.Strong:
        case ColourAdjective.Intense:
          PowerSaturation(0.35, 1.0);
          break;
        case ColourAdjective.Vivid:
        case ColourAdjective.Vibrant:
          PowerSaturation(0.5, 1.0);
          break;
        // Adjectives handled by the first switch never reach here; any other value returns the
        // colour unchanged.
        default:
          return colour;
      }

      // The edited HSL value is returned converted to the Eto Color return type.
      return hsl;
    }
    #endregion
  }
}
