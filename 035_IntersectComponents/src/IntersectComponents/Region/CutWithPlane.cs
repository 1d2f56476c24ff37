/*
 * Cuts a shape with one or more planes in turn, keeps the parts lying on or in front of each
 * plane's positive side, and outputs the surviving pieces as one twig. Each plane is applied to
 * every piece left by the previous plane, so a piece dropped by one plane is gone for all later
 * ones. The dispatching Cut overload picks a type-specific overload or converts the shape through
 * curve and surface assistants. When the close flag is set, the curve and circle overloads close
 * the kept pieces with straight segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Elements;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Region
{
  [IoId("00000000-ea9d-4ff3-9ab0-cd4c0653a8e4")]
  public sealed class CutWithPlane : Component
  {
    public CutWithPlane() : base(new Nomen(
        "Cut With Plane",
        "Cut a shape using an infinite plane.",
        "Intersect",
        "Relation",
        rank: Rank.Exp
    ))
    { }
    public CutWithPlane(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric(
          "Shape",
          "Sh",
          "Shape to cut."
      ).Set(new Sphere(Point3d.Origin, 5.0));
      inputs.AddPlane(
          "Planes",
          "Pl",
          "Cutting planes."
      ).Set(new Plane(new Point3d(0.0, 0.0, 3.0), Vector3d.XAxis, new Vector3d(0.0, 1.0, 0.2)));

      inputs.AddYesNo(
          "Close",
          "Cl",
          "Try to close the cut shape."
      ).Set(true);

      // Process checks AccessIn(1) and reads either a single plane or a whole twig of planes.
      inputs[1].AccessVariability = AccessVariability.Subset;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
          "Shape",
          "Sh",
          "Cut shape.",
          Access.Twig
      );
    }

    protected override void Process(IDataAccess access)
    {
      // Input data
      access.GetItem(0, out object shape);
      access.GetItem(2, out bool   close);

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

      // Walking backwards keeps the indices valid while invalid planes are removed, and each
      // removal adds its own warning.
      for (int i = planes.Count - 1; i >= 0; i--)
      {
        if (!planes[i].IsValid)
        {
          access.AddWarning("Invalid Plane", "Invalid cutting plane removed from input.");
          planes.RemoveAt(i);
        }
      }

      // With no usable plane, the shape passes through uncut as a one-item twig.
      if (planes.Count == 0)
      {
        access.AddWarning("Insufficient Planes", "No cutting planes means no cutting shape for you.");
        access.SetTwig(0, Garden.TwigFromOneValue(shape));
        return;
      }

      // twigA holds the current pieces, and each pass replaces it with whatever survives the next
      // plane.
      var twigA = new List<object>() { shape };

      foreach (var plane in planes)
      {
        var twigB = new List<object>();

        foreach (var item in twigA)
        {
          Cut(item, plane, close, twigB);
        }

        twigA = twigB;
      }

      access.SetTwig(0, Garden.TwigFromList(twigA));
    }

    /// <summary>
    /// Concrete Rhino types go to their own overloads, and surfaces are first turned into breps.
    /// Any other shape is converted by whichever assistants exist. A shape with both a curve and a
    /// surface assistant is cut both ways and adds pieces from each; a shape with neither adds
    /// nothing.
    /// </summary>
    private static void Cut(object shape, Plane plane, bool close, List<object> list)
    {
      switch (shape)
      {
        case Line     _     : Cut((Line)     shape, plane, close, list); return;
        case Polyline _     : Cut((Polyline) shape, plane, close, list); return;
        case Circle   _     : Cut((Circle)   shape, plane, close, list); return;
        case Curve    _     : Cut((Curve)    shape, plane, close, list); return;
        case Brep     _     : Cut((Brep)     shape, plane, close, list); return;
        case Surface  surface: Cut(surface.ToBrep(), plane, close, list); return;
      }

      var curveAssistant   = TypeAssistantServer.FindCurveAssistant  (shape);
      var surfaceAssistant = TypeAssistantServer.FindSurfaceAssistant(shape);

      if (curveAssistant != null)
      {
        var curve = curveAssistant.ConvertToRhinoCurve(shape);
        
        if (curve != null) Cut(curve, plane, close, list);
      }

      if (surfaceAssistant != null)
      {
        var brep = surfaceAssistant.ConvertToBrep(shape);

        if (brep != null) Cut(brep, plane, close, list);
      }
    }

    private static void Cut(Line line, Plane plane, bool close, List<object> list)
    {
      // The line is split only when the crossing lies strictly between its ends. For example, a
      // line from z=0 to z=10 cut by a z=3 plane with normal +Z gives parameter 0.3. Of the two
      // pieces, the one with its midpoint at z=1.5 is dropped and the one at z=6.5 is kept.
      if (Intersection.LinePlane(line, plane, out double parameter) && parameter > 0.0 && parameter < 1.0)
      {
        var line1 = new Line(line.From,                line.PointAt(parameter));
        var line2 = new Line(line.PointAt(parameter),  line.To);

        if (Keep(line1.PointAt(0.5), plane)) list.Add(line1);
        if (Keep(line2.PointAt(0.5), plane)) list.Add(line2);
      }
      else
      {
        if (Keep(line.PointAt(0.5), plane)) list.Add(line);
      }
    }

    private static void Cut(Circle circle, Plane plane, bool close, List<object> list)
    {
      // When closing, each arc becomes a polycurve with a chord running from its end back to its
      // start.
      object Close(Arc arc)
      {
        if (close)
        {
          var pline = new PolyCurve();

          pline.AppendSegment(new ArcCurve(arc));
          pline.AppendSegment(new LineCurve(arc.EndPoint, arc.StartPoint));

          return pline;
        }
        else return arc;
      }

      // A secant plane gives the two crossing parameters. Both arcs start at the left crossing and
      // end at the right one, one along the tangent and one against it, so together they cover the
      // whole circle.
      if (Intersection.PlaneCircle(plane, circle, out double left, out double right) == PlaneCircleIntersection.Secant)
      {
        var tangent  = circle.TangentAt(left);
        var arcLeft  = new Arc(circle.PointAt(left), tangent,   circle.PointAt(right));
        var arcRight = new Arc(circle.PointAt(left), -tangent,  circle.PointAt(right));

        if (Keep(arcLeft.MidPoint, plane))  list.Add(Close(arcLeft));
        if (Keep(arcRight.MidPoint, plane)) list.Add(Close(arcRight));
      }
      else
      {
        // A circle the plane misses or only touches is kept or dropped whole, judged by a single
        // sample point at parameter 3.0.
        if (Keep(circle.PointAt(3.0), plane)) list.Add(circle);
      }
    }

    private static void Cut(Polyline pline, Plane plane, bool close, List<object> list)
    {
      // Polylines go through the general curve path.
      Cut((Curve)(new PolylineCurve(pline)), plane, close, list);
    }

    private static void Cut(Curve curve, Plane plane, bool close, List<object> list)
    {
      // Intersections use a fixed 1e-4 tolerance. With no hits, the whole curve is kept or dropped
      // by the point at its domain midpoint.
      var xsects = Intersection.CurvePlane(curve, plane, 1e-4);

      if (xsects == null || xsects.Count == 0)
      {
        if (Keep(curve.PointAt(curve.Domain.Mid), plane)) list.Add(curve);
        return;
      }

      // The split list runs from the domain start to the domain end. Point events add one
      // parameter and overlap events add two.
      var parameters = new List<double>() { curve.Domain.Min };

      for (int i = 0; i < xsects.Count; i++)
      {
        if (xsects[i].IsPoint)
        {
          parameters.Add(xsects[i].ParameterA);
        }
        else
        {
          parameters.Add(xsects[i].ParameterA);
          parameters.Add(xsects[i].ParameterB);
        }
      }

      parameters.Add(curve.Domain.Max);

      parameters.Sort();

      // After sorting, any parameter within 1e-8 of its predecessor is removed, walking backwards.
      // This drops duplicates such as a crossing exactly at the domain start, so no zero-length
      // trims are made.
      for (int i = parameters.Count - 1; i > 0; i--)
      {
        if (parameters[i] - parameters[i - 1] < 1e-8)
          parameters.RemoveAt(i);
      }

      var curves = new List<Curve>();

      for (int i = 0; i < parameters.Count - 1; i++)
      {
        var minPar = parameters[i];
        var maxPar = parameters[i + 1];

        // Each span is kept when the point at its parameter midpoint lies on or above the plane.
        if (Keep(curve.PointAt(0.5 * minPar + 0.5 * maxPar), plane))
          curves.Add(curve.Trim(minPar, maxPar));
      }

      if (!close || curves.Count == 0)
      {
        list.AddRange(curves);
        return;
      }

      // Kept pieces are joined with straight bridges in parameter order; if every piece was
      // dropped, nothing is added.
      var pline = new PolyCurve();

      for (int i = 0; i < curves.Count - 1; i++)
      {
        pline.AppendSegment(curves[i]);
        pline.AppendSegment(new LineCurve(curves[i].PointAtEnd, curves[i + 1].PointAtStart));
      }

      pline.AppendSegment(curves.Last());

      // For a closed input, the chain is also bridged from its end back to its start, giving one
      // closed outline.
      if (curve.IsClosed)
        pline.AppendSegment(new LineCurve(pline.PointAtEnd, pline.PointAtStart));

      list.Add(pline);
    }

    private static void Cut(Brep brep, Plane plane, bool close, List<object> list)
    {
    }

    /// <summary>
    /// Keeps points on the positive side of the plane, including points exactly on it.
    /// </summary>
    private static bool Keep(Point3d p, Plane plane) => plane.DistanceTo(p) >= 0.0;
  }
}
