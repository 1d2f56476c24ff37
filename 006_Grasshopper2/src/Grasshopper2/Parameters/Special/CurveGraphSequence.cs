using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Rhino.Geometry;
namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Gets the sampled data for <see cref="CurveGraphObject"/> with a parameter
  /// or <see cref="CurveGraphObject.XAxis.Length"/> X axis.
  /// <para>The curve domain is cut into its spans (via <see cref="Rhino.Geometry.Curve.SpanCount"/>), and each
  /// is adaptively sampled once into a <see cref="CurveGraphSegment"/>.</para>
  /// </summary>
  internal sealed class CurveGraphSequence
  {
    private readonly CurveGraphSegment[] _segments;

    private readonly (double, double, double, double)[] _discontinuities; // from, to — for each step

    private const int InitialSamplesPerSpan = 8;
    private const int MaxSubdivisionDepth = 6;
    private const int MaxSamplesPerSpan = 512;

    /// <summary>
    /// Refinement stops once the Y value difference between the midpoint and the linear blend is
    /// less than this fraction of the span's Y value range.
    /// </summary>
    private const double RelativeTolerance = 0.005;

    /// <summary>
    /// A segment-to-segment Y value jump larger than this fraction of the overall Y value range
    /// is considered a discontinuity (and will leave a gap dash in the outline).
    /// </summary>
    private const double DiscontinuityThreshold = 0.005;

    /// <summary>
    /// Samples a curve at the given parameter.
    /// </summary>
    private sealed class Evaluator
    {
      private readonly Curve _curve;
      private readonly CurveGraphObject.YAxis _property;
      private readonly bool _logarithmic;

      public Evaluator(Curve curve, CurveGraphObject.YAxis property, bool logarithmic)
      {
        _curve = curve;
        _property = property;
        _logarithmic = logarithmic;
      }

      public double Evaluate(double t)
      {
        double value;
        switch (_property)
        {
          case CurveGraphObject.YAxis.X:
            value = _curve.PointAt(t).X;
            break;
          case CurveGraphObject.YAxis.Y:
            value = _curve.PointAt(t).Y;
            break;
          case CurveGraphObject.YAxis.Z:
            value = _curve.PointAt(t).Z;
            break;
          case CurveGraphObject.YAxis.Parameter:
            value = t;
            break;
          case CurveGraphObject.YAxis.ArcLength:
            value = LengthAt(_curve, t);
            break;
          case CurveGraphObject.YAxis.Distance:
            value = _curve.PointAt(t).DistanceTo(_curve.PointAtStart);
            break;
          case CurveGraphObject.YAxis.Derivative:
            // The length of the first derivative is the parametric speed, not a unit quantity.
            value = _curve.DerivativeAt(t, 1)[1].Length;
            break;
          case CurveGraphObject.YAxis.Curvature:
            var curvature = _curve.CurvatureAt(t);
            // An invalid curvature vector is reported as 0 rather than NaN, so straight parts
            // still plot.
            value = curvature.IsValid ? curvature.Length : 0; // 0.0 means straight line.
            break;
          case CurveGraphObject.YAxis.Torsion:
            var derivatives = _curve.DerivativeAt(t, 3);
            value = Torsion(derivatives[1], derivatives[2], derivatives[3]);
            break;
          default:
            // NaN samples are skipped by range and discontinuity checks downstream.
            return double.NaN;
        }
        // log1p of the magnitude: the sign is lost and 0 maps to 0. Negative values such as
        // torsion plot as positive.
        return _logarithmic ? Math.Log(Math.Abs(value) + 1) : value;
      }

      /// <summary>
      /// Torsion measures how fast the Frenet binormal rotates along the curve.
      /// : tau = (r' × r'') · r''' / |r' × r''|²
      /// where r', r'', and r''' are the first, second, and third derivatives of the curve with respect to its parameter at the given point.
      /// </summary>
      private static double Torsion(Vector3d d1, Vector3d d2, Vector3d d3)
      {
        var bin = Vector3d.CrossProduct(d1, d2);
        var squareBinLen = bin.SquareLength;
        // A zero binormal, at straight stretches or inflections, yields 0 instead of dividing by
        // zero.
        return squareBinLen <= 0 ? 0 : bin * d3 / squareBinLen;
      }
    }

    public CurveGraphSequence(Color colour, CurveGraphSegment[] segments)
    {
      Colour = colour;
      // A null array is treated as empty, so Draw and SegmentCount need no null checks.
      _segments = segments ?? Array.Empty<CurveGraphSegment>();
      MinX = double.PositiveInfinity;
      MaxX = double.NegativeInfinity;
      MinY = double.PositiveInfinity;
      MaxY = double.NegativeInfinity;
      foreach (var s in _segments)
      {
        // Segments whose MinX is NaN carry no valid data and are left out of the bounds.
        if (s == null || double.IsNaN(s.MinX)) continue;
        if (s.MinX < MinX) MinX = s.MinX;
        if (s.MaxX > MaxX) MaxX = s.MaxX;
        if (s.MinY < MinY) MinY = s.MinY;
        if (s.MaxY > MaxY) MaxY = s.MaxY;
      }
      // With no valid segment the bounds stay inverted, and are replaced by NaN to mark "no data".
      if (MinX > MaxX) { MinX = double.NaN; MaxX = double.NaN; }
      if (MinY > MaxY) { MinY = double.NaN; MaxY = double.NaN; }
      _discontinuities = ComputeMarkers(_segments, MinY, MaxY);
    }

    private static (double, double, double, double)[] ComputeMarkers(
      CurveGraphSegment[] segments, double minY, double maxY)
    {
      // Reset all per-segment discontinuity flags first.
      for (int i = 0; i < segments.Length; i++)
      {
        if (segments[i] != null)
          segments[i].DiscontinuousAtStart = segments[i].DiscontinuousAtEnd = false;
      }

      (double, double, double, double)[] _discontinuities;

      // Find first and last non-empty segments so the open ends can be flagged.
      int first = -1, last = -1;
      for (int i = 0; i < segments.Length; i++)
      {
        if (segments[i] != null && segments[i].Count > 0) { first = i; break; }
      }
      for (int i = segments.Length - 1; i >= 0; i--)
      {
        if (segments[i] != null && segments[i].Count > 0) { last = i; break; }
      }
      // The open ends of the outermost non-empty segments are always flagged, even with one
      // segment.
      if (first >= 0) segments[first].DiscontinuousAtStart = true;
      if (last >= 0) segments[last].DiscontinuousAtEnd = true;
      // With fewer than two non-empty segments there is nothing to compare, so no gap markers are
      // produced.
      if (first < 0 || last < 0 || first == last) return Array.Empty<(double, double, double, double)>();

      double range = double.IsNaN(minY) ? 0.0 : (maxY - minY);
      // A flat or unknown Y range uses 1, so any jump of 0.005 or more counts as a gap.
      if (!(range > 0.0)) range = 1.0;
      double yThreshold = range * DiscontinuityThreshold;

      var list = new List<(double, double, double, double)>();
      // Empty segments are skipped without resetting prev, so gaps are measured across them to the
      // next non-empty segment.
      CurveGraphSegment prev = null;
      for (int i = 0; i < segments.Length; i++)
      {
        var s = segments[i];
        if (s == null || s.Count == 0) continue;
        if (prev != null)
        {
          var py = prev.LastY;
          var cy = s.FirstY;
          // A NaN at either side never produces a marker. A jump exactly at the threshold does.
          if (!double.IsNaN(py) && !double.IsNaN(cy) && Math.Abs(py - cy) >= yThreshold)
          {
            prev.DiscontinuousAtEnd = true;
            s.DiscontinuousAtStart = true;
            // Each marker is (end x, end y, start x, start y) of the two segments across the gap.
            list.Add((prev.LastX, py, s.FirstX, cy));
          }
        }
        prev = s;
      }
      _discontinuities = list.ToArray();
      return _discontinuities;
    }

    public Color Colour { get; }

    public double MinX { get; }
    public double MaxX { get; }

    public double MinY { get; }
    public double MaxY { get; }

    public int SegmentCount => _segments.Length;

    /// <summary>
    /// Samples the geometry of <paramref name="curve"/> for the given X and Y axes.
    /// <para>For each span, produces a <see cref="CurveGraphSegment"/> by adaptively sampling
    /// the params, refining where the Y value deviates from linear blending, and capping density at 512 samples to
    /// avoid memory issues with large inputs.</para>
    /// </summary>
    /// <param name="curve">
    /// The curve to sample. If null, or the domain is invalid, an empty sequence will be returned.
    /// </param>
    /// <param name="xAxis">
    /// <para>The axis for the X component. <see cref="CurveGraphObject.XAxis.Length"/> uses arc length,
    /// any other value uses the curve parameter.</para>
    /// </param>
    /// <param name="yAxis">
    /// <para>The axis for the Y component. It may be any value from <see cref="CurveGraphObject.YAxis"/></para>
    /// </param>
    /// <param name="yLogarithmic">
    /// <para>Whether to apply log1p to the Y value. </para>
    /// </param>
    /// <param name="colour">The display colour.</param>
    /// <returns>The resulting sequence of <see cref="CurveGraphSegment"/>s</returns>
    public static CurveGraphSequence Sample(
      Curve curve,
      CurveGraphObject.XAxis xAxis,
      CurveGraphObject.YAxis yAxis,
      bool yLogarithmic,
      Color colour)
    {
      if (curve is null) return new CurveGraphSequence(colour, Array.Empty<CurveGraphSegment>());
      var domain = curve.Domain;
      if (!domain.IsValid || domain.IsSingleton)
        return new CurveGraphSequence(colour, Array.Empty<CurveGraphSegment>());

      // A curve reporting zero spans is still sampled as one span.
      int spanCount = Math.Max(1, curve.SpanCount);
      var evaluator = new Evaluator(curve, yAxis, yLogarithmic);
      var segments = new List<CurveGraphSegment>(spanCount);
      for (int i = 0; i < spanCount; i++)
      {
        var spanDomain = curve.SpanDomain(i);
        // Degenerate spans are dropped, so segment indices need not match span indices.
        if (!spanDomain.IsValid || spanDomain.IsSingleton) continue;
        var segment = SampleSpan(curve, spanDomain, xAxis, evaluator);
        if (segment != null) segments.Add(segment);
      }
      return new CurveGraphSequence(colour, segments.ToArray());
    }

    private static CurveGraphSegment SampleSpan(
      Curve curve,
      Interval spanDomain,
      CurveGraphObject.XAxis xMode,
      Evaluator evaluator)
    {
      // Epsilon scales with the span, e.g. a span of length 2 gives 2e-9. A zero-length span falls
      // back to an absolute 1e-12.
      double epsilon = 1e-9 * Math.Abs(spanDomain.Length);
      // Also catches a NaN length, because the comparison is false and epsilon becomes 1e-12.
      if (epsilon <= 0) epsilon = 1e-12;

      double EvaluateInside(double t)
      {
        double tt = t;
        // Parameters are pulled strictly inside the span, so the boundary samples evaluate this
        // span's side of a knot rather than the neighbouring one. Without this, derivative,
        // curvature and torsion jumps between spans would be blurred.
        if (tt <= spanDomain.T0) tt = spanDomain.T0 + epsilon;
        else if (tt >= spanDomain.T1) tt = spanDomain.T1 - epsilon;
        return evaluator.Evaluate(tt);
      }

      var ts = new List<(double t, double yValue)>(InitialSamplesPerSpan + 1);
      for (int i = 0; i <= InitialSamplesPerSpan; i++)
      {
        double t = spanDomain.ParameterAt(i / (double)InitialSamplesPerSpan);
        ts.Add((t, EvaluateInside(t)));
      }

      // y-range estimated over the initial samples
      double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
      // NaN and infinite values are ignored so one bad sample cannot blow up the tolerance.
      foreach (var (_, jj) in ts)
      {
        if (double.IsNaN(jj) || double.IsInfinity(jj)) continue;
        if (jj < lo) lo = jj;
        if (jj > hi) hi = jj;
      }
      double yRange = hi - lo;
      // A flat, empty or infinite range uses 1, so the tolerance becomes the absolute 0.005.
      if (!(yRange > 0) || double.IsInfinity(yRange)) yRange = 1;
      double yTolerance = yRange * RelativeTolerance;

      var output = new List<(double t, double value)>(ts.Count * 2);
      output.Add(ts[0]);
      for (int i = 0; i < ts.Count - 1; i++)
      {
        Refine(EvaluateInside, ts[i], ts[i + 1], MaxSubdivisionDepth, yTolerance, output);
        output.Add(ts[i + 1]);
        // The cap is checked only between initial intervals. Once it is reached, the remaining
        // initial samples are not appended and the span's data ends early.
        if (output.Count >= MaxSamplesPerSpan) break;
      }

      int count = output.Count;
      if (count == 0) return null;

      var xs = new double[count];
      var ys = new double[count];
      if (xMode == CurveGraphObject.XAxis.Length)
      {
        for (var i = 0; i < count; i++)
        {
          // Each sample measures arc length from the domain start, so X stays continuous across
          // spans.
          xs[i] = LengthAt(curve, output[i].t);
          ys[i] = output[i].value;
        }
      }
      else
      {
        for (var i = 0; i < count; i++)
        {
          xs[i] = output[i].t;
          ys[i] = output[i].value;
        }
      }

      return new CurveGraphSegment(xs, ys);
    }

    /// <summary>
    /// Bisect recursively whenever the midpoint Y disagrees with the linear blend of the
    /// endpoint Ys by more than <paramref name="yTolerance"/>.
    /// </summary>
    private static void Refine(
      Func<double, double> yAt,
      (double t, double value) a,
      (double t, double value) b,
      int depthLeft,
      double yTolerance,
      List<(double t, double value)> output)
    {
      if (depthLeft <= 0) return;
      // Shared with the loop in SampleSpan, so refinement stops adding points for the rest of the
      // span.
      if (output.Count >= MaxSamplesPerSpan) return;

      double tMid = 0.5 * (a.t + b.t);
      double valueMid = yAt(tMid);
      double valueBlend = 0.5 * (a.value + b.value);
      // A NaN midpoint or NaN endpoints count as no deviation, so undefined regions are not
      // subdivided further.
      double dev = (double.IsNaN(valueMid) || double.IsNaN(valueBlend))
        ? 0.0 : Math.Abs(valueMid - valueBlend);
      // With depth 6, each initial interval can gain at most 63 midpoints before the per-span cap
      // applies.
      if (dev < yTolerance) return;

      // Left half, then midpoint, then right half, in this order. This keeps output sorted by t,
      // which the segment's x/y arrays rely on.
      Refine(yAt, a, (tMid, valueMid), depthLeft - 1, yTolerance, output);
      output.Add((tMid, valueMid));
      Refine(yAt, (tMid, valueMid), b, depthLeft - 1, yTolerance, output);

    }

    /// <summary>
    /// Computes arc length from the curve's start domain to the given parameter.
    /// </summary>
    private static double LengthAt(Curve curve, double t)
    {
      var domain = curve.Domain;
      // Clamping keeps the interval passed to GetLength inside the domain. The start gives 0 and
      // the end gives the full length.
      if (t <= domain.T0) return 0;
      if (t >= domain.T1) return curve.GetLength();
      return curve.GetLength(new Interval(domain.T0, t));
    }

    public void Draw(
      Context context,
      Pen edge,
      CurveGraphMapping mapping)
    {
      // The dashed pen below is only created when there are gaps to draw.
      if (_segments.Length == 0) return;
      foreach (var s in _segments)
      {
        s?.Draw(context, edge, mapping);
      }

      if (_discontinuities.Length == 0) return;
      // A round-capped 1.5/1.5 dash pen with the edge's brush and thickness. It is disposed after
      // drawing.
      using var gapPen = new Pen(edge.Brush, edge.Thickness)
      {
        LineCap = PenLineCap.Round,
        DashStyle = new DashStyle(0, new float[] { 1.5f, 1.5f })
      };
      for (var i = 0; i < _discontinuities.Length; i++)
      {
        var (from, tov, to, fromv) = _discontinuities[i];
        context.Graphics.DrawLine(gapPen,
          mapping.Map(from, tov),
          mapping.Map(to, fromv));
      }
    }
  }
}
