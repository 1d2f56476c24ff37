/*
 * Turns decimal hours, minutes and seconds into a time span, where a day has 10 hours, an hour 100
 * minutes and a minute 100 seconds. Each input is multiplied by a fixed tick count and the three
 * results are summed.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-F5D0-49D0-85B5-5FC944BB6837")]
  [Author("ObleDor")]
  public sealed class DecimalTime : Component {
    /// <summary>
    /// This is 86,400,000,000 ticks, or 2.4 ordinary hours; the next two constants work out to 86.4
    /// s and 0.864 s.
    /// </summary>
    private const long TicksPerDecimalHour = TimeSpan.TicksPerDay / 10;
    private const long TicksPerDecimalMinute = TicksPerDecimalHour / 100;
    private const long TicksPerDecimalSecond = TicksPerDecimalMinute / 100;

    public DecimalTime() : base(new Nomen("Decimal Time", "Construct a time out of decimal hours, minutes and seconds.", "Display", "Time", slot: 1, rank: Rank.Important)) { }
    public DecimalTime(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddInteger("Hour", "H", "Decimal hour. A decimal day contains 10 hours, as opposed to 24.", new UiInteger(5, 0, 10));
      _ = inputs.AddInteger("Minute", "M", "Decimal minute. A decimal hour contains 100 minutes, as opposed to 60.", new UiInteger(0, 0, 100));
      _ = inputs.AddInteger("Second", "S", "Decimal second. A decimal minute contains 100 seconds, as opposed to 60.", new UiInteger(0, 0, 100));
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed time of day.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out int h);
      _ = access.GetItem(1, out int m);
      _ = access.GetItem(2, out int s);

      // Example: 5 decimal hours give 432,000,000,000 ticks, which is 12:00. The int inputs are
      // widened to long by the multiplication.
      long ticks = h * TicksPerDecimalHour + m * TicksPerDecimalMinute + s * TicksPerDecimalSecond;
      access.SetItem(0, new TimeSpan(ticks));
    }
  }
}
