using System;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using GrasshopperIO;
using Grasshopper2;

namespace MathsComponents.Distributions
{
  /// <summary>
  /// Shows the creation of a continuous Student's t-distribution. Sealed means the class cannot be inherited.
  /// </summary>
  [IoId("00000000-BF81-4B98-BDA0-7B176E89C479")] // Must remain consistent across versions.
  [Author("AlexM")]
  public sealed class StudentsTDistribution : Component, ICustomTooltipPainter
  {
    /// <summary>
    /// Student's t shares panel value 10 with Pareto.
    /// </summary>
    public StudentsTDistribution() : base(new Nomen("Student's t-Distribution", "Generate a Student's t-distribution.", "Maths", "Statistics", 10, Rank.Normal)) { }
    public StudentsTDistribution(IReader reader) : base(reader) { }

    /// <summary>
    /// Define the inputs.
    /// </summary>
    /// <param name="inputs">Use the convenience methods of InputAdder to add inputs.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      // The mean defaults to 0 and the deviation to 1. The mean is never rectified, so any real
      // value, including a negative one, is accepted.
      inputs.AddNumber("Mean", "Mn", "Mean of the sample set.").Set(0);
      inputs.AddNumber("Deviation", "Dv", "Standard deviation of the sample set.").Set(1);
      // The degrees of freedom are a real number, not an integer, so fractional values such as 2.5
      // are allowed.
      inputs.AddNumber("Freedom", "Fr", "Degrees of freedom, or the sample set size minus one.", new UiNumber(2, 2, 0, 20));
    }

    /// <summary>
    /// Define the outputs.
    /// </summary>
    /// <param name="outputs">Use the convenience methods of OutputAdder to add outputs.</param>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddContinuous("Student's t-distribution", "Ct", "Continuous Student's t-distribution.");
    }

    /// <summary>
    /// Process the input data to produce the output data.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out double mu);
      // The Deviation input is read into a variable named scale and passed to CreateStudentT as
      // the scale argument.
      access.GetItem(1, out double scale);
      access.GetItem(2, out double freedom);

      // Scale and degrees of freedom must be strictly positive. The mean is left unrestricted.
      access.RectifyPositive(ref scale, "scale");
      access.RectifyPositive(ref freedom, "freedom");

      access.SetItem(0, Grasshopper2.Types.Random.ContinuousDistribution.CreateStudentT(mu, scale, freedom));
    }

    /// <summary>
    /// The tooltip shows the generic Student's t curve, not one for the current inputs.
    /// </summary>
    System.Action<Grasshopper2.Eto.Drawing.Context, Eto.Drawing.Rectangle> ICustomTooltipPainter.TooltipPainter =>
  Grasshopper2.UI.Graphing.FxBundle.CreateStandardPdfCdf(Grasshopper2.Types.Random.DistributionType.StudentT).Draw;
  }
}
