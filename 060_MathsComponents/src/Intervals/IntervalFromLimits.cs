/*
 * Turns two numbers into an interval, output both in the given order and with the limits sorted so
 * the interval ascends.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-AD95-446E-92CD-7183A6A5F2A0")]
  [Author("ObleDor")]
  public sealed class IntervalFromLimits : Component
  {
    public IntervalFromLimits() : base(new Nomen("Interval From Limits",
      "Create an interval from limit values.",
      "Vector", "Interval", 0, Rank.Obscure))
    { }

    public IntervalFromLimits(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Interval Start", "T0", "Interval start value.")
        .Set(0);
      inputs.AddNumber("Interval End", "T1", "Interval end value.")
        .Set(1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Interval", "In", "Numeric interval from first to second limit.");
      outputs.AddInterval("Ascending Interval", "As", "Numeric interval from lower to upper limit.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out double start);
      _ = access.GetItem(1, out double end);
      // Start 5 and end 2 give [5, 2] here, a decreasing interval with a negative Length, and [2,
      // 5] on the next line. Equal limits give the same zero-length interval on both outputs.
      access.SetItem(0, new Interval(start, end));
      access.SetItem(1, new Interval(Math.Min(start, end), Math.Max(start, end)));
    }
  }
}
