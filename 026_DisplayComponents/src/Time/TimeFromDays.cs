/*
 * Converts a fractional number of days into a time span; for example, the default of 0.5 gives 12
 * hours.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-F89F-4799-864E-E5EA3A6A03CA")]
  [Author("ObleDor")]
  public sealed class TimeFromDays : Component {

    public TimeFromDays() : base(new Nomen("Time From Days", "Construct a time out of partial and whole days.", "Display", "Time", slot: 1, rank: Rank.Normal)) { }
    public TimeFromDays(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddNumber("Days", "D", "Number of days.").Set(0.5);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed time.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out double h);
      // Values above 1 give spans longer than a day, and negative values give negative spans.
      access.SetItem(0, TimeSpan.FromDays(h));
    }
  }
}
