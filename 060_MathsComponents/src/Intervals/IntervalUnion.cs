/*
 * Combines two intervals into the smallest ascending interval that covers both.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-FB87-4A71-9B41-C8EF6BB80454")]
  [Author("ObleDor")]
  public sealed class IntervalUnion : Component
  {
    public IntervalUnion() : base(new Nomen("Interval Union",
      "Create a union of several intervals.",
      "Vector", "Interval", 9))
    { }

    public IntervalUnion(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Neither input is given a default value.
      inputs.AddInterval("First Interval", "I1", "First interval for union.");
      inputs.AddInterval("Second Interval", "I2", "Second interval for union.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Union Interval", "Un", "Smallest interval containing all input intervals.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out Interval a);
      _ = access.GetItem(1, out Interval b);
      // Any gap between the inputs is filled, so [0,1] and [3,4] become [0, 4]. A reversed input
      // such as [4,3] contributes 3 and 4 alike through Min and Max.
      var from = Math.Min(a.Min, b.Min);
      var to = Math.Max(a.Max, b.Max);
      access.SetItem(0, new Interval(from, to));
    }
  }
}
