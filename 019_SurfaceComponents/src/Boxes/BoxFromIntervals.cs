/*
 * Builds a box from a plane and three intervals, where each interval gives the box extent as
 * coordinates along one plane axis. Process reads the inputs by the indices set up in AddInputs,
 * then passes the box through MakeIncreasing before writing it to the single output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Create a box from interval values.
  /// </summary>
  [IoId("00000000-96F6-4622-BC12-CA4FA0853182")]
  [Author("ObleDor")]
  public sealed class BoxFromIntervals : Component
  {
    /// <summary>
    /// Instance a new <see cref="BoxFromIntervals"/> component.
    /// </summary>
    public BoxFromIntervals()
      : base(new Grasshopper2.UI.Nomen("Box From Intervals", "Create a box out of $(x,y,z)$ intervals.",
        "Surface", "Primitive", 10,
        Grasshopper2.UI.Rank.Important))
    {
    }

    /// <summary>
    /// Instance a new <see cref="BoxFromIntervals"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public BoxFromIntervals(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Plane> plane = inputs.AddPlane(
        "Base Plane", "Pl", "Box base plane.");
      plane.Set(Plane.WorldXY);

      Parameter<Interval> xinterval = inputs.AddInterval(
        "X Interval", "Xi", "Interval along plane x-axis.");
      // With the default intervals [0, 1], [0, 0.5] and [0, 0.25], the plane origin sits at a
      // corner of the box rather than at its centre, and the box measures 1 by 0.5 by 0.25.
      xinterval.Set(new Interval(0.0, 1.0));

      Parameter<Interval> yinterval = inputs.AddInterval(
        "Y Interval", "Yi", "Interval along plane y-axis.");
      yinterval.Set(new Interval(0.0, 0.5));

      Parameter<Interval> zinterval = inputs.AddInterval(
        "Z Interval", "Zi", "Interval along plane z-axis.");
      zinterval.Set(new Interval(0.0, 0.25));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Box", "Bx",
        "Box with the given measurements.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Interval x);
      access.GetItem(2, out Interval y);
      access.GetItem(3, out Interval z);

      var box = new Box(plane, x, y, z);
      // Box is a struct, so the result of MakeIncreasing has to be assigned back to take effect;
      // the input intervals may run from high to low, such as [1, 0], and this step runs before
      // the box is output.
      box = box.MakeIncreasing();

      access.SetItem(0, box);
    }
  }
}
