/*
 * Defines a component, marked obsolete, that intersects a curve with a surface-like value and
 * reports the hit count, points, curve loci and surface loci. Process converts the curve to a
 * Rhino curve. It converts the surface input to either a Rhino surface or a Brep, sending SubDs
 * and unrecognised values through Brep conversion. Surfaces go through Rhino's curve-surface
 * intersection and Breps through curve-Brep intersection. The points feed the outputs directly.
 * Curve parameters that are missing or mismatched, and all surface loci, are found by
 * closest-point queries on the original inputs through their assistants.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Assistants;
using Grasshopper2.Types.Shapes;

using Grasshopper2.Components;

namespace IntersectComponents.Physical
{

  [IoId("00000000-3400-4adf-9e8f-a86d8c87511a")]
  [Author("ObleDor")]
  [Obsolete]
  public sealed class CurveSurfaceIntersection_Obsolete : Component, IPinCushion
  {

    public CurveSurfaceIntersection_Obsolete() : base
    (
      new Nomen
      (
        "Curve-Surface",
        "Find the intersection points between a curve and a surface.",
        "Intersect",
        "Intersection",
        5,
        Rank.Obscure,
        null
      )
    )
    {
    }

    public CurveSurfaceIntersection_Obsolete(IReader reader) : base(reader) { }


    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve
      (
        "Curve",
        "Cr",
        "Curve for intersection.",
        Access.Item
      )
      .Set(new Line(0, 0, 0, 10, 10, 10));

      inputs.AddSurface
      (
        "Surface",
        "Sf",
        "Surface for intersection.",
        Access.Item
      )
      .Set(new Sphere(Point3d.Origin, 5));
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger
      (
        "Count",
        "Nx",
        "Number of intersections found.",
        Access.Item
      );

      outputs.AddPoint
      (
        "Point",
        "Pt",
        "All intersection points.",
        Access.Twig
      );

      outputs.AddCurveLocus
      (
        "Curve Loci",
        "Lc",
        "Loci of all intersections on the curve.",
        Access.Twig
      );

      outputs.AddSurfaceLocus
      (
        "Surface Loci",
        "Ls",
        "Loci of all intersections on the surface.",
        Access.Twig
      );
    }


    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {

      access.GetItemWithCurveAssistant(0, out var _curve, out var curveAssistant);
      access.GetItemWithSurfaceAssistant(1, out var surface, out var surfaceAssistant);
      access.GetTolerance(out double tol);
      access.RectifyNonNegative(ref tol, "tolerance");

      var curve = curveAssistant.ConvertToRhinoCurve(_curve);
      if (curve is null)
      {
        access.AddError("Invalid Curve", "Curve data could not be converted into a standard Rhino curve.");
        return;
      }

      Line _line = default;
      Triangle _tri = default;
      Rectangle3d _rect = default;
      Polyline _poly = default;
      Circle _circ = default;
      Arc _arc = default;
      Curve _gcrv = default;
      // ctype is read only in the Surf branch below, where it picks out Line and Triangle inputs.
      var ctype = CurveBroker.CastOrConvert(_curve, out _line, out _tri, out _rect, out _poly, out _circ, out _arc, out _gcrv);

      var stype = SurfaceBroker.CastOrConvert(surface, out var surf, out var brep, out var subd);
      if (stype == SurfaceLikeType.SubD)
      {
        // A SubD is turned into a Brep and handled by the Brep branch; if the conversion fails,
        // Process stops with an error.
        brep = SubDSurfaceAssistant.RiskyButCachedBrepConversion(subd);
        if (brep == null)
        {
          access.AddError("Invalid SubD", "SubD could not be converted into a Rhino compliant surface.");
          return;
        }
        stype = SurfaceLikeType.Brep;

      }
      else if (stype == SurfaceLikeType.None)
      {
        // Values the broker does not recognise are converted to a Brep by their assistant and take
        // the Brep branch.
        brep = surfaceAssistant.ConvertToBrep(surface);
        stype = SurfaceLikeType.Brep;
      }

      Point3d[] _ps = null;
      double[] _ts = null;
      
      switch (stype)
      {
        case SurfaceLikeType.Surf:
          {

            // The point and overlap tolerances are both the input tolerance. PointA and ParameterA
            // come from the curve side of each event.
            var x = Intersection.CurveSurface(curve, surf, tol, tol);
            _ps = new Point3d[x.Count];
            _ts = new double[x.Count];

            for (int i = 0; i < x.Count; i++)
            {
              _ps[i] = x[i].PointA;
              _ts[i] = x[i].ParameterA;
            }

            // For Line and Triangle inputs the Rhino curve parameters are dropped. This makes the
            // fallback below measure parameters on the original value through its assistant.
            if(ctype == CurveType.Line || ctype == CurveType.Triangle)
              _ts = null;

            break;
          }
        case SurfaceLikeType.Brep:
          {
            // Only the intersection points are kept; overlap curves are discarded and no curve
            // parameters are produced, so the fallback below always runs for Breps.
            Intersection.CurveBrep(curve, brep, tol, out var _, out _ps);
            break;
          }
      }

      // This check also covers a classification that matched neither branch, which leaves _ps
      // null. In that case the count is 0 and all three twigs are set empty.
      if (_ps.IsNullOrEmpty())
      {
        access.SetItem(0, 0);
        access.SetTwig(1, Garden.TwigEmpty<Point3d>());
        access.SetTwig(2, Garden.TwigEmpty<CurveLocus>());
        access.SetTwig(3, Garden.TwigEmpty<SurfaceLocus>());
        return;
      }

      // Parameters are recomputed whenever they are absent or don't match the points one to one.
      if (_ts == null || _ts.Length != _ps.Length)
      {
        _ts = new double[_ps.Length];
        for (int i = 0; i < _ps.Length; i++)
          _ts[i] = curveAssistant.FindClosestParameter(_curve, _ps[i]);
      }

      var ls = _ts.Convert(t => CurveLocus.FromParameter(t));
      // Surface loci are found by closest point on the original surface input, not on the
      // converted surface or Brep.
      var locs = _ps.Convert(p => surfaceAssistant.FindClosestParameter(surface, p));

      access.SetItem(0, _ps.Length);
      access.SetTwig<Point3d>(1, _ps);
      access.SetTwig<CurveLocus>(2, ls);
      access.SetTwig<SurfaceLocus>(3, locs);

    }

  }

}
