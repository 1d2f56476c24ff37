#pragma warning disable

using System;
using System.ComponentModel;
using Rhino;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Extensions;

namespace Eto.Drawing
{
  /// <summary>
  /// Single precision Circular Arc.
  /// </summary>
  public struct ArcF : IComparable<ArcF>, IEquatable<ArcF>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    public ArcF(CircleF circle, float startAngle, float sweepAngle)
      : this(circle.Centre, circle.Radius, startAngle, sweepAngle)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    public ArcF(float centreX, float centreY, float radius, float startAngle, float sweepAngle)
      : this(new PointF(centreX, centreY), radius, startAngle, sweepAngle)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcF"/> struct.
    /// </summary>
    public ArcF(PointF centre, float radius, float startAngle, float sweepAngle)
    {
      // Radius is stored as its absolute value, so a negative radius gives the same circle rather
      // than a mirrored arc.
      this.Centre = centre;
      this.Radius = Math.Abs(radius);
      // Start is wrapped into 0..360 degrees, but Sweep is only clamped to -360..360 and keeps its
      // sign, which encodes direction: positive runs counter-clockwise in maths axes.
      this.Start = Grasshopper2.Maths.Wrap(startAngle, 0.0f, 360.0f);
      // Sweeps beyond one full turn are clamped rather than wrapped, so 450 becomes 360 (a full
      // circle) instead of 90.
      if (sweepAngle < -360.0f)
      {
        this.Sweep = -360.0f;
      }
      else if (sweepAngle > 360.0f)
      {
        this.Sweep = 360.0f;
      }
      else
      {
        this.Sweep = sweepAngle;
      }
    }

    /// <summary>
    /// Gets an ArcF that is considered empty.
    /// </summary>
    public static ArcF Empty
    {
      get { return new ArcF(PointF.Empty, 0.0f, 0.0f, 0.0f); }
    }

    /// <summary>
    /// Gets an ArcF that is considered unset. In an unset state, all 5 values are set to NaN.
    /// </summary>
    public static ArcF Unset
    {
      get { return new ArcF(float.NaN, float.NaN, float.NaN, float.NaN, float.NaN); }
    }

    /// <summary>
    /// The third point is a point the tangent passes through, not a direction vector; it is turned
    /// into the vector from start to that point.
    /// </summary>
    public static ArcF CreateTangent(PointF start, PointF end, PointF direction)
    {
      var v = new SizeF(direction.X - start.X, direction.Y - start.Y);
      return CreateTangent(start, end, v);
    }

    public static ArcF CreateTangent(PointF start, PointF end, SizeF tangent)
    {
      // A zero tangent or zero chord has no defined circle, so Unset is returned instead of a
      // degenerate arc.
      if (Math.Abs(tangent.Width) < 1e-32 && Math.Abs(tangent.Height) < 1e-32)
      {
        return Unset;
      }

      var chord = new SizeF(end.X - start.X, end.Y - start.Y);
      if (Math.Abs(chord.Width) < 1e-32 && Math.Abs(chord.Height) < 1e-32)
      {
        return Unset;
      }

      var midpoint = (0.5f * start) + (0.5f * end);
      // The centre lies on the normal to the tangent through start and on the perpendicular
      // bisector of the chord; parallel lines (tangent along the chord) give no centre.
      if (!Intersect(start, start + tangent.Perpendicular(), midpoint, midpoint + chord.Perpendicular(), out var centre))
      {
        return Unset;
      }

      // Averaging both distances evens out float error, since centre is only approximately
      // equidistant from start and end.
      var rad = (0.5f * centre.Distance(start)) + (0.5f * centre.Distance(end));
      // Probe point a half chord length along the tangent from start, used only to tell which way
      // round the circle the arc leaves start.
      var pt2 = start + tangent.Unitize() * (0.5f * chord.Length());

      var a0 = Atan2(centre, start);
      var a1 = Atan2(centre, pt2);
      var a2 = Atan2(centre, end);

      var startAngle = a0;
      var sweepAngle = a2 - a0;
      // If the probe angle is not between a0 and a2 the arc takes the other way round. For a0 = 10
      // and a2 = 100 the sweep becomes -(360 - 90) = -270.
      if (!IsOnAngleRange(a0, a2, a1))
      {
        sweepAngle = -(360.0 - sweepAngle);
        if (sweepAngle < -360)
        {
          sweepAngle += 720;
        }

        if (sweepAngle > 360)
        {
          sweepAngle -= 720;
        }
      }

      return new ArcF(new CircleF(centre, rad), (float)startAngle, (float)sweepAngle);
    }

    /// <summary>
    /// The centre is where the perpendicular bisectors of the two chords meet; collinear points
    /// make them parallel and return Unset.
    /// </summary>
    public static ArcF CreateThreePoint(PointF start, PointF interior, PointF end)
    {
      var a = new SizeF(interior.X - start.X, interior.Y - start.Y);
      var b = new SizeF(end.X - interior.X, end.Y - interior.Y);

      var aEmpty = Math.Abs(a.Width) < 1.0e-16 && Math.Abs(a.Height) < 1.0e-16;
      var bEmpty = Math.Abs(b.Width) < 1.0e-16 && Math.Abs(b.Height) < 1.0e-16;
      if (aEmpty || bEmpty)
      {
        return Unset;
      }

      var m = new PointF(0.5f * start.X + 0.5f * interior.X, 0.5f * start.Y + 0.5f * interior.Y);
      var n = new PointF(0.5f * interior.X + 0.5f * end.X, 0.5f * interior.Y + 0.5f * end.Y);

      if (!Intersect(m, m + a.Perpendicular(), n, n + b.Perpendicular(), out var centre))
      {
        return Unset;
      }

      // Radius is the mean of the three centre distances to spread float error over all input
      // points.
      var rad = (0.33333333f * centre.Distance(start)) + (0.33333333f * centre.Distance(interior)) + (0.33333333f * centre.Distance(end));
      var a0 = Atan2(centre, start);
      var a1 = Atan2(centre, interior);
      var a2 = Atan2(centre, end);

      var startAngle = a0;
      var sweepAngle = a2 - a0;
      // Same direction test as CreateTangent, with the interior point as the probe.
      if (!IsOnAngleRange(a0, a2, a1))
      {
        sweepAngle = -(360.0 - sweepAngle);
        if (sweepAngle < -360)
        {
          sweepAngle += 720;
        }

        if (sweepAngle > 360)
        {
          sweepAngle -= 720;
        }
      }

      return new ArcF(new CircleF(centre, rad), (float)startAngle, (float)sweepAngle);
    }

    /// <summary>
    /// Returns the direction from centre to point in degrees within [0, 360), the same range as
    /// Start.
    /// </summary>
    private static double Atan2(PointF centre, PointF point)
    {
      var x = point.X - centre.X;
      var y = point.Y - centre.Y;
      var angle = RhinoMath.ToDegrees(Math.Atan2(y, x));
      if (angle < 0)
      {
        angle += 360.0;
      }

      return angle;
    }

    /// <summary>
    /// Order-independent test: true when angle lies between a0 and a1 whichever is larger; it does
    /// not consider wrapping through 0.
    /// </summary>
    private static bool IsOnAngleRange(double a0, double a1, double angle)
    {
      if (a1 > a0)
      {
        return angle >= a0 && angle <= a1;
      }

      return angle >= a1 && angle <= a0;
    }

    private static bool IsOnAngleDomain(double start, double sweep, double alpha)
    {
      if (sweep <= -360 || sweep >= 360)
      {
        return true;
      }

      sweep -= start;
      alpha -= start;

      if (sweep < 0)
      {
        sweep *= -1;
        alpha *= -1;
      }

      sweep = Grasshopper2.Maths.Wrap(sweep, 0, 360);
      alpha = Grasshopper2.Maths.Wrap(alpha, 0, 360);

      return alpha >= 0.0 && alpha <= sweep;
    }

    /// <summary>
    /// Intersects two infinite lines, each given by two points, written as A*x + B*y = C and solved
    /// by Cramer's rule. Near-zero determinant means parallel or coincident lines and returns
    /// false.
    /// </summary>
    private static bool Intersect(PointF a0, PointF a1, PointF b0, PointF b1, out PointF x)
    {
      var A1 = a1.Y - a0.Y;
      var B1 = a0.X - a1.X;
      var C1 = (A1 * a0.X) + (B1 * a0.Y);

      var A2 = b1.Y - b0.Y;
      var B2 = b0.X - b1.X;
      var C2 = (A2 * b0.X) + (B2 * b0.Y);

      var det = (A1 * B2) - (A2 * B1);
      if (Math.Abs(det) < 1.0e-16)
      {
        x = PointF.Empty;
        return false;
      }

      var px = ((B2 * C1) - (B1 * C2)) / det;
      var py = ((A1 * C2) - (A2 * C1)) / det;

      x = new PointF(px, py);
      return true;
    }

    /// <summary>
    /// ACHTUNG
    ///
    /// This conversion returns the bounds of the supporting circle.
    /// </summary>
    public static implicit operator RectangleF(ArcF arc)
    {
      return arc.CircleBounds;
    }

    /// <summary>
    /// Convert an ArcF to a Rhino.Geometry.Arc
    /// </summary>
    public static implicit operator Arc(ArcF arc)
    {
      if (arc.IsCircular)
      {
        var circle = new Circle(arc.Centre.To3d(), arc.Radius);
        double a0 = RhinoMath.ToRadians(arc.Start);
        if (arc.Sweep < 0)
        {
          var plane = circle.Plane;
          plane.Flip();
          circle.Plane = plane;
          a0 = 0.5 * Math.PI - a0;
        }

        return new Arc(circle, new Interval(a0, a0 + 2.0 * Math.PI));
      }

      var p0 = arc.PointAt(arc.Start);
      var p1 = arc.PointAt(arc.Start + 0.5f * arc.Sweep);
      var p2 = arc.PointAt(arc.Start + 1.0f * arc.Sweep);

      return new Arc(((PointF)p0).To3d(), ((PointF)p1).To3d(), ((PointF)p2).To3d());
    }

    /// <summary>
    /// Converts a Rhino.Geometry.Arc to an ArcF.
    /// </summary>
    public static implicit operator ArcF(Arc arc)
    {
      if (!arc.IsValid)
      {
        return ArcF.Unset;
      }

      var plane = arc.Plane;
      // Angle of the plane's X axis in the XY plane, added to the 3D arc's own angles to express
      // them in world angles.
      var angle = Math.Atan2(plane.XAxis.Y, plane.XAxis.X);

      double startAngle;
      double sweepAngle;
      // A plane facing down (negative Z) reverses the winding as seen from above, so start and
      // sweep are mirrored.
      if (plane.ZAxis.Z >= 0)
      {
        startAngle = angle + arc.StartAngle;
        sweepAngle = arc.EndAngle - arc.StartAngle;
      }
      else
      {
        startAngle = angle - arc.StartAngle;
        sweepAngle = -(arc.EndAngle - arc.StartAngle);
      }

      return new ArcF(arc.Center.ToPointF(), (float)arc.Radius, (float)RhinoMath.ToDegrees(startAngle), (float)RhinoMath.ToDegrees(sweepAngle));
    }

    /// <summary>
    /// Gets or sets the boundary circle's centre.
    /// </summary>
    /// <value>
    /// A Point representing the centre of the boundary circle.
    /// </value>
    public PointF Centre { get; set; }

    /// <summary>
    /// Gets or sets the boundary circle's radius.
    /// </summary>
    public float Radius { get; set; }

    /// <summary>
    /// Gets or sets the start angle of the arc in degrees.
    /// </summary>
    public float Start { get; set; }

    /// <summary>
    /// Gets or sets the sweep angle of the arc in degrees.
    /// </summary>
    public float Sweep { get; set; }

    /// <summary>
    /// Gets the arc length.
    /// </summary>
    public float Length
    {
      get { return (float)(Math.Abs(this.Sweep) / 360.0f * Math.PI * 2.0 * this.Radius); }
    }

    /// <summary>
    /// Gets the RectangleF that can contain the entire boundary circle.
    /// </summary>
    public RectangleF CircleBounds
    {
      get
      {
        // Full diameter, both width and height, centred on Centre.
        var radius = 2.0f * Math.Abs(this.Radius);
        return RectangleF.FromCenter(this.Centre, new SizeF(radius, radius));
      }
    }

    /// <summary>
    /// Gets the RectangleF that can contain the entire arc.
    /// </summary>
    public RectangleF Bounds
    {
      get
      {
        // Any sweep of a full turn or more covers every extreme, so the circle bounds are exact.
        if (Math.Abs(this.Sweep) >= 360.0f)
        {
          // Full circle – CircleBounds is already tight
          float diameter = this.Radius * 2;
          return RectangleF.FromCenter(this.Centre, new SizeF(diameter, diameter));
        }

        // ------------------------------------------------------------
        // 1. Start with the arc’s end‑points
        // ------------------------------------------------------------
        PointF startPt = this.PointAt(this.Start);
        float minX = startPt.X, maxX = startPt.X;
        float minY = startPt.Y, maxY = startPt.Y;

        void Grow(PointF p)
        {
          if (p.X < minX) minX = p.X;
          if (p.X > maxX) maxX = p.X;
          if (p.Y < minY) minY = p.Y;
          if (p.Y > maxY) maxY = p.Y;
        }

        // Include the arc’s end‑point
        Grow(this.PointAt(this.Start + this.Sweep));

        // Pre‑compute the normalised sweep range: 0 … |Sweep|
        float sweepAbs = Math.Abs(this.Sweep);
        float arcStart = this.Start;
        // For negative sweeps the arc is rebuilt as running counter-clockwise from Start + Sweep,
        // so OnArc only needs to test 0..|Sweep|.
        if (this.Sweep < 0) arcStart += this.Sweep;   // already negative
        arcStart = ((arcStart % 360f) + 360f) % 360f;      // wrap to [0,360)

        bool OnArc(float angle)
        {
          float delta = (angle - arcStart) % 360f;
          if (delta < 0) delta += 360f;
          return delta <= sweepAbs + 0f;   // inclusive
        }

        // ------------------------------------------------------------
        // 2. Axis‑aligned extrema that fall inside the arc
        // ------------------------------------------------------------
        for (int deg = 0; deg <= 270; deg += 90)
        {
          if (!OnArc(deg)) continue;
          Grow(this.PointAt(deg));
        }

        return new RectangleF(minX, minY, maxX - minX, maxY - minY);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is empty. Circle's radius or sweep is zero.
    /// </summary>
    public bool IsEmpty
    {
      // Exact float equality, so tiny non-zero radii or sweeps do not count as empty.
      get { return this.Radius.Equals(0.0f) || this.Sweep.Equals(0.0f); }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is unset. In an unset state, all 5 values are set to NaN.
    /// </summary>
    public bool IsUnset
    {
      get
      {
        if (float.IsNaN(this.Start))
        {
          return true;
        }

        if (float.IsNaN(this.Sweep))
        {
          return true;
        }

        if (float.IsNaN(this.Radius))
        {
          return true;
        }

        if (float.IsNaN(this.Centre.X) || float.IsNaN(this.Centre.Y))
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is a circular arc.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is circular; otherwise, <c>false</c>.
    /// </value>
    public bool IsCircular
    {
      // Only an exact ±360 sweep counts; the constructor clamps larger sweeps to exactly these
      // values.
      get { return this.Sweep.Equals(-360.0f) || this.Sweep.Equals(360.0f); }
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} ({1:0.0##}, {2:0.##}° + {3:0.##}°)", this.Centre, this.Radius, this.Start, this.Sweep);
    }

    /// <summary>
    /// Offsets the arc's radius, keeping the start and sweep angle the same.
    /// Rather than shrinking to nothing, the radius is clipped at 0.
    /// </summary>
    /// <param name="amount">Amount to offset the arc radius by.</param>
    public ArcF Offset(float amount)
    {
      // Negative results clip to 0, so a large inward offset gives a zero-radius arc at Centre.
      var r = Math.Max(this.Radius + amount, 0.0f);
      return new ArcF(this.Centre, r, this.Start, this.Sweep);
    }

    /// <summary>
    /// Gets the point along the arc at the angle supplied, in degrees.
    /// This method does not check whether the supplied angle is actually on the arc.
    /// </summary>
    /// <param name="angle">Angle to get the point along the arc, in degrees.</param>
    public PointF PointAt(float angle)
    {
      angle *= (0.01745329251f);
      float x = this.Centre.X + (this.Radius * (float)Math.Cos(angle));
      float y = this.Centre.Y + (this.Radius * (float)Math.Sin(angle));

      return new PointF(x, y);
    }

    /// <summary>
    /// Gets the tangent at the angle supplied, in degrees.
    /// </summary>
    public SizeF TangentAt(float angle)
    {
      angle *= (0.01745329251f);
      // Unit tangent in the counter-clockwise direction regardless of the arc's sweep sign; see
      // DirectionAt.
      float dX = -(float)Math.Sin(angle);
      float dY = (float)Math.Cos(angle);
      return new SizeF(dX, dY);
    }

    /// <summary>
    /// Gets the tangent in the direction of this arc at the angle supplied, in degrees.
    /// </summary>
    public SizeF DirectionAt(float angle)
    {
      var tangent = this.TangentAt(angle);

      if (this.Sweep < 0)
      {
        tangent *= -1;
      }

      return tangent;
    }

    /// <summary>
    /// Calculates the closest point on the arc to the given point.
    /// </summary>
    /// <param name="point">Point to test against the arc</param>
    /// <returns>The point on the arc that is closest to the given point.</returns>
    public PointF ClosestPoint(PointF point)
    {
      // Every point on the circle is equally close to the centre, so the start point is returned
      // by convention.
      if (this.Centre.Equals(point))
      {
        return this.PointAt(this.Start);
      }

      // the point is within [0,360) but we want it within [Start,Start+Sweep]

      double rotation = ArcF.Atan2(this.Centre, point);
      var result = this.PointAt((float)rotation);

      if (this.IsCircular)
      {
        // circular arc - so the angle will always work
        return result;
      }

      Maths.MinMax(this.Start, this.Start + this.Sweep, out var min, out var max);

      // The point's angle is in [0, 360) while Start + Sweep can reach 720 or drop below 0, so
      // shifts of ±360 are tried too.
      bool onArc = (rotation + 0 >= min && rotation - 0 <= max) || (rotation + 360 >= min && rotation + 360 <= max) || (rotation - 360 >= min && rotation - 360 <= max);
      if (!onArc)
      {
        // the angle would need to rotate past the end of the arc, so we start or finish a point
        var start = this.PointAt(this.Start);
        var end = this.PointAt(this.Start + this.Sweep);

        var ds = start.Distance(point);
        var de = end.Distance(point);
        // Outside the arc's angle range the nearest point is whichever end point is closer; a tie
        // picks the end.
        if (ds < de)
        {
          result = start;
        }
        else
        {
          result = end;
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the shortest distance from the arc to the point supplied.
    /// </summary>
    /// <param name="point">Point to test against the arc.</param>
    /// <returns>The absolute distance from the arc to the given point.</returns>
    public float Distance(PointF point)
    {
      return point.Distance(this.ClosestPoint(point));
    }

    /// <summary>
    /// Returns a new arc with the start and end angles swapped.
    /// </summary>
    public ArcF Reverse()
    {
      return new ArcF(this.Centre, this.Radius, this.Start + this.Sweep, -this.Sweep);
    }

    /// <summary>
    /// Discretises this arc with a max deviation.
    /// </summary>
    public PointF[] Divide(double deviation)
    {
      if (this.Radius.Equals(0.0f))
      {
        // A zero-radius arc collapses to one point, returned twice so callers always get at least
        // two points.
        return new PointF[] { this.PointAt(this.Start), this.PointAt(this.Start + this.Sweep) };
      }

      if (this.Sweep >= 360.0f || this.Sweep <= -360.0f)
      {
        var circle = new CircleF(this.Centre, this.Radius);
        return circle.Divide(deviation);
      }

      deviation = Math.Max(deviation, 1e-12);
      // Deviation is kept above zero so Acos stays below its limit and the segment count stays
      // finite, and below half the radius so each segment spans at most 120 degrees.
      deviation = Math.Min(deviation, 0.5 * this.Radius);

      // Angle of one chord whose sagitta equals deviation; for radius 10 and deviation 0.5,
      // acos(0.95) is about 0.318 rad, so a 90 degree sweep gives floor(1.571 / 0.318) = 4
      // segments.
      var unit = Math.Acos((this.Radius - deviation) / this.Radius);
      // Floor can give 0 segments for short sweeps, so at least one segment is kept and both the
      // start and end points are output.
      var segments = Math.Max(1, (int)Math.Floor(RhinoMath.ToRadians((double)Math.Abs(this.Sweep)) / unit));
      var points = new PointF[segments + 1];

      for (int i = 0; i <= segments; i++)
      {
        var a = this.Start;
        // The last point is placed exactly at the sweep end to avoid float drift from the
        // fraction.
        if (i == segments)
        {
          a += this.Sweep;
        }
        else
        {
          a += ((float)i / (float)segments) * this.Sweep;
        }

        points[i] = this.PointAt(a);
      }

      return points;
    }

    /// <inheritdoc/>
    public int CompareTo(ArcF other)
    {
      // Ordered by centre X, centre Y, radius, start, then sweep; Equals uses this so NaN fields
      // compare as equal to each other.
      int rc;

      rc = this.Centre.X.CompareTo(other.Centre.X);
      if (rc != 0) return rc;

      rc = this.Centre.Y.CompareTo(other.Centre.Y);
      if (rc != 0) return rc;

      rc = this.Radius.CompareTo(other.Radius);
      if (rc != 0) return rc;

      rc = this.Start.CompareTo(other.Start);
      if (rc != 0) return rc;

      rc = this.Sweep.CompareTo(other.Sweep);
      if (rc != 0) return rc;

      return 0;
    }

    /// <inheritdoc/>
    public bool Equals(ArcF other)
    {
      return this.CompareTo(other) == 0;
    }

    /// <summary>
    /// Get a Rhino.Geometry.Arc from this instance.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public Arc ToRhinoArc()
    {
      return new Arc(
        this.PointAt(this.Start).To3d(),
        this.PointAt(this.Start + 0.5f * this.Sweep).To3d(),
        this.PointAt(this.Start + this.Sweep).To3d());
    }
  }
}
