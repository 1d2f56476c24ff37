using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// The CatenaryFromExtremum takes a start and end point and an extremum point, and creates a
/// catenary curve between the start and end points.
/// </summary>
/// <remarks>
/// For simplicity this algorithm relies on the Rhino.Geometry.Curve.CreateCatenaryCurveFromApex.
/// The points are scaled up about the start point before solving, and the resulting curve and
/// apex are scaled back afterwards.
/// </remarks>
[IoId("00000000-c688-47a7-b454-e48402d592c1")]
[Author("EvvaLia")]
public sealed class CatenaryFromExtremum : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryFromExtremum"/> class.
  /// </summary>
  public CatenaryFromExtremum() : base(new Nomen("Catenary From Extremum", "Create a catenary curve between two end points and an extremum point.", "Curve", "Conic", 60))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryFromExtremum"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public CatenaryFromExtremum(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start Point", "Pa", "Start point for catenary curve.").Set(new Point3d(-5, 0, 0));
    inputs.AddPoint("End Point", "Pb", "End point for catenary curve.").Set(new Point3d(5, 0, 0));
    inputs.AddPoint("Extremum", "Ex", "Extremum point which sets the maximum/minimum of the catenary curve.").Set(new Point3d(-3, 0, -8));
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

    // Each input is checked in turn, so only the first invalid one is reported.
    if (!a.IsValid)
      access.AddError("Invalid point.", "The start point must be valid to make a catenary curve.");
    else if (!b.IsValid)
      access.AddError("Invalid point.", "The end point must be valid to make a catenary curve.");
    else if (!c.IsValid)
      access.AddError("Invalid point.", "The extremum point must be valid to make a catenary curve.");
    else if (!gravity.IsValid || gravity.IsTiny())
      access.AddError("Invalid gravity vector.", "The gravity vector must be valid and have a magnitude greater than zero.");
    else
    {
      // Coincident points are reported but do not stop processing.
      access.VerifyNonCoincident(a, b, "start point", "end point");
      access.VerifyNonCoincident(a, c, "start point", "extremum point");
      access.VerifyNonCoincident(b, c, "end point", "extremum point");
      // The solver is given points scaled so the span across gravity is a fixed size, which it
      // handles better than very small or large spans.
      if (!CatenaryMethods.TryGetSolverScale(a, b, gravity, out double solverFactor, out Transform restore))
      {
        // Returning here skips the solve, since start and end lie on one gravity line.
        access.AddError("Degenerate catenary.", "The start and end points may not be aligned with the gravity vector.");
        return;
      }
      // Only the end and extremum points move; the start point is the scaling anchor, so it stays
      // put.
      Point3d bbar = CatenaryMethods.Enlarge(b, a, solverFactor);
      Point3d cbar = CatenaryMethods.Enlarge(c, a, solverFactor);
      // The factor 20 and the true flag are passed straight to the Rhino solver.
      var crv = Curve.CreateCatenaryCurveFromApex(a, bbar, gravity, cbar, true, 20, out Point3d apex, out double extGrav, out double extAx1, out double extAx2);
      if (crv is null)
        access.AddError("Catenary failure.", "No catenary could be found with this extremum. The extremum must lie below both the start and the end point.");
      else
      {
        // The restore transform undoes the scaling about the start point, so the curve and apex
        // return to the input scale.
        crv.Transform(restore);
        apex.Transform(restore);
        access.SetItem(0, crv);
        access.SetItem(1, apex);
      }
    }
  }
}
