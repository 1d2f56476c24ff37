using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// The CatenaryFromLength takes a start and end point and a length, and creates a catenary
/// curve between the start and end points.
/// </summary>
/// <remarks>
/// For simplicity this algorithm relies on the
/// Rhino.Geometry.Curve.CreateCatenaryCurveFromLength. The points and the length are scaled
/// up about the start point before solving, and the resulting curve and apex are scaled back
/// afterwards. When the length does not exceed the distance between the points, a straight
/// line is output instead.
/// </remarks>
[IoId("00000000-a9c6-4cb1-8f08-50a66f112603")]
[Author("EvvaLia")]
public sealed class CatenaryFromLength : Component
{
  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryFromLength"/> class.
  /// </summary>
  public CatenaryFromLength() : base(new Nomen("Catenary From Length", "Create a catenary curve between two points and a specified length.", "Curve", "Conic", 60))
  { }

  /// <summary>
  /// Initializes a new instance of the <see cref="CatenaryFromLength"/> class.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize this component.</param>
  public CatenaryFromLength(IReader reader) : base(reader)
  { }

  /// <summary>
  /// Registers all the input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start Point", "Pa", "Start point for catenary curve.").Set(new Point3d(-5, 0, 0));
    inputs.AddPoint("End Point", "Pb", "End point for catenary curve.").Set(new Point3d(5, 0, 0));
    inputs.AddNumber("Length", "Ln", "Length of catenary curve. The length should be larger than the distance from the start point to the end point.").Set(20.0);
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
    access.GetItem(2, out double length);
    access.GetItem(3, out Vector3d gravity);

    if (!a.IsValid)
      access.AddError("Invalid point.", "The start point must be valid to make a catenary curve.");
    else if (!b.IsValid)
      access.AddError("Invalid point.", "The end point must be valid to make a catenary curve.");
    else if (!gravity.IsValid || gravity.IsTiny())
      access.AddError("Invalid gravity vector.", "The gravity vector must be valid and have a magnitude greater than zero.");
    else
    {
      // Coincident end points are reported but do not stop processing.
      access.VerifyNonCoincident(a, b, "start point", "end point");
      // Only NaN and similar values are rejected here; zero or negative lengths fall into the taut
      // branch below.
      if (!RhinoMath.IsValidDouble(length))
        access.AddError("Invalid length.", "The catenary length must be valid and greater than zero.");
      else
      {
        var distance = a.DistanceTo(b);
        // A length no longer than the span cannot sag, so a straight line and its midpoint stand
        // in for the curve and apex.
        if (length <= distance)
        {
          access.AddWarning("Taut Chain", "The catenary length must be greater than the distance between the start and end points. Setting length to minimum viable distance.");
          access.SetItem(0, new Line(a, b));
          access.SetItem(1, 0.5 * a + 0.5 * b);
        }
        else if (!CatenaryMethods.TryGetSolverScale(a, b, gravity, out double solverFactor, out Transform restore))
          access.AddError("Degenerate catenary.", "The start and end points may not be aligned with the gravity vector.");
        else
        {
          Point3d bbar = CatenaryMethods.Enlarge(b, a, solverFactor);
          // The length is scaled by the same factor as the points, which keeps its ratio to the
          // span unchanged.
          var crv = Curve.CreateCatenaryCurveFromLength(a, bbar, gravity, solverFactor * length, true, 20, out Point3d apex, out double extGrav, out double extAx1, out double extAx2);
          if (crv is null)
          {
            // On failure the straight line and midpoint are still output alongside the error.
            access.AddError("Catenary failure.", "No catenary could be found for these points and this length.");
            access.SetItem(0, new Line(a, b));
            access.SetItem(1, 0.5 * a + 0.5 * b);
          }
          else if (extGrav <= 0)
            access.AddError("Catenary failure.", "The catenary solver settled on an inverted curve. The length is too large compared to the distance between the start and end points.");
          else
          {
            // The restore transform undoes the scaling about the start point.
            crv.Transform(restore);
            apex.Transform(restore);
            access.SetItem(0, crv);
            access.SetItem(1, apex);
          }
        }
      }
    }
  }
}
