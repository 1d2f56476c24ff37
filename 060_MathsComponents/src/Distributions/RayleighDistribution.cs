using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Rayleigh distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-55E8-4647-973F-8C3A50158AAA")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class RayleighDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Rayleigh is alone at panel value 12 in Statistics.
    /// </summary>
    public RayleighDistribution() : base(new Nomen("Rayleigh Distribution", "Generate a Rayleigh distribution.", "Maths", "Statistics", 12, Rank.Normal)) { }
    /// <summary>
    /// Deserialisation constructor. Without it, saved Rayleigh components cannot be reopened.
    /// </summary>
    public RayleighDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Scale is the only parameter Rayleigh takes, so Process reads just index 0.
      inputs.AddNumber("Scale", "Sc", "Scale parameter.", new UiNumber(2, 2));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Rayleigh distribution", "Cr", "Continuous Rayleigh distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double scale);

      // Scale must be strictly positive before CreateRayleigh is called. Zero is treated as
      // invalid.
      access.RectifyPositive(ref scale, "scale");

      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreateRayleigh(scale));
    }

    /// <summary>
    /// The preview is tied to the Rayleigh type and ignores the current scale input.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Rayleigh).Draw;
  }
}
