/*
 * Splits a date into its year, month, day of month and the time elapsed since midnight, each on
 * its own output.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-339C-4853-8359-EB76C0F5F551")]
  [Author("ObleDor")]
  public sealed class DissectDate : Component {

    public DissectDate() : base(new Nomen("Dissect Date", "Extract the year, month, day and time from a date.", "Display", "Time", slot: 3, rank: Rank.Normal)) { }
    public DissectDate(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddDateTime("Date", "Dt", "Date to dissect.").Set(DateTime.Now);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddInteger("Year", "Y", "Gregorian calendar year.");
      _ = outputs.AddInteger("Month", "M", "Month of year (from 1 to 12).");
      _ = outputs.AddInteger("Day", "D", "Day of month (from 1 to 31).");
      _ = outputs.AddTimeSpan("Time", "T", "Time of day.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out DateTime dt);

      access.SetItem(0, dt.Year);
      access.SetItem(1, dt.Month);
      access.SetItem(2, dt.Day);
      // TimeOfDay keeps the fraction of the day, while the three integer outputs before it drop
      // everything below a whole day.
      access.SetItem(3, dt.TimeOfDay);
    }
  }
}
