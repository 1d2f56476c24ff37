/*
 * Intersects two line segments as infinite lines and classifies the result as none, interior,
 * exterior or crossing. Process rejects invalid or zero-length input and asks Rhino for the
 * closest parameters on both lines. It outputs the midpoint of the two closest points together
 * with both parameters. It then compares the gap with the tolerance, and the parameters with the
 * unit interval, to choose the type. On every no-intersection path only the type output is set.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;

namespace IntersectComponents.Physical;

[IoId("00000000-eb4b-43e5-ada1-c49bbc2712a0")]
[Author("ObleDor")]
public sealed class LineLineIntersection : Component, IPinCushion
{
  /// <summary>
  /// These values match the presets on the Type output and must stay in step with them.
  /// </summary>
  const int TYPE_NONE = 0;
  const int TYPE_INTERIOR = 1;
  const int TYPE_EXTERIOR = 2;
  const int TYPE_CROSSING = 3;
  const double Epsilon = 1e-8;

  public LineLineIntersection() : base(
    new Nomen("Line-Line",
      "Find the intersection or crossing point of two lines.",
      "Intersect", "Intersection", 1, (Rank)21))
  { }
  public LineLineIntersection(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddLine("First Line", "L1",
      "First line for intersection.", Access.Item)
    .Set(new Line(0, -2, 0, 0, 2, 0));
    inputs.AddLine("Second Line", "L2",
      "Second line for intersection.", Access.Item)
      .Set(new Line(-2, 2, 0, 2, 1, 0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Point", "Pt",
      "Intersection or crossing point.", Access.Item);
    outputs.AddNumber("First Parameter", "L1",
      "Parameter of the intersection on first line.", Access.Item);
    outputs.AddNumber("Second Parameter", "L2",
      "Parameter of the intersection on second line.", Access.Item);
    var type = outputs.AddInteger("Type", "Ty",
      "Type of intersection.", Access.Item);
    type.Presets.Add("None", "Lines do not intersect.", 0);
    type.Presets.Add("Interior", "Lines intersect on their interiors.", 1);
    type.Presets.Add("Exterior", "Lines intersect somewhere along the infinite extensions.", 2);
    type.Presets.Add("Crossing", "Lines cross, but do not intersect.", 3);
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get { yield return AbsoluteTolerancePin.Id; }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Line line1);
    access.GetItem(1, out Line line2);
    access.GetTolerance(out double tol);
    access.RectifyNonNegative(ref tol, "tolerance");

    if (!line1.IsValid || !line2.IsValid)
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // Rhino should be able to handle this case with
    // a tolerance of zero, but it is easier to check
    // for this degenerate case here.
    var v0 = line1.Direction;
    if (v0.IsTiny(1e-64))
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }
    v0 = line2.Direction;
    if (v0.IsTiny(1e-64))
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // With tolerance 0 and finite segments off, Rhino solves for the closest points of the
    // infinite lines; the call fails for cases such as parallel lines, which are reported as None.
    if (!Intersection.LineLine(line1, line2, out var t1, out var t2, 0, false))
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // Parameters this large come from nearly parallel lines, whose closest points lie too far out
    // to be meaningful, so they are also reported as None.
    if (t1 < -1e10 || t1 > 1e10 || t2 < -1e10 || t2 > 1e10)
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // The closest points are on the lines, so we'll average them to get the result.
    var p1 = line1.PointAt(t1);
    var p2 = line2.PointAt(t2);
    access.SetItem(0, 0.5 * p1 + 0.5 * p2);
    access.SetItem(1, t1);
    access.SetItem(2, t2);
    // If the closest points are farther apart than the tolerance, the midpoint and parameters are
    // still output, but the type is Crossing.
    if (p1.DistanceTo(p2) > tol)
    {
      access.SetItem(3, TYPE_CROSSING);
      return;
    }

    // Both parameters must lie in [0, 1], widened by Epsilon to absorb rounding at the endpoints.
    // With the default inputs, the second line meets x = 0 at t2 = 0.5, y = 1.5, which is t1 =
    // 0.875 on the first line, so the type is Interior.
    if (t1 >= -Epsilon && t1 <= 1 + Epsilon && t2 >= -Epsilon && t2 <= 1 + Epsilon)
    {
      access.SetItem(3, TYPE_INTERIOR);
      return;
    }

    access.SetItem(3, TYPE_EXTERIOR);
  }
}
