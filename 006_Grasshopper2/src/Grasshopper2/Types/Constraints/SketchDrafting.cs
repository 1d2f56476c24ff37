using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Where the pending clicks of a drawing <see cref="SketchTool"/> have got to. A line keeps two endpoints,
/// a circle a centre and a point on its rim, an arc a centre, a start and an end, a bend its two ends and a
/// point it passes through, and any of those may be a <see cref="SketchSnap"/> — a drawn point the click
/// landed on. A guide keeps none: one click puts it down.
/// <para>
/// <b>Shift</b> locks a line's end to an axis from its start, see <see cref="Ortho"/>.
/// </para>
/// </summary>
internal sealed class SketchDrafting
{
    readonly double _maxBulge;
    readonly List<SketchSnap> _pending = new();

    public SketchDrafting(SolveOptions options)
    {
        _maxBulge = options.MaxBulge;
    }

    public SketchTool Tool
    {
        get => _tool;
        set
        {
            _tool = value;
            // Changing tool drops half-drawn clicks, since their count means something different
            // for another shape.
            _pending.Clear();
        }
    }
    SketchTool _tool;

    public IReadOnlyList<SketchSnap> Pending => _pending;

    public bool HasPending => _pending.Count > 0;

    public void Clear() => _pending.Clear();

    /// <summary>
    /// The line a guide draws, or <c>null</c> when the tool is no guide and a click is a construction's
    /// point.
    /// </summary>
    public GuideAxis? GuideAxis => _tool switch
    {
        SketchTool.HorizontalGuide => Consol.GuideAxis.Horizontal,
        SketchTool.VerticalGuide => Consol.GuideAxis.Vertical,
        _ => null
    };

    /// <summary>The shape a corner tool cuts into one this deep at every corner, or nothing.</summary>
    public static CornerCut? CutFor(SketchTool tool) => tool switch
    {
        SketchTool.Arc => CornerCut.Arc,
        SketchTool.Bend => CornerCut.Bend,
        SketchTool.Line => CornerCut.Chamfer,
        _ => null
    };

    /// <summary>
    /// Locks the line's end to the dominant axis from its start — the snapping <c>_Ortho</c> does. An end
    /// that sits on a drawn point is left where it is. Returns <c>null</c> when ortho does not apply, else
    /// whether the lock is horizontal.
    /// </summary>
    public bool? Ortho(bool shift, ref SketchSnap at)
    {
        // Ortho applies only to a line's second click, once its start is pending.
        if (!shift || _tool != SketchTool.Line || _pending.Count != 1)
        {
            return null;
        }

        var start = _pending[0];
        var (x, y) = LockToAxis((start.X, start.Y), (at.X, at.Y), out bool horizontal);
        if (at.Point is null)
        {
            // A free end takes the locked place; one on a drawn point keeps its own, so the
            // relation added later does the aligning.
            at = new SketchSnap(x, y, null);
        }

        return horizontal;
    }

    /// <summary>
    /// The cursor locked to the dominant axis from <paramref name="start"/>, and which axis — the snapping
    /// <c>_Ortho</c> does. Ties go horizontal.
    /// </summary>
    public static (double X, double Y) LockToAxis((double X, double Y) start,
        (double X, double Y) at, out bool horizontal)
    {
        // Ties go horizontal: a cursor at (3, 3) from (0, 0) has equal offsets and locks to (3,
        // 0).
        horizontal = Math.Abs(at.X - start.X) >= Math.Abs(at.Y - start.Y);
        return horizontal ? (at.X, start.Y) : (start.X, at.Y);
    }

    /// <summary>
    /// Records a click and, once the shape is complete, adds its construction to the sketch and resets.
    /// Returns <c>null</c> while the shape is still short of its points, so a line's first click only
    /// anchors its end. A line drawn with ortho also gets a horizontal or vertical relation.
    /// </summary>
    public Sketch? Add(Sketch sketch, SketchSnap at, bool shift)
    {
        // Ortho runs before the duplicate test, so a locked end landing on the start is refused
        // like any other repeat.
        bool? ortho = Ortho(shift, ref at);

        // A click where one already landed adds nothing — a second endpoint on the first would beget a
        // zero-length line and a point welded to itself, and a circle there a degenerate circle.
        if (_pending.Any(earlier => SamePlace(earlier, at)))
        {
            return null;
        }

        _pending.Add(at);
        Sketch? done;
        switch (_tool)
        {
            case SketchTool.Point:
                // A click on an existing point adds nothing and the pending list still clears, so
                // the tool waits for a fresh click.
                done = at.Point is null ? Place(sketch, at, out _) : null;
                break;

            // With fewer clicks than the shape needs, the case guards fail, control falls to the
            // default and the click stays pending.
            case SketchTool.Line when _pending.Count == 2:
                sketch = Place(sketch, _pending[0], out var from);
                sketch = Place(sketch, at, out var to);
                // Both ends are placed before the line, so a snapped end reuses its point and the
                // line joins what it landed on.
                sketch = sketch.AddLine(from, to, out var draft);
                if (ortho is { } horizontal)
                {
                    sketch = horizontal
                        ? sketch.Add(new Horizontal(draft))
                        : sketch.Add(new Vertical(draft));
                }

                done = sketch;
                break;

            case SketchTool.Circle when _pending.Count == 2:
                double radius = Distance(_pending[0], at);
                // A rim click at the centre's exact place gives no circle; only that click is
                // dropped, so the centre stays anchored.
                if (radius <= 0)
                {
                    _pending.RemoveAt(1);
                    return null;
                }

                sketch = Place(sketch, _pending[0], out var rounded);
                done = sketch.AddCircle(rounded, radius, out _);
                break;

            case SketchTool.Arc when _pending.Count == 3:
                sketch = Place(sketch, _pending[0], out var centre);
                sketch = Place(sketch, _pending[1], out var first);
                // The end is projected onto the circle through the start, so both arc ends share
                // one radius.
                sketch = Place(sketch, OntoCircle(_pending[0], _pending[1], at), out var second);
                done = sketch.AddArc(centre, first, second, out _);
                break;

            case SketchTool.Bend when _pending.Count == 3:
                sketch = Place(sketch, _pending[0], out var bendFrom);
                sketch = Place(sketch, _pending[1], out var bendTo);
                done = sketch.AddBend(bendFrom, bendTo, BulgeThrough(_pending[0], _pending[1], at), out _);
                break;

            case SketchTool.HorizontalGuide:
                // A guide is laid straight from one click, at the cursor's y for horizontal and
                // its x for vertical.
                done = sketch.AddGuide(Consol.GuideAxis.Horizontal, at.Y, 0, out _);
                break;

            case SketchTool.VerticalGuide:
                done = sketch.AddGuide(Consol.GuideAxis.Vertical, at.X, 0, out _);
                break;

            default:
                return null;
        }

        // Pending clears only when a shape completes, so the next click starts a new shape with
        // the same tool.
        _pending.Clear();
        return done;
    }

    /// <summary>
    /// The faint polyline the shape in progress would close into at <paramref name="at"/> —
    /// <c>_RubberBand</c>: a segment to the cursor, a circle's full circle, an arc's sweep about to be
    /// clicked, and a bend's shape through the cursor.
    /// </summary>
    public IEnumerable<(double X, double Y)>? Preview(SketchSnap at, bool shift)
    {
        if (_pending.Count == 0)
        {
            return null;
        }

        _ = Ortho(shift, ref at);

        var first = _pending[0];
        switch (_tool)
        {
            case SketchTool.Line:
                return new[] { (first.X, first.Y), (at.X, at.Y) };

            case SketchTool.Circle:
                double radius = Distance(first, at);
                // 97 samples at steps of pi/48 make 96 segments, and sample 96 lands back on
                // sample 0 to close the ring.
                return Enumerable.Range(0, 97).Select(
                    i => (first.X + radius * Math.Cos(i * Math.PI / 48), first.Y + radius * Math.Sin(i * Math.PI / 48)));

            case SketchTool.Arc when _pending.Count == 1:
            case SketchTool.Bend when _pending.Count == 1:
                return new[] { (first.X, first.Y), (at.X, at.Y) };

            case SketchTool.Arc:
                var middle = _pending[1];
                var end = OntoCircle(first, middle, at);
                double spanRadius = Distance(first, middle);
                double start = Math.Atan2(middle.Y - first.Y, middle.X - first.X);
                double sweep = Math.Atan2(end.Y - first.Y, end.X - first.X) - start;
                // Sweep is kept in (0, 2pi], so the preview always runs counter-clockwise from
                // start to end, a full turn when they coincide.
                while (sweep <= 0)
                {
                    sweep += 2 * Math.PI;
                }

                // 65 samples give 64 segments from start to start plus sweep.
                return Enumerable.Range(0, 65).Select(
                    i => (first.X + spanRadius * Math.Cos(start + sweep * i / 64),
                        first.Y + spanRadius * Math.Sin(start + sweep * i / 64)));

            case SketchTool.Bend:
                var (fromX, fromY) = (_pending[0].X, _pending[0].Y);
                var (toX, toY) = (_pending[1].X, _pending[1].Y);
                return SketchShapes.BendShape(fromX, fromY, toX, toY,
                    BulgeThrough(_pending[0], _pending[1], at));
        }

        return null; // point and guide have no rubber band
    }

    /// <summary>
    /// The point <paramref name="snap"/> names when it landed on one still in the sketch, or a new point
    /// added where it lies.
    /// </summary>
    static Sketch Place(Sketch sketch, SketchSnap snap, out Point point)
    {
        // A snapped point no longer in the sketch is recreated at the snap's coordinates.
        if (snap.Point is not null && sketch.Find(snap.Point.Id) is Point found)
        {
            point = found;
            return sketch;
        }

        return sketch.AddPoint(snap.X, snap.Y, out point);
    }

    static bool SamePlace(SketchSnap a, SketchSnap b) =>
        (a.Point is not null && b.Point is not null && a.Point.Id == b.Point.Id) || Distance(a, b) <= 0;

    static double Distance(SketchSnap a, SketchSnap b) =>
        Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>
    /// The cursor projected onto the circle about <paramref name="centre"/> through
    /// <paramref name="start"/>, so the arc's end keeps its radius. A cursor clicked onto another point is
    /// used as it is, since that is where the end will be.
    /// </summary>
    static SketchSnap OntoCircle(SketchSnap centre, SketchSnap start, SketchSnap end)
    {
        if (end.Point is not null)
        {
            return end;
        }

        double radius = Distance(centre, start);
        double span = Distance(centre, end);
        // A cursor on the centre has no direction to project along, so it is returned unchanged.
        return span <= 0 ? end : new SketchSnap(
            centre.X + (end.X - centre.X) * radius / span,
            centre.Y + (end.Y - centre.Y) * radius / span, null);
    }

    /// <summary>
    /// The bulge of a bend from <paramref name="start"/> to <paramref name="end"/> that passes through
    /// <paramref name="through"/>, clamped to the solver's maximum, so a click a hair off the chord gives a
    /// nearly straight bend.
    /// </summary>
    double BulgeThrough(SketchSnap start, SketchSnap end, SketchSnap through)
    {
        double ax = start.X - through.X, ay = start.Y - through.Y;
        double bx = end.X - through.X, by = end.Y - through.Y;
        // The angle at the through point between the two chord ends, from 0 to pi; a point on the
        // chord between the ends gives pi.
        double angle = Math.Atan2(Math.Abs(ax * by - ay * bx), ax * bx + ay * by);
        int side = Math.Sign((end.X - start.X) * (through.Y - start.Y) - (end.Y - start.Y) * (through.X - start.X));
        if (side == 0)
        {
            // A through point on the chord's line counts as the positive side.
            side = 1;
        }

        // Bulge is the cotangent of half that angle: pi gives 0, a straight bend, and pi/2 gives
        // plus or minus 1, a half circle.
        double bulge = side / Math.Tan(angle / 2);
        // Clamping keeps an angle near 0, whose bulge heads to infinity, within the solver's
        // limit.
        return Math.Max(-_maxBulge, Math.Min(_maxBulge, bulge));
    }
}
