/*
 * Converts between DateTime, TimeSpan and a double that counts days from the fixed Pivot. It also
 * measures how far a time has progressed through its current second, minute or hour, and formats a
 * span as a coarse English age phrase.
 */
using System;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Extension methods for the <see cref="DateTime"/> class, including conversion to and from double-precision floating-point number and pertinent factorisation
  /// </summary>
  public static class DateTimeExtensionMethods
  {
    /// <summary>
    /// Reference point for the numeric form of dates. ToNumber and ToDateTime measure days from
    /// here in opposite directions.
    /// </summary>
    private static readonly DateTime Pivot =
      new DateTime(2020, 1, 1);

    /// <summary>
    /// Timespan from the start of this seconds measurement
    /// </summary>
    public static TimeSpan SecondSpan(this DateTime time)
    {
      // Truncates to the whole second, so the difference is only the sub-second part.
      var pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
      return time - pivot;
    }

    public static double SecondFactor(this DateTime time)
    {
      // Fraction of the current second that has elapsed, in [0, 1). For example, a time 250 ms
      // into a second gives 0.25.
      return time.SecondSpan().Ticks / (double)TimeSpan.TicksPerSecond;
    }

    public static TimeSpan MinuteSpan(this DateTime time)
    {
      var pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
      return time - pivot;
    }

    public static double MinuteFactor(this DateTime time)
    {
      // Fraction of the current minute. For example, 45 seconds past the minute gives 0.75.
      return time.MinuteSpan().Ticks / (double)TimeSpan.TicksPerMinute;
    }

    public static TimeSpan HourSpan(this DateTime time)
    {
      var pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
      return time - pivot;
    }

    public static double HourFactor(this DateTime time)
    {
      // Fraction of the current hour. For example, 30 minutes past the hour gives 0.5.
      return time.HourSpan().Ticks / (double)TimeSpan.TicksPerHour;
    }

    /// <summary>
    /// Convert the <see cref="TimeSpan"/> to a <see cref="double"/>-precision number.
    /// </summary>
    public static double ToNumber(this TimeSpan time)
    {
      return time.TotalDays;
    }

    /// <inheritdoc cref="ToNumber(TimeSpan)" />
    public static double ToNumber(this DateTime date)
    {
      return (date - Pivot).ToNumber();
    }

    public static TimeSpan ToTimeSpan(this double number)
    {
      // FromDays throws for magnitudes beyond the TimeSpan range, and the catch clamps these to
      // MaxValue or MinValue. NaN is not greater than zero, so it clamps to MinValue.
      try { return TimeSpan.FromDays(number); }
      catch { return number > 0 ? TimeSpan.MaxValue : TimeSpan.MinValue; }
    }

    public static DateTime ToDateTime(this double number)
    {
      // Either FromDays or the addition can throw when the result falls outside the DateTime
      // range. The catch clamps to MaxValue or MinValue by sign.
      try { return Pivot + TimeSpan.FromDays(number); }
      catch { return number > 0 ? DateTime.MaxValue : DateTime.MinValue; }
    }

    /// <summary>
    /// Picks the first enabled unit, from largest to smallest, whose count is above zero, and
    /// returns only that unit. Hours, minutes and seconds are always checked, whatever the flags
    /// say. Small counts are spelled out with ToEnglishNumeral. A zero or negative span ends at
    /// "Zero seconds".
    /// </summary>
    public static string ToAgeString(this TimeSpan age, bool years = true, bool months = true, bool weeks = true, bool days = true)
    {
      var now = DateTime.UtcNow;
      // The years and months checks compare calendar fields of now and then. The weeks, days,
      // hours, minutes and seconds checks truncate the span totals instead.
      var then = now - age;

      if (years)
      {
        int yearAge = now.Year - then.Year;
        if (yearAge > 0)
        {
          if (yearAge == 1) return "One year";
          if (yearAge <= 12) return yearAge.ToEnglishNumeral(" ") + " years";
          return yearAge + " years";
        }
      }

      if (months)
      {
        int monthAge = now.Year * 12 + now.Month - (then.Year * 12 + then.Month); // rolling month calculation
        if (monthAge > 0)
        {
          if (monthAge == 1) return "One month";
          if (monthAge <= 12) return monthAge.ToEnglishNumeral(" ") + " months";
          return monthAge + " months";
        }
      }

      if (weeks)
      {
        // Integer division on whole days. For example, 20 days gives 2, which is spelled "two
        // weeks".
        int weekAge = (int)age.TotalDays / 7;
        if (weekAge > 0)
        {
          if (weekAge == 1) return "One week";
          if (weekAge <= 4) return weekAge.ToEnglishNumeral(" ") + " weeks";
          return weekAge + " weeks";
        }
      }

      if (days)
      {
        int dayAge = (int)age.TotalDays;
        if (dayAge > 0)
        {
          if (dayAge == 1) return "One day";
          if (dayAge <= 12) return dayAge.ToEnglishNumeral(" ") + " days";
          return dayAge + " days";
        }
      }

      var hourAge = (int)age.TotalHours;
      if (hourAge > 0)
      {
        if (hourAge == 1) return "One hour";
        if (hourAge <= 12) return hourAge.ToEnglishNumeral(" ") + " hours";
        return hourAge + " hours";
      }

      var minuteAge = (int)age.TotalMinutes;
      if (minuteAge > 0)
      {
        if (minuteAge == 1) return "One minute";
        if (minuteAge <= 10) return minuteAge.ToEnglishNumeral(" ") + " minutes";
        return minuteAge + " minutes";
      }

      var second = (int)age.TotalSeconds;
      if (second > 0)
      {
        if (second == 1) return "One second";
        if (second <= 10) return second.ToEnglishNumeral(" ") + " seconds";
        return second + " seconds";
      }

      return "Zero seconds";
    }
  }
}
