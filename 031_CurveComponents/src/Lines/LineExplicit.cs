/*
 * Turns the slope-intercept equation y = ax + b into a finite segment drawn in the x/y coordinates
 * of a chosen plane. The segment is four units long and centred on the intercept point. Infinite
 * coefficients are rejected.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-85D2-4095-80EB-2B784D533C02")]
[Author("JaneQ")]
public sealed class LineExplicit : Component
{
  public LineExplicit()
    : base(
        new Nomen(
          "Line Explicit",
          "Create a line out of an explicit equation of the form $y=ax+b$.",
          "Curve",
          "Line"))
  {
  }

  public LineExplicit(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddNumber("Slope", "A", "Slope of line.").Set(new double[] { 1.0 });
    inputs.AddNumber("Intercept", "B", "The intercept of the line with the coordinate Y axis.").Set(new double[] { 0.0 });
    inputs.AddPlane("Plane", "S", "Two-dimensional coordinate system in which to draw the line.").Set(new[] { Plane.WorldXY });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Finite line coincident with the explicit equation.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out double a);
    access.GetItem(1, out double b);
    access.GetItem(2, out Plane plane);

    // An infinite slope or intercept cannot locate a point on the plane, so the component reports
    // an error and writes no output.
    if (double.IsInfinity(a) || double.IsInfinity(b))
    {
      access.AddError(
        "Invalid equation",
        $"Valid line equations may not contain infinities.");
      return;
    }

    // One step in x and a steps in y give the line's direction in world space. Unitizing it and
    // doubling it gives a half-length of 2. For slope 1 on WorldXY, x becomes about (1.414, 1.414,
    // 0).
    var x = plane.PointAt(1.0, a) - plane.Origin;
    x.Unitize();
    x *= 2.0;

    // The plane point at x=0, y=b is the intercept, and it serves as the segment's midpoint.
    var pt = plane.PointAt(0.0, b);

    access.SetItem(0, new Line(pt - x, pt + x));
  }
}
