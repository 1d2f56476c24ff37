using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;

using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle from axis line component.
  /// </summary>
  [IoId("00000000-6175-4C31-894A-9C23593CCD11")]
  [Author("ObleDor")]
  public sealed class RectangleFromAxis : Component
  {
    /// <summary/>
    public RectangleFromAxis() : base(new Nomen("Rectangle From Axis", "Create a rectangle out of a central axis line.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFromAxis(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddLine("Axis Line", "Ln", "Central axis of retangle.").Set(new Line(-2,0,0, 2,1,0));
      inputs.AddNumber("Width", "Wi", "Width of entire rectangle.").Set(1);
      inputs.AddVector("Normal", "Nr", "Normal cue for rectangle plane.").Set(Vector3d.ZAxis);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle around axial line.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Line axis);
      access.GetItem(1, out double width);
      access.GetItem(2, out Vector3d normal);

      // The normal is only a hint. It is checked before it is used to build the plane.
      access.VerifyNonZeroVector(normal, "Normal hint"); // Will trigger an error for zero vectors
      // A normal parallel to the axis would leave the plane's Y direction undefined.
      access.VerifyNonParallel(axis.Direction, normal, 1e-12, "axis", "normal"); // Will trigger an error for parallel vectors

      var plane = new Plane(axis.From, axis.Direction, normal);
      // The plane is rebuilt from its own Z axis, so Y becomes exactly perpendicular to the axis.
      // The normal input may be slanted.
      plane = new Plane(axis.From, axis.Direction, plane.ZAxis); // cross product order may be side-effectful; enforce it correctly

      // X runs along the full axis length, and Y is centred on it. A width of 1 spans -0.5..0.5,
      // so the axis stays the middle line.
      var rectangle = new Rectangle3d(plane, new Interval(0, axis.Length), new Interval(-width / 2.0 ,width / 2.0));

      access.SetItem(0, rectangle);
    }
  }
}
