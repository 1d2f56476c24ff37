using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Pareto distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-3932-4475-B332-2E417F49AB76")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class ParetoDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// The fourth value and the rank set where the component sits on its Statistics panel. Pareto
    /// and Student's t share the value 10.
    /// </summary>
    public ParetoDistribution() : base(new Nomen("Pareto Distribution", "Generate a Pareto distribution.", "Maths", "Statistics", 10, Rank.Normal)) { }
    /// <summary>
    /// Deserialisation constructor. Saved documents are restored through it, so the inputs and
    /// outputs come from the reader rather than from AddInputs.
    /// </summary>
    public ParetoDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Input order matters, because Process reads Shape from index 0 and Scale from index 1.
      inputs.AddNumber("Shape", "Sh", "Shape parameter.", new UiNumber(2));
      inputs.AddNumber("Scale", "Sc", "Scale parameter.", new UiNumber(2));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Pareto distribution", "Cp", "Continuous Pareto distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Both values are read before any check, so a rectified value never depends on the other
      // input.
      access.GetItem(0, out double shape);
      access.GetItem(1, out double scale);

      // Shape and scale must be strictly positive before CreatePareto is called. Zero counts as
      // invalid here.
      access.RectifyPositive(ref shape, "shape");
      access.RectifyPositive(ref scale, "scale");

      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreatePareto(shape, scale));
    }

    /// <summary>
    /// The tooltip preview is drawn for the Pareto type in general, not for the current shape and
    /// scale inputs.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Pareto).Draw;
  }
}
