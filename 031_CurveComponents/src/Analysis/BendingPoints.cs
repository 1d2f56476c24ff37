/*
 * Reads one curve, finds the points where its curvature peaks, and outputs those points with their
 * curve loci and osculating circles as three parallel twigs. The input is converted to a Rhino
 * curve through the curve assistant, and input that cannot be converted stops the run with an
 * error and no output.
 */
namespace CurveComponents.Analysis;

[Author("ObleDor")]
[IoId("00000000-1959-4327-a3d8-bd076425d3bf")]
public sealed class BendingPoints : Component
{
  public BendingPoints([NotNull] IReader reader) : base(reader) { }
  public BendingPoints() : base(new Nomen("Bending Points", "Find a curve's bending points, i.e. where the curvature has a local maximum.", "Curve", "Analysis", 2)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    var curve = Curve.CreateControlPointCurve(new Point3d[] { new(-2, -1, 0), new(-1, 2, 0), new(0, -2, 0), new(1, 1, 0), new(2, 1, 0), new(3, -1, 0) });
    inputs.AddCurve("Curve", "Cr", "Curve to examine.").Set(curve);
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddPoint("Bending Points", "Pb", "Bending points on curve.", Access.Twig);
    outputs.AddCurveLocus("Bending Loci", "Lb", "Loci of bending points.", Access.Twig);
    outputs.AddCircle("Bending Radii", "Rb", "Osculating circles at bending points.", Access.Twig);
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var goo, out var assist);
    var curve = assist.ConvertToRhinoCurve(goo);
    if (curve is null)
    {
      access.AddError("Unknown curve type.", "Input data is not a known curve type.");
      return;
    }

    // Points and parameters must pair up by index, so if either is null or their counts differ,
    // both are emptied and all three outputs stay the same length, possibly zero.
    var points = curve.MaxCurvaturePoints(out var ps);
    if (points is null || ps is null || points.Length != ps.Length)
    {
      points = [];
      ps = [];
    }
    // Loci are built from each parameter together with the converted curve, the original input and
    // its assistant, while circles use only the converted curve.
    var locs = ps.Convert(t => CurveLocus.FromParameter(CurveLocus.FromRhinoParameter(curve, t, goo, assist)));
    var circs = ps.Convert(t => Circles.OsculatingCircle.Resolve(curve, t));

    access.SetTwig(0, points);
    access.SetTwig(1, locs);
    access.SetTwig(2, circs);
  }
}
