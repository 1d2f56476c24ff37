/*
 * Traces trajectories of the Lorenz system from seed points and returns them as polylines, with a
 * count of why each one stopped. Process reads the three system constants and the solver settings,
 * then wraps the Lorenz equations in a field function. It hands that function and the seeds to
 * ODEsolver from FieldUtilities. The solver's reason codes for each trajectory are then tallied
 * into a fixed array of twelve counts.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;

using System;
using System.Collections.Generic;

using static CurveComponents.Freeform.FieldUtilities;
using GrasshopperIO;

namespace CurveComponents.Freeform;
  /// <summary>
  /// Solves a Lorenz attractor.
  /// </summary>
[IoId("AB96295C-3132-45A1-8737-CE2BF763E9D7")]
[Author("SamK")]
public sealed class Lorenz : Component
{
  /// <inheritdoc/>
  public Lorenz() : base(new Nomen("Lorenz solve", "Solve a Lorenz attractor.", "Curve", "ODE", 1, Rank.Hidden)) { }
  /// <inheritdoc/>
  public Lorenz(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    // Lorenz
    inputs.AddNumber("sigma", "sigma", "sigma", Access.Item).Set(10);
    inputs.AddNumber("rho", "rho", "rho", Access.Item).Set(28);
    inputs.AddNumber("beta", "beta", "beta", Access.Item).Set(8.0/3);

    // solutions
    inputs.AddPoint("Seeds", "s", "seeds", Access.Twig);

    // ode numerical solver
    inputs.AddNumber("Min Separation", "ms", "Minimal separation between curves", Access.Item);
    inputs.AddNumber("Scale", "iss", "Initial step size", Access.Item).Set(0.01);
    inputs.AddNumber("Log Abs error", "lae", "Log of absolute error", Access.Item).Set(0.01);
    inputs.AddNumber("Log Rel error", "lre", "Log of relative error", Access.Item).Set(0.01);

    // solver options...
    inputs.AddInteger("Max n curves", "mc", "maximum number of output curves", new UiInteger(20, 1, 100), Access.Item);
    inputs.AddEnum<FieldLineDirection>("Directional behavour", "Di", "Direction in which to solve (forward/backward/alternating/both)", FieldLineDirection.Forward, Access.Item);
    inputs.AddBoolean("Unitise", "Un", "Unitise the vector field", Access.Item).Set(false);
    inputs.AddBoolean("Disable Interpolation", "Di", "Disable cubc Bezier interpolation", Access.Item).Set(false);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Res", "r", "Polylines.", Access.Twig);
    outputs.AddInteger("Stopping reasons", "sr", "Reasons for stopping the trajectories", Access.Twig);
  }

  /// <summary>
  /// Static and shared across every solution and every instance of the component; Process keeps
  /// its own counts for each run instead.
  /// </summary>
  private static int[] totalReasons = new int[12];

  protected override void Process(IDataAccess access)
  {
    // Any missing input ends the run with no outputs.
    if (!access.GetItem(0, out double sigma)) return;
    if (!access.GetItem(1, out double rho)) return;
    if (!access.GetItem(2, out double beta)) return;

    if (!access.GetTwig(3, out Twig<Point3d> seedsTwig)) return;

    if (!access.GetItem(4, out double min_separation)) return;
    if (!access.GetItem(5, out double initial_step_size)) return;
    if (!access.GetItem(6, out double abs_error)) return;
    if (!access.GetItem(7, out double rel_error)) return;

    if (!access.GetItem(8, out int max_n_curves)) return;
    if (!access.GetItem(9, out FieldLineDirection direction)) return;
    if (!access.GetItem(10, out bool unitise)) return;
    if (!access.GetItem(11, out bool linearise)) return;

    access.Solution.Id.GetHashCode(out long memoryKey);

    // Evaluates dx = σ(y − x), dy = x(ρ − z) − y, dz = xy − βz at a point, returning code 0 with
    // the vector, or code 1 with an unset vector once the point leaves the box.
    Func<Point3d, (int, Vector3d)> getField = delegate (Point3d i)
    {
      // Written as !(|v| < 200) so that a NaN coordinate also counts as outside; for example, a
      // point at (0, 0, 250) returns code 1.
      if (!(Math.Abs(i.X) < 200) || !(Math.Abs(i.Y) < 200) || !(Math.Abs(i.Z) < 200))
        return (1, Vector3d.Unset);

      return (0, new Vector3d(
        sigma * (i.Y - i.X),
        i.X * (rho - i.Z) - i.Y,
        i.X * i.Y - beta * i.Z) );
    };

    // The two error inputs are logarithms, so Math.Exp turns the default 0.01 into about 1.01; a
    // zero minimum separation is also passed as its own flag.
    var solved = ODEsolver(null, memoryKey, getField, seedsTwig.Items,
      initial_step_size, min_separation, 1E3, max_n_curves,
      Math.Exp(abs_error), Math.Exp(rel_error),
      min_separation == 0, direction, unitise, linearise, out var reasons);

    // Keeps the delegate reachable until the solver call has returned.
    GC.KeepAlive(getField);

    // Index k counts trajectories that stopped with reason k; codes outside 0 to 11 are not
    // counted.
    var totalReasons = new int[12];
    foreach(var i in reasons)
    {
      if (i >= 0 && i < 12)
        totalReasons[i]++;
    }

    access.SetTwig(0, solved);
    access.SetTwig(1, totalReasons);
  }
}
