using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete Bernoulli distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-FFE5-423A-9B93-B11EDE9521A7")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class BernoulliDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// All the discrete distributions share panel value 20.
    /// </summary>
    public BernoulliDistribution() : base(new Nomen("Bernoulli Distribution", "Generate a discrete Bernoulli distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    /// <summary>
    /// Deserialisation constructor needed to restore saved documents.
    /// </summary>
    public BernoulliDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Probability is a real number. Its default is 0.5, and the input bounds are 0 and 1.
      inputs.AddNumber("Probability", "p", "Probability of single trial.", new UiNumber(3, 0.5m, 0, 1));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Bernoulli distribution", "Db", "Discrete Bernoulli distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double probability);

      // The probability is kept within [0, 1] before CreateBernoulli is called. Both ends are
      // included, so the outcome can be certain either way.
      access.RectifyDomain(ref probability, (0, 1), "p");

      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateBernoulli(probability));
    }

    /// <summary>
    /// The preview is drawn for the Bernoulli type, not for the probability entered.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Bernoulli).Draw;
  }
}
