using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shapes
{
  /// <summary>
  /// A shape that represents a path composed of straight lines, arcs and/or bezier curves.
  /// The included curve types are much more limited than <see cref="Rhino.Geometry.Curve"/>
  /// within Rhino, however the types of curve used here have been thoroughly optimised for
  /// speed and are thread safe.
  /// </summary>
  public sealed class PathShape : Shape
  {
    /// <summary>
    /// An empty path shape.
    /// </summary>
    public static PathShape Empty { get; } = new PathShape(0f, null, null, null, Array.Empty<int>());

    /// <summary>
    /// Create a new empty path shape.
    /// </summary>
    /// <param name="width">Width of the path.</param>
    public static PathShape CreateEmpty(float width)
    {
      // An empty path of any width contains no points, because IsCoincident checks the segment
      // count first.
      return new PathShape(width, null, null, null, new int[0]);
    }

    /// <summary>
    /// Create a new path shape from a series of shape segments.
    /// </summary>
    /// <param name="width">Width of the path.</param>
    /// <param name="segments">
    /// Array of segments. This array may contain <see cref="ArcF"/>,
    /// <see cref="LineF"/> and <see cref="BezierF"/> instances but Nulls are not permitted.
    /// </param>
    public static PathShape CreateFromSegments(float width, params object[] segments)
    {
      // A null or empty list shares the single Empty instance instead of allocating a new path.
      if (segments.IsNullOrEmpty())
        return Empty;

      // The segment kinds are recorded in input order, while each kind is packed into its own
      // array; the n-th segment of a kind is found by counting earlier entries of that kind.
      var tiers = new int[segments.Length];
      var arcs = new ArcF[segments.Length];
      var lines = new LineF[segments.Length];
      var beziers = new BezierF[segments.Length];
      int aI = 0;
      int lI = 0;
      int bI = 0;
      for (int i = 0; i < segments.Length; i++)
      {
        var seg = segments[i];
        if (seg == null)
          throw new NullReferenceException("Tier array may not contain nulls.");
        if (seg is ArcF arc)
        {
          arcs[aI++] = arc;
          tiers[i] = ArcIndex;
        }
        else if (seg is LineF line)
        {
          lines[lI++] = line;
          tiers[i] = LineIndex;
        }
        else if (seg is BezierF bez)
        {
          beziers[bI++] = bez;
          tiers[i] = BezierIndex;
        }
        else throw new ArgumentException("Tier array may only contain arcs, lines and beziers.");
      }
      // Unused kinds are stored as null rather than as empty arrays, and every reader checks for
      // null before iterating.
      if (aI == 0) arcs = null; else Array.Resize(ref arcs, aI);
      if (lI == 0) lines = null; else Array.Resize(ref lines, lI);
      if (bI == 0) beziers = null; else Array.Resize(ref beziers, bI);
      return new PathShape(width, arcs, lines, beziers, tiers);
    }

    const int ArcIndex = 0;
    const int LineIndex = 1;
    const int BezierIndex = 2;

    private PathShape(float width, ArcF[] arcs, LineF[] lines, BezierF[] beziers, int[] segments)
    {
      Width = width;
      _arcs = arcs;
      _lines = lines;
      _beziers = beziers;
      _segments = segments ?? throw new ArgumentNullException(nameof(segments));

      // Without segments the bounds stay empty; otherwise the min and max values are seeded with
      // sentinels that the first segment replaces.
      Bounds = Box.Empty;
      if (_segments.Length != 0)
      {
        double x0 = double.MaxValue;
        double x1 = double.MinValue;
        double y0 = double.MaxValue;
        double y1 = double.MinValue;
        if (_arcs != null)
        {
          foreach (var arc in _arcs)
          {
            var bb = (Box)arc.Bounds;
            x0 = Math.Min(x0, bb.X0);
            x1 = Math.Max(x1, bb.X1);
            y0 = Math.Min(y0, bb.Y0);
            y1 = Math.Max(y1, bb.Y1);
          }
        }
        if (_lines != null)
        {
          foreach (var line in _lines)
          {
            // Lines are bounded by their endpoints directly, without calling a bounds property.
            x0 = Math.Min(x0, Math.Min(line.Start.X, line.End.X));
            x1 = Math.Max(x1, Math.Max(line.Start.X, line.End.X));
            y0 = Math.Min(y0, Math.Min(line.Start.Y, line.End.Y));
            y1 = Math.Max(y1, Math.Max(line.Start.Y, line.End.Y));
          }
        }
        if (_beziers != null)
        {
          foreach (var bezier in _beziers)
          {
            var bb = (Box)bezier.Bounds;
            x0 = Math.Min(x0, bb.X0);
            x1 = Math.Max(x1, bb.X1);
            y0 = Math.Min(y0, bb.Y0);
            y1 = Math.Max(y1, bb.Y1);
          }
        }
        var half = Math.Max(0.0, 0.5 * width);
        Bounds = new Box(x0 - half, x1 + half, y0 - half, y1 + half);
      }
    }

    /// <summary>The number of segments that make up this path.</summary>
    public int SegmentCount => _segments.Length;

    /// <summary>
    /// How many arcs are within this path.
    /// </summary>
    public int ArcCount => _segments.Count(i => i == ArcIndex);

    /// <summary>
    /// How many lines are within this path.
    /// </summary>
    public int LineCount => _segments.Count(i => i == LineIndex);

    /// <summary>
    /// How many bezier curves are within this path.
    /// </summary>
    public int BezierCount => _segments.Count(i => i == BezierIndex);

    public PointF SegmentStart(int index)
    {
      // The lookup is linear in index, so walking all segments this way is quadratic in the
      // segment count.
      var tier = _segments[index];
      int sub = 0;
      for (int i = 0; i < index; i++)
        if (_segments[i] == tier)
          sub++;
      switch (tier)
      {
        case ArcIndex:
          var arc = _arcs[sub];
          return arc.PointAt(arc.Start);
        case LineIndex:
          return _lines[sub].Start;
        case BezierIndex:
          return _beziers[sub].P0;
        default:
          throw new InvalidCastException("Unrecognised path segment type.");
      }
    }

    public PointF SegmentEnd(int index)
    {
      var tier = _segments[index];
      int sub = 0;
      for (int i = 0; i < index; i++)
        if (_segments[i] == tier)
          sub++;
      switch (tier)
      {
        case ArcIndex:
          var arc = _arcs[sub];
          // Arc angles use the same units as the constructor, which builds a full circle from 0
          // and 360, so the end lies at Start plus Sweep.
          return arc.PointAt(arc.Start + arc.Sweep);
        case LineIndex:
          return _lines[sub].End;
        case BezierIndex:
          return _beziers[sub].P3;
        default:
          throw new InvalidCastException("Unrecognised path segment type.");
      }
    }

    /// <summary>
    /// Check if a point is within (possibly on the boundary of) the shape.
    /// </summary>
    /// <param name="x">X coordinate of the point to check.</param>
    /// <param name="y">Y coordinate of the point to check.</param>
    /// <returns>
    /// <see langword="true"/> if the point is within the shape; otherwise <see langword="false"/>.
    /// </returns>
    public override bool IsCoincident(double x, double y)
    {
      if (SegmentCount == 0)
        return false;
      // The path is a stroke of half the width on either side of each segment; zero or negative
      // width contains nothing.
      float radius = 0.5f * Width;
      if (radius <= 0f)
        return false;

      //Check on lines
      var pt = new PointF((float)x, (float)y);
      if (_lines != null)
        for (int i = 0; i < _lines.Length; i++)
          if (_lines[i].ClosestPoint(pt, true).Distance(pt) <= radius)
            return true;
      if (_arcs != null)
        for (int i = 0; i < _arcs.Length; i++)
          if (_arcs[i].Distance(pt) <= radius)
            return true;
      if (_beziers != null)
        for (int i = 0; i < _beziers.Length; i++)
          if (_beziers[i].Distance(pt) <= radius)
            return true;

      return false;
    }

    /// <summary>
    /// Check whether a box is within, outside or on the boundary of this shape.
    /// </summary>
    /// <param name="box">Box to check.</param>
    public override Overlap Overlap(Box box) => Grasshopper2.Imaging.Raycasting.Overlap.Partial;

    /// <summary>Gets a box enclosing the bounding box of this shape.</summary>
    public override Box Bounds { get; }

    /// <summary>Gets the width of this path.</summary>
    public float Width { get; }

    /// <summary>
    /// Returns <see langword="true"/> if this path's end and start points are the same point,
    /// otherwise <see langword="false"/>.
    /// </summary>
    public bool IsClosed
    {
      get
      {
        if (SegmentCount == 0)
          return false;
        var start = SegmentStart(0);
        var end = SegmentEnd(SegmentCount - 1);
        // The closed test uses a 0.001 tolerance while Close uses 1e-6, so a path within those
        // distances reports closed yet still gets a closing line.
        return start.Distance(end) < 0.001;
      }
    }

    /// <summary>
    /// Closes this path. If <see cref="IsClosed"/> is <see langword="true"/>, then
    /// this method has no effect. This will not close any unconnected arcs or curves.
    /// </summary>
    public PathShape Close()
    {
      if (SegmentCount == 0)
        return this;
      var st = SegmentStart(0);
      var en = SegmentEnd(SegmentCount - 1);
      if (st.Distance(en) < 1e-6)
        return this; //Already closed.
      return AddSegment(new LineF(en, st));
    }

    /// <summary>Create a new path with a different width.</summary>
    /// <param name="width">New width to use.</param>
    /// <returns>PathShape.</returns>
    public PathShape ModifyWidth(float width)
    {
      if (Width.Equals(width))
        return this;
      // Segment arrays are shared with the new instance; this works only because no instance ever
      // mutates them.
      return new PathShape(width, _arcs, _lines, _beziers, _segments);
    }

    public PathShape AddSegment(CircleF circle)
    {
      var arc = new ArcF(circle, 0f, 360f);
      return AddSegment(arc);
    }

    /// <summary>
    /// Add another path segment to this path.
    /// </summary>
    /// <param name="arc">Arc to add.</param>
    public PathShape AddSegment(ArcF arc)
    {
      // Zero-sweep arcs, zero-length lines and beziers with empty bounds are dropped, and the same
      // instance is returned.
      if (arc.Sweep.Equals(0))
        return this; //No point adding arcs that do not move.

      // When the path had no arcs, the new single-element array is used as is; otherwise a copy
      // with the arc appended replaces it.
      ArcF[] arcs = this._arcs ?? new[] { arc };
      if (_arcs != null)
        arcs = _arcs.Insert(_arcs.Length, arc);
      var newSeg = _segments.Insert(_segments.Length, ArcIndex);
      return new PathShape(Width, arcs, _lines, _beziers, newSeg);
    }
    /// <summary>
    /// Add another path segment to this path.
    /// </summary>
    /// <param name="line">Line to add.</param>
    public PathShape AddSegment(LineF line)
    {
      if (line.IsZero)
        return this; //No point adding lines of zero length.

      LineF[] lines = this._lines ?? new[] { line };
      if (_lines != null)
        lines = _lines.Insert(_lines.Length, line);
      var newSeg = _segments.Insert(_segments.Length, LineIndex);
      return new PathShape(Width, _arcs, lines, _beziers, newSeg);
    }
    /// <summary>
    /// Add another path segment to this path.
    /// </summary>
    /// <param name="bezier">Bezier to add.</param>
    public PathShape AddSegment(BezierF bezier)
    {
      if (bezier.Bounds.IsEmpty)
        return this; //No point adding beziers that do not move

      BezierF[] beziers = this._beziers ?? new[] { bezier };
      if (_beziers != null)
        beziers = _beziers.Insert(_beziers.Length, bezier);
      var newSeg = _segments.Insert(_segments.Length, BezierIndex);
      return new PathShape(Width, _arcs, _lines, beziers, newSeg);
    }

    private readonly int[] _segments;
    private readonly ArcF[] _arcs;
    private readonly LineF[] _lines;
    private readonly BezierF[] _beziers;
  }
}
