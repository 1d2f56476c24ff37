/*
 * Answers curve questions for a RhinoCommon Line value by working directly on its two endpoints.
 * The segment is always treated as running over the parameter range 0 to 1, with From at 0 and To
 * at 1. The conversions to NURBS and LineCurve force that same 0 to 1 domain, so parameters from
 * the division, intersection and closest-point methods stay valid on the converted curve. Methods
 * that produce geometry build new Line values or return null, because the input is a struct passed
 * by value.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Assistants
{
  public sealed class LineCurveAssistant : CurveAssistant<Line>
  {
    public override NurbsCurve ConvertToNurbsCurve(Line instance)
    {
      var curve = instance.ToNurbsCurve();
      // The domain is reset to 0 to 1 to match the normalized parameters that every other method
      // in this assistant returns.
      curve.Domain = new Interval(0.0, 1.0);
      return curve;
    }

    public override Curve ConvertToRhinoCurve(Line instance) => new
      LineCurve(instance) { Domain = new Interval(0.0, 1.0) };

    public override Polyline ConvertToPolyline(Line instance, double deviation, double angle) =>
      new Polyline(new[] {instance.From, instance.To});

    public override object[] Explode(Line instance) => new object[] {instance};

    public override object[] ExplodeRecursive(Line instance) => new object[] {instance};

    public override double[] DivideByCount(Line instance, int count)
    {
      // A line's parameter is proportional to its length, so equal parameter steps between 0 and 1
      // are also equal length steps.
      return 0.0.ArrayTo(1.0, count);
    }

    public override double[] DivideByLength(Line instance, double length)
    {
      if (!instance.IsValid)
        throw new ArgumentException("Line is invalid and cannot be divided.");
      if (length <= 0.0)
        throw new ArgumentException("Length should be strictly positive.");

      // Converts the wanted length into a step of normalized parameter. For example, a 10-unit
      // line divided by 2.5 gives a ratio of 0.25.
      var ratio = length / instance.Length;
      return 0.0.ArrayTo(1.0, ratio);
    } 
    
    /// <summary>
    /// On a straight segment the chord distance equals the arc length, so dividing by distance is
    /// the same as dividing by length.
    /// </summary>
    public override double[] DivideByDistance(Line instance, double distance) => 
      DivideByLength(instance, distance);

    public override double[] IntersectWith(Line instance, Plane plane)
    {
      // LinePlane reports a parameter on the infinite line through the segment, not on the segment
      // itself.
      if (!Intersection.LinePlane(instance, plane, out var parameter))
        return new double[0];
      
      // Parameters outside 0 to 1 lie beyond an endpoint and are dropped. For example, 1.3 lies
      // past To.
      if (parameter < 0.0 || parameter > 1.0)
        return new double[0];
      
      return new[] {parameter};
    }

    public override object FlipDirection(Line instance) => new Line(instance.To, instance.From);

    public override object Trim(Line instance, Interval domain)
    {
      // Both ends are clipped to the segment and their order is kept. So a decreasing domain such
      // as 0.8 to 0.2 yields a line running back towards From.
      var a = domain.T0.Clip(0.0, 1.0);
      var b = domain.T1.Clip(0.0, 1.0);
      return new Line(instance.PointAt(a), instance.PointAt(b));
    }

    public override void Split(Line instance, double parameter, out object below, out object above)
    {
      // A split at or before the start leaves nothing below, and a split at or past the end leaves
      // nothing above. Those sides come back null rather than as zero-length lines.
      if (parameter <= 0.0)
      {
        below = null;
        above = instance;
        return;
      }
      
      if (parameter >= 1.0)
      {
        below = instance;
        above = null;
        return;
      }

      below = new Line(instance.From, instance.PointAt(parameter));
      above = new Line(instance.PointAt(parameter), instance.To);
    }

    public override object Extend(Line instance, CurveExtension start, CurveExtension end)
    {
      var tangent = instance.UnitTangent;
      // A zero-length line has no direction to extend along, so it is returned unchanged.
      if (tangent.IsZero)
        return instance;

      // The start is pushed backwards against the tangent and the end forwards along it. A zero
      // extension keeps the original endpoint exactly.
      var startPoint = start.Length.Equals(0.0)
        ? instance.From
        : instance.From - start.Length * tangent;

      var endPoint = end.Length.Equals(0.0)
        ? instance.To
        : instance.To + end.Length * tangent;

      return new Line(startPoint, endPoint);
    }

    public override bool IsLinear(Line instance, double tolerance) => true;

    public override void IsLinear(Line instance, out Line line, out double deviation)
    {
      line = instance;
      deviation = 0;
    }

    public override bool IsPlanar(Line instance, double tolerance) => true;

    /// <summary>
    /// A line lies in many planes. This method picks the one with its origin at From, X along the
    /// line and Y from CreatePerpendicular.
    /// </summary>
    public override void IsPlanar(Line instance, out Plane plane, out double deviation)
    {
      if (!instance.IsValid)
      {
        plane = Plane.Unset;
        deviation = double.NaN;
        return;
      }
      
      var start = instance.From;
      var tangent = instance.UnitTangent;
      if (tangent.IsZero)
        tangent = Vector3d.ZAxis;
      var perp = tangent.CreatePerpendicular();
      plane = new Plane(start, tangent, perp);
      deviation = 0.0;
    }

    public override bool IsClosed(Line instance) => false;

    public override bool IsPeriodic(Line instance) => false;

    public override Interval GetDomain(Line instance) => new Interval(0,1);

    public override object SetDomain(Line instance, Interval domain)
    {
      // The default domain is already what a Line implies, so the value is returned as is. Any
      // other domain needs a LineCurve, because a Line cannot carry a domain.
      if (domain.T0.Equals(0.0) && domain.T1.Equals(1.0))
        return instance;
      
      return new LineCurve(instance) { Domain = domain };
    }

    public override Interval[] GetSpans(Line instance) => new[]{new Interval(0, 1)};

    /// <summary>
    /// ClosestParameter works on the infinite line, so the result is clipped back onto the segment.
    /// </summary>
    public override double FindClosestParameter(Line instance, Point3d point) =>
      instance.ClosestParameter(point).Clip(0.0, 1.0);

    /// <summary>
    /// On a segment only an endpoint can be furthest from a point. On a tie, To (1.0) wins.
    /// </summary>
    public override double FindFurthestParameter(Line instance, Point3d point)
    {
      var frontSquared = instance.From.DistanceToSquared(point);
      var backSquared = instance.To.DistanceToSquared(point);
      if (frontSquared > backSquared)
        return 0.0;
      
      return 1.0;
    }

    public override void FindPositionExtremes(Line instance, Plane plane, out double minimum, out double maximum)
    {
      // DistanceTo is signed along the plane normal, so the minimum is whichever endpoint lies
      // lower. When both distances are equal, the pair comes back as 1 and 0.
      var frontDistance = plane.DistanceTo(instance.From);
      var backDistance = plane.DistanceTo(instance.To);
      if (frontDistance < backDistance)
      {
        minimum = 0.0;
        maximum = 1.0;
      }
      else
      {
        minimum = 1.0;
        maximum = 0.0;
      }
    }

    public override void FindCurvatureExtremes(Line instance, out double minimum, out double maximum)
    {
      minimum = 0.0;
      maximum = 0.0;
    }

    public override double[] FindInflections(Line instance) => new double[] {};

    public override void GetEndPoints(Line instance, out Point3d start, out Point3d end)
    {
      start = instance.From;
      end = instance.To;
    }

    public override void GetEndTangents(Line instance, out Vector3d start, out Vector3d end)
    {
      start = instance.UnitTangent;
      end = start;
    }

    public override BoundingBox BoundingBox(Line instance) => instance.BoundingBox;

    public override Point3d EvaluatePosition(Line instance, double parameter) => instance.PointAt(parameter);
    
    public override Vector3d EvaluateTangent(Line instance, double parameter, CurveEvaluationSide side) => instance.UnitTangent;

    public override Vector3d EvaluateCurvature(Line instance, double parameter, CurveEvaluationSide side) => Vector3d.Zero;

    public override Plane EvaluatePerpendicular(Line instance, double parameter, CurveEvaluationSide side) =>
      new Plane(instance.PointAt(parameter), instance.UnitTangent);
    
    public override Vector3d[] EvaluateDerivatives(Line instance, double parameter, CurveEvaluationSide side, int count)
    {
      // Entry 0 holds the position as a vector and entry 1 holds Direction, the derivative with
      // respect to the 0 to 1 parameter. Higher derivatives of a line are zero and keep the
      // array's default value.
      var result = new Vector3d[count + 1];
      result[0] = new Vector3d(instance.PointAt(parameter));
      if (count > 0)
        result[1] = instance.Direction;
      return result;
    }

    public override double GetLength(Line instance) => instance.Length;

    public override bool LengthAtParameter(Line instance, double parameter, out double length)
    {
      // Length grows linearly with the parameter; for example, 0.5 on an 8-unit line gives 4.
      // Length is filled in even when false is returned, and the bounds let values just outside 0
      // and 1 pass.
      length = parameter * instance.Length;
      return parameter >= -1.490116119385e-08 && parameter <= 1.0000000149011612;
    }

    public override bool ParameterAtLength(Line instance, double length, out double parameter)
    {
      var curveLength = instance.Length;
      // FitToLength takes the length by reference, so the value used below is the one it leaves.
      // If it rejects the length, the parameter becomes NaN.
      if (!FitToLength(ref length, curveLength))
      {
        parameter = double.NaN;
        return false;
      }

      // A zero-length line maps every length to parameter 0 instead of dividing by zero.
      parameter = curveLength > 0.0 ? length / curveLength : 0.0;
      return true;
    }

    /// <summary>
    /// Only the two endpoints are reported, both as position breaks, whatever order is requested.
    /// </summary>
    public override Discontinuity[] FindDiscontinuities(Line instance, DiscontinuityLevel order) =>
      new[]
      {
        new Discontinuity(0.0, DiscontinuityLevel.G0_Position),
        new Discontinuity(1.0, DiscontinuityLevel.G0_Position)
      };
  }
}
