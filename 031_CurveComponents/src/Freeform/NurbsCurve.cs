/*
 * Assembles a Rhino NURBS curve directly from control points, optional weights and a knot vector.
 * The degree is not an input but follows from the counts, since Rhino stores points plus degree
 * minus one knots; weights fall back to 1 when absent or when their count does not match. A curve
 * that Rhino judges invalid is still output, alongside an error.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-fe3d-4111-8f8e-5b0f35c8e06f")]
[Author("ObleDor")]
public sealed class NurbsCurve : Component
{
  public NurbsCurve()
    : base
    (
      new Nomen
      (
        "NURBS Curve",
        "Create a NURBS curve from control points and a knot vector.",
        "Curve", "Freeform",
        1, Rank.Vital
      )
    )
  {
  }

  public NurbsCurve(IReader reader)
    : base(reader)
  {
  }

  protected override void
  AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Control Points", "Cp", "Curve control point locations.", Access.Twig, Requirement.MustExist)
          .Set(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(1, 1, 0));
    // May be missing; an empty weights twig means uniform weights.
    inputs.AddNumber("Point Weights", "Cw", "Curve control point weights.", Access.Twig, Requirement.MayBeMissing);

    inputs.AddNumber("Knot Vector", "Kn", "Curve knot vector.", Access.Twig, Requirement.MustExist)
          .Set(0, 0, 0, 1, 1, 1);
  }

  protected override void
  AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("NURBS Curve", "Nc", "NURBS curve defined by control points and knots.", Access.Item);
  }

  protected override void
  Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Point3d> pointsTwig);
    access.GetTwig(1, out Twig<double> weightsTwig);
    access.GetTwig(2, out Twig<double> knotsTwig);

    var points = pointsTwig.NonNullItems.ToArray();
    double[]? weights = null;
    if (weightsTwig is not null && weightsTwig.LeafCount > 0)
    {
      // Compares all weight items with the non-null points; on mismatch every weight becomes 1
      // instead of failing.
      if (weightsTwig.ItemCount != points.Length)
      {
        access.AddWarning("Input Mismatch", "An equal number of points and weights is required. Weights will be ignored.");
        weights = ArrayEx.Create(1d, points.Length);
      }
      else
        weights = weightsTwig.NonNullItems.ToArray();
    }
    else
    {
      weights = ArrayEx.Create(1d, points.Length);
    }

    var knots = knotsTwig.NonNullItems.ToArray();

    // Default inputs: 6 knots and 4 points give degree 1 + 6 - 4 = 3.
    var degree = 1 + knots.Length - points.Length;
    if (degree <= 0)
    {
      access.AddError("Insufficient knot values.", "The number of knots may not be smaller than the number of control points.");
      return;
    }

    // Degree 11 is the largest accepted, meaning at most points + 10 knots.
    if (degree > 11)
    {
      access.AddError("Excessive knot values.", "The number of knots may not be larger than the number of control points + 10.");
      return;
    }

    // The constructor sizes the knot list from degree and point count, which matches knots.Length
    // by how degree was derived.
    var nurbsCurve = new Rhino.Geometry.NurbsCurve(degree, points.Length);
    for (var i = 0; i < points.Length; i++)
      nurbsCurve.Points.SetPoint(i, points[i], weights![i]);

    for (var i = 0; i < knots.Length; i++)
      nurbsCurve.Knots[i] = knots[i];

    if (!nurbsCurve.IsValid)
      access.AddError("Invalid Inputs", "These points, weights and knots do not describe a valid NURBS curve.");

    access.SetItem(0, nurbsCurve);
  }
}
