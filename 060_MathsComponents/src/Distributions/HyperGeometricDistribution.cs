using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete hyper-geometric distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-5506-4A25-8969-E06CD64D2B12")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class HyperGeometricDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Shares panel value 20 with the other discrete distributions.
    /// </summary>
    public HyperGeometricDistribution() : base(new Nomen("Hyper-Geometric Distribution", "Generate a discrete hyper-geometric distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    public HyperGeometricDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The three integer inputs are read by index in Process, so their order of population,
      // successes and draws must be kept.
      inputs.AddInteger("Population", "Pp", "Population size.", new UiInteger(100, 1, 10000));
      inputs.AddInteger("Success", "Sc", "Number of successes.", new UiInteger(30, 0, 1000));
      inputs.AddInteger("Draws", "Dr", "Number of draws.", new UiInteger(50, 1, 1000));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Hyper-Geometric distribution", "Dh", "Discrete Hyper-geometric distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int population);
      access.GetItem(1, out int success);
      access.GetItem(2, out int draws);

      // Population must be at least 1, while successes and draws may be zero.
      access.RectifyPositive(ref population, "population");
      // Success and draws are only checked for sign. They are not checked against the population
      // size here.
      access.RectifyNonNegative(ref success, "success");
      access.RectifyNonNegative(ref draws, "draws");

      // The arguments are passed in input order: population, then successes, then draws.
      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateHyperGeometric(population, success, draws));
    }

    /// <summary>
    /// The tooltip is the generic hyper-geometric preview and does not reflect these inputs.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.HyperGeometric).Draw;
  }
}
