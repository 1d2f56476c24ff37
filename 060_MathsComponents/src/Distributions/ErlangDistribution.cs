using System;
using System.Linq;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Erlang distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-ADBD-4038-95AA-498D824EA7DD")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class ErlangDistribution : Component, ICustomTooltipPainter
  {
    public ErlangDistribution() : base(new Nomen("Erlang Distribution", "Generate an Erlang distribution.", "Maths", "Statistics", 11, Rank.Normal)) { }
    /// <summary>
    /// Documents saved while the second input was still called Scale are renamed to Rate on load.
    /// The value itself is left unchanged.
    /// </summary>
    public ErlangDistribution(IReader reader) : base(reader)
    {
      // Index 1 is the rate input. It is the only one that needs renaming.
      var input = this.Parameters.Input(1);
      // Change name and info from *Scale* to *Rate*.
      if (input.Nomen.Name == "Scale")
      {
        input.ModifyNameAndInfo("Rate", RateInfo);
        // A nickname the user has changed away from "Sc" is kept. Only the default "Sc" is swapped
        // for "Rt".
        if (input.UserName == "Sc") // Checks for the default template name to replace with new default.
        { input.UserName = "Rt"; }
      }
    }

    /// <summary>
    /// This is shared by AddInputs and the load-time rename, so new and upgraded inputs show the
    /// same description.
    /// </summary>
    private const string RateInfo = "Rate parameter (inverse of scale).";

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // Shape is an integer, as the Erlang distribution requires. Process reads it as an int.
      inputs.AddInteger("Shape", "Sh", "Shape parameter.", new UiInteger(6, 1, 10));
      inputs.AddNumber("Rate", "Rt", RateInfo, new UiNumber(2));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Erlang distribution", "Ce", "Continuous Erlang distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int shape);
      access.GetItem(1, out double rate);

      // An integer shape of zero or below is rectified before CreateErlang receives it.
      access.RectifyPositive(ref shape, "shape");
      access.RectifyPositive(ref rate, "rate");

      // The rate is passed, not the scale. The two are reciprocals, so a rate of 2 means a scale
      // of 0.5.
      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreateErlang(shape, rate));
    }

    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.Erlang).Draw;
  }
}
