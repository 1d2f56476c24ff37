/*
 * Builds one cubic Bézier span from start and end points and their tangents, reports its
 * inflection point, and measures how far that point lies from the target inflection input. Process
 * reads the five inputs, unitizes both tangents and sets both tangent handle lengths to half the
 * start-to-end distance. CreateCurve turns these values into four control points. InflectionPoint
 * then locates the single inflection of the span. The target point does not change the curve; it
 * is only used for the deviation output.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-3a64-44e9-ad1d-9234ec0a4434")]
  [Author("ObleDor")]
  public sealed class SplineFromInflection : Component
  {
    public SplineFromInflection() : base(new Nomen("Spline From Inflection", "Create a single bezier span based on tangent and inflection point.", "Curve", "Freeform", 1, Rank.Hidden))
    {
    }

    public SplineFromInflection(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Start Point", "Pa", "Curve start point.").Set(new Point3d(0.0, 0.0, 0.0));
      inputs.AddVector("Start Point", "Ta", "Curve start tangent.").Set(new Vector3d(0.0, 1.0, 0.0));
      inputs.AddPoint("End Point", "Pb", "Curve end point.").Set(new Point3d(10.0, 0.0, 0.0));
      inputs.AddVector("End Point", "Tb", "Curve end tangent.").Set(new Vector3d(1.0, 0.0, 0.0));
      inputs.AddPoint("Inflection Point", "Pi", "Inflection point target.").Set(new Point3d(5.0, 5.0, 0.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Span", "Sp", "Bezier span of degree 3 conforming to the constraints.");
      outputs.AddPoint("Inflection Point", "Pi", "Point of inflection of curve.");
      outputs.AddNumber("Deviation", "Dv", "Distance between inflection target and actual inflection point.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<Point3d>(0, out var start);
      access.GetItem<Vector3d>(1, out var startTangent);
      access.GetItem<Point3d>(2, out var end);
      access.GetItem<Vector3d>(3, out var endTangent);
      access.GetItem<Point3d>(4, out var inflect);

      access.VerifyNonZeroVector(startTangent, "start tangent");
      access.VerifyNonZeroVector(endTangent, "end tangent");

      startTangent.Unitize();
      endTangent.Unitize();

      // Half the chord length, with a floor so that coincident or near-coincident end points still
      // give non-zero handles. With the defaults, (0,0,0) to (10,0,0) gives 10, so the margin is
      // 5; coincident points give 0.5 × 0.02 = 0.01.
      var distance = 0.5 * start.DistanceTo(end).Clip(0.02, double.MaxValue);
      double initMargin = distance;

      // Both handles get the same length, so the span is symmetric in how far it follows each
      // tangent.
      var curve = CreateCurve(start, end, startTangent, endTangent, initMargin, initMargin);
      var ip = InflectionPoint(curve, out var t);

      access.SetItem(0, curve);
      access.SetItem(1, ip);
      access.SetItem(2, ip.DistanceTo(inflect));
    }

    private static Curve CreateCurve(Point3d p0, Point3d p1, Vector3d t0, Vector3d t1, double f0, double f1)
    {
      // Four control points at degree 3 form exactly one Bézier span. With the defaults the inner
      // points are (0,5,0) and (10,0,0) − (5,0,0) = (5,0,0).
      return Curve.CreateControlPointCurve(new Point3d[] { p0, p0 + t0 * f0, p1 - t1 * f1, p1 }, 3);
    }

    private static Point3d InflectionPoint(Curve curve, out double t)
    {
      var pts = curve.InflectionPoints();
      // The curve only counts as having an inflection when exactly one is found. With none or
      // several, the result is Point3d.Unset and t is NaN.
      if (pts.Length == 1)
      {
        curve.ClosestPoint(pts[0], out t);
        return pts[0];
      }
      else
      {
        t = double.NaN;
        return Point3d.Unset;
      }
    }
  }
}
