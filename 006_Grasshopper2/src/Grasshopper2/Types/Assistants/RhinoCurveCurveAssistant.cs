/*
 * Implements the curve-assistant operations for RhinoCommon Curve instances, mostly by delegating
 * to RhinoCommon and adding parameter handling around the calls. Most evaluators pass the
 * parameter through WrapParameter, which wraps it on closed curves and snaps near-end values on
 * open ones. They then optionally move it one representable step below or above to choose a side
 * of a kink. Flipping and re-domaining duplicate the curve first, while Trim, Split and Extend
 * return RhinoCommon results that may be null. Recursive exploding, division by distance, the
 * discontinuity search and plane fitting are built here from simpler RhinoCommon calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using Rhino.Geometry.Collections;

namespace Grasshopper2.Types.Assistants
{
  public sealed class RhinoCurveCurveAssistant : CurveAssistant<Curve>
  {
    //this is ok because RhinoCommon is kind enough to satisfy some reasonable default implementation of ToNurbsCurve
    public override Curve ConvertToRhinoCurve(Curve instance) => instance;

    public override NurbsCurve ConvertToNurbsCurve(Curve instance)
    {
      return instance.ToNurbsCurve();
    }

    /// <summary>
    /// Samples within the given deviation and angle, with no minimum edge length and no maximum,
    /// then converts the resulting polyline curve to a Polyline.
    /// </summary>
    public override Polyline ConvertToPolyline(Curve instance, double deviation, double angle)
    {
      return instance.ToPolyline(deviation, angle, 0, Double.PositiveInfinity).ToPolyline();
    }

    /// <summary>
    /// Splits only one level deep, boxing each segment to object.
    /// </summary>
    public override object[] Explode(Curve instance)
    {
      return instance.DuplicateSegments().Convert(s => (object)s);
    }

    public override object[] ExplodeRecursive(Curve instance)
    {
      //Because DuplicateSegments is only one level deep,
      //we need a recursive algorithm to explode curves
      //which only have one segment AND have more levels

      List<Curve> segments = new List<Curve>(instance.DuplicateSegments());
      // Walks the top-level list from the end, so expanding one entry does not shift the indices
      // still to be visited.
      for(int i = segments.Count - 1; i >= 0; --i)
        ExplodeRecursive(segments, i);

      return segments.ToArray().Convert(s => (object)s);
    }

    /// <summary>
    /// Replaces segments[index] in place with its sub-segments, then recurses into each inserted
    /// entry from back to front. Nesting of any depth is flattened this way, while the list keeps
    /// the order from curve start to curve end.
    /// </summary>
    private static void ExplodeRecursive(List<Curve> segments, int index)
    {
      Curve[] Segments = segments[index].DuplicateSegments();
      if(Segments.Length <= 1)
        return;//this is the base case - can't explode a curve with only one level

      segments.RemoveAt(index);
      segments.InsertRange(index, Segments);

      //Evaluate the InsertedAt(index) indices
      for(int i = index + Segments.Length - 1; i >= index; --i)
        ExplodeRecursive(segments, i);
    }

    /// <summary>
    /// Positive lengths extend, negative lengths trim by their absolute value, and zero leaves that
    /// end alone. For example, start -2 and end 3 extend the end by 3, then trim 2 from the start.
    /// Each later step is skipped through ?. once an earlier one has produced null.
    /// </summary>
    public override object Extend(Curve instance, CurveExtension start, CurveExtension end)
    {
      if(instance.IsClosed)
        return instance;//Extending a closed curve is undefined

      if(start.Length > 0)
        instance = instance.Extend(CurveEnd.Start, start.Length, start.Style);
      if(end.Length > 0)
        instance = instance?.Extend(CurveEnd.End, end.Length, end.Style);

      //`instance` will come back as null if the extension fails

      if(start.Length < 0)
        instance = instance?.Trim(CurveEnd.Start, -start.Length);
      if(end.Length < 0)
        instance = instance?.Trim(CurveEnd.End, -end.Length);

      return instance;
    }

    public override void GetEndPoints(Curve instance, out Point3d start, out Point3d end)
    {
      start = instance.PointAtStart;
      end = instance.PointAtEnd;
    }

    public override void GetEndTangents(Curve instance, out Vector3d start, out Vector3d end)
    {
      start = instance.TangentAtStart;
      end = instance.TangentAtEnd;
    }

    /// <summary>
    /// Brings a parameter into the domain or rejects it. Closed curves wrap through Maths.Wrap. On
    /// open curves, a value just outside an end, within the larger of a fixed small margin and 16
    /// representable steps, snaps to that end; anything further out gives NaN. For example, on an
    /// open domain [0,10], -1e-9 gives 0 and -1 gives NaN.
    /// </summary>
    private static double WrapParameter(bool closed, Interval domain, double parameter)
    {
      if(parameter < domain.Min)
      {
        if(closed)
          return Maths.Wrap(parameter, domain.Min, domain.Max);

        if(parameter >= Math.Min(domain.Min - 1.490116119385e-08, domain.Min.Prev(16)))
          return domain.Min;

        return Double.NaN;
      }

      if(parameter > domain.Max)
      {
        if(closed)
          return Maths.Wrap(parameter, domain.Min, domain.Max);

        if(parameter <= Math.Max(domain.Max + 1.490116119385e-08, domain.Max.Next(16)))
          return domain.Max;

        return Double.NaN;
      }

      return parameter;
    }

    public override Point3d EvaluatePosition(Curve instance, double parameter)
    {
      parameter = WrapParameter(instance.IsClosed, instance.Domain, parameter);
      return instance.PointAt(parameter);
    }

    public override Vector3d EvaluateTangent(Curve instance, double parameter, CurveEvaluationSide side)
    {
      parameter = WrapParameter(instance.IsClosed, instance.Domain, parameter);

      // Below and Above move the parameter one representable double down or up, so the tangent is
      // taken on that side of a kink; EvaluateCurvature does the same.
      if(side == CurveEvaluationSide.Below)
        parameter = parameter.Prev();
      else if(side == CurveEvaluationSide.Above)
        parameter = parameter.Next();

      return instance.TangentAt(parameter);
    }

    public override Vector3d EvaluateCurvature(Curve instance, double parameter, CurveEvaluationSide side)
    {
      parameter = WrapParameter(instance.IsClosed, instance.Domain, parameter);

      if(side == CurveEvaluationSide.Below)
        parameter = parameter.Prev();
      else if(side == CurveEvaluationSide.Above)
        parameter = parameter.Next();

      return instance.CurvatureAt(parameter);
    }

    public override Vector3d[] EvaluateDerivatives(Curve instance, double parameter, CurveEvaluationSide side, int count)
    {
      parameter = WrapParameter(instance.IsClosed, instance.Domain, parameter);
      // The side is passed straight to DerivativeAt here instead of nudging the parameter.
      return instance.DerivativeAt(parameter, count, side);
    }

    public override Plane EvaluatePerpendicular(Curve instance, double parameter, CurveEvaluationSide side)
    {
      if(side == CurveEvaluationSide.Below)
        parameter = parameter.Prev();
      else if(side == CurveEvaluationSide.Above)
        parameter = parameter.Next();

      // When PerpendicularFrameAt fails, the fallback is a plane at the curve point with the
      // tangent as its normal.
      if(instance.PerpendicularFrameAt(parameter, out Plane plane))
        return plane;

      //Failing that, try to make an arb
      Point3d origin = instance.PointAt(parameter);
      Vector3d tangent = instance.TangentAt(parameter);
      return new Plane(origin, tangent);
    }

    /// <summary>
    /// FitToLength may adjust or reject the requested length against the curve's length; a rejected
    /// length gives NaN and false. A length of exactly 0 or exactly the full length maps straight
    /// to the domain ends.
    /// </summary>
    public override bool ParameterAtLength(Curve instance, double length, out double parameter)
    {
      double curveLength = instance.GetLength();
      if(!FitToLength(ref length, curveLength))
      {
        parameter = Double.NaN;
        return false;
      }

      Interval domain = instance.Domain;
      if(length.Equals(0))
      {
        parameter = domain.T0; //try to avoid floating point shenanigans
        return true;
      }

      if(length.Equals(curveLength))
      {
        parameter = domain.T1; //try to avoid floating point shenanigans
        return true;
      }

      return instance.LengthParameter(length, out parameter);
    }

    /// <summary>
    /// Out-of-domain parameters wrap on closed curves but fail on open ones, with none of
    /// WrapParameter's end tolerance. The length is measured from domain.Min up to the parameter.
    /// </summary>
    public override bool LengthAtParameter(Curve instance, double parameter, out double length)
    {
      Interval domain = instance.Domain;
      if(parameter < domain.Min)
      {
        if(instance.IsClosed)
          parameter = Maths.Wrap(parameter, domain.Min, domain.Max);
        else
        {
          length = Double.NaN;
          return false;
        }
      }
      else if(parameter > domain.Max)
      {
        if(instance.IsClosed)
          parameter = Maths.Wrap(parameter, domain.Min, domain.Max);
        else
        {
          length = Double.NaN;
          return false;
        }
      }

      length = instance.GetLength(new Interval(domain.Min, parameter));
      return true;
    }

    public override double[] DivideByCount(Curve instance, int count)
    {
      double[] all = instance.DivideByCount(count, true);

      // For example, a closed curve on [0,1] divided by 4 returning 0, 0.25, 0.5, 0.75 and 1 loses
      // the trailing 1, which repeats the start point, leaving 4 parameters. Null results and
      // one-element results are returned untouched.
      if(all != null && all.Length > 1 && instance.IsClosed)
      {
        //Rhino includes the parameter at the end of the domain even if the curve is closed
        //double.Epsilon is too small for realistic curves.
        if(Math.Abs(instance.Domain.T1 - all.Last()) < 1e-12)
          all = all.RemoveAt(all.Length - 1);
      }

      return all;
    }

    public override double[] DivideByLength(Curve instance, double length)
    {
      return instance.DivideByLength(length, true);
    }

    /// <summary>
    /// Steps along the curve by straight-line distance. A sphere with radius distance, centred on
    /// the current point, is intersected with the curve, and the smallest intersection parameter
    /// beyond the current one becomes the next division. The result always begins with the domain
    /// start.
    /// </summary>
    public override double[] DivideByDistance(Curve instance, double distance)
    {
      double parameter = instance.Domain.T0;
      var parameters = new List<double>() { parameter };

      Sphere sphere = new Sphere(instance.PointAt(parameter), distance);
      while(true)
      {
        CurveIntersections x = Intersection.CurveSurface(instance, sphere.ToRevSurface(), 1e-12, 1e-12);
        if(x.Count == 0)
          break;

        double next = Double.PositiveInfinity;
        foreach(IntersectionEvent intersection in x)
        {
          //Skip intersections at or just after the current parameter,
          //Rhino tends to give those back as well.
          if(intersection.ParameterA < parameter.Next(16))
            continue;

          if(intersection.ParameterA < next)
            next = intersection.ParameterA;
        }

        // No forward intersection means the rest of the curve never crosses the sphere, so the
        // walk ends.
        if(Double.IsInfinity(next))
          break;

        parameters.Add(next);
        parameter = next;
        sphere = new Sphere(instance.PointAt(parameter), distance);
      }

      return parameters.ToArray();
    }

    public override BoundingBox BoundingBox(Curve instance) => instance.GetBoundingBox(true);

    public override double GetLength(Curve instance) => instance.GetLength();

    public override double FindClosestParameter(Curve instance, Point3d point) =>
      instance.ClosestPoint(point, out double parameter)
        ? parameter
        : Double.NaN;

    /// <summary>
    /// Takes sample parameters from CreateSpanParameters with a count of Degree*10. It records the
    /// parameters where the curvature vector is shortest and longest. Degree-1 curves leave both
    /// results NaN.
    /// </summary>
    public override void FindCurvatureExtremes(Curve instance, out double minimum, out double maximum)
    {
      minimum = Double.NaN;
      maximum = Double.NaN;

      if(instance.Degree == 1)
        return;//Cannot evaluate this way for lines

      double minLength = Double.PositiveInfinity;
      double maxLength = Double.NegativeInfinity;
      IReadOnlyList<double> parameters = instance.CreateSpanParameters(instance.Degree * 10);
      foreach(double parameter in parameters)
      {
        Vector3d v = instance.CurvatureAt(parameter);
        double length = v.Length;

        if(length < minLength)
        {
          minLength = length;
          minimum = parameter;
        }

        if(length > maxLength)
        {
          maxLength = length;
          maximum = parameter;
        }
      }
    }

    /// <summary>
    /// Tests continuity at the start of each non-degenerate span and at the end of the last visited
    /// span. A test result is kept when its level is at or below order. Cusps below the current
    /// span's Max are added as G1 entries in queue order, so output stays in span order when the
    /// queue ascends. The final span of a closed curve is not visited.
    /// </summary>
    public override Types.Assistant.Discontinuity[] FindDiscontinuities(Curve instance, DiscontinuityLevel order)
    {
      var result = new List<Types.Assistant.Discontinuity>();
      void HandleContinuity(double t)
      {
        DiscontinuityLevel c = instance.GetContinuityLevel(t, 0.01, 0.01);
        if(c <= order)
          result.Add(new Types.Assistant.Discontinuity(t, c));
      }

      int start = 0;
      int end = instance.SpanCount - 1;
      if(instance.IsClosed)
        end -= 1;

      // At G0 no cusp search is done, and an empty queue stands in for it.
      Queue<double> cusps = order == DiscontinuityLevel.G0_Position ? new Queue<double>() : CuspParameters(instance);

      for(int i = start; i <= end; ++i)
      {
        Interval span = instance.SpanDomain(i);
        if(span.IsSingleton)
          continue;

        HandleContinuity(span.Min);
        while(cusps.Count > 0 && cusps.Peek() < span.Max)
        {
          double cusp = cusps.Dequeue();
          result.Add(new Types.Assistant.Discontinuity(cusp, DiscontinuityLevel.G1_Tangency));
        }

        if(i == end)
          HandleContinuity(span.Max);
      }

      return result.ToArray();
    }

    /// <summary>
    /// Only NURBS curves and polycurves are searched for cusps; any other curve type gives an empty
    /// queue.
    /// </summary>
    private static Queue<double> CuspParameters(Curve curve)
    {
      if(curve is NurbsCurve nurbsCurve)
        return CuspParameters(nurbsCurve);
      if(curve is PolyCurve polyCurve)
        return CuspParameters(polyCurve.ToNurbsCurve()); //This is expensive

      return new Queue<double>(); //return nothing
    }

    private static Queue<double> CuspParameters(NurbsCurve curve)
    {
      var parameters = new Queue<double>();
      // Only curves above degree 2 are passed to FindCusps.
      if(curve.Degree <= 2)
        return parameters;//cuspotamy cannot occur on curves with a degree of 2 or less

      foreach(double cusp in curve.FindCusps())
        parameters.Enqueue(cusp);

      return parameters;
    }

    /// <summary>
    /// InflectionPoints yields points, which are mapped back to parameters through ClosestPoint;
    /// points that fail to map become NaN.
    /// </summary>
    public override double[] FindInflections(Curve instance) => instance.InflectionPoints().Convert(p =>
    {
      return instance.ClosestPoint(p, out double parameter)
        ? parameter
        : Double.NaN;
    });

    /// <summary>
    /// ExtremeParameters along the plane's Z axis supplies the candidate parameters. Each candidate
    /// is scored by its signed distance to the plane, and the parameters at the lowest and highest
    /// scores are returned.
    /// </summary>
    public override void FindPositionExtremes(Curve instance, Plane plane, out double minimum, out double maximum)
    {
      double[] parameters = instance.ExtremeParameters(plane.ZAxis);

      var minSearch = new Maths.MinimumSearch<double>();
      var maxSearch = new Maths.MaximumSearch<double>();
      foreach(double parameter in parameters)
      {
        double delta = plane.DistanceTo(instance.PointAt(parameter));
        minSearch.Consider(delta, parameter);
        maxSearch.Consider(delta, parameter);
      }

      minimum = minSearch.Instance;
      maximum = maxSearch.Instance;
    }

    public override object FlipDirection(Curve instance)
    {
      // The curve is duplicated before reversing, so the caller's curve is not changed.
      instance = instance.DuplicateCurve();
      instance.Reverse();
      return instance;
    }

    public override Interval GetDomain(Curve instance) => instance.Domain;

    public override object SetDomain(Curve instance, Interval domain)
    {
      // An unchanged domain returns the input itself; otherwise a duplicate carries the new
      // domain.
      if(instance.Domain.Equals(domain))
        return instance;//no work to do

      instance = instance.DuplicateCurve();
      instance.Domain = domain;
      return instance;
    }

    public override Interval[] GetSpans(Curve instance)
    {
      var spans = new Interval[instance.SpanCount];
      for(int i = 0; i < spans.Length; ++i)
        spans[i] = instance.SpanDomain(i);
      return spans;
    }

    public override object Trim(Curve instance, Interval domain)
    {
      // If a reversed interval such as (5,2) returns null, the curve is trimmed as (2,5) and then
      // reversed, so the result runs from 5 back to 2.
      Curve result = instance.Trim(domain);
      //Handle flipped domains
      if(result == null && domain.T0 > domain.T1)
      {
        result = instance.Trim(new Interval(domain.T1, domain.T0));
        result?.Reverse();
      }

      return result;
    }

    public override void Split(Curve instance, double parameter, out object below, out object above)
    {
      // A parameter at or beyond an end puts the whole curve on one side and null on the other; an
      // interior parameter trims out both halves.
      if(parameter <= instance.Domain.Min)
      {
        below = null;
        above = instance;
      }
      else if(parameter >= instance.Domain.Max)
      {
        below = instance;
        above = null;
      }
      else
      {
        below = instance.Trim(instance.Domain.Min, parameter);
        above = instance.Trim(parameter, instance.Domain.Max);
      }
    }

    public override bool IsClosed(Curve instance) => instance.IsClosed;

    public override bool IsPeriodic(Curve instance) => instance.IsPeriodic;

    public override bool IsLinear(Curve instance, double tolerance) => instance.IsLinear(tolerance);

    /// <summary>
    /// Samples SpanCount*3 points, fits a line to them, and reports the largest distance from a
    /// sample to the infinite line.
    /// </summary>
    public override void IsLinear(Curve instance, out Line line, out double deviation)
    {
      //Let's divide by a higher degree so our guesses are less bad
      instance.DivideByCount(instance.SpanCount * 3, true, out Point3d[] points);

      //fit a line first
      Line.TryFitLineToPoints(points, out line);

      deviation = 0;
      foreach(Point3d point in points)
      {
        double pointDeviation = line.DistanceTo(point, false);
        deviation = Math.Max(deviation, pointDeviation);
      }
    }

    public override bool IsPlanar(Curve instance, double tolerance) => instance.IsPlanar(tolerance);

    /// <summary>
    /// Samples the curve the same way and fits a plane; a failed fit gives NaN deviation. Otherwise
    /// the deviation is the largest absolute sample distance, after which StabiliseFrame orients
    /// the normal.
    /// </summary>
    public override void IsPlanar(Curve instance, out Plane plane, out double deviation)
    {
      //Let's divide by a higher degree so our guesses are less bad
      instance.DivideByCount(instance.SpanCount * 3, true, out Point3d[] points);

      //fit a plane first
      if(Plane.FitPlaneToPoints(points, out plane) == PlaneFitResult.Failure)
      {
        deviation = Double.NaN;
        return;
      }

      deviation = 0;
      foreach(Point3d point in points)
      {
        double pointDeviation = Math.Abs(plane.DistanceTo(point));
        deviation = Math.Max(deviation, pointDeviation);
      }

      StabiliseFrame(ref plane, points);
    }

    /// <summary>
    /// Sums the shoelace terms of the points in plane coordinates, with the modulo index closing
    /// the polygon back to the first point. A negative sum means the points wind clockwise about
    /// the normal, so the normal is flipped to make them wind counter-clockwise. The plane is
    /// rebuilt from the origin and the normal, which regenerates its in-plane axes. With fewer than
    /// three points the plane is left as it is.
    /// </summary>
    private static void StabiliseFrame(ref Plane plane, Point3d[] ps)
    {
      //https://math.stackexchange.com/questions/4534336/how-to-obtain-a-best-fit-surface-plane-with-only-a-2-dimensional-thickness-with/4534648#4534648
      if (ps == null || ps.Length < 3) return;

      double sum = 0;

      plane.RemapToPlaneSpace(ps[0], out Point3d ps0);
      for(int i = 1; i <= ps.Length; ++i)
      {
        plane.RemapToPlaneSpace(ps[i % ps.Length], out Point3d ps1);
        sum += ps0.X * ps1.Y - ps1.X * ps0.Y;
        ps0 = ps1;
      }

      Vector3d insideFacingNormal = sum < 0 ? -plane.Normal : plane.Normal;

      plane = new Plane(plane.Origin, insideFacingNormal);
    }
    public override double[] IntersectWith(Curve instance, Plane plane)
    {
      // Uses a 1e-06 tolerance. An overlap is reported by the midpoint of its parameter range on
      // the curve, and no intersections give an empty array.
      CurveIntersections xs = Intersection.CurvePlane(instance, plane, 1e-06);
      if(xs == null || xs.Count == 0)
        return Array.Empty<double>();

      var result = new double[xs.Count];
      for(int i = 0; i < xs.Count; ++i)
      {
        result[i] = xs[i].IsOverlap
          ? xs[i].OverlapA.Mid
          : xs[i].ParameterA;
      }

      return result;
    }
  }
}
