/*
 * Builds a time span from integer hours, minutes and seconds by summing their tick counts.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-2C97-47AF-8FBC-4E87070F1631")]
  [Author("ObleDor")]
  public sealed class TimeFromHMS : Component {

    public TimeFromHMS() : base(new Nomen("Time From H/M/S", "Construct a time of day out of an hour, minute and second.", "Display", "Time", slot: 1, rank: Rank.Normal)) { }
    public TimeFromHMS(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddInteger("Hour", "H", "Hour. This should be between zero and 24, but larger ranges are supported.", new UiInteger(12, 0, 24));
      _ = inputs.AddInteger("Minute", "M", "Minute of the hour. This should be between zero and 59, but larger ranges are supported.", new UiInteger(0, 0, 59));
      _ = inputs.AddInteger("Second", "S", "Second of the minute. This should be between zero and 59, but larger ranges are supported.", new UiInteger(0, 0, 59));
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed time of day.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out int h);
      _ = access.GetItem(1, out int m);
      _ = access.GetItem(2, out int s);

      // Values beyond the slider ranges carry over, so 25 hours gives 1 day 1 hour. Example: 12 h
      // 30 min is 432,000,000,000 + 18,000,000,000 = 450,000,000,000 ticks. Multiplying int by
      // long yields long.
      long ticks = TimeSpan.TicksPerHour * h + TimeSpan.TicksPerMinute * m + TimeSpan.TicksPerSecond * s;
      access.SetItem(0, new TimeSpan(ticks));
    }
  }
}
