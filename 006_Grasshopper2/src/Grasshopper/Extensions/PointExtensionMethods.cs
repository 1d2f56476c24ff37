using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Extensions
{
  /// <summary>
  /// Geometry helpers shared by Eto drawing types and RhinoCommon types; all return new values and
  /// leave inputs unchanged.
  /// </summary>
  public static class PointExtensionMethods
  {
    /// <summary>
    /// Find the squared distance between two points.
    /// </summary>
    public static float QuadranceTo(this PointF point, PointF other)
    {
      var w = other.X - point.X;
      var h = other.Y - point.Y;

      return w * w + h * h;
    }

    /// <summary>
    /// Find the squared distance between two points.
    /// </summary>
    public static double QuadranceTo(this Point2d point, Point2d other)
    {
      // Operand order differs from the PointF overload but squaring makes the result the same.
      var w = point.X - other.X;
      var h = point.Y - other.Y;

      return w * w + h * h;
    }

    /// <summary>
    /// Find the squared distance between two points.
    /// </summary>
    public static double QuadranceTo(this Point3d point, Point3d other)
    {
      return point.DistanceToSquared(other);
    }


    /// <summary>
    /// Find the distance between two points.
    /// </summary>
    public static double DistanceTo(this Eto.Drawing.Point point, Eto.Drawing.Point other)
    {
      var w = other.X - point.X;
      var h = other.Y - point.Y;

      return Math.Sqrt(w * w + h * h);
    }

    /// <summary>
    /// Find the distance between two points.
    /// </summary>
    public static double DistanceTo(this PointF point, PointF other)
    {
      // Widening to double before subtracting avoids float precision loss on the differences.
      var w = (double)other.X - point.X;
      var h = (double)other.Y - point.Y;

      return Math.Sqrt(w * w + h * h);
    }

    /// <summary>
    /// Find the distance between a point
    /// and the perimeter of a circle.
    /// </summary>
    public static double DistanceTo(this PointF point, CircleF circle)
    {
      var distanceTo = point.DistanceTo(circle.Centre);

      // Points inside the circle will be 0 units
      // away from it.
      return Math.Max(distanceTo - circle.Radius, 0);
    }

    /// <summary>
    /// Find the distance between a point and
    /// a given line segment.
    /// </summary>
    public static double DistanceTo(this Eto.Drawing.Point point, Eto.Drawing.Point segmentA, Eto.Drawing.Point segmentB, LineExtent extent)
    {
      var projection = point.ProjectTo(segmentA, segmentB, extent);

      return DistanceTo(point, projection);
    }

    /// <summary>
    /// Find the distance between a point and
    /// a given line segment.
    /// </summary>
    public static double DistanceTo(this PointF point, PointF segmentA, PointF segmentB, LineExtent extent)
    {
      var projection = point.ProjectTo(segmentA, segmentB, extent);

      return DistanceTo(point, projection);
    }

    /// <summary>
    /// Find the distance between a point and a rectangle.
    /// </summary>
    public static double DistanceTo(this Eto.Drawing.Point point, Eto.Drawing.Rectangle rectangle)
    {
      var projection = rectangle.ClosestPointIn(point);

      return DistanceTo(point, projection);
    }

    /// <summary>
    /// Find the distance between a point and a rectangle.
    /// </summary>
    public static double DistanceTo(this PointF point, RectangleF rectangle)
    {
      var projection = rectangle.ClosestPointIn(point);

      return DistanceTo(point, projection);
    }


    /// <summary>
    /// Determine if a two points occupy the exact same space.
    /// </summary>
    public static bool IsCoincident(this PointF point, PointF other)
    {
      // The tolerance is so small that in practice this only matches points whose coordinates are
      // exactly equal.
      return point.IsCoincident(other, 1e-16f);
    }

    /// <summary>
    /// Determine if a two points occupy the exact same space.
    /// </summary>
    public static bool IsCoincident(this PointF point, PointF other, float threshold)
    {
      return Math.Abs(point.X - other.X) < threshold && Math.Abs(point.Y - other.Y) < threshold;
    }

      
    /// <summary>
    /// Project a point onto a line segment (or ray, or line).
    /// </summary>
    public static Eto.Drawing.Point ProjectTo(this Eto.Drawing.Point point, Eto.Drawing.PointF segmentA, Eto.Drawing.PointF segmentB, LineExtent extent)
    {
      return ((PointF)point).ProjectTo(segmentA, segmentB, extent).ToPoint();
    }

    /// <summary>
    /// Project a point onto a line segment (or ray, or line).
    /// </summary>
    public static PointF ProjectTo(this PointF point, PointF segmentA, PointF segmentB, LineExtent extent)
    {
      // ES runs from B to A; f is measured so that f = 0 lands on A and f = 1 on B. A zero-length
      // segment divides by zero.
      var ES = segmentA - segmentB;
      var PS = point - segmentB;
      var dot = PS.DotProduct(ES);

      // Compute the parameteric location of the projection on
      // the given segment.
      var f = 1.0f - (dot / ES.DotProduct(ES));

      // Clamp the minimum value.
      if (extent == LineExtent.Segment || extent == LineExtent.Ray)
        if (f <= 0) return segmentA;

      // Clamp the maximum value.
      if (extent == LineExtent.Segment && f >= 1)
        return segmentB;

      // Equals A + f * (B - A); e.g. with A=(0,0), B=(10,0) and point (3,5) the result is (3,0).
      return segmentB + (1 - f) * ES;
    }

    /// <summary>
    /// Find the tangent lines between a point and a circle.
    /// </summary>
    public static bool FindTangents(this Point3d point, Circle circle, out Line tan0, out Line tan1, out string failure)
    {
      var cP = circle.Center;
      // The point is flattened onto the circle plane first, so tangents are solved in 2D and then
      // drawn from the original point.
      var pC = circle.Plane.ClosestPoint(point);

      // Thales circle: any point on a circle through both the centre and the point sees them at a
      // right angle, so its crossings with the input circle are the tangent points.
      var pN = new Rhino.Geometry.Plane(0.5 * cP + 0.5 * pC, circle.Normal);
      var pR = 0.5 * cP.DistanceTo(pC);
      var pQ = new Circle(pN, pR);

      Point3d P;
      Point3d Q;
      // Fails when the flattened point lies inside the circle, since the two circles then do not
      // cross.
      if (!circle.Incidence(pQ, out P, out Q))
      {
        tan0 = Line.Unset;
        tan1 = Line.Unset;
        failure = "No tangents can be constructed from the circle to the point.";
        return false;
      }
      else
      {
        failure = null;
        tan0 = new Line(point, P);
        tan1 = new Line(point, Q);
        return true;
      }
    }

    /// <summary>
    /// Find the outer tangent lines between two circles. If the circles are concentric
    /// then the result is false.
    /// </summary>
    public static bool FindTangentsEx(this Circle circleA, Circle circleB, out Line tan0, out Line tan1, out string failure)
    {
      // Initialise for failure cases.
      tan0 = Line.Unset;
      tan1 = Line.Unset;
      failure = null;

      var cA = circleA.Center;
      var rA = circleA.Radius;

      var cB = circleB.Center;
      var rB = circleB.Radius;

      // Containment is tested with touching included, so internally tangent circles are rejected
      // as well.
      var d = cA.DistanceTo(cB);

      // One circle is entirely contained in the other, so we
      // can't get any outer tangents since they are equivalent
      // to internal tangents.
      if (d + rA <= rB || d + rB <= rA)
      {
        failure = "External tangents are not possible if one circle is entirely inside the other.";
        return false;
      }

      // The circles have identical radii, so the tangents are
      // parallel to the line linking both centres.
      else if (Math.Abs(rA - rB) < 1e-8)
      {
        tan0 = new Line(cA, cB);
        tan1 = tan0;

        var u = tan0.UnitTangent;
        u.Rotate(0.5 * Math.PI, circleA.Normal);
        // Projection onto circleA's plane keeps the offset in-plane before rescaling it to exactly
        // rA.
        u.Transform(Transform.PlanarProjection(circleA.Plane));
        u.Unitize();
        u *= rA;

        tan0.Transform(Transform.Translation(u));
        tan1.Transform(Transform.Translation(-u));

        return true;
      }

      // The circles are sufficiently unique in radii and centre that we
      // are able to find the two tangent lines which are outer.
      else
      {
        // Reaches here only with distinct radii and neither circle inside the other.
        SolveTangentsWithoutChecking(circleA, circleB, out tan0, out tan1);
        return true;
      }
    }

    private static void SolveTangentsWithoutChecking(Circle ca, Circle cb, out Line tan0, out Line tan1)
    {
      // Ensuring that ra >= rb: done to simplify other parts of the method so
      // we don't have unnecessary checks.
      if (ca.Radius < cb.Radius)
      {
        // Recursing swapped reverses both line directions and their order, so they are flipped and
        // exchanged back to run from circleA to circleB.
        SolveTangentsWithoutChecking(cb, ca, out tan0, out tan1);

        // Since we swapped inputs, we need to swap outputs back in.
        tan0 = new Line(tan0.To, tan0.From);
        tan1 = new Line(tan1.To, tan1.From);
        Maths.Swap(ref tan0, ref tan1);
      }
      else
      {
        // Lines stay Unset if any incidence below fails, even though the caller still reports
        // success.
        tan0 = Line.Unset;
        tan1 = Line.Unset;

        // [Note] Google "tangent between circles" as there are tons of different ways to
        // solve this problem, and each provides an interesting and different explanation.
        //
        // A circle concentric with ca, whose radius is reduced by the radius of cb, is
        // intersected with a circle centred halfway between ca and cb which passes through
        // both centres. At each intersection the direction towards the centre of cb is
        // perpendicular to the radius of ca, so the tangents of ca at the matching points
        // run parallel to the outer tangents and touch cb in a single spot.

        // The circle shares its centre with ca, but its radius is reduced by that of cb.
        var apolloC = new Circle(ca.Plane, ca.Radius - cb.Radius);

        // The circle is placed half way between ca and cb. Using
        // the 0.5/0.5 weighting means we don't have to worry about where ca and
        // cb are located in absolute space first
        var apolloP = new Circle(new Plane(0.5 * ca.Center + 0.5 * cb.Center, ca.Plane.Normal), 0.5 * ca.Center.DistanceTo(cb.Center));

        // Find the two incidences with the perpendicular outer circles.
        Point3d pA;
        Point3d pB;
        if (!apolloP.Incidence(apolloC, out pA ,out pB))
          return;

        // Find the tangent point for A.
        double tX;
        // pA lies on the reduced circle; projecting it back onto ca moves it outward along the
        // same radius to the true tangent point.
        ca.ClosestParameter(pA, out tX);
        pA = ca.PointAt(tX);
        var xU = ca.TangentAt(tX);

        // Find another tangent point for B.
        double tY;
        ca.ClosestParameter(pB, out tY);
        pB = ca.PointAt(tY);
        var yU = ca.TangentAt(tY);

        // Find the probable point that the outer tangent meets with cb.
        Point3d qA;
        Point3d qB;

        // Set the tangent line if successful.
        if (cb.Incidence(new Line(pA, xU), out qA))
          tan0 = new Line(pA, qA);
        if (cb.Incidence(new Line(pB, yU), out qB))
          tan1 = new Line(pB, qB);
      }
    }

    /// <summary>
    /// Solve the incidence of a line with a circle.
    /// </summary>
    public static bool Incidence(this Circle circle, Line line, out Point3d point)
    {
      Point3d near;
      Point3d far;

      double tNear;
      double tFar;

      Rhino.Geometry.Intersect.Intersection.LineCircle(line, circle, out tNear, out near, out tFar, out far);

      // The midpoint of the two hits is the foot of the chord, which lands on the tangent spot
      // when the line just touches the circle.
      var midway = 0.5 * near + 0.5 * far;

      point = circle.ClosestPoint(midway);
      return point.IsValid;
    }

    /// <summary>
    /// Find the intersection points between two coplanar circles.
    /// </summary>
    public static bool Incidence(this Circle a, Circle b, out Point3d p, out Point3d q)
    {
      // Both tests assume coplanar circles; equal centres with equal radii pass them and are left
      // to the sphere intersection.
      var d = a.Center.DistanceTo(b.Center);
      // Circles are too far apart, but coplanr
      if (d > a.Radius + b.Radius)
      {
        p = Point3d.Unset;
        q = Point3d.Unset;
        return false;
      }
      // One circle is internal to the other, but coplanar
      if (d < Math.Abs(a.Radius - b.Radius))
      {
        p = Point3d.Unset;
        q = Point3d.Unset;
        return false;
      }

      // Each circle is lifted to a sphere; the spheres meet in a circle that is then cut by circle
      // a's plane to get the crossing points.
      Sphere sphereA = new Sphere(a.Plane, a.Radius);
      Sphere sphereB = new Sphere(b.Plane, b.Radius);

      double u;
      double v;

      Circle G;
      var result = Intersection.SphereSphere(sphereA, sphereB, out G);
      switch (result)
      {
        // Touching circles
        case SphereSphereIntersection.Point:
          // For touching circles both outputs are the same single point.
          p = a.Plane.ClosestPoint(G.Center);
          q = p;
          return true;

        // Solvable incidences
        case SphereSphereIntersection.Circle:
          var xResult = Intersection.PlaneCircle(a.Plane, G, out u, out v);
          switch (xResult)
          {
            // One or two incidences.
            case PlaneCircleIntersection.Tangent:
            case PlaneCircleIntersection.Secant:
              p = G.PointAt(u);
              q = G.PointAt(v);
              return true;

            // No incidence.
            case PlaneCircleIntersection.None:
            default:
              p = Point3d.Unset;
              q = Point3d.Unset;
              return false;
          }

        // No incidence
        default:
          p = Point3d.Unset;
          q = Point3d.Unset;
          return false;
      }
    }


    /// <summary>
    /// Translate a point by a given offset. The original point is unchanged.
    /// </summary>
    public static Eto.Drawing.Point Move(this Eto.Drawing.Point point, int dx, int dy)
    {
      return new Eto.Drawing.Point(point.X + dx, point.Y + dy);
    }

    /// <summary>
    /// Translate a point by a given offset. The original point is not modified.
    /// </summary>
    public static PointF Move(this Eto.Drawing.PointF point, float dx, float dy)
    {
      return new PointF(point.X + dx, point.Y + dy);
    }

    /// <summary>
    /// Translate a point by a given offset. The original point is not modified.
    /// </summary>
    public static PointF Move(this Eto.Drawing.PointF point, Eto.Drawing.SizeF motion)
    {
      return new PointF(point.X + motion.Width, point.Y + motion.Height);
    }

    /// <summary>
    /// Tweak a point closer or further towards another one. A parameter of 0.5 will return
    /// a mid-point. A parameter less than 0.5 will bias towards the original point, and
    /// a parameter greater than 0.5 will bias towards the target point.
    /// </summary>
    public static PointF MoveTo(this PointF point, PointF target, float parameter)
    {
      // Parameter is not clamped, so values outside 0..1 extrapolate beyond either point.
      var a = 1.0f - parameter;
      var b = parameter;

      return new Eto.Drawing.PointF(
        a * point.X + b * target.X,
        a * point.Y + b * target.Y
      );
    }

    
    /// <summary>
    /// Create a vector between two points.
    /// </summary>
    public static Size SizeTo(this Eto.Drawing.Point point, Eto.Drawing.Point other)
    {
      return new Size(other.X - point.X, other.Y - point.Y);
    }

    /// <summary>
    /// Create a vector between two points.
    /// </summary>
    public static SizeF SizeTo(this PointF point, PointF other)
    {
      return new SizeF(other.X - point.X, other.Y - point.Y);
    }


    /// <summary>
    /// Find the length of a vector.
    /// </summary>
    public static float Length(this SizeF size)
    {
      var b = (size.Width * size.Width);
      var a = (size.Height * size.Height);

      return (float) Math.Sqrt(b + a);
    }
    
    /// <summary>
    /// Find the unit vector of a vector.
    /// </summary>
    public static SizeF Unitize(this SizeF size)
    {
      // Zero vectors are returned as they are.
      if (size.IsZero)
        return size;

      var length = Length(size);

      // Vectors that are too short cannot be unitized.
      if (length < 1e-32f)
        return SizeF.Empty;

      return size / length;
    }
    
    /// <summary>
    /// Find a perpendicular vector to a given unit vector.
    /// </summary>
    public static SizeF Perpendicular(this SizeF size)
    {
      // Rotates by +90 degrees in screen coordinates, where Y grows downwards.
      return new SizeF(-size.Height, size.Width);
    }
    
    /// <summary>
    /// Find the angle of a given unit vector, in degrees. The +X axis is considered to be 0 degrees, and
    /// rotations are applied counter-clockwise.
    /// </summary>
    public static float Angle(this SizeF size)
    {
      // Uses screen axes, so with Y down positive angles turn clockwise on screen.
      return (float) (Math.Atan2(size.Height, size.Width) * 180.0 / Math.PI);
    }

    /// <summary>
    /// Rotates a given size around the +X axis. A positive angle will cause a clockwise
    /// motion, and a negative angle will cause a counter-clockwise motion. This enables
    /// both the original and rotated sizes to be expressed within the same coordinate frame.
    /// </summary>
    public static SizeF Rotate(this SizeF size, float angle)
    {
      // Rebuilds from length and angle, so a zero-length size stays zero.
      var l = size.Length();
      var a = size.Angle() + angle;

      var dx = (l * Math.Cos(Math.PI / 180.0 * a));
      var dy = (l * Math.Sin(Math.PI / 180.0 * a));

      return new SizeF((float) dx, (float) dy);
    }

    /// <summary>
    /// Round the numerical parts of a point to whole numbers.
    /// </summary>
    public static PointF Round(this PointF point)
    {
      return point.Round(0);
    }

    /// <summary>
    /// Round the numerical parts of a point to a given decimal point.
    /// </summary>
    public static PointF Round(this PointF point, int decimals)
    {
      // Math.Round defaults to banker's rounding, so 2.5 becomes 2.
      var w = Convert.ToSingle(Math.Round(point.X, decimals));
      var h = Convert.ToSingle(Math.Round(point.Y, decimals));

      return new PointF(w, h);
    }


    /// <summary>
    /// Determine if a point is real, and does not have infinite or empty parts.
    /// </summary>
    public static bool IsValid(this PointF point)
    {
      if (float.IsNaN(point.X) || float.IsNaN(point.Y))
        return false;

      if (float.IsInfinity(point.X) || float.IsInfinity(point.Y))
        return false;

      return true;
    }

    /// <summary>
    /// Determine if a size is real, and does not have infinite or empty parts.
    /// </summary>
    public static bool IsValid(this SizeF size)
    {
      if (float.IsNaN(size.Width) || float.IsNaN(size.Height))
        return false;

      if (float.IsInfinity(size.Width) || float.IsInfinity(size.Height))
        return false;

      return true;
    }

    /// <summary>
    /// Convert a floating-point point into a screen-pixel point.
    /// </summary>
    public static Eto.Drawing.Point ToPoint(this PointF point)
    {
      // Convert.ToInt32 also rounds half to even rather than truncating, and throws on NaN or
      // out-of-range values.
      var w = Convert.ToInt32(point.X);
      var h = Convert.ToInt32(point.Y);

      return new Eto.Drawing.Point(w, h);
    }


    /// <summary>
    /// Convert a Rhino point to an Eto-Forms point (aka float Point2d).
    /// </summary>
    public static PointF ToPointF(this Point3d point)
    {
      return new PointF((float) point.X, (float) point.Y);
    }

    /// <summary>
    /// Convert a Rhino point to an Eto-Forms point (aka float Point2d).
    /// </summary>
    public static PointF ToPointF(this Point2d point)
    {
      return new PointF((float) point.X, (float) point.Y);
    }

    /// <summary>
    /// Convert Rhino points to Eto-Forms points (aka float Point2d).
    /// </summary>
    public static PointF[] ToPointF(this IEnumerable<Point3d> points)
    {
      var output = new List<PointF>();

      foreach (var point in points)
        output.Add(new PointF((float) point.X, (float) point.Y));

      return output.ToArray();
    }

    /// <summary>
    /// Convert an array of floats into an array of points.
    /// </summary>
    public static PointF[] ToPointFArray(this float[] array)
    {
      // An odd-length array drops its last value.
      var points = new PointF[array.Length / 2];

      for (var i = 0; i < points.Length; i++)
        points[i] = new PointF(array[i * 2], array[i * 2 + 1]);

      return points;
    }

    /// <summary>
    /// Convert a point into a System.Drawing point.
    /// </summary>
    public static System.Drawing.PointF ToGdiPoint(this PointF point)
    {
      return new System.Drawing.PointF(point.X, point.Y);
    }

    
    /// <summary>
    /// Convert a point into a Rhino planar point.
    /// </summary>
    public static Point2d To2d(this PointF point)
    {
      return new Point2d(point.X, point.Y);
    }

    /// <summary>
    /// Convert a point into a Rhino 3d point.
    /// </summary>
    public static Point3d To3d(this PointF point)
    {
      return new Point3d(point.X, point.Y, 0);
    }

    /// <summary>
    /// Convert a point into a Rhino 3d point.
    /// </summary>
    public static Point3d To3d(this Point2d point)
    {
      return new Point3d(point.X, point.Y, 0);
    }

    /// <summary>
    /// Convert a point into a Rhino planar point.
    /// </summary>
    public static Point2d To2d(this Point3d point)
    {
      return new Point2d(point.X, point.Y);
    }

    /// <summary>
    /// Convert a point into a Rhino 3d floating point.
    /// </summary>
    public static Point3f To3f(this Point3d point)
    {
      return new Point3f((float) point.X, (float) point.Y, (float) point.Z);
    }

    /// <summary>
    /// Convert an array into 2d based coordinates.
    /// </summary>
    public static Point2d[] To2d(this Point3d[] points)
    {
      var output = new Point2d[points.Length];
      for (int i = 0; i < points.Length; i++)
        output[i] = new Point2d(points[i].X, points[i].Y);
      return output;
    }

    /// <summary>
    /// Convert an array into 3d based coordinates.
    /// </summary>
    public static Point3d[] To3d(this Point2d[] points)
    {
      var output = new Point3d[points.Length];
      for (int i = 0; i < points.Length; i++)
        output[i] = new Point3d(points[i].X, points[i].Y, 0);
      return output;
    }

    /// <summary>
    /// Convert an array into 3d based coordinates.
    /// </summary>
    public static Point3d[] To3d(this Point2d[] points, Point3d[] elevationData)
    {
      if (points.Length != elevationData.Length)
        throw new ArgumentException("Point and elevation arrays must have the same length.");

      var output = new Point3d[points.Length];
      for (int i = 0; i < points.Length; i++)
        output[i] = new Point3d(points[i].X, points[i].Y, elevationData[i].Z);
      return output;
    }

    /// <summary>
    /// Convert an array into 3d based coordinates.
    /// </summary>
    public static Point3d[] To3d(this Point2d[] points, double[] elevationData)
    {
      if (points.Length != elevationData.Length)
        throw new ArgumentException("Point and elevation arrays must have the same length.");

      var output = new Point3d[points.Length];
      for (int i = 0; i < points.Length; i++)
        output[i] = new Point3d(points[i].X, points[i].Y, elevationData[i]);
      return output;
    }


    /// <summary>
    /// Round a point to a specific number of decimal digits.
    /// </summary>
    public static Point3d Round(this Point3d point, int digits)
    {
      return new Point3d(
        Math.Round(point.X, digits),
        Math.Round(point.Y, digits),
        Math.Round(point.Z, digits)
      );
    }

    /// <summary>
    /// Round a vector to a specific number of decimal digits.
    /// </summary>
    public static Vector3d Round(this Vector3d vector, int digits)
    {
      return new Vector3d(
        Math.Round(vector.X, digits),
        Math.Round(vector.Y, digits),
        Math.Round(vector.Z, digits)
      );
    }

    /// <summary>
    /// Find an *approximate* scale factor X and Y. If the matrix is not square,
    /// then the returned scale factor will be distorted.
    /// </summary>
    public static float ScaleFactor(this IMatrix matrix)
    {
      // Averages the diagonal entries only; rotation or shear makes the value inaccurate.
      return 0.5f * (matrix.Xx + matrix.Yy);
    }

    /// <summary>
    /// Attempt to determine the scale factor applied to the graphics
    /// by the underlying transform at drawing time.
    /// </summary>
    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public static float ScaleFactor(this Graphics graphics)
    {
      // Some platforms throw when reading CurrentTransform; scale 1 is then assumed.
      try
      {
        return graphics.CurrentTransform.ScaleFactor();
      }
      catch (Exception)
      {
        // Assumed to have no scale factor if it's not
        // suported on this Graphics object.
        return 1.0f;
      }
    }

    /// <summary>
    /// Find the perpendicular size of each point in a given set. Each vector is
    /// computed using the two incident vectors, and bisects the angle by finding
    /// a common mean of its unit size. This will cause fold-like structures in
    /// acute points, or nearly co-linear vectors to miss a perpendicular that
    /// is useful at the time.
    /// </summary>
    public static SizeF[] Perpendiculars(this PointF[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");

      if (points.Length < 2)
        throw new ArgumentException("At least two points are needed.");

      // The first and last entries using simple methods for finding the only perpendicular size.
      int x = points.Length - 1;
      var list = new SizeF[points.Length];
      list[0] = points[0].SizeTo(points[1]).Unitize().Perpendicular();
      list[x] = points[x - 1].SizeTo(points[x]).Unitize().Perpendicular();

      // Points in between are computed using bisections of adjacent line segments to get an
      // adaptive mitre.
      for (int i = 1; i < points.Length - 1; i++)
      {
        var unitA = points[i - 1].SizeTo(points[i]).Unitize();
        var unitB = points[i].SizeTo(points[i + 1]).Unitize();

        // Averaging unit directions bisects the corner; a full reversal sums to zero and yields an
        // empty perpendicular, giving no offset.
        var bisection = (unitA + unitB).Unitize();
        list[i] = bisection.Perpendicular();
      }

      // Set the perpendicular choices.
      return list;
    }

    /// <summary>
    /// Adjust a given set of points using a known set of perpendiculars. Each point is
    /// shifted along its perpendicular by the offsets of the profiles.
    /// </summary>
    /// <param name="profiles">A series of sizes and offsets to apply to points.</param>
    public static void Widen(this PointF[] points, out PointF[] side0, out PointF[] side1, params LineProfile[] profiles)
    {
      if (points == null)
        throw new ArgumentNullException("points");

      if (profiles == null)
        throw new ArgumentNullException("profiles");

      if (points.Length < 2)
        throw new ArgumentException("At least two points are needed.");

      if (profiles.Length == 0)
        throw new ArgumentException("At least a single width profile is needed.");

      // Set the output and adjustment.
      side0 = points.Duplicate();
      side1 = points.Duplicate();

      // Find the perpendiculars up-front since we're reusing them over and over
      // in the loop if the profiles need it.
      var perpendiculars = points.Perpendiculars();

      var currentProfile = 0;
      var lastProfile = profiles.Length - 1;

      // Profiles must be ordered by ascending Index; each step advances at most one profile, so a
      // skipped index leaves depths at zero for that point.
      for (int i = 0; i < side0.Length; i++)
      {
        var depth0 = 0.0f;
        var depth1 = 0.0f;

        // The current profile starts at this index, so its
        // offsets are used as they are.
        var index0 = profiles[currentProfile].Index;
        if (index0 == i)
        {
          depth0 = profiles[currentProfile].Offset0;
          depth1 = profiles[currentProfile].Offset1;
        }
        // The profile extends partially into the line where it hasn't started
        // yet. We just use the current value until we're there.
        else if (index0 > i)
        {
          depth0 = profiles[currentProfile].Offset0;
          depth1 = profiles[currentProfile].Offset1;
        }
        // The profile extends partially out of the line where it's ended already, and
        // there's not profile left, so we just use the last value until the end of the line.
        else if (currentProfile == lastProfile)
        {
          depth0 = profiles[currentProfile].Offset0;
          depth1 = profiles[currentProfile].Offset1;
        }
        else
        {
          var index1 = profiles[currentProfile + 1].Index;
          // The profile has moved to the next section, so we just use the
          // value we find at this index.
          if (index1 == i)
          {
            // We had to pre-empt incrementing the profile number because we could
            // end up indexing profiles[-1] if the first profile isn't the 0th value.
            currentProfile++;

            depth0 = profiles[currentProfile].Offset0;
            depth1 = profiles[currentProfile].Offset1;
          }
          // The profile has passed to another area, so we can lerp
          // between this one and the next one til we get there.
          else if (index1 > i)
          {
            // Linear blend between consecutive profiles; with indices 2 and 6, point 4 gets
            // parameter 0.5.
            var parameter = (i - index0) / (float) (index1 - index0);

            depth0 = (1 - parameter) * profiles[currentProfile].Offset0 + parameter * profiles[currentProfile + 1].Offset0;
            depth1 = (1 - parameter) * profiles[currentProfile].Offset1 + parameter * profiles[currentProfile + 1].Offset1;
          }
        }

        // Side 0 moves along the perpendicular and side 1 against it, so positive offsets on both
        // widen the band outwards.
        side0[i] = side0[i] + perpendiculars[i] * depth0;
        side1[i] = side1[i] - perpendiculars[i] * depth1;
      }
    }
  }
}
