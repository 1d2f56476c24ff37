using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper2.Extensions;

/// <summary>
/// Provides commonly used extension methods for intervals.
/// </summary>
public static class IntervalExtensionMethods
{
  public static Interval[] Split(this Interval interval, double[] parameters)
  {
    // A null or empty parameter list, or a zero-length interval, returns the interval unsplit.
    if (parameters is null || parameters.Length == 0)
      return new[] { interval };

    if (interval.IsSingleton)
      return new[] { interval };

    // Boundaries are found in increasing order and reversed afterwards for a decreasing interval,
    // so the pieces keep the original direction.
    double[] boundaries = FindBoundaries(interval.Min, interval.Max, parameters);

    if (interval.IsDecreasing)
      Array.Reverse(boundaries);

    // N unique boundaries give N - 1 adjacent pieces that share their end points.
    var result = new Interval[boundaries.Length - 1];
    for (int i = 0; i < boundaries.Length - 1; i++)
      result[i] = new Interval(boundaries[i], boundaries[i + 1]);

    return result;
  }
  /// <summary>
  /// Returns the sorted, distinct split points that lie strictly inside (min, max), with min and
  /// max added at the ends.
  /// </summary>
  private static double[] FindBoundaries(double min,
    double max,
    double[] parameters)
  {
    var result = new double[parameters.Length + 2];
    result[0] = min;
    int mark = 1;

    for (int i = 0; i < parameters.Length; i++)
    {
      double a = parameters[i];
      // Parameters on or outside the bounds are dropped, so no zero-length or outside pieces are
      // produced.
      if (a > min && a < max)
        result[mark++] = a;
    }

    result[mark++] = max;
    Array.Resize(ref result, mark);
    // Sorting is needed because the parameters may come in any order.
    Array.Sort(result, 0, mark);

    mark = 0;
    // Removes duplicates from the sorted array in place; mark is the last distinct value kept.
    for (int i = 1; i < result.Length; i++)
    {
      double a = result[i];

      if (!a.Equals(result[mark]))
        mark++;

      result[mark] = result[i];
    }

    Array.Resize(ref result, mark + 1);

    if (result.Length == 2)
      return new double[] { min, max };

    return result;
  }

  /// <summary>
  /// Cuts intervals into intervals.
  /// </summary>
  /// <param name="interval">
  /// The interval to cut.
  /// </param>
  /// <param name="splitters">
  /// The intervals to use as cutters.
  /// </param>
  /// <returns>
  /// The segments that remain from <paramref name="interval" /> after the cuts.
  /// </returns>
  public static Interval[] Cut(this Interval interval, Interval[] splitters)
  {
    if (splitters is null || splitters.Length == 0)
      return new[] { interval };

    // Leaves only valid, non-singleton cutters that overlap the interval, each made increasing.
    splitters = ValidateIntervals(interval, splitters);

    if (splitters.Length == 0)
      return new[] { interval };

    // Cutting is done on an increasing copy; the result is flipped back at the end to match the
    // original direction.
    var clone = interval;
    clone.MakeIncreasing();

    var remainder = new List<Interval>(splitters.Length + 1)
    {
      clone
    };

    foreach (var cutter in splitters)
    {
      // Cutters entirely outside the remaining span are skipped. This relies on remainder staying
      // sorted from low to high.
      if (cutter.T1 <= remainder[0].T0)
        continue;

      if (cutter.T0 >= remainder.Last().T1)
        continue;

      var newRemainder = new List<Interval>(remainder.Count);
      for (int i = 0; i < remainder.Count; i++)
      {
        CutInterval(remainder[i], cutter, newRemainder);
      }

      remainder = newRemainder;

      // Once everything has been cut away, later cutters cannot change the result.
      if (remainder.Count == 0)
        return new Interval[] { };
    }

    var output = remainder.ToArray();
    if (interval.IsDecreasing)
      FlipIntervals(output);

    return output;
  }
  private static Interval[] ValidateIntervals(Interval interval,
    Interval[] intervals)
  {
    var result = new Interval[intervals.Length];
    double min = interval.Min;
    double max = interval.Max;

    int mark = 0;
    for (int i = 0; i < intervals.Length; i++)
    {
      var a = intervals[i];

      // Cutters that only touch an end point leave nothing to cut, and are dropped.
      if (!a.IsValid || a.IsSingleton || a.Max <= min || a.Min >= max)
        continue;

      a.MakeIncreasing();
      result[mark++] = a;
    }

    Array.Resize(ref result, mark);
    return result;
  }
  /// <summary>
  /// Appends to remainder what is left of an increasing interval after removing an increasing
  /// cutter. This can give zero, one or two pieces, in increasing order.
  /// </summary>
  private static void CutInterval(Interval interval,
    Interval cutter,
    List<Interval> remainder)
  {
    // Case AA:
    // Cutting interval is completely before the starting interval.
    if (cutter.T1 <= interval.T0)
    {
      remainder.Add(interval);
      return;
    }

    // Case CC:
    // Interval is entirely before the cutting interval.
    if (cutter.T0 >= interval.T1)
    {
      remainder.Add(interval);
      return;
    }

    // Case BB.
    // Interval is completely covered by cutter interval.
    if (cutter.T0 <= interval.T0 && cutter.T1 >= interval.T1)
    {
      return;
    }

    // Case ?B or ?A:
    if (cutter.T0 > interval.T0)
    {
      remainder.Add(new Interval(interval.T0, cutter.T0));

      // Case AB:
      if (cutter.T1 < interval.T1)
      {
        remainder.Add(new Interval(cutter.T1, interval.T1));
        return;
      }
    }

    // Case ?A:
    else if (cutter.T1 < interval.T1)
    {
      remainder.Add(new Interval(cutter.T1, interval.T1));
      return;
    }
  }
  /// <summary>
  /// Reversing both the order of the pieces and each piece restores the layout of a decreasing
  /// original.
  /// </summary>
  private static void FlipIntervals(Interval[] intervals)
  {
    Array.Reverse(intervals);

    for (int i = 0; i < intervals.Length; i++)
    {
      var current = intervals[i];
      current = new Interval(current.T1, current.T0);
      intervals[i] = current;
    }
  }

  /// <summary>
  /// Shrinks the interval by <paramref name="amount"/> from both ends. Handles decreasing intervals as well as 
  /// infinite intervals.
  /// </summary>
  /// <param name="interval">
  /// The interval to shrink.
  /// </param>
  /// <param name="amount">
  /// The distance to shrink both ends of the interval.
  /// </param>
  /// <returns>
  /// A new, shrunk interval with the same direction as the original.
  /// </returns>
  public static Interval Shrink(this Interval interval, double amount)
  {
    double a = interval.Min;
    double b = interval.Max;
    // Each end always moves inward by at least one representable double, even when amount is zero
    // or too small to register. An amount larger than half the length makes the ends cross.
    double aOut = Math.Max(a + amount, a.Next());
    double bOut = Math.Min(b - amount, b.Prev());

    // The result keeps the direction of the input interval.
    if (interval.IsDecreasing)
      return new Interval(bOut, aOut);

    return new Interval(aOut, bOut);
  }

  /// <summary>
  /// Scales this interval by the specified factor and an origin, i.e. multiplies the distance of each
  /// interval end-point to the origin with the <paramref name="factor"/>.
  /// </summary>
  /// <param name="interval">
  /// The interval to scale.
  /// </param>
  /// <param name="origin">
  /// The origin.
  /// </param>
  /// <param name="factor">
  /// The factor.
  /// </param>
  /// <returns>
  /// A new, scaled interval.
  /// </returns>
  public static Interval Scale(this Interval interval, double origin, double factor)
  {
    // Each end is scaled on its own, so a negative factor reverses the interval's direction.
    double a = origin + ((interval.T0 - origin) * factor);
    double b = origin + ((interval.T1 - origin) * factor);

    return new Interval(a, b);
  }

  #region Date- and Time conversions

  // Usually, this can support from January 1, 0001 to December 31, 9999.
  // January 1, 2000 was chosen as the zero start time because it can also support
  // positive and negative centuries both ways, meaning the proper range of support
  // will be greater such that 50 years ago or from now will both get factored in respectively, 
  // without exception (as of time of writing, Dec 24, 2017).

  private static readonly DateTime MinimumDateTime = new DateTime(1900, 01, 01);
  /// <summary>
  /// Dates are mapped to seconds relative to OriginDateTime, and limited to the range from
  /// MinimumDateTime to MaximumDateTime.
  /// </summary>
  private static readonly DateTime MaximumDateTime = new DateTime(3000, 01, 01);
  private static readonly DateTime OriginDateTime = new DateTime(2000, 01, 01);

  public static double DateTimeToSeconds(DateTime time, out string message)
  {
    // Out-of-range dates return an infinity plus a message, rather than throwing.
    if (time < MinimumDateTime)
    {
      message = "Only dates from " + MinimumDateTime.ToLongDateString() + " onwards are supported.";
      return double.NegativeInfinity;
    }

    if (time > MaximumDateTime)
    {
      message = "Only dates up to " + MaximumDateTime.ToLongDateString() + " are supported.";
      return double.PositiveInfinity;
    }

    message = null;
    var span = time - OriginDateTime;

    // Seconds are counted from 2000-01-01, so dates before that give negative values.
    return span.TotalSeconds;
  }

  public static DateTime SecondsToDateTime(double seconds, out string message)
  {
    // Infinities are the values DateTimeToSeconds returns for out-of-range dates, and they map
    // back to the matching boundary.
    if (double.IsNegativeInfinity(seconds))
    {
      message = "Lowest allowed date is implied: '" + MinimumDateTime.ToLongDateString() + "'";
      return MinimumDateTime;
    }

    if (double.IsPositiveInfinity(seconds))
    {
      message = "Highest allowed date is implied: '" + MaximumDateTime.ToLongDateString() + "'";
      return MaximumDateTime;
    }

    message = null;
    // TimeSpan.FromSeconds throws for NaN or for values beyond the TimeSpan range.
    var span = TimeSpan.FromSeconds(seconds);
    var time = OriginDateTime + span;

    if (time < MinimumDateTime)
    {
      message = "Second count exceeds the valid range.";
      time = MinimumDateTime;
    }

    // A result exactly at MaximumDateTime also sets the message, even though DateTimeToSeconds
    // accepts that date.
    if (time >= MaximumDateTime)
    {
      message = "Second count exceeds the valid range.";
      time = MaximumDateTime;
    }

    return time;
  }
  #endregion
}
