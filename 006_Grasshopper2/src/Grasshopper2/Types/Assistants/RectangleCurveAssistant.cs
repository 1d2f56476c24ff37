/*
 * Treats a Rectangle3d as a closed four-sided curve whose parameter runs from 0 to 4, with each
 * whole unit covering one side from corner i to corner i+1, and corner 3 back to corner 0. Most
 * evaluation wraps a parameter into that range and then picks the side by comparing it with 1, 2,
 * 3 and 4. Division, intersection, trimming and splitting hand a closed five-point corner array to
 * polyline helpers that use the same per-segment numbering. Results a rectangle cannot represent,
 * such as trims, splits or a different domain, come back as polylines or polyline curves.
 */
using System;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using static Grasshopper2.Prose;
using Rhino.Geometry;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Holds no fields: every method works only from the rectangle passed in.
  /// </summary>
  public sealed class RectangleCurveAssistant : CurveAssistant<Rectangle3d>
  {
    #region NURBS conversion

    public override NurbsCurve ConvertToNurbsCurve(Rectangle3d instance)
    {
      return instance.ToPolyline().ToNurbsCurve();
    }

    #endregion

    #region Common conversion

    public override Curve ConvertToRhinoCurve(Rectangle3d instance)
    {
      PolylineCurve poly = new PolylineCurve(instance.ToPolyline());
      return poly;
    }

    #endregion

    #region Polyline conversion

    /// <summary>
    /// Deviation and angle are ignored because the four straight sides are reproduced exactly.
    /// </summary>
    public override Polyline ConvertToPolyline(Rectangle3d instance, double deviation, double angle)
    {
      return instance.ToPolyline();
    }

    #endregion

    #region Utility

    /// <summary>
    /// Folds any parameter into the 0 to 4 domain, so callers may pass values beyond either end of
    /// the closed loop.
    /// </summary>
    private static double Wrap(double parameter)
    {
      return Maths.Wrap(parameter, 0, 4);
    }

    /// <summary>
    /// At a corner (a whole-number parameter) the value is nudged to the neighbouring double below
    /// or above, so the later side tests pick the side before or after that corner; e.g. 2 with
    /// Below becomes just under 2 and lands on side 1-2, with Above just over 2 and on side 2-3.
    /// Non-integer values are only wrapped.
    /// </summary>
    private static double Wrap(double parameter, CurveEvaluationSide side)
    {
      if (parameter.IsInteger32())
      {
        if (side == CurveEvaluationSide.Below)
          parameter = parameter.Prev();
        else if (side == CurveEvaluationSide.Above)
          parameter = parameter.Next();
      }

      return Wrap(parameter);
    }

    private static Point3d A(Rectangle3d rectangle)
    {
      return rectangle.Corner(0);
    }

    private static Point3d B(Rectangle3d rectangle)
    {
      return rectangle.Corner(1);
    }

    private static Point3d C(Rectangle3d rectangle)
    {
      return rectangle.Corner(2);
    }

    private static Point3d D(Rectangle3d rectangle)
    {
      return rectangle.Corner(3);
    }

    /// <summary>
    /// Repeats corner 0 at the end to close the loop, so the four segments of this array line up
    /// with the parameter spans 0-1, 1-2, 2-3 and 3-4.
    /// </summary>
    private static Point3d[] AsArray(Rectangle3d rectangle)
    {
      return new[]
      {
        rectangle.Corner(0),
        rectangle.Corner(1),
        rectangle.Corner(2),
        rectangle.Corner(3),
        rectangle.Corner(0)
      };
    }

    #endregion

    #region Primitive explode

    /// <summary>
    /// Each line runs in curve direction, so the lines keep the order and orientation of the
    /// parameter spans.
    /// </summary>
    public override object[] Explode(Rectangle3d instance)
    {
      Point3d a = A(instance);
      Point3d b = B(instance);
      Point3d c = C(instance);
      Point3d d = D(instance);

      return new object[]
      {
        new Line(a, b),
        new Line(b, c),
        new Line(c, d),
        new Line(d, a)
      };
    }

    /// <summary>
    /// Lines are already primitive, so recursion has nothing further to split.
    /// </summary>
    public override object[] ExplodeRecursive(Rectangle3d instance)
    {
      return Explode(instance);
    }

    #endregion

    #region Divide API

    public override double[] DivideByCount(Rectangle3d instance, int count)
    {
      // Only the parameters are returned; the points the helper also computes are discarded.
      AsArray(instance).DivideByCount(count, out double[] parameters, out Point3d[] points);

      return parameters;
    }

    public override double[] DivideByLength(Rectangle3d instance, double length)
    {
      AsArray(instance).DivideByLength(length, out double[] parameters, out Point3d[] points);

      return parameters;
    }

    public override double[] DivideByDistance(Rectangle3d instance, double distance)
    {
      AsArray(instance).DivideByDistance(distance, out double[] parameters, out Point3d[] points);

      return parameters;
    }

    #endregion

    #region IntersectWith

    public override double[] IntersectWith(Rectangle3d instance, Plane plane)
    {
      // Parameters use the same 0 to 4 span numbering because they come from the closed corner
      // array.
      return AsArray(instance).IntersectionParameters(plane).ToArray();
    }

    #endregion

    #region Modification

    public override object FlipDirection(Rectangle3d instance)
    {
      // Rhino's Plane.Flip swaps the X and Y axes and reverses Z, so swapping the two intervals
      // keeps the same four corners and the same start corner while the loop runs the other way
      // round.
      Plane plane = instance.Plane;
      plane.Flip();
      return new Rectangle3d(plane, instance.Y, instance.X);
    }

    public override object Trim(Rectangle3d instance, Interval domain)
    {
      // The result is a polyline because part of a rectangle is no longer a rectangle.
      return PolylineCurveAssistant.TrimPolyline(new Polyline(AsArray(instance)), domain);
    }

    public override void Split(Rectangle3d instance, double parameter, out object below, out object above)
    {
      // Wrapping first lets out-of-range parameters still split somewhere on the loop; e.g. 1.5
      // gives corners 0 and 1 plus the midpoint of side 1-2 below, and the rest of the loop above.
      parameter = Wrap(parameter);

      Point3d[] points = AsArray(instance);

      below = new Polyline(points.Trim(0, parameter));
      above = new Polyline(points.Trim(parameter, 4));
    }

    public override object Extend(Rectangle3d instance, CurveExtension start, CurveExtension end)
    {
      // A closed rectangle has no open ends, so the extensions are ignored and the input is
      // returned.
      return instance;
    }

    #endregion

    #region BaseProperties

    public override bool IsLinear(Rectangle3d instance, double tolerance)
    {
      // The rectangle collapses to a line when either side length is within tolerance.
      return Math.Abs(instance.X.Length) <= tolerance || Math.Abs(instance.Y.Length) <= tolerance;
    }

    public override void IsLinear(Rectangle3d instance, out Line line, out double deviation)
    {
      Plane plane = instance.Plane;
      Interval xDomain = instance.X;
      Interval yDomain = instance.Y;

      // The line runs through the middle of the shorter dimension along the longer one; e.g. X 0
      // to 2 and Y 0 to 10 give a line at x=1 from y=0 to y=10.
      if (Math.Abs(xDomain.Length) <= Math.Abs(yDomain.Length))
        line = new Line(plane.PointAt(xDomain.Mid, yDomain.T0), plane.PointAt(xDomain.Mid, yDomain.T1));
      else
        line = new Line(plane.PointAt(xDomain.T0, yDomain.Mid), plane.PointAt(xDomain.T1, yDomain.Mid));

      // Corners 0 and 2 are opposite and are measured to the infinite line; in the example both
      // are 1 away, so the deviation is half the shorter side.
      deviation = Math.Max(line.DistanceTo(instance.Corner(0), false), line.DistanceTo(instance.Corner(2), false));
    }

    public override bool IsPlanar(Rectangle3d instance, double tolerance)
    {
      return true;
    }

    public override void IsPlanar(Rectangle3d instance, out Plane plane, out double deviation)
    {
      plane = instance.Plane;
      deviation = 0;
    }

    public override bool IsClosed(Rectangle3d instance)
    {
      return true;
    }

    public override bool IsPeriodic(Rectangle3d instance)
    {
      return false;
    }

    public override Interval GetDomain(Rectangle3d instance)
    {
      return new Interval(0, 4);
    }

    /// <summary>
    /// Only an exact 0 to 4 domain keeps the rectangle type; any other domain needs a polyline
    /// curve that can carry its own domain.
    /// </summary>
    public override object SetDomain(Rectangle3d instance, Interval domain)
    {
      if (domain.T0.Equals(0) && domain.T1.Equals(4))
        return instance;

      PolylineCurve poly = new PolylineCurve(instance.ToPolyline())
      {
        Domain = domain
      };

      return poly;
    }

    /// <summary>
    /// One span per side, matching the segments of the corner array.
    /// </summary>
    public override Interval[] GetSpans(Rectangle3d instance)
    {
      return new[]
      {
        new Interval(0, 1),
        new Interval(1, 2),
        new Interval(2, 3),
        new Interval(3, 4)
      };
    }

    #endregion

    #region Closest position

    /// <summary>
    /// Tests each side as a bounded segment, with the last call running from corner 3 back to
    /// corner 0 so the whole loop is covered; the parameter with the smallest distance wins.
    /// </summary>
    public override double FindClosestParameter(Rectangle3d instance, Point3d point)
    {
      Maths.MinimumSearch<double> search = new Maths.MinimumSearch<double>();

      FindClosestParameter(instance, point, 0, 1, ref search);
      FindClosestParameter(instance, point, 1, 2, ref search);
      FindClosestParameter(instance, point, 2, 3, ref search);
      FindClosestParameter(instance, point, 3, 0, ref search);

      return search.Instance;
    }

    /// <summary>
    /// Returns a corner index 0 to 3 as the parameter, since corner k sits at parameter k.
    /// </summary>
    public override double FindFurthestParameter(Rectangle3d instance, Point3d point)
    {
      // Only corners should be considered as the furthest point along a convex shape.

      Maths.MaximumSearch<int> search = new Maths.MaximumSearch<int>();

      search.Consider(point.DistanceToSquared(A(instance)), 0);
      search.Consider(point.DistanceToSquared(B(instance)), 1);
      search.Consider(point.DistanceToSquared(C(instance)), 2);
      search.Consider(point.DistanceToSquared(D(instance)), 3);

      return search.Instance;
    }

    #endregion

    #region Position evaluation

    /// <summary>
    /// Finds the closest point on the rectangle segment running from corner i to corner j and
    /// offers its distance to the search. The parameter offered is i plus the normalised
    /// parameter along the segment, which recreates the underlying curve parameter.
    /// </summary>
    private static void FindClosestParameter(Rectangle3d instance, Point3d point, int i, int j, ref Maths.MinimumSearch<double> search)
    {
      Line poly = new Line(instance.Corner(i), instance.Corner(j));

      // Clipping to 0 to 1 keeps the foot point on the side, so a point past a corner resolves to
      // that corner rather than to the extended side.
      double param = poly.ClosestParameter(point).Clip(0, 1);
      double distance = poly.PointAt(param).DistanceTo(point);

      search.Consider(distance, i + param);
    }

    /// <summary>
    /// Rhino's Plane.DistanceTo is signed and varies linearly along each straight side, so the
    /// extremes fall on corners; the outputs are corner indices, which equal their curve
    /// parameters.
    /// </summary>
    public override void FindPositionExtremes(Rectangle3d instance, Plane plane, out double minimum, out double maximum)
    {
      Maths.MinimumSearch<int> minSearch = new Maths.MinimumSearch<int>();
      Maths.MaximumSearch<int> maxSearch = new Maths.MaximumSearch<int>();

      double dist = plane.DistanceTo(A(instance));
      minSearch.Consider(dist, 0);
      maxSearch.Consider(dist, 0);

      dist = plane.DistanceTo(B(instance));
      minSearch.Consider(dist, 1);
      maxSearch.Consider(dist, 1);

      dist = plane.DistanceTo(C(instance));
      minSearch.Consider(dist, 2);
      maxSearch.Consider(dist, 2);

      dist = plane.DistanceTo(D(instance));
      minSearch.Consider(dist, 3);
      maxSearch.Consider(dist, 3);

      minimum = minSearch.Instance;
      maximum = maxSearch.Instance;
    }

    #endregion

    #region Curvature evaluation

    public override void FindCurvatureExtremes(Rectangle3d instance, out double minimum, out double maximum)
    {
      // Straight sides have zero curvature everywhere.
      minimum = 0;
      maximum = 0;
    }

    public override double[] FindInflections(Rectangle3d instance)
    {
      return Array.Empty<double>();
    }

    #endregion

    #region Local evaluation

    public override void GetEndPoints(Rectangle3d instance, out Point3d start, out Point3d end)
    {
      // The closed loop starts and ends at corner 0.
      start = A(instance);
      end = start;
    }

    /// <summary>
    /// The curve leaves corner 0 along the plane X axis and returns along the last side, which runs
    /// from corner 3 to corner 0 against the plane Y axis; each vector is reversed when its
    /// interval runs from high to low.
    /// </summary>
    public override void GetEndTangents(Rectangle3d instance, out Vector3d start, out Vector3d end)
    {
      start = instance.Plane.XAxis;
      end = -instance.Plane.YAxis;

      if (instance.X.IsDecreasing)
        start.Reverse();

      if (instance.Y.IsDecreasing)
        end.Reverse();
    }

    public override BoundingBox BoundingBox(Rectangle3d instance)
    {
      return instance.BoundingBox;
    }

    public override Point3d EvaluatePosition(Rectangle3d instance, double parameter)
    {
      parameter = Wrap(parameter);
      // Rectangle3d.PointAt with one parameter uses the same one-unit-per-side convention as this
      // class.
      return instance.PointAt(parameter);
    }

    public override Vector3d EvaluateTangent(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      // The signs keep the tangent pointing from corner to corner when an interval runs from high
      // to low.
      int xDir = instance.X.IsDecreasing ? -1 : 1;
      int yDir = instance.Y.IsDecreasing ? -1 : 1;

      parameter = Wrap(parameter, side);

      // Each test includes its upper bound, so an exact corner without a nudge belongs to the
      // earlier side; e.g. 1 with Above becomes just over 1 and returns the Y direction of side
      // 1-2.
      if (parameter <= 1) return instance.Plane.XAxis * xDir;
      if (parameter <= 2) return instance.Plane.YAxis * yDir;
      if (parameter <= 3) return -instance.Plane.XAxis * xDir;
      if (parameter <= 4) return -instance.Plane.YAxis * yDir;

      throw new Exception("Invalid line reached in RectangleCurveAssistant.EvaluateTangent().");
    }

    public override Vector3d EvaluateCurvature(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      return Vector3d.Zero;
    }

    public override Plane EvaluatePerpendicular(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      parameter = Wrap(parameter, side);
      // The tangent call wraps again, but a nudged value is no longer a whole number, so it is not
      // moved a second time.
      Vector3d tan = EvaluateTangent(instance, parameter, side);
      Vector3d z = instance.Plane.ZAxis;
      // The frame's X axis is Z crossed with the tangent and its Y axis is the rectangle normal,
      // so the frame's own normal points along the tangent and the frame is perpendicular to the
      // curve.
      Vector3d y = Vector3d.CrossProduct(z, tan);

      return new Plane(instance.PointAt(parameter), y, z);
    }

    public override Vector3d[] EvaluateDerivatives(Rectangle3d instance, double parameter, CurveEvaluationSide side,
      int count)
    {
      // Slot 0 holds the position and slot 1 the first derivative; higher slots stay zero because
      // straight sides have no second or higher derivatives.
      Vector3d[] deriv = new Vector3d[count + 1];

      deriv[0] = new Vector3d(EvaluatePosition(instance, parameter));

      if (count >= 1)
      {
        double wrap = Wrap(parameter, side);
        // The first derivative is the whole side vector, since each side spans exactly one unit of
        // parameter; e.g. a side 10 long gives a derivative 10 long.
        if (wrap <= 1)
          deriv[1] = B(instance) - A(instance);
        else if (wrap <= 2)
          deriv[1] = C(instance) - B(instance);
        else if (wrap <= 3)
          deriv[1] = D(instance) - C(instance);
        else
          deriv[1] = A(instance) - D(instance);
      }

      return deriv;
    }

    #endregion

    #region Primitive maths

    public override double GetLength(Rectangle3d instance)
    {
      return instance.Circumference;
    }

    public override bool LengthAtParameter(Rectangle3d instance, double parameter, out double length)
    {
      Point3d[] points = AsArray(instance);
      length = points.LengthAtParameter(parameter);

      // A NaN from the helper is reported as failure.
      return !double.IsNaN(length);
    }

    public override bool ParameterAtLength(Rectangle3d instance, double length, out double parameter)
    {
      double max = instance.Circumference;
      if (!FitToLength(ref length, max))
      {
        parameter = double.NaN;
        return false;
      }

      // The full circumference maps straight to the domain end 4 without going through the
      // polyline helper.
      if (length.Equals(max))
      {
        parameter = GetDomain(instance).T1;
        return true;
      }

      parameter = AsArray(instance).ParameterAtLength(length);
      return !double.IsNaN(parameter);
    }

    #endregion

    #region Derivative discontinuities

    public override Discontinuity[] FindDiscontinuities(Rectangle3d instance, DiscontinuityLevel order)
    {
      // Every corner is a tangent break, and the same four are returned whatever level is asked
      // for.
      return new[]
      {
        new Discontinuity(0, DiscontinuityLevel.G1_Tangency),
        new Discontinuity(1, DiscontinuityLevel.G1_Tangency),
        new Discontinuity(2, DiscontinuityLevel.G1_Tangency),
        new Discontinuity(3, DiscontinuityLevel.G1_Tangency)
      };
    }

    #endregion
  }
}
