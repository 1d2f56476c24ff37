/*
 * Builds a midnight date from a year and a day number counted from the first of January. The year
 * is checked against the range DateTime supports, and the day is checked against 365 or 366
 * depending on whether the year is a leap year.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;
using System;

namespace DisplayComponents.Time
{
  [IoId("00000000-2e29-4a75-aeaa-d4a3ef08168b")]
  [Author("ObleDor")]
  public sealed class DateFromYD : Component
  {
    public DateFromYD()
    : base(new Nomen("Date From Y/D", "Construct a date out of a year and a day of the year.", "Display", "Time", 0, Rank.Normal | Rank.Normal))
    {
    }
    public DateFromYD(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Year", "Y", $"Gregorian year, must be between {DateTime.MinValue.Year} and {DateTime.MaxValue.Year}.").Set(DateTime.Now.Year);
      // The day input offers 1 to 366 for any year; the leap-year limit is only applied during
      // processing.
      inputs.AddInteger("Day", "D", "Day of the year.", new UiInteger(DateTime.Now.DayOfYear, 1, 366));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDateTime("Date", "D", $"Constructed date, set to midnight.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int year);
      access.GetItem(1, out int day);

      access.VerifyDomain(year, (DateTime.MinValue.Year, DateTime.MaxValue.Year), nameof(year));
      // The leap-year test picks the upper bound, so day 366 is accepted only for years such as
      // 2024.
      if (DateTime.IsLeapYear(year))
        access.VerifyDomain(day, (1, 366), nameof(day));
      else
        access.VerifyDomain(day, (1, 365), nameof(day));

      var date = new DateTime(year, 1, 1);
      // Offsetting from the first of January handles month lengths; for example, 2024 with day 60
      // gives 1 January plus 59 days, which is 29 February.
      access.SetItem(0, date.AddDays(day - 1));
    }
  }
}
