/*
 * Builds one curve from a twig of control points, a degree and a periodic flag, and writes it to
 * output 0. Null points are dropped, and fewer than two points is an error. The degree is clamped
 * first to 1..11 and then to the point count minus one. Degree 1 gives a polyline, closed by
 * repeating its first point when periodic is set; higher degrees are passed to NurbsCurve.Create.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [Author("SamK")]
  [IoId("00000000-BF8E-455A-8D11-F53CC483BF52")]
  public sealed class CurveFromPoints : Component
  {
    public CurveFromPoints()
      : base(new Nomen("Curve From Points", "Create a curve out of a sequence of control points.",
          "Curve", "Freeform", 1, Rank.Vital)) { }

    public CurveFromPoints(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Four points on a unit square in the XY plane, ordered as a Z shape rather than around the
      // square.
      var defaultPts = new[]
      {
              new Point3d(0.0, 0.0, 0.0),
              new Point3d(1.0, 0.0, 0.0),
              new Point3d(0.0, 1.0, 0.0),
              new Point3d(1.0, 1.0, 0.0),
            };

      inputs.AddPoint("Control Points", "Cp", "Curve control point locations.", Access.Twig)
        .Set(defaultPts);
      inputs.AddInteger("Degree", "Dg", "Curve degree.", new UiInteger(3, 1, 11));
      // The default is a single false, so the curve is clamped unless this input is changed.
      inputs.AddBoolean("Periodic", "Pr", "Create a periodic curve out of the points.", ("Periodic", "The control-points at the ends are duplicated and the curve connects with itself to form a closed loop."), ("Clamped", "The curve terminates exactly at the first and last control points."))
        .Set(new bool[1]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Curve defined by a set of control points.");
    }

    protected override void Process(IDataAccess access)
    {
      // Collect input
      access.GetTwig(0, out Twig<Point3d> pTwig);
      access.GetItem(1, out int degree);

      var periodic = false;
      // The periodic flag is read only when the component reports at least three inputs; otherwise
      // it stays false.
      if (access.CountIn >= 3)
      {
        access.GetItem(2, out periodic);
      }

      // Process
      var pts = pTwig.NonNullItems.ToArray();
      if (pts.Length < 2)
      {
        access.AddError("Insufficient control points.", "A curve requires at least two control points.");
        return;
      }

      access.RectifyDomain(ref degree, (1, 11), nameof(degree));
      // Example: four points allow at most degree 3, so a requested degree 5 is lowered to 3 with
      // a warning.
      var maxDeg = pts.Length - 1;
      if (degree > maxDeg)
      {
        access.AddWarning("Invalid curve degree.", $"A curve with {pts.Length} control points may not have a degree higher than {maxDeg}.");
        degree = maxDeg;
      }

      if (pts.Length == 2)
      {
        access.SetItem(0, new Line(pts[0], pts[1]));
      }

      // For control points curve, always try to return polyline curve if
      // possible
      if (degree == 1)
      {
        var polyLine = new Polyline(pts);
        // Appending the first point only when the ends differ avoids a duplicate vertex when the
        // points already form a loop.
        if (periodic && !polyLine.IsClosed)
        {
          polyLine.Add(polyLine[0]);
        }

        access.SetItem(0, polyLine);
        return;
      }

      var nCurve = Rhino.Geometry.NurbsCurve.Create(periodic, degree, pts);

      // Set output
      access.SetItem(0, nCurve);
    }
  }
}
