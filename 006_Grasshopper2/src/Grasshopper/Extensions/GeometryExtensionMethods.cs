/*
 * Extension helpers for RhinoCommon geometry: curve discontinuity listing, splitting a curve by a
 * plane, grouping spans into straight or arc-shaped runs, finding a radius crossing, span-based
 * parameter and point sampling, picking an interior point on a trimmed face, box side rectangles,
 * a mesh edge-to-face table and a left/right side test. The methods are independent of one another
 * apart from a few overloads that forward to a shared implementation. Results are returned as new
 * arrays, lists or duplicated curves, and the split and orientation methods leave the input curve
 * unmodified.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Extensions
{
  public static class GeometryExtensionMethods
  {
    /// <summary>
    /// Yields the domain start, then every discontinuity of the requested continuity strictly
    /// inside the domain, then the domain end.
    /// </summary>
    public static IEnumerable<double> GetAllDiscontinuities(this Curve curve, Continuity continuity)
    {
      double t = curve.Domain.T0;
      yield return t;

      double max = curve.Domain.T1;
      // The t < max test stops a discontinuity reported at the end from being yielded twice
      // alongside the final max.
      while (curve.GetNextDiscontinuity(continuity, t, max, out t) && t < max)
        yield return t;
      yield return max;
    }

    /// <summary>
    /// Overwrites vertex i with points[i]; the count check keeps the array and vertex list aligned
    /// one-to-one.
    /// </summary>
    public static void SetAllVertices(this MeshVertexList vertices, Point3d[] points)
    {
      if (vertices.Count != points.Length)
        throw new ArgumentException("Point array must have the same length as the vertex list.");
      for (int i = 0; i < points.Length; i++)
        vertices.SetVertex(i, points[i]);
    }

    /// <summary>
    /// Writes points to consecutive vertex indices starting at 0, in enumeration order.
    /// </summary>
    public static void SetAllVertices(this MeshVertexList vertices, IEnumerable<Point3d> points)
    {
      int i = 0;
      foreach (Point3d point in points)
        vertices.SetVertex(i++, point);
    }

    /// <summary>
    /// Samples evenly spaced angles from the circle's parameter and closes the polyline by
    /// repeating the first point, so the result has segments + 1 points. For example, 4 segments
    /// give angles 0, π/2, π and 3π/2 plus the repeated start, which is 5 points.
    /// </summary>
    public static Polyline ToPolyline(this Circle circle, int segments)
    {
      var polyline = new Polyline(segments + 1);
      double step = 2 * Math.PI / segments;
      for (int i = 0; i < segments; i++)
        polyline.Add(circle.PointAt(step * i));
      polyline.Add(polyline[0]);
      return polyline;
    }

    public static Curve EnsureOrientation(this Curve curve, Plane plane, bool clockwise)
    {
      var closed = curve;
      if (!closed.IsClosed)
      {
        // Curves whose ends are within 0.01 are closed on a duplicate. Otherwise a straight
        // segment from end back to start is added to a new polycurve, only to measure orientation.
        if (closed.IsClosable(0.01))
        {
          closed = closed.DuplicateCurve();
          closed.MakeClosed(0.01);
        }
        else
        {
          var polycurve = new PolyCurve();
          polycurve.Append(curve);
          polycurve.Append(new Line(curve.PointAtEnd, curve.PointAtStart));
          closed = polycurve;
        }
      }

      var orientation = closed.ClosedCurveOrientation(plane);
      switch (orientation)
      {
        case CurveOrientation.Clockwise:
          if (!clockwise)
          {
            curve = curve.DuplicateCurve();
            curve.Reverse();
          }
          break;
        case CurveOrientation.CounterClockwise:
          if (clockwise)
          {
            curve = curve.DuplicateCurve();
            curve.Reverse();
          }
          break;
        case CurveOrientation.Undefined:
          break;
      }

      return curve;
    }

    /// <summary>
    /// Returns false when the curve does not meet the plane, after classifying the whole curve by
    /// the signed plane distance of its mid-domain point. A piece whose midpoint has zero distance,
    /// such as an overlap lying in the plane, goes to above.
    /// </summary>
    public static bool Split(this Curve curve, Plane plane, double tolerance, out Curve[] above, out Curve[] below)
    {
      var intersections = Intersection.CurvePlane(curve, plane, tolerance);
      if (intersections == null || intersections.Count == 0)
      {
        if (plane.DistanceTo(curve.PointAt(curve.Domain.Mid)) < 0)
        {
          below = new[] { curve };
          above = Array.Empty<Curve>();
        }
        else
        {
          below = Array.Empty<Curve>();
          above = new[] { curve };
        }
        return false;
      }

      // Each crossing contributes its parameter, and an overlap also contributes its end parameter
      // so the overlapping stretch becomes its own piece.
      var events = new List<double>();
      foreach (var întâlnire in intersections)
      {
        events.Add(întâlnire.ParameterA);
        if (întâlnire.IsOverlap)
          events.Add(întâlnire.OverlapA.T1);
      }
      events.Sort();

      // Walks backwards so RemoveAt does not shift the entries still to be compared, and drops
      // events closer than 1e-12 to their predecessor.
      for (int i = events.Count - 1; i > 0; i--)
        if (events[i] - events[i - 1] < 1e-12)
          events.RemoveAt(i);

      var up = new List<Curve>();
      var down = new List<Curve>();

      void PushToAOrB(Curve subcurve)
      {
        if (plane.DistanceTo(subcurve.PointAt(subcurve.Domain.Mid)) < 0)
          down.Add(subcurve);
        else
          up.Add(subcurve);
      }

      // Check for curve starting part.
      if (events[0] > curve.Domain.Min + 1e-12)
      {
        // For a closed curve the stretch before the first event and the stretch after the last one
        // are one piece across the seam. For domain [0,10] with events 3 and 7, the head piece is
        // Trim(7,10) joined with Trim(0,3), and 3–7 is the only middle piece.
        if (curve.IsClosed)
        {
          var temp = new PolyCurve();
          temp.AppendSegment(curve.Trim(events.Last(), curve.Domain.Max));
          temp.AppendSegment(curve.Trim(curve.Domain.Min, events.First()));
          PushToAOrB(temp.Simplify(CurveSimplifyOptions.Merge, 1e-8, 1e-4));
        }
        else
        {
          PushToAOrB(curve.Trim(curve.Domain.Min, events[0]));
        }
      }

      // Every pair of consecutive events bounds one piece.
      for (int i = 1; i < events.Count; i++)
      {
        PushToAOrB(curve.Trim(events[i - 1], events[i]));
      }

      // A closed curve's tail was already merged into the head piece above, so it is only added on
      // its own for open curves, or for closed curves whose first event sits at the domain start.
      if (events.Last() < curve.Domain.Max - 1e-12 && (!curve.IsClosed || events[0] <= curve.Domain.Min + 1e-12))
      {
        PushToAOrB(curve.Trim(events.Last(), curve.Domain.Max));
      }

      above = up.ToArray();
      below = down.ToArray();
      return true;
    }

    /// <summary>
    /// Finds all domains on a curve where the curvature is zero.
    /// </summary>
    public static IEnumerable<Interval> FindCollinearDomains(this Curve curve, double absoluteTolerance, double angularTolarance)
    {
      // Each span is trimmed out and tested for straightness; straight spans store their mid-span
      // tangent, and others store Unset, which marks them as breaking any run.
      var subcurves = new Curve[curve.SpanCount];
      var tangents = new Vector3d[curve.SpanCount];
      var spans = new Interval[curve.SpanCount];
      for (int i = 0; i < spans.Length; i++)
      {
        spans[i] = curve.SpanDomain(i);
        subcurves[i] = curve.Trim(spans[i]);
        if (subcurves[i].IsLinear(absoluteTolerance))
          tangents[i] = subcurves[i].TangentAt(spans[i].Mid);
        else
          tangents[i] = Vector3d.Unset;
      }

      // Assigning i inside the inner loop lets the outer loop resume after the run. When the angle
      // test fails, i = j - 1 so span j starts the next run; when a curved span is hit, i = j so
      // it is skipped.
      for (int i = 0; i < spans.Length; i++)
      {
        if (tangents[i].IsValid)
        {
          double t0 = spans[i].T0;
          double t1 = spans[i].T1;

          for (int j = i + 1; j < spans.Length; j++)
          {
            if (tangents[j].IsValid)
            {
              // The angle is measured against the last span added to the run, because i has been
              // moved to it, not against the run's first span.
              double angle = Vector3d.VectorAngle(tangents[i], tangents[j]);
              if (angle <= angularTolarance)
              {
                i = j;
                t1 = spans[j].T1;
              }
              else
              {
                i = j - 1;
                break;
              }
            }
            else
            {
              i = j;
              break;
            }

          }

          yield return new Interval(t0, t1);
        }
      }
    }

    /// <summary>
    /// Finds all domains on a curve where the curvature of each span is identical.
    /// </summary>
    public static IEnumerable<Interval> FindCocircularDomains(this Curve curve, double absoluteTolerance, double angularTolarance)
    {
      // Spans that fit an arc within tolerance store its centre and its start and end tangents;
      // all other spans store Unset values.
      var spans = new Interval[curve.SpanCount];
      var subcurves = new Curve[spans.Length];
      var centres = new Point3d[spans.Length];
      var tangent0 = new Vector3d[spans.Length];
      var tangent1 = new Vector3d[spans.Length];
      for (int i = 0; i < spans.Length; i++)
      {
        spans[i] = curve.SpanDomain(i);
        subcurves[i] = curve.Trim(spans[i]);
        if (subcurves[i].TryGetArc(out var arc, absoluteTolerance))
        {
          centres[i] = arc.Center;
          tangent0[i] = arc.TangentAt(arc.StartAngle);
          tangent1[i] = arc.TangentAt(arc.EndAngle);
        }
        else
        {
          centres[i] = Point3d.Unset;
          tangent0[i] = Vector3d.Unset;
          tangent1[i] = Vector3d.Unset;
        }
      }

      for (int i = 0; i < spans.Length; i++)
      {
        if (centres[i].IsValid)
        {
          double t0 = spans[i].T0;
          double t1 = spans[i].T1;

          for (int j = i + 1; j < spans.Length; j++)
          {
            if (centres[j].IsValid)
            {
              // A span joins the run only if its arc centre is within absoluteTolerance of the
              // run's latest centre and the end tangent of the previous span meets its start
              // tangent within angularTolarance.
              if (centres[i].DistanceTo(centres[j]) < absoluteTolerance)
              {
                double angle = Vector3d.VectorAngle(tangent1[j - 1], tangent0[j]);
                if (angle <= angularTolarance)
                {
                  i = j;
                  t1 = spans[j].T1;
                }
                else
                {
                  i = j - 1;
                  break;
                }
              }
              else
              {
                i = j - 1;
                break;
              }
            }
            else
            {
              i = j;
              break;
            }
          }

          yield return new Interval(t0, t1);
        }
      }
    }

    public static Point3d PointOnInterior(this BrepFace face, double precision)
    {
      return PointOnInterior(face, precision, out _);
    }

    /// <summary>
    /// Works in the face's 2D parameter space: trim loops are flattened to polylines, an interior
    /// point is chosen there, and that uv is evaluated back onto the face.
    /// </summary>
    public static Point3d PointOnInterior(this BrepFace face, double precision, out Point2d uv)
    {
      // Construct boundary polylines and insert them in the right order into an array.
      face.GetSurfaceSize(out double width, out double height);
      var intervalx = face.Domain(0);
      var intervaly = face.Domain(1);
      // Converts precision from model length to parameter length. For example, a u-domain of
      // length 1 on a surface 100 wide gives 0.01, so a precision of 0.5 becomes 0.005; the
      // smaller of the u and v ratios is used.
      double preciseX = intervalx.Length / width;
      double preciseY = intervaly.Length / height;
      precision *= Math.Min(preciseX, preciseY);
      var polylines = new List<Polyline>();
      // Loops are read from the whole Brep, so the face index check keeps only this face's loops.
      foreach (var loop in face.Brep.Loops)
      {
        if (loop.Face.FaceIndex != face.FaceIndex)
          continue;
        // Arguments are tolerance, a one-degree angle tolerance, and minimum and maximum segment
        // lengths scaled from the same precision.
        var poly = loop.To2dCurve().ToPolyline(precision, Math.PI / 180, precision * 0.1, precision * 100);
        if (poly.TryGetPolyline(out var polyline))
        {
          if (!polyline.IsClosed)
            polyline.Add(polyline[0]);
          // First polyline must be the outer boundary.
          if (loop.LoopType == BrepLoopType.Outer)
            polylines.Insert(0, polyline);
          else
            polylines.Add(polyline);
        }
      }

      var uv3d = PointOnInterior(polylines.ToArray(), precision);
      uv = new Point2d(uv3d.X, uv3d.Y);
      return face.PointAt(uv3d.X, uv3d.Y);
    }

    /// <summary>
    /// The fixed seed 2 makes repeated calls on the same face pick the same v values and so the
    /// same point.
    /// </summary>
    public static Point3d PointOnIsoInterior(this BrepFace face, out Point2d uv)
    {
      var intervalv = face.Domain(1);
      var random = new Random(2);

      int tries = 0;
      double longestLength = double.MinValue;
      uv = new Point2d(0, 0);
      // Only v values that produce trim-aware u intervals count as tries. The widest interval over
      // ten such tries wins, and its midpoint at that v becomes uv.
      while (tries < 10)
      {
        double v = random.NextDouble(intervalv.T0, intervalv.T1);
        var intervals = face.TrimAwareIsoIntervals(0, v);
        if (intervals.IsNullOrEmpty())
          continue;

        tries++;
        foreach (var intervalu in intervals)
        {
          if (intervalu.Length > longestLength)
          {
            longestLength = intervalu.Length;
            uv = new Point2d(intervalu.Mid, v);
          }
        }
      }

      if (longestLength <= 0)
        return Point3d.Unset;
      return face.PointAt(uv.X, uv.Y);
    }

    /// <summary>
    /// Drops the Z of each polyline vertex and passes the 2D rings to PolyLabel. The two returned
    /// coordinates come back as X and Y of a point with Z = 0.
    /// </summary>
    public static Point3d PointOnInterior(Polyline[] boundaries, double precision)
    {
      var polylines = new Point2d[boundaries.Length][];
      for (int i = 0; i < boundaries.Length; i++)
      {
        var polyline = boundaries[i];
        var converted = new Point2d[polyline.Count];
        for (int p = 0; p < polyline.Count; p++)
          converted[p] = new Point2d(polyline[p].X, polyline[p].Y);
        polylines[i] = converted;
      }

      var uv = PolyLabel.GetPolyLabel(polylines, precision);
      return new Point3d(uv[0], uv[1], 0);
    }

    /// <summary>
    /// Copies each boundary into new arrays before the PolyLabel call, then returns its two
    /// coordinates as a Point2d.
    /// </summary>
    public static Point2d PointOnInterior(Point2d[][] boundaries, double precision)
    {
      var polylines = new Point2d[boundaries.Length][];
      for (int i = 0; i < boundaries.Length; i++)
      {
        var polyline = new Point2d[boundaries[i].Length];
        for (int p = 0; p < boundaries[i].Length; p++)
          polyline[p] = boundaries[i][p];
        polylines[i] = polyline;
      }

      var uv = PolyLabel.GetPolyLabel(polylines, precision);
      return new Point2d(uv[0], uv[1]);
    }

    public static void EvaluateUvDirections(this Surface surface, Point2d uv, out Vector3d u, out Vector3d v)
    {
      // With one derivative requested, the derivative array holds the u partial at index 0 and the
      // v partial at index 1; both are unitized. If evaluation fails, both outputs are Unset.
      if (!surface.Evaluate(uv.X, uv.Y, 1, out _, out Vector3d[] uderiv))
      {
        u = Vector3d.Unset;
        v = Vector3d.Unset;
      }
      else
      {
        u = uderiv[0];
        v = uderiv[1];
        u.Unitize();
        v.Unitize();
      }
    }

    /// <summary>
    /// Creates array of parameters based on the knots of a NURBS curve, excluding start and end.
    /// </summary>
    public static double[] CreateSpanParameters(this Curve curve, int samplesPerSpan)
    {
      return CreateSpanParameters(curve, curve.Domain.T0, curve.Domain.T1, samplesPerSpan);
    }

    /// <summary>
    /// Creates array of parameters based on the knots of a NURBS curve, excluding start and end.
    /// </summary>
    public static double[] CreateSpanParameters(this Curve curve, double t0, double t1, int samplesPerSpan)
    {
      // The bounds are ordered and clipped to the domain. Equal bounds return a two-element array
      // of that value.
      Maths.Sort(ref t0, ref t1);
      t0 = t0.Clip(curve.Domain.T0, curve.Domain.T1);
      t1 = t1.Clip(curve.Domain.T0, curve.Domain.T1);
      if (t0.Equals(t1))
        return new[] { t0, t1 };

      samplesPerSpan = Math.Max(samplesPerSpan, 1);
      var parameters = new List<double>(curve.SpanCount * samplesPerSpan);
      for (int i = 0; i < curve.SpanCount; i++)
      {
        var span = curve.SpanDomain(i);
        // Spans are visited in order, so once a span starts beyond t1 no later span can overlap
        // the range.
        if (span.T0 > t1) // We have reached the end.
          break;
        if (span.T1 < t0) // Not there yet.
          continue;

        double min = Math.Max(t0, span.T0);
        double max = Math.Min(t1, span.T1);
        double length = max - min;
        double curveLength = span.Length;

        // Each span gets a share of samplesPerSpan proportional to how much of it lies in [t0,
        // t1], rounded to nearest. For example, 10 samples on a span half inside the range gives
        // (int)(5 + 0.5) = 5.
        double fraction = length / curveLength;
        int count = (int)(samplesPerSpan * fraction + 0.5);
        parameters.AddRange(min.ArrayTo(max, count));
        // The last value of each span's run is dropped, so the next span's run, which starts at
        // the shared knot, does not repeat it; t1 is appended once after the loop.
        parameters.RemoveAt(parameters.Count - 1);
      }
      parameters.Add(t1);

      return parameters.ToArray();
    }

    /// <summary>
    /// Takes density points per span at span fractions 0, 1/density, and so on up to but excluding
    /// 1. Open curves get the end point appended; closed curves do not, because their end equals
    /// their start. For example, 3 spans at density 10 give 31 points when open and 30 when closed.
    /// </summary>
    public static Point3d[] SampleSpans(this Curve curve, int density = 10)
    {
      int count = curve.SpanCount;
      bool closed = curve.IsClosed;
      var points = new Point3d[(count * density) + (closed ? 0 : 1)];
      double fraction = 1.0 / density;

      for (int i = 0; i < count; ++i)
      {
        var span = curve.SpanDomain(i);
        for (int j = 0; j < density; ++j)
          points[(i * density) + j] = curve.PointAt(span.ParameterAt(j * fraction));
      }

      if (!closed) points[points.Length - 1] = curve.PointAtEnd;
      return points;
    }

    /// <summary>
    /// Radius is the reciprocal of the curvature vector's length; near-zero curvature is treated as
    /// straight and reported as infinite radius.
    /// </summary>
    public static double RadiusAt(this Curve curve, double t)
    {
      var normal = curve.CurvatureAt(t);

      double κ = normal.Length;
      if (κ < 1e-128)
        return double.PositiveInfinity;
      return 1 / κ;
    }

    /// <summary>
    /// Repeatedly samples [t0, t1] at ten times the span count and looks for a sign change of
    /// threshold minus radius. Each loop shrinks the range to the first bracketing pair of samples.
    /// When the two bracketing points are under 1e-8 apart in space, the parameter is linearly
    /// interpolated; if no sign change is found, NaN is returned.
    /// </summary>
    public static double FindRadiusCrossing(this Curve curve, double radiusThreshold, double t0, double t1)
    {
      while (true)
      {
        double φ = RadiusAt(curve, t0);
        if (Math.Abs(φ - radiusThreshold) < 1e-32)
          return t0;

        var parameters = t0.ArrayTo(t1, curve.SpanCount * 10);
        var radius = new double[parameters.Length];

        radius[0] = φ;
        bool narrowed = false;
        for (int i = 1; i < parameters.Length; i++)
        {
          radius[i] = RadiusAt(curve, parameters[i]);
          int s0 = Math.Sign(radiusThreshold - radius[i - 1]);
          int s1 = Math.Sign(radiusThreshold - radius[i]);
          if (s0 != s1)
          {
            // Crossing between parameter[i - 1] and parameter[i].
            if (curve.PointAt(parameters[i - 1]).DistanceTo(curve.PointAt(parameters[i])) < 1e-8)
              return Maths.LinearCrossing(parameters[i - 1], radius[i - 1], parameters[i], radius[i], radiusThreshold);
            else
            {
              t0 = parameters[i - 1];
              t1 = parameters[i];
              narrowed = true;
              break;
            }
          }
        }

        if (!narrowed)
          return double.NaN;
      }
    }

    /// <summary>
    /// Returns the six faces in the order bottom, −X, −Y, +X, +Y, top. Each plane's axes are chosen
    /// so its normal points away from the box; for example, Z × Y gives −X.
    /// </summary>
    public static Rectangle3d[] GetSides(this Box box)
    {
      var sides = new Rectangle3d[6];

      var plane = box.Plane;
      var X = box.X;
      var Y = box.Y;
      var Z = box.Z;

      var c0 = box.PointAt(0, 0, 0);
      var c1 = box.PointAt(1, 1, 1);

      // Where a plane's x or y axis is a negated box axis, the matching interval is negated and
      // swapped, so the rectangle still covers the box's extent.
      var s0p = new Plane(plane.Origin, -plane.XAxis, plane.YAxis);
      var s1p = new Plane(plane.Origin, plane.ZAxis, plane.YAxis);
      var s2p = new Plane(plane.Origin, plane.ZAxis, -plane.XAxis);
      var s3p = new Plane(plane.Origin, plane.ZAxis, -plane.YAxis);
      var s4p = new Plane(plane.Origin, plane.ZAxis, plane.XAxis);
      var s5p = new Plane(plane.Origin, plane.XAxis, plane.YAxis);

      sides[0] = new Rectangle3d(Move(s0p, c0), new Interval(-X.T1, -X.T0), Y);
      sides[1] = new Rectangle3d(Move(s1p, c0), Z, Y);
      sides[2] = new Rectangle3d(Move(s2p, c0), Z, new Interval(-X.T1, -X.T0));
      sides[3] = new Rectangle3d(Move(s3p, c1), Z, new Interval(-Y.T1, -Y.T0));
      sides[4] = new Rectangle3d(Move(s4p, c1), Z, X);
      sides[5] = new Rectangle3d(Move(s5p, c1), X, Y);

      return sides;

      // Slides the plane along its normal by its signed distance to ω, so the plane passes through
      // that corner while keeping its axes; the lower sides use the min corner and the upper sides
      // use the max corner.
      Plane Move(Plane π, Point3d ω)
      {
        double δ = π.DistanceTo(ω);
        π.Origin = π.PointAt(0, 0, δ);
        return π;
      }
    }

    /// <summary>
    /// Maps each undirected edge to the indices of the faces that use it, in face order; an edge
    /// shared by two faces gets two entries.
    /// </summary>
    public static Dictionary<MeshEdge, int[]> EdgeFaceTable(Mesh mesh)
    {
      var table = new Dictionary<MeshEdge, int[]>();

      void Add(int a, int b, int f)
      {
        var e = new MeshEdge(a, b);
        // Edges whose ends coincide are skipped; a triangle face repeats C as D, so its C–D edge
        // is dropped and its D–A edge is the C–A edge.
        if (!e.IsValid)
          return;

        if (table.TryGetValue(e, out var fs))
        {
          table.Remove(e);
          fs = fs.Append(f);
        }
        else
          fs = new[] { f };
        table.Add(e, fs);
      }

      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        var face = mesh.Faces[i];
        Add(face.A, face.B, i);
        Add(face.B, face.C, i);
        Add(face.C, face.D, i);
        Add(face.D, face.A, i);
      }

      return table;
    }

    /// <summary>
    /// The point, its closest curve point and the curve tangents are projected into the plane
    /// before comparing. It returns 0 when the projected point lies on the curve, and −1 when a
    /// tangent or cross product is degenerate.
    /// </summary>
    public static int DetermineSide(this Curve curve, Plane plane, Point3d point)
    {
      var xform = Transform.PlanarProjection(plane);
      point.Transform(xform);

      curve.ClosestPoint(point, out double t);
      var c = curve.PointAt(t);
      c.Transform(xform);

      var delta = point - c;
      if (!delta.Unitize())
        return 0;

      // Derivatives from both sides of t let the test work at a kink; the cross product with the
      // larger squared length is used.
      var diff0 = curve.DerivativeAt(t, 1, CurveEvaluationSide.Below)[1];
      var diff1 = curve.DerivativeAt(t, 1, CurveEvaluationSide.Above)[1];
      diff0.Transform(xform);
      diff1.Transform(xform);
      if (!diff0.Unitize() || !diff1.Unitize())
        return -1;

      var out0 = Vector3d.CrossProduct(delta, diff0);
      var out1 = Vector3d.CrossProduct(delta, diff1);
      if (!out0.IsValid || !out1.IsValid)
        return -1;
      double out0min = out0.SquareLength;
      double out1min = out1.SquareLength;
      var outmin = out0min > out1min ? out0 : out1;

      // With a tolerance of π/2, any cross product not perpendicular to the plane Z axis counts as
      // parallel or antiparallel. For a tangent along +X, a point on the +Y side gives −Z and
      // returns 1, and a point on the −Y side returns 2.
      int cos = outmin.IsParallelTo(plane.ZAxis, Math.PI / 2);
      if (cos < 0)
        return 1;
      if (cos > 0)
        return 2;

      return 0;
    }

    /// <summary>
    /// Undirected edge key: the constructor stores the smaller index in A, so (7,3) and (3,7)
    /// compare equal. It is valid only when both indices are distinct and non-negative, which makes
    /// Unset invalid.
    /// </summary>
    public readonly struct MeshEdge : IEquatable<MeshEdge>, IComparable<MeshEdge>
    {
      public static MeshEdge Unset { get; } = new MeshEdge(-1, -1);

      public MeshEdge(int a, int b)
      {
        if (a <= b)
        {
          A = a;
          B = b;
        }
        else
        {
          A = b;
          B = a;
        }
      }

      public int A { get; }
      public int B { get; }
      public bool IsValid => A < B && A >= 0;
      public bool Equals(MeshEdge other) => A == other.A && B == other.B;

      /// <summary>
      /// Orders by A first and then by B.
      /// </summary>
      public int CompareTo(MeshEdge other)
      {
        if (A == other.A)
          return B.CompareTo(other.B);
        return A.CompareTo(other.A);
      }
    }
  }
}
