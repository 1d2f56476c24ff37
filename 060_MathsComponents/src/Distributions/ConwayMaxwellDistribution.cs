using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a discrete Conway-Maxwell distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-A17F-4A12-A05A-CF2FD978FACB")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class ConwayMaxwellDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Shares panel value 20 with the other discrete distributions.
    /// </summary>
    public ConwayMaxwellDistribution() : base(new Nomen("Conway-Maxwell Distribution", "Generate a discrete Conway-Maxwell (Poisson) distribution.", "Maths", "Statistics", 20, Rank.Normal)) { }
    public ConwayMaxwellDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Lambda and Nu are both real-valued inputs. Lambda sits at index 0 and Nu at index 1.
      inputs.AddNumber("Lambda", "λ", "Lambda parameter.", new UiNumber(1, 7, 0, 100));
      inputs.AddNumber("Nu", "ν", "Nu parameter.", new UiNumber(2, 1, 0, 10));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddDiscrete("Conway-Maxwell distribution", "Dc", "Discrete Conway-Maxwell distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double lambda);
      access.GetItem(1, out double nu);

      // Lambda must be strictly positive, while Nu may be zero at this stage.
      access.RectifyPositive(ref lambda, "λ");
      access.RectifyNonNegative(ref nu, "ν");

      // Even a non-negative nu can be too small for a given lambda. The library returns the
      // smallest usable nu, or the input value when it is already acceptable.
      double validatedNu = Grasshopper2.Types.Random.DiscreteDistribution.ValidateConwayMaxwellNuParameter(lambda, nu);
      // The warning appears only when nu was changed. The output is still produced, using the
      // adjusted value.
      if (validatedNu != nu)
        access.AddWarning("Out of bounds parameter.", $"When the '{access.NameIn(0)}' input equals {lambda}, the '{access.NameIn(1)}' input must be {validatedNu} or higher.");

      // The adjusted nu is used, not the raw input, so the distribution is always built with a nu
      // the validator accepted.
      access.SetItem(0, Grasshopper2.Types.Random.DiscreteDistribution.CreateConwayMaxwell(lambda, validatedNu));
    }

    /// <summary>
    /// The tooltip is the generic Conway-Maxwell preview and ignores lambda and nu.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.ConwayMaxwell).Draw;
  }
}
