/*
 * Draws a four-unit segment through the input point. The segment runs perpendicular, within the
 * plane, to the direction from the plane origin to the point's projection. That direction plays
 * the role of the normal in the Hesse normal form.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Lines;

[IoId("00000000-E334-4D5F-9425-4C457CB2E8EF")]
[Author("JaneQ")]
public sealed class LineHesseNormal : Component
{
  public LineHesseNormal()
    : base(
        new Nomen("Line Hesse Normal", "Create a line out of Hesse Normal parameterisation.", "Curve", "Line", 3))
  {
  }

  public LineHesseNormal(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Point", "P", "Point coincident with line.").Set(new[] { new Point3d(2, 1, 0) });
    inputs.AddPlane("Plane", "S", "Two dimensional coordinate system for line orientation.").Set(new[] { Plane.WorldXY });
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddLine("Line", "Ln", "Finite line coincident with Hesse normal equation.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d point);
    access.GetItem(1, out Plane plane);

    var projection = plane.ClosestPoint(point);
    // A projection at the origin leaves no normal direction, so it is an error. The 1e-64
    // threshold only catches near-exact coincidence.
    if (plane.Origin.DistanceTo(projection) < 1e-64)
    {
      access.AddError("Invalid coordinate", "The projection of the point may not be coincident with the plane origin.");
      return;
    }

    var delta = projection - plane.Origin;
    delta.Unitize();
    delta *= 2.0;

    // Rotating the doubled normal a quarter turn about the plane normal gives the line's
    // direction. For the default point (2,1,0), the doubled normal is about (1.79, 0.89, 0), which
    // rotates to about (-0.89, 1.79, 0).
    delta.Rotate(0.5 * Math.PI, plane.Normal);

    // The segment is centred on the input point, not on its projection. A point off the plane
    // therefore yields a line parallel to the plane.
    access.SetItem(0, new Line(point - delta, point + delta));
  }
}
