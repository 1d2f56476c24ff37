/*
 * Converts the implicit equation ax + by + c = 0 into a four-unit segment in a plane's x/y
 * coordinates. First it picks two points on the line using case-specific formulas. It then centres
 * the segment on the line's point nearest the plane origin, so the choice of the two points does
 * not affect the result.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-AD13-4D74-9E50-97008312BB9C")]
[Author("JaneQ")]
public sealed class LineImplicit : Component
{
  public LineImplicit()
    : base(
        new Nomen("Line Implicit", "Create a line out of an implicit equation of the form $ax+by+c=0$.", "Curve", "Line"))
  {
  }

  public LineImplicit(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("X Factor", "A", "Multiplier for x coordinate values.").Set(new double[] { 1.0 });
    inputs.AddNumber("Y Factor", "B", "Multiplier for y coordinate values.").Set(new double[] { 1.0 });
    inputs.AddNumber("Constant", "C", "Constant addition.").Set(new double[] { 0.0 });
    inputs.AddPlane("Plane", "S", "Two-dimensional coordinate system in which to draw the line.").Set(new[] { Plane.WorldXY });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Finite line coincident with the implicit equation.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double a);
    access.GetItem(1, out double b);
    access.GetItem(2, out double c);
    access.GetItem(3, out Plane plane);

    if (double.IsInfinity(a) || double.IsInfinity(b) || double.IsInfinity(c))
    {
      access.AddError(
        "Invalid equation",
        $"Valid line equations may not contain infinities.");
      return;
    }

    // When both a and b are zero, the equation describes no line, so the component rejects it.
    if (a == 0.0 && b == 0.0)
    {
      access.AddError(
        "Invalid equation",
        $"Valid line equations must have a non-zero factor for either {"A"} or {"B"}.");
      return;
    }

    var before = Point3d.Origin;
    var after = Point3d.Origin;

    // Each branch yields two distinct points that satisfy the equation. If a is zero, the line is
    // horizontal at y = -c/b. If b is zero, it is vertical at x = -c/a. If c is zero, the points
    // (-b, a) and (b, -a) are used. Otherwise the two axis intercepts are used; for example, a=1,
    // b=1, c=-2 gives (2,0) and (0,2).
    if (a == 0.0)
    {
      before = plane.PointAt(0.0, -c / b);
      after = plane.PointAt(1.0, -c / b);
    }
    else if (b == 0.0)
    {
      before = plane.PointAt(-c / a, 0.0);
      after = plane.PointAt(-c / a, 1.0);
    }
    else if (c == 0.0)
    {
      before = plane.PointAt(-b, a);
      after = plane.PointAt(b, -a);
    }
    else
    {
      before = plane.PointAt(-c / a, 0.0);
      after = plane.PointAt(0.0, -c / b);
    }

    var guide = new Line(before, after);
    // The infinite guide's point nearest the plane origin becomes the midpoint. For x + y - 2 = 0
    // on WorldXY, that point is (1,1,0).
    var point = guide.ClosestPoint(plane.Origin, false);

    // Scaling the unit tangent by two gives a half-length of 2, so the output is always four units
    // long.
    var x = 2.0 * guide.UnitTangent;

    access.SetItem(0, new Line(point - x, point + x));
  }
}
