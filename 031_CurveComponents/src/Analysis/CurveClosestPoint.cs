/*
 * Projects a point onto a curve and outputs the nearest point, its locus and the distance. The
 * assistant finds the closest parameter and evaluates the position there, working on the input
 * without converting it to a Rhino curve.
 */
namespace CurveComponents.Analysis;

[Author("ObleDor")]
[IoId("00000000-78c5-440a-8c64-2bd929c0d26a")]
public sealed class CurveClosestPoint : Component
{
  public CurveClosestPoint([NotNull] IReader reader) : base(reader) { }
  public CurveClosestPoint() : base(new Nomen("Curve Closest Point", "Find the curve locus closest to a given point.", "Curve", "Analysis", rank: Rank.Obscure)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to examine.").Set(new Line(0, 0, 0, 1, 1, 0));
    inputs.AddPoint("Point", "Pt", "Point to project.").Set(new Point3d(0, 0.4, 0));
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddPoint("Closest Point", "Cp", "Point on curve closest to input point.");
    outputs.AddCurveLocus("Locus", "Lc", "Curve locus at closest approach.");
    outputs.AddNumber("Distance", "Dx", "Distance between input point and closest point.");
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var crv, out var assist);
    access.GetItem(1, out Point3d pt);

    var t = assist.FindClosestParameter(crv, pt);
    var cp = assist.EvaluatePosition(crv, t);

    access.SetItem(0, cp);
    // The locus wraps the parameter from the assistant, so it refers to the input curve's own
    // parameterisation, and the distance is measured from the evaluated point.
    access.SetItem(1, CurveLocus.FromParameter(t));
    access.SetItem(2, cp.DistanceTo(pt));
  }
}
