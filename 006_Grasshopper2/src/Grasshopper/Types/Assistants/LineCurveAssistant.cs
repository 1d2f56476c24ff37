/*
 * Presents a straight Line as a curve whose parameter runs from 0 at From to 1 at To, and answers
 * curve queries in that space with direct geometry. Conversions to Rhino curves reset the domain
 * to 0 to 1, so parameters from these methods land on the same points of the converted curve.
 * Several queries clip a parameter to that range or report whether it fell inside.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;

namespace Grasshopper.Types.Assistants
{
  /// <summary>
  /// Curve assistant for straight line segments.
  /// </summary>
  public sealed class LineCurveAssistant : CurveAssistant<Line>
  {
    #region Representation
    public override NurbsCurve ConvertToNurbsCurve(Line instance)
    {
      NurbsCurve output = instance.ToNurbsCurve();
      // The domain is fixed to 0 to 1 so that parameters from this assistant map to the same
      // points on the converted curve.
      output.Domain = new Interval(0, 1);
      return output;
    }

    public override Curve ConvertToRhinoCurve(Line instance)
    {
      LineCurve output = new LineCurve(instance);
      output.Domain = new Interval(0, 1);
      return output;
    }

    public override Polyline ConvertToPolyline(Line instance, double deviation, double angle)
    {
      // Two points reproduce a line exactly, so deviation and angle are not needed.
      return new Polyline(new Point3d[] { instance.From, instance.To });
    }

    public override object[] Explode(Line instance)
    {
      return new object[] { instance };
    }

    public override object[] ExplodeRecursive(Line instance)
    {
      return new object[] { instance };
    }


    public override double[] DivideByCount(Line instance, int count)
    {
      return 0.0.ArrayTo(1.0, count);
    }

    public override double[] DivideByLength(Line instance, double length)
    {
      if (!instance.IsValid)
        throw new ArgumentException("Line is invalid and cannot be divided.");
      if (length <= 0)
        throw new ArgumentException("Length should be strictly positive.");

      // The ratio can be fractional; for example, a line of length 10 with segment length 2.5
      // gives 4.
      double count = instance.Length / length;
      return 0.0.ArrayTo(1.0, count);
    }

    public override double[] DivideByDistance(Line instance, double distance)
    {
      // On a straight line the chord distance between two points equals the length along it, so
      // dividing by distance is the same as dividing by length.
      return DivideByLength(instance, distance);
    }

    public override double[] IntersectWith(Line instance, Plane plane)
    {
      // LinePlane reports a parameter on the infinite line; a false result gives no hits.
      if (!Intersection.LinePlane(instance, plane, out double parameter))
        return new double[] { };

      // Hits beyond either endpoint are discarded, so only points on the segment count.
      if (parameter < 0 || parameter > 1)
        return new double[] { };

      return new double[] { parameter };
    }
    #endregion

    #region Orientation
    public override object FlipDirection(Line instance)
    {
      return new Line(instance.To, instance.From);
    }

    public override object FlipDirection(Line instance, Vector3d guide)
    {
      // With the 90 degree tolerance, a result of -1 means the direction opposes the guide, and
      // only then is the line flipped.
      if (instance.Direction.IsParallelTo(guide, RhinoMath.ToRadians(90)) == -1)
        return FlipDirection(instance);

      return instance;
    }

    public override object FlipDirection(Line instance, Plane guide, CurvePlaneOrientation orientation)
    {
      // A two-point array lets the polyline orientation and direction helpers judge the line. The
      // line flips only when they report the opposite of the requested orientation, and any other
      // orientation value leaves it unchanged.
      Point3d[] polyline = new Point3d[] { instance.From, instance.To };
      switch (orientation)
      {
        case CurvePlaneOrientation.Clockwise:
          if (polyline.Orientation(guide) == CurvePlaneOrientation.AntiClockwise)
            return FlipDirection(instance);
          break;
        case CurvePlaneOrientation.AntiClockwise:
          if (polyline.Orientation(guide) == CurvePlaneOrientation.Clockwise)
            return FlipDirection(instance);
          break;
        case CurvePlaneOrientation.Convergent:
          if (polyline.Direction(guide.Origin) == CurvePlaneOrientation.Divergent)
            return FlipDirection(instance);
          break;
        case CurvePlaneOrientation.Divergent:
          if (polyline.Direction(guide.Origin) == CurvePlaneOrientation.Convergent)
            return FlipDirection(instance);
          break;
      }
      return instance;
    }
    #endregion

    #region Melding
    public override object Trim(Line instance, Interval domain)
    {
      // The ends are clipped, so trimming never extends the line. Example: a domain of -0.5 to 0.4
      // gives a line from From to the point at 0.4. A decreasing domain yields a reversed line.
      double p0 = domain.T0.Clip(0, 1);
      double p1 = domain.T1.Clip(0, 1);

      return new Line(instance.PointAt(p0), instance.PointAt(p1));
    }

    public override void Split(Line instance, double parameter, out object below, out object above)
    {
      // A parameter at or beyond an end puts the whole line on one side and null on the other.
      if (parameter <= 0)
      {
        below = null;
        above = instance;
        return;
      }
      if (parameter >= 1)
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
      Vector3d tangent = instance.UnitTangent;
      // A zero-length line has no direction to extend along, so it is returned unchanged.
      if (tangent.IsZero)
        return instance;

      // The start moves backwards along the tangent and the end moves forwards, so a negative
      // extension length shortens that end.
      Point3d from;
      if (start.Length.Equals(0))
        from = instance.From;
      else
        from = instance.From - (start.Length * tangent);

      Point3d to;
      if (end.Length.Equals(0))
        to = instance.To;
      else
        to = instance.To + (end.Length * tangent);

      return new Line(from, to);
    }
    #endregion

    #region Interrogation
    public override bool IsLinear(Line instance, double tolerance)
    {
      return true;
    }
    public override void IsLinear(Line instance, out Line line, out double deviation)
    {
      line = instance;
      deviation = 0;
    }
    public override bool IsPlanar(Line instance, double tolerance)
    {
      return true;
    }
    public override void IsPlanar(Line instance, out Plane plane, out double deviation)
    {
      if (!instance.IsValid)
      {
        plane = Plane.Unset;
        deviation = double.NaN;
        return;
      }

      // The line's direction becomes the plane's X axis and a perpendicular becomes its Y axis, so
      // the line lies in the plane. A zero-length line uses the world Z axis as X instead.
      Point3d origin = instance.From;
      Vector3d normal = instance.UnitTangent;
      if (normal.IsZero)
        normal = Vector3d.ZAxis;
      Vector3d perp = normal.CreatePerpendicular();

      plane = new Plane(origin, normal, perp);
      deviation = 0;
    }
    public override bool IsClosed(Line instance)
    {
      return false;
    }

    public override bool IsPeriodic(Line instance)
    {
      return false;
    }

    public override bool IsContinuous(Line instance, double parameter, Continuity continuity)
    {
      return true;
    }

    public override Interval GetDomain(Line instance)
    {
      return new Interval(0, 1);
    }
    public override object SetDomain(Line instance, Interval domain)
    {
      // The unchanged line is returned only when the domain is exactly 0 to 1; any other domain
      // needs a LineCurve to carry it.
      if (domain.T0.Equals(0))
        if (domain.T1.Equals(1))
          return instance;

      LineCurve line = new LineCurve(instance);
      line.Domain = domain;
      return line;
    }
    public override Interval[] GetSpans(Line instance)
    {
      return new Interval[] { new Interval(0, 1) };
    }
    #endregion

    #region Inspection
    public override double FindClosestParameter(Line instance, Point3d point)
    {
      return instance.ClosestParameter(point).Clip(0, 1);
    }

    public override double FindFurthestParameter(Line instance, Point3d point)
    {
      // Squared distances keep the same ordering without square roots; on a tie the end parameter
      // 1 is returned.
      double d0 = instance.From.DistanceToSquared(point);
      double d1 = instance.To.DistanceToSquared(point);

      if (d0 > d1)
        return 0;

      return 1;
    }
    public override void FindPositionExtremes(Line instance, Plane plane, out double minimum, out double maximum)
    {
      // Signed plane distances are compared, so the endpoint further below the plane is the
      // minimum; equal distances give minimum 1 and maximum 0.
      double d0 = plane.DistanceTo(instance.From);
      double d1 = plane.DistanceTo(instance.To);

      if (d0 < d1)
      {
        minimum = 0;
        maximum = 1;
      }
      else
      {
        minimum = 1;
        maximum = 0;
      }
    }
    public override void FindCurvatureExtremes(Line instance, out double minimum, out double maximum)
    {
      minimum = 0;
      maximum = 0;
    }
    public override double[] FindInflections(Line instance)
    {
      return new double[] { };
    }
    public override void GetEndPoints(Line instance, out Point3d start, out Point3d end)
    {
      start = instance.From;
      end = instance.To;
    }
    public override void GetEndTangents(Line instance, out Vector3d start, out Vector3d end)
    {
      // A line has a single tangent, so both ends share it.
      start = instance.UnitTangent;
      end = start;
    }

    public override BoundingBox BoundingBox(Line instance)
    {
      return instance.BoundingBox;
    }

    public override Point3d EvaluatePosition(Line instance, double parameter)
    {
      return instance.PointAt(parameter);
    }

    public override Vector3d EvaluateTangent(Line instance, double parameter, CurveEvaluationSide side)
    {
      return instance.UnitTangent;
    }

    public override Vector3d EvaluateCurvature(Line instance, double parameter, CurveEvaluationSide side)
    {
      return Vector3d.Zero;
    }

    public override Plane EvaluatePerpendicular(Line instance, double parameter, CurveEvaluationSide side)
    {
      return new Plane(instance.PointAt(parameter), instance.UnitTangent);
    }

    public override Vector3d[] EvaluateDerivatives(Line instance, double parameter, CurveEvaluationSide side, int count)
    {
      // Index 0 holds the position and index 1 the full, not unit, direction, which is the
      // derivative for the 0 to 1 parameter. Higher entries stay zero vectors.
      Vector3d[] vectors = new Vector3d[count + 1];
      vectors[0] = new Vector3d(instance.PointAt(parameter));
      if (count > 0)
        vectors[1] = instance.Direction;
      return vectors;
    }

    public override double GetLength(Line instance)
    {
      return instance.Length;
    }

    public override bool LengthToParameter(Line instance, double length, out double parameter)
    {
      double whole = instance.Length;
      // A zero-length line cannot map a length to a parameter, so 0 and false are returned.
      if (whole.Equals(0))
      {
        parameter = 0;
        return false;
      }

      // Example: length 5 on a line of length 10 gives 0.5. Length 12 gives 1.2 and false, though
      // the parameter is still set.
      parameter = length / whole;
      return parameter >= 0.0 && parameter <= 1.0;
    }

    public override bool ParameterToLength(Line instance, double parameter, out double length)
    {
      // The distance is never negative, so parameter -0.5 on a line of length 10 gives 5, returned
      // with false.
      length = instance.From.DistanceTo(instance.PointAt(parameter));
      return parameter >= 0.0 && parameter <= 1.0;
    }

    public override CurveDiscontinuity[] FindDiscontinuities(Line instance, Continuity continuityLimit)
    {
      return new CurveDiscontinuity[] { };
    }
    #endregion

  }
}
