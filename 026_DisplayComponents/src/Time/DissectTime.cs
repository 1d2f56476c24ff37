/*
 * Splits a time span into its whole days and its hour, minute and second components, each on its
 * own output.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-F870-4BA6-9FF8-FA00A06E9AE3")]
  [Author("ObleDor")]
  public sealed class DissectTime : Component {
    public DissectTime() : base(new Nomen("Dissect Time", "Extract the days, hours, minutes and seconds from a time.", "Display", "Time", slot: 3, rank: Rank.Normal)) { }
    public DissectTime(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddTimeSpan("Time", "Tm", "Time to dissect.").Set(DateTime.Now.TimeOfDay);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddInteger("Days", "D", "Whole number of days.");
      _ = outputs.AddInteger("Hour", "H", "Hour of the day (from 1 to 23).");
      _ = outputs.AddInteger("Minute", "M", "Minute of the hour (from 1 to 59).");
      _ = outputs.AddInteger("Second", "S", "Second of the minute (from 1 to 59).");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out TimeSpan ts);

      // These are TimeSpan components, not totals: 1 day 2:03:04 gives 1, 2, 3 and 4. Anything
      // below a second is dropped, and a negative span gives negative components.
      access.SetItem(0, ts.Days);
      access.SetItem(1, ts.Hours);
      access.SetItem(2, ts.Minutes);
      access.SetItem(3, ts.Seconds);
    }
  }
}
