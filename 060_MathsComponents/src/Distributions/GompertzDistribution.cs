using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Gompertz distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-07AE-4795-A2EF-B7C24D19A833")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class GompertzDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Gompertz shares panel value 11 with Weibull and Erlang.
    /// </summary>
    public GompertzDistribution() : base(new Nomen("Gompertz Distribution", "Generate a Gompertz distribution.", "Maths", "Statistics", 11, Rank.Normal)) { }
    /// <summary>
    /// This constructor is required so saved Gompertz components can be read back under their IoId.
    /// </summary>
    public GompertzDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Process reads Shape at index 0 and Scale at index 1, so the two inputs must stay in this
      // order.
      inputs.AddNumber("Shape", "Sh", "Shape parameter.", new UiNumber(2));
      inputs.AddNumber("Scale", "Sc", "Scale parameter.", new UiNumber(2));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Gompertz distribution", "Cg", "Continuous Gompertz distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double shape);
      access.GetItem(1, out double scale);

      // Both inputs are made strictly positive first, so CreateGompertz never sees zero or
      // negative arguments.
      access.RectifyPositive(ref shape, "shape");
      access.RectifyPositive(ref scale, "scale");

      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreateGompertz(shape, scale));
    }

    /// <summary>
    /// The tooltip graph shows the generic Gompertz shape, not the one set by the inputs.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Gompertz).Draw;
  }
}
