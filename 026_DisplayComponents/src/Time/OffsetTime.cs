/*
 * Shifts a date or a time span by a number of hours, minutes and seconds, any of which may be
 * fractional or negative. The three amounts are summed into one tick count, and the result keeps
 * the type of the first input.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-A659-48D8-A08B-1AE083A912BA")]
  [Author("ObleDor")]
  public sealed class OffsetTime : Component {

    public OffsetTime() : base(new Nomen("Offset Time", "Offset a date or a time span by a given number of hours, minutes or seconds.", "Display", "Time", slot: 2)) { }
    public OffsetTime(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      DateTime now = DateTime.Now;
      _ = inputs.AddGeneric("Time", "T", "Date or time to offset.").Set(now);
      _ = inputs.AddNumber("Hours", "H", "Number of partial or whole hours.").Set(0);
      _ = inputs.AddNumber("Minutes", "M", "Number of partial or whole minutes.").Set(0);
      _ = inputs.AddNumber("Seconds", "S", "Number of partial or whole seconds.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddGeneric("Offset Time", "Of", "Modified date or time span.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out object dt);
      _ = access.GetItem(1, out double h);
      _ = access.GetItem(2, out double m);
      _ = access.GetItem(3, out double s);

      // Each unit is converted to ticks on its own and truncated toward zero; for example, 1.5
      // hours gives 54,000,000,000 ticks.
      long ticks = ( long ) (TimeSpan.TicksPerHour * h) + ( long ) (TimeSpan.TicksPerMinute * m) + ( long ) (TimeSpan.TicksPerSecond * s);

      // The first input is generic, so its type is tested here; anything other than a date or a
      // time span gives an error and no output.
      switch ( dt ) {
        case DateTime d:
          access.SetItem(0, d + new TimeSpan(ticks));
          break;
        case TimeSpan t:
          access.SetItem(0, t + new TimeSpan(ticks));
          break;
        default:
          access.AddError("Invalid input type.", "The first input must be either a date or a time.");
          break;
      }
    }
  }
}
