using System;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

// One segment of a region's outline: a span of a source curve, a whole source
// curve, an arc, or a whole circle.
internal readonly struct PlanSegment {
  // A span of a curve runs from T0 to T1; `wraps` says it goes forward across
  // the seam. An arc is given by its centre, radius and three of its points.
  PlanSegment(bool isArc, int curve, double t0, double t1, bool whole,
              Point2d centre, double radius, Point2d start, Point2d mid,
              Point2d end, int touchesA, int touchesB, bool wraps = false)
  {
    IsArc = isArc;
    Curve = curve;
    T0 = t0;
    T1 = t1;
    Wraps = wraps;
    Whole = whole;
    Centre = centre;
    Radius = radius;
    Start = start;
    Mid = mid;
    End = end;
    TouchesA = touchesA;
    TouchesB = touchesB;
  }

  /// <summary>
  /// A span lies on a single curve, so both of its touch indices are that curve.
  /// </summary>
  public static PlanSegment Span(
    int curve, double t0, double t1, bool wraps, Point2d start, Point2d end
  ) => new(false, curve, t0, t1, false, default, 0, start, default, end, curve, curve, wraps);

  // A whole curve, as the source gave it.
  public static PlanSegment WholeCurve(int curve)
    => new(false, curve, 0, 0, true, default, 0, default, default, default,
           curve, curve);

  /// <summary>
  /// Arcs and circles use -1 for Curve, meaning no source curve.
  /// </summary>
  public static PlanSegment Arc(
    Point2d centre, double radius, Point2d start, Point2d mid, Point2d end,
    int touchesA, int touchesB
  ) => new(true, -1, 0, 0, false, centre, radius, start, mid, end, touchesA, touchesB);

  /// <summary>
  /// A whole circle needs only its centre and radius; the start, middle and end points stay at
  /// default.
  /// </summary>
  public static PlanSegment WholeCircle(
    Point2d centre, double radius, int touchesA, int touchesB
  ) => new(true, -1, 0, 0, true, centre, radius, default, default, default,
           touchesA, touchesB);

  public bool IsArc { get; }
  public int Curve { get; }
  public double T0 { get; }
  public double T1 { get; }
  public bool Wraps { get; }
  public bool Whole { get; }
  public Point2d Centre { get; }
  public double Radius { get; }
  public Point2d Start { get; }
  public Point2d Mid { get; }
  public Point2d End { get; }
  public int TouchesA { get; }
  public int TouchesB { get; }

  public override string ToString() => IsArc
    ? (Whole
      ? $"Circle(c={Centre}, r={Radius:F3})"
      : $"Arc(c={Centre}, r={Radius:F3}, {Start}->{End})")
    : (Whole
      ? $"Curve({Curve})"
      : $"Span({Curve}, {T0:F3}..{T1:F3}{(Wraps ? " across seam" : "")})");
}
