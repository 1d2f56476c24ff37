/*
 * Samples two scalar fields at one point and builds an interval from the two values. The interval
 * is output once in the sampled order and once sorted ascending.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-d252-4c63-8594-3a3a6eaf0e14")]
  [Author("ObleDor")]
  public sealed class IntervalFromFields : Component
  {
    public IntervalFromFields() : base(new Nomen("Interval From Fields",
      "Create an interval out of scalar fields.",
      "Vector", "Interval", 1))
    { }

    public IntervalFromFields(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Location", "Lc", "Location for field sampling.")
        .Set(Point3d.Origin);
      inputs.AddField("Interval Start", "T0", "Interval start number.",
        new UiNumber(2, 0, -10, 10));
      // Only the end input is given a default field.
      inputs.AddField("Interval End", "T1", "Interval end number.",
        new UiNumber(2, 1, -10, 10)).Set(new SimplexVectorField());
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Interval", "In", "Numeric interval from start to end numbers.");
      outputs.AddInterval("Ascending Interval", "As", "Numeric interval from the lower to the higher of the two numbers.");
    }

    protected override void Process(IDataAccess access)
    {
      // The location is the single sample point shared by both fields.
      _ = access.GetItem(0, out Point3d location);
      _ = access.GetItem(1, out Field start);
      _ = access.GetItem(2, out Field end);
      var from = start.ScalarAt(location);
      var to = end.ScalarAt(location);
      // The first output keeps the sampled order and may run backwards. A start of 0.8 and an end
      // of 0.3 give [0.8, 0.3] here and [0.3, 0.8] on the ascending output.
      access.SetItem(0, new Interval(from, to));
      access.SetItem(1, new Interval(Math.Min(from, to), Math.Max(from, to)));
    }
  }
}
