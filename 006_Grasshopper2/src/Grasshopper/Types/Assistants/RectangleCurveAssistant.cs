/*
 * Treats a Rectangle3d as a closed curve of four straight edges over the domain 0 to 4, where each
 * unit of parameter runs from one corner to the next. Division, intersection, trimming and length
 * mapping build a closed five-point corner array and pass it to polyline extension methods.
 * Evaluation methods pick an edge by comparing the parameter with 1, 2, 3 and 4. Split and the
 * evaluation methods first wrap the parameter into 0 to 4; at a corner, the evaluation side
 * decides which of the two edges meeting there is used. Curvature and higher derivatives are zero
 * because every edge is straight.
 */
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using System;
using System.Linq;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;
using Transform = Rhino.Geometry.Transform;
using Polyline = Rhino.Geometry.Polyline;
using Rectangle3d = Rhino.Geometry.Rectangle3d;
using Circle = Rhino.Geometry.Circle;
using Curve = Rhino.Geometry.Curve;
using NurbsCurve = Rhino.Geometry.NurbsCurve;
using Line = Rhino.Geometry.Line;
using Arc = Rhino.Geometry.Arc;
using BoundingBox = Rhino.Geometry.BoundingBox;
using Brep = Rhino.Geometry.Brep;
using Surface = Rhino.Geometry.Surface;
using Interval = Rhino.Geometry.Interval;
using Plane = Rhino.Geometry.Plane;
using PolylineCurve = Rhino.Geometry.PolylineCurve;
using CurveEvaluationSide = Rhino.Geometry.CurveEvaluationSide;
using Continuity = Rhino.Geometry.Continuity;

using ParseException = System.FormatException;
using GrasshopperIO;

namespace Grasshopper.Types.Assistants
{
  public sealed class RectangleCurveAssistant : CurveAssistant<Rectangle3d>
  {
    public override NurbsCurve ConvertToNurbsCurve(Rectangle3d instance) { return instance.ToPolyline().ToNurbsCurve(); }
    public override Curve ConvertToRhinoCurve(Rectangle3d instance) { return new PolylineCurve(instance.ToPolyline()); }
    public override Polyline ConvertToPolyline(Rectangle3d instance, double deviation, double angle) { return instance.ToPolyline(); }

    /// <summary>
    /// Brings a parameter into the 0 to 4 domain through Maths.Wrap, so evaluation and splitting
    /// accept values outside the domain.
    /// </summary>
    private static double Wrap(double parameter)
    {
      return Maths.Wrap(parameter, 0.0, 4.0);
    }
    /// <summary>
    /// An integer parameter sits exactly on a corner, so it is stepped just below it (Prev) or just
    /// above it (Next) before wrapping. For example, 1 with Below selects the first edge and gives
    /// tangent +X, while 1 with Above selects the second edge and gives +Y.
    /// </summary>
    private static double Wrap(double parameter, CurveEvaluationSide side)
    {
      if (parameter.IsInteger32())
      {
        if (side == CurveEvaluationSide.Below) parameter = parameter.Prev();
        else if (side == CurveEvaluationSide.Above) parameter = parameter.Next();
      }
      return Wrap(parameter);
    }
    private static Point3d A(Rectangle3d rectangle) { return rectangle.Corner(0); }
    private static Point3d B(Rectangle3d rectangle) { return rectangle.Corner(1); }
    private static Point3d C(Rectangle3d rectangle) { return rectangle.Corner(2); }
    private static Point3d D(Rectangle3d rectangle) { return rectangle.Corner(3); }
    /// <summary>
    /// Corner 0 is repeated at the end to close the loop. This makes edge k of the array run from
    /// index k to k+1, matching the span k to k+1 of this curve.
    /// </summary>
    private static Point3d[] AsArray(Rectangle3d rectangle)
    {
      return new Point3d[]
      {
        rectangle.Corner(0), rectangle.Corner(1), rectangle.Corner(2), rectangle.Corner(3), rectangle.Corner(0)
      };
    }

    /// <summary>
    /// The four lines follow corner order, so line k covers the parameter span k to k+1.
    /// </summary>
    public override object[] Explode(Rectangle3d instance)
    {
      var a = A(instance);
      var b = B(instance);
      var c = C(instance);
      var d = D(instance);
      return new object[]
      {
        new Line(a, b),
        new Line(b, c),
        new Line(c, d),
        new Line(d, a)
      };
    }
    /// <summary>
    /// The pieces from Explode are already lines, so there is nothing further to break down.
    /// </summary>
    public override object[] ExplodeRecursive(Rectangle3d instance)
    {
      return Explode(instance);
    }

    /// <summary>
    /// The parameters from the polyline division are returned unchanged and the division points are
    /// discarded. The two methods below work the same way.
    /// </summary>
    public override double[] DivideByCount(Rectangle3d instance, int count)
    {
      AsArray(instance).DivideByCount(count, out double[] ts, out Point3d[] _);
      return ts;

    }
    public override double[] DivideByLength(Rectangle3d instance, double length)
    {
      AsArray(instance).DivideByLength(length, out double[] ts, out Point3d[] _);
      return ts;
    }
    public override double[] DivideByDistance(Rectangle3d instance, double distance)
    {
      AsArray(instance).DivideByDistance(distance, out double[] ts, out Point3d[] _);
      return ts;
    }
    public override double[] IntersectWith(Rectangle3d instance, Plane plane)
    {
      return AsArray(instance).IntersectionParameters(plane).ToArray();
    }

    /// <summary>
    /// Plane.Flip swaps the X and Y axes and negates Z. Passing the intervals in swapped order
    /// gives the same four corners, traversed in the opposite direction.
    /// </summary>
    public override object FlipDirection(Rectangle3d instance)
    {
      var plane = instance.Plane;
      plane.Flip();
      return new Rectangle3d(plane, instance.Y, instance.X);
    }
    /// <summary>
    /// The guide vector is not used; the rectangle is returned as it is.
    /// </summary>
    public override object FlipDirection(Rectangle3d instance, Vector3d guide)
    {
      return instance;
    }
    /// <summary>
    /// Flips only when the current orientation about the guide plane is the opposite of the one
    /// requested. If the orientation comes back as anything other than Clockwise or AntiClockwise,
    /// the rectangle is returned unchanged.
    /// </summary>
    public override object FlipDirection(Rectangle3d instance, Plane guide, CurvePlaneOrientation orientation)
    {
      var self = AsArray(instance).Orientation(guide);
      switch (orientation)
      {
        case CurvePlaneOrientation.Clockwise:
          if (self != CurvePlaneOrientation.AntiClockwise) return instance;
          return FlipDirection(instance);

        case CurvePlaneOrientation.AntiClockwise:
          if (self != CurvePlaneOrientation.Clockwise) return instance;
          return FlipDirection(instance);
      }
      return instance;
    }

    /// <summary>
    /// The result is a Polyline, because part of a rectangle is generally not a rectangle.
    /// </summary>
    public override object Trim(Rectangle3d instance, Interval domain)
    {
      return new Polyline(AsArray(instance).Trim(domain.T0, domain.T1));
    }
    /// <summary>
    /// Both halves are trimmed from the same closed corner array. For a parameter of 1.5, below
    /// covers edge 0 and half of edge 1, and above covers the rest of the loop back to corner 0.
    /// </summary>
    public override void Split(Rectangle3d instance, double parameter, out object below, out object above)
    {
      parameter = Wrap(parameter);
      var list = AsArray(instance);

      below = new Polyline(list.Trim(0.0, parameter));
      above = new Polyline(list.Trim(parameter, 4.0));
    }
    public override object Extend(Rectangle3d instance, CurveExtension start, CurveExtension end)
    {
      return instance;
    }

    /// <summary>
    /// A rectangle counts as linear when it has collapsed in either direction, meaning its width or
    /// its height is within tolerance.
    /// </summary>
    public override bool IsLinear(Rectangle3d instance, double tolerance)
    {
      if (Math.Abs(instance.X.Length) <= tolerance) return true;
      if (Math.Abs(instance.Y.Length) <= tolerance) return true;
      return false;
    }
    /// <summary>
    /// The line runs along the middle of the shorter side's interval and spans the longer side's
    /// interval. Deviation is the distance from the opposite corners 0 and 2 to that infinite line.
    /// For example, with X of length 2 and Y of length 10, the line runs at mid-X along Y, and the
    /// deviation is 1.
    /// </summary>
    public override void IsLinear(Rectangle3d instance, out Line line, out double deviation)
    {
      var plane = instance.Plane;
      var i = instance.X;
      var j = instance.Y;
      if (Math.Abs(i.Length) <= Math.Abs(j.Length))
        line = new Line(plane.PointAt(i.Mid, j.T0), plane.PointAt(i.Mid, j.T1));
      else
        line = new Line(plane.PointAt(i.T0, j.Mid), plane.PointAt(i.T1, j.Mid));
      deviation = Math.Max(
        line.DistanceTo(instance.Corner(0), false),
        line.DistanceTo(instance.Corner(2), false));
    }

    /// <summary>
    /// A rectangle always lies in its own plane, so it is planar and its deviation is zero.
    /// </summary>
    public override bool IsPlanar(Rectangle3d instance, double tolerance)
    {
      return true;
    }
    public override void IsPlanar(Rectangle3d instance, out Plane plane, out double deviation)
    {
      plane = instance.Plane;
      deviation = 0.0;
    }

    public override bool IsClosed(Rectangle3d instance)
    {
      return true;
    }
    /// <summary>
    /// The curve is closed but not periodic, because the corners are kinks rather than smooth
    /// joins.
    /// </summary>
    public override bool IsPeriodic(Rectangle3d instance)
    {
      return false;
    }
    /// <summary>
    /// The requested continuity level is not consulted: any integer parameter counts as a corner
    /// and reports as not continuous.
    /// </summary>
    public override bool IsContinuous(Rectangle3d instance, double parameter, Continuity continuity)
    {
      return parameter.IsInteger32() == false;
    }

    public override Interval GetDomain(Rectangle3d instance)
    {
      return new Interval(0.0, 4.0);
    }
    /// <summary>
    /// Only an exact 0 to 4 domain keeps the Rectangle3d. Any other domain needs a PolylineCurve,
    /// which can carry a custom domain.
    /// </summary>
    public override object SetDomain(Rectangle3d instance, Interval domain)
    {
      if (domain.T0.Equals(0.0) && domain.T1.Equals(4.0)) return instance;
      var c = new PolylineCurve(instance.ToPolyline());
      c.Domain = domain;
      return c;
    }
    public override Interval[] GetSpans(Rectangle3d instance)
    {
      return new Interval[]
      {
        new Interval(0, 1),
        new Interval(1, 2),
        new Interval(2, 3),
        new Interval(3, 4)
      };
    }

    /// <summary>
    /// Each edge is tested by the local function Member. It projects the point onto the edge,
    /// clamps the result to the segment and records the distance under parameter i + t. A closest
    /// point a quarter of the way along edge 2 to 3 therefore yields 2.25, and edge 3 to 0 yields
    /// values from 3 to 4.
    /// </summary>
    public override double FindClosestParameter(Rectangle3d instance, Point3d point)
    {
      Maths.MinimumSearch<double> finder = new Maths.MinimumSearch<double>();

      Member(0, 1);
      Member(1, 2);
      Member(2, 3);
      Member(3, 0);

      void Member(int i, int j)
      {
        var line = new Line(instance.Corner(i), instance.Corner(j));
        var t = line.ClosestParameter(point).Clip(0.0, 1.0);

        var distance = line.PointAt(t).DistanceTo(point);
        var parameter = i + t;

        finder.Consider(distance, parameter);
      }

      return finder.Instance;
    }
    /// <summary>
    /// Distance from a point is largest at a vertex of a convex polygon, so only the four corners
    /// are compared. The result is always the integer parameter of one corner, and squared
    /// distances give the same ordering as plain distances.
    /// </summary>
    public override double FindFurthestParameter(Rectangle3d instance, Point3d point)
    {
      Maths.MaximumSearch<int> finder = new Maths.MaximumSearch<int>();
      finder.Consider(point.DistanceToSquared(A(instance)), 0);
      finder.Consider(point.DistanceToSquared(B(instance)), 1);
      finder.Consider(point.DistanceToSquared(C(instance)), 2);
      finder.Consider(point.DistanceToSquared(D(instance)), 3);
      return finder.Instance;
    }

    /// <summary>
    /// The plane distance is signed and varies linearly along each edge, so its extremes lie at
    /// corners. The outputs are corner parameters from 0 to 3, not distances.
    /// </summary>
    public override void FindPositionExtremes(Rectangle3d instance, Plane plane, out double minimum, out double maximum)
    {
      var minimize = new Maths.MinimumSearch<int>();
      var maximize = new Maths.MaximumSearch<int>();

      var d = plane.DistanceTo(A(instance));
      minimize.Consider(d, 0);
      maximize.Consider(d, 0);

      d = plane.DistanceTo(B(instance));
      minimize.Consider(d, 1);
      maximize.Consider(d, 1);

      d = plane.DistanceTo(C(instance));
      minimize.Consider(d, 2);
      maximize.Consider(d, 2);

      d = plane.DistanceTo(D(instance));
      minimize.Consider(d, 3);
      maximize.Consider(d, 3);

      minimum = minimize.Instance;
      maximum = maximize.Instance;
    }
    /// <summary>
    /// Straight edges have no curvature, so both extremes are zero.
    /// </summary>
    public override void FindCurvatureExtremes(Rectangle3d instance, out double minimum, out double maximum)
    {
      minimum = maximum = 0.0;
    }

    public override double[] FindInflections(Rectangle3d instance)
    {
      return new double[0];
    }

    /// <summary>
    /// The curve is closed, so it starts and ends at corner 0.
    /// </summary>
    public override void GetEndPoints(Rectangle3d instance, out Point3d start, out Point3d end)
    {
      start = A(instance);
      end = start;
    }
    /// <summary>
    /// The start tangent follows the first edge (A to B, +X), and the end tangent follows the last
    /// edge (D to A, which runs along -Y). Each is reversed when its interval decreases, because
    /// that reverses the edge direction.
    /// </summary>
    public override void GetEndTangents(Rectangle3d instance, out Vector3d start, out Vector3d end)
    {
      start = instance.Plane.XAxis;
      end = -instance.Plane.YAxis;

      if (instance.X.IsDecreasing) start.Reverse();
      if (instance.Y.IsDecreasing) end.Reverse();
    }

    public override BoundingBox BoundingBox(Rectangle3d instance)
    {
      return instance.BoundingBox;
    }

    public override Point3d EvaluatePosition(Rectangle3d instance, double parameter)
    {
      return instance.PointAt(Wrap(parameter));
    }
    /// <summary>
    /// Parameter bands map to edges as follows: 0 to 1 is +X, 1 to 2 is +Y, 2 to 3 is -X and 3 to 4
    /// is -Y, each flipped by i or j when an interval decreases. Upper bounds are inclusive, so an
    /// integer that is not shifted by side belongs to the edge that ends there.
    /// </summary>
    public override Vector3d EvaluateTangent(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      int i = instance.X.IsDecreasing ? -1 : 1;
      int j = instance.Y.IsDecreasing ? -1 : 1;

      parameter = Wrap(parameter, side);
      if (parameter <= 1.0) return instance.Plane.XAxis * i;
      if (parameter <= 2.0) return instance.Plane.YAxis * j;
      if (parameter <= 3.0) return -instance.Plane.XAxis * i;
      if (parameter <= 4.0) return -instance.Plane.YAxis * j;
      throw new Exception("Invalid line reached in RectangleCurveAssistant.EvaluateTangent().");
    }
    public override Vector3d EvaluateCurvature(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      return Vector3d.Zero;
    }
    /// <summary>
    /// The x axis is the in-plane normal, tangent × plane normal. Together with the rectangle's
    /// normal it spans a frame that stands perpendicular to the edge. The parameter passed on has
    /// already been shifted off any integer, so EvaluateTangent does not shift it again.
    /// </summary>
    public override Plane EvaluatePerpendicular(Rectangle3d instance, double parameter, CurveEvaluationSide side)
    {
      parameter = Wrap(parameter, side);
      var v = EvaluateTangent(instance, parameter, side);
      var z = instance.Plane.ZAxis;
      var x = Vector3d.CrossProduct(v, z);
      var o = instance.PointAt(parameter);
      return new Plane(o, x, z);
    }

    /// <summary>
    /// The first derivative is the whole edge vector, because each edge spans exactly one unit of
    /// parameter; its length equals the edge length. Higher derivatives of a straight edge are
    /// zero.
    /// </summary>
    public override Vector3d[] EvaluateDerivatives(Rectangle3d instance, double parameter, CurveEvaluationSide side, int count)
    {
      var derivatives = new Vector3d[count];

      parameter = Wrap(parameter, side);
      if (parameter <= 1.0) derivatives[0] = B(instance) - A(instance);
      else if (parameter <= 2.0) derivatives[0] = C(instance) - B(instance);
      else if (parameter <= 3.0) derivatives[0] = D(instance) - C(instance);
      else if (parameter <= 4.0) derivatives[0] = A(instance) - D(instance);

      for (int i = 1; i < derivatives.Length; ++i) derivatives[i] = Vector3d.Zero;
      return derivatives;
    }

    public override double GetLength(Rectangle3d instance)
    {
      return instance.Circumference;
    }
    /// <summary>
    /// The polyline extension signals failure with NaN. Unlike ParameterToLength, the input here is
    /// not wrapped.
    /// </summary>
    public override bool LengthToParameter(Rectangle3d instance, double length, out double parameter)
    {
      parameter = AsArray(instance).ParameterAtLength(length);
      return !double.IsNaN(parameter);
    }
    public override bool ParameterToLength(Rectangle3d instance, double parameter, out double length)
    {
      var list = AsArray(instance);
      length = list.LengthAtParameter(Wrap(parameter));
      return !double.IsNaN(length);
    }

    /// <summary>
    /// Every corner, including both ends of the domain at 0 and 4, is reported as only C0
    /// continuous. The continuityLimit argument is not consulted.
    /// </summary>
    public override CurveDiscontinuity[] FindDiscontinuities(Rectangle3d instance, Continuity continuityLimit)
    {
      return new CurveDiscontinuity[]
      {
        new CurveDiscontinuity(0.0, Continuity.C0_continuous),
        new CurveDiscontinuity(1.0, Continuity.C0_continuous),
        new CurveDiscontinuity(2.0, Continuity.C0_continuous),
        new CurveDiscontinuity(3.0, Continuity.C0_continuous),
        new CurveDiscontinuity(4.0, Continuity.C0_continuous),
      };
    }
  }
}
