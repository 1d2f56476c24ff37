/*
 * Converts a fractional number of seconds into a time span; for example, 90.5 gives 1 minute 30.5
 * seconds.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-6760-4D51-8A5B-F214A3E8172E")]
  [Author("ObleDor")]
  public sealed class TimeFromSeconds : Component {

    public TimeFromSeconds() : base(new Nomen("Time From Seconds", "Construct a time out of a number of partial and whole seconds.", "Display", "Time", slot: 1, rank: Rank.Important)) { }
    public TimeFromSeconds(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddNumber("Seconds", "S", "Number of seconds.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed time of day.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out double h);
      // Values of 60 or more carry into minutes, hours and days, and negative values give negative
      // spans.
      access.SetItem(0, TimeSpan.FromSeconds(h));
    }
  }
}
