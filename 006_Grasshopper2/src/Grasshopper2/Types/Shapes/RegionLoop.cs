using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// A segment of a <see cref="RegionLoop"/>. A segment is either a piece of a region curve
  /// or a fillet arc (with <see cref="SourceCurve"/> = -1).
  /// </summary>
  public readonly struct RegionSegment
  {
    /// <summary>
    /// Piece segments store their source index as both touch indices; fillets store -1 as source
    /// and name the two touched indices.
    /// </summary>
    private RegionSegment(Curve geometry, bool isFillet, int source, Interval domain, Arc fillet, int touchesA, int touchesB)
    {
      Geometry = geometry;
      IsFillet = isFillet;
      SourceCurve = source;
      SourceDomain = domain;
      Fillet = fillet;
      TouchesA = touchesA;
      TouchesB = touchesB;
    }

    internal static RegionSegment FromCurve(Curve piece, int source, Interval domain)
      => new RegionSegment(piece, false, source, domain, Arc.Unset, source, source);

    internal static RegionSegment FromArc(Arc arc, int touchesA, int touchesB)
      => new RegionSegment(new ArcCurve(arc), true, -1, Interval.Unset, arc, touchesA, touchesB);

    /// <summary>
    /// A full circle becomes a closed fillet whose arc spans 2π.
    /// </summary>
    internal static RegionSegment FromCircle(Circle circle, int touchesA, int touchesB)
      => new RegionSegment(new ArcCurve(circle), true, -1, Interval.Unset, new Arc(circle, System.Math.PI * 2.0), touchesA, touchesB);

    /// <summary>The geometry of the segment.</summary>
    public Curve Geometry { get; }

    /// <summary>Whether this segment is a fillet rather than a curve piece.</summary>
    public bool IsFillet { get; }

    /// <summary>The index of the source curve of this piece, or -1 for a fillet.</summary>
    public int SourceCurve { get; }

    /// <summary>The domain of this piece within its source curve (<see cref="Interval.Unset"/>
    /// for a fillet).</summary>
    public Interval SourceDomain { get; }

    /// <summary>The arc geometry of a fillet (<see cref="Arc.Unset"/> for a piece).</summary>
    public Arc Fillet { get; }

    /// <summary>The index this segment touches on its a-side.</summary>
    public int TouchesA { get; }

    /// <summary>The index this segment touches on its b-side.</summary>
    public int TouchesB { get; }
  }

  /// <summary>
  /// One loop of a <see cref="Region"/>, made of segments in order along the chain.
  /// </summary>
  public sealed class RegionLoop
  {
    internal RegionLoop(bool isHole, int outer, RegionSegment[] segments)
    {
      IsHole = isHole;
      Outer = outer;
      Segments = segments;
    }

    /// <summary>True if this loop is a hole; false if it is an outer boundary.</summary>
    public bool IsHole { get; }

    /// <summary>The index of the region curve associated with this loop.</summary>
    internal int Outer { get; }

    /// <summary>The segments of the loop, in order along the chain.</summary>
    public RegionSegment[] Segments { get; }

    /// <summary>The loop as a <see cref="PolyCurve"/>.</summary>
    public PolyCurve ToPolyCurve()
    {
      // Segments are appended in stored order; the result is only continuous if consecutive
      // segments meet end to start.
      var result = new PolyCurve();
      foreach (var segment in Segments)
        result.Append(segment.Geometry);
      return result;
    }
  }
}
