/*
 * Turns a rectangle and an elevation interval into a box: the rectangle supplies the plane and the
 * x and y extents, and the interval supplies the extent along that plane's z-axis.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using GrasshopperIO;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Create a box out of a rectangle and an elevation.
  /// </summary>
  [IoId("00000000-A8C7-4230-84B4-DA8DC07BCD89")]
  [Author("ObleDor")]
  public sealed class BoxFromRectangle : Component
  {
    /// <summary>
    /// Instance a new <see cref="BoxFromRectangle"/> component.
    /// </summary>
    public BoxFromRectangle()
      : base(new Grasshopper2.UI.Nomen("Box From Rectangle", "Create a box from an XY rectangle and an elevation interval.",
        "Surface", "Primitive", 10,
        Grasshopper2.UI.Rank.Important))
    {
    }

    /// <summary>
    /// Instance a new <see cref="BoxFromRectangle"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public BoxFromRectangle(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Rectangle3d> rectangle = inputs.AddRectangle(
        "Rectangle", "Rc", "Rectangle with the box extremes in the XY directions.");
      rectangle.Set(new Rectangle3d(Plane.WorldXY, 1.0, 1.0));

      Parameter<Interval> elevation = inputs.AddInterval(
        "Elevation", "El", "Elevation of the box extremes in the Z direction.");
      // The default 1 by 1 rectangle on WorldXY with elevation [-1, 1] yields a 1 x 1 x 2 box that
      // reaches equally above and below the rectangle.
      elevation.Set(new Interval(-1.0, 1.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Box", "Bx",
        "Box based on rectangle and elevation.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rectangle3d rectangle);
      access.GetItem(1, out Interval elevation);

      // The elevation is measured along the rectangle plane's normal, not the world Z axis, so a
      // tilted rectangle gives a tilted box; the rectangle's X and Y intervals are already in that
      // plane's coordinates.
      var box = new Box(rectangle.Plane, rectangle.X, rectangle.Y, elevation);
      box = box.MakeIncreasing();

      access.SetItem(0, box);
    }
  }
}
