using Eto.Drawing;
using System;
using System.ComponentModel;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// Represents an arc of a circle. Sweep angles start at east and turn counter-clockwise.
  /// </summary>
  public struct ArcF : IComparable<ArcF>, IEquatable<ArcF>
  {
    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    /// <param name="circle">The circle.</param>
    /// <param name="startAngle">The start angle.</param>
    /// <param name="sweepAngle">The sweep angle.</param>
    public ArcF(CircleF circle, float startAngle, float sweepAngle) :
      this(circle.Centre, circle.Radius, startAngle, sweepAngle) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    /// <param name="centreX">The centre X.</param>
    /// <param name="centreY">The centre Y.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="startAngle">The start angle.</param>
    /// <param name="sweepAngle">The sweep angle.</param>
    public ArcF(float centreX, float centreY, float radius, float startAngle, float sweepAngle) :
      this(new PointF(centreX, centreY), radius, startAngle, sweepAngle){ }
    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    /// <param name="centre">The centre.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="startAngle">The start angle.</param>
    /// <param name="sweepAngle">The sweep angle.</param>
    public ArcF(PointF centre, float radius, float startAngle, float sweepAngle)
    {
      // Radius is stored as its absolute value and the start angle is wrapped into the 0 to 360
      // range, so a start of -90 becomes 270.
      Centre = centre;
      Radius = Math.Abs(radius);
      Start = Maths.Wrap(startAngle, 0f, 360f);

      // Sweep is clamped to plus or minus 360 but keeps its sign, because a negative sweep marks a
      // clockwise arc that Reverse, DirectionAt and Bounds depend on.
      if (sweepAngle < -360f) Sweep = -360f;
      else if (sweepAngle > +360f) Sweep = +360f;
      else Sweep = sweepAngle;
    }
    /// <summary>
    /// Gets an empty <see cref="ArcF" />.
    /// </summary>
    /// <value>The empty.</value>
    public static ArcF Empty { get { return new ArcF(PointF.Empty, 0f, 0f, 0f); } }
    /// <summary>
    /// Gets an ArcF structure that is not set to a valid value.
    /// </summary>
    public static ArcF Unset { get { return new ArcF(float.NaN, float.NaN, float.NaN, float.NaN, float.NaN); } }
    /// <summary>
    /// Creates a tangent arc given a shared point and a tangent direction on that point.
    /// </summary>
    /// <param name="start">The point where the arc attaches.</param>
    /// <param name="end">The end point of the arc.</param>
    /// <param name="direction">The direction from start to direction that controls tanget.</param>
    /// <returns>A valid <see cref="ArcF"/> structure if the input was valid; otherwise an invalid arc.</returns>
    public static ArcF CreateTangent(PointF start, PointF end, PointF direction)
    {
      var tangent = new SizeF(direction.X - start.X, direction.Y - start.Y);
      return CreateTangent(start, end, tangent);
    }
    /// <summary>
    /// Creates a tangent arc given a shared point and a tangent direction at that point.
    /// </summary>
    /// <param name="start">The point where the arc attaches.</param>
    /// <param name="end">The end point of the arc.</param>
    /// <param name="tangent">The tangent vector at start.</param>
    /// <returns>A valid <see cref="ArcF"/> structure if the input was valid; otherwise an invalid arc.</returns>
    public static ArcF CreateTangent(PointF start, PointF end, SizeF tangent)
    {
      // A zero tangent has no perpendicular to intersect with, so the arc cannot be built and
      // Unset is returned.
      if (Math.Abs(tangent.Width) < 1e-32 && Math.Abs(tangent.Height) < 1e-32)
        return ArcF.Unset;
      var chord = new SizeF(end.X - start.X, end.Y - start.Y);
      // When start and end coincide the chord has no direction and the centre cannot be found.
      if (Math.Abs(chord.Width) < 1e-32 && Math.Abs(chord.Height) < 1e-32)
        return ArcF.Unset;

      PointF midPoint = 0.5f * start + 0.5f * end;
      // find the intersection of the chord orthogonal line at midPoint
      // with the tangent orthogonal line at start

      PointF centre;
      // The centre lies on the normal to the tangent at start and on the perpendicular bisector of
      // the chord; parallel lines mean a straight tangent toward end and no finite arc.
      if (!Intersect(
        start, start + tangent.Perpendicular(),
        midPoint, midPoint + chord.Perpendicular(),
        out centre))
        return ArcF.Unset;

      // Both distances should be equal, and averaging them spreads the float rounding error from
      // the intersection.
      var radius = 0.5f * centre.Distance(start) + 0.5f * centre.Distance(end);

      // A probe point half a chord along the tangent tells which way around the circle the arc
      // leaves start.
      PointF directionPoint = start + tangent.Unitize() * (0.5f * chord.Length());

      double theta0, theta1;

      double alpha0 = Atan2(centre, start);
      double alphaT = Atan2(centre, directionPoint);
      double alpha1 = Atan2(centre, end);

      theta0 = alpha0;
      theta1 = alpha1 - alpha0;
      // If the probe angle lies outside the plain range from alpha0 to alpha1, the arc goes the
      // other way around, so the sweep becomes its complement with the opposite sign; for example,
      // 90 becomes -270.
      if (!IsOnAngleRange(alpha0, alpha1, alphaT))
      {
        theta1 = -(360.0 - theta1);
        if (theta1 < -360.0) theta1 += 720.0;
        if (theta1 > +360.0) theta1 -= 720;
      }

      return new ArcF(new CircleF(centre, radius), (float)theta0, (float)theta1);
    }

    /// <summary>
    /// Creates an arc that passes through three points.
    /// </summary>
    /// <param name="start">The start point of the arc.</param>
    /// <param name="interior">A point on the arc.</param>
    /// <param name="end">The end point of the arc.</param>
    /// <returns>A valid <see cref="ArcF"/> structure if the input was valid; otherwise an invalid arc.</returns>
    public static ArcF CreateThreePoint(PointF start, PointF interior, PointF end)
    {
      var chordA = new SizeF(interior.X - start.X, interior.Y - start.Y);
      var chordB = new SizeF(end.X - interior.X, end.Y - interior.Y);

      var isEmptyA = Math.Abs(chordA.Width) < 1e-16 && Math.Abs(chordA.Height) < 1e-16;
      var isEmptyB = Math.Abs(chordB.Width) < 1e-16 && Math.Abs(chordB.Height) < 1e-16;

      if (isEmptyA || isEmptyB)
        return ArcF.Unset;

      var midA = new PointF(0.5f * start.X + 0.5f * interior.X, 0.5f * start.Y + 0.5f * interior.Y);
      var midB = new PointF(0.5f * interior.X + 0.5f * end.X, 0.5f * interior.Y + 0.5f * end.Y);

      PointF centre;

      // The centre is where the perpendicular bisectors of the two chords cross; collinear points
      // give parallel bisectors and Unset.
      if (!Intersect(
        midA, midA + chordA.Perpendicular(),
        midB, midB + chordB.Perpendicular(),
        out centre))
        return ArcF.Unset;

      // Averaging the three centre distances spreads the rounding error across all the inputs.
      double radius = 1.0 / 3.0 * centre.Distance(start) + 1.0 / 3.0 * centre.Distance(interior) + 1.0 / 3.0 * centre.Distance(end);

      double alphaA = Atan2(centre, start);
      double alphaM = Atan2(centre, interior);
      double alphaB = Atan2(centre, end);

      double theta0 = alphaA;
      double theta1 = alphaB - alphaA;

      // The interior point chooses the direction: if it is not between start and end angles, the
      // arc takes the complementary sweep.
      if (!IsOnAngleRange(alphaA, alphaB, alphaM))
      {
        theta1 = -(360.0 - theta1);
        if (theta1 < -360.0) theta1 += 720.0;
        if (theta1 > +360.0) theta1 -= 720;
      }

      return new ArcF(new CircleF(centre, (float)radius), (float)theta0, (float)theta1);
    }
    #endregion

    #region private static methods

    /// <summary>
    /// Returns the angle of point around centre in degrees, normalised to 0 through 360 to match
    /// the way ArcF stores angles.
    /// </summary>
    private static double Atan2(PointF centre, PointF point)
    {
      var x = point.X - centre.X;
      var y = point.Y - centre.Y;
      var alpha = RhinoMath.ToDegrees(Math.Atan2(y, x));
      if (alpha < 0.0) alpha += 360.0;
      return alpha;
    }

    /// <summary>
    /// This is a plain numeric range test that ignores wrap-around, and the callers rely on both
    /// inputs already being in 0 to 360.
    /// </summary>
    private static bool IsOnAngleRange(double a0, double a1, double angle)
    {
      if (a1 > a0) return angle >= a0 && angle <= a1;
      return angle >= a1 && angle <= a0;
    }
    private static bool IsOnAngleDomain(double start, double sweep, double alpha)
    {
      if (sweep <= -360.0 || sweep >= +360.0) return true;

      sweep -= start;
      alpha -= start;

      if (sweep < 0.0)
      {
        sweep *= -1.0;
        alpha *= -1.0;
      }

      sweep = Maths.Wrap(sweep, 0.0, 360.0);
      alpha = Maths.Wrap(alpha, 0.0, 360.0);

      return alpha >= 0 && alpha <= sweep;
    }

    /// <summary>
    /// This solves two lines in the form A x + B y = C by Cramer's rule; a near-zero determinant
    /// means the lines are parallel.
    /// </summary>
    private static bool Intersect(PointF a0, PointF a1, PointF b0, PointF b1, out PointF x)
    {
      float A1 = a1.Y - a0.Y;
      float B1 = a0.X - a1.X;
      float C1 = A1 * a0.X + B1 * a0.Y;

      float A2 = b1.Y - b0.Y;
      float B2 = b0.X - b1.X;
      float C2 = A2 * b0.X + B2 * b0.Y;

      float det = A1 * B2 - A2 * B1;
      if (Math.Abs(det) < 1e-16)
      {
        x = PointF.Empty;
        return false;
      }
      x = new PointF((B2 * C1 - B1 * C2) / det, (A1 * C2 - A2 * C1) / det);
      return true;
    }
    #endregion

    #region casting operators

    /// <summary>
    /// Perform an implicit cast from <see cref="ArcF"/> to <see cref="RectangleF" />.
    /// </summary>
    /// <param name="arc">The arc.</param>
    /// <returns>The equivalent result.</returns>
    public static implicit operator RectangleF(ArcF arc)
    {
      return arc.CircleBounds;
    }

    /// <summary>
    /// Performs an implicit cast from <see cref="ArcF"/> to <see cref="Arc"/>.
    /// </summary>
    public static implicit operator Arc(ArcF arc)
    {
      // A full turn has coinciding start and end points, so it is built from its circle; a
      // clockwise one lies in a plane facing down.
      if (arc.IsCircular)
      {
        var plane = new Plane(arc.Centre.To3d(), Vector3d.XAxis, arc.Sweep < 0 ? -Vector3d.YAxis : Vector3d.YAxis);
        var start = RhinoMath.ToRadians(arc.Sweep < 0 ? -arc.Start : arc.Start);
        return new Arc(new Circle(plane, arc.Radius), new Interval(start, start + 2.0 * Math.PI));
      }

      // The 3D arc is rebuilt through start, mid and end points, so the mid point keeps the sweep
      // direction and a clockwise arc stays clockwise in the XY plane.
      var pointS = arc.PointAt(arc.Start);
      var pointM = arc.PointAt(arc.Start + 0.5f * arc.Sweep);
      var pointE = arc.PointAt(arc.Start + 1.0f * arc.Sweep);

      return new Arc(pointS.To3d(), pointM.To3d(), pointE.To3d());
    }

    /// <summary>
    /// Performs an implicit cast from <see cref="Arc"/> to <see cref="ArcF"/>.
    /// </summary>
    public static implicit operator ArcF(Arc arc)
    {
      if (!arc.IsValid) return ArcF.Unset;

      var plane = arc.Plane;
      // The rotation of the plane's X axis is added to the arc's own angles so that they are
      // measured from world east.
      var planeRotation = Math.Atan2(plane.XAxis.Y, plane.XAxis.X);

      double startAngle, sweepAngle;

      // A plane facing downward runs its angles clockwise when seen from above, so the angles are
      // mirrored and the sweep is negated.
      if (plane.ZAxis.Z >= 0)
      {
        startAngle = planeRotation + arc.StartAngle;
        sweepAngle = arc.EndAngle - arc.StartAngle;
      }
      else
      {
        startAngle = planeRotation - arc.StartAngle;
        sweepAngle = -(arc.EndAngle - arc.StartAngle);
      }

      return new ArcF(arc.Center.ToPointF(), (float)arc.Radius, (float)RhinoMath.ToDegrees(startAngle), (float)RhinoMath.ToDegrees(sweepAngle));
    }
    #endregion

    #region public properties
    /// <summary>
    /// The center of the arc.
    /// </summary>
    public PointF Centre { get; set; }
    /// <summary>
    /// Radius of the circle.
    /// </summary>
    public float Radius { get; set; }
    /// <summary>
    /// The start angle.
    /// </summary>
    public float Start { get; set; }
    /// <summary>
    /// The sweep angle.
    /// </summary>
    public float Sweep { get; set; }
    /// <summary>
    /// Gets the length of the arc.
    /// </summary>
    public float Length { get { return (float)(Math.Abs(Sweep) / 360f * Math.PI * 2 * Radius); } }
    /// <summary>
    /// The bounding box of the circle this arc is a part of.
    /// </summary>
    public RectangleF CircleBounds { get { var d = 2 * Math.Abs(Radius); return RectangleF.FromCenter(Centre, new SizeF(d, d)); } }

    /// <summary>
    /// The bounding box of the arc.
    /// </summary>
    public RectangleF Bounds
    {
      get
      {
        // A full circle is bounded by the whole circle box, with no extreme points to test.
        if (Math.Abs(Sweep) >= 360f)
        {
          var bd = 2f * Radius;
          return RectangleF.FromCenter(Centre, new SizeF(bd, bd));
        }

        var p0 = PointAt(Start);

        float start, sweep;
        float minX = p0.X, maxX = p0.X;
        float minY = p0.Y, maxY = p0.Y;

        void Grow(PointF p)
        {
          minX = Math.Min(minX, p.X);
          maxX = Math.Max(maxX, p.X);
          minY = Math.Min(minY, p.Y);
          maxY = Math.Max(maxY, p.Y);
        }

        bool OnArc(float angle)
        {
          // This tests an angle against the arc once it is rewritten with a positive sweep
          // starting at start, using modulo wrapping; for example, start 350 with sweep 20
          // contains the angle 0.
          float d = (angle - start) % 360f;
          if (d < 0f) d += 360f;
          return d <= sweep;
        }

        Grow(PointAt(Start + Sweep));
        sweep = Math.Abs(Sweep);
        start = Start;
        // A negative sweep is turned into the same arc with a positive sweep beginning at its end
        // point, so OnArc only handles counter-clockwise spans.
        if (Sweep < 0f) start += Sweep;
        start = (start % 360f + 360f) % 360f;

        // Besides the endpoints, the box can only reach past them at the axis points 0, 90, 180
        // and 270 degrees.
        for (int a = 0; a <= 270; a += 90)
          if (OnArc(a))
            Grow(PointAt(a));

        return new RectangleF(minX, minY, maxX - minX, maxY - minY);
      }
    }
    /// <summary>
    /// Gets a value to indicate whether this arc has a zero radius or a zero sweep.
    /// </summary>
    public bool IsEmpty { get { return Radius.Equals(0f) || Sweep.Equals(0f); } }

    /// <summary>
    /// Gets a value to indicate whether this arc is unset to a valid value.
    /// </summary>
    public bool IsUnset
    {
      get
      {
        if (float.IsNaN(Start)) return true;
        if (float.IsNaN(Sweep)) return true;
        if (float.IsNaN(Radius)) return true;
        if (float.IsNaN(Centre.X) || float.IsNaN(Centre.Y)) return true;

        return false;
      }
    }

    /// <summary>
    /// Gets a value to indicate whether this is a closed circle.
    /// </summary>
    public bool IsCircular { get { return Sweep.Equals(-360f) || Sweep.Equals(+360f); } }
    #endregion

    #region public methods

    /// <summary>
    /// Ouput a string representation of this <see cref="ArcF" />.
    /// </summary>
    /// <returns>The string representation.</returns>
    public override string ToString()
    {
      return string.Format("{0} ({1:0.0##}, {2:0.##}° + {3:0.##}°)", Centre, Radius, Start, Sweep);
    }

    /// <summary>
    /// Offsets the arc by the specified amount.
    /// </summary>
    public ArcF Offset(float amount)
    {
      // Offsetting inward past the centre clamps the radius to zero, which avoids a negative
      // radius that the constructor would flip.
      var r = Math.Max(Radius + amount,0);
      return new ArcF(Centre,r,Start,Sweep);
    }

    /// <summary>
    /// Gets the point on the arc at a given angle.
    /// </summary>
    /// <param name="angle">An angle is specified as (radians * 180°/pi).</param>
    /// <returns>
    /// Returns the point on the arc.
    /// </returns>
    public PointF PointAt(float angle)
    {
      angle *= (float)(Math.PI / 180.0f);
      var x = Centre.X + (float)Radius * (float)Math.Cos((float)angle);
      var y = Centre.Y + (float)Radius * (float)Math.Sin((float)angle);

      return new PointF(x, y);
    }
    public SizeF TangentAt(float angle)
    {
      angle *= (float)(Math.PI / 180.0f);
      var x = -(float)Math.Sin(angle);
      var y = +(float)Math.Cos(angle);

      return new SizeF(x, y);
    }
    /// <summary>
    /// Computes the direction; ie. the tangent direction plus sign to indicate direction of angle.
    /// </summary>
    /// <param name="angle">The angle.</param>
    /// <returns>The direction.</returns>
    public SizeF DirectionAt(float angle)
    {
      var tangent = TangentAt(angle);
      if (Sweep < 0f) tangent *= -1;
      return tangent;
    }

    /// <summary>
    /// Gets the closest point on the arc that is to a given point.
    /// </summary>
    /// <param name="point">Point to get the closest point to.</param>
    /// <returns>Returns the point on the arc that is closet to point.</returns>
    public PointF ClosestPoint(PointF point)
    {
      // A point at the centre is equally distant from every point, so the start point is returned.
      if (Centre.Equals(point)) return PointAt(Start);
      var angle = Atan2(Centre, point);


      var result = PointAt((float)angle);
      if (IsCircular) return result;

      float a0, a1;

      Maths.MinMax(Start, Start + Sweep, out a0, out a1);

      // The angle is tested against the arc span, shifted by plus or minus 360, because Atan2
      // gives 0 to 360 while Start plus Sweep may fall outside that range.
      if ((angle + 0 >= a0 && angle - 0 <= a1) || (angle + 360 >= a0 && angle + 360 <= a1) || (angle - 360 >= a0 && angle - 360 <= a1))
      {
        return result;
      }

      // Outside the span, the nearer endpoint is the closest point.
      var p0 = PointAt(Start);
      var p1 = PointAt(Start + Sweep);


      var d0 = p0.Distance(point);
      var d1 = p1.Distance(point);

      if (d0 < d1) result = p0;
      else result = p1;

      return result;
    }

    /// <summary>
    /// Gets the closest distance that is to a given point on the arc.
    /// </summary>
    /// <param name="point">The point to get distance to.</param>
    public float Distance(PointF point)
    {
      return point.Distance(ClosestPoint(point));
    }

    /// <summary>
    /// Reverses the direction of the arc.
    /// </summary>
    public ArcF Reverse()
    {
      return new ArcF(Centre, Radius, Start + Sweep, -Sweep);
    }

    /// <summary>
    /// Divides the arc into equal segments matching the deviation requirements.
    /// </summary>
    /// <param name="deviation">Deviation of curve from polyline segments.</param>
    public PointF[] Divide(double deviation)
    {
      // A zero radius falls back to the two endpoints, which avoids dividing by zero in the Acos
      // term.
      if (Radius.Equals(0f)) return new PointF[] { PointAt(Start), PointAt(Start + Sweep) };
      if (Sweep >= 360f || Sweep <= -360f)
        return new CircleF(Centre, Radius).Divide(deviation);

      deviation = Math.Max(deviation, 1e-12);
      // The deviation is capped at half the radius so that each segment covers at most 60 degrees,
      // since acos(0.5) is 60.
      deviation = Math.Min(deviation, 0.5 * Radius);

      // This is the half-angle of a chord whose sagitta equals the deviation, used as the step per
      // segment; for example, with radius 10 and deviation 0.5, it is acos(0.95), about 18.2
      // degrees.
      double alpha = Math.Acos((Radius - deviation) / Radius);
      int count = (int)Math.Floor(RhinoMath.ToRadians(Math.Abs(Sweep)) / alpha);
      count = Math.Max(count, 1);

      var rc = new PointF[count + 1];
      for (int i = 0; i <= count; i++)
      {
        var angle = Start;
        // The last point is set exactly at the end angle so that rounding in the fraction cannot
        // leave a gap.
        if (i == count) angle += Sweep;
        else angle += ((float)i / (float)count) * Sweep;

        rc[i] = PointAt(angle);
      }

      return rc;
    }
    #endregion

    #region overrides

    /// <summary>
    /// Determines the order to these arcs.
    /// </summary>
    /// <param name="other">Another arc to cempare to.</param>
    /// <returns>Zero if the circles are equal; -1 if this circle is smaller; or 1 if this circle is greater.</returns>
    public int CompareTo(ArcF other)
    {
      int rc;
      // Arcs are ordered field by field as centre X, centre Y, radius, start and sweep; Equals is
      // exact float equality through this comparison.
      rc = Centre.X.CompareTo(other.Centre.X); if (rc != 0) return rc;
      rc = Centre.Y.CompareTo(other.Centre.Y); if (rc != 0) return rc;

      rc = Radius.CompareTo(other.Radius); if (rc != 0) return rc;

      rc = Start.CompareTo(other.Start); if (rc != 0) return rc;
      rc = Sweep.CompareTo(other.Sweep); if (rc != 0) return rc;

      return 0;
    }

    /// <summary>
    /// Returns whether this arc equals the <paramref name="other"/> arc.
    /// </summary>
    /// <param name="other">Arc to compare to.</param>
    /// <returns>Returns a boolean indicating whether the arcs are the same.</returns>
    public bool Equals(ArcF other)
    {
      return CompareTo(other) == 0;
    }

    /// <summary>
    /// Converts this <see cref="ArcF"/> to an <see cref="Arc"/>.
    /// </summary>
    /// <returns>The Rhino arc.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public Arc ToRhinoArc()
    {
        var start = PointAt(Start);
        var mid = PointAt(Start + 0.5f * Sweep);
        var end = PointAt(Start + Sweep);

        return new Arc(start.To3d(), mid.To3d(), end.To3d());
    }

    #endregion
  }
}
