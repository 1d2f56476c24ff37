using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Extensions {
  /// <summary>
  /// Performance-driven class for common operation on geometry.
  /// </summary>
  public static class GeometryExtensionMethods {
    /// <summary>
    /// A struct of two sorted indices.
    /// </summary>
    public readonly struct MeshEdge : IEquatable<MeshEdge>, IComparable<MeshEdge> {
      /// <summary>
      /// Constructs a new MeshEdge.
      /// </summary>
      /// <param name="a"></param>
      /// <param name="b"></param>
      public MeshEdge(int a, int b) {
        // Indices are stored in sorted order, so (a, b) and (b, a) give equal edges.
        if (a <= b) {
          A = a;
          B = b;
        } else {
          A = b;
          B = a;
        }
      }

      /// <summary>First, lower index.</summary>
      public int A {
        get;
      }

      /// <summary>Second, larger index.</summary>
      public int B {
        get;
      }

      /// <summary>
      /// Unset edge with both A and B indices set to -1.
      /// </summary>
      public static MeshEdge Unset {
        get;
      } = new(-1, -1);

      /// <summary>
      /// Checks whether the indices define a valid edge.
      /// </summary>
      public bool IsValid => A < B && A >= 0;

      /// <inheritdoc/>
      public bool Equals(MeshEdge other)
        => A == other.A && B == other.B;

      /// <inheritdoc/>
      public int CompareTo(MeshEdge other) {
        // Edges order by A first, then by B.
        if (A == other.A) {
          return B.CompareTo(other.B);
        }
        return A.CompareTo(other.A);
      }
    }

    /// <summary>
    /// Gets all curve discontinuity parameters.
    /// </summary>
    /// <param name="curve">Curve for which to find discontinuity parameters.</param>
    /// <param name="continuity">Continuity definition.</param>
    /// <remarks>This function does not throw exceptions.</remarks>
    /// <returns>An enumeration of curve parameters.</returns>
    public static IEnumerable<double> GetAllDiscontinuities(this Curve curve, Continuity continuity) {
      double t = curve.Domain.T0;
      yield return t;

      double max = curve.Domain.T1;
      // GetNextDiscontinuity writes the found parameter back into t. The t < max test keeps the
      // domain end from being yielded twice, because it is always yielded once after the loop.
      while (curve.GetNextDiscontinuity(continuity, t, max, out t) && t < max) {
        yield return t;
      }

      yield return max;
    }

    /// <summary>
    /// Sets a collection of vertices using an array of points.
    /// </summary>
    /// <param name="vertices">Vertices to set.</param>
    /// <param name="points">Points to set the vertices to.</param>
    /// <exception cref="ArgumentException">The point array must have the same length as the vertex list.</exception>
    public static void SetAllVertices(this MeshVertexList vertices, Point3d[] points) {
      // The array overload requires exactly one point per vertex.
      if (vertices.Count != points.Length) {
        throw new ArgumentException("Point array must have the same length as the vertex list.");
      }
      for (int i = 0; i < points.Length; i++) {
        vertices.SetVertex(i, points[i]);
      }
    }

    /// <summary>
    /// Sets a collection of vertices using an enumerable of points.
    /// </summary>
    /// <param name="vertices">Vertices to set.</param>
    /// <param name="points">Points to set the vertices to.</param>
    /// <exception cref="ArgumentException">The point array must have the same length as the vertex list.</exception>
    public static void SetAllVertices(this MeshVertexList vertices, IEnumerable<Point3d> points) {
      int i = 0;
      foreach (var point in points) {
        // Vertices are set from index 0 in enumeration order.
        vertices.SetVertex(i++, point);
      }
    }

    /// <summary>
    /// Returns a polyline approximation of the circle.
    /// </summary>
    /// <param name="circle">This circle.</param>
    /// <param name="segments">Number of segments for the polyline approximation.</param>
    /// <returns>Polyline approximation with the first and last points being the same.</returns>
    public static Polyline ToPolyline(this Circle circle, int segments) {
      Polyline polyline = new Polyline(segments + 1);
      // One step is 2π divided by the segment count. For example, 4 segments give 4 points plus a
      // closing copy of the first.
      double step = Math.PI * 2 / segments;
      for (int i = 0; i < segments; i++) {
        polyline.Add(circle.PointAt(step * i));
      }
      // The first point is repeated so the polyline is closed.
      polyline.Add(polyline[0]);
      return polyline;
    }

    /// <summary>
    /// Splits the curve into parts above and below a plane.
    /// </summary>
    /// <param name="curve">Curve to split.</param>
    /// <param name="plane">Plane to split the curve with.</param>
    /// <param name="tolerance">Tolerance for the intersection.</param>
    /// <param name="above">Parts of the curve that lie above the plane.</param>
    /// <param name="below">Parts of the curve that lie below the plane.</param>
    /// <returns>True if the plane split the curve; false if the curve did not intersect with the plane.</returns>
    public static bool Split(this Curve curve, Plane plane, double tolerance, out Curve[] above, out Curve[] below) {
      CurveIntersections intersections = Intersection.CurvePlane(curve, plane, tolerance);
      if (intersections is null || intersections.Count == 0) {
        // With no intersection, the whole curve goes to one side, judged at its parameter
        // midpoint. A distance of exactly zero counts as above.
        if (plane.DistanceTo(curve.PointAt(curve.Domain.Mid)) < 0) {
          below = new Curve[] { curve };
          above = new Curve[0];
        } else {
          below = new Curve[0];
          above = new Curve[] { curve };
        }
        return false;
      }

      List<double> parameters = new List<double>();
      foreach (var ci in intersections) {
        parameters.Add(ci.ParameterA);
        if (ci.IsOverlap) {
          parameters.Add(ci.OverlapA.T1);
        }
      }

      parameters.Sort();
      // This walks backwards so RemoveAt never shifts entries that have not been visited yet. A
      // parameter is dropped when it lies within ZeroTolerance of the one before it, which removes
      // duplicates such as an overlap end that coincides with the next hit.
      for (int i = parameters.Count - 1; i > 0; i--) {
        if (parameters[i] - parameters[i - 1] < Rhino.RhinoMath.ZeroTolerance) {
          parameters.RemoveAt(i);
        }
      }

      List<Curve> aboveList = new List<Curve>();
      List<Curve> belowList = new List<Curve>();

      // Each piece is classified by its parameter midpoint only. A midpoint lying on the plane
      // goes to the above list.
      void pushToAOrB(Curve subcurve) {
        if (plane.DistanceTo(subcurve.PointAt(subcurve.Domain.Mid)) < 0) {
          belowList.Add(subcurve);
        } else {
          aboveList.Add(subcurve);
        }
      }

      // On a closed curve whose first cut is not at the domain start, the piece from the last cut
      // across the seam to the first cut is joined into a single curve. This way the seam does not
      // count as an extra split.
      if (parameters[0] > curve.Domain.Min + Rhino.RhinoMath.ZeroTolerance) {
        if (curve.IsClosed) {
          var polycurve = new PolyCurve();
          polycurve.AppendSegment(curve.Trim(parameters.Last(), curve.Domain.Max));
          polycurve.AppendSegment(curve.Trim(curve.Domain.Min, parameters.First()));
          pushToAOrB(polycurve.Simplify(CurveSimplifyOptions.Merge, 1e-8, 1e-4));
        } else {
          pushToAOrB(curve.Trim(curve.Domain.Min, parameters[0]));
        }
      }

      for (int i = 1; i < parameters.Count; i++) {
        pushToAOrB(curve.Trim(parameters[i - 1], parameters[i]));
      }

      // A closed curve skips this tail piece only when the seam-joined piece above covers it, that
      // is when its first cut lies past the domain start.
      if (parameters.Last() < curve.Domain.Max - Rhino.RhinoMath.ZeroTolerance && (!curve.IsClosed || parameters[0] <= curve.Domain.Min + Rhino.RhinoMath.ZeroTolerance)) {
        pushToAOrB(curve.Trim(parameters.Last(), curve.Domain.Max));
      }

      above = aboveList.ToArray();
      below = belowList.ToArray();

      return true;
    }

    /// <summary>
    /// Finds all sub-domains where curves are linear, whilst tolerance to curvature.
    /// </summary>
    /// <param name="curve">Curve to search.</param>
    /// <param name="absoluteTolerance">Maximum curvature to consider linear.</param>
    /// <param name="angularTolarance">Maximum angle between successive segments to consider it part of the same linear segment.</param>
    /// <returns></returns>
    public static IEnumerable<Interval> FindCollinearDomains(this Curve curve, double absoluteTolerance, double angularTolarance) {
      Curve[] trims = new Curve[curve.SpanCount];
      Vector3d[] tangents = new Vector3d[curve.SpanCount];
      Interval[] spans = new Interval[curve.SpanCount];
      for (int i = 0; i < spans.Length; i++) {
        spans[i] = curve.SpanDomain(i);

        trims[i] = curve.Trim(spans[i]);
        if (trims[i].IsLinear(absoluteTolerance)) {
          tangents[i] = trims[i].TangentAt(spans[i].Mid);
        } else {
          tangents[i] = Vector3d.Unset;
        }
      }

      for (int i = 0; i < spans.Length; i++) {
        if (tangents[i].IsValid) {
          double t0 = spans[i].T0;
          double t1 = spans[i].T1;

          for (int j = i + 1; j < spans.Length; j++) {
            if (tangents[j].IsValid) {
              if (Vector3d.VectorAngle(tangents[i], tangents[j]) <= angularTolarance) {
                // Setting i to j makes the outer loop resume after the merged span, so spans
                // already merged are never visited again.
                i = j;
                t1 = spans[j].T1;
              } else {
                // Setting i to j - 1 makes the outer i++ land on j, so the span that broke the run
                // starts its own run.
                i = j - 1;
                break;
              }
            } else {
              // A non-linear span ends the run, and the outer i++ then steps past it. For example,
              // with tangents valid, valid at the same angle, then unset, the spans 0 to 1 become
              // one interval and scanning continues at span 3.
              i = j;
              break;
            }
          }
          yield return new Interval(t0, t1);
        }
      }
    }

    /// <summary>
    /// Finds all domains that consist of cocircular segments.
    /// </summary>
    /// <param name="curve">Curve to search.</param>
    /// <param name="absoluteTolerance">Absolute tolerance in world units for circle fit.</param>
    /// <param name="angularTolarance">Maximum angle between successive segments to consider it cocircular.</param>
    /// <returns></returns>
    public static IEnumerable<Interval> FindCocircularDomains(this Curve curve, double absoluteTolerance, double angularTolarance) {
      Interval[] spans = new Interval[curve.SpanCount];
      Curve[] trims = new Curve[spans.Length];

      Point3d[] centres = new Point3d[spans.Length];
      Vector3d[] tangent0 = new Vector3d[spans.Length];
      Vector3d[] tangent1 = new Vector3d[spans.Length];

      for (int i = 0; i < spans.Length; i++) {
        spans[i] = curve.SpanDomain(i);

        trims[i] = curve.Trim(spans[i]);
        if (trims[i].TryGetArc(out var arc, absoluteTolerance)) {
          centres[i] = arc.Center;
          tangent0[i] = arc.TangentAt(arc.StartAngle);
          tangent1[i] = arc.TangentAt(arc.EndAngle);
        } else {
          centres[i] = Point3d.Unset;
          tangent0[i] = Vector3d.Unset;
          tangent1[i] = Vector3d.Unset;
        }
      }

      for (int i = 0; i < spans.Length; i++) {
        if (centres[i].IsValid) {
          double t0 = spans[i].T0;
          double t1 = spans[i].T1;

          for (int j = i + 1; j < spans.Length; j++) {
            if (centres[j].IsValid) {
              // Because i advances as spans merge, each centre is compared with the previously
              // merged span rather than the first one in the run. The tangent test checks the
              // joint between the end of span j - 1 and the start of span j.
              if (centres[i].DistanceTo(centres[j]) < absoluteTolerance && Vector3d.VectorAngle(tangent1[j - 1], tangent0[j]) <= angularTolarance) {
                i = j;
                t1 = spans[j].T1;
              } else {
                // This has the same resume logic as the collinear search: the outer i++ restarts
                // at span j.
                i = j - 1;
                break;
              }
            } else {
              i = j;
              break;
            }
          }

          yield return new Interval(t0, t1);
        }
      }
    }

    /// <summary>
    /// Finds a point on the interior of a <see cref="BrepFace"/>.
    /// </summary>
    /// <param name="face">This result of this operation is a point inside the per the shape outlined by its domain, holes are not taken into account!</param>
    /// <param name="precision">Precision of the search algorithm.</param>
    /// <returns>Point on the interior when successful, <see cref="Point3d.Unset"/> otherwise.</returns>
    public static Point3d PointOnInterior(this BrepFace face, double precision) {
      return face.PointOnInterior(precision, out _);
    }

    /// <summary>
    /// Finds a point on the interior of a <see cref="BrepFace"/>.
    /// </summary>
    /// <param name="face">This result of this operation is a point inside the per the shape outlined by its domain, holes are not taken into account!</param>
    /// <param name="precision">Precision of the search algorithm.</param>
    /// <param name="uv">Evaluated parameter for the sampled point.</param>
    /// <returns>Point on the interior when successful, <see cref="Point3d.Unset"/> otherwise.</returns>
    public static Point3d PointOnInterior(this BrepFace face, double precision, out Point2d uv) {
      var uInterval = face.Domain(0);
      var vInterval = face.Domain(1);
      if (face.GetSurfaceSize(out double width, out double length) && width > 0 && length > 0) {
        // The precision comes in world units and is scaled into parameter space by domain length
        // over surface size, taking the smaller ratio. For example, a u domain of 10 over a width
        // of 2 gives a ratio of 5.
        double uc = uInterval.Length / width;
        double vc = vInterval.Length / length;
        precision *= Math.Min(uc, vc);
      }

      List<Polyline> boundaries = new List<Polyline>();
      foreach (var loop in face.Brep.Loops) {
        // Loops are matched by face index, and only loops whose 2D curve converts to a polyline
        // are used.
        if (loop.Face.FaceIndex == face.FaceIndex && loop.To2dCurve().ToPolyline(precision, Math.PI / 180, precision * 0.1, precision * 100).TryGetPolyline(out Polyline polyline)) {
          if (!polyline.IsClosed) {
            // PolyLabel rings are treated as closed, so the first point is appended when it is
            // missing.
            polyline.Add(polyline[0]);
          }
          if (loop.LoopType == BrepLoopType.Outer) {
            // The outer loop is put first, as the polygon-to-point overload requires.
            boundaries.Insert(0, polyline);
          } else {
            boundaries.Add(polyline);
          }
        }
      }

      // With no usable loop, the middle of the parameter domain is used.
      if (boundaries.Count == 0) {
        uv = new Point2d(uInterval.Mid, vInterval.Mid);
        return face.PointAt(uv.X, uv.Y);
      }

      // The result carries u and v in X and Y. Its Z is always zero.
      var go = PointOnInterior(boundaries.ToArray(), precision);
      uv = new Point2d(go.X, go.Y);
      return face.PointAt(go.X, go.Y);
    }

    /// <summary>
    /// Finds a point on the surface iso lines of a <see cref="BrepFace"/>.
    /// </summary>
    /// <param name="face">The point is on the longest isoline through the surface.</param>
    /// <returns>Point on the interior when successful, <see cref="Point3d.Unset"/> otherwise.</returns>
    public static Point3d PointOnIsoInterior(this BrepFace face, out Point2d uv) {
      if (face.IsSurface) {
        uv = new Point2d(face.Domain(0).Mid, face.Domain(1).Mid);
        return face.PointAt(uv.X, uv.Y);
      }

      Interval v = face.Domain(1);

      // The fixed seed makes the chosen point repeatable for the same face.
      var random = new System.Random(2);
      int intervalCount = 0;
      double max = double.MinValue;
      uv = new Point2d(0, 0);

      //run a counter to make sure we are not stuck in a loop
      int counter = 0;

      // The loop stops after 10 isolines that returned intervals, or after 100 attempts, whichever
      // comes first.
      while (intervalCount < 10 && counter < 100) {
        counter++;
        double candidate = random.NextDouble(v.T0, v.T1);
        // Isolines run in u at a random v, so uv.X is the midpoint of the longest trimmed interval
        // found.
        var segments = face.TrimAwareIsoIntervals(0, candidate);
        if (!segments.IsNullOrEmpty()) {
          intervalCount++;
          foreach (var segment in segments) {
            if (segment.Length > max) {
              max = segment.Length;
              uv = new Point2d(segment.Mid, candidate);
            }
          }
        }
      }
      // max is still MinValue when no attempt returned any interval.
      if (max <= 0) {
        // did not find large interval of parameters
        return Point3d.Unset;
      }

      return face.PointAt(uv.X, uv.Y);
    }

    /// <summary>
    /// Finds a point on the interior using <see cref="PolyLabel"/> algorithm.
    /// First of the loops should be an outer loop and the rest inner loops.
    /// </summary>
    /// <param name="boundaries"></param>
    /// <param name="precision">Precision of the search algorithm.</param>
    /// <returns>Point on the interior when successful, <see cref="Point3d.Unset"/> otherwise.</returns>
    public static Point3d PointOnInterior(Polyline[] boundaries, double precision) {
      var points = new Point2d[boundaries.Length][];

      for (int i = 0; i < boundaries.Length; i++) {
        var polyline = boundaries[i];
        Point2d[] p2ds = new Point2d[polyline.Count];
        for (int j = 0; j < polyline.Count; j++) {
          p2ds[j] = new Point2d(polyline[j].X, polyline[j].Y);
        }
        points[i] = p2ds;
      }

      var result = PolyLabel.GetPolyLabel(points, precision);

      // X and Y hold the label's coordinates, and Z is fixed at zero.
      return new Point3d(result[0], result[1], 0);
    }

    /// <summary>
    /// Finds a point on the interior using <see cref="PolyLabel"/> algorithm.
    /// First of the loops should be an outer loop and the rest inner loops.
    /// </summary>
    /// <param name="boundaries"></param>
    /// <param name="precision">Precision of the search algorithm.</param>
    /// <returns>Point on the interior when successful, <see cref="Point2d.Unset"/> otherwise.</returns>
    public static Point2d PointOnInterior(Point2d[][] boundaries, double precision) {
      return PolyLabel.GetPolyLabel(boundaries, precision);
    }

    /// <summary>
    /// Gets U and V directions rom <see cref="Surface.Evaluate(double, double, int, out Point3d, out Vector3d[])"/>.
    /// </summary>
    /// <param name="surface">Surface to evaluate.</param>
    /// <param name="uv">UV to evaluate at.</param>
    /// <param name="u">Evaluated U directional vector.</param>
    /// <param name="v">Evaluated V directional vector.</param>
    public static void EvaluateUvDirections(this Surface surface, Point2d uv, out Vector3d u, out Vector3d v) {
      if (!surface.Evaluate(uv.X, uv.Y, 1, out _, out var derivatives)) {
        u = Vector3d.Unset;
        v = Vector3d.Unset;
        return;
      }

      // With a derivative count of 1, entries 0 and 1 are the first partials in u and v.
      u = derivatives[0];
      v = derivatives[1];
      u.Unitize();
      v.Unitize();
    }

    /// <summary>
    /// Creates span parameters between <see cref="Curve.Domain.T0"/> and <see cref="Curve.Domain.T1"/>.
    /// </summary>
    /// <param name="curve">Curve to sample.</param>
    /// <param name="samplesPerSpan">Number of samples per span.</param>
    /// <returns></returns>
    public static double[] CreateSpanParameters(this Curve curve, int samplesPerSpan) {
      return CreateSpanParameters(curve, curve.Domain.T0, curve.Domain.T1, samplesPerSpan);
    }

    /// <summary>
    /// Creates span parameters between <paramref name="t0"/> and <paramref name="t1"/>.
    /// </summary>
    /// <param name="curve">Curve to sample.</param>
    /// <param name="t0">Lower parameter visited.</param>
    /// <param name="t1">Higher parameter visited.</param>
    /// <param name="samplesPerSpan">Number of samples per span.</param>
    /// <returns></returns>
    public static double[] CreateSpanParameters(this Curve curve, double t0, double t1, int samplesPerSpan) {
      // The two parameters are ordered and then clamped into the curve domain.
      Maths.Sort(ref t0, ref t1);
      t0 = t0.Clip(curve.Domain.T0, curve.Domain.T1);
      t1 = t1.Clip(curve.Domain.T0, curve.Domain.T1);

      // A zero-length range still returns two equal parameters.
      if (t0.Equals(t1)) {
        return new[] { t0, t1 };
      }

      // At least one sample per span is enforced.
      samplesPerSpan = Math.Max(samplesPerSpan, 1);

      List<double> parameters = new List<double>(curve.SpanCount * samplesPerSpan);
      for (int i = 0; i < curve.SpanCount; i++) {
        Interval interval = curve.SpanDomain(i);

        if (interval.T0 > t1) {
          break;
        }

        if (interval.T1 < t0) {
          continue;
        }

        double tt0 = Math.Max(t0, interval.T0);
        double tt1 = Math.Min(t1, interval.T1);
        double tt = tt1 - tt0;

        double t = interval.Length;
        double ratio = tt / t;

        // The sample count scales with how much of the span lies in range, rounded to the nearest
        // whole number. For example, 10 samples with 0.34 of a span in range gives 3.
        int count = (int)(samplesPerSpan * ratio + 0.5);

        parameters.AddRange(tt0.ArrayTo(tt1, count));
        // The last value of each span is removed so it is not repeated as the start of the next
        // span. t1 is appended once at the end.
        parameters.RemoveAt(parameters.Count - 1);
      }

      parameters.Add(t1);
      return parameters.ToArray();
    }

    /// <summary>
    /// Samples all spans, uses the same amount of samples for all of them.
    /// Accounts for closed curves and the output will be of length samples - 1.
    /// </summary>
    /// <param name="curve"></param>
    /// <param name="density"></param>
    /// <returns></returns>
    public static Point3d[] SampleSpans(this Curve curve, int density = 10) {
      int count = curve.SpanCount;
      bool closed = curve.IsClosed;
      // A closed curve omits the end point because it coincides with the start. For example, 3
      // spans at density 10 give 31 points when open and 30 when closed.
      var result = new Point3d[(count * density) + (closed ? 0 : 1)];

      double t = 1.0 / density;
      for (int spanIndex = 0; spanIndex < count; spanIndex++) {
        Interval span = curve.SpanDomain(spanIndex);
        for (int i = 0; i < density; i++) {
          // Each span is sampled at normalised 0, 1/density and so on, up to but excluding 1.
          result[spanIndex * density + i] = curve.PointAt(span.ParameterAt(i * t));
        }
      }

      if (!closed) {
        result[result.Length - 1] = curve.PointAtEnd;
      }

      return result;
    }

    /// <summary>
    /// Gets the curvature radius at a given parameter.
    /// A curvature of 0 is considered to have an infinite radius.
    /// </summary>
    /// <param name="curve">This curve.</param>
    /// <param name="t">Curve parameter to evaluate.</param>
    /// <returns>The radius that the curvature represents.</returns>
    public static double RadiusAt(this Curve curve, double t) {
      Vector3d curvature = curve.CurvatureAt(t);
      double length = curvature.Length;

      // A curvature length this small is treated as zero, giving an infinite radius.
      if (length < 1e-128) {
        return double.PositiveInfinity;
      }
      return 1.0 / length;
    }

    /// <summary>
    /// Finds a parameter where the curve radius change.
    /// Multiple changes might occur between in-between parameters but they might be skipped.
    /// </summary>
    /// <param name="curve">Curve to search in.</param>
    /// <param name="radiusThreshold">Radius at which to find a crossing.</param>
    /// <param name="t0">First possible crossing point.</param>
    /// <param name="t1">Last possible crossing point.</param>
    /// <returns>Crossing, if any, <see cref="double.NaN"/> if no crossing was detected.</returns>
    public static double FindRadiusCrossing(this Curve curve, double radiusThreshold, double t0, double t1) {
      while (true) {
        double radius = curve.RadiusAt(t0);

        // The search ends when the start parameter already has the threshold radius within 1e-32.
        if (Math.Abs(radius - radiusThreshold) < 1e-32) {
          return t0;
        }

        // Each pass resamples the current bracket at ten samples per span and narrows to the first
        // pair whose radii straddle the threshold.
        double[] parameters = t0.ArrayTo(t1, curve.SpanCount * 10);
        double[] radii = new double[parameters.Length];

        radii[0] = radius;
        bool crossed = false;
        for (int i = 1; i < parameters.Length; i++) {
          radii[i] = curve.RadiusAt(parameters[i]);

          int us = Math.Sign(radiusThreshold - radii[i - 1]);
          int them = Math.Sign(radiusThreshold - radii[i]);

          if (us != them) {
            // Once the bracket's end points are within 1e-8 of each other in space, the crossing
            // is interpolated linearly between them.
            if (curve.PointAt(parameters[i - 1]).DistanceTo(curve.PointAt(parameters[i])) < 1e-8) {
              return Maths.LinearCrossing(parameters[i - 1], radii[i - 1], parameters[i], radii[i], radiusThreshold);
            }

            t0 = parameters[i - 1];
            t1 = parameters[i];
            crossed = true;
            break;
          }
        }

        // When a pass finds no sign change, the search gives up and returns NaN. Crossings between
        // samples can be missed.
        if (!crossed) {
          break;
        }
      }

      return double.NaN;
    }

    /// <summary>
    /// Ensures a parameter space that goes from lower to higher parameters.
    /// </summary>
    /// <param name="box">A, possibly, decreasing box.</param>
    /// <returns>An ascending box.</returns>
    public static Box MakeIncreasing(this Box box) {
      var x = box.X;
      var y = box.Y;
      var z = box.Z;

      // A box with exactly these intervals is returned unchanged.
      if (x.T0 == 1 && x.T1 == -1 && y.T0 == 0 && y.T1 == 0 && z.T0 == 0 && z.T1 == 0) {
        return box;
      }

      x.MakeIncreasing();
      y.MakeIncreasing();
      z.MakeIncreasing();
      return new Box(box.Plane, x, y, z);
    }

    /// <summary>
    /// Gets the <see cref="Box"/> planar sides in the same order
    /// as the <see cref="Box.GetCorners"/> would for corners.
    /// </summary>
    /// <param name="box"></param>
    /// <returns></returns>
    public static Rectangle3d[] GetSides(this Box box) {
      // Move slides the plane along its own normal until it passes through ω, keeping its axes.
      Plane Move(Plane π, Point3d ω) {
        double d = π.DistanceTo(ω);
        π.Origin = π.PointAt(0, 0, d);
        return π;
      }

      Rectangle3d[] sides = new Rectangle3d[6];

      var π = box.Plane;
      var x = box.X;
      var y = box.Y;
      var z = box.Z;

      var p000 = box.PointAt(0, 0, 0);
      var p111 = box.PointAt(1, 1, 1);

      var πm1 = new Plane(π.Origin, -π.XAxis, π.YAxis);
      var πp0 = new Plane(π.Origin, π.ZAxis, π.YAxis);

      var πmm = new Plane(π.Origin, π.ZAxis, -π.XAxis);
      var πmp = new Plane(π.Origin, π.ZAxis, -π.YAxis);
      var πpm = new Plane(π.Origin, π.ZAxis, π.XAxis);
      var πpp = new Plane(π.Origin, π.XAxis, π.YAxis);

      // The plane's X axis is negated here, so the X interval is negated and reversed to cover the
      // same extent.
      sides[0] = new Rectangle3d(Move(πm1, p000), new Interval(-x.T1, -x.T0), y);
      sides[1] = new Rectangle3d(Move(πp0, p000), z, y);
      sides[2] = new Rectangle3d(Move(πmm, p000), z, new Interval(-x.T1, -x.T0));

      // The same applies to Y: the axis is negated, so the interval is flipped.
      sides[3] = new Rectangle3d(Move(πmp, p111), z, new Interval(-y.T1, -y.T0));
      sides[4] = new Rectangle3d(Move(πpm, p111), z, x);
      sides[5] = new Rectangle3d(Move(πpp, p111), x, y);

      return sides;
    }

    /// <summary>
    /// Creates a mapping between a mesh edge and faces it is part of.
    /// </summary>
    /// <param name="mesh"></param>
    /// <returns></returns>
    public static Dictionary<MeshEdge, int[]> EdgeFaceTable(Mesh mesh) {
      Dictionary<MeshEdge, int[]> table = new Dictionary<MeshEdge, int[]>();

      void addOrUpdate(int a, int b, int faceIndex) {
        var edge = new MeshEdge(a, b);
        // Triangles repeat a vertex index, so one of the four edges is degenerate. IsValid, which
        // requires A < B, rejects it.
        if (!edge.IsValid) {
          return;
        }

        // The stored array is swapped for the one Append returns, so the entry is removed and
        // added again with the new array.
        if (table.TryGetValue(edge, out int[] faces)) {
          table.Remove(edge);
          faces = faces.Append(faceIndex);
        } else {
          faces = new[] { faceIndex };
        }

        table.Add(edge, faces);
      }

      for (int i = 0; i < mesh.Faces.Count; i++) {
        var face = mesh.Faces[i];
        // Every face contributes four edges. An edge shared by two faces ends up with both face
        // indices, in face order.
        addOrUpdate(face.A, face.B, i);
        addOrUpdate(face.B, face.C, i);
        addOrUpdate(face.C, face.D, i);
        addOrUpdate(face.D, face.A, i);
      }

      return table;
    }

    /// <summary>
    /// Determines a side of the curve compared to the plane.
    /// </summary>
    /// <param name="plane">Plane in which to evaluate.</param>
    /// <param name="point">Point to use for the evaluation.</param>
    /// <returns>0 for when the side could not be determined, e.g. point being on the curve.
    /// 1 for above and 2 for below.</returns>
    public static int DetermineSide(this Curve curve, Plane plane, Point3d point) {
      // Both the point and the curve point are projected into the plane, so the side test is
      // planar.
      var xform = Transform.PlanarProjection(plane);

      point.Transform(xform);
      curve.ClosestPoint(point, out double t);
      var itemPoint = curve.PointAt(t);
      itemPoint.Transform(xform);

      var itemPointVector = point - itemPoint;

      // A zero offset means the point lies on the curve.
      if (!itemPointVector.Unitize()) {
        return 0; //point is on the curve
      }

      // Derivatives from both sides are taken so the test still works at kinks. The side whose
      // cross product is longer is used.
      var directionLeft = curve.DerivativeAt(t, 1, CurveEvaluationSide.Below)[1];
      var directionRight = curve.DerivativeAt(t, 1, CurveEvaluationSide.Above)[1];

      directionLeft.Transform(xform);
      directionRight.Transform(xform);
      if (!directionLeft.Unitize() || !directionRight.Unitize()) {
        // A degenerate tangent after projection yields -1.
        return -1;
      }

      var crossLeft = Vector3d.CrossProduct(itemPointVector, directionLeft);
      var crossRight = Vector3d.CrossProduct(itemPointVector, directionRight);
      if (!crossLeft.IsValid || !crossRight.IsValid) {
        return -1;
      }

      var lenLeft = crossLeft.SquareLength;
      var lenRight = crossRight.SquareLength;
      var cross = (lenLeft > lenRight) ? crossLeft : crossRight;

      // With a π/2 tolerance, IsParallelTo returns -1 for a cross product pointing against the
      // plane normal, which maps to 1 (above), and +1 for one pointing with it, which maps to 2
      // (below).
      var result = cross.IsParallelTo(plane.ZAxis, Math.PI / 2);
      if (result < 0) {
        return 1;
      }

      if (result > 0) {
        return 2;
      }

      return 0;
    }

    /// <summary>
    /// Finds a closest point to an interior of a <see cref="BrepFace"/>.
    /// </summary>
    /// <param name="face">This face.</param>
    /// <param name="u">Evaluated parameter.</param>
    /// <param name="v">Evaluated parameter.</param>
    /// <returns>True if closest point was found, false otherwise.</returns>
    public static bool ClosestPointToInterior(this BrepFace face, Point3d point, out double u, out double v) {
      if (!face.ClosestPoint(point, out u, out v)) {
        return false;
      }

      var side = face.IsPointOnFace(u, v, 1e-6);
      if (side == PointFaceRelation.Exterior) {
        // The face parameters are packed into a point so they can be compared with the trim
        // curves, which live in the face's 2D parameter space.
        Point3d curveClosestPoint = new Point3d(u, v, 0);
        double closestDistance = double.PositiveInfinity;
        double closestU = u;
        double closestV = v;

        foreach (var loop in face.Loops) {
          foreach (var trim in loop.Trims) {
            var curve = trim.TrimCurve;
            if (curve != null && curve.ClosestPoint(curveClosestPoint, out double t)) {
              var closestPoint = curve.PointAt(t);
              double distance = curveClosestPoint.DistanceTo(closestPoint);
              if (distance < closestDistance) {
                closestDistance = distance;
                closestU = closestPoint.X;
                closestV = closestPoint.Y;
              }
            }
          }
        }

        // u and v are replaced only when some trim curve returned a closest point.
        if (!double.IsInfinity(closestDistance)) {
          u = closestU;
          v = closestV;
        }
      }

      return true;
    }

    /// <summary>
    /// Converts a <see cref="Brep"/> to a polygonal <see cref="Mesh"/>.
    /// This function is thread-safe.
    /// </summary>
    /// <param name="brep">This Brep.</param>
    /// <param name="parameters">Meshing parameters.</param>
    /// <param name="meshType"><inheritdoc cref="Mesh.CreateFromBrep(Brep, MeshingParameters)"/></param>
    /// <returns>The created meshes.</returns>
    public static Mesh[] ToMeshSafe(this Brep brep, MeshingParameters parameters, MeshType? meshType = null) {
      if (brep is null || brep.Faces.Count == 0) {
        return Array.Empty<Mesh>();
      }

      // Locking on the Brep instance serialises all meshing calls that go through here for the
      // same object.
      lock (brep) {
        MeshType type = meshType ?? MeshType.Any;
        Mesh[] meshes = new Mesh[brep.Faces.Count];

        // Cached per-face meshes are returned only when every face has one of the requested type.
        bool allExistingMeshes = meshes.Length > 0;
        for (int i = 0; i < meshes.Length; i++) {
          meshes[i] = brep.Faces[i].GetMesh(type);
          if (meshes[i] is null) {
            allExistingMeshes = false;
            break;
          }
        }

        if (allExistingMeshes) {
          return meshes;
        }

        // Otherwise create new meshes and set the the face ones.
        var generated = Mesh.CreateFromBrep(brep, parameters) ?? Array.Empty<Mesh>();
        // Meshes are cached on the faces only when a type was given and there is one mesh per
        // face, so the indices line up.
        if (meshType.HasValue && generated.Length == brep.Faces.Count) {
          for (int i = 0; i < generated.Length; i++) {
            if (generated[i] is not null) {
              brep.Faces[i].SetMesh(meshType.Value, generated[i]);
            }
          }
        }

        return generated;
      }
    }

    /// <summary>
    /// Tessellates a <see cref="Surface"/> into a polygonal <see cref="Mesh"/>.
    /// This function is thread-safe.
    /// </summary>
    /// <param name="surface">This Surface.</param>
    /// <param name="parameters">Meshing parameters.</param>
    /// <returns>The created meshes.</returns>
    public static Mesh ToMeshSafe(this Surface surface, MeshingParameters parameters) {
      if (surface is null) {
        return null;
      }

      // Locking on the surface instance serialises calls for the same surface.
      lock (surface) {
        return Mesh.CreateFromSurface(surface, parameters);
      }
    }
  }
}
