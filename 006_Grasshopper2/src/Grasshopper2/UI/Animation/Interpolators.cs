/*
 * Linear interpolation for the value types the animation presets use, each computing value0 plus
 * factor times the difference, so factor 0 yields value0 and factor 1 yields value1. Compound
 * types are blended one component at a time. Factor is never clamped, so values outside 0 to 1
 * extrapolate past either end.
 */
using System;
using Eto.Drawing;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Animation
{
  /// <summary>
  /// Provides a collection of <see cref="Interpolate"/> overloads.
  /// </summary>
  public static class Interpolators
  {
    #region Interpolators

    public static int Interpolate(int value0, int value1, double factor)
    {
      // Convert.ToInt32 rounds half to even and throws OverflowException if the shift does not
      // fit; from 10 to 20 at factor 0.25 the shift 2.5 rounds to 2, giving 12, while factor 0.35
      // gives 3.5, which rounds to 4, giving 14.
      int shift = Convert.ToInt32(factor * (value1 - value0));
      return value0 + shift;
    }
    public static float Interpolate(float value0, float value1, double factor)
    {
      double shift = factor * (value1 - value0);
      return (float)(value0 + shift);
    }
    public static double Interpolate(double value0, double value1, double factor)
    {
      double shift = factor * (value1 - value0);
      return value0 + shift;
    }

    public static Point Interpolate(Point value0, Point value1, double factor)
    {
      int x = Convert.ToInt32(factor * (value1.X - value0.X));
      int y = Convert.ToInt32(factor * (value1.Y - value0.Y));
      return new Point(value0.X + x, value0.Y + y);
    }
    public static PointF Interpolate(PointF value0, PointF value1, double factor)
    {
      float x = Convert.ToSingle(factor * (value1.X - value0.X));
      float y = Convert.ToSingle(factor * (value1.Y - value0.Y));
      return new PointF(value0.X + x, value0.Y + y);
    }
    public static Size Interpolate(Size value0, Size value1, double factor)
    {
      int width = Convert.ToInt32(factor * (value1.Width - value0.Width));
      int height = Convert.ToInt32(factor * (value1.Height - value0.Height));
      return new Size(value0.Width + width, value0.Height + height);
    }
    public static SizeF Interpolate(SizeF value0, SizeF value1, double factor)
    {
      float width = Convert.ToSingle(factor * (value1.Width - value0.Width));
      float height = Convert.ToSingle(factor * (value1.Height - value0.Height));
      return new SizeF(value0.Width + width, value0.Height + height);
    }
    public static Rectangle Interpolate(Rectangle value0, Rectangle value1, double factor)
    {
      // Sides are blended independently rather than location and size, and each side is rounded on
      // its own, so the resulting width can differ by one from a rounded blend of the two widths.
      int l = Convert.ToInt32(factor * (value1.Left - value0.Left));
      int t = Convert.ToInt32(factor * (value1.Top - value0.Top));
      int r = Convert.ToInt32(factor * (value1.Right - value0.Right));
      int b = Convert.ToInt32(factor * (value1.Bottom - value0.Bottom));
      return Rectangle.FromSides(value0.Left + l, value0.Y + t, value0.Right + r, value0.Bottom + b);
    }
    public static RectangleF Interpolate(RectangleF value0, RectangleF value1, double factor)
    {
      float l = Convert.ToSingle(factor * (value1.Left - value0.Left));
      float t = Convert.ToSingle(factor * (value1.Top - value0.Top));
      float r = Convert.ToSingle(factor * (value1.Right - value0.Right));
      float b = Convert.ToSingle(factor * (value1.Bottom - value0.Bottom));
      return RectangleF.FromSides(value0.Left + l, value0.Y + t, value0.Right + r, value0.Bottom + b);
    }

    public static Color Interpolate(Color value0, Color value1, double factor)
    {
      // All four channels, alpha included, blend separately in whatever range Color stores them;
      // nothing is clamped here, so a factor outside 0 to 1 can push a channel out of range.
      float r = Convert.ToSingle(factor * (value1.R - value0.R));
      float g = Convert.ToSingle(factor * (value1.G - value0.G));
      float b = Convert.ToSingle(factor * (value1.B - value0.B));
      float a = Convert.ToSingle(factor * (value1.A - value0.A));
      return new Color(value0.R + r, value0.G + g, value0.B + b, value0.A + a);
    }
    #endregion
  }
}
