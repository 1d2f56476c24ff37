using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Create a circle out of three points.
/// </summary>
[IoId("00000000-7d76-4df4-9d79-32f424b26979")]
[Author("ObleDor")]
public sealed class Circle3Points : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="Circle3Points"/> class.
  /// </summary>
  public Circle3Points() : base(new Nomen("Circle 3 Points", "Create a circle out of three non-coincident points.", "Curve", "Conic", 1))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="Circle3Points"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public Circle3Points(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("First Point", "Pa", "First point for circle.").Set(Point3d.Origin);
    inputs.AddPoint("Second Point", "Pb", "Second point for circle.").Set(new Point3d(1, 0, 0));
    inputs.AddPoint("Third Point", "Pc", "Third point for circle.").Set(new Point3d(0, 1, 0));
  }

  /// <summary>
  /// Registers all the output parameters for this component.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Circle defined by the three points.");
    outputs.AddNumber("Radius", "Rd", "Radius of created circle.");
  }

  /// <summary>
  /// This is the method that actually does the work.
  /// </summary>
  /// <param name="access">
  /// The DA object is used to retrieve from inputs and store in outputs.
  /// </param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d a);
    access.GetItem(1, out Point3d b);
    access.GetItem(2, out Point3d c);
    // Collinear points have no circle through them, so they are reported before construction.
    access.VerifyNonColinear(a, b, c, "first point", "second point", "third point");
    // The circle's plane and radius come from the three points; the plane input of other
    // components plays no part here.
    var circle = new Circle(a, b, c);
    access.SetItem(0, circle);
    // The radius is only written when the second output exists, since the output count can differ
    // from the two added above.
    if (Parameters.OutputCount == 2)
      access.SetItem(1, circle.Radius);
  }
}
