/*
 * Traces a polyline through a vector field from a start point, using the points yielded by the
 * field's Trace under the chosen solver and angle limit. Tracing stops when the accumulated length
 * reaches the maximum, when the path returns near its start, or when Trace yields no more points.
 */
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
namespace VectorComponents.Fields;

/// <summary>
/// Component taht represents field lines.
/// </summary>
[IoId("00000000-3125-44e1-be8a-5dbefdef24a1")]
[Author("ObleDor")]
public sealed class FieldLine : Component {
  public FieldLine()
    : base(new Nomen("Field Trajectory", "Trace a trajectory through a vector field starting at a point.", 
        "Vector", "Field", 10)) {
  }
  public FieldLine(IReader reader) : base(reader) {
  }
  protected override void AddInputs(InputAdder inputs) {
    inputs.AddField("Field", "Fl", "Field to measure.")
      .Set(new SimplexVectorField(Plane.WorldXY, 2, 1.0, 0.5, 5.0, 0.5));
    inputs.AddPoint("Point", "Pt", "Start of trajectory.").Set(Point3d.Origin);
    inputs.AddAngle("Angle", "An", "Maximum allowed angle between adjacent trajectory segments.")
      .Set(Angle.FromDegrees(5.0));
    inputs.AddNumber("Length", "Ln", "Maximum allowed length of trajectory.").Set(100.0);
    inputs.AddEnum("Solver", "Sl", "Differential solver to use while sampling the trajectory.",
      DifferentialSolver.RungeKutta4);
  }
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddCurve("Trajectory", "Tj", "Trajectory curve.");
  }
  protected override void Process(IDataAccess access) {
    access.GetItem(0, out Field field);
    access.GetItem(1, out Point3d start);
    access.GetItem(2, out Angle maximum);
    access.GetItem(3, out double length);
    access.GetItem(4, out DifferentialSolver solver);
    var curve = new Polyline();
    curve.Add(start);
    var last = start;
    var closed = false;
    foreach (var point in field.Trace(start, maximum, solver)) {
      // Cancellation is checked once per traced point.
      access.Solution.Token.ThrowIfCancellationRequested();

      // Simple closed-curve detection algorithm.
      var distance = point.DistanceTo(curve.First);
      if (closed) {
        if (distance < 1.0e-1) {
          break;
        }
      } else {
        if (distance > 1.0e-1) {
          closed = true;
        }
      }

      var fragment = last.DistanceTo(point);
      // The last segment is shortened to use exactly the remaining length. For example, with 3
      // units left and a 5-unit step, the point 0.6 of the way along the step is added.
      if (fragment >= length) {
        var direction = point - last;
        curve.Add(last + (direction * (length / fragment)));
        break;
      }

      length -= fragment;
      curve.Add(point);
      last = point;
    }

    // A curve holding only the start point is not output.
    if (curve.Count > 1) {
      access.SetItem(0, curve);
    }
  }
}
