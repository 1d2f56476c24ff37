/*
 * Joins two input points into one line segment that runs from the first point to the second.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-2DC1-4223-9EBD-F20A3D8D7256")]
[Author("JaneQ")]
public sealed class Line2Points : Component
{
  public Line2Points()
    : base(
        new Nomen("Line 2 Points", "Create a line between two points.", "Curve", "Line", 0, (Rank)173))
  {
  }

  public Line2Points(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start Point", "A", "Line start point.").Set(new[] { Point3d.Origin });
    // The default end is one unit up the world Z axis, so the default output is a unit-length
    // vertical line from the origin.
    inputs.AddPoint("End Point", "B", "Line end point.").Set(new[] { Point3d.Origin + Vector3d.ZAxis });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Line from A to B.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d start);
    access.GetItem(1, out Point3d end);

    // The points are used exactly as given. Identical points yield a zero-length line, not an
    // error.
    access.SetItem(0, new Line(start, end));
  }
}
