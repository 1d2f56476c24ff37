/*
 * Builds both a continuous and a discrete uniform distribution from two numeric limits. Reversed
 * limits are swapped with a warning. A limit pair that ContinuousDistribution.AdjustInterval
 * reports as adjusted raises a coincidence warning. The discrete distribution uses the limits
 * rounded to integers. The tooltip draws the standard uniform PDF and CDF.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using Math = System.Math;

namespace MathsComponents.Distributions;

[IoId("00000000-3BC5-4C62-B31C-BF71089F7C6A")]
[Author("ObleDor")]
public sealed class UniformDistribution : Component, ICustomTooltipPainter
{
  internal const string DecreasingMessage = "Decreasing limits";
  internal const string DecreasingExplanation = "The lower limit may not exceed the upper limit.";
  internal const string CoincidenceMessage = "Coincident limits";
  internal const string CoincidenceExplanation = "The limits are too close together.";

  public UniformDistribution()
    : base(new Nomen("Uniform Distribution", "Generate a uniform distribution between two limits.", nameof(Maths), nameof(Statistics), 10, Rank.Normal))
  {
  }

  public UniformDistribution(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Lower limit", "Lo", "Start of uniform distribution.").Set(0.0);
    inputs.AddNumber("Upper limit", "Up", "End of uniform distribution.").Set(1.0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddContinuous("Continuous distribution", "Uc", "Continuous uniform distribution.");
    outputs.AddDiscrete("Discrete distribution", "Ud", "Discrete uniform distribution.");
  }

  protected override void Process(IDataAccess access)
  {
    if (!access.GetItem(0, out double lower)) return;
    if (!access.GetItem(1, out double upper)) return;

    // Swapping keeps the distribution usable instead of failing: inputs 5 and 2 become lower 2 and
    // upper 5.
    if (lower > upper)
    {
      access.AddWarning(DecreasingMessage, DecreasingExplanation);
      (lower, upper) = (upper, lower);
    }

    // AdjustInterval may change the limits by reference. A true result is reported as coincident
    // limits, and the adjusted values are the ones used below.
    if (ContinuousDistribution.AdjustInterval(ref lower, ref upper))
      access.AddWarning(CoincidenceMessage, CoincidenceExplanation);

    access.SetItem(0, ContinuousDistribution.CreateUniform(lower, upper));
    // Math.Round defaults to banker's rounding, so limits 0.5 and 2.5 give the discrete range 0 to
    // 2.
    access.SetItem(1, DiscreteDistribution.CreateUniform((int)Math.Round(lower), (int)Math.Round(upper)));
  }

  Action<Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter => Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(DistributionType.Uniform).Draw;
}
