/*
 * Converts dates and time spans to and from plain day counts and describes an elapsed time in
 * English. Dates are counted in days from a fixed pivot, and the conversions back saturate at the
 * minimum or maximum value instead of throwing. The Span methods return the time passed since the
 * start of the current second, minute or hour, and the Factor methods give that time as a fraction
 * of the unit. ToAgeString reports the largest enabled unit whose count is above zero.
 */
using System;

namespace Grasshopper2.Extensions {
  public static class DateTimeExtensionMethods {
    /// <summary>
    /// Day zero for ToNumber and ToDateTime: a date 1.5 days after it gives 1.5.
    /// </summary>
    static readonly DateTime Pivot = new DateTime(2020, 01, 01);

    public static TimeSpan SecondSpan(this DateTime time) {
      DateTime pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
      return time - pivot;
    }
    public static double SecondFactor(this DateTime time) {
      // A second has 1e7 ticks, so 0.25 s past the second gives 0.25.
      return time.SecondSpan().Ticks / 1e7;
    }
    public static TimeSpan MinuteSpan(this DateTime time) {
      DateTime pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
      return time - pivot;
    }
    public static double MinuteFactor(this DateTime time) {
      // A minute has 6e8 ticks, so 30 s past the minute gives 0.5.
      return time.MinuteSpan().Ticks / 6e8;
    }
    public static TimeSpan HourSpan(this DateTime time) {
      DateTime pivot = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
      return time - pivot;
    }
    public static double HourFactor(this DateTime time) {
      // An hour has 3.6e10 ticks, so 15 minutes past the hour gives 0.25.
      return time.HourSpan().Ticks / 3.6e10;
    }

    public static double ToNumber(this TimeSpan time) {
      return time.TotalDays;
    }

    public static double ToNumber(this DateTime date) {
      return (date - Pivot).TotalDays;
    }

    public static TimeSpan ToTimeSpan(this double number) {
      // Out-of-range values make FromDays throw; those are clamped by sign, and NaN falls to
      // MinValue.
      try {
        return TimeSpan.FromDays(number);
      } catch {
        return number > 0 ? TimeSpan.MaxValue : TimeSpan.MinValue;
      }
    }

    public static DateTime ToDateTime(this double number) {
      try {
        // Overflow in the addition is caught in the same way as overflow in FromDays.
        return Pivot + TimeSpan.FromDays(number);
      } catch {
        return number > 0 ? DateTime.MaxValue : DateTime.MinValue;
      }
    }

    public static string ToAgeString(this TimeSpan age, bool years = true, bool months = true, bool weeks = true,
      bool days = true) {
      var now = DateTime.UtcNow;
      var then = now - age;
      if (years) {
        // Counts calendar years, not full years, so a two-day age that spans a new year reads "One
        // year"; months are counted the same way.
        int yearDelta = now.Year - then.Year;
        if (yearDelta > 0) {
          if (yearDelta == 1)
            return "One year";
          else if (yearDelta <= 12)
            return yearDelta.ToEnglishNumeral(" ") + " years";
          else
            return yearDelta.ToString() + " years";
        }
      }

      if (months) {
        int monthDelta = (now.Year * 12 + now.Month) - (then.Year * 12 + then.Month);
        if (monthDelta > 0) {
          if (monthDelta == 1)
            return "One month";
          else if (monthDelta <= 12)
            return monthDelta.ToEnglishNumeral(" ") + " months";
          else
            return monthDelta.ToString() + " months";
        }
      }

      if (weeks) {
        // Truncates whole days, so 13 days gives "One week".
        int weekDelta = (int)age.TotalDays / 7;
        if (weekDelta > 0) {
          if (weekDelta == 1)
            return "One week";
          else if (weekDelta <= 4)
            return weekDelta.ToEnglishNumeral(" ") + " weeks";
          else
            return weekDelta.ToString() + " weeks";
        }
      }

      if (days) {
        int dayDelta = (int)age.TotalDays;
        if (dayDelta > 0) {
          if (dayDelta == 1)
            return "One day";
          else if (dayDelta <= 12)
            return dayDelta.ToEnglishNumeral(" ") + " days";
          else
            return dayDelta.ToString() + " days";
        }
      }

      // Years, months and days use words up to 12, weeks up to 4, and minutes and seconds up to
      // 10; larger counts use digits.
      int hourDelta = (int)age.TotalHours;
      if (hourDelta > 0) {
        if (hourDelta == 1)
          return "One hour";
        else if (hourDelta <= 12)
          return hourDelta.ToEnglishNumeral(" ") + " hours";
        else
          return hourDelta.ToString() + " hours";
      }

      int minuteDelta = (int)age.TotalMinutes;
      if (minuteDelta > 0) {
        if (minuteDelta == 1)
          return "One minute";
        else if (minuteDelta <= 10)
          return minuteDelta.ToEnglishNumeral(" ") + " minutes";
        else
          return minuteDelta.ToString() + " minutes";
      }

      int secondDelta = (int)age.TotalSeconds;
      if (secondDelta > 0) {
        if (secondDelta == 1)
          return "One second";
        else if (secondDelta <= 10)
          return secondDelta.ToEnglishNumeral(" ") + " seconds";
        else
          return secondDelta.ToString() + " seconds";
      }

      // Ages under one second and negative ages both end here.
      return "Zero seconds";
    }
  }
}
