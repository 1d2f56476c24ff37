using System.Diagnostics.Contracts;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Encapsulates a biarc segment.
/// </summary>
public sealed class BiArcSegment
{
  /// <summary>
  /// A configuration for no segment at all.
  /// </summary>
  public static BiArcSegment Unset => new(Line.Unset);

  /// <summary>
  /// Initialises a linear BiArcSegment.
  /// </summary>
  public BiArcSegment(Line line)
  {
    IsArc  = false;
    // An invalid line leaves both flags false, making the segment invalid, as Unset does.
    IsLine = line.IsValid;
    Line   = line;
    Arc    = Arc.Unset;
  }

  /// <summary>
  /// Initialises an arc-based BiArcSegment.
  /// </summary>
  public BiArcSegment(Arc arc)
  {
    IsArc  = arc.IsValid;
    IsLine = false;
    Arc    = arc;
    // Line always holds the chord, so Pa and Pb work for arcs as well.
    Line   = new Line(arc.StartPoint, arc.EndPoint);
  }

  /// <summary>
  /// Initialises a BiArcSegment.
  /// Automatically determines whether the shape should be an arc or a line,
  /// depending on how parallel the provided tangent vector is to the 
  /// imaginary AB line. 
  /// </summary>
  public BiArcSegment(Point3d a, Point3d b, Vector3d tangentAtA)
  {
    IsArc  = false;
    IsLine = false;
    Arc    = Arc.Unset;
    Line   = new Line(a, b);
    // A missing or tiny tangent leaves the segment invalid, with only the chord set.
    if (!tangentAtA.IsValid || tangentAtA.IsTiny(1e-32))
      return;
    var ht = b - a;
    // IsParallelTo returns 0 for not parallel, 1 for parallel and -1 for antiparallel;
    // antiparallel leaves the segment invalid because no arc leaves along the tangent back away
    // from b.
    switch (ht.IsParallelTo(tangentAtA, 1e-8))
    {
      case 0:
        IsArc = true;
        Arc   = new Arc(a, tangentAtA, b);
        return;
      case 1:
        IsLine = true;
        return;
    }
  }

  /// <summary>
  /// True if this segment holds an arc.
  /// </summary>
  public bool IsArc { get; }

  /// <summary>
  /// True if this segment holds a line.
  /// </summary>
  public bool IsLine { get; }

  /// <summary>
  /// True if this segment is a valid arc or line segment.
  /// </summary>
  public bool IsValid => IsArc || IsLine;

  /// <summary>
  /// The primary arc of this segment, if it's an arc at all.
  /// </summary>
  public Arc Arc { get; }
  
  /// <summary>
  /// The primary line of this segment, if it's a line at all.
  /// </summary>
  public Line Line { get; }

  /// <summary>
  /// The shape that makes up this segment.
  /// </summary>
  public object? Shape
  {
    get
    {
      if (IsArc)
        return Arc;
      if (IsLine)
        return Line;
      return null;
    }
  }

  /// <summary>
  /// Samples the segment at a specific location.
  /// </summary>
  /// <param name="t">The sampling location, between 0 and 1.</param>
  public Point3d Evaluate(double t) =>
    IsLine
      ? Line.PointAt(t)
      : IsArc
        ? Arc.PointAt(Arc.AngleDomain.ParameterAt(t))
        : Point3d.Unset;

  /// <summary>
  /// The first point.
  /// </summary>
  public Point3d Pa => Line.From;

  /// <summary>
  /// The second point.
  /// </summary>
  public Point3d Pb => Line.To;

  /// <summary>
  /// The tangent on the first point.
  /// </summary>
  public Vector3d Ta => IsLine ? Line.UnitTangent : Arc.TangentAt(Arc.AngleDomain.T0);

  /// <summary>
  /// The tangent on the second point.
  /// </summary>
  public Vector3d Tb => IsLine ? Line.UnitTangent : Arc.TangentAt(Arc.AngleDomain.T1);

  /// <summary>
  /// The length of this segment.
  /// </summary>
  public double Length => IsLine ? Line.Length : Arc.Length;
  
  /// <summary>
  /// Reverses the direction of this segment.
  /// </summary>
  [Pure]
  public BiArcSegment Reverse()
  {
    if (IsLine)
      return new BiArcSegment(new Line(Line.To, Line.From));
    var arc = Arc;
    // Arc is a struct, so reversing the local copy leaves this segment unchanged.
    arc.Reverse();
    return new BiArcSegment(arc);
  }

  /// <summary>
  /// Converts to a curve.
  /// </summary>
  public Curve? ToCurve() =>
    IsLine
      ? new LineCurve(Line)
      : IsArc
        ? new ArcCurve(Arc)
        : null;

  /// <summary>
  /// Appends to a polyline.
  /// </summary>
  public void Append(PolyCurve curve)
  {
    if (IsLine)
    {
      // Zero-length pieces are skipped so the polycurve gets no degenerate segments.
      if (Line.Length > 1e-32)
        curve.Append(Line);
      return;
    }
    if (Arc.Radius <= 1e-32)
      return;
    if (Arc.Length > 1e-32)
      curve.Append(Arc);
  }
}
