/*
 * Builds an interval centred on a middle value that reaches one radius to each side.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-a7b4-4d25-bf85-055914bf1fe6")]
  [Author("ObleDor")]
  public sealed class IntervalFromMiddle : Component
  {
    public IntervalFromMiddle() : base(new Nomen("Interval From Middle",
      "Create an interval out of a middle value and a radius.",
      "Vector", "Interval", 0))
    { }

    public IntervalFromMiddle(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Interval Middle", "Md", "Interval middle value.")
        .Set(1);
      inputs.AddNumber("Interval Radius", "Δx", "Radius, or half-length of interval.")
        .Set(0.1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Interval", "In", "Numeric interval both sides around the middle value.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out double middle);
      _ = access.GetItem(1, out double radius);
      // The defaults give [0.9, 1.1]. A negative radius swaps the ends, so middle 1 with radius
      // -0.1 gives the decreasing interval [1.1, 0.9]. A zero radius gives a single-point
      // interval.
      access.SetItem(0, new Interval(middle - radius, middle + radius));
    }
  }
}
