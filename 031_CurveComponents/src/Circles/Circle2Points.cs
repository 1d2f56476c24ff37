using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Create a circle out of a plane and two opposite points.
/// </summary>
[IoId("00000000-5770-4f95-a477-2fdb55b46ea7")]
[Author("ObleDor")]
public sealed class Circle2Points : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="Circle2Points"/> class.
  /// </summary>
  public Circle2Points() : base(new Nomen("Circle 2 Points", "Create a circle out of a plane and two antipodal points.", "Curve", "Conic", 1))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="Circle2Points"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public Circle2Points(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Plane", "Pl", "Plane for circle centre and orientation.").Set(Plane.WorldXY);
    inputs.AddPoint("First Point", "Pa", "First point for circle.").Set(new Point3d(-1, 0, 0));
    inputs.AddPoint("Second Point", "Pb", "Opposite point for circle.").Set(new Point3d(1, 0, 0));
  }

  /// <summary>
  /// Registers all the output parameters for this component.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Circle defined by the plane and the antipodal points.");
  }

  /// <summary>
  /// This is the method that actually does the work.
  /// </summary>
  /// <param name="access">
  /// The DA object is used to retrieve from inputs and store in outputs.
  /// </param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Plane plane);
    access.GetItem(1, out Point3d a);
    access.GetItem(2, out Point3d b);
    // Both points are projected onto the plane, so any offset from it is ignored.
    a = plane.ClosestPoint(a);
    b = plane.ClosestPoint(b);
    // The midpoint of the projected points becomes the centre, and the plane keeps its
    // orientation.
    var center = 0.5 * a + 0.5 * b;
    plane.Origin = center;
    // The radius is the average of the two distances to the centre, which are equal; for points
    // (-1,0,0) and (1,0,0) it is 1.
    var r = 0.5 * center.DistanceTo(a) + 0.5 * center.DistanceTo(b);
    // Coincident projected points give a zero radius.
    access.SetItem(0, new Circle(plane, r));
  }
}
