/*
 * Builds Animated values for int, float, double, Color and the Eto point, size and rectangle
 * types. It turns a Duration enum into a TimeSpan and pairs it with a Motion and the matching
 * Interpolators.Interpolate overload. Each type has Finished factories taking one value and
 * Unfinished factories taking a start and an end value. Each comes in a short form that fills in
 * Duration.Normal and a per-type Motion, and a full form that takes both. The short forms only
 * forward to the full forms, and every full form passes its duration through DurationToTimeSpan
 * before handing everything to Animated<T>.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Animation
{
  /// <summary>
  /// Provides a collection of predefined <see cref="Animated{T}"/> instances.
  /// </summary>
  public static class Animators
  {
    #region Durations and Timespans

    /// <summary>
    /// Converts an <see cref="Duration"/> enum into a <see cref="TimeSpan"/> instance.
    /// The <see cref="Duration.Zero"/> value will always be converted to <see cref="TimeSpan.Zero"/>.
    /// </summary>
    /// <param name="duration"></param>
    public static TimeSpan DurationToTimeSpan(Duration duration)
    {
      // The enum's integer value is read as milliseconds and clipped to the range 0 to 60000, so
      // no duration exceeds one minute and negative values become zero; for example an integer of
      // 90000 becomes 60000 and -5 becomes 0.
      int millis = ((int)duration).Clip(0, 1 * 60 * 1000);
      // FromMilliseconds takes a double, so the clipped int converts without loss.
      return TimeSpan.FromMilliseconds(millis);
    }

    #endregion

    #region Animation presets

    /// <summary>
    /// Short forms default to Duration.Normal with Motion.Bounce for the numeric, point, size and
    /// rectangle types; Blend returns the Bounce curve without clipping, so any overshoot of that
    /// spline reaches the interpolators unchanged.
    /// </summary>
    public static Animated<int> Finished(int value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<float> Finished(float value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<double> Finished(double value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Colour is the only type whose short form uses Motion.Linear instead of Bounce, both here and
    /// in the matching Unfinished overload.
    /// </summary>
    public static Animated<Color> Finished(Color value) =>
      Finished(value, Duration.Normal, Motion.Linear);
    public static Animated<Point> Finished(Point value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<PointF> Finished(PointF value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<Size> Finished(Size value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<SizeF> Finished(SizeF value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<Rectangle> Finished(Rectangle value) =>
      Finished(value, Duration.Normal, Motion.Bounce);
    public static Animated<RectangleF> Finished(RectangleF value) =>
      Finished(value, Duration.Normal, Motion.Bounce);

    /// <summary>
    /// The method group Interpolators.Interpolate is bound to the overload whose parameter types
    /// match T, so animating a new type here needs a matching Interpolate overload or the call does
    /// not compile.
    /// </summary>
    public static Animated<int> Finished(int value, Duration duration, Motion motion) =>
      Animated<int>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<float> Finished(float value, Duration duration, Motion motion) =>
      Animated<float>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<double> Finished(double value, Duration duration, Motion motion) =>
      Animated<double>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Color> Finished(Color value, Duration duration, Motion motion) =>
      Animated<Color>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Point> Finished(Point value, Duration duration, Motion motion) =>
      Animated<Point>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<PointF> Finished(PointF value, Duration duration, Motion motion) =>
      Animated<PointF>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Size> Finished(Size value, Duration duration, Motion motion) =>
      Animated<Size>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<SizeF> Finished(SizeF value, Duration duration, Motion motion) =>
      Animated<SizeF>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Rectangle> Finished(Rectangle value, Duration duration, Motion motion) =>
      Animated<Rectangle>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<RectangleF> Finished(RectangleF value, Duration duration, Motion motion) =>
      Animated<RectangleF>.CreateFinished(value, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);

    /// <summary>
    /// Unfinished takes value0 as the start and value1 as the end, and its short forms apply the
    /// same per-type defaults as the Finished short forms.
    /// </summary>
    public static Animated<int> Unfinished(int value0, int value1)
      => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<float> Unfinished(float value0, float value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<double> Unfinished(double value0, double value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<Color> Unfinished(Color value0, Color value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Linear);
    public static Animated<Point> Unfinished(Point value0, Point value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<PointF> Unfinished(PointF value0, PointF value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<Size> Unfinished(Size value0, Size value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<SizeF> Unfinished(SizeF value0, SizeF value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<Rectangle> Unfinished(Rectangle value0, Rectangle value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    public static Animated<RectangleF> Unfinished(RectangleF value0, RectangleF value1) =>
      Unfinished(value0, value1, Duration.Normal, Motion.Bounce);

    /// <summary>
    /// The full Unfinished forms differ from the full Finished forms only in passing both endpoints
    /// to CreateUnfinished; the duration clipping and interpolator binding are identical.
    /// </summary>
    public static Animated<int> Unfinished(int value0, int value1, Duration duration, Motion motion) =>
      Animated<int>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<float> Unfinished(float value0, float value1, Duration duration, Motion motion) =>
      Animated<float>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<double> Unfinished(double value0, double value1, Duration duration, Motion motion) =>
      Animated<double>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Color> Unfinished(Color value0, Color value1, Duration duration, Motion motion) =>
      Animated<Color>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Point> Unfinished(Point value0, Point value1, Duration duration, Motion motion) =>
      Animated<Point>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<PointF> Unfinished(PointF value0, PointF value1, Duration duration, Motion motion) =>
      Animated<PointF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Size> Unfinished(Size value0, Size value1, Duration duration, Motion motion) =>
      Animated<Size>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<SizeF> Unfinished(SizeF value0, SizeF value1, Duration duration, Motion motion) =>
      Animated<SizeF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<Rectangle> Unfinished(Rectangle value0, Rectangle value1, Duration duration, Motion motion) =>
      Animated<Rectangle>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    public static Animated<RectangleF> Unfinished(RectangleF value0, RectangleF value1, Duration duration, Motion motion) =>
      Animated<RectangleF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, Interpolators.Interpolate);
    #endregion
  }
}
