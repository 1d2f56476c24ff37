/*
 * Converts a fractional number of hours into a time span; for example, 1.5 gives 1:30:00.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-C715-4524-8D17-BA908E49505A")]
  [Author("ObleDor")]
  public sealed class TimeFromHours : Component {

    public TimeFromHours() : base(new Nomen("Time From Hours", "Construct a time of day out of a number of partial and whole hours.", "Display", "Time", slot: 1, rank: Rank.Important)) { }
    public TimeFromHours(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddNumber("Hours", "H", "Number of hours.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed time of day.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out double h);
      // Values of 24 or more spill into days, and negative values give negative spans.
      access.SetItem(0, TimeSpan.FromHours(h));
    }
  }
}
