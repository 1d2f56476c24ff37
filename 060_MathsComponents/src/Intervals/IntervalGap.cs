/*
 * Finds the interval that spans the empty space between two intervals, whichever side each lies
 * on, and flags when there is no such space.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-6223-4e86-aeb7-b229beb8e2a9")]
  [Author("ObleDor")]
  public sealed class IntervalGap : Component
  {
    public IntervalGap() : base(new Nomen("Interval From Gap",
      "Create an interval which fills the gap between two other intervals.",
      "Vector", "Interval", 9))
    { }

    public IntervalGap(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInterval("First Interval", "Ia", "Interval on one side of the gap.")
        .Set(new Interval(-2, -1));
      inputs.AddInterval("Second Interval", "Ib", "Interval on other side of the gap.")
        .Set(new Interval(1, 2));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Gap Interval", "Gi", "Interval to fill the gap between the input intervals.");
      outputs.AddBoolean("Overlap State", "Os", "Value indicating whether the gap is invalid due to overlapping input intervals.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out Interval a);
      _ = access.GetItem(1, out Interval b);
      // Min and Max make each input's direction irrelevant, and the two branches cover either
      // input order. The defaults [-2,-1] and [1,2] give the gap [-1, 1], which ascends.
      if (a.Max < b.Min)
      {
        access.SetItem(0, new Interval(a.Max, b.Min));
        access.SetItem(1, false);
      }
      else if (b.Max < a.Min)
      {
        access.SetItem(0, new Interval(b.Max, a.Min));
        access.SetItem(1, false);
      }
      else
      {
        // Because the comparisons are strict, touching intervals such as [0,1] and [1,2] land here
        // along with true overlaps. The result is an Unset gap with the overlap flag true.
        access.SetItem(0, Interval.Unset);
        access.SetItem(1, true);
      }
    }
  }
}
