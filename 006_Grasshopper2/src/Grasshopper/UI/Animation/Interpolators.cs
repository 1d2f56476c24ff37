using System;
using Eto.Drawing;

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Provides some static helper methods used to customize animations.
  /// </summary>
  public static class Interpolators
  {
    /// <summary>
    /// Interpolates between two values of type int (this method is for the sake completeness).
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static int Interpolate(int value0, int value1, double factor)
    {
      // The delta is rounded to a whole number, so value0 is always hit exactly at factor 0.0; for
      // example from 0 to 3 at factor 0.5 gives 2, since Convert rounds 1.5 to the nearest even
      // integer.
      var delta = Convert.ToInt32(factor * (value1 - value0));
      return value0 + delta;
    }

    /// <summary>
    /// Interpolates between two values of type float (this method is for the sake completeness).
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static float Interpolate(float value0, float value1, double factor)
    {
      // The calculation is done in double and the result cast back to float.
      var delta = factor * (value1 - value0);
      return (float) (value0 + delta);
    }

    /// <summary>
    /// Interpolates between two values of type double (this method is for the sake completeness).
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static double Interpolate(double value0, double value1, double factor)
    {
      var delta = factor * (value1 - value0);
      return value0 + delta;
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="Point"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static Point Interpolate(Point value0, Point value1, double factor)
    {
      // Each axis is rounded separately in the same way as integer interpolation.
      var delta_x = Convert.ToInt32(factor * (value1.X - value0.X));
      var delta_y = Convert.ToInt32(factor * (value1.Y - value0.Y));

      return new Point(value0.X + delta_x, value0.Y + delta_y);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="PointF"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static PointF Interpolate(PointF value0, PointF value1, double factor)
    {
      var delta_x = Convert.ToSingle(factor * (value1.X - value0.X));
      var delta_y = Convert.ToSingle(factor * (value1.Y - value0.Y));

      return new PointF(value0.X + delta_x, value0.Y + delta_y);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="Size"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static Size Interpolate(Size value0, Size value1, double factor)
    {
      var delta_w = Convert.ToInt32(factor * (value1.Width - value0.Width));
      var delta_h = Convert.ToInt32(factor * (value1.Height - value0.Height));

      var width = value0.Width + delta_w;
      var height = value0.Height + delta_h;

      return new Size(width, height);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="SizeF"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static SizeF Interpolate(SizeF value0, SizeF value1, double factor)
    {
      var delta_w = Convert.ToSingle(factor * (value1.Width - value0.Width));
      var delta_h = Convert.ToSingle(factor * (value1.Height - value0.Height));

      var width = value0.Width + delta_w;
      var height = value0.Height + delta_h;

      return new SizeF(width, height);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="Rectangle"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static Rectangle Interpolate(Rectangle value0, Rectangle value1, double factor)
    {
      // The sides are interpolated separately, not position and size, so each edge moves on its
      // own straight path.
      var delta_l = Convert.ToInt32(factor * (value1.Left - value0.Left));
      var delta_t = Convert.ToInt32(factor * (value1.Top - value0.Top));
      var delta_r = Convert.ToInt32(factor * (value1.Right - value0.Right));
      var delta_b = Convert.ToInt32(factor * (value1.Bottom - value0.Bottom));

      var left = value0.Left + delta_l;
      var top = value0.Y + delta_t;
      var right = value0.Right + delta_r;
      var bottom = value0.Bottom + delta_b;

      return Rectangle.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="RectangleF"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static RectangleF Interpolate(RectangleF value0, RectangleF value1, double factor)
    {
      var delta_l = Convert.ToSingle(factor * (value1.Left - value0.Left));
      var delta_t = Convert.ToSingle(factor * (value1.Top - value0.Top));
      var delta_r = Convert.ToSingle(factor * (value1.Right - value0.Right));
      var delta_b = Convert.ToSingle(factor * (value1.Bottom - value0.Bottom));

      var left = value0.Left + delta_l;
      var top = value0.Y + delta_t;
      var right = value0.Right + delta_r;
      var bottom = value0.Bottom + delta_b;

      return RectangleF.FromSides(left, top, right, bottom);
    }

    /// <summary>
    /// Interpolates between two values of type <see cref="Color"/>.
    /// </summary>
    /// <param name="value0">The start value.</param>
    /// <param name="value1">The end value.</param>
    /// <param name="factor">The percentage (in the range 0.0 to 1.0) interpolation position.</param>
    /// <returns>The interpolated value.</returns>
    public static Color Interpolate(Color value0, Color value1, double factor)
    {
      // Channels are interpolated as floats, so the result is a blend without integer rounding
      // between the two colours.
      var delta_r = Convert.ToSingle(factor * (value1.R - value0.R));
      var delta_g = Convert.ToSingle(factor * (value1.G - value0.G));
      var delta_b = Convert.ToSingle(factor * (value1.B - value0.B));
      var delta_a = Convert.ToSingle(factor * (value1.A - value0.A));

      var r = value0.R + delta_r;
      var g = value0.G + delta_g;
      var b = value0.B + delta_b;
      var a = value0.A + delta_a;

      // A factor outside 0.0 to 1.0 can push channels past their range; no clamping happens here.
      return new Color(r, g, b, a);
    }
  }
}
