/*
 * Intersects a line segment, extended where needed, with a plane. It reports the point, its
 * parameter on the line, its plane coordinates and whether it falls inside the segment. An invalid
 * input, a zero-length line, a failed intersection or a parameter beyond ±1e10 sets only the type
 * output, to None.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;

namespace IntersectComponents.Physical;

[IoId("00000000-74e3-4a6d-b70c-579d8b314135")]
[Author("ObleDor")]
public sealed class LineSection : Component
{
  /// <summary>
  /// These values match the presets on the Type output.
  /// </summary>
  const int TYPE_NONE = 0;
  const int TYPE_INTERIOR = 1;
  const int TYPE_EXTERIOR = 2;
  const double Epsilon = 1e-8;

  public LineSection() : base(
    new Nomen("Line Section",
      "Find the intersection of a line and a plane.",
      "Intersect", "Intersection", 40, (Rank)21))
  { }
  public LineSection(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddLine("Line", "Ln",
      "Line for intersection.", Access.Item)
      .Set(new Line(0, 0, -2, 1, 1, 2));
    inputs.AddPlane("Plane", "Pl",
      "Plane for intersection.", Access.Item)
      .Set(Plane.WorldXY);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Point", "Pt",
      "Intersection point.", Access.Item);
    outputs.AddNumber("Line Parameter", "Lp",
      "Parameter of the intersection on line.", Access.Item);
    var uv = outputs.AddUvPoint("Plane Parameter", "Uv",
      "Parameter of the intersection on plane.", Access.Item);
    var type = outputs.AddInteger("Type", "Ty",
      "Type of intersection.", Access.Item);
    // The plane coordinates are still output but not drawn in the viewport.
    uv.Display = ObjectDisplay.Hidden;
    type.Presets.Add("None", "Line and plane do not intersect.", 0);
    type.Presets.Add("Interior", "The interior of the line intersects the plane.", 1);
    type.Presets.Add("Exterior", "The infinite extension of the line intersects the plane.", 2);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Line line);
    access.GetItem(1, out Plane plane);

    if (!line.IsValid || !plane.IsValid)
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // Rhino will throw an exception with a zero length
    // line, so we'll check for that here.
    var direction = line.Direction;
    if (direction.IsTiny(1e-64))
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // Rhino reports no intersection when the line is parallel to the plane.
    if (!Intersection.LinePlane(line, plane, out double t))
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    // A nearly parallel line gives a huge parameter, which is treated as no intersection.
    if (t < -1e10 || t > 1e10)
    {
      access.SetItem(3, TYPE_NONE);
      return;
    }

    var point = line.PointAt(t);
    // The u and v values are measured along the plane's own X and Y axes from its origin.
    plane.ClosestParameter(point, out double u, out double v);

    access.SetItem(0, point);
    access.SetItem(1, t);
    access.SetItem(2, new Point2d(u, v));

    // Epsilon widens [0, 1] to absorb rounding at the endpoints. With the default inputs, z = -2 +
    // 4t is 0 at t = 0.5, which gives point (0.5, 0.5, 0), plane parameter (0.5, 0.5) and type
    // Interior.
    if (t >= -Epsilon && t <= 1 + Epsilon)
    {
      access.SetItem(3, TYPE_INTERIOR);
      return;
    }

    access.SetItem(3, TYPE_EXTERIOR);
  }
}
