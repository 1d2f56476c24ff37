using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// The CatenaryThroughPoint takes a start and end point and creates a catenary curve between
/// them passing through a third point.
/// </summary>
/// <remarks>
/// For simplicity this algorithm relies on the Rhino.Geometry.Curve.CreateCatenaryCurveThroughPoint.
/// The points are scaled up about the start point before solving, and the resulting curve and
/// apex are scaled back afterwards.
/// </remarks>
[IoId("00000000-27ca-461d-83f9-97b5bfdf4968")]
[Author("EvvaLia")]
public sealed class CatenaryThroughPoint : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryThroughPoint"/> class.
  /// </summary>
  public CatenaryThroughPoint() : base(new Nomen("Catenary Through Point", "Create a catenary curve between two end points and an intermediate point.", "Curve", "Conic", 60))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryThroughPoint"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public CatenaryThroughPoint(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start Point", "Pa", "Start point for catenary curve.").Set(new Point3d(-5, 0, 0));
    inputs.AddPoint("End Point", "Pb", "End point for catenary curve.").Set(new Point3d(5, 0, 0));
    inputs.AddPoint("Through Point", "Tp", "Point through which the catenary curve should pass.").Set(new Point3d(-3.5, 0, -4.5));
    inputs.AddVector("Gravity", "Gr", "Direction of gravity.").Set(-Vector3d.ZAxis);
  }

  /// <summary>
  /// Registers all the output parameters for this component.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Catenary", "Ct", "NURBS curve representing the catenary.");
    outputs.AddPoint("Apex", "Ap", "The apex of the catenary curve.");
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
    access.GetItem(3, out Vector3d gravity);

    if (!a.IsValid)
      access.AddError("Invalid point.", "The start point must be valid to make a catenary curve.");
    else if (!b.IsValid)
      access.AddError("Invalid point.", "The end point must be valid to make a catenary curve.");
    else if (!c.IsValid)
      access.AddError("Invalid point.", "The through point must be valid to make a catenary curve.");
    else if (!gravity.IsValid || gravity.IsTiny())
      access.AddError("Invalid gravity vector.", "The gravity vector must be valid and have a magnitude greater than zero.");
    else
    {
      // Coincident points are reported but do not stop processing.
      access.VerifyNonCoincident(a, b, "start point", "end point");
      access.VerifyNonCoincident(a, c, "start point", "through point");
      access.VerifyNonCoincident(b, c, "end point", "through point");
      // The solver is given points scaled so the span across gravity is a fixed size.
      if (!CatenaryMethods.TryGetSolverScale(a, b, gravity, out double solverFactor, out Transform restore))
      {
        access.AddError("Degenerate catenary.", "The start and end points may not be aligned with the gravity vector.");
        // Returning here skips the solve, since start and end lie on one gravity line.
        return;
      }
      // The start point is the scaling anchor, so only the end and through points are enlarged.
      Point3d bbar = CatenaryMethods.Enlarge(b, a, solverFactor);
      Point3d cbar = CatenaryMethods.Enlarge(c, a, solverFactor);
      // The factor 20 and the true flag are passed straight to the Rhino solver.
      var crv = Curve.CreateCatenaryCurveThroughPoint(a, bbar, gravity, cbar, true, 20, out Point3d apex, out double extGrav, out double extAx1, out double extAx2);
      if (crv is null)
        access.AddError("Catenary failure.", "No catenary could be found through this point. The through point must lie below the line between the start and end points, and between them along the direction of that line.");
      else
      {
        // The restore transform undoes the scaling about the start point, returning the curve and
        // apex to the input scale.
        crv.Transform(restore);
        apex.Transform(restore);
        access.SetItem(0, crv);
        access.SetItem(1, apex);
      }
    }
  }
}
