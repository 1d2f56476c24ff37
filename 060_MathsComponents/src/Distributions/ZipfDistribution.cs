using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete Zipf distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-FEE2-4D3A-AAA4-86457B0FFF8B")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class ZipfDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Shares panel value 20 with the other discrete distributions.
    /// </summary>
    public ZipfDistribution() : base(new Nomen("Zipf Distribution", "Generate a discrete Zipf distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    public ZipfDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Population is read first, at index 0, and Shape second, at index 1.
      inputs.AddInteger("Population", "Pp", "Population size.", new UiInteger(100, 1, 10000));
      inputs.AddNumber("Shape", "Sh", "Shape parameter.", new UiNumber(2, 0.5m, 0, 10));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Zipf distribution", "Dz", "Discrete Zipf distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int population);
      access.GetItem(1, out double shape);

      // The warning names "p" and "s" are short labels for population and shape.
      access.RectifyPositive(ref population, "p");
      // Shape must be strictly positive, even though the input's own bounds start at 0.
      access.RectifyPositive(ref shape, "s");

      // CreateZipf takes shape first and population second, which is the reverse of the order the
      // inputs are read in.
      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateZipf(shape, population));
    }

    /// <summary>
    /// The preview shows the generic Zipf shape only.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Zipf).Draw;
  }
}
