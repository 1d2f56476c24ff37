/*
 * Builds a moment by stripping any time from the date input and adding the time span to the
 * result. A date that already carries a time of day only raises a warning and that time is
 * dropped.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace DisplayComponents.Time
{
  [IoId("00000000-c648-4a8d-8aef-8671c811c0c0")]
  [Author("ObleDor")]
  public sealed class CombineDateAndTime : Component
  {
    public CombineDateAndTime()
    : base(new Nomen("Combine Date And Time", "Create a moment in time by combining a pure date and a pure time.", "Display", "Time", 2, Rank.Normal))
    {
    }
    public CombineDateAndTime(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The defaults are fixed from the clock when the inputs are created, not when the solution
      // runs.
      var now = DateTime.Now;
      inputs.AddDateTime("Date", "D", "Pure date.").Set(new DateTime(now.Year, now.Month, now.Day));
      inputs.AddTimeSpan("Time", "T", "Pure time.").Set(new TimeSpan(now.Hour, now.Minute, now.Second));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDateTime("Combined Date", "Co", "Pure date offset by the pure time.");
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out DateTime date);
      access.GetItem(1, out TimeSpan time);

      // Rebuilding from year, month and day drops the time, so any difference from the input means
      // a time part was present.
      DateTime pure = new DateTime(date.Year, date.Month, date.Day);
      if (pure != date)
        access.AddWarning("Invalid input.", $"The date input is not pure, it contains a time-of-day component which will be ignored.");

      // The span is not limited to one day, so 5 March plus 26 hours gives 6 March at 02:00, and a
      // negative span moves the result earlier.
      var result = pure + time;
      access.SetItem(0, result);
    }
  }
}
