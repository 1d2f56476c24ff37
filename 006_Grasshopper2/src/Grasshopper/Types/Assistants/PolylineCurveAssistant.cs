/*
 * Adapts RhinoCommon's Polyline to the shared curve interface by treating it as a curve whose
 * parameter runs from 0 to SegmentCount. Integer parameters land on vertices, and the fraction
 * selects a point along the following segment. Domain, span, tangent, split, trim and extend logic
 * all rely on this one parameterisation, so changing it in one method breaks the others.
 * Operations that need a general curve, such as NURBS or custom-domain results, wrap the polyline
 * in a NurbsCurve or PolylineCurve instead of changing the polyline.
 */
using System;
using Grasshopper.Types.Assistant;
using Rhino.Geometry;
using Grasshopper.Extensions;
using System.Linq;
using Prose;
using Grasshopper.Extensions.Collections;

#pragma warning disable 1591

namespace Grasshopper.Types.Assistants
{
  public sealed class PolylineCurveAssistant : CurveAssistant<Polyline>
  {
    public override NurbsCurve ConvertToNurbsCurve(Polyline instance)
    {
      // Converts through a NURBS curve and sets the domain to 0..SegmentCount, so the result shares
      // the polyline's segment-count parameterisation of GetDomain.
      var curve = instance.ToNurbsCurve();
      curve.Domain = new Interval(0.0, instance.SegmentCount);
      return curve;
    }

    public override Curve ConvertToRhinoCurve(Polyline instance)
    {
      return new PolylineCurve(instance);
    }

    public override Polyline ConvertToPolyline(Polyline instance, double deviation, double angle)
    {
      return instance;
    }

    public override object[] Explode(Polyline instance)
    {
      // Each segment is boxed as an object so it matches the untyped return shared by all curve
      // assistants.
      return instance.GetSegments().Convert(s => (object)s);
    }

    public override object[] ExplodeRecursive(Polyline instance)
    {
      // A polyline's segments are lines with no further structure, so a recursive explode gives
      // the same result as a single-level one.
      return Explode(instance);
    }

    public override double[] DivideByCount(Polyline instance, int count)
    {
      double[] ts; Point3d[] _;
      instance.DivideByCount(count, out ts, out _);
      // On a closed polyline the last division parameter lands on the same point as the first, so
      // it is dropped to avoid returning the start twice.
      if (instance.IsClosed)
        ts = ts.RemoveAt(ts.Length - 1);
      return ts;
    }

    public override double[] DivideByLength(Polyline instance, double length)
    {
      instance.DivideByLength(length, out double[] ts, out Point3d[] _);
      return ts;
    }

    public override double[] DivideByDistance(Polyline instance, double distance)
    {
      instance.DivideByDistance(distance, out double[] ts, out Point3d[] _);
      return ts;
    }

    public override double[] IntersectWith(Polyline instance, Plane plane)
    {
      return instance.IntersectionParameters(plane).ToArray();
    }

    public override object FlipDirection(Polyline instance)
    {
      // The polyline is duplicated before reversing so the caller's instance keeps its original
      // direction.
      instance = instance.Duplicate();
      instance.Reverse();
      return instance;
    }

    public override object FlipDirection(Polyline instance, Vector3d guide)
    {
      // A closed polyline starts and ends at the same vertex, so there is no start-to-end
      // direction to compare with the guide.
      if (instance.IsClosed)
        return instance;

      var direction = instance.Last - instance[0];
      // The chord from first to last vertex is tested against the guide with a 90-degree
      // tolerance, so the polyline is reversed only when its chord points away from the guide.
      return direction.IsParallelTo(guide, Math.PI / 2.0) == -1
        ? FlipDirection(instance)
        : instance;
    }

    public override object FlipDirection(Polyline instance, Plane guide, CurvePlaneOrientation orientation)
    {
      switch (orientation)
      {
        case CurvePlaneOrientation.None:
          return instance;

        case CurvePlaneOrientation.Clockwise:
          if (instance.Orientation(guide) == CurvePlaneOrientation.AntiClockwise)
            return FlipDirection(instance);
          return instance;

        case CurvePlaneOrientation.AntiClockwise:
          if (instance.Orientation(guide) == CurvePlaneOrientation.Clockwise)
            return FlipDirection(instance);
          return instance;

        // Convergent and Divergent compare the direction of travel with the guide plane's origin,
        // which has no meaning for a closed loop, so closed polylines are returned unchanged.
        case CurvePlaneOrientation.Convergent:
          if (instance.IsClosed)
            return instance;
          if (instance.Direction(guide.Origin) == CurvePlaneOrientation.Divergent)
            return FlipDirection(instance);
          return instance;

        case CurvePlaneOrientation.Divergent:
          if (instance.IsClosed)
            return instance;
          if (instance.Direction(guide.Origin) == CurvePlaneOrientation.Convergent)
            return FlipDirection(instance);
          return instance;

        default:
          throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null);
      }
    }

    public override object Trim(Polyline instance, Interval domain)
    {
      var trimmedPoints = instance.Trim(domain.T0, domain.T1);
      // Trim returns only the points inside the parameter interval, so a new Polyline is built
      // around them.
      return new Polyline(trimmedPoints);
    }

    public override void Split(Polyline instance, double parameter, out object below, out object above)
    {
      // A parameter at or before the start leaves nothing below, so below is null and the whole
      // polyline is above; the next check mirrors this at the end of the domain.
      if (parameter <= 0.0)
      {
        below = null;
        above = instance;
        return;
      }

      if (parameter >= instance.SegmentCount)
      {
        below = instance;
        above = null;
        return;
      }

      // Both halves are cut at the same parameter, so they share the split point as an end vertex.
      below = new Polyline(instance.Trim(0.0, parameter));
      above = new Polyline(instance.Trim(parameter, (double)instance.SegmentCount));
    }

    /// <summary>
    /// Each call deals with one end and then recurses with that end set to CurveExtension.Zero, so
    /// every branch runs at most once. A positive length moves the end vertex outward along its end
    /// tangent. A negative length trims that amount of arc length from the end. For example,
    /// extending a polyline of length 10 by an end of -3 trims it at the parameter found for length
    /// 7.
    /// </summary>
    public override object Extend(Polyline instance, CurveExtension start, CurveExtension end)
    {
      if (start.Length > 0.0)
      {
        instance = instance.Duplicate();
        var tangent = instance.TangentAt(0.0);
        instance[0] = instance[0] - tangent * start.Length;
        return Extend(instance, CurveExtension.Zero, end);
      }

      if (end.Length > 0.0)
      {
        instance = instance.Duplicate();
        var last = instance.SegmentCount;
        var tangent = instance.TangentAt(last);

        instance[last] = instance[last] + tangent * end.Length;
        return Extend(instance, start, CurveExtension.Zero);
      }

      if (start.Length < 0.0)
      {
        LengthToParameter(instance, -start.Length, out var t0);
        // Trimming keeps the parameter domain measured from the new first vertex, so the recursive
        // call can still use SegmentCount and Length of the trimmed polyline.
        instance = instance.Trim(new Interval(t0, instance.SegmentCount));
        return Extend(instance, CurveExtension.Zero, end);
      }

      if (end.Length < 0.0)
      {
        LengthToParameter(instance, instance.Length + end.Length, out var t1);
        return instance.Trim(new Interval(0.0, t1));
      }

      return instance;
    }

    public override bool IsLinear(Polyline instance, double tolerance)
    {
      // Both linearity and planarity pass when the largest vertex distance from the fitted line or
      // plane is within tolerance. A NaN deviation from a failed fit fails the comparison, so the
      // result is false.
      IsLinear(instance, out _, out var deviation);
      return deviation <= tolerance;
    }

    public override void IsLinear(Polyline instance, out Line line, out double deviation)
    {
      if (instance.Count == 0)
      {
        line = Line.Unset;
        deviation = double.NaN;
        return;
      }

      if (instance.Count == 1)
      {
        line = new Line(instance[0], instance[0]);
        deviation = 0.0;
        return;
      }

      // With two or more points, a least-squares line is fitted and the deviation is the largest
      // distance from any vertex to that infinite line (DistanceTo with false).
      if (!Line.TryFitLineToPoints(instance, out line))
      {
        line = Line.Unset;
        deviation = double.NaN;
        return;
      }

      deviation = 0.0;
      for (var i = 0; i < instance.Count; i++)
      {
        deviation = Math.Max(deviation, line.DistanceTo(instance[i], false));
      }
    }

    public override bool IsPlanar(Polyline instance, double tolerance)
    {
      IsPlanar(instance, out _, out var deviation);
      return deviation <= tolerance;
    }

    public override void IsPlanar(Polyline instance, out Plane plane, out double deviation)
    {
      if (instance.Count == 0)
      {
        plane = Plane.Unset;
        deviation = double.NaN;
        return;
      }

      if (instance.Count == 1)
      {
        plane = new Plane(instance[0], Vector3d.XAxis, Vector3d.YAxis);
        deviation = 0.0;
        return;
      }

      var result = Plane.FitPlaneToPoints(instance, out plane);
      switch (result)
      {
        case PlaneFitResult.Success:
        // An inconclusive fit still returns a plane, so the deviation is measured against it
        // instead of being reported as a failure.
        case PlaneFitResult.Inconclusive:
          deviation = 0.0;
          for (var i = 0; i < instance.Count; i++)
          {
            deviation = Math.Max(deviation, Math.Abs(plane.DistanceTo(instance[i])));
          }
          break;

        default:
          plane = Plane.Unset;
          deviation = double.NaN;
          break;
      }
    }

    public override bool IsClosed(Polyline instance)
    {
      return instance.IsClosed;
    }

    public override bool IsPeriodic(Polyline instance)
    {
      return false;
    }

    public override bool IsContinuous(Polyline instance, double parameter, Continuity continuity)
    {
      // Segments are straight, so the curve is smooth everywhere except possibly at vertices,
      // which are exactly the integer parameters; the requested continuity level is not consulted.
      return !parameter.IsInteger32();
    }

    public override Interval GetDomain(Polyline instance)
    {
      return new Interval(0.0, instance.SegmentCount);
    }

    public override object SetDomain(Polyline instance, Interval domain)
    {
      if (domain.T0.Equals(0.0) && domain.T1.Equals((double)instance.SegmentCount))
        return instance;

      // A Polyline cannot carry a domain other than 0..SegmentCount, so any other domain needs a
      // PolylineCurve wrapper.
      var shifted = new PolylineCurve(instance);
      shifted.Domain = domain;
      return shifted;
    }

    public override Interval[] GetSpans(Polyline instance)
    {
      // Each span is the unit interval [t, t+1] covering one segment; three segments give [0,1],
      // [1,2] and [2,3].
      return 0.ArrayTo(instance.SegmentCount).Convert(t => new Interval(t, t + 1));
    }

    public override double FindClosestParameter(Polyline instance, Point3d point)
    {
      return instance.ClosestParameter(point);
    }

    /// <summary>
    /// The furthest point of a polyline from any point is one of its vertices, so only the vertices
    /// are compared. Vertex index i is the parameter i in the 0..SegmentCount domain.
    /// </summary>
    public override double FindFurthestParameter(Polyline instance, Point3d point)
    {
      var max = new Maths.MaximumSearch<int>();
      for (var i = 0; i < instance.Count; i++)
      {
        max.Consider(instance[i].DistanceToSquared(point), i);
      }

      return max.Instance;
    }

    public override void FindPositionExtremes(Polyline instance, Plane plane, out double minimum, out double maximum)
    {
      var min = new Maths.MinimumSearch<int>();
      var max = new Maths.MaximumSearch<int>();
      for (var i = 0; i < instance.Count; i++)
      {
        var distance = plane.DistanceTo(instance[i]);

        min.Consider(distance, i);
        max.Consider(distance, i);
      }

      minimum = min.Instance;
      maximum = max.Instance;
    }

    public override void FindCurvatureExtremes(Polyline instance, out double minimum, out double maximum)
    {
      // Straight segments have zero curvature, and the kinks at vertices are not counted as
      // curvature.
      minimum = 0.0;
      maximum = 0.0;
    }

    public override double[] FindInflections(Polyline instance)
    {
      return Array.Empty<double>();
    }

    public override void GetEndPoints(Polyline instance, out Point3d start, out Point3d end)
    {
      start = instance[0];
      end = instance.Last;
    }

    public override void GetEndTangents(Polyline instance, out Vector3d start, out Vector3d end)
    {
      start = instance.TangentAt(0.0);
      // Evaluating at SegmentCount minus 0.1 keeps the parameter inside the last segment, so the
      // end tangent is that segment's direction.
      end = instance.TangentAt(instance.SegmentCount - 0.1);
    }

    public override BoundingBox BoundingBox(Polyline instance)
    {
      return instance.BoundingBox;
    }

    public override Point3d EvaluatePosition(Polyline instance, double parameter)
    {
      return instance.PointAt(parameter);
    }

    public override Vector3d EvaluateTangent(Polyline instance, double parameter, CurveEvaluationSide side)
    {
      // At an interior vertex the tangent differs on each side, so the parameter is moved 0.1 into
      // the segment before (Below) or after (Above). For example, parameter 2 with Below evaluates
      // at 1.9, which lies on segment 1. The end parameters 0 and SegmentCount are left alone
      // because only one segment touches them.
      if (parameter.IsInteger32())
      {
        var integer = (int)parameter;
        if (integer > 0 && integer < instance.SegmentCount)
        {
          if (side == CurveEvaluationSide.Below)
            parameter -= 0.1;
          else if (side == CurveEvaluationSide.Above)
            parameter += 0.1;
        }
      }
      return instance.TangentAt(parameter);
    }
    
    public override Vector3d EvaluateCurvature(Polyline instance, double parameter, CurveEvaluationSide side)
    {
      return Vector3d.Zero;
    }

    public override Plane EvaluatePerpendicular(Polyline instance, double parameter, CurveEvaluationSide side)
    {
      var vector = EvaluateTangent(instance, parameter, side);
      return new Plane(instance.PointAt(parameter), vector);
    }

    public override Vector3d[] EvaluateDerivatives(Polyline instance, double parameter, CurveEvaluationSide side, int count)
    {
      // Only the position and the first derivative (the direction of the segment at the truncated
      // parameter, clamped to the last segment) are filled in. Higher derivatives of a straight
      // segment stay zero.
      var vectors = new Vector3d[count + 1];
      vectors[0] = new Vector3d(instance.PointAt(parameter));
      vectors[1] = instance.SegmentAt(Math.Min((int)parameter, instance.SegmentCount - 1)).Direction;
      return vectors;
    }

    public override double GetLength(Polyline instance)
    {
      return instance.Perimeter();
    }

    public override bool LengthToParameter(Polyline instance, double length, out double parameter)
    {
      parameter = instance.ParameterAtLength(length);
      // ParameterAtLength and LengthAtParameter signal failure with NaN, which becomes the false
      // return.
      return !double.IsNaN(parameter);
    }

    public override bool ParameterToLength(Polyline instance, double parameter, out double length)
    {
      length = instance.LengthAtParameter(parameter);
      return !double.IsNaN(length);
    }

    public override CurveDiscontinuity[] FindDiscontinuities(Polyline instance, Continuity continuityLimit)
    {
      // Every vertex, including both ends, is reported as a position-only (C0) discontinuity
      // whatever continuityLimit is.
      return 0.ArrayTo(instance.Count).Convert(i => new CurveDiscontinuity(i, Continuity.C0_locus_continuous));
    }
  }
}
