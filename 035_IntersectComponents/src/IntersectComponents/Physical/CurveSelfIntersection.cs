/*
 * Defines a component that finds where a curve crosses or overlaps itself. Process classifies the
 * input through CurveBroker. Lines, triangles, rectangles, circles and arcs report a count of 0
 * without calling Rhino, polylines are wrapped in a PolylineCurve, and general curves are used as
 * given. Rhino's self-intersection then yields events: each event counts once and an overlap
 * counts twice. Every counted event contributes one midpoint and two curve loci. An unknown type
 * raises an error and sets nothing.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

using Grasshopper2.Components;

namespace IntersectComponents.Physical
{

  [IoId("00000000-bd77-493f-abe4-c8d05a7f6e42")]
  [Author("ObleDor")]
  public sealed class CurveSelfIntersection : Component, IPinCushion
  {

    public CurveSelfIntersection() : base
    (
      new Nomen
      (
        "Curve-Self",
        "Find the self-intersections of a curve.",
        "Intersect",
        "Intersection",
        1,
        Rank.Normal,
        null
      )
    )
    {
    }

    public CurveSelfIntersection(IReader reader) : base(reader) { }


    protected override void AddInputs(InputAdder inputs)
    {
      // The default polyline's first and last segments cross once, at (1.2, 1.2, 0).
      var pl = new Polyline
      (
        new Point3d[]
        {
          new Point3d(0, 0, 0),
          new Point3d(2, 2, 0),
          new Point3d(0, 2, 0),
          new Point3d(3, 0, 0)
        }
      );

      inputs.AddCurve
      (
        "Curve",
        "Cr",
        "Curve for self-intersections.",
        Access.Item
      )
      .Set(pl);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger
      (
        "Count",
        "Nx",
        "Number of self-intersections found.",
        Access.Item
      );

      outputs.AddPoint
      (
        "Points",
        "Pt",
        "All intersection points.",
        Access.Twig
      );

      outputs.AddCurveLocus
      (
        "Loci",
        "Lc",
        "Loci of all intersections on the curve.",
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

      access.GetItem<object>(0, out var _crv);
      access.GetTolerance(out double tol);
      access.RectifyNonNegative(ref tol, "tolerance");

      Line _line = default;
      Triangle _tri = default;
      Rectangle3d _rect = default;
      Polyline _poly = default;
      Circle _circ = default;
      Arc _arc = default;
      Curve _gcrv = default;
      var ctype = CurveBroker.CastOrConvert(_crv, out _line, out _tri, out _rect, out _poly, out _circ, out _arc, out _gcrv);

      Curve curve;
      switch (ctype)
      {
        case CurveType.None:
          access.AddError("Invalid Input", "Input value is not a known type of curve.");
          return;
        case CurveType.Line:
        case CurveType.Triangle:
        case CurveType.Rectangle:
        case CurveType.Circle:
        case CurveType.Arc:
          // These shape types report 0 self-intersections and assign no points or loci.
          access.SetItem(0, 0);
          return;
        case CurveType.Polyline:
          curve = new PolylineCurve(_poly);
          break;
        case CurveType.Curve:
          curve = _gcrv;
          break;
        default:
          // Any other classification exits with no output assigned.
          return;
      }

      var ximis = Intersection.CurveSelf(curve, tol);

      if (ximis is null || ximis.Count == 0)
      {
        access.SetItem(0, 0);
        return;
      }

      int count = 0;
      var ts = new List<double>(ximis.Count * 2);
      var ps = new List<Point3d>(ximis.Count * 2);

      for (int i = 0; i < ximis.Count; i++)
      {
        var x = ximis[i];
        ++count;

        double a = x.ParameterA;
        double b = x.ParameterB;
        ts.Add(a);
        ts.Add(b);
        // The two parameters of one event give curve points that agree only within tolerance, so
        // the reported point is their midpoint.
        ps.Add(0.5 * curve.PointAt(a) + 0.5 * curve.PointAt(b));

        // An overlap adds a second count and a second parameter pair at its far end, OverlapA.T1
        // and OverlapB.T1.
        if (x.IsOverlap)
        {
          ++count;
          a = x.OverlapA.T1;
          b = x.OverlapB.T1;
          ts.Add(a);
          ts.Add(b);
          ps.Add(0.5 * curve.PointAt(a) + 0.5 * curve.PointAt(b));
        }
      }

      // Sorting puts all loci in ascending parameter order across events, while the points keep
      // event order. Locus i is therefore not paired with point i, and there are twice as many
      // loci as points.
      ts.Sort();
      var ls = new CurveLocus[ts.Count];
      for (int i = 0; i < ts.Count; i++)
        ls[i] = CurveLocus.FromParameter(ts[i]);

      access.SetItem(0, count);
      access.SetTwig(1, Garden.TwigFromList(ps));
      access.SetTwig(2, Garden.TwigFromList(ls));

    }

  }

}
