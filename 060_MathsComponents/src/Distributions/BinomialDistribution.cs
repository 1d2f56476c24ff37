using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete binomial distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-4E76-4292-86B0-F11871C7AED3")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class BinomialDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Shares panel value 20 with the other discrete distributions.
    /// </summary>
    public BinomialDistribution() : base(new Nomen("Binomial Distribution", "Generate a discrete binomial distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    public BinomialDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The probability is a real number bounded by 0 and 1. Process reads it at index 0, before
      // Trials.
      inputs.AddNumber("Probability", "p", "Probability of single trial.", new UiNumber(3, 0.5m, 0, 1));
      // Trials is an integer input, read at index 1.
      inputs.AddInteger("Trials", "n", "Number of trials.", new UiInteger(25, 1, 100));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Binomial distribution", "Db", "Discrete binomial distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double probability);
      access.GetItem(1, out int trials);

      // Both ends of [0, 1] are allowed, so p of 0 or 1 produces a degenerate distribution.
      access.RectifyDomain(ref probability, (0, 1), "p");
      // Trials only need to be non-negative, so zero trials is accepted.
      access.RectifyNonNegative(ref trials, "n");

      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateBinomial(probability, trials));
    }

    /// <summary>
    /// The tooltip graph is the generic binomial preview and ignores p and n.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Binomial).Draw;
  }
}
