/*
 * Maps an interval from a source range onto a target range. Its ends are expressed as normalized
 * parameters of the source, and those parameters are then evaluated in the target.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-7760-4a40-a169-eccd6accb466")]
  [Author("ObleDor")]
  public sealed class RemapInterval : Component
  {
    public RemapInterval() : base(new Nomen("Remap Interval",
      "Remap an interval from a source interval unto a target interval.",
      "Vector", "Interval", 5))
    { }

    public RemapInterval(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInterval("Interval", "In", "Interval to map.")
        .Set(new Interval(0.25, 0.75));
      inputs.AddInterval("Source", "Si", "Source interval to map from.")
        .Set(new Interval(0, 1));
      inputs.AddInterval("Target", "Ti", "Target interval to map unto.")
        .Set(new Interval(-10, 10));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Interval", "In", "Remapped interval.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out Interval interval);
      _ = access.GetItem(1, out Interval sourceInterval);
      _ = access.GetItem(2, out Interval targetInterval);
      // Lengths are compared exactly, so only a length of precisely zero takes this path. A
      // zero-length target sends everything to one point, so the target is returned with a
      // warning. The target is checked first, so when both lengths are zero only this warning
      // appears.
      if (targetInterval.Length.Equals(0))
      {
        access.AddWarning("Zero-length interval.", $"The '{access.NameIn(2)}' input contains a zero length interval which only ever allows for a single mapping.");
        access.SetItem(0, targetInterval);
        return;
      }
      if (sourceInterval.Length.Equals(0))
      {
        // A zero-length source has no normalized parameters, so this is an error, yet the target
        // is still written out.
        access.AddError("Zero-length interval.", $"The '{access.NameIn(1)}' input contains a zero length interval, which cannot be mapped from.");
        access.SetItem(0, targetInterval);
        return;
      }

      // With the defaults, [0.25, 0.75] in [0,1] normalizes to [0.25, 0.75]. Evaluating those in
      // [-10,10] gives -10 + 0.25·20 = -5 and -10 + 0.75·20 = 5, so the result is [-5, 5].
      interval = sourceInterval.NormalizedIntervalAt(interval);
      interval = targetInterval.ParameterIntervalAt(interval);
      access.SetItem(0, interval);
    }
  }
}
