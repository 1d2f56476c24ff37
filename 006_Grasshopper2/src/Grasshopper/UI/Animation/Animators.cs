using System;
using Eto.Drawing;
using Grasshopper.Extensions;

// ReSharper disable ArrangeTypeModifiers
// ReSharper disable RedundantNameQualifier

namespace Grasshopper.UI.Animation
{
  /// <summary>
  /// Provides some static methods to facilitate animations.
  /// </summary>
  public static class Animators
  {
    /// <summary>
    /// Converts a <see cref="Duration"/> to a <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="duration">The duration to convert.</param>
    /// <returns>The converted time span.</returns>
    public static TimeSpan DurationToTimeSpan(Duration duration)
    {
      // The duration's integer value is used as milliseconds and clipped to between 0 and 60000.
      return TimeSpan.FromMilliseconds(((int)duration).Clip(0, 60000));
    }


    /// <summary>
    /// Creates a finished (ready to commence) animated integer.
    /// </summary>
    /// <param name="value">The value of the integer.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<int> Finished(int value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated float.
    /// </summary>
    /// <param name="value">The value of the float.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<float> Finished(float value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated double.
    /// </summary>
    /// <param name="value">The value of the double.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<double> Finished(double value) => Finished(value, Duration.Normal, Motion.Bounce);

    /// <summary>
    /// Creates a finished (ready to commence) animated color.
    /// </summary>
    /// <param name="value">The value of the color.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Color> Finished(Color value) => Finished(value, Duration.Normal, Motion.Linear);

    /// <summary>
    /// Creates a finished (ready to commence) animated point.
    /// </summary>
    /// <param name="value">The value of the point.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Point> Finished(Point value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated point.
    /// </summary>
    /// <param name="value">The value of the point.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<PointF> Finished(PointF value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated size.
    /// </summary>
    /// <param name="value">The value of the size.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Size> Finished(Size value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated size.
    /// </summary>
    /// <param name="value">The value of the size.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<SizeF> Finished(SizeF value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value">The value of the rectangle.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Rectangle> Finished(Rectangle value) => Finished(value, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates a finished (ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value">The value of the rectangle.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<RectangleF> Finished(RectangleF value) => Finished(value, Duration.Normal, Motion.Bounce);


    /// <summary>
    /// Creates a finished (ready to commence) animated integer.
    /// </summary>
    /// <param name="value">The value of the integer.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<int> Finished(int value, Duration duration, Motion motion)
      => Animated<int>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated float.
    /// </summary>
    /// <param name="value">The value of the float.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<float> Finished(float value, Duration duration, Motion motion)
      => Animated<float>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated double.
    /// </summary>
    /// <param name="value">The value of the double.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<double> Finished(double value, Duration duration, Motion motion) 
      => Animated<double>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));

    /// <summary>
    /// Creates a finished (ready to commence) animated color.
    /// </summary>
    /// <param name="value">The value of the color.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Color> Finished(Color value, Duration duration, Motion motion) 
      => Animated<Color>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));

    /// <summary>
    /// Creates a finished (ready to commence) animated point.
    /// </summary>
    /// <param name="value">The value of the point.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Point> Finished(Point value, Duration duration, Motion motion) 
      => Animated<Point>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated point.
    /// </summary>
    /// <param name="value">The value of the point.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<PointF> Finished(PointF value, Duration duration, Motion motion) 
      => Animated<PointF>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated size.
    /// </summary>
    /// <param name="value">The value of the size.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Size> Finished(Size value, Duration duration, Motion motion) 
      => Animated<Size>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated size.
    /// </summary>
    /// <param name="value">The value of the size.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<SizeF> Finished(SizeF value, Duration duration, Motion motion) 
      => Animated<SizeF>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value">The value of the rectangle.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Rectangle> Finished(Rectangle value, Duration duration, Motion motion) 
      => Animated<Rectangle>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));
    /// <summary>
    /// Creates a finished (ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value">The value of the rectangle.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<RectangleF> Finished(RectangleF value, Duration duration, Motion motion) 
      => Animated<RectangleF>.CreateFinished(value, DurationToTimeSpan(duration), motion, (value0, value1, factor) => Interpolators.Interpolate(value0, value1, factor));


    /// <summary>
    /// Creates an unfinished (not ready to commence) animated integer.
    /// </summary>
    /// <param name="value0">The first value of the integer.</param>
    /// <param name="value1">The second value of the integer.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<int> Unfinished(int value0, int value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated float.
    /// </summary>
    /// <param name="value0">The first value of the float.</param>
    /// <param name="value1">The second value of the float.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<float> Unfinished(float value0, float value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated double.
    /// </summary>
    /// <param name="value0">The first value of the double.</param>
    /// <param name="value1">The second value of the double.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<double> Unfinished(double value0, double value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);

    /// <summary>
    /// Creates an unfinished (not ready to commence) animated color.
    /// </summary>
    /// <param name="value0">The first value of the color.</param>
    /// <param name="value1">The second value of the color.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Color> Unfinished(Color value0, Color value1) => Unfinished(value0, value1, Duration.Normal, Motion.Linear);

    /// <summary>
    /// Creates an unfinished (not ready to commence) animated point.
    /// </summary>
    /// <param name="value0">The first value of the point.</param>
    /// <param name="value1">The second value of the point.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Point> Unfinished(Point value0, Point value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated point.
    /// </summary>
    /// <param name="value0">The first value of the point.</param>
    /// <param name="value1">The second value of the point.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<PointF> Unfinished(PointF value0, PointF value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated size.
    /// </summary>
    /// <param name="value0">The first value of the size.</param>
    /// <param name="value1">The second value of the size.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Size> Unfinished(Size value0, Size value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated size.
    /// </summary>
    /// <param name="value0">The first value of the size.</param>
    /// <param name="value1">The second value of the size.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<SizeF> Unfinished(SizeF value0, SizeF value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value0">The first value of the rectangle.</param>
    /// <param name="value1">The second value of the rectangle.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Rectangle> Unfinished(Rectangle value0, Rectangle value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value0">The first value of the rectangle.</param>
    /// <param name="value1">The second value of the rectangle.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<RectangleF> Unfinished(RectangleF value0, RectangleF value1) => Unfinished(value0, value1, Duration.Normal, Motion.Bounce);


    /// <summary>
    /// Creates an unfinished (not ready to commence) animated integer.
    /// </summary>
    /// <param name="value0">The first value of the integer.</param>
    /// <param name="value1">The second value of the integer.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<int> Unfinished(int value0, int value1, Duration duration, Motion motion) 
      => Animated<int>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated float.
    /// </summary>
    /// <param name="value0">The first value of the float.</param>
    /// <param name="value1">The second value of the float.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<float> Unfinished(float value0, float value1, Duration duration, Motion motion) 
      => Animated<float>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated double.
    /// </summary>
    /// <param name="value0">The first value of the double.</param>
    /// <param name="value1">The second value of the double.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<double> Unfinished(double value0, double value1, Duration duration, Motion motion) 
      => Animated<double>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));

    /// <summary>
    /// Creates an unfinished (not ready to commence) animated color.
    /// </summary>
    /// <param name="value0">The first value of the color.</param>
    /// <param name="value1">The second value of the color.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Color> Unfinished(Color value0, Color value1, Duration duration, Motion motion) 
      => Animated<Color>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));

    /// <summary>
    /// Creates an unfinished (not ready to commence) animated point.
    /// </summary>
    /// <param name="value0">The first value of the point.</param>
    /// <param name="value1">The second value of the point.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Point> Unfinished(Point value0, Point value1, Duration duration, Motion motion) 
      => Animated<Point>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated point.
    /// </summary>
    /// <param name="value0">The first value of the point.</param>
    /// <param name="value1">The second value of the point.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<PointF> Unfinished(PointF value0, PointF value1, Duration duration, Motion motion) 
      => Animated<PointF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated size.
    /// </summary>
    /// <param name="value0">The first value of the size.</param>
    /// <param name="value1">The second value of the size.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Size> Unfinished(Size value0, Size value1, Duration duration, Motion motion) 
      => Animated<Size>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated size.
    /// </summary>
    /// <param name="value0">The first value of the size.</param>
    /// <param name="value1">The second value of the size.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<SizeF> Unfinished(SizeF value0, SizeF value1, Duration duration, Motion motion) 
      => Animated<SizeF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value0">The first value of the rectangle.</param>
    /// <param name="value1">The second value of the rectangle.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<Rectangle> Unfinished(Rectangle value0, Rectangle value1, Duration duration, Motion motion) 
      => Animated<Rectangle>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
    /// <summary>
    /// Creates an unfinished (not ready to commence) animated rectangle.
    /// </summary>
    /// <param name="value0">The first value of the rectangle.</param>
    /// <param name="value1">The second value of the rectangle.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="motion">The movement profile of the motion.</param>
    /// <returns>An animated wrapper around the value.</returns>
    public static Animated<RectangleF> Unfinished(RectangleF value0, RectangleF value1, Duration duration, Motion motion) 
      => Animated<RectangleF>.CreateUnfinished(value0, value1, DurationToTimeSpan(duration), motion, (value0_, value1_, factor) => Interpolators.Interpolate(value0_, value1_, factor));
  }
}
