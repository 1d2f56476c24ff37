/*
 * Breaks a rectangle into its base plane and the two intervals that measure it along the plane's x
 * and y axes, all read directly from Rectangle3d.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-a7b6-4c6b-86f7-fdfd443bd0be")]
[Author("ObleDor")]
public sealed class DissectRectangle : Component
{
  public DissectRectangle()
    : base(new Nomen("Dissect Rectangle", "Dissect a rectangle into its core properties.", "Curve", "Polygon", 21))
  { }

  public DissectRectangle(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default rectangle is centred on the world origin, 2 wide and 4 tall, so it dissects into
    // WorldXY, [-1, 1] and [-2, 2].
    inputs.AddRectangle("Rectangle", "Rc", "Rectangle to dissect.").Set(new Rectangle3d(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-2.0, 2.0)));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPlane("Base Plane", "Pl", "Base plane representing both the location and the orientation of the rectangle.");
    outputs.AddInterval("X Size", "X", "Interval of rectangle interior along the base plane's x-axis.");
    outputs.AddInterval("Y Size", "Y", "Interval of rectangle interior along the base plane's y-axis.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rectangle3d rectangle);

    // The intervals are plane coordinates and need not start at zero, so the plane origin is not
    // necessarily a corner of the rectangle.
    access.SetItem(0, rectangle.Plane);
    access.SetItem(1, rectangle.X);
    access.SetItem(2, rectangle.Y);
  }
}
