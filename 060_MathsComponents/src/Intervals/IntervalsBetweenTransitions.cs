/*
 * Turns a list of transition numbers into the intervals between each consecutive pair, keeping
 * list order.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-0450-4CE3-BF86-85C053C2E2FE")]
  [Author("ObleDor")]
  public sealed class IntervalsBetweenTransitions : Component
  {
    public IntervalsBetweenTransitions() : base(new Nomen("Intervals Between Transitions",
      "Create a sequence of intervals between transitional numbers.",
      "Vector", "Interval", 3))
    { }

    public IntervalsBetweenTransitions(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Numbers", "Nm", "Numbers at interval transitions.", Access.Twig)
        .Set(0, 1, 2, 5);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Intervals", "In", "Interval sequence.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetTwig(0, out Twig<double> numbers);
      // n numbers give n - 1 intervals, so the defaults 0, 1, 2, 5 give [0,1], [1,2] and [2,5]. An
      // empty list or a single number yields no intervals.
      var count = numbers.LeafCount > 0 ? numbers.LeafCount - 1 : 0;
      var intervals = new Interval[count];
      var nulls = new bool[count];
      for (var i = 0; i < numbers.LeafCount - 1; i++)
      {
        // A null at either end makes that interval Unset and marks its slot null in the output
        // twig. Output positions still line up with the input pairs.
        nulls[i] = numbers.NullAt(i) || numbers.NullAt(i + 1);
        if (nulls[i]) intervals[i] = Interval.Unset;
        else intervals[i] = new Interval(numbers[i].Item, numbers[i + 1].Item);
      }
      // No metadata is attached to the output leaves.
      access.SetTwig(0, Garden.TwigFromList(intervals, (MetaData[])null, nulls));
    }
  }
}
