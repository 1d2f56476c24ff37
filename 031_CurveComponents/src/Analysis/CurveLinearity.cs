/*
 * Tests whether a curve is straight by comparing the deviation reported by its curve assistant
 * against a user tolerance. It also outputs the line that the assistant fitted.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-1BF2-4F3A-98EA-613CE07F0B0E")]
  public sealed class CurveLinearity : Component
  {
    /// <inheritdoc />
    public CurveLinearity() : base(new Nomen("Curve Linearity", "Determine the linearity of a curve.", "Curve", "Analysis", 3))
    { }

    /// <inheritdoc />
    public CurveLinearity(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to examine.").Set(new Arc(new Point3d(0, 0, 0), new Point3d(1, 0.1, 0), new Point3d(2, 0, 0)));
      inputs.AddNumber("Tolerance", "Tl", "Linearity tolerance.", new UiNumber(4, 0.01m, 0m, 0.1m));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Linearity State", "Is", "True if the curve is linear. QQ");
      outputs.AddLine("Line", "Ln", "Line approximating the curve.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var crv, out var assistant);
      access.GetItem(1, out double tol);

      Line line = default;
      double error = default;
      assistant.IsLinear(crv, out line, out error);
      // The test is inclusive: an error equal to the tolerance still counts as linear.
      access.SetItem(0, error <= tol);
      // The fitted line is output whatever the linearity result.
      access.SetItem(1, line);
    }
  }
}
