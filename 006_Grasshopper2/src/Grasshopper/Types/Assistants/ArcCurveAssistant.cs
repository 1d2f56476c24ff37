/*
 * Supplies Arc-specific behaviour to the generic curve assistant: conversion to NURBS, ArcCurve or
 * polyline, division into parameters, plane intersection, reversal, trimming, splitting, extension
 * and evaluation. Parameters are the arc's angles, taken from AngleDomain, and both curve
 * conversions reassign that domain so parameters stay interchangeable with the arc. Arc is a value
 * type, so methods that reverse it or edit its domain change their own copy and return it. Extend
 * works recursively: it applies one end's trim or circular growth per call, then calls itself with
 * that end zeroed, and finally joins any straight line extensions into a PolyCurve.
 */
using System;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Holds no fields; every method receives the arc as an argument and returns a new value or the
  /// edited copy.
  /// </summary>
  public sealed class ArcCurveAssistant : CurveAssistant<Arc>
  {
    #region Miscellaneous

    /// <inheritdoc />
    public override NurbsCurve ConvertToNurbsCurve(Arc instance)
    {
      var curve = instance.ToNurbsCurve();
      // ToNurbsCurve has its own parameterization, so the domain is reset to the angle domain to
      // keep parameter ranges matching the arc.
      curve.Domain = instance.AngleDomain;
      return curve;
    }

    /// <inheritdoc />
    public override Curve ConvertToRhinoCurve(Arc instance)
    {
      // The ArcCurve is given the same angle domain, so its start and end parameters equal the
      // arc's start and end angles.
      var curve = new ArcCurve(instance)
      {
        Domain = instance.AngleDomain
      };
      return curve;
    }

    /// <inheritdoc />
    public override Polyline ConvertToPolyline(Arc instance, double deviation, double angle)
    {
      // Both tolerances must be positive because they set the angular step used to sample the arc.
      if (deviation <= 0.0)
        throw new ArgumentException("Absolute deviation must be strictly positive.");
      if (angle <= 0.0)
        throw new ArgumentException("Angle deviation must be strictly positive.");

      double t0 = instance.AngleDomain.T0;
      double t1 = instance.AngleDomain.T1;
      // The result is used as the angular step between polyline vertices and depends on the radius
      // and both tolerances.
      double maxAngle = CircleCurveAssistant.CircularApproximation(instance.Radius, deviation, angle);
      double[] angles = t0.ArrayTo(t1, maxAngle);

      var polyline = new Polyline(angles.Length + 1);
      for (int i = 0; i < angles.Length; i++) polyline.Add(instance.PointAt(angles[i]));
      // When the stepped parameters stop short of t1, the arc end point is appended to finish the
      // polyline. The capacity of angles.Length + 1 leaves room for that extra point.
      if (!angles.Last().Equals(t1)) polyline.Add(instance.PointAt(t1));

      return polyline;
    }
    #endregion

    public override object[] Explode(Arc instance)
    {
      return new object[]
      {
        instance
      };
    }
    public override object[] ExplodeRecursive(Arc instance)
    {
      return new object[]
      {
        instance
      };
    }

    #region Subdivision

    /// <inheritdoc />
    public override double[] DivideByCount(Arc instance, int count)
    {
      if (count < 0)
        throw new ArgumentException("Count may not be negative.");

      double t0 = instance.AngleDomain.T0;
      double t1 = instance.AngleDomain.T1;
      double[] parameters = t0.ArrayTo(t1, count);
      // On a full circle the last parameter gives the same point as the first, so it is dropped to
      // avoid a duplicate division point.
      if (instance.IsCircle) parameters = parameters.RemoveAt(parameters.Length - 1);
      return parameters;
    }

    /// <inheritdoc />
    public override double[] DivideByLength(Arc instance, double length)
    {
      if (length <= 0.0)
        throw new ArgumentException("Length must be strictly positive.");

      double circum = instance.Length;
      // A zero-length arc yields a single parameter of 0.
      if (circum.Equals(0.0)) return new double[1];
      // Converts the length into an angular step by proportion. For example, a quarter arc of
      // radius 2 has Angle π/2 and length π, so a length of 1 gives a step of (π/2)/π = 0.5
      // radians.
      double angle = (instance.Angle * length) / circum;
      double t0 = instance.AngleDomain.T0;
      double t1 = instance.AngleDomain.T1;
      return t0.ArrayTo(t1, angle);
    }

    /// <inheritdoc />
    public override double[] DivideByDistance(Arc instance, double distance)
    {
      if (distance <= 0.0)
        throw new ArgumentException("Distance must be strictly positive.");
      // This is the angle subtended by a chord of the given distance: 2·asin(d/2r). For example,
      // with d = r the angle is π/3. Asin returns NaN when the distance exceeds the diameter, and
      // only the start parameter is given then.
      double angle = 2.0 * System.Math.Asin(0.5 * distance / instance.Radius);

      double t0 = instance.AngleDomain.T0;
      double t1 = instance.AngleDomain.T1;
      // When the chord is longer than the diameter, only the start parameter is returned.
      if (double.IsNaN(angle)) return new[] { t0 };
      return t0.ArrayTo(t1, angle);
    }
    #endregion

    #region Intersection

    /// <inheritdoc />
    public override double[] IntersectWith(Arc instance, Plane plane)
    {
      // The intersection is solved on the full circle, and IsOnArc then keeps only the hits that
      // fall on the arc itself.
      var circle = new Circle(instance);
      bool IsOnArc(double t)
      {

        Point3d p0 = circle.PointAt(t);
        Point3d p1 = instance.ClosestPoint(p0);
        // A circle point lies on the arc only if the arc's closest point to it is within 1e-12.
        // The returned values are the circle's parameters.
        return p0.DistanceTo(p1) < 1e-12;
      }

      switch (Intersection.PlaneCircle(plane, circle, out double t1, out double t2))
      {
        // A tangent contact gives one point, kept only when it lies on the arc.
        case PlaneCircleIntersection.Tangent: return IsOnArc(t1) ? new[] { t1 } : new double[0];
        case PlaneCircleIntersection.Secant:
          // Each secant hit is tested separately, so zero, one or two parameters can come back,
          // and they keep their order.
          if (IsOnArc(t1)) return IsOnArc(t2) ? new[] { t1, t2 } : new[] { t1 };
          return IsOnArc(t2) ? new[] { t2 } : new double[0];
        default: return new double[0];
      }
    }
    #endregion

    #region Mechanical manipulation

    /// <inheritdoc />
    public override object FlipDirection(Arc instance)
    {
      // Reverse changes the local copy, which is returned so the caller gets the flipped arc.
      instance.Reverse();
      return instance;
    }

    /// <inheritdoc />
    public override object FlipDirection(Arc instance, Vector3d guide)
    {
      // A circle has no chord to compare against the guide, so it is returned unchanged.
      if (instance.IsCircle) return instance;
      Vector3d chord = instance.EndPoint - instance.StartPoint;
      // The arc is kept unless IsParallelTo reports the chord as pointing against the guide (a
      // negative result); otherwise it is reversed.
      return chord.IsParallelTo(guide, 0.5 * Math.PI) >= 0 ? instance : FlipDirection(instance);
    }

    /// <inheritdoc />
    public override object FlipDirection(Arc instance, Plane guide, CurvePlaneOrientation orientation)
    {
      // This circle lies in the arc's plane and is used only to test the arc's turning direction
      // against the guide plane.
      var circle = new Circle(instance.Plane, instance.Radius);
      switch (orientation)
      {
        case CurvePlaneOrientation.Clockwise:
          {
            return CircleCurveAssistant.IsClockwise(guide, circle) ? instance : FlipDirection(instance);
          }
        case CurvePlaneOrientation.AntiClockwise:
          {
            return !CircleCurveAssistant.IsClockwise(guide, circle) ? instance : FlipDirection(instance);
          }
        case CurvePlaneOrientation.Convergent:
          {
            if (instance.IsCircle) return instance;
            // Convergent keeps the arc when it ends at least as close to the guide origin as it
            // starts. Squared distances give the same ordering without a square root.
            double extr0 = guide.Origin.DistanceToSquared(instance.StartPoint);
            double extr1 = guide.Origin.DistanceToSquared(instance.EndPoint);
            return extr0 >= extr1 ? instance : FlipDirection(instance);
          }
        case CurvePlaneOrientation.Divergent:
          {
            if (instance.IsCircle) return instance;
            // Divergent keeps the arc when its start is not farther from the guide origin than its
            // end. On a tie the arc is kept unchanged, as in the convergent case.
            double extr0 = guide.Origin.DistanceToSquared(instance.StartPoint);
            double extr1 = guide.Origin.DistanceToSquared(instance.EndPoint);
            return extr0 <= extr1 ? instance : FlipDirection(instance);
          }
        default: throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null);
      }
    }

    /// <inheritdoc />
    public override object Trim(Arc instance, Interval domain)
    {
      // The new arc covers only the overlap of the two intervals. For example, an arc over 0..π
      // trimmed to π/2..2π keeps π/2..π.
      var result = Interval.FromIntersection(instance.AngleDomain, domain);
      return new Arc(new Circle(instance.Plane, instance.Radius), result);
    }

    /// <inheritdoc />
    public override void Split(Arc instance, double parameter, out object below, out object above)
    {
      // Maps the parameter to 0 at the start and 1 at the end. For example, with domain 0..π the
      // parameter π/4 gives 0.25.
      var angle = instance.AngleDomain.NormalizedParameterAt(parameter);
      // A split at or before the start, or any split of a circle, leaves nothing below and returns
      // the whole arc above.
      if (angle <= 0.0 || instance.IsCircle)
      {
        below = null;
        above = instance;
      }
      else if (angle >= 1.0)
      {
        below = instance;
        above = null;
      }
      else
      {
        // The two pieces share the split parameter, so below ends exactly where above begins.
        var a0 = new Interval(instance.AngleDomain.T0, parameter);
        var a1 = new Interval(parameter, instance.AngleDomain.T1);
        below = new Arc(new Circle(instance.Plane, instance.Radius), a0);
        above = new Arc(new Circle(instance.Plane, instance.Radius), a1);
      }
    }

    #endregion

    #region Extension

    /// <inheritdoc />
    public override object Extend(Arc instance, CurveExtension start, CurveExtension end)
    {
      // A zero radius or two zero extensions leave the arc as it is.
      if (instance.Radius.Equals(0.0)) return instance;
      if (start.Length.Equals(0.0) && end.Length.Equals(0.0)) return instance;
      // A circle cannot grow, so non-negative extensions are ignored.
      if (instance.IsCircle && start.Length >= 0.0 && end.Length >= 0.0) return instance;
      // Combined trims longer than the arc remove it entirely. For example, with length 5, trims
      // of −3 and −3 give −6 < −5, so the result is null.
      if (start.Length + end.Length < -instance.Length) return null;

      if (CompleteCircle(instance, start, end)) return new Circle(instance.Plane, instance.Radius);
      else
      {
        // Trims shorter than the arc are applied first, one end per recursive call.
        if (start.Length < 0.0 && -start.Length < instance.Length)
          return Extend(TrimArcStart(instance, start.Length), CurveExtension.Zero, end);
        if (end.Length < 0.0 && -end.Length < instance.Length)
          return Extend(TrimArcEnd(instance, end.Length), start, CurveExtension.Zero);

        // Circular growth pushes T0 outward by the angle for that length. The sign depends on
        // whether the domain runs forwards or backwards.
        if (start.Length > 0.0 && start.Style != CurveExtensionStyle.Line)
        {
          var angle = CircleCurveAssistant.AnglePerLength(instance.Radius, start.Length);
          var domain = instance.AngleDomain;
          if (domain.IsIncreasing) domain.T0 -= angle;
          else domain.T0 += angle;
          instance.AngleDomain = domain;
          return Extend(instance, CurveExtension.Zero, end);
        }

        if (end.Length > 0.0 && end.Style != CurveExtensionStyle.Line)
        {
          var angle = CircleCurveAssistant.AnglePerLength(instance.Radius, end.Length);
          var domain = instance.AngleDomain;
          if (domain.IsIncreasing) domain.T1 += angle;
          else domain.T1 -= angle;
          instance.AngleDomain = domain;
          return Extend(instance, start, CurveExtension.Zero);
        }

        // By this point only line-style growth, or a trim at least as long as the arc, is left to
        // handle.
        var line0 = ArcExtensionLineAtStart(instance, start);
        var line1 = ArcExtensionLineAtEnd(instance, end);

        if (line0.IsValid || line1.IsValid)
        {
          var polycurve = new PolyCurve();
          if (line0.IsValid) polycurve.Append(line0);
          polycurve.Append(instance);
          if (line1.IsValid) polycurve.Append(line1);

          Curve result = polycurve;
          // A trim that was too long to remove from the arc is taken from the joined curve by
          // length. For example, an arc of length 5 with start −6 and a line end of 3 gives a
          // curve of length 8, and cutting at length 6 leaves 2 units of the line.
          if (start.Length < 0.0)
            if (result.LengthParameter(-start.Length, out double t0, 1e-16))
              result = result.Split(t0)[1];
          if (end.Length < 0.0)
            if (result.LengthParameter(result.GetLength() + end.Length, out double t1, 1e-16))
              result = result.Split(t1)[0];
          return result;
        }
        else throw new InvalidOperationException("Should we be able to reach this point?");
      }
    }
    /// <summary>
    /// True when the net growth reaches the full circumference and no growing end is line-style.
    /// For example, with radius 1, an arc of length π and arc-style growth of 2 at each end reaches
    /// π + 4 ≥ 2π, so the result is a circle.
    /// </summary>
    private static bool CompleteCircle(Arc instance, CurveExtension start, CurveExtension end)
    {
      double delta = start.Length + end.Length;
      if (delta <= 0.0) return false;
      double length = instance.Length;
      double circum = instance.Circumference;
      if (length + delta < circum) return false;
      if (start.Length > 0.0 && start.Style == CurveExtensionStyle.Line) return false;
      if (end.Length > 0.0 && end.Style == CurveExtensionStyle.Line) return false;
      return true;
    }

    private static Arc TrimArcStart(Arc instance, double length)
    {
      // The sign of length is ignored, so callers may pass the negative trim value directly. T0
      // moves inward by the angle for that length.
      var angle = CircleCurveAssistant.AnglePerLength(instance.Radius, Math.Abs(length));
      var domain = instance.AngleDomain;
      if (domain.IsIncreasing) domain.T0 += angle;
      else domain.T0 -= angle;
      instance.AngleDomain = domain;
      return instance;
    }
    private static Arc TrimArcEnd(Arc instance, double length)
    {
      // Mirrors TrimArcStart at the other end by moving T1 inward.
      var angle = CircleCurveAssistant.AnglePerLength(instance.Radius, Math.Abs(length));
      var domain = instance.AngleDomain;
      if (domain.IsIncreasing) domain.T1 -= angle;
      else domain.T1 += angle;
      instance.AngleDomain = domain;
      return instance;
    }

    private static Line ArcExtensionLineAtStart(Arc instance, CurveExtension extension)
    {
      // Line.Unset marks that there is no segment, and Extend detects this through IsValid.
      if (extension.Length <= 0.0) return Line.Unset;
      if (extension.Style != CurveExtensionStyle.Line) return Line.Unset;
      double t = instance.AngleDomain.T0;
      Point3d p = instance.PointAt(t);
      Vector3d v = instance.TangentAt(t);
      // The segment runs backwards along the start tangent and ends at the start point, so it
      // joins the arc without a gap.
      return new Line(p - v * extension.Length, p);
    }
    private static Line ArcExtensionLineAtEnd(Arc instance, CurveExtension extension)
    {
      if (extension.Length <= 0.0) return Line.Unset;
      if (extension.Style != CurveExtensionStyle.Line) return Line.Unset;
      double t = instance.AngleDomain.T1;
      Point3d p = instance.PointAt(t);
      Vector3d v = instance.TangentAt(t);
      // The segment starts at the end point and continues along the end tangent.
      return new Line(p, p + v * extension.Length);
    }
    #endregion

    #region Evaluation

    /// <inheritdoc />
    public override bool IsLinear(Arc instance, double tolerance)
    {
      // Linearity is judged by the deviation of the best-fit line from the overload below.
      IsLinear(instance, out _, out double deviation);
      return deviation <= tolerance;
    }

    /// <inheritdoc />
    public override void IsLinear(Arc instance, out Line line, out double deviation)
    {
      if (instance.IsCircle)
      {
        // A circle is approximated by a diameter, with a deviation equal to its radius.
        line = new Line(instance.PointAt(0.0), instance.PointAt(Math.PI));
        deviation = instance.Radius;
      }
      else
      {
        line = new Line(instance.StartPoint, instance.EndPoint);
        var p0 = instance.MidPoint;
        var p1 = line.PointAt(0.5);
        // The chord is shifted halfway toward the arc midpoint, which splits the sagitta evenly.
        // For example, a semicircle of radius 2 has sagitta 2, so the line moves 1 and the
        // deviation is 1.
        var v = 0.5 * (p0 - p1);
        line.From += v;
        line.To += v;
        deviation = v.Length;
      }
    }

    /// <inheritdoc />
    public override bool IsPlanar(Arc instance, double tolerance) => true;

    /// <inheritdoc />
    public override void IsPlanar(Arc instance, out Plane plane, out double deviation)
    {
      plane = instance.Plane;
      deviation = 0.0;
    }

    /// <inheritdoc />
    public override bool IsClosed(Arc instance) => instance.IsCircle;

    /// <inheritdoc />
    public override bool IsPeriodic(Arc instance) => false;

    /// <inheritdoc />
    public override bool IsContinuous(Arc instance, double parameter, Continuity continuity) => true;

    /// <inheritdoc />
    public override Interval GetDomain(Arc instance)
    {
      return instance.AngleDomain;
    }

    /// <inheritdoc />
    public override object SetDomain(Arc instance, Interval domain)
    {
      // An ArcCurve is returned because editing the Arc's angle domain would change which part of
      // the circle it covers.
      return new ArcCurve(instance) { Domain = domain };
    }

    /// <inheritdoc />
    public override Interval[] GetSpans(Arc instance) => new[] { instance.AngleDomain };

    /// <inheritdoc />
    public override double FindClosestParameter(Arc instance, Point3d point)
    {
      return instance.ClosestParameter(point);
    }

    /// <inheritdoc />
    public override double FindFurthestParameter(Arc instance, Point3d point)
    {
      if (!instance.IsValid) return double.NaN;
      var circle = new Circle(instance.Plane, instance.Radius);
      circle.ClosestParameter(point, out double t);
      // Adding π gives the antipode on the circle, and Wrap brings it back into 0..2π. For
      // example, a closest angle of π/4 becomes 5π/4.
      t += Math.PI; // Opposite point
      t = Maths.Wrap(t, 0.0, 2.0 * Math.PI);
      point = circle.PointAt(t);
      // The arc point closest to the antipode is taken as the farthest point on the arc.
      return instance.ClosestParameter(point);
    }

    /// <inheritdoc />
    public override void FindPositionExtremes(Arc instance, Plane plane, out double minimum, out double maximum)
    {
      throw new NotImplementedException();
    }

    /// <inheritdoc />
    public override void FindCurvatureExtremes(Arc instance, out double minimum, out double maximum)
    {
      minimum = instance.AngleDomain.Min;
      maximum = minimum;
    }

    /// <inheritdoc />
    public override double[] FindInflections(Arc instance) => new double[0];

    /// <inheritdoc />
    public override void GetEndPoints(Arc instance, out Point3d start, out Point3d end)
    {
      start = instance.StartPoint;
      end = instance.EndPoint;
    }

    /// <inheritdoc />
    public override void GetEndTangents(Arc instance, out Vector3d start, out Vector3d end)
    {
      var domain = instance.AngleDomain;
      start = instance.TangentAt(domain.T0);
      end = instance.TangentAt(domain.T1);
    }

    /// <inheritdoc />
    public override BoundingBox BoundingBox(Arc instance)
    {
      return instance.BoundingBox();
    }

    /// <inheritdoc />
    public override Point3d EvaluatePosition(Arc instance, double parameter)
    {
      return instance.PointAt(parameter);
    }

    /// <inheritdoc />
    public override Vector3d EvaluateTangent(Arc instance, double parameter, CurveEvaluationSide side)
    {
      return instance.TangentAt(parameter);
    }

    /// <inheritdoc />
    public override Vector3d EvaluateCurvature(Arc instance, double parameter, CurveEvaluationSide side)
    {
      // A zero radius has no defined curvature, so Unset is returned.
      if (instance.Radius.Equals(0.0)) return Vector3d.Unset;
      Point3d P = instance.PointAt(parameter);
      Vector3d v = instance.Center - P;
      v.Unitize();
      // The curvature vector points toward the centre with magnitude 1/radius. For example, radius
      // 4 gives a length of 0.25.
      v *= 1.0 / instance.Radius;
      return v;
    }

    /// <inheritdoc />
    public override Plane EvaluatePerpendicular(Arc instance, double parameter, CurveEvaluationSide side)
    {
      Point3d P = instance.PointAt(parameter);
      Vector3d T = instance.TangentAt(parameter);
      Vector3d D = P - instance.Center;
      Vector3d N = Vector3d.CrossProduct(T, D);
      // The plane's x axis points radially outward and its y axis is T×D. Its normal, D×(T×D),
      // then runs along the tangent, which makes the plane perpendicular to the arc.
      return new Plane(P, D, N);
    }

    /// <inheritdoc />
    public override Vector3d[] EvaluateDerivatives(Arc instance, double parameter, CurveEvaluationSide side, int count)
    {
      var derivatives = new Vector3d[count + 1];
      derivatives[0] = new Vector3d(instance.PointAt(parameter));

      throw new NotImplementedException();
    }

    /// <inheritdoc />
    public override double GetLength(Arc instance) => instance.Length;

    /// <inheritdoc />
    public override bool LengthToParameter(Arc instance, double length, out double parameter)
    {
      // A zero radius cannot map a length to an angle, so this reports failure with parameter 0.
      if (instance.Radius.Equals(0.0))
      {
        parameter = 0.0;
        return false;
      }
      // The parameter is the start angle plus the angle for that length. Success is reported only
      // when it falls inside the arc's domain.
      parameter = instance.AngleDomain.T0 + CircleCurveAssistant.AnglePerLength(instance.Radius, length);
      return instance.AngleDomain.IncludesParameter(parameter);
    }

    /// <inheritdoc />
    public override bool ParameterToLength(Arc instance, double parameter, out double length)
    {
      throw new NotImplementedException();
    }

    /// <inheritdoc />
    public override CurveDiscontinuity[] FindDiscontinuities(Arc instance, Continuity continuityLimit)
    {
      return new CurveDiscontinuity[0];
    }
    #endregion
  }
}
