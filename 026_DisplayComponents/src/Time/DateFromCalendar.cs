/*
 * Converts a year, month and day counted in one of several calendars into a single DateTime value
 * at midnight. The chosen calendar option is mapped to the matching System.Globalization calendar,
 * and the DateTime constructor that takes a calendar performs the conversion. No range checks are
 * made here, so values that the chosen calendar rejects make the constructor throw.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;
using System;
using System.Globalization;

namespace DisplayComponents.Time
{
  [IoId("00000000-9fed-4304-9c78-73a4bbd9467e")]
  [Author("ObleDor")]
  public sealed class DateFromCalendar : Component
  {
    public DateFromCalendar()
    : base(new Nomen("Date From Calendar", "Construct a date within a specific calendar.", "Display", "Time", 0, Rank.Normal))
    {
    }
    public DateFromCalendar(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Gregorian is the default option, and it is also what CalendarInstance falls back to.
      inputs.AddEnum<Calendar>("Calendar", "C", "Calendar in which the date is defined.", Calendar.Gregorian);
      inputs.AddInteger("Year", "Y", "Year in the chosen calendar.");
      inputs.AddInteger("Month", "M", "Month in the chosen calendar.", new UiInteger(1, 1, 12));
      inputs.AddInteger("Day", "D", "Day of the month in the chosen calendar.", new UiInteger(1, 1, 31));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDateTime("Date", "D", $"Date in the specified calendar, set to midnight.");
    }


    /// <summary>
    /// A new calendar object is made on every call. Any option not listed here is treated as
    /// Gregorian through the default label.
    /// </summary>
    private System.Globalization.Calendar CalendarInstance(Calendar calendar)
    {
      switch (calendar)
      {
        case Calendar.Gregorian:
        default:
          return new GregorianCalendar();
        case Calendar.Julian:
          return new JulianCalendar();
        case Calendar.Hebrew:
          return new HebrewCalendar();
        case Calendar.Persian:
          return new PersianCalendar();
        case Calendar.UmAlQura:
          return new UmAlQuraCalendar();
        case Calendar.ThaiBuddist:
          return new ThaiBuddhistCalendar();
        case Calendar.Hijri:
          return new HijriCalendar();
        case Calendar.ChineseLunisolar:
          return new ChineseLunisolarCalendar();
        case Calendar.Japanese:
          return new JapaneseCalendar();
        case Calendar.JapaneseLunisolar:
          return new JapaneseLunisolarCalendar();
        case Calendar.Korean:
          return new KoreanCalendar();
        case Calendar.KoreanLunisolar:
          return new KoreanLunisolarCalendar();
        case Calendar.Taiwan:
          return new TaiwanCalendar();
        case Calendar.TaiwanLunisolar:
          return new TaiwanLunisolarCalendar();
      }
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Calendar calendar);
      access.GetItem(1, out int year);
      access.GetItem(2, out int month);
      access.GetItem(3, out int day);

      // The parts are read in the chosen calendar's own terms; for JapaneseCalendar, for example,
      // the year counts within the current era.
      var date = new DateTime(year, month, day, CalendarInstance(calendar));
      access.SetItem(0, date);
    }
  }
}
