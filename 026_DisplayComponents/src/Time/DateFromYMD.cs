/*
 * Builds a midnight Gregorian date from a year, a month and a day of the month. Each part is
 * checked in turn, and the valid range for the day depends on both the year and the month that
 * were read before it.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;
using System;

namespace DisplayComponents.Time
{
  [IoId("00000000-bc75-46c5-9d6a-07de187359d4")]
  [Author("ObleDor")]
  public sealed class DateFromYMD : Component
  {
    public DateFromYMD()
    : base(new Nomen("Date From Y/M/D", "Construct a date out of a year, a month and a day.", "Display", "Time", 0, Rank.Normal | Rank.Normal))
    {
    }
    public DateFromYMD(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Year", "Y", $"Gregorian year, must be between {DateTime.MinValue.Year} and {DateTime.MaxValue.Year}.").Set(DateTime.Now.Year);
      // The enum default is cast from the current month number, so the Month values follow the 1
      // to 12 numbering that Process reads back as an integer.
      inputs.AddEnum<Month>("Month", "M", $"Gregorian month.", (Month)DateTime.Now.Month);
      inputs.AddInteger("Day", "D", $"Day of the month.", new UiInteger(DateTime.Now.Day, 1, 31));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDateTime("Date", "D", $"Constructed date, set to midnight.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int year);
      access.GetItem(1, out int month);
      access.GetItem(2, out int day);

      access.VerifyDomain(year, (DateTime.MinValue.Year, DateTime.MaxValue.Year), nameof(year));
      access.VerifyDomain(month, (1, 12), nameof(month));
      // The upper bound depends on the year and month, so 29 February passes for 2024 but fails
      // for 2023, where February has 28 days.
      access.VerifyDomain(day, (1, DateTime.DaysInMonth(year, month)), nameof(day));

      var date = new DateTime(year, month, day);
      access.SetItem(0, date);
    }
  }
}
