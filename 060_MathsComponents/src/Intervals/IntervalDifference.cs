/*
 * Subtracts a second interval from a first and reports what remains of the first on each side. A
 * side is output only when the second interval does not reach past that end of the first.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-f643-4b2d-ae2c-cfc187ef0386")]
  [Author("ObleDor")]
  public sealed class IntervalDifference : Component
  {
    public IntervalDifference() : base(new Nomen("Interval Difference",
      "Compute the boolean difference between two intervals.",
      "Vector", "Interval", 9))
    { }

    public IntervalDifference(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInterval("First Interval", "I1", "Interval to subtract from.")
        .Set(new Interval(0, 10));
      inputs.AddInterval("Second Interval", "I2", "Interval to subtract.")
        .Set(new Interval(2, 3));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Left Interval", "Dl", "Remainder of I1 on the left.");
      outputs.AddInterval("Right Interval", "Dr", "Remainder of I1 on the right.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out Interval first);
      _ = access.GetItem(1, out Interval second);
      // Min and Max ignore direction. [0,10] minus [2,3] leaves [0,2] on the left and [3,10] on
      // the right. If the second interval lies wholly left of the first, no left piece is set and
      // the right piece is the whole first interval.
      if (second.Min >= first.Min)
        access.SetItem(0, new Interval(first.Min, Math.Min(first.Max, second.Min)));
      if (second.Max <= first.Max)
        access.SetItem(1, new Interval(Math.Max(first.Min, second.Max), first.Max));
    }
  }
}
