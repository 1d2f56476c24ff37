/*
 * Reads two colours and a metric index, checks the index against the colour metric enumeration,
 * and outputs the single number that Grasshopper.Maths.Distance returns for that metric. The
 * colour inputs default to black and white, so an unconnected component measures the distance from
 * black to white.
 */
using Grasshopper.Components;
using Grasshopper.Parameters;
using GrasshopperIO;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-864F-4364-92AE-5AA7D11FC3F1")]
  public sealed class ColourDistance : Component
  {
    public ColourDistance()
    : base(new Grasshopper.UI.Nomen("Colour Distance", "Compute the distance between two colours.", "Display", "Analysis")) { }
    public ColourDistance(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddColour("First Colour", "Ca", "First colour for computing the distance.", Access.Item).Set(Eto.Drawing.Colors.Black);
      inputs.AddColour("Second Colour", "Cb", "Second colour for computing the distance.", Access.Item).Set(Eto.Drawing.Colors.White);
      inputs.AddInteger("Metric", "M", "Distance metric to be used.", Access.Item).SetEnum(Grasshopper.Maths.ColourMetric.DeltaE2000);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Distance", "D", "Distance between colours.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Grasshopper.Types.Colour.Colour a;
      access.GetItem(0, out a);

      Grasshopper.Types.Colour.Colour b;
      access.GetItem(1, out b);

      int metric;
      access.GetItem(2, out metric);
      // The fallback passed to RectifyEnum is sRGB, while the default set on the metric input is
      // DeltaE2000, so keep both in mind when changing either one.
      access.RectifyEnum(ref metric, Grasshopper.Maths.ColourMetric.sRGB, "metric", "distance metric");

      // The checked integer is cast back to ColourMetric so Distance receives an enumeration
      // value.
      double result = Grasshopper.Maths.Distance((Grasshopper.Maths.ColourMetric)metric, a, b);
      access.SetItem(0, result);
    }
  }
}
