/*
 * Builds a SubD from a two-rail sweep, following the same pattern as the one-rail version. Each
 * rail is converted to a NURBS curve and checked in turn, and the first invalid rail stops
 * processing with an error naming that rail's input. The section twig is converted with nulls
 * removed and must leave at least one curve. The sweep is closed only when both rails are closed.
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
  [IoId("00000000-90c9-4dcf-8c76-fa233723bc3c")]
  [Author("ObleDor")]
  public sealed class SubDFromSweep2 : Component
  {
    public SubDFromSweep2() : base(new Nomen("SubD From Sweep 2", "Create a SubD surface from a double rail sweep. (DOESN'T WORK YET)", "Surface", "SubD", 1, (Rank)(-1))) { }

    public SubDFromSweep2(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      Arc arc_c1 = new(new Point3d(0, 0, 0), new Vector3d(0, 1, 0), new Point3d(2, 2, 0));
      // The second rail is a straight line at x = -1 running from y = 0 to y = 3. The two default
      // sections are arcs bridging the first rail's start (the origin) to (-1,0,0), and its end
      // (2,2,0) to (-1,3,0), so each section touches both rails.
      Line line_r2 = new(new Point3d(-1, 0, 0), new Point3d(-1, 3, 0));
      Arc arc_c2 = new(arc_c1.StartPoint, Vector3d.ZAxis, line_r2.From);
      Arc arc_c3 = new(arc_c1.EndPoint, new Vector3d(-1, 1, -0.5), line_r2.To);
      ((Parameter)inputs.AddCurve("Rail 1", "R1", "First sweep rail curve.")).Set([arc_c1]);
      ((Parameter)inputs.AddCurve("Rail 2", "R2", "Second sweep rail curve.")).Set([line_r2]);
      ((Parameter)inputs.AddCurve("Sections", "Sc", "Sequence of sweep section curves.", Access.Twig)).Set([arc_c2, arc_c3]);

      ((Parameter<bool>)inputs.AddBoolean("Corners", "Cn", "Corner state of SubD sweep.")).Set([false]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("SubD Surface", "Sd", "Subdivision surface based on sweep.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<object>(0, out object rail1);
      access.GetItem<object>(1, out object rail2);
      access.GetITwig(2, out ITwig twigSections);
      access.GetItem<bool>(3, out bool corners);

      var rail1Curve = CurveBroker.ToRhinoCurve(rail1)?.ToNurbsCurve();
      // The first rail is checked before the second is read, so when both rails are bad only the
      // error for the first is reported.
      if (rail1Curve is null || !rail1Curve.IsValid)
      {
        access.AddError("Invalid rail curve.", $"The '{access.NameIn(0)}' input must provide a type of curve which can be converted into a valid NURBS curve.");
        return;
      }

      var rail2Curve = CurveBroker.ToRhinoCurve(rail2)?.ToNurbsCurve();
      if (rail2Curve is null || !rail2Curve.IsValid)
      {
        // Uses NameIn(1) so the message names the second rail's input rather than the first.
        access.AddError("Invalid rail curve.", $"The '{access.NameIn(1)}' input must provide a type of curve which can be converted into a valid NURBS curve.");
        return;
      }

      var section_curves = CurveBroker.ToRhinoCurves(twigSections.NonNullItems).ToArray().Convert(c => c.ToNurbsCurve());
      // Sections that fail NURBS conversion are silently dropped; only an empty result is treated
      // as an error.
      section_curves = section_curves.RemoveAll(c => c is null);

      if (section_curves.Length == 0)
      {
        access.AddError("Insufficient sweep sections.", $"The '{access.NameIn(2)}' input must provide at least one valid sweep section curve.");
        return;
      }

      // The closed flag needs both rails closed. For example, a closed circle paired with an open
      // line gives false.
      access.SetItem(0, SubD.CreateFromSweep(rail1Curve, rail2Curve, section_curves, rail1Curve.IsClosed && rail2Curve.IsClosed, corners));
    }
  }
}
