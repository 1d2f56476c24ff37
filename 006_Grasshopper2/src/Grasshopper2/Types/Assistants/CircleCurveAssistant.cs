/*
 * Adapts Rhino's Circle value to the generic curve assistant operations: conversion to NURBS, arc
 * and polyline curves, division, intersection, trimming, extension, evaluation and mapping between
 * length and parameter. Every operation treats the circle as parameterised from 0 to two pi. The
 * conversions force that domain onto the Rhino curves they build, and parameters computed here are
 * wrapped back into it. The polyline conversion gets its step angle from the public static
 * approximation helpers. Operations that produce less than a full turn, such as trimming,
 * extending or setting another domain, return an Arc or ArcCurve instead of a Circle.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;

namespace Grasshopper2.Types.Assistants {

  /// <summary>
  /// The <see cref="CircleCurveAssistant"/> is used for handling <see cref="Circle"/>
  /// curves in Grasshopper.
  /// </summary>
  public sealed class CircleCurveAssistant : CurveAssistant<Circle> {

    /// <summary>
    /// Caps a single polyline step at a third of a turn, so even the coarsest approximation spans
    /// the circle with at least three segments.
    /// </summary>
    private const double MaximumAngle = Maths.TwoPi / 3.0;

    /// <inheritdoc/>
    public override NurbsCurve ConvertToNurbsCurve(Circle instance) {
      var nc = instance.ToNurbsCurve();
      // Forces the 0 to two pi domain so NURBS parameters match those from GetDomain and the
      // division methods.
      nc.Domain = new Interval(0.0, Maths.TwoPi);
      return nc;
    }

    /// <inheritdoc/>
    public override Curve ConvertToRhinoCurve(Circle instance) {
      var arc = new ArcCurve(instance);
      // Same domain as GetDomain, so parameters passed to or read from this curve agree with the
      // rest of the assistant.
      arc.Domain = new Interval(0.0, Maths.TwoPi);
      return arc;
    }

    /// <inheritdoc/>
    public override Polyline ConvertToPolyline(Circle instance, double deviation, double angle) {
      // Zero tolerances would make the helpers below return a zero step, which cannot produce a
      // finite set of samples.
      if (deviation <= 0.0)
        throw new ArgumentException("Tier deviation must be strictly positive.");
      if (angle <= 0.0)
        throw new ArgumentException("Angle deviation must be strictly positive.");

      // Uses the finer of the deviation and angle limits. Example: radius 10, deviation 0.1 and
      // angle 0.1 give steps of about 0.283 and 0.2, so 0.2 is used.
      double theta = CircularApproximation(instance.Radius, deviation, angle);
      double[] t = FloatingPointExtensionMethods.ArrayTo(0.0, Maths.TwoPi, theta);
      // The extra capacity leaves room for the closing point.
      Polyline polyline = new Polyline(t.Length + 1);

      for (int i = 0; i < t.Length; i++)
        polyline.Add(instance.PointAt(t[i]));
      // Adds the closing point only when the last sample does not already coincide with the first.
      if (!polyline.IsClosed)
        polyline.Add(polyline[0]);

      return polyline;
    }

    /// <inheritdoc/>
    public static double CircularApproximation(double radius, double deviation, double angle) {
      double t1 = CircularDeviationApproximation(radius, deviation);
      double t2 = CircularAngularApproximation(angle);
      return Math.Min(t1, t2);
    }

    /// <inheritdoc/>
    public static double CircularDeviationApproximation(double radius, double deviation) {
      // Past 0.9 of the radius, the acos step (at least 2·acos(0.1), about 2.94) already exceeds
      // the cap. The guard also covers a zero radius, which would divide by zero below, and
      // deviations over twice the radius, where acos would return NaN.
      if (deviation > 0.9 * radius)
        return MaximumAngle;

      // A chord spanning angle θ sits r(1 − cos(θ/2)) from the arc at its middle, so solving for
      // that gap gives θ = 2·acos((r − d)/r). Example: r = 10, d = 0.1 gives about 0.283 rad,
      // roughly 22 segments.
      double x = (radius - deviation) / radius;
      return Math.Min(2.0 * Math.Acos(x), MaximumAngle);
    }

    /// <inheritdoc/>
    public static double CircularAngularApproximation(double angle) {
      // A chord meets the arc tangents at half its subtended angle, so the allowed angle deviation
      // permits a step of twice that angle.
      return Math.Min(2.0 * angle, MaximumAngle);
    }

    /// <inheritdoc/>
    public override object[] Explode(Circle instance) {
      // A circle is a single segment, so exploding it, recursively or not, yields the circle
      // itself.
      var results = new object[1];
      results[0] = instance;
      return results;
    }

    /// <inheritdoc/>
    public override object[] ExplodeRecursive(Circle instance) {
      var results = new object[1];
      results[0] = instance;
      return results;
    }

    /// <inheritdoc/>
    public override double[] DivideByCount(Circle instance, int count) {
      // A count of zero is allowed and passed through to the range helper.
      if (count < 0)
        throw new ArgumentException("Count may not be negative.");

      double[] t = FloatingPointExtensionMethods.ArrayTo(0.0, Maths.TwoPi, count);

      // Removes the element at index count. When the range includes two pi, this keeps the seam
      // from being listed twice on the closed circle.
      return ArrayEx.RemoveAt(t, count);
    }

    /// <inheritdoc/>
    public override double[] DivideByLength(Circle instance, double length) {
      if (length <= 0.0)
        throw new ArgumentException("Length must be strictly positive.");

      double circumference = instance.Circumference;
      // A zero-length circle yields one parameter, 0, since a new double array is zero-filled.
      if (circumference.Equals(0.0))
        return new double[1];

      // Converts the arc length into a parameter step. Example: circumference 20 and length 5 give
      // a step of π/2.
      double dt = Maths.TwoPi * length / circumference;
      return FloatingPointExtensionMethods.ArrayTo(0.0, Maths.TwoPi, dt);
    }

    /// <inheritdoc/>
    public override double[] DivideByDistance(Circle instance, double distance) {
      if (distance <= 0.0)
        throw new ArgumentException("Distance must be strictly positive.");

      // A chord of length d subtends 2·asin(d/2r). Example: r = 1, d = 1 gives π/3. A distance
      // over the diameter, or a zero radius, makes asin return NaN, and only parameter 0 is
      // returned.
      double dt = 2.0 * Math.Asin(0.5 * distance / instance.Radius);
      if (double.IsNaN(dt))
        return new double[1];
      return FloatingPointExtensionMethods.ArrayTo(0.0, Maths.TwoPi, dt);
    }

    /// <inheritdoc/>
    public override double[] IntersectWith(Circle instance, Plane plane) {
      PlaneCircleIntersection x = Rhino.Geometry.Intersect.Intersection.PlaneCircle(plane, instance, out double t, out double u);
      // Tangent contact yields one parameter and a secant two. Any other outcome yields none.
      switch (x) {
      case PlaneCircleIntersection.Tangent:
        return new double[] { t };

      case PlaneCircleIntersection.Secant:
        return new double[] { t, u };

      default:
        return Array.Empty<double>();
      }
    }

    /// <inheritdoc/>
    public override object FlipDirection(Circle instance) {
      Plane plane = instance.Plane;
      // Negating Y and Z keeps the plane right-handed and leaves X alone, so PointAt(0) stays put
      // while the direction of travel reverses.
      plane.YAxis *= -1.0;
      plane.ZAxis *= -1.0;
      return new Circle(plane, instance.Radius);
    }

    /// <summary>
    /// Determines whether a circle on a plane is clockwise.
    /// </summary>
    public static bool IsClockwise(Plane plane, Circle circle) {
      Vector3d z = plane.ZAxis;
      Vector3d n = circle.Normal;
      // With a quarter-turn tolerance, the test splits on which side of the plane the circle
      // normal leans. A normal leaning against the plane's Z axis counts as clockwise.
      if (z.IsParallelTo(n, 0.5 * Math.PI) >= 0)
        return false;

      return true;
    }

    /// <inheritdoc/>
    public override object Trim(Circle instance, Interval domain) {
      double t0 = domain.T0;
      double t1 = domain.T1;
      // An end at or before the start is moved one turn on so the arc crosses the seam. Example:
      // (5, 1) becomes (5, 7.28). Equal ends become a full turn, so the circle is returned.
      if (t1 <= t0) t1 += Maths.TwoPi;

      if (t1 - t0 >= Maths.TwoPi)
        return instance;

      return new Arc(instance, new Interval(t0, t1));
    }

    /// <inheritdoc/>
    public override void Split(Circle instance, double parameter, out object below, out object above) {
      // A closed circle cut at one parameter stays one piece, so the parameter is ignored and
      // nothing lies above.
      below = instance;
      above = null;
    }

    /// <inheritdoc/>
    public override object Extend(Circle instance, CurveExtension start, CurveExtension end) {
      double circumference = instance.Circumference;
      if (circumference.Equals(0.0))
        return instance;

      // Only a net shortening yields an arc. Growing or keeping the length keeps the full circle,
      // since a circle cannot get longer.
      if (start.Length + end.Length >= 0.0)
        return instance;

      // The start length is negated so that a negative start extension, which shortens, becomes a
      // forward distance from parameter 0.
      ParameterAtLength(instance, -start.Length, out double t0);
      ParameterAtLength(instance, end.Length, out double t1);

      t0 = Maths.Wrap(t0, 0.0, Maths.TwoPi);
      t1 = Maths.Wrap(t1, 0.0, Maths.TwoPi);

      Point3d p0 = instance.PointAt(t0);
      Point3d p1 = instance.PointAt(t1);
      // Coinciding ends would give a degenerate arc, so the circle is kept.
      if (p0.Equals(p1))
        return instance;

      Vector3d v = instance.TangentAt(t0);
      // The arc starts at p0 along the circle's own tangent and ends at p1, so it lies on the
      // original circle.
      return new Arc(p0, v, p1);
    }

    /// <inheritdoc/>
    public override bool IsLinear(Circle instance, double tolerance) {
      return false;
    }

    /// <inheritdoc/>
    public override void IsLinear(Circle instance, out Line line, out double deviation) {
      // The best line is the diameter from parameter 0 to π. The points at π/2 and 3π/2 sit one
      // radius from it, hence the deviation.
      line = new Line(instance.PointAt(0.0), instance.PointAt(Math.PI));
      deviation = instance.Radius;
    }

    /// <inheritdoc/>
    public override bool IsPlanar(Circle instance, double tolerance) {
      return true;
    }

    /// <inheritdoc/>
    public override void IsPlanar(Circle instance, out Plane plane, out double deviation) {
      // A circle lies exactly in its own plane, so the deviation is zero.
      plane = instance.Plane;
      deviation = 0.0;
    }

    /// <inheritdoc/>
    public override bool IsClosed(Circle instance) {
      return true;
    }

    /// <inheritdoc/>
    public override bool IsPeriodic(Circle instance) {
      return false;
    }

    /// <inheritdoc/>
    public override Interval GetDomain(Circle instance) {
      return new Interval(0.0, Maths.TwoPi);
    }

    /// <inheritdoc/>
    public override object SetDomain(Circle instance, Interval domain) {
      // Only the exact default domain keeps the Circle type. Any other domain needs an ArcCurve,
      // which can carry it.
      if (domain.T0 == 0.0 && domain.T1 == Maths.TwoPi)
        return instance;

      var arc = new ArcCurve(instance);
      arc.Domain = domain;
      return arc;
    }

    /// <inheritdoc/>
    public override Interval[] GetSpans(Circle instance) {
      var intervals = new Interval[1];
      intervals[0] = new Interval(0.0, Maths.TwoPi);
      return intervals;
    }

    /// <inheritdoc/>
    public override double FindClosestParameter(Circle instance, Point3d point) {
      // Falls back to the seam parameter when Rhino cannot find a closest parameter.
      if (instance.ClosestParameter(point, out double t))
        return t;

      return 0.0;
    }

    /// <inheritdoc/>
    public override double FindFurthestParameter(Circle instance, Point3d point) {
      if (instance.ClosestParameter(point, out double t)) {
        // The furthest point is diametrically opposite. Example: t = 5 becomes 8.14, which wraps
        // to about 1.86.
        t += Math.PI;
        t = Maths.Wrap(t, 0.0, Maths.TwoPi);
        return t;
      }

      return 0.0;
    }

    /// <inheritdoc/>
    public override void FindPositionExtremes(Circle instance, Plane plane, out double minimum, out double maximum) {
      Vector3d n = plane.ZAxis;
      // The plane normal is projected into the circle plane. When it is parallel to the circle
      // normal, every point sits at the same height and there are no extremes.
      n.Transform(Transform.PlanarProjection(instance.Plane));

      if (n.IsZero) {
        minimum = 0.0;
        maximum = 0.0;
        return;
      }

      // The point against the projected normal gives the lowest parameter; the highest lies half
      // a turn away.
      var p = instance.Center - n;
      instance.ClosestParameter(p, out minimum);
      maximum = minimum + Math.PI;

      // Adding π can leave the maximum past two pi, so both values are wrapped. Example: minimum 4
      // gives maximum 7.14, wrapped to about 0.86.
      minimum = Maths.Wrap(minimum, 0.0, Maths.TwoPi);
      maximum = Maths.Wrap(maximum, 0.0, Maths.TwoPi);
    }

    /// <inheritdoc/>
    public override void FindCurvatureExtremes(Circle instance, out double minimum, out double maximum) {
      // Curvature is constant on a circle, so there are no extremes to report.
      minimum = 0.0; maximum = 0.0;
      return;
    }

    /// <inheritdoc/>
    public override double[] FindInflections(Circle instance) {
      // A circle never changes bending direction, so it has no inflections.
      return Array.Empty<double>();
    }

    /// <inheritdoc/>
    public override void GetEndPoints(Circle instance, out Point3d start, out Point3d end) {
      start = instance.PointAt(0.0);
      // The circle is closed, so start and end share the point at parameter 0. The same holds for
      // the end tangents below.
      end = start;
    }

    /// <inheritdoc/>
    public override void GetEndTangents(Circle instance, out Vector3d start, out Vector3d end) {
      start = instance.TangentAt(0.0);
      end = start;
    }

    /// <inheritdoc/>
    public override BoundingBox BoundingBox(Circle instance) {
      return instance.BoundingBox;
    }

    /// <inheritdoc/>
    public override Point3d EvaluatePosition(Circle instance, double parameter) {
      return instance.PointAt(parameter);
    }

    /// <inheritdoc/>
    public override Vector3d EvaluateTangent(Circle instance, double parameter, CurveEvaluationSide side) {
      // The evaluation side is ignored because a circle is smooth everywhere.
      return instance.TangentAt(parameter);
    }

    /// <inheritdoc/>
    public override Vector3d EvaluateCurvature(Circle instance, double parameter, CurveEvaluationSide side) {
      // A zero radius would make 1/r infinite, so the curvature is unset instead.
      if (instance.Radius.Equals(0.0))
        return Vector3d.Unset;

      Point3d p = instance.PointAt(parameter);
      var x = instance.Center - p;
      x.Unitize();

      double r = 1.0 / instance.Radius;
      // The vector points from the curve towards the centre with length 1/r. Example: radius 4
      // gives magnitude 0.25.
      x = x * r;
      return x;
    }

    /// <inheritdoc/>
    public override Plane EvaluatePerpendicular(Circle instance, double parameter, CurveEvaluationSide side) {
      Point3d p = instance.PointAt(parameter);
      Vector3d v = instance.TangentAt(parameter);
      var cp = p - instance.Center;

      // Crossing the outward radius with the tangent gives the circle normal. The plane spanned by
      // that normal and the radius therefore has the tangent as its Z axis, perpendicular to the
      // curve.
      Vector3d u = Vector3d.CrossProduct(cp, v);
      return new Plane(p, u, cp);
    }

    /// <inheritdoc/>
    public override Vector3d[] EvaluateDerivatives(Circle instance, double parameter, CurveEvaluationSide side, int count) {
      // Delegates to an ArcCurve with the 0 to two pi domain, so parameters mean the same as
      // elsewhere in this class.
      var curve = ConvertToRhinoCurve(instance);
      return curve.DerivativeAt(parameter, count, side);
    }

    /// <inheritdoc/>
    public override double GetLength(Circle instance) {
      return instance.Circumference;
    }

    /// <inheritdoc/>
    public override bool LengthAtParameter(Circle instance, double parameter, out double length) {
      double t = parameter / Maths.TwoPi;
      // Converts the fraction of a turn to arc length. The absolute value makes negative
      // parameters give positive lengths. Parameters past two pi are not wrapped. Example: π gives
      // half the circumference.
      length = Math.Abs(t * instance.Circumference);
      return true;
    }

    /// <inheritdoc/>
    public override bool ParameterAtLength(Circle instance, double length, out double parameter) {
      double circumference = instance.Circumference;
      // FitToLength may adjust the length in place. When it rejects the length, the parameter is
      // NaN.
      if (!FitToLength(ref length, circumference)) {
        parameter = double.NaN;
        return false;
      }

      // Inverse of LengthAtParameter. Example: circumference 10 and length 2.5 give π/2. A zero
      // circumference maps to parameter 0.
      parameter = circumference > 0.0 ? Maths.TwoPi * length / circumference : 0.0;
      return true;
    }

    /// <inheritdoc/>
    public override Discontinuity[] FindDiscontinuities(Circle instance, DiscontinuityLevel order) {
      // A circle is smooth everywhere, so it has no discontinuities at any level.
      return Array.Empty<Discontinuity>();
    }

    /// <inheritdoc/>
    public static double AnglePerLength(double radius) {
      // The angle covered by one unit of arc length.
      return AnglePerLength(radius, 1.0);
    }

    /// <inheritdoc/>
    public static double AnglePerLength(double radius, double length) {
      if (radius.Equals(0.0))
        throw new ArgumentException("Radius may not be zero.");

      if (length.Equals(0.0))
        return 0.0;

      // Radians of arc per length along the circle, using the radius magnitude so negative radii
      // act like positive ones. Example: radius 2 and length 3 give 1.5 rad.
      return length / Math.Abs(radius);
    }
  }
}
