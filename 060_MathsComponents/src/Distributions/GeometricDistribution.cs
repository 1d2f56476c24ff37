using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete geometric distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-6891-406E-BE9E-39CC337A14A1")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class GeometricDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Shares panel value 20 with the other discrete distributions.
    /// </summary>
    public GeometricDistribution() : base(new Nomen("Geometric Distribution", "Generate a discrete geometric distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    public GeometricDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The input's own bounds start at 0, but Process raises the lower limit further.
      inputs.AddNumber("Probability", "p", "Probability of single trial.", new UiNumber(3, 0.5m, 0, 1));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Geometric distribution", "Dg", "Discrete geometric distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double probability);

      // The lower bound is 1e-6 rather than 0, so p can never be zero when CreateGeometric is
      // called. The upper bound of 1 is allowed.
      access.RectifyDomain(ref probability, (1e-6, 1), "p");

      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateGeometric(probability));
    }

    /// <summary>
    /// The preview shows the generic geometric shape, not one for the current p.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Geometric).Draw;
  }
}
