/*
 * Extension methods that measure, project, convert and offset 2D and 3D points, sizes, planes and
 * circles, bridging Eto drawing types and Rhino geometry types. The distance overloads reduce to a
 * nearest point, from ProjectTo or ClosestPointIn, followed by a plain Euclidean distance. The
 * tangent finders first test radii against centre distance and then hand off to private solvers
 * that assume a valid configuration. Widen calls Perpendiculars to get one unit normal per vertex,
 * then pushes copies of the polyline outward on both sides. The methods keep no state between
 * calls.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Extensions
{
  public static class PointExtensionMethods
  {
    /// <summary>
    /// Squared distance, which avoids the square root when only comparing distances; (0,0) to (3,4)
    /// gives 25.
    /// </summary>
    public static float QuadranceTo(this PointF point, PointF other)
    {
      var du = other.X - point.X;
      var dv = other.Y - point.Y;
      return (du * du) + (dv * dv);
    }

    /// <summary>
    /// The subtraction order is the reverse of the PointF overload, but squaring makes the sign
    /// irrelevant.
    /// </summary>
    public static double QuadranceTo(this Rhino.Geometry.Point2d point, Rhino.Geometry.Point2d other)
    {
      var du = point.X - other.X;
      var dv = point.Y - other.Y;
      return (du * du) + (dv * dv);
    }

    /// <summary>
    /// Delegates to Rhino's own squared distance, so Z also contributes.
    /// </summary>
    public static double QuadranceTo(this Rhino.Geometry.Point3d point, Rhino.Geometry.Point3d other)
    {
      return point.DistanceToSquared(other);
    }

    public static double DistanceTo(this Point point, Point other)
    {
      var dx = other.X - point.X;
      var dy = other.Y - point.Y;
      return Math.Sqrt((dx * dx) + (dy * dy));
    }

    /// <summary>
    /// Differences are promoted to double before squaring, so the squares are not rounded to float.
    /// </summary>
    public static double DistanceTo(this PointF point, PointF other)
    {
      double dx = other.X - point.X;
      double dy = other.Y - point.Y;
      return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Computes the minimum distance from a point to a circle.
    /// The distance to a point inside the circle is zero.
    /// </summary>
    public static double DistanceTo(this PointF point, Eto.Drawing.CircleF circle)
    {
      // Subtracts the radius from the centre distance and clamps at zero; with centre (0,0) and
      // radius 2, point (5,0) gives 3 and point (1,0) gives -1 clamped to 0.
      return Math.Max(DistanceTo(point, circle.Centre) - circle.Radius, 0);
    }

    /// <summary>
    /// Calls the Point overload of ProjectTo, which rounds the projection to integer coordinates,
    /// so this measures to the rounded projection rather than the exact one.
    /// </summary>
    public static double DistanceTo(this Point point, Point segmentA, Point segmentB, LineExtent extent)
    {
      var projection = ProjectTo(point, segmentA, segmentB, extent);
      return point.DistanceTo(projection);
    }

    /// <summary>
    /// Measures to the unrounded float projection on the line, ray or segment chosen by extent.
    /// </summary>
    public static double DistanceTo(this PointF point, PointF segmentA, PointF segmentB, LineExtent extent)
    {
      var projection = ProjectTo(point, segmentA, segmentB, extent);
      return point.DistanceTo(projection);
    }

    /// <summary>
    /// The distance is taken to whatever point ClosestPointIn reports for the rectangle.
    /// </summary>
    public static double DistanceTo(this Point point, Rectangle rectangle)
    {
      var closestInRectangle = rectangle.ClosestPointIn(point);
      return point.DistanceTo(closestInRectangle);
    }

    public static double DistanceTo(this PointF point, RectangleF rectangle)
    {
      var closestInRectangle = rectangle.ClosestPointIn(point);
      return point.DistanceTo(closestInRectangle);
    }

    /// <summary>
    /// Determines if this point is coincident with another point with the default threshold.
    /// </summary>
    public static bool IsCoincident(this PointF point, PointF other)
    {
      // Near ordinary coordinate magnitudes, adjacent float values are much farther apart than
      // 1e-16, so in practice this demands exact equality except for coordinates extremely close
      // to zero.
      const float threshold = 0.0000000000000001f;

      return point.IsCoincident(other, threshold);
    }

    /// <summary>
    /// Determines if this point is coincident with another point.
    /// </summary>
    public static bool IsCoincident(this PointF point, PointF other, float threshold)
    {
      // Each axis is tested on its own, so the tolerance region is a square, not a circle; the
      // comparison is strict, so a threshold of zero, or any NaN coordinate, never yields true.
      return (Math.Abs(point.X - other.X) < threshold) && (Math.Abs(point.Y - other.Y) < threshold);
    }

    /// <summary>
    /// Projects in float and rounds the result back with ToPoint, which rounds halves to even.
    /// </summary>
    public static Point ProjectTo(this Point point, PointF segmentA, PointF segmentB, LineExtent extent)
    {
      return ToPoint
      (
        ProjectTo((PointF) point, segmentA, segmentB, extent)
      );
    }

    /// <summary>
    /// Finds t, the position of point along B→A (0 at B, 1 at A), then clamps it according to
    /// extent. Example: A=(10,0), B=(0,0), P=(4,3) gives edge (10,0), t=40/100=0.4, result (4,0).
    /// If A equals B the float division yields NaN, neither clamp test passes, and the result has
    /// NaN coordinates.
    /// </summary>
    public static PointF ProjectTo(this PointF point, PointF segmentA, PointF segmentB, LineExtent extent)
    {
      var edge = segmentA - segmentB;
      var projectionFactor = edge.DotProduct(point - segmentB) / edge.DotProduct(edge);
      // Flips the parameter so that it is 0 at A and 1 at B.
      var normalizedProjectionFactor = 1f - projectionFactor; 
      
      // Segment and Ray both clamp beyond A; for P=(12,1) in the example t is 1.2, the flipped
      // value is -0.2, and A is returned.
      if (((extent == LineExtent.Segment) || (extent == LineExtent.Ray)) && (normalizedProjectionFactor <= 0f))
      {
        return segmentA;
      }

      // Only Segment clamps beyond B, so a Ray starts at A and runs through B without end, and a
      // Line is never clamped.
      if ((extent == LineExtent.Segment) && (normalizedProjectionFactor >= 1f))
      {
        return segmentB;
      }

      // Here 1 minus the flipped value is t again, so this is B + t·edge.
      return segmentB + ((1f - normalizedProjectionFactor) * edge);
    }

    /// <summary>
    /// Gets the two tangent lines from a point to a circle. 
    /// When no tangents exist, false is returned.
    /// </summary>
    public static bool FindTangents(this Rhino.Geometry.Point3d point, Rhino.Geometry.Circle circle, out Rhino.Geometry.Line tan0, out Rhino.Geometry.Line tan1, out string failure)
    {
      // Thales construction: a circle whose diameter joins the centre to the point crosses the
      // original circle exactly at the two tangent points. The point is first projected onto the
      // circle's plane.
      var midPoint = circle.Center;
      var midClosest = circle.Plane.ClosestPoint(point);

      // The helper circle sits at the midpoint with the original normal, and its radius is half
      // the centre-to-projection distance D.
      var plane = new Rhino.Geometry.Plane(0.5 * midPoint + 0.5 * midClosest, circle.Normal);
      var midRadius = 0.5 * midPoint.DistanceTo(midClosest);
      var midCircle = new Rhino.Geometry.Circle(plane, midRadius);

      // The helper's centre is D/2 away with radius D/2, so Incidence's test against |R − D/2|
      // fails exactly when D < R, meaning the projected point lies strictly inside the circle.
      if (!circle.Incidence(midCircle, out var endPointOnCircle0, out var endPointOnCircle1))
      {
        tan0 = Rhino.Geometry.Line.Unset;
        tan1 = Rhino.Geometry.Line.Unset;

        failure = "No tangents can be constructed from the circle to the point.";

        return false;
      }

      failure = null;
      // The lines start at the original point, not its projection, so for an off-plane point they
      // leave the circle's plane.
      tan0 = new Rhino.Geometry.Line(point, endPointOnCircle0);
      tan1 = new Rhino.Geometry.Line(point, endPointOnCircle1);

      return true;
    }

    /// <summary>
    /// Gets the two outer tangent lines between two circles. 
    /// When no outer tangent lines exist, false is returned.
    /// </summary>
    public static bool FindTangentsEx(this Rhino.Geometry.Circle circleA, Rhino.Geometry.Circle circleB, out Rhino.Geometry.Line tan0, out Rhino.Geometry.Line tan1, out string failure)
    {
      // Out parameters must be assigned on every path, so they start Unset and null.
      tan0 = Rhino.Geometry.Line.Unset;
      tan1 = Rhino.Geometry.Line.Unset;

      failure = null;

      const double tolerance = 1.0e-12;

      var dist = circleA.Center.DistanceTo(circleB.Center);

      // Equality counts as containment, so internally touching circles are also refused. Only
      // radii and centre distance are compared; the circles' planes are not.
      if ((dist + circleA.Radius <= circleB.Radius) || (dist + circleB.Radius <= circleA.Radius))
      {
        failure = "External tangents are not possible if one circle is entirely inside the other.";
        return false;
      }
      
      // With equal radii the tangents are the centre line shifted sideways by the radius. Centres
      // (0,0,0) and (10,0,0) with radius 1 and normal Z give lines at y=1 and y=-1.
      if (Math.Abs(circleA.Radius - circleB.Radius) < tolerance)
      {
        tan0 = new Rhino.Geometry.Line(circleA.Center, circleB.Center);
        // Line is a value type, so tan1 is an independent copy that is translated separately
        // below.
        tan1 = tan0;
        var offweight = tan0.UnitTangent;

        offweight.Rotate(Math.PI / 2.0, circleA.Normal);
        // The sideways direction is projected into circle A's plane and re-unitized so the offset
        // lies in that plane before it is scaled to the radius.
        offweight.Transform(Rhino.Geometry.Transform.PlanarProjection(circleA.Plane));
        offweight.Unitize();
        offweight *= circleA.Radius;

        tan0.Transform(Rhino.Geometry.Transform.Translation(offweight));
        tan1.Transform(Rhino.Geometry.Transform.Translation(-offweight));

        return true;
      }

      SolveExTangentsWithoutChecking(circleA, circleB, out tan0, out tan1);
      return true;
    }

    /// <summary>
    /// Expects ca to be the larger circle. Otherwise it solves with the circles swapped, reverses
    /// each line so From lies on the first argument, and swaps which line is returned as tan0 and
    /// tan1.
    /// </summary>
    private static void SolveExTangentsWithoutChecking(Rhino.Geometry.Circle ca, Rhino.Geometry.Circle cb, out Rhino.Geometry.Line tan0, out Rhino.Geometry.Line tan1)
    {
      if (ca.Radius < cb.Radius)
      {
        SolveExTangentsWithoutChecking(cb, ca, out tan0, out tan1);
        tan0 = new Rhino.Geometry.Line(tan0.To, tan0.From);
        tan1 = new Rhino.Geometry.Line(tan1.To, tan1.From);
        Maths.Swap(ref tan0, ref tan1);

        return;
      }

      var vector = cb.Center - ca.Center; 
      var unitVector = vector;
      var length = unitVector.Length;

      unitVector.Unitize();

      // For outer tangents the radii to the tangent points are parallel, both turned by alpha from
      // the centre line. With radii 3 and 1 and a distance of 4, acos(2/4) gives 60°. The
      // containment check in FindTangentsEx keeps the ratio below 1.
      var alpha = Math.Acos((ca.Radius - cb.Radius) / length);

      // Each pair starts at the point of its circle lying in the ca→cb direction and is rotated by
      // ±alpha below.
      var beta0 = ca.Center + unitVector * ca.Radius;
      var beta1 = ca.Center + unitVector * ca.Radius;
      var theta0 = cb.Center + unitVector * cb.Radius;
      var theta1 = cb.Center + unitVector * cb.Radius;

      var na = ca.Normal;
      var nb = cb.Normal;

      // A negative result means the normals are antiparallel; flipping nb makes both rotations
      // turn the same way in space.
      if (na.IsParallelTo(nb, 1.0e-6) < 0)
      {
        nb *= -1;
      }

      beta0.Transform(Rhino.Geometry.Transform.Rotation( alpha, na, ca.Center));
      beta1.Transform(Rhino.Geometry.Transform.Rotation(-alpha, na, ca.Center));
      theta0.Transform(Rhino.Geometry.Transform.Rotation( alpha, nb,cb.Center));
      theta1.Transform(Rhino.Geometry.Transform.Rotation(-alpha, nb,cb.Center));

      tan0 = new Rhino.Geometry.Line(beta0, theta0);
      tan1 = new Rhino.Geometry.Line(beta1, theta1);
    }


    /// <summary>
    /// Gets the two inner tangent lines between two circles. 
    /// When no inner tangent lines exist, false is returned.
    /// </summary>
    public static bool FindTangentsIn(this Rhino.Geometry.Circle circleA, Rhino.Geometry.Circle circleB, out Rhino.Geometry.Line tan0, out Rhino.Geometry.Line tan1, out string failure)
    {
      tan0 = Rhino.Geometry.Line.Unset;
      tan1 = Rhino.Geometry.Line.Unset;

      failure = null;

      var dist = circleA.Center.DistanceTo(circleB.Center);

      // The test is strict, so circles that touch externally pass; alpha then becomes acos(1)=0
      // and both lines shrink to the contact point.
      if (dist < (circleA.Radius + circleB.Radius))
      {
        failure = "Internal tangents are not possible if the circles intersect each other.";

        return false;
      }

      SolveInTangentsWithoutChecking(circleA, circleB, out tan0, out tan1);
      return true;
    }


    /// <summary>
    /// Same normalisation as the outer solver, reversing lines when the circles are swapped, but
    /// tan0 and tan1 keep their order here.
    /// </summary>
    private static void SolveInTangentsWithoutChecking(Rhino.Geometry.Circle ca, Rhino.Geometry.Circle cb, out Rhino.Geometry.Line tan0, out Rhino.Geometry.Line tan1)
    {
      if (ca.Radius < cb.Radius)
      {
        SolveInTangentsWithoutChecking(cb, ca, out tan0, out tan1);
        tan0 = new Rhino.Geometry.Line(tan0.To, tan0.From);
        tan1 = new Rhino.Geometry.Line(tan1.To, tan1.From);

        return;
      }

      var vector = cb.Center - ca.Center; 
      var unitVector = vector;
      var length = unitVector.Length;

      unitVector.Unitize();

      // For inner tangents the radii to the tangent points are antiparallel. With radii 2 and 1
      // and a distance of 6, acos(3/6) gives 60°.
      var alpha = Math.Acos((ca.Radius + cb.Radius) / length);
      var beta0 = ca.Center + unitVector * ca.Radius;
      var beta1 = ca.Center + unitVector * ca.Radius;
      var theta0 = cb.Center + unitVector * cb.Radius;
      var theta1 = cb.Center + unitVector * cb.Radius;

      var na = ca.Normal;
      var nb = cb.Normal;

      if (na.IsParallelTo(nb, 1.0e-6) < 0)
      {
        nb *= -1;
      }

      beta0.Transform(Rhino.Geometry.Transform.Rotation(+alpha, na, ca.Center));
      beta1.Transform(Rhino.Geometry.Transform.Rotation(-alpha, na, ca.Center));
      // The points on cb are turned by π ± alpha, so each lies opposite its partner on ca, as
      // inner tangency requires.
      theta0.Transform(Rhino.Geometry.Transform.Rotation(Math.PI + alpha, nb, cb.Center));
      theta1.Transform(Rhino.Geometry.Transform.Rotation(Math.PI - alpha, nb, cb.Center));


      tan0 = new Rhino.Geometry.Line(beta0, theta0);
      tan1 = new Rhino.Geometry.Line(beta1, theta1);
    }

    /// <summary>
    /// Averages the two points from LineCircle and snaps the result onto the circle. A tangent line
    /// yields its touching point; a secant yields the circle point nearest the chord midpoint. The
    /// intersection result code is not read, so the outcome rests on whether the snapped point is
    /// valid.
    /// </summary>
    public static bool Incidence(this Rhino.Geometry.Circle circle, Rhino.Geometry.Line line, out Rhino.Geometry.Point3d point)
    {
      Rhino.Geometry.Point3d p4;
      Rhino.Geometry.Point3d p5;
      double double1;
      double double2;
      Rhino.Geometry.Intersect.Intersection.LineCircle(line, circle, out double1, out p4, out double2, out p5);
      var p6 = (0.5) * p4 + (0.5) * p5;

      point = circle.ClosestPoint(p6);
      
      return point.IsValid;
    }

    /// <summary>
    /// Rejects pairs too far apart or nested, then intersects spheres built on each circle's plane
    /// and radius. It cuts the resulting circle with a's plane to get at most two points.
    /// </summary>
    public static bool Incidence(this Rhino.Geometry.Circle a, Rhino.Geometry.Circle b, out Rhino.Geometry.Point3d p, out Rhino.Geometry.Point3d q)
    {
      var distance = a.Center.DistanceTo(b.Center);

      if (distance > (a.Radius + b.Radius))
      {
        p = Rhino.Geometry.Point3d.Unset;
        q = Rhino.Geometry.Point3d.Unset;

        return false;
      }

      if (distance < Math.Abs(a.Radius - b.Radius))
      {
        p = Rhino.Geometry.Point3d.Unset;
        q = Rhino.Geometry.Point3d.Unset;

        return false;

      }

      // Each sphere is centred on its circle's plane origin, with the same radius.
      var sphereA = new Rhino.Geometry.Sphere(a.Plane, a.Radius);
      var sphereB = new Rhino.Geometry.Sphere(b.Plane, b.Radius);

      double double1;
      double double2;
      Rhino.Geometry.Circle circle1;
      switch (Rhino.Geometry.Intersect.Intersection.SphereSphere(sphereA, sphereB, out circle1))
      {
        case Rhino.Geometry.Intersect.SphereSphereIntersection.None:
        default:
          p = Rhino.Geometry.Point3d.Unset;
          q = Rhino.Geometry.Point3d.Unset;

          return false;

        // When the spheres touch, p and q are both set to the point derived from the returned
        // circle's centre.
        case Rhino.Geometry.Intersect.SphereSphereIntersection.Point:
          var planeX = a.Plane;
          planeX.Origin = circle1.Center;

          p = circle1.Plane.ClosestPoint(planeX.Origin);
          q = p;

          return true;

        case Rhino.Geometry.Intersect.SphereSphereIntersection.Circle:
          // Only a's plane is used for the cut, so the points are not separately checked against
          // b's plane.
          switch (Rhino.Geometry.Intersect.Intersection.PlaneCircle(a.Plane, circle1, out double1, out double2))
          {
            case Rhino.Geometry.Intersect.PlaneCircleIntersection.None:
            default:
              p = Rhino.Geometry.Point3d.Unset;
              q = Rhino.Geometry.Point3d.Unset;

              // This break leads to the Unset/false return at the end of the method.
              break;

            case Rhino.Geometry.Intersect.PlaneCircleIntersection.Tangent:
            case Rhino.Geometry.Intersect.PlaneCircleIntersection.Secant:
              p = circle1.PointAt(double1);
              q = circle1.PointAt(double2);
              
              return true;
          }

          break;
      }


      p = Rhino.Geometry.Point3d.Unset;
      q = Rhino.Geometry.Point3d.Unset;

      return false;
    }

    public static Point Move(this Point point, int dx, int dy)
    {
      return new Point(point.X + dx, point.Y + dy);
    }

    public static PointF Move(this PointF point, float dx, float dy)
    {
      return new PointF(point.X + dx, point.Y + dy);
    }

    public static PointF Move(this PointF point, SizeF motion)
    {
      return new PointF(point.X + motion.Width, point.Y + motion.Height);
    }

    /// <summary>
    /// Moves a plane in the direction of the plane normal.
    /// </summary>
    public static Rhino.Geometry.Plane Move(this Rhino.Geometry.Plane plane, double amount)
    {
      // Plane is a value type, so the caller's plane is untouched and the shifted copy is
      // returned; amount is a distance because the normal of a valid plane is unit length.
      plane.Origin += plane.Normal * amount;

      return plane;
    }

    /// <summary>
    /// Moves a plane by the given vector.
    /// </summary>
    public static Rhino.Geometry.Plane Move(this Rhino.Geometry.Plane plane, Rhino.Geometry.Vector3d amount)
    {
      plane.Origin += amount;

      return plane;
    }

    /// <summary>
    /// Computes the "average" plane between this one and another.
    /// </summary>
    public static Rhino.Geometry.Plane Average(this Rhino.Geometry.Plane plane, Rhino.Geometry.Plane other)
    {
      // The origins are averaged. If the Z axes are more than 90° apart, other is flipped first so
      // the halfway direction bisects the smaller angle; Z axes (0,0,1) and (0,0,-1) then average
      // to (0,0,1). The result's X and Y axes come from the Plane constructor, not from the
      // inputs.
      var origin = (0.5 * plane.Origin) + (0.5 * other.Origin);

      if (plane.ZAxis.IsParallelTo(other.ZAxis, 0.5 * Math.PI) < 0)
      {
        other.Flip();
      }

      var zAxis = plane.ZAxis.Slerp(other.ZAxis, 0.5);

      return new Rhino.Geometry.Plane(origin, zAxis);
    }

    /// <summary>
    /// Linear interpolation: 0 returns point, 1 returns target, 0.5 the midpoint; values outside
    /// 0–1 extrapolate.
    /// </summary>
    public static PointF MoveTo(this PointF point, PointF target, float parameter)
    {
      var sourceParameter = 1f - parameter;
      var targetParameter = parameter;

      return new PointF
      (
        (sourceParameter * point.X) + (targetParameter * target.X),
        (sourceParameter * point.Y) + (targetParameter * target.Y)
      );
    }

    public static Size SizeTo(this Point point, Point other)
    {
      return new Size
      (
        other.X - point.X,
        other.Y - point.Y
      );
    }

    public static SizeF SizeTo(this PointF point, PointF other)
    {
      return new SizeF
      (
        other.X - point.X,
        other.Y - point.Y
      );
    }

    public static float Length(this SizeF size)
    {
      var x = size.Width * size.Width;
      var y = size.Height * size.Height;
      var length = x + y;

      return (float) Math.Sqrt(length);
    }

    /// <summary>
    /// Components whose squares underflow in float give a length near zero; that case returns
    /// SizeF.Empty instead of dividing by almost nothing.
    /// </summary>
    public static SizeF Unitize(this SizeF size)
    {
      if (size.IsZero)
      {
        return size;
      }

      var length = size.Length();

      if (length < 1e-32f)
      {
        return SizeF.Empty;
      }

      return size / length;
    }

    /// <summary>
    /// Turns the vector a quarter turn; (1,0) becomes (0,1).
    /// </summary>
    public static SizeF Perpendicular(this SizeF size)
    {
      return new SizeF
      (
        -size.Height,
        size.Width
      );
    }

    /// <summary>
    /// Gets the angle formed by this size.
    /// </summary>
    public static float Angle(this SizeF size)
    {
      // Degrees from the positive width axis, in (-180, 180]; (0,1) gives 90.
      return (float) (Math.Atan2(size.Height, size.Width) * (180.0 / Math.PI));
    }

    /// <summary>
    /// Rebuilds the vector from its length and summed angle in degrees; rotating (1,0) by 90 gives
    /// about (0,1), with a tiny float residue in width.
    /// </summary>
    public static SizeF Rotate(this SizeF size, float angle)
    {
      // Store the current length and angle
      var length = size.Length();
      angle = size.Angle() + angle;

      // Determine the new coordinates
      var w = length * (float)Math.Cos((Math.PI / 180) * angle);
      var h = length * (float)Math.Sin((Math.PI / 180) * angle);

      return new SizeF(w, h);
    }

    public static PointF Round(this PointF point)
    {
      return point.Round(0);
    }

    /// <summary>
    /// Math.Round rounds halves to even, so 2.5 becomes 2, and it throws if decimals is outside
    /// 0–15.
    /// </summary>
    public static PointF Round(this PointF point, int decimals)
    {
      var x = Convert.ToSingle(Math.Round(point.X, decimals));
      var y = Convert.ToSingle(Math.Round(point.Y, decimals));

      return new PointF(x, y);
    }

    /// <summary>
    /// Rejects NaN and either infinity on either axis.
    /// </summary>
    public static bool IsValid(this PointF point)
    {
      if (float.IsNaN(point.X) || float.IsNaN(point.Y))
      {
        return false;
      }

      if (float.IsInfinity(point.X) || float.IsInfinity(point.Y))
      {
        return false;
      }

      return true;
    }

    public static bool IsValid(this SizeF size)
    {
      if (float.IsNaN(size.Width) || float.IsNaN(size.Height))
      {
        return false;
      }

      if (float.IsInfinity(size.Width) || float.IsInfinity(size.Height))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Convert.ToInt32 rounds to nearest with ties to even (2.5→2, 3.5→4), and throws
    /// OverflowException for NaN or values outside the Int32 range.
    /// </summary>
    public static Point ToPoint(this PointF point)
    {
      var x = Convert.ToInt32(point.X);
      var y = Convert.ToInt32(point.Y);

      return new Point(x, y);
    }

    /// <summary>
    /// Drops Z and narrows to float.
    /// </summary>
    public static PointF ToPointF(this Rhino.Geometry.Point3d point)
    {
      return new PointF((float) point.X, (float) point.Y);
    }

    public static PointF ToPointF(this Rhino.Geometry.Point2d point)
    {
      return new PointF((float) point.X, (float) point.Y);
    }

    public static PointF[] ToPointF(this IEnumerable<Rhino.Geometry.Point3d> points)
    {
      var out_points = new List<PointF>();

      foreach (var point in points)
      {
        out_points.Add(new PointF((float) point.X, (float) point.Y));
      }

      return out_points.ToArray();
    }

    /// <summary>
    /// Reads consecutive pairs as X and Y; integer division means an odd-length array drops its
    /// last value, so 5 floats give 2 points.
    /// </summary>
    public static PointF[] ToPointFArray(this float[] array)
    {
      var points = new PointF[array.Length / 2];

      for (var index = 0; index < points.Length; index++)
      {
        points[index] = new PointF(array[index * 2 + 0], array[index * 2 + 1]);
      }

      return points;
    }

    public static System.Drawing.PointF ToGdiPoint(this PointF point)
    {
      return new System.Drawing.PointF(point.X, point.Y);
    }

    public static Rhino.Geometry.Point2d To2d(this PointF point)
    {
      return new Rhino.Geometry.Point2d(point.X, point.Y);
    }

    public static Rhino.Geometry.Point3d To3d(this PointF point)
    {
      return new Rhino.Geometry.Point3d(point.X, point.Y, 0);
    }

    public static Rhino.Geometry.Point3d To3d(this Rhino.Geometry.Point2d point)
    {
      return new Rhino.Geometry.Point3d(point.X, point.Y, 0);
    }

    public static Rhino.Geometry.Point2d To2d(this Rhino.Geometry.Point3d point)
    {
      return new Rhino.Geometry.Point2d(point.X, point.Y);
    }

    public static Rhino.Geometry.Point3f To3f(this Rhino.Geometry.Point3d point)
    {
      return new Rhino.Geometry.Point3f((float) point.X, (float) point.Y, (float) point.Z);
    }

    public static Rhino.Geometry.Point2d[] To2d(this Rhino.Geometry.Point3d[] points)
    {
      var half = new Rhino.Geometry.Point2d[points.Length];

      for (var index = 0; index < points.Length; index++)
      {
        half[index] = new Rhino.Geometry.Point2d(points[index].X, points[index].Y);
      }

      return half;
    }

    public static Rhino.Geometry.Point3d[] To3d(this Rhino.Geometry.Point2d[] points)
    {
      var full = new Rhino.Geometry.Point3d[points.Length];

      for (var index = 0; index < points.Length; index++)
      {
        full[index] = new Rhino.Geometry.Point3d(points[index].X, points[index].Y, 0);
      }

      return full;
    }

    /// <summary>
    /// Only the Z of each elevation point is used; X and Y come from points.
    /// </summary>
    public static Rhino.Geometry.Point3d[] To3d(this Rhino.Geometry.Point2d[] points, Rhino.Geometry.Point3d[] elevationData)
    {
      if (points.Length != elevationData.Length)
      {
          throw new ArgumentException("Point and elevation arrays must have the same length.");
      }

      var full = new Rhino.Geometry.Point3d[points.Length];

      for (var index = 0; index < points.Length; index++)
      {
          full[index] = new Rhino.Geometry.Point3d(points[index].X, points[index].Y, elevationData[index].Z);
      }

      return full;
    }

    public static Rhino.Geometry.Point3d[] To3d(this Rhino.Geometry.Point2d[] points, double[] elevationData)
    {
      if (points.Length != elevationData.Length)
      {
          throw new ArgumentException("Point and elevation arrays must have the same length.");
      }

      var full = new Rhino.Geometry.Point3d[points.Length];

      for (var index = 0; index < points.Length; index++)
      {
          full[index] = new Rhino.Geometry.Point3d(points[index].X, points[index].Y, elevationData[index]);
      }

      return full;
    }

    /// <summary>
    /// Rounds the coordinates of a point.
    /// </summary>
    public static Rhino.Geometry.Point3d Round(this Rhino.Geometry.Point3d point, int digits)
    {
      return new Rhino.Geometry.Point3d
      (
        Math.Round(point.X, digits),
        Math.Round(point.Y, digits),
        Math.Round(point.Z, digits)
      );
    }

    /// <summary>
    /// Rounds the coordinates of a vector.
    /// </summary>
    public static Rhino.Geometry.Vector3d Round(this Rhino.Geometry.Vector3d vector, int digits)
    {
      return new Rhino.Geometry.Vector3d
      (
        Math.Round(vector.X, digits),
        Math.Round(vector.Y, digits),
        Math.Round(vector.Z, digits)
      );
    }

    /// <summary>
    /// Gets an approximation of scale factor expressed by the scaling transform of the matrix.
    /// </summary>
    public static float ScaleFactor(this IMatrix matrix)
    {
      // Averages the two diagonal entries. This is exact for uniform scaling without rotation, but
      // a 90° rotation gives Xx=Yy=0 and a result of 0.
      return 0.5f * (matrix.Xx + matrix.Yy);
    }

    /// <summary>
    /// Gets an approximation of scale factor expressed by the scaling transform of the matrix.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Diagnostics.DebuggerNonUserCode]
    public static float ScaleFactor(this Graphics graphics)
    {
      // Any exception while reading or evaluating the current transform yields a neutral factor of
      // 1.
      try
      {
        return graphics.CurrentTransform.ScaleFactor();
      }
      catch (Exception)
      {
        return 1f;
      }
    }

    public static SizeF[] Perpendiculars(this PointF[] points)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      if (points.Length < 2)
      {
        throw new ArgumentException("At least two points are needed.");
      }

      // Each endpoint uses the normal of its single adjacent segment.
      var last = points.Length - 1;

      var perpendiculars = new SizeF[points.Length];
      perpendiculars[0] = points[0].SizeTo(points[1]).Unitize().Perpendicular();
      perpendiculars[last] = points[last - 1].SizeTo(points[last]).Unitize().Perpendicular();

      // 0  1  2  3
      // *--*--*--*
      for (var index = 1; index < (points.Length - 1); index++)
      {
        // Interior normals are perpendicular to the sum of the unit incoming and outgoing
        // directions. For (0,0),(1,0),(1,1) the sum is (1,1), giving (-0.707,0.707). A full
        // reversal or repeated points make the sum zero, and Unitize keeps it zero.
        var previous = points[index - 1].SizeTo(points[index]).Unitize();
        var next = points[index].SizeTo(points[index + 1]).Unitize();
        var sizef = (previous + next).Unitize();
        perpendiculars[index] = sizef.Perpendicular();
      }

      return perpendiculars;
    }

    public static void Widen(this PointF[] points, out PointF[] side0, out PointF[] side1, params LineProfile[] profiles)
    {
      if (points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      if (profiles == null)
      {
        throw new ArgumentNullException(nameof(profiles));
      }

      if (points.Length < 2)
      {
        throw new ArgumentException("At least two points are needed.");
      }

      if (profiles.Length == 0)
      {
        throw new ArgumentException("At least a single width profile is needed.");
      }

      // Both sides start from Duplicate of the input points and are moved in place below.
      side0 = points.Duplicate();
      side1 = points.Duplicate();

      var normals = points.Perpendiculars();

      // begin0 walks forward through profiles, which are read as ordered by Index. Points up to
      // the first profile's Index use that profile, points past the last use the last, and points
      // between two profiles blend them.
      var begin0 = 0;
      var final0 = profiles.Length - 1;

      for (var index = 0; index < side0.Length; index++)
      {
        var offset0 = 0f;
        var offset1 = 0f;

        var pointIndex0 = profiles[begin0].Index;

        if (pointIndex0 == index)
        {
          offset0 = profiles[begin0].Offset0;
          offset1 = profiles[begin0].Offset1;
        }
        else if (pointIndex0 > index)
        {
          offset0 = profiles[begin0].Offset0;
          offset1 = profiles[begin0].Offset1;
        }
        else if (begin0 == final0)
        {
          offset0 = profiles[begin0].Offset0;
          offset1 = profiles[begin0].Offset1;
        }
        else
        {
          var pointIndex1 = profiles[begin0 + 1].Index;

          if (pointIndex1 == index)
          {
            // Reaching the next profile's Index advances the walk, so later points blend from that
            // profile onward.
            begin0 += 1;

            offset0 = profiles[begin0].Offset0;
            offset1 = profiles[begin0].Offset1;
          }
          else if (pointIndex1 > index)
          {
            // Linear blend between neighbouring profiles; profiles at indices 0 and 4 with offsets
            // 1 and 3 give 2 at index 2. If the next Index is below the current one, neither
            // branch runs and both offsets stay zero.
            var parameter = ((float) (index - pointIndex0)) / (pointIndex1 - pointIndex0);

            // Blend
            offset0 = (1f - parameter) * profiles[begin0 + 0].Offset0 + parameter * profiles[begin0 + 1].Offset0;
            offset1 = (1f - parameter) * profiles[begin0 + 0].Offset1 + parameter * profiles[begin0 + 1].Offset1;
          }
        }

        // side0 moves along the normal and side1 against it, each by its own offset.
        side0[index] = side0[index] + offset0 * normals[index];
        side1[index] = side1[index] - offset1 * normals[index];
      }
    }
  }
}
