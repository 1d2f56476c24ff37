using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eto.Drawing;
using Rhino.Geometry;

using Grasshopper.Extensions;

namespace Grasshopper.Imaging.Raycasting.Shapes
{
    /// <summary>
    /// Provides a shape-drawing class for defining 2D, linear paths through space in a variety of possible configurations.
    /// </summary>
    /// <since>2.0</since>
    public sealed class PathShape : Shape
    {
        #region Fields
        /// <summary>
        /// These codes are stored per segment in _segments to record the original order across the
        /// three typed arrays.
        /// </summary>
        const int ArcIndex = 0,
            LineIndex = 1,
            BezierIndex = 2;

        /// <summary>
        /// The n-th occurrence of a kind in this array is the n-th element of that kind's array.
        /// SegmentStart and SegmentEnd rely on this mapping.
        /// </summary>
        readonly Int32[] _segments;
        readonly ArcF[] _arcs;
        readonly LineF[] _lines;
        readonly BezierF[] _beziers;
        #endregion Fields

        #region Constructors

        //Creation

        PathShape(float width, ArcF[] arcs, LineF[] lines, BezierF[] beziers, Int32[] segments)
        {
            Width = width;
            _arcs = arcs;
            _lines = lines;
            _beziers = beziers;
            _segments = segments ?? throw new ArgumentNullException(nameof(segments));
            // With no segments the bounds stay empty rather than inverted min/max values.
            Bounds = Box.Empty;

            if (_segments.Length == 0) return;
            var x0 = double.MaxValue;
            var x1 = double.MinValue;
            var y0 = double.MaxValue;
            var y1 = double.MinValue;

            if (_arcs != null)
                foreach (var arc in _arcs)
                {
                    // Arc and bezier bounds come from their own Bounds, while lines use only their
                    // endpoints. Half the width is added at the end, so the box covers the stroke.
                    var bounds = (Box)arc.Bounds;
                    x0 = Math.Min(x0, bounds.X0);
                    x1 = Math.Max(x1, bounds.X1);
                    y0 = Math.Min(y0, bounds.Y0);
                    y1 = Math.Max(y1, bounds.Y1);
                }
            if (_lines != null)
                foreach (var line in _lines)
                {
                    x0 = Math.Min(x0, Math.Min(line.Start.X, line.End.X));
                    x1 = Math.Max(x1, Math.Max(line.Start.X, line.End.X));
                    y0 = Math.Min(y0, Math.Min(line.Start.Y, line.End.Y));
                    y1 = Math.Max(y1, Math.Max(line.Start.Y, line.End.Y));
                }
            if (_beziers != null)
                foreach (var bezier in _beziers)
                {
                    var bounds = (Box)bezier.Bounds;
                    x0 = Math.Min(x0, bounds.X0);
                    x1 = Math.Max(x1, bounds.X1);
                    y0 = Math.Min(y0, bounds.Y0);
                    y1 = Math.Max(y1, bounds.Y1);
                }

            var half = Math.Max(0.0, 0.5 * width);
            Bounds = new Box(x0 - half, x1 + half, y0 - half, y1 + half);
        }
        /// <summary>
        /// Creates a new, empty PathShape of the specified width.
        /// </summary>
        /// <param name="width">The width in mm to use for calculating intersections with these paths.</param>
        /// <returns>A new PathShape instance that currently contains no segments at all.</returns>
        /// <since>2.0</since>
        public static PathShape CreateEmpty(float width)
        {
            // Each call returns a new empty shape; the shared Empty instance always has zero
            // width.
            return new PathShape(width, null, null, null, new int[0]);
        }
        /// <summary>
        /// Creates a new PathShape of the specified width from a collection of segments.
        /// </summary>
        /// <param name="width">The width in mm to use for calculating intersections with these paths.</param>
        /// <param name="segments">The segments to use for creating the new shape, which must be arcs, lines or beziers.</param>
        /// <returns>A new PathShape instance containing the segments, or <see cref="Empty"/> if there are none.</returns>
        /// <since>2.0</since>
        public static PathShape CreateFromSegments(float width, params object[] segments)
        {
            // For null or empty input the requested width is ignored and the shared zero-width
            // Empty is returned.
            if (segments.IsNullOrEmpty()) return Empty;
            var result = new int[segments.Length];
            // Each typed array is allocated at full length and trimmed after sorting, which costs
            // one pass over the input.
            var arcs = new ArcF[segments.Length];
            var lines = new LineF[segments.Length];
            var beziers = new BezierF[segments.Length];
            var arcIndex = 0;
            var lineIndex = 0;
            var bezierIndex = 0;
            for (var i = 0; i < segments.Length; i++)
            {
                var tier = segments[i];
                // A null entry throws NullReferenceException rather than ArgumentNullException.
                if (tier is null)
                    throw new NullReferenceException("Tier array may not contain nulls.");
                if (tier is ArcF arc)
                {
                    arcs[arcIndex++] = arc;
                    result[i] = ArcIndex;
                }
                else if (tier is LineF line)
                {
                    lines[lineIndex++] = line;
                    result[i] = LineIndex;
                }
                else if (tier is BezierF bezier)
                {
                    beziers[bezierIndex++] = bezier;
                    result[i] = BezierIndex;
                }
                else
                    throw new ArgumentException("Tier array may only contain arcs, lines and beziers.");
            }
            // A kind with no segments is stored as null, not as an empty array, which is why every
            // reader checks for null.
            if (arcIndex == 0)
                arcs = null;
            else
                Array.Resize(ref arcs, arcIndex);
            if (lineIndex == 0)
                lines = null;
            else
                Array.Resize(ref lines, lineIndex);
            if (bezierIndex == 0)
                beziers = null;
            else
                Array.Resize(ref beziers, bezierIndex);
            return new PathShape(width, arcs, lines, beziers, result);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the count of segments in this path.
        /// </summary>
        public int SegmentCount => _segments.Length;
        /// <summary>
        /// Gets the count of arcs in this path.
        /// </summary>
        public int ArcCount => _segments.Count(i => i == ArcIndex);
        /// <summary>
        /// Gets the count of lines in this path.
        /// </summary>
        public int LineCount => _segments.Count(i => i == LineIndex);
        /// <summary>
        /// Gets the count of beziers in this path.
        /// </summary>
        public int BezierCount => _segments.Count(i => i == BezierIndex);
        /// <summary>
        /// Gets the Point value where the indexed segment begins.
        /// </summary>
        /// <param name="index">THe index of the target segment.</param>
        /// <returns>A PointF instance.</returns>
        public PointF SegmentStart(int index)
        {
            // The counting loop turns a global segment index into an index within its typed array,
            // which costs O(index) on each call.
            var kind = _segments[index];
            var count = 0;
            for (var i = 0; i < index; i++)
                if (_segments[i] == kind)
                    count++;
            switch (kind)
            {
                case ArcIndex:
                    var arc = _arcs[count];
                    // Arc start and sweep are passed to PointAt, so the end point is at Start +
                    // Sweep.
                    return arc.PointAt(arc.Start);
                case LineIndex:
                    return _lines[count].Start;
                case BezierIndex:
                    return _beziers[count].P0;
                default:
                    throw new InvalidCastException("Unrecognised path segment type.");
            }
        }
        /// <summary>
        /// Gets the Point value where the indexed segment ends.
        /// </summary>
        /// <param name="index">THe index of the target segment.</param>
        /// <returns>A PointF instance.</returns>
        public PointF SegmentEnd(int index)
        {
            var kind = _segments[index];
            var count = 0;
            for (var i = 0; i < index; i++)
                if (_segments[i] == kind)
                    count++;
            switch (kind)
            {
                case ArcIndex:
                    var arc = _arcs[count];
                    return arc.PointAt(arc.Start + arc.Sweep);
                case LineIndex:
                    return _lines[count].End;
                case BezierIndex:
                    return _beziers[count].P3;
                default:
                    throw new InvalidCastException("Unrecognised path segment type.");
            }
        }
        /// <summary>
        /// Gets the bounding box of this PathShape.
        /// </summary>
        /// <value>A <see cref="Box"/> value that indicates an axis-aligned bounding box for this path shape.</value>
        /// <since>2.0</since>
        public override Box Bounds { get; }
        /// <summary>
        /// Gets the width in mm to use for calculating intersections with these paths.
        /// </summary>
        /// <value>A float value indicating the width in mm to use for this path shape.</value>
        /// <since>2.0</since>
        public float Width { get; }
        /// <summary>
        /// Returns true if this path shape is closed, false otherwise.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                // The closed test uses a 0.001 tolerance, while Close uses 1e-6. A path with a gap
                // between the two can report not closed and still be returned unchanged by Close.
                if (SegmentCount == 0) return false;
                var start = SegmentStart(0);
                var end = SegmentEnd(SegmentCount - 1);
                return start.Distance(end) < 0.001;
            }
        }
        /// <summary>
        /// Returns a new PathShape instance with an additional line connecting the last segment and the first segment.
        /// Ignores closed path segments.
        /// </summary>
        /// <returns>A new PathShape instance.</returns>
        public PathShape Close()
        {
            if (SegmentCount == 0) return this;
            var start = SegmentStart(0);
            var end = SegmentEnd(SegmentCount - 1);
            if (start.Distance(end) < 1e-6)
                return this;
            // The closing line runs from the last end to the first start, so the path keeps going
            // in one direction.
            return AddSegment(new LineF(end, start));
        }
        /// <summary>
        /// Modifies the width in mm of this PathShape.
        /// </summary>
        /// <param name="width">The width in mm of this shape.</param>
        /// <returns>A new PathShape instance with the specified width.</returns>
        /// <since>2.0</since>
        public PathShape ModifyWidth(float width)
        {
            if (Width.Equals(width)) return this;
            // The segment arrays are shared with the new instance; this is fine because nothing
            // here changes them after construction.
            return new PathShape(width, _arcs, _lines, _beziers, _segments);
        }
        /// <summary>
        /// Adds a new circular segment to a PathShape instance.
        /// </summary>
        /// <param name="circle">The circle to use for the new circular segment.</param>
        /// <returns>A new PathShape instance.</returns>
        /// <since>2.0</since>
        public PathShape AddSegment(CircleF circle)
        {
            // A full circle is stored as an arc with a 360-degree sweep.
            var arc = new ArcF(circle, 0.0f, 360.0f);
            return AddSegment(arc);
        }
        /// <summary>
        /// Adds a new arc segment to a PathShape instance.
        /// </summary>
        /// <param name="arc">The arc to use for the new arc segment.</param>
        /// <returns>A new PathShape instance.</returns>
        /// <since>2.0</since>
        public PathShape AddSegment(ArcF arc)
        {
            // Degenerate segments are dropped and the same instance is returned, so segment counts
            // do not always grow by one.
            if (arc.Sweep.Equals(0.0f)) return this;
            var arcs = _arcs?.Insert(_arcs.Length, arc) ?? new ArcF[] { arc };
            // _segments is never null, so it needs no fallback, unlike the typed arrays.
            var segments = _segments.Insert(_segments.Length, ArcIndex);
            return new PathShape(Width, arcs, _lines, _beziers, segments);
        }
        /// <summary>
        ///  <para>Adds a new line segment to a PathShape instance.</para>
        ///  <see cref="LineF"/>
        /// </summary>
        /// <param name="line">The line to use for the new line segment.</param>
        /// <returns>A new PathShape instance.</returns>
        /// <since>2.0</since>
        public PathShape AddSegment(LineF line)
        {
            if (line.IsZero) return this;
            var lines = _lines?.Insert(_lines.Length, line) ?? new LineF[] { line };
            var segments = _segments.Insert(_segments.Length, LineIndex);
            return new PathShape(Width, _arcs, lines, _beziers, segments);
        }
        /// <summary>
        ///  <para>Adds a new bezier segment to a PathShape instance.</para>
        ///  <see cref="BezierF"/>
        /// </summary>
        /// <param name="bezier">The bezier to use for the new bezier segment.</param>
        /// <returns>A new PathShape instance.</returns>
        /// <since>2.0</since>
        public PathShape AddSegment(BezierF bezier)
        {
            if (bezier.Bounds.IsEmpty) return this;
            var beziers = _beziers?.Insert(_beziers.Length, bezier) ?? new BezierF[] { bezier };
            var segments = _segments.Insert(_segments.Length, BezierIndex);
            return new PathShape(Width, _arcs, _lines, beziers, segments);
        }
        /// <summary>
        /// Returns true if a point lies inside or on the boundary of this shape.
        /// </summary>
        /// <param name="x">The X coordinate of the point to test.</param>
        /// <param name="y">The Y coordinate of the point to test.</param>
        /// <returns>True if the point is coincident with the shape, false otherwise.</returns>
        /// <since>2.0</since>
        public override bool IsCoincident(double x, double y)
        {
            if (SegmentCount == 0) return false;
            // Width is the full stroke, so a point is inside when it lies within half the width of
            // any segment.
            var width = 0.5f * Width;
            if (width <= 0.0f) return false;
            // Coordinates are narrowed to float to match the segment types, and precision is lost
            // for large values.
            var here = new PointF((float)x, (float)y);
            if (_lines != null)
                for (var i = 0; i < _lines.Length; i++)
                    if (_lines[i].ClosestPoint(here, true).Distance(here) <= width)
                        return true;
            if (_arcs != null)
                for (var i = 0; i < _arcs.Length; i++)
                    if (_arcs[i].Distance(here) <= width)
                        return true;
            if (_beziers != null)
                for (var i = 0; i < _beziers.Length; i++)
                    if (_beziers[i].Distance(here) <= width)
                        return true;
            return false;
        }
        /// <summary>
        /// Determine box position with respect to this path shape : <see cref="Overlap"/>
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public override Overlap Overlap(Box box)
        {
            // Every box is reported as Partial, even one far outside the bounds, so callers always
            // fall back to testing points.
            return Overlap.Partial;
        }
        /// <summary>
        /// Gets an empty path shape with a zero width.
        /// </summary>
        /// <since>2.0</since>
        public static PathShape Empty { get; } = new PathShape(0.0f, null, null, null, new int[0]);
        #endregion Methods
    }
}
