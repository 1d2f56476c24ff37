/*
 * Cuts a shape with one or more planes and keeps only the parts on the side the plane normal
 * points to, or lying on the plane. Process collects the valid planes and feeds the shape through
 * them one plane at a time. The pieces left by each plane become the input to the next, so the
 * result is the part that survives every plane. Cut dispatches on the runtime type to an overload
 * for lines, circles, polylines or general curves, all of which test pieces with Keep. When Close
 * is set, the curve overloads join the kept pieces into one closed or bridged curve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Geometry;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [IoId("00000000-ea9d-4ff3-9ab0-cd4c0653a8e4")]
  [Author("ObleDor")]
  public sealed class CutWithPlane : Component
  {
    public CutWithPlane() : base(new Nomen("Cut With Plane", "Cut a shape using an infinite plane.", "Intersect", "Relation", 1, Rank.Hidden)) { }
    public CutWithPlane(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Shape to cut.", Access.Item).Set(new Sphere(Point3d.Origin, 5));
      inputs.AddPlane("Planes", "Pl", "Cutting planes.", Access.Item).Set(new Plane(new Point3d(0, 0, 3), Vector3d.XAxis, new Vector3d(0, 1, 0.2)));
      inputs.AddBoolean("Close", "Cl", "Try to close the cut shape.", ("Close", "Try and close the result."), ("Leave", "Leave the result as-is."), Access.Item).Set(true);
      // The planes input accepts either one item or a whole twig per call. Process checks which
      // access mode is active before reading it.
      inputs[1].AccessVariability = AccessVariability.ItemsAndTwigs;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Cut shape.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object shape);
      access.GetItem(2, out bool close);
      // Null entries of a twig are dropped by NonNullItems, so only real planes reach the validity
      // check.
      var planes = new List<Plane>();
      if (access.AccessIn(1) == Access.Item)
      {
        access.GetItem(1, out Plane plane);
        planes.Add(plane);
      }
      else
      {
        access.GetTwig(1, out Twig<Plane> twig);
        planes.AddRange(twig.NonNullItems);
      }
      // The loop runs backwards so that RemoveAt does not shift the indices still to be visited.
      for (int i = planes.Count - 1; i >= 0; i--)
      {
        if (!planes[i].IsValid)
        {
          access.AddWarning("Invalid Plane", "Invalid cutting plane removed from input.");
          planes.RemoveAt(i);
        }
      }
      // With nothing to cut by, the shape is passed through unchanged as a one-item twig.
      if (planes.Count == 0)
      {
        access.AddWarning("Insufficient Planes", "No cutting planes means no cutting shape for you.");
        access.SetTwig(0, Garden.TwigFromOneValue(shape));
        return;
      }

      // Each pass replaces input with everything kept by one plane. For a line crossed by two
      // planes, the first pass may leave one segment and the second may split that segment again.
      var input = new List<object>() { shape };
      foreach (var plane in planes)
      {
        var output = new List<object>();
        foreach (var obj in input)
        {
          Cut(obj, plane, close, output);
        }
        input = output;
      }

      access.SetTwig(0, Garden.TwigFromList(input));
    }

    /// <summary>
    /// Dispatches on the runtime type. Line, Polyline and Circle are matched before Curve, and
    /// Surface is turned into a Brep. Other types go through the type assistants, which may produce
    /// a curve, a brep or both. Types matching none of these add nothing to the list.
    /// </summary>
    private static void Cut(object shape, Plane plane, bool close, List<object> list)
    {
      switch (shape)
      {
        case Line l:
          Cut(l, plane, close, list);
          break;
        case Polyline pl:
          Cut(pl, plane, close, list);
          break;
        case Circle ci:
          Cut(ci, plane, close, list);
          break;
        case Curve cu:
          Cut(cu, plane, close, list);
          break;
        case Brep b:
          Cut(b, plane, close, list);
          break;
        case Surface su:
          Cut(su.ToBrep(), plane, close, list);
          break;
        default:
          if (TypeAssistantServer.FindCurveAssistant(shape) is ICurveAssistant ca)
          {
            var curve = ca.ConvertToRhinoCurve(shape);
            if (curve != null) Cut(curve, plane, close, list);
          }
          if (TypeAssistantServer.FindSurfaceAssistant(shape) is ISurfaceAssistant sa)
          {
            var brep = sa.ConvertToBrep(shape);
            if (brep != null) Cut(brep, plane, close, list);
          }
          break;
      }
    }

    /// <summary>
    /// Only an intersection strictly inside the segment (0 &lt; t &lt; 1) splits it. Each half is
    /// then kept by testing its midpoint. A line that touches the plane only at an end, or misses
    /// it, is kept or dropped whole, based on its midpoint. The close flag is not used here.
    /// </summary>
    private static void Cut(Line line, Plane plane, bool close, List<object> list)
    {
      if (Intersection.LinePlane(line, plane, out double t) && t > 0 && t < 1)
      {
        var l1 = new Line(line.From, line.PointAt(t));
        var l2 = new Line(line.PointAt(t), line.To);
        if (Keep(l1.PointAt(0.5), plane)) list.Add(l1);
        if (Keep(l2.PointAt(0.5), plane)) list.Add(l2);
      }
      else
      {
        if (Keep(line.PointAt(0.5), plane)) list.Add(line);
      }
    }

    private static void Cut(Circle circle, Plane plane, bool close, List<object> list)
    {
      // When closing, the arc is joined to a straight chord from its end back to its start, which
      // gives a closed PolyCurve.
      object Close(Arc arc)
      {
        if (close)
        {
          var pl = new PolyCurve();
          pl.AppendSegment(new ArcCurve(arc));
          pl.AppendSegment(new LineCurve(arc.EndPoint, arc.StartPoint));
          return pl;
        }
        else return arc;
      }

      // A secant cut gives two circle parameters. The two arcs share both end points but start
      // with opposite tangents, so together they make up the whole circle. Each arc is then kept
      // by the side of its midpoint.
      var intx = Intersection.PlaneCircle(plane, circle, out double a, out double b);
      if (intx == PlaneCircleIntersection.Secant)
      {
        var tan = circle.TangentAt(a);
        var arc1 = new Arc(circle.PointAt(a), tan, circle.PointAt(b));
        var arc2 = new Arc(circle.PointAt(a), -tan, circle.PointAt(b));

        if (Keep(arc1.MidPoint, plane)) list.Add(Close(arc1));
        if (Keep(arc2.MidPoint, plane)) list.Add(Close(arc2));
      }
      else
      {
        // Without a secant crossing, the circle lies wholly on one side. A single sample at
        // parameter 3.0 decides whether it is kept.
        if (Keep(circle.PointAt(3.0), plane)) list.Add(circle);
      }

    }

    private static void Cut(Polyline pline, Plane plane, bool close, List<object> list)
    {
      Cut(new PolylineCurve(pline), plane, close, list);
    }

    private static void Cut(Curve curve, Plane plane, bool close, List<object> list)
    {
      // Intersections are found with a fixed tolerance of 1e-4. The curve's own domain ends are
      // added, so consecutive parameters bound the pieces.
      var intx = Intersection.CurvePlane(curve, plane, 1e-4);

      if (intx is null || intx.Count == 0)
      {
        if (Keep(curve.PointAt(curve.Domain.Mid), plane))
          list.Add(curve);
      }
      else
      {
        var param = new List<double>() { curve.Domain.Min };
        for (int i = 0; i < intx.Count; i++)
        {
          // Overlap events contribute both ends of the overlapping interval, so that stretch
          // becomes a piece of its own.
          if (intx[i].IsPoint) param.Add(intx[i].ParameterA);
          else
          {
            param.Add(intx[i].ParameterA);
            param.Add(intx[i].ParameterB);
          }
        }
        param.Add(curve.Domain.Max);
        param.Sort();
        // Parameters closer than 1e-8 are merged, so no zero-length piece is trimmed.
        for (int i = param.Count - 1; i > 0; i--)
        {
          if (param[i] - param[i - 1] < 1e-8) param.RemoveAt(i);
        }

        var res = new List<Curve>();
        // Example: domain [0,1] with crossings at 0.3 and 0.7 gives pieces [0,0.3], [0.3,0.7] and
        // [0.7,1]. Each piece is kept if the point at its mid-parameter is on the kept side.
        for (int i = 0; i < param.Count - 1; i++)
        {
          var a = param[i];
          var b = param[i + 1];
          if (Keep(curve.PointAt(0.5 * a + 0.5 * b), plane))
            res.Add(curve.Trim(a, b));
        }

        if (!close || res.Count == 0)
        {
          list.AddRange(res);
        }
        else
        {
          // Kept pieces are joined in parameter order, with a straight bridge from each piece's
          // end to the next one's start. A closed source curve also gets a final segment back to
          // the start.
          var pl = new PolyCurve();
          for (int i = 0; i < res.Count - 1; i++)
          {
            pl.AppendSegment(res[i]);
            pl.AppendSegment(new LineCurve(res[i].PointAtEnd, res[i + 1].PointAtStart));
          }
          pl.AppendSegment(res.Last());
          if (curve.IsClosed) pl.AppendSegment(new LineCurve(pl.PointAtEnd, pl.PointAtStart));
          list.Add(pl);
        }
      }
    }

    private static void Cut(Brep brep, Plane plane, bool close, List<object> list)
    {
    }

    /// <summary>
    /// Uses the plane's signed distance. Points on the plane or on the side the normal faces count
    /// as kept.
    /// </summary>
    private static bool Keep(Point3d p, Plane plane)
    {
      return plane.DistanceTo(p) >= 0;
    }
  }
}
