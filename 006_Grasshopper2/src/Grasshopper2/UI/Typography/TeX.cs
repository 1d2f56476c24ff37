/*
 * Static helpers for scoring line breaks and scaling fonts. Penalty values are sorted into
 * infinity tiers, stretch ratios are bucketed into classes and turned into demerits, and two
 * adjacent elements that both end in a hyphen-like mark add a flagged demerit. Fonts are resized
 * to match a target x-height or shrunk to the subscript scale.
 */
using Eto.Drawing;
using System;

using Grasshopper2.Eto.Drawing;
namespace Grasshopper2.UI.Typography
{
  public sealed class TeX
  {
    public const long Aleph0 = 1000000;
    public const long Aleph1 = 10000000;
    public const long Aleph2 = 100000000;
    public const float SubscriptScale = 0.6666f;
    public const long RunBreakPenalty = 100000;

    public static bool IsInfinite(long value) { return Math.Abs(value) >= Aleph0; }
    public static bool IsInfinite(double value) { const double γ = 1000000; return Math.Abs(value) >= γ; }
    /// <summary>
    /// Finite values give 0; otherwise the result is ±1 to ±3 by magnitude tier. For example,
    /// 25,000,000 gives 2 and -1,000,000 gives -1.
    /// </summary>
    public static int InfinityClass(long value)
    {
      if (value > -Aleph0 && value < Aleph0)
        return 0;

      if (value <= -Aleph2)
        return -3;
      if (value <= -Aleph1)
        return -2;
      if (value <= -Aleph0)
        return -1;

      if (value >= Aleph2)
        return 3;
      if (value >= Aleph1)
        return 2;
      if (value >= Aleph0)
        return 1;

      return 0;
    }

    public static LineStretchClass ComputeStretchCategory(double ratio)
    {
      if (ratio <= -0.5)
        return LineStretchClass.Tight;
      if (ratio <= 0.5)
        return LineStretchClass.Decent;
      if (ratio <= 1)
        return LineStretchClass.Loose;

      return LineStretchClass.VeryLoose;
    }
    /// <summary>
    /// Lines whose classes lie two or more apart in their integer values cost 10000; nearer classes
    /// cost nothing.
    /// </summary>
    public static long ComputeStretchDemerits(LineStretchClass a, LineStretchClass b)
    {
      if (Math.Abs((int)a - (int)b) >= 2)
        return 10000;

      return 0;
    }

    /// <summary>
    /// Badness is 100·|r|³, so r=0.5 gives 12 and r=2 gives 800. NaN, or compression beyond -1,
    /// costs Aleph0. Results reaching a million are capped at 999999, keeping them just below the
    /// IsInfinite threshold.
    /// </summary>
    public static long ComputeBadnessDemerits(double ratio)
    {
      if (double.IsNaN(ratio))
        return Aleph0;

      if (ratio < -1.0)
        return Aleph0;

      double demerits = 100.0 * Math.Abs(ratio * ratio * ratio);

      if (demerits >= 1000000)
        return 999999;

      return (long)demerits;
    }

    public static long ComputeFlaggedDemerits(ITeXElement a, ITeXElement b)
    {
      if (!IsDiscretionary(a))
        return 0;
      if (!IsDiscretionary(b))
        return 0;

      return 10000;
    }
    /// <summary>
    /// A box counts when its last character is one of the dash, underscore or tilde marks below. A
    /// penalty counts when its Hyphenation flag is set.
    /// </summary>
    private static bool IsDiscretionary(ITeXElement element)
    {
      if (element is TeXBox box)
      {
        if (string.IsNullOrWhiteSpace(box.Text))
          return false;

        char c = box.Text[box.Text.Length - 1];

        // U+002D
        if (c =='-')
          return true;
        // U+2013
        if (c == '–')
          return true;
        // U+2014
        if (c == '—')
          return true;
        // U+005F
        if (c == '_')
          return true;
        // U+007E
        if (c == '~')
          return true;

        return false;
      }
      if (element is TeXPenalty pen)
        return pen.Hyphenation;

      return false;
    }

    /// <summary>
    /// The scale factor is x / XHeight; with XHeight 5 and x 6 the factor is 1.2, so size 10
    /// becomes 12. A factor outside (0.25, 4) returns the font unchanged, and one within 0.01 of 1
    /// returns the same instance.
    /// </summary>
    public static Font FontMatchXHeight(Font font, float x)
    {
      float xh = x / font.XHeight;

      if (xh > 0.25 && xh < 4)
      {
        if (Math.Abs(xh - 1.0f) < 0.01)  // approx 0.
          return font;

        var match = font.Size * xh;
        return new Font(font.Typeface, match, font.FontDecoration).WithStyleOf(font);
      }

      return font;
    }
    /// <summary>
    /// Builds a new font at SubscriptScale, about two thirds of the size.
    /// </summary>
    public static Font FontToSuperScript(Font font)
    {
      var ss = font.Size * SubscriptScale;
      return new Font(font.Typeface, ss, font.FontDecoration).WithStyleOf(font);
    }
  }
}
