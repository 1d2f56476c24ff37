/*
 * Builds a midnight date from a year, a week number and a weekday. It scans every day of that year
 * until one falls in the requested week on the requested weekday. Weeks are counted with the
 * Gregorian calendar, start on Monday, and week 1 is the week that contains 1 January. The same
 * rule sets the default inputs from today's date. If no day of the year matches, the component
 * reports an error and sets no output.
 */
using System;
using System.Globalization;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-9FF9-4121-BF63-2CBCD7E00BA9")]
  [Author("ObleDor")]
  public sealed class DateFromYWD : Component {

    public DateFromYWD() : base(new Nomen("Date From Y/W/D", "Construct a date out of a year, a week number and a day.", "Display", "Time", slot: 0, rank: Rank.Important)) { }
    public DateFromYWD(IReader reader) : base(reader) { }

    /// <summary>
    /// Defaults come from the current date, so a fresh component points at today's year, week and
    /// weekday.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) {
      DateTime dt = DateTime.Now;

      int w = new GregorianCalendar().GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
      Day d = Day.Monday;
      // Translates the .NET weekday into the component's Day enum, for use as the default of the
      // Day input.
      switch ( dt.DayOfWeek ) {
        case DayOfWeek.Monday:
          d = Day.Monday;
          break;
        case DayOfWeek.Tuesday:
          d = Day.Tuesday;
          break;
        case DayOfWeek.Wednesday:
          d = Day.Wednesday;
          break;
        case DayOfWeek.Thursday:
          d = Day.Thursday;
          break;
        case DayOfWeek.Friday:
          d = Day.Friday;
          break;
        case DayOfWeek.Saturday:
          d = Day.Saturday;
          break;
        case DayOfWeek.Sunday:
          d = Day.Sunday;
          break;
      }

      _ = inputs.AddInteger("Year", "Y", $"Gregorian year, must be between {DateTime.MinValue.Year} and {DateTime.MaxValue.Year}.").Set(dt.Year);
      _ = inputs.AddInteger("Week", "W", "Week number.", new UiInteger(w, 1, 53));
      _ = inputs.AddEnum("Day", "D", "Day of the week.", d);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddDateTime("Date", "D", "Constructed date, set to midnight.");
    }

    /// <summary>
    /// A Day value of 7 wraps to 0, so it matches DayOfWeek.Sunday; values 1 to 6 compare directly
    /// with Monday to Saturday.
    /// </summary>
    internal static bool Equals(Day day, DayOfWeek dayOfWeek) {
      int a = (int) day % 7;
      int b = ( int ) dayOfWeek;
      return a == b;
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out int year);
      _ = access.GetItem(1, out int week);
      _ = access.GetItem(2, out int day);

      access.VerifyDomain(year, (DateTime.MinValue.Year, DateTime.MaxValue.Year), nameof(year));
      access.VerifyDomain(week, (1, 53 + 1), nameof(week));
      access.VerifyDomain(day, (1, 7), nameof(day));

      // Sets how many days to scan, so the loop covers the whole year and stops at 31 December.
      int delta = DateTime.IsLeapYear(year) ? 366 : 365;

      DateTime dt0 = new DateTime(year, 1, 1);

      GregorianCalendar gregorian = new GregorianCalendar();
      // Example: if 1 January is a Wednesday, 1 to 5 January form week 1 and Monday 6 January
      // starts week 2. Asking for week 1 on a Monday then finds nothing and falls through to the
      // error.
      for ( int i = 0; i < delta; ++i ) {
        DateTime dt = dt0.AddDays(i);

        int w = gregorian.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        DayOfWeek d = dt.DayOfWeek;
        if ( w == week && Equals(( Day ) day, d) ) {
          access.SetItem(0, dt);
          return;
        }
      }

      access.AddError("Invalid inputs.", $"Combination of week number ({week}) and day ({( Day ) day}) is not valid for the given year ({year})");
    }
  }
}
