/*
 * Removes every part of a curve that falls inside a sphere around each input point. The sphere
 * radius is sampled from a field at that point. The curve is first converted to a Rhino curve. The
 * spheres are then applied one after another: for each point, every current fragment is cut at its
 * intersections with that sphere's surface. Only the pieces whose midpoint lies outside the sphere
 * are kept. The kept pieces become the input for the next point, and the fragments left after the
 * last point are output as a twig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-29b8-4e49-a017-88c426688d9e")]
  [Author("ObleDor")]
  public sealed class TrimWithPoints : Component
  {
    public TrimWithPoints() : base(new Nomen("Trim With Points", "Remove parts of a curve near one or more points.", "Curve", "Fragment", 4, Rank.Normal))
    {
    }

    public TrimWithPoints(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to trim.").Set(new Line(-10.0, 0.0, 0.0, 10.0, 0.0, 0.0));
      inputs.AddPoint("Points", "Pt", "Trimming points.", Access.Twig).Set(
        new Point3d(-8.0, 00.0, 0.0),
        new Point3d(-5.0, 00.0, 0.0),
        new Point3d(-2.0, 00.0, 0.0),
        new Point3d(00.0, 00.1, 0.0),
        new Point3d(+2.0, 00.2, 0.0),
        new Point3d(+4.0, 00.3, 0.0),
        new Point3d(+6.0, 00.4, 0.0),
        new Point3d(+8.0, 00.48, 0.0)
      );
      inputs.AddField("Radius", "Rd", "Trimming radius around each point.", new UiNumber(2, 0.5m, 0.1m, 100m));
      inputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Fragments", "Fr", "Trimmed curve fragments.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var cr, out var ccr);
      access.GetTwig<Point3d>(1, out var points);
      access.GetItem(2, out Field field);
      access.GetTolerance(out double tol);

      var crvSect = new List<Curve>();

      // Invalid arguments, just return the curve again
      crvSect.Add(ccr.ConvertToRhinoCurve(cr));
      if (crvSect[0] is null)
      {
        access.AddError("Invalid Curve", "Curve is not a recognised type.");
        // On a failed conversion the original input is echoed back as a single-item twig.
        access.SetTwig(0, Garden.TwigFromOneValue(cr));
        return;
      }

      // Convert to spheres
      foreach (var pt in points.NonNullItems)
      {
        // The floor of 1e-6 keeps the sphere valid when the field returns zero or a negative
        // radius.
        var r = Math.Max(1e-6, field.ScalarAt(pt));
        var sp = new Sphere(pt, r);
        // The comparison is strict, so a point exactly on the sphere surface counts as outside and
        // is kept.
        bool InSphere(Point3d @do) => sp.Center.DistanceTo(@do) < r;

        var srf = sp.ToRevSurface();

        var newSect = new List<Curve>();

        foreach (var crv in crvSect)
        {
          var srfSect = Rhino.Geometry.Intersect.Intersection.CurveSurface(crv, srf, tol, 2.0 * tol);

          // If no intersection take only non-inner bits
          if (srfSect is null || srfSect.Count == 0)
          {
            // Without intersections a fragment is either wholly inside or wholly outside, so
            // testing one point, its mid-domain point, decides it.
            if (!InSphere(crv.PointAt(crv.Domain.Mid)))
            {
              newSect.Add(crv);
            }
            continue;
          }

          // Accumulate parameters of intersections
          var pars = new List<double>();

          pars.Add(crv.Domain.Min);
          foreach (var evt in srfSect)
          {
            // An overlap event contributes both of its end parameters, so the overlapping stretch
            // becomes its own piece and is then tested like the others.
            if (evt.IsPoint)
              pars.Add(evt.ParameterA);
            else
            {
              pars.Add(evt.ParameterA);
              pars.Add(evt.ParameterB);
            }
          }
          pars.Add(crv.Domain.Max);

          pars.Sort();

          // Purge super close parameters
          for (int i = pars.Count - 1; i > 0; i--)
          {
            if (Math.Abs(pars[i] - pars[i - 1]) < 1e-6)
            {
              pars.RemoveAt(i);
            }
          }

          for (int i = 0; i < pars.Count - 1; i++)
          {

            // Each piece is tested at its parameter midpoint. For example, with parameters [0, 3,
            // 7, 10] the pieces are [0,3], [3,7] and [7,10], tested at 1.5, 5 and 8.5.
            if (!InSphere(crv.PointAt(0.5 * pars[i] + 0.5 * pars[i + 1])))
            {
              newSect.Add(crv.Trim(pars[i], pars[i + 1]));
            }
          }
        }

        // Later spheres act on the fragments left by earlier ones, not on the original curve.
        crvSect = newSect;
      }

      access.SetTwig(0, Garden.ITwigFromList(crvSect));
    }
  }
}
