using System;
using System.Runtime.InteropServices;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.UI;

namespace CurveComponents.Circles;

/// <summary>
/// Make a circle tangent to three existing circles.
/// </summary>
/// <remarks>Tangents aren't unique, and this algorithm is hardwired to try to build a circle
/// around the first input. Inside vs. outside is controlled by the fourth, fifth and sixth
/// inputs, respectively. True (the default) gives interior, False gives exterior.
/// No attempt is made at determining whether tangency is internal or external. External
/// tangency can lead to ill-defined solutions where the contact is a single point or
/// multiple points at a distance.</remarks>
[IoId("00000000-3132-45a1-8737-ce2bf763e9d2")]
[Author("ObleDor")]
public sealed class ApollonianCircle : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="ApollonianCircle"/> class.
  /// </summary>
  public ApollonianCircle() : base(new Nomen("Apollonian Circle", "Create a circle tangent to three existing circles.", "Curve", "Conic", 10))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="ApollonianCircle"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public ApollonianCircle(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCircle("First Circle", "Ca", "First tangent circle.").Set(new Circle(new Point3d(0, 0, 0), 1));
    inputs.AddCircle("Second Circle", "Cb", "Second tangent circle.").Set(new Circle(new Point3d(3, 0, 0), 1));
    inputs.AddCircle("Third Circle", "Cc", "Third tangent circle.").Set(new Circle(new Point3d(1, 4, 0), 2));
    inputs.AddBoolean("First State", "Ia", "Inside or outside state of the first tangent circle.", ("Interior", "Create the Apollonian circle inside the first input."), ("Exterior", "Create the Apollonian circle outside the first input")).Set(true);
    inputs.AddBoolean("Second State", "Ib", "Inside or outside state of the second tangent circle.", ("Interior", "Create the Apollonian circle inside the second input."), ("Exterior", "Create the Apollonian circle outside the second input")).Set(true);
    inputs.AddBoolean("Third State", "Ic", "Inside or outside state of the third tangent circle.", ("Interior", "Create the Apollonian circle inside the third input."), ("Exterior", "Create the Apollonian circle outside the third input")).Set(true);
  }

  /// <summary>
  /// Registers all the output parameters for this component.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Apollonian circle.");
  }

  /// <summary>
  /// This is the method that actually does the work.
  /// </summary>
  /// <param name="access">
  /// The DA object is used to retrieve from inputs and store in outputs.
  /// </param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Circle circleA);
    access.GetItem(1, out Circle circleB);
    access.GetItem(2, out Circle circleC);
    access.GetItem(3, out bool inside0);
    access.GetItem(4, out bool inside1);
    access.GetItem(5, out bool inside2);
    // Three collinear centres give no plane to solve in, so the centres are checked before the
    // plane is built from them.
    access.VerifyNonColinear(circleA.Center, circleB.Center, circleC.Center, "first centre", "second centre", "third centre");
    var context = new ConversionContext();
    // The solver works in 2D, so all three circles are expressed in the plane through their
    // centres and the result is mapped back with PointAt.
    context.plane = new Plane(circleA.Center, circleB.Center, circleC.Center);
    var tuple0 = ToLocalCircle(circleA, ref context);
    var tuple1 = ToLocalCircle(circleB, ref context);
    var tuple2 = ToLocalCircle(circleC, ref context);
    // The returned z is the radius of the new circle in the same units as the inputs, since the
    // plane axes are unit length.
    var tup = Apollonius(tuple0, tuple1, tuple2, inside0, inside1, inside2);
    access.SetItem(0, new Circle(context.plane.PointAt(tup.x, tup.y), tup.z));
  }

  /// <summary>
  /// Calculate the circle that is tangent to three other circles.
  /// </summary>
  /// <param name="a">The position of the first circle as x and y components,
  /// and the circle's radius as a z component.</param>
  /// <param name="b">The position of the second circle as x and y components,
  /// and the circle's radius as a z component.</param>
  /// <param name="c">The position of the third circle as x and y components,
  /// and the circle's radius as a z component.</param>
  /// <param name="inA">True for the new circle to be internally tangent to the first.</param>
  /// <param name="inB">True for the new circle to be internally tangent to the second.</param>
  /// <param name="inC">True for the new circle to be internally tangent to the third.</param>
  /// <returns>The position and radius of the new circle as a tuple.</returns>
  public static (double x, double y, double z) Apollonius((double x, double y, double z) a, (double x, double y, double z) b, (double x, double y, double z) c, bool inA, bool inB, bool inC)
  {
    // Each sign picks which tangency is solved for that circle: +1 for interior, -1 for exterior.
    int sign0 = inA ? 1 : -1;
    int sign1 = inB ? 1 : -1;
    int sign2 = inC ? 1 : -1;
    // Subtracting the tangency equation of the first circle from the second cancels the squared
    // terms, leaving a linear equation in x, y and the new radius.
    double a1 = 2 * b.x - 2 * a.x;
    double a2 = 2 * b.y - 2 * a.y;
    double a3 = a.x * a.x - b.x * b.x + a.y * a.y - b.y * b.y - a.z * a.z + b.z * b.z;
    double a4 = 2 * sign1 * b.z - 2 * sign0 * a.z;
    // The same subtraction of the second circle from the third gives the second linear equation.
    double b1 = 2 * c.x - 2 * b.x;
    double b2 = 2 * c.y - 2 * b.y;
    double b3 = b.x * b.x - c.x * c.x + b.y * b.y - c.y * c.y - b.z * b.z + c.z * c.z;
    double b4 = 2 * sign2 * c.z - 2 * sign1 * b.z;
    // Dividing by a1 fails when the first two centres share an x coordinate in the local plane,
    // giving infinities or NaN.
    double w12 = a2 / a1;
    double w13 = a3 / a1;
    double w14 = a4 / a1;
    double w22 = b2 - b1 * w12;
    double w23 = b3 - b1 * w13;
    double w24 = b4 - b1 * w14;
    // P and Q express y as P + Q·r, and M and N below express x as M + N·r, where r is the unknown
    // radius.
    double P = -w23 / w22;
    double Q = w24 / w22;
    double M = -w12 * P - w13;
    double N = w14 - w12 * Q;
    // Substituting x and y back into the first circle's equation leaves a quadratic A·r² + Dx·r +
    // Dy = 0 in the radius.
    double A = N * N + Q * Q - 1;
    double Dx = 2 * M * N - 2 * N * a.x + 2 * P * Q - 2 * Q * a.y + 2 * sign0 * a.z;
    double Dy = a.x * a.x + M * M - 2 * M * a.x + P * P + a.y * a.y - 2 * P * a.y - a.z * a.z;
    // A negative discriminant gives NaN from the square root, and A of zero divides by zero;
    // neither is caught here.
    double disc = Dx * Dx - 4 * A * Dy;
    // Only the root with the negative square root is taken, so one of the two possible tangent
    // circles is ever returned.
    double tt = (-Dx - Math.Sqrt(disc)) / (2 * A);
    double x1 = M + N * tt;
    double y1 = P + Q * tt;
    return (x: x1, y: y1, z: tt);
  }

  /// <summary>
  /// Convert a Rhinoceros circle to a modified Apollonius circle.
  /// </summary>
  /// <param name="circle">A Rhino circle.</param>
  /// <param name="context">The stuff we need for conversion.</param>
  /// <returns>The original circle converted to an Apollonius circle.</returns>
  static (double x, double y, double z) ToLocalCircle(Circle circle, ref ConversionContext context)
  {
    // ClosestParameter gives the centre's coordinates along the plane's X and Y axes.
    context.plane.ClosestParameter(circle.Center, out double x, out double y);
    // The radius is made positive so that the sign flags alone decide the tangency side.
    return (x, y, Math.Abs(circle.Radius));
  }

  /// <summary>
  /// Support data structure for the ToLocalCircle() method.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  struct ConversionContext
  {
    /// The plane through the centres of the three input circles.
    public Plane plane;
  }
}
