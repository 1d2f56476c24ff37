/*
 * Measures the minimum distance between two curves, outputting the distance, each curve's locus at
 * closest approach and the connecting line. Both inputs are converted to Rhino curves first, and
 * if either conversion fails the run ends with an error. The Rhino closest-points solver is tried
 * first. If it fails, a warning is raised and Curve.GetDistancesBetweenCurves is used instead, and
 * a second failure ends the run with no outputs.
 */
namespace CurveComponents.Analysis;

[Author("ObleDor")]
[IoId("00000000-ffbd-4f4f-afae-fa13298f2e8b")]
public sealed class CurveClosestPoints : Component
{
  public CurveClosestPoints([NotNull] IReader reader) : base(reader) { }
  public CurveClosestPoints() : base(new Nomen("Curve Minimum", "Find the minimum deviation between two curves.", "Curve", "Analysis", 4)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    inputs.AddCurve("First Curve", "Ca", "First curve for deviation measurement.").Set(new Circle(Plane.WorldXY, 1));
    inputs.AddCurve("Second Curve", "Cb", "Second curve for deviation measurement.").Set(new Arc(new Point3d(1.5, -0.5, 0), new Point3d(1.5, 0.5, 0), new Point3d(2, 3, 0)));
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddNumber("Deviation", "Dv", "Minimum deviation between both curves.");
    outputs.AddCurveLocus("Locus A", "Ta", "Locus of the point of minimum deviation on the first curve.");
    outputs.AddCurveLocus("Locus B", "Tb", "Locus of the point of minimum deviation on the second curve.");
    outputs.AddLine("Span", "Sp", "Line connecting the two points of minimum deviation.");
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var goo_a, out var assist_a);
    access.GetItemWithCurveAssistant(1, out var goo_b, out var assist_b);

    var curve_a = assist_a.ConvertToRhinoCurve(goo_a);
    var curve_b = assist_b.ConvertToRhinoCurve(goo_b);
    if (curve_a is null || curve_b is null)
    {
      access.AddError("Invalid curve type.", "Input curve could not be converted into a valid Rhino curve.");
      return;
    }

    double t_a, t_b;
    Point3d pt_a, pt_b;
    if (curve_a.ClosestPoints(curve_b, out pt_a, out pt_b))
    {
      // ClosestPoints returns only positions, so each point is projected back onto its own curve
      // to recover the parameter written to the locus outputs.
      curve_a.ClosestPoint(pt_a, out t_a);
      curve_b.ClosestPoint(pt_b, out t_b);
    }
    else
    {
      access.AddWarning("Unresolvable pair.", "Closest point pair could not be resolved with the standard algorithm. Reverting to the deviation finder.");
      // The third argument is the distance tolerance for the deviation finder; only the minimum-distance
      // parameters are kept.
      if (!Curve.GetDistancesBetweenCurves(curve_a, curve_b, Rhino.RhinoMath.SqrtEpsilon, out _, out _, out _, out _, out t_a, out t_b))
      {
        access.AddWarning("Unresolvable pair.", "Closest point pair could not be resolved with the deviation finder either.");
        return;
      }
      // In this branch, the positions come from evaluating the original inputs at the parameters
      // the deviation finder reported on the converted curves.
      pt_a = assist_a.EvaluatePosition(goo_a, t_a);
      pt_b = assist_b.EvaluatePosition(goo_b, t_b);
    }

    // The deviation equals the span line's length. For example, points (1,0,0) and (1.5,0,0) give
    // 0.5 for both.
    access.SetItem(0, pt_a.DistanceTo(pt_b));
    access.SetItem(1, CurveLocus.FromParameter(t_a));
    access.SetItem(2, CurveLocus.FromParameter(t_b));
    access.SetItem(3, new Line(pt_a, pt_b));
  }
}
