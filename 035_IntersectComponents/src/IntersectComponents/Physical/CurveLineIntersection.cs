/*
 * Defines a component that intersects one curve with a line treated as infinite, and reports four
 * things for each hit: the point, the curve locus, the line parameter and a position code. Process
 * reads the curve as an untyped value and converts it to a Rhino curve. It then runs Rhino's
 * curve-line intersection and flattens the events into four parallel lists through a local helper,
 * so index i in every output describes the same hit. An overlap event adds two entries, one for
 * each end. When nothing is found, no output is assigned.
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

using Grasshopper2.Components;
using Grasshopper2.Types.Shapes;

namespace IntersectComponents.Physical
{

  [IoId("00000000-525a-40fb-bbc2-8fe0723b4ca2")]
  [Author("ObleDor")]
  public sealed class CurveLineIntersection : Component, IPinCushion
  {

    public CurveLineIntersection() : base
    (
      new Nomen
      (
        "Curve-Line",
        "Find the intersection points of a curve and an infinite line.",
        "Intersect",
        "Intersection",
        1,
        Rank.Normal,
        null
      )
    )
    {
    }

    public CurveLineIntersection(IReader reader) : base(reader) { }


    protected override void AddInputs(InputAdder inputs)
    {

      inputs.AddCurve
      (
        "Curve",
        "Cr",
        "Curve to intersect.",
        Access.Item
      )
      .Set(NurbsCurve.CreateSpiral(Point3d.Origin, Vector3d.ZAxis, new Point3d(1, 0, 0), 0, 4, 0.5, 2));

      inputs.AddLine
      (
        "Line",
        "Ln",
        "Infinite line for intersection.",
        Access.Item
      )
      .Set(new Line(0, 0, 0, 1, 1, 0));

    }


    protected override void AddOutputs(OutputAdder outputs)
    {

      outputs.AddPoint
      (
        "Point",
        "Pt",
        "Intersection points.",
        Access.Twig
      );

      outputs.AddCurveLocus
      (
        "Locus",
        "Lc",
        "Curve loci at intersections.",
        Access.Twig
      );

      outputs.AddNumber
      (
        "Line Parameter",
        "Lp",
        "Line parameters at intersections.",
        Access.Twig
      );

      var types = outputs.AddInteger
      (
        "Type",
        "Ty",
        "Type of intersection.",
        Access.Twig
      );

      // The presets label the codes written by add: 0 for line parameters above 1, 1 within [0, 1]
      // and 2 below 0.
      types.Presets.Add("Trailing", "Intersection happens on the infinite extension trailing after the line segment.", 0);
      types.Presets.Add("Interior", "Intersection happens on the finite line segment.", 1);
      types.Presets.Add("Leading", "Intersection happens on the infinite extension leading up to the line segment.", 2);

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
      // Slack on the 0 and 1 bounds, so hits that land on the segment ends up to rounding count as
      // interior.
      const double epsilon = 1e-12;

      access.GetItem<object>(0, out var _curve);
      access.GetItem<Line>(1, out var line);
      access.GetTolerance(out double tol);
      access.RectifyNonNegative(ref tol, "tolerance");

      var curve = CurveBroker.ToRhinoCurve(_curve);
      // The overlap tolerance is twice the point tolerance, so a tol of 0.01 gives 0.02.
      var ximis = Intersection.CurveLine(curve, line, tol, tol * 2);

      if (ximis == null || ximis.Count == 0)
        return;

      var _p = new List<Point3d>(ximis.Count);
      var _l = new List<CurveLocus>(ximis.Count);
      var _t = new List<double>(ximis.Count);
      var _type = new List<int>(ximis.Count);

      // Points are taken from the line rather than the curve, so each position matches its
      // reported line parameter. For example, lt -0.5 lies half a segment length before From and
      // gets code 2, while lt 1 + 1e-13 stays code 1 because of epsilon.
      void add(double ct, double lt)
      {
        _p.Add(line.PointAt(lt));
        _l.Add(CurveLocus.FromParameter(ct));
        _t.Add(lt);

        if (lt < -epsilon)
          _type.Add(2);
        else if (lt > 1.0 + epsilon)
          _type.Add(0);
        else
          _type.Add(1);
      }

      for (int i = 0; i < ximis.Count; i++)
      {
        var x = ximis[i];
        add(x.ParameterA, x.ParameterB);

        // An overlap adds its far end as a second hit, pairing OverlapA.T1 on the curve with
        // OverlapB.T1 on the line.
        if (x.IsOverlap)
          add(x.OverlapA.T1, x.OverlapB.T1);
      }

      access.SetTwig(0, Garden.TwigFromList(_p));
      access.SetTwig(1, Garden.TwigFromList(_l));
      access.SetTwig(2, Garden.TwigFromList(_t));
      access.SetTwig(3, Garden.TwigFromList(_type));

    }

  }

}
