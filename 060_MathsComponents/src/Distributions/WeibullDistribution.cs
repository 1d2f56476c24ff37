using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Weibull distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-1DA4-4603-BB4A-0FA457CC9F89")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class WeibullDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Weibull sits at panel value 11 in Statistics, alongside Erlang and Gompertz.
    /// </summary>
    public WeibullDistribution() : base(new Nomen("Weibull Distribution", "Generate a Weibull distribution.", "Maths", "Statistics", 11, Rank.Normal)) { }
    /// <summary>
    /// Deserialisation constructor used when a saved document is opened. It must stay so the IoId
    /// can be restored.
    /// </summary>
    public WeibullDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Unlike Scale, Shape is given a second setting value. Process still reads it from index 0.
      inputs.AddNumber("Shape", "Sh", "Shape parameter.", new UiNumber(2, 2));
      inputs.AddNumber("Scale", "Sc", "Scale parameter.", new UiNumber(2));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Weibull distribution", "Di", "Continuous Weibull distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double shape);
      access.GetItem(1, out double scale);

      // Both parameters must be strictly positive before CreateWeibull is called, so zero and
      // negative inputs never reach it.
      access.RectifyPositive(ref shape, "shape");
      access.RectifyPositive(ref scale, "scale");

      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreateWeibull(shape, scale));
    }

    /// <summary>
    /// The preview comes from the distribution type only. Changing the inputs does not alter the
    /// tooltip graph.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Weibull).Draw;
  }
}
