/*
 * Builds a SubD from a one-rail sweep. The rail is converted through CurveBroker to a NURBS curve
 * and must be valid. The section twig is converted item by item, nulls are removed, and at least
 * one section must remain. Each failed check adds an error and returns without setting an output.
 * The optional normal is used only when it is present, valid and non-zero, and the sweep is closed
 * exactly when the rail curve is closed.
 */
using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;


namespace SurfaceComponents.SubDs
{
  [IoId("00000000-afc0-4ed8-8958-badac4692502")]
  [Author("ObleDor")]
  public sealed class SubDFromSweep1 : Component
  {
    public SubDFromSweep1() : base(new Nomen("SubD From Sweep 1", "Create a SubD surface from a single rail sweep. (DOESN'T WORK YET)", "Surface", "SubD", 1, (Rank)(-1))) { }

    public SubDFromSweep1(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default rail is an arc from the origin, starting tangent to +Y and ending at (2,2,0).
      // The two default sections are short arcs starting at the rail's start and end points.
      Arc arc_c1 = new(new Point3d(0, 0, 0), new Vector3d(0, 1, 0), new Point3d(2, 2, 0));
      Arc arc_c2 = new(arc_c1.StartPoint, new Vector3d(-1, 0, 1), arc_c1.StartPoint - Vector3d.XAxis);
      Arc arc_c3 = new(arc_c1.EndPoint, new Vector3d(0, 1, -0.5), arc_c1.EndPoint + Vector3d.YAxis);
      ((Parameter)inputs.AddCurve("Rail", "Rl", "Sweep rail curve.")).Set([arc_c1]);
      ((Parameter)inputs.AddCurve("Sections", "Sc", "Sequence of sweep section curves.", Access.Twig)).Set([arc_c2, arc_c3]);

      ((Parameter<bool>)inputs.AddBoolean("Corners", "Cn", "Corner state of SubD sweep.")).Set([false]);
      inputs.AddVector("Normal", "Nr", "Optional normal for roadlike sweep orientations.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on sweep.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<object>(0, out object rail);
      access.GetITwig(1, out ITwig twig_sections);
      access.GetItem<bool>(2, out bool corners);
      bool use_normal = access.GetItem<Vector3d>(3, out Vector3d normal);
      // A zero or invalid vector cannot orient the sweep, so it is treated as if no normal had
      // been supplied.
      if (use_normal && (normal.IsZero || !normal.IsValid))
      {
        use_normal = false;
      }

      // The null-conditional is needed because the broker may return null for input it cannot read
      // as a curve.
      var rail_curve = CurveBroker.ToRhinoCurve(rail)?.ToNurbsCurve();
      if (rail_curve is null || !rail_curve.IsValid)
      {
        access.AddError("Invalid rail curve.", $"The '{access.NameIn(0)}' input must provide a type of curve which can be converted into a valid NURBS curve.");
        return;
      }

      // ToNurbsCurve can return null for a curve it cannot convert. Those entries are removed on
      // the next line rather than raising an error, so one bad section does not stop the sweep.
      var section_curves = CurveBroker.ToRhinoCurves(twig_sections.NonNullItems).ToArray().Convert(c => c.ToNurbsCurve());
      section_curves = section_curves.RemoveAll(c => c is null);

      if (section_curves.Length == 0)
      {
        access.AddError("Insufficient sweep sections.", $"The '{access.NameIn(1)}' input must provide at least one valid sweep section curve.");
        return;
      }

      // Closure follows the rail alone: a closed circle rail produces a closed sweep, and an open
      // arc produces an open one.
      access.SetItem(0, SubD.CreateFromSweep(rail_curve, section_curves, rail_curve.IsClosed, corners, use_normal, normal));
    }
  }
}
