/*
 * Draws a line from a point to a spot on a curve where the curve's tangent passes through that
 * point, and outputs the spot as a curve locus. Supported curve kinds are converted to a Rhino
 * curve first. The tangency search is local, seeded by the optional locus or else by the domain
 * midpoint, so the seed decides which of several possible tangents is found.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-16CE-488F-9836-8B10A45D78EB")]
[Author("JaneQ")]
public sealed class LineTangent : Component
{
  public LineTangent()
    : base(
        new Nomen("Line Tangent", "Create a tangent line to a curve, starting from a point.", "Curve", "Line", 2)
    )
  {
  }

  public LineTangent(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Point", "Pt", "Line start point.").Set(new[] { Point3d.Origin });
    inputs.AddCurve("Curve", "Cr", "Curve for tangency constraint.").Set(new object[] { new Circle(new Point3d(2, 3, 0), 1.0) });
    inputs.AddCurveLocus("Locus", "Lc", "Optional cue for tangency location.", Access.Item, Requirement.MayBeMissing).Set(new[] { CurveLocus.FromPoint(new Point3d(1, 1, 0)) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line tangent and coincident with the curve.");
    outputs.AddCurveLocus("Locus", "Lc", "Curve locus at tangent line end point.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d point);
    access.GetItem(1, out object incomingCurve);
    // The locus input may be missing, so the return value of GetItem, not the locus itself,
    // signals whether a cue exists.
    var hasLocus = access.GetItem(2, out CurveLocus locus);

    // A null result means the incoming object is not a supported curve kind, so the component
    // stops with an error.
    var curve = CurveBroker.ToRhinoCurve(incomingCurve);
    if (curve is null)
    {
      access.AddError("Unknown Curve Data.", $"The value inside the '{access.NameIn(1)}' input is not a supported type of curve.");
      return;
    }

    var parameter = curve.Domain.Mid;

    // A failed resolve still writes to parameter through out, so the midpoint is assigned again
    // after the warning.
    if (hasLocus && !locus.ResolveToParameter(curve, out parameter))
    {
      access.AddWarning("Invalid Curve Locus", $"The curve locus in the '{access.NameIn(2)}' input could not be combined with the supplied curve.");
      parameter = curve.Domain.Mid;
    }

    // GetLocalTangentPoint searches near the seed for a curve parameter whose tangent line passes
    // through the point. If it fails, the component reports an error and writes no output.
    if (!curve.GetLocalTangentPoint(point, parameter, out var tangent))
    {
      access.AddError("No tangent solution.", "It seems no curve tangent intersects the given point.");
      return;
    }

    var line = new Line(point, curve.PointAt(tangent));

    access.SetItem(0, line);
    // The solved parameter is returned as a locus so that later components can refer to the same
    // tangent spot.
    access.SetItem(1, CurveLocus.FromParameter(tangent));
  }
}
