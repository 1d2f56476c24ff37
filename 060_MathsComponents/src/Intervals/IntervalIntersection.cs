/*
 * Intersects two intervals with RhinoCommon and reports whether the result is empty.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Intervals
{
  [IoId("00000000-4915-44FF-B42F-345FC190D4AC")]
  [Author("ObleDor")]
  public sealed class IntervalIntersection : Component
  {
    public IntervalIntersection() : base(new Nomen("Interval Intersection",
      "Create the intersection of several intervals.",
      "Vector", "Interval", 9))
    { }

    public IntervalIntersection(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInterval("First Interval", "Ia", "First interval for intersection.")
        .Set(new Interval(-5, 5));
      inputs.AddInterval("Second Interval", "Ib", "Second interval for intersection.")
        .Set(new Interval(-1, 1));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Intersection Interval", "In", "Interval shared amongst the input intervals.");
      outputs.AddBoolean("Empty State", "Em", "Value indicating whether the intersection is empty.");
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out Interval a);
      _ = access.GetItem(1, out Interval b);
      // The defaults [-5,5] and [-1,1] share [-1, 1].
      var intersection = Interval.FromIntersection(a, b);
      // The interval is written even when the next output reports it empty.
      access.SetItem(0, intersection);
      // Emptiness is read from the returned interval's validity, not from comparing the inputs.
      // The flag is therefore true exactly when FromIntersection returns an invalid interval.
      access.SetItem(1, !intersection.IsValid);
    }
  }
}
