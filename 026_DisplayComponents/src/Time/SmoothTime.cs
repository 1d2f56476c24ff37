/*
 * Builds a duration from fractional days, hours, minutes and seconds. Each amount is converted to
 * ticks at 10,000,000 per second, and the results are summed into one span. If any step throws, an
 * error is reported instead of an output.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DisplayComponents.Time {
  [IoId("00000000-4FB2-4915-AD70-4F7156A22D47")]
  [Author("ObleDor")]
  public sealed class SmoothTime : Component {

    public SmoothTime() : base(new Nomen("Smooth Time", "Create a time duration out of partial time units.", "Display", "Time", slot: 1, rank: Rank.Important)) { }
    public SmoothTime(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs) {
      _ = inputs.AddNumber("Days", "Pd", "Number of days.").Set(0);
      _ = inputs.AddNumber("Hours", "Ph", "Number of hours.").Set(2.25);
      _ = inputs.AddNumber("Minutes", "Pm", "Number of minutes.").Set(0);
      _ = inputs.AddNumber("Seconds", "Ps", "Number of seconds.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      _ = outputs.AddTimeSpan("Time", "T", "Constructed duration.");
    }

    protected override void Process(IDataAccess access) {
      _ = access.GetItem(0, out double days);
      _ = access.GetItem(1, out double hours);
      _ = access.GetItem(2, out double minutes);
      _ = access.GetItem(3, out double seconds);
      try {
        // Each product is computed as a double and truncated to whole ticks. With the default of
        // 2.25 hours, hoursTicks is 81,000,000,000, which is 2 h 15 min.
        long daysTicks = ( long ) (24 * 60 * 60 * 1e7 * days);
        long hoursTicks = ( long ) (60 * 60 * 1e7 * hours);
        long minutesTicks = ( long ) (60 * 1e7 * minutes);
        long secondsTicks = ( long ) (1e7 * seconds);
        long ticks = daysTicks + hoursTicks + minutesTicks + secondsTicks;

        access.SetItem(0, TimeSpan.FromTicks(ticks));
      } catch {
        access.AddError("Excessive Time", "The specified duration exceeds the valid range.");
      }
    }
  }
}
