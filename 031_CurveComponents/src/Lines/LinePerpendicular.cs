/*
 * Draws a line from a point to a foot on a curve where the line meets the curve at a right angle.
 * It outputs that foot as a curve locus. The curve input, of any supported kind, is converted to a
 * Rhino curve. An optional locus sets the seed parameter for a local search, and the domain
 * midpoint is the fallback. Because the search is local, different loci can give different feet on
 * the same curve.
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

[IoId("00000000-F20D-47C2-886F-1934BF91ED86")]
[Author("JaneQ")]
public sealed class LinePerpendicular : Component
{
  public LinePerpendicular()
    : base(
        new Nomen("Line Perpendicular", "Create a line from a point to the perpendicular projection of that point onto a curve.", "Curve", "Line",
        2))
  {
  }

  public LinePerpendicular(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Point", "Pt", "Line start point.").Set(new[] { Point3d.Origin });
    inputs.AddCurve("Curve", "Cr", "Curve for perpendicular constraint.").Set(new object[] { new Circle(new Point3d(2, 3, 0), 1.0) });
    inputs.AddCurveLocus("Locus", "Lc", "Optional cue for perpendicular location.", Access.Item, Requirement.MayBeMissing).Set(new[] { CurveLocus.FromPoint(new Point3d(1, 1, 0)) });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line perpendicular to and coincident with the curve.");
    outputs.AddCurveLocus("Locus", "Lc", "Curve locus at perpendicular line end point.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d point);
    access.GetItem(1, out object incomingCurve);
    // The input may be missing, so the return value of GetItem records whether a locus was
    // supplied.
    var hasLocus = access.GetItem(2, out CurveLocus locus);

    // The curve arrives as an object so that several curve kinds, such as the default Circle, are
    // accepted. A null conversion means the kind is not supported.
    var curve = CurveBroker.ToRhinoCurve(incomingCurve);
    if (curve is null)
    {
      access.AddError("Unknown Curve Data.", $"The value inside the '{access.NameIn(1)}' input is not a supported type of curve.");
      return;
    }

    var parameter = curve.Domain.Mid;

    // ResolveToParameter assigns parameter even when it fails, so the midpoint is restored. A bad
    // locus then only produces a warning and falls back to the default seed.
    if (hasLocus && !locus.ResolveToParameter(curve, out parameter))
    {
      access.AddWarning("Invalid Curve Locus", $"The curve locus in the '{access.NameIn(2)}' input could not be combined with the supplied curve.");
      parameter = curve.Domain.Mid;
    }

    // The search starts at the seed parameter. If it finds no foot, the component reports an error
    // and writes no output.
    if (!curve.GetLocalPerpPoint(point, parameter, out var perpendicular))
    {
      access.AddError("No perpendicular solution.", $"It seems there is no line from the point which intersects the curve perpendicularly.");
      return;
    }

    var line = new Line(point, curve.PointAt(perpendicular));

    access.SetItem(0, line);
    // The locus output carries the solved parameter, so it can be fed into another component's
    // locus input as a cue.
    access.SetItem(1, CurveLocus.FromParameter(perpendicular));
  }
}
