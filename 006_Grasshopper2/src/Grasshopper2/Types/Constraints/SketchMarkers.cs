using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Eto.Drawing;
using Graphics = Eto.Drawing.Graphics;
using Point = Grasshopper2.Types.Constraints.Consol.Point;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;

namespace Grasshopper2.Types.Constraints;

internal static partial class SketchMarkers
{
    /// <summary>How tall every marker is.</summary>
    public const float TagHeight = 11;
    private const float IconWidth = TagHeight;
    private const float TextPadding = 3;
    private const float Offset = 5;
    private const float RowGap = 4;
    private const int RelaxSteps = 32;

    /// <summary>How far a row that is pushed aside leans towards its escape.</summary>
    private const float Lean = 3;

    /// <summary>
    /// Lays out every marker in the sketch.
    /// 
    /// The work is three passes: decide which marker belongs near what, place each group in a row, then
    /// move all of them until they stop colliding.
    /// </summary>
    /// <param name="push">Sketch units to points.</param>
    /// <param name="measure">The width of a line of value text, measured by whoever can.</param>
    /// <param name="ties">
    /// The lines between pairs of points that a marker is about but that no line of the sketch joins,
    /// so a reader still sees which pair it relates.
    /// </param>
    /// <param name="include">When given, only the constraints it accepts are laid out.</param>
    public static SketchMarker[] Layout(Sketch sketch, Func<double, double, PointF> push, Func<string, float> measure,
                                        out LineF[] ties, Func<Constraint, bool>? include = null)
    {
        var builder = new Builder(sketch, push);
        foreach (var constraint in sketch.Constraints)
        {
            if (include is null || include(constraint))
                builder.Add(constraint);
        }

        foreach (var site in builder.Sites)
            Arrange(site, measure);
        Relax(builder.Sites, builder.Points());

        var markers = builder.Sites.SelectMany(site => site.Markers).ToArray();
        AssignGroups(markers);
        ties = builder.Ties.ToArray();
        return markers;
    }

    /// <summary>
    /// Marks the markers that belong to one fact.
    /// 
    /// <see cref="Concentric"/> is the whole reason this is needed: it fans into several rules, and they
    /// are welded tight so the centre reads as one mark.  Without someone saying they are a set they are
    /// indistinguishable from separate constraints.
    /// 
    /// Two markers share a group when one constraint fans into them, or when their constraints are of one
    /// family and name the same thing.  Everything else is a group of its own.
    /// </summary>
    private static void AssignGroups(SketchMarker[] markers)
    {
        // Markers are grouped per constraint, not per marker, so the markers one constraint fans
        // into always land in one group.
        var constraints = markers.Select(marker => marker.Constraint).Distinct().ToArray();
        var parent = Enumerable.Range(0, constraints.Length).ToArray();
        // Union-find with path compression; each Find also shortens the chain it walked.
        int Find(int i) => parent[i] != i ? parent[i] = Find(parent[i]) : i;

        for (var i = 0; i < constraints.Length; i++)
        {
            for (var j = i + 1; j < constraints.Length; j++)
            {
                // Constraints with no family never join anything, so each stays its own group
                // unless it fans into several markers.
                var family = FamilyOf(constraints[i]);
                if (family is not null && family == FamilyOf(constraints[j]) &&
                    constraints[i].Entities.Any(a => constraints[j].Entities.Any(b => a.Id == b.Id)))
                    parent[Find(i)] = Find(j);
            }
        }

        // Maps a constraint's Id to its union-find index; Distinct above keeps each Id listed
        // once.
        var groups = new Dictionary<ID, int>();
        for (var i = 0; i < constraints.Length; i++)
            groups[constraints[i].Id] = i;

        foreach (var marker in markers)
            marker.Group = Find(groups[marker.Constraint.Id]);
    }

    private static string? FamilyOf(Constraint constraint) => constraint switch
    {
        ParallelLines => "parallel",
        Concentric => "concentric",
        Coincident or On => "coincident",
        _ => null,
    };

    private sealed class Site(PointF anchor, SizeF direction, SizeF escape = default)
    {
        public PointF Anchor { get; } = anchor;

        /// <summary>Which way its row grows out from the anchor.  Empty means it stays centred on it.</summary>
        public SizeF Direction { get; } = direction;

        /// <summary>Which way a row slides aside when it has to make room.</summary>
        public SizeF Escape { get; } = direction.IsZero ? (escape.IsZero ? Diagonal : escape) : direction;

        public List<SketchMarker> Markers { get; } = new();
    }

    /// <summary>One site's markers, as one object that can be moved whole.</summary>
    private sealed class Row
    {
        public Row(Site site)
        {
            Site = site;
            var first = site.Markers[0].Frame;
            var last = site.Markers[site.Markers.Count - 1].Frame;
            // Ideal is the centre of the whole row: halfway between the first marker's left edge
            // and the last one's right edge, at mid height.
            Ideal = new PointF((first.Left + last.Right) / 2, first.Top + TagHeight / 2);
            Centre = Ideal;
            // Assumes markers were laid left to right with no gaps by Arrange. Example: first at
            // Left 10, last ending at Right 43 gives Half.Width 16.5.
            Half = new SizeF((last.Right - first.Left) / 2, TagHeight / 2);
        }

        public Site Site { get; }

        /// <summary>Where it would sit alone, next to what it is about.  Nothing about that changes.</summary>
        public PointF Ideal { get; }

        /// <summary>Where it is now.</summary>
        public PointF Centre { get; private set; }

        /// <summary>Half its size.  Does not change.</summary>
        public SizeF Half { get; }

        /// <summary>Moves it, and reports how far that was, so the relaxation knows when to stop.</summary>
        public float Move(SizeF step)
        {
            var was = Centre;
            Centre = new PointF(Centre.X + step.Width, Centre.Y + step.Height);
            return Centre.Distance(was);
        }

        /// <summary>
        /// Puts it where the keepouts left it, to a whole pixel — this is drawn on integer coordinates,
        /// so a fractional move is the same pixels anyway.
        /// </summary>
        public void Apply()
        {
            // Only the rounded difference from Ideal is applied, so a row that drifted less than
            // half a pixel keeps its frames untouched.
            var dx = (float)System.Math.Round(Centre.X - Ideal.X);
            var dy = (float)System.Math.Round(Centre.Y - Ideal.Y);
            if (dx == 0 && dy == 0)
                return;
            foreach (var marker in Site.Markers)
            {
                var frame = marker.Frame;
                marker.Frame = new RectangleF(frame.X + dx, frame.Y + dy, frame.Width, frame.Height);
            }
        }
    }

    /// <summary>
    /// Groups markers by what they are about, and gives every site its facts.
    /// </summary>
    private sealed partial class Builder(Sketch sketch, Func<double, double, PointF> push)
    {
        private readonly Dictionary<string, Site> _sites = new();

        /// <summary>Named points already given a mark, by position, so a point welded to a line is labelled once.</summary>
        private readonly HashSet<(int, int)> _namedSpots = new();

        public List<Site> Sites { get; } = new();

        /// <summary>Lines between pairs of points that markers are about but no line of the sketch joins.</summary>
        public List<LineF> Ties { get; } = new();

        public void Add(Constraint constraint)
        {
            switch (constraint)
            {
                case Horizontal horizontal:
                    Single(horizontal, MarkerShape.Horizontal);
                    break;
                case Vertical vertical:
                    Single(vertical, MarkerShape.Vertical);
                    break;
                case ParallelLines parallel:
                    Each(parallel, MarkerShape.Parallel);
                    break;
                case Perpendicular perpendicular:
                    Each(perpendicular, MarkerShape.Perpendicular);
                    break;
                case Tangent tangent:
                    Each(tangent, MarkerShape.Tangent);
                    break;
                case Concentric concentric:
                    Each(concentric, MarkerShape.Concentric);
                    break;
                case Equal equal:
                    Each(equal, MarkerShape.Equal);
                    break;
                case Coincident coincident:
                    // The marker sits on the first point only; the second point of the pair is at
                    // the same place, so one mark serves both.
                    Put(PointSite(coincident.First), new(coincident, coincident.First.Id, MarkerShape.Coincident));
                    break;
                case On on:
                    Put(PointSite(on.Point), new(on, on.Point.Id, MarkerShape.Coincident));
                    break;
                case Midpoint midpoint:
                    Put(PointSite(midpoint.Point), new(midpoint, midpoint.Point.Id, MarkerShape.Midpoint));
                    break;
                case Smooth smooth:
                    // A smooth join names no single entity as its host, so its marker carries
                    // ID.None.
                    Put(JoinSite(smooth), new(smooth, ID.None, MarkerShape.Tangent));
                    break;
                case Fix fix:
                    Named(fix);
                    break;
                case Dimension dimension:
                    Value(dimension, dimension.Measure, dimension.Value, reference: false);
                    break;
                case Reference reference:
                    Value(reference, reference.Measure, reference.Measure.Evaluate(sketch), reference: true);
                    break;
                case Relation relation:
                    // Both ends of a relation show the same text, because the text holds only the
                    // scale and gap shared by the pair.
                    var text = RelationText(relation.Scale, relation.Offset);
                    Put(MeasureSite(relation.First, out var firstHost), new(relation, firstHost, MarkerShape.Value, text));
                    Put(MeasureSite(relation.Second, out var secondHost), new(relation, secondHost, MarkerShape.Value, text));
                    break;
            }
        }

        private void Single(Constraint constraint, MarkerShape shape)
        {
            var entities = constraint.Entities;
            // Only one entity or a pair of points is marked; any other shape of rule adds no
            // marker.
            if (entities.Length == 1)
                Put(EntitySite(entities[0]), new(constraint, entities[0].Id, shape));
            else if (entities.Length == 2 && entities[0] is Point a && entities[1] is Point b)
                Put(PairSite(a, b), new(constraint, ID.None, shape));
        }

        private void Each(Constraint constraint, MarkerShape shape)
        {
            foreach (var entity in constraint.Entities)
                Put(EntitySite(entity), new(constraint, entity.Id, shape));
        }

        private void Value(Constraint constraint, Measure measure, double value, bool reference)
        {
            var text = FormatValue(value);
            if (SketchConventions.IsAngle(measure.Kind))
                text += "°";
            // A reference is labelled with the outputs it feeds, joined with commas; a dimension
            // uses its own name.
            var name = reference
                ? string.Join(", ", SketchConventions.OutputsOf(sketch, constraint.Id))
                : SketchConventions.NameOf(sketch, constraint.Id);
            if (!string.IsNullOrEmpty(name))
                text = $"{name} = {text}";
            else if (reference)
                text = $"({text})";

            Put(MeasureSite(measure, out var host), new(constraint, host, MarkerShape.Value, text));
        }

        private void Named(Fix fix)
        {
            // Only once per position.  A point welded to a line shows both a Coincident and a Fix on the
            // same point, and a name should be written there once, not under every rule that brought it.
            var named = SketchConventions.NamedAt(sketch, fix.Point);
            // Add runs only once a name exists, so a later Fix at the same spot is still checked
            // before the spot counts as used.
            if (named is null || !_namedSpots.Add(SketchChains.Spot(sketch, fix.Point)))
                return;

            Put(PointSite(fix.Point), new(fix, named.Id, MarkerShape.Value, SketchConventions.NameOf(sketch, named.Id)));
        }

        private void Put(Site site, SketchMarker marker) => site.Markers.Add(marker);

        private Site SiteFor(string key, Func<Site> create)
        {
            // The key decides sharing: two rules that produce the same key stack their markers in
            // one row.
            if (!_sites.TryGetValue(key, out var site))
            {
                site = create();
                _sites[key] = site;
                Sites.Add(site);
            }

            return site;
        }

        /// <summary>Every place a point sits.</summary>
        public PointF[] Points() => sketch.Entities.OfType<Point>().Select(At).Distinct().ToArray();

        private PointF At(Point point) => push(sketch[point.X], sketch[point.Y]);

        private Site PointSite(Point point)
        {
            var anchor = At(point);
            // The key uses the rounded screen position, so points within half a unit of each other
            // share one row.
            return SiteFor($"p {System.Math.Round(anchor.X)} {System.Math.Round(anchor.Y)}", () => new(anchor, Diagonal));
        }

        private Site PairSite(Point first, Point second)
        {
            // When a line already runs between the two points, the marks go around that line instead.
            if (sketch.Entities.OfType<Line>().FirstOrDefault(line => Same(line.Start, first) && Same(line.End, second) ||
                                                                      Same(line.Start, second) && Same(line.End, first)) is { } line)
                return EntitySite(line);

            // Ordering the two Ids makes the key independent of argument order, so A–B and B–A
            // share one site and one tie.
            var key = string.CompareOrdinal(first.Id.ToString(), second.Id.ToString()) < 0
                ? $"pp {first.Id} {second.Id}"
                : $"pp {second.Id} {first.Id}";
            return SiteFor(key, () =>
            {
                var a = At(first);
                var b = At(second);
                // The tie is added only when the site is first made, so each unlinked pair draws
                // one line however many rules name it.
                Ties.Add(new(a, b));
                // A pair's row stays centred on the midpoint and escapes sideways, off the line
                // between the two points.
                return new(Between(a, b), SizeF.Empty, Away(Delta(a, b)));
            });
        }

        /// <summary>
        /// Positions are compared in sketch units with a tolerance of 1e-9, not by Id, so any two
        /// points at the same place count as the same end.
        /// </summary>
        private bool Same(Point a, Point b) =>
            System.Math.Abs(sketch[a.X] - sketch[b.X]) < 1e-9 && System.Math.Abs(sketch[a.Y] - sketch[b.Y]) < 1e-9;

        private Site EntitySite(Entity entity) => entity is Point point
            ? PointSite(point)
            : SiteFor($"e {entity.Id}", () => CurveSite(entity));

        /// <summary>The middle of a curve, in points.</summary>
        private PointF MiddleOf(Entity curve)
        {
            var at = new Reader(sketch).Middle(curve);
            return push(at.X.Value, at.Y.Value);
        }

        /// <summary>Two points on a guide: its origin, and one step along it.</summary>
        private (PointF Start, PointF End) Along(Guide guide)
        {
            var ((ox, oy), (dx, dy)) = SketchShapes.GuideThrough(sketch, guide);
            return (push(ox, oy), push(ox + dx, oy + dy));
        }

        /// <summary>A line's own ends, and two points along a guide.</summary>
        private (PointF Start, PointF End) EndsOf(Entity directed) => directed is Line line
            ? (At(line.Start), At(line.End))
            : Along((Guide)directed);

        /// <summary>
        /// The mark two directed things make where they turn towards each other.  The angle belongs to the
        /// corner, not to either end of it, so it is centred on whichever pair of ends touch.
        /// </summary>
        private Site AngleSite(Entity first, Entity second)
        {
            var key = string.CompareOrdinal(first.Id.ToString(), second.Id.ToString()) < 0
                ? $"ll {first.Id} {second.Id}"
                : $"ll {second.Id} {first.Id}";
            return SiteFor(key, () =>
            {
                // Guides have no ends, so two points along them stand in for ends when looking for
                // a touching corner.
                var ends = (EndsOf(first), EndsOf(second));
                var firstEnds = new[] { ends.Item1.Start, ends.Item1.End };
                var secondEnds = new[] { ends.Item2.Start, ends.Item2.End };
                foreach (var a in firstEnds)
                foreach (var b in secondEnds)
                    if (a.Distance(b) < 1)
                    {
                        // Each ray points away from the corner, so their sum bisects the angle and works
                        // straight-on too: two opposite rays cancel, and the diagonal stands in for them.
                            var along = Unit(Delta(a, Farther(ends.Item1, a)), SizeF.Empty);
                            var through = Unit(Delta(a, Farther(ends.Item2, a)), SizeF.Empty);
                        return new(a, Unit(along + through, Diagonal));
                    }

                // With no touching ends, the mark sits halfway between the two midpoints.
                return new(Between(Between(firstEnds[0], firstEnds[1]), Between(secondEnds[0], secondEnds[1])), Diagonal);
            });
        }

        /// <summary>A smooth join is marked at the end of its first curve where the join is.</summary>
        private Site JoinSite(Smooth smooth)
        {
            if (!SketchShapes.Ends(smooth.First, out var start, out var end))
                return EntitySite(smooth.First);
            // Falls back to the whole curve when its ends cannot be found.
            return PointSite(smooth.FirstAtStart ? start : end);
        }

        private Site MeasureSite(Measure measure, out ID host)
        {
            var entities = measure.Entities;
            host = ID.None;
            // An angle between two directed things goes to the corner they make; any other measure
            // uses its entities directly.
            if (measure.Kind == MeasureKind.Angle && entities.Length == 2 &&
                Measure.IsDirected(entities[0]) && Measure.IsDirected(entities[1]))
                return AngleSite(entities[0], entities[1]);
            if (entities.Length == 2 && entities[0] is Point a && entities[1] is Point b)
                return PairSite(a, b);

            // One curve, or something nothing lays out yet.
            host = entities[0].Id;
            return EntitySite(entities[0]);
        }
    }

    /// <summary>The default diagonal a site leans along.</summary>
    private static readonly SizeF Diagonal = new(0.7071f, -0.7071f);

    /// <summary>The normal to a direction, turned to the side a row leans away to.</summary>
    private static SizeF Away(SizeF along)
    {
        // Turns the direction a quarter turn. A zero direction has no normal, so the diagonal is
        // used instead.
        var normal = Unit(new(along.Height, -along.Width), SizeF.Empty);
        if (normal.IsZero)
            return Diagonal;
        // Flips so the normal points upward on screen (negative Y), or left when it is level. Both
        // sides of a tie then lean the same way.
        if (normal.Height > 0.001f || (System.Math.Abs(normal.Height) <= 0.001f && normal.Width < 0))
            normal = new(-normal.Width, -normal.Height);
        return normal;
    }

    private static SizeF Unit(SizeF vector, SizeF fallback)
    {
        var length = (float)System.Math.Sqrt(vector.Width * vector.Width + vector.Height * vector.Height);
        // Vectors shorter than 0.001 use the fallback instead of being divided by almost zero.
        return length < 0.001f ? fallback : new(vector.Width / length, vector.Height / length);
    }

    private static PointF Between(PointF a, PointF b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2);

    private static SizeF Delta(PointF from, PointF to) => new(to.X - from.X, to.Y - from.Y);

    private static PointF Farther((PointF Start, PointF End) ends, PointF from) =>
        ends.Start.Distance(from) > ends.End.Distance(from) ? ends.Start : ends.End;

    /// <summary>
    /// How far a ray from inside the box travels before it meets the edge.
    /// </summary>
    private static float Exit(SizeF offset, SizeF direction, float halfWidth, float halfHeight)
    {
        float Along(float from, float step, float half)
        {
            // Near-zero steps never reach that wall, so they return MaxValue and the other axis
            // wins the Min.
            if (step > 0.000001f)
                return (half - from) / step;
            if (step < -0.000001f)
                return (-half - from) / step;
            return float.MaxValue;
        }

        // The distance is clamped at zero, so an offset already outside the box gives no backward
        // move.
        return System.Math.Max(System.Math.Min(Along(offset.Width, direction.Width, halfWidth),
                                               Along(offset.Height, direction.Height, halfHeight)), 0);
    }

    /// <summary>
    /// How far a box sits from the point nearest it: zero inside, otherwise the gap in either direction.
    /// </summary>
    private static float DistanceToBox(SizeF offset, SizeF half)
    {
        var across = System.Math.Max(System.Math.Abs(offset.Width) - half.Width, 0);
        var along = System.Math.Max(System.Math.Abs(offset.Height) - half.Height, 0);
        return (float)System.Math.Sqrt(across * across + along * along);
    }

    /// <summary>
    /// Two rows that would cover each other are pushed apart, each by an equal share.
    /// </summary>
    private static bool Separate(Row a, Row b)
    {
        // Rows overlap only when they are closer than both half widths plus the gap on X and also
        // on Y.
        var reach = a.Half.Width + b.Half.Width + RowGap;
        var drop = a.Half.Height + b.Half.Height + RowGap;
        var between = Delta(b.Centre, a.Centre);
        if (System.Math.Abs(between.Width) >= reach || System.Math.Abs(between.Height) >= drop)
            return false;

        var direction = Away(between, a.Site);
        // Each row takes half the distance to the edge of the padded box, so the two together just
        // clear it along that direction.
        var pull = Exit(between, direction, reach, drop) / 2;
        return a.Move(new(direction.Width * pull, direction.Height * pull)) +
               b.Move(new(-direction.Width * pull, -direction.Height * pull)) > 0.001f;
    }

    /// <summary>Which way a row moves off something, leaning towards its site's escape.</summary>
    private static SizeF Away(SizeF offset, Site site)
    {
        var escape = site.Escape;
        // The offset is biased by Lean along the escape, so rows sitting right on top of each
        // other still get a direction. The escape is the fallback when the sum is zero.
        return Unit(new(offset.Width + Lean * escape.Width, offset.Height + Lean * escape.Height), escape);
    }

    /// <summary>Moves a row off a point it must not cover, and reports whether it did.</summary>
    private static bool Clear(Row row, PointF point)
    {
        // Against the box, not its corner.
        const float keepout = 7;
        var offset = Delta(point, row.Centre);
        if (DistanceToBox(offset, row.Half) >= keepout)
            return false;

        var direction = Away(offset, row.Site);
        var reach = Exit(offset, direction, row.Half.Width + keepout, row.Half.Height + keepout);

        // Stop at the boundary rather than where the ray leaves the padded box.
        var low = 0f;
        // The exit of the padded rectangle overshoots near the corners, where the real keep-out is
        // rounded. Bisection finds the smallest step that clears it.
        var high = reach;
        // Sixteen halvings narrow the step to about reach / 65536.
        for (var iteration = 0; iteration < 16; iteration++)
        {
            var mid = (low + high) / 2;
            var probe = new SizeF(offset.Width + mid * direction.Width, offset.Height + mid * direction.Height);
            if (DistanceToBox(probe, row.Half) >= keepout)
                high = mid;
            else
                low = mid;
        }

        // Moves by the high bound, which is always clear of the keepout.
        return row.Move(new(direction.Width * high, direction.Height * high)) > 0.001f;
    }

    /// <summary>
    /// Every row is placed on its own first, then this lets them separate afterwards rather than choosing
    /// their final positions one at a time.
    /// </summary>
    private static void Relax(List<Site> sites, PointF[] points)
    {
        // Sites with no markers get no row; Row's constructor needs at least one marker.
        var rows = sites.Where(site => site.Markers.Count > 0).Select(site => new Row(site)).ToArray();

        // Capped at RelaxSteps rounds; rows may still touch if the sketch is too crowded to
        // settle.
        for (var step = 0; step < RelaxSteps; step++)
        {
            var moved = false;

            // Rows off the points first.
            foreach (var row in rows)
                foreach (var point in points)
                    moved |= Clear(row, point);

            // Then rows against rows.
            for (var i = 0; i < rows.Length; i++)
                for (var j = i + 1; j < rows.Length; j++)
                    moved |= Separate(rows[i], rows[j]);

            if (!moved)
                break;
        }

        // Frames move only once, after settling, so the relaxation works on Centre alone.
        foreach (var row in rows)
            row.Apply();
    }

    /// <summary>
    /// Lays out one site's markers in a row, grown as a whole from the point it stands on.
    /// </summary>
    private static void Arrange(Site site, Func<string, float> measure)
    {
        var widths = site.Markers.Select(marker => WidthOf(marker, measure)).ToArray();
        var length = widths.Sum();

        var offset = site.Direction;
        var origin = site.Anchor;
        if (!offset.IsZero)
            origin += offset * (Offset + System.Math.Abs(offset.Width) * length / 2 + System.Math.Abs(offset.Height) * TagHeight / 2);

        // Rounded to whole pixels so icons drawn at fixed sub-pixel offsets stay crisp.
        var left = (float)System.Math.Round(origin.X - length / 2);
        var top = (float)System.Math.Round(origin.Y - TagHeight / 2f);
        var markers = site.Markers;
        for (var i = 0; i < markers.Count; i++)
        {
            markers[i].Frame = new(left, top, widths[i], TagHeight);
            markers[i].StartsRow = i == 0;
            markers[i].EndsRow = i == markers.Count - 1;
            // A divider is drawn only where text meets a neighbour; icons next to icons run
            // together.
            markers[i].Divided = i > 0 && (markers[i].Shape == MarkerShape.Value ||
                                           markers[i - 1].Shape == MarkerShape.Value);
            left += widths[i];
        }
    }

    private static float WidthOf(SketchMarker marker, Func<string, float> measure) => marker.Shape == MarkerShape.Value
        ? TextPadding + (float)System.Math.Ceiling(measure(marker.Text ?? string.Empty)) + TextPadding
        : IconWidth;

    private static string FormatValue(double value) =>
        value.ToString(System.Math.Abs(value) >= 100 ? "0.0" : "0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The part of a relation that the two values do not give away, written once.
    /// 
    /// A relation is scale and offset, so what is written are the two numbers that are not part of the
    /// values themselves: the factor and the gap.
    /// </summary>
    internal static string RelationText(double scale, double offset)
    {
        // Rounds to four places and drops trailing zeros. Example: 2.50000 gives "2.5".
        static string Compact(double value) => System.Math.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);

        var parts = new List<string>();
        if (scale != 1)
            parts.Add("×" + Compact(scale));
        if (offset != 0)
            parts.Add((offset > 0 ? "+" : "−") + Compact(System.Math.Abs(offset)));
        // Scale 1 with no offset is a plain equality, shown as "=".
        return parts.Count == 0 ? "=" : string.Join(" ", parts);
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Removing
    // ─────────────────────────────────────────────────────────────────────────────

    /// <summary>Removes the fact a marker stands for, or the part of it that marker is.</summary>
    /// <returns>The new document, which is the old one if there was nothing to take away.</returns>
    public static Sketch Remove(Sketch sketch, SketchMarker marker)
    {
        var constraint = sketch.FindConstraint(marker.Constraint.Id);
        if (constraint is null)
            return sketch;

        switch (constraint)
        {
            // A marker with a host is one member of the equality; only that member is dropped, and
            // the whole rule goes when the rest is null.
            case Equal equal when !marker.Host.IsNone:
                // One member of an equality; the others stay equal without it.
                var weakened = equal.Without(new HashSet<ID> { marker.Host });
                sketch = sketch.Remove(equal);
                return weakened is null ? sketch : sketch.Add(weakened);

            case ParallelLines or Concentric when !marker.Host.IsNone:
            {
                var host = marker.Host;
                // Every rule of this kind that touches the host goes, and what they joined besides the host
                // is joined again without it.
                var leftovers = sketch.Constraints.Where(c => c.GetType() == constraint.GetType() &&
                    c.Entities.Any(e => e.Id == host)).ToArray();
                var others = leftovers.SelectMany(c => c.Entities)
                    .Where(e => e.Id != host).Distinct().ToArray();
                foreach (var rule in leftovers)
                    sketch = sketch.Remove(rule);

                // Survivors are chained to the first one rather than to each other, so n survivors
                // need n-1 rules.
                for (var i = 1; i < others.Length; i++)
                {
                    // Parallel is rebuilt only when both are directed and one of them is a line.
                    if (constraint is ParallelLines && (others[0] is Line || others[i] is Line) &&
                        Measure.IsDirected(others[0]) && Measure.IsDirected(others[i]))
                        sketch = sketch.Add(new ParallelLines(others[0], others[i]));
                    else if (constraint is Concentric && !(others[0] is Point && others[i] is Point))
                        sketch = sketch.Add(new Concentric(others[0], others[i]));
                }
                return sketch;
            }

            default:
                return sketch.Remove(constraint);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Drawing
    // ─────────────────────────────────────────────────────────────────────────────

    /// <summary>Draws one marker: its background, a divider from the one before it, and its icon or text.</summary>
    public static void Draw(Graphics g, SketchMarker marker, Font font, Color fill, Color ink)
    {
        var frame = marker.Frame;
        // Only the ends of a row are rounded, so joined markers read as one pill.
        var start = marker.StartsRow ? 2f : 0f;
        var end = marker.EndsRow ? 2f : 0f;
        using (var path = frame.ToRoundedRectangle(new CornerRadii(start, start, end, end)))
            g.FillPath(fill, path);

        if (marker.Divided)
        {
            using var divider = new Pen(ink.WithA(0.35f), 1);
            // The half-pixel offset centres a one-pixel line on a pixel column.
            g.DrawLine(divider, new PointF(frame.X + 0.5f, frame.Y + 2), new PointF(frame.X + 0.5f, frame.Bottom - 2));
        }

        var x = frame.X;
        var y = frame.Y;
        PointF P(float px, float py) => new(x + px, y + py);
        RectangleF Circle(float cx, float cy, float r) => new(x + cx - r, y + cy - r, 2 * r, 2 * r);
        // The half-pixel shift puts each dot at the centre of its pixel.
        void Dot(float px, float py) => g.FillEllipse(ink, Circle(px + 0.5f, py + 0.5f, 0.75f));

        using var pen = new Pen(ink, 1) { LineCap = PenLineCap.Round };

        switch (marker.Shape)
        {
            case MarkerShape.Horizontal:
                g.DrawLine(pen, P(2, 5.5f), P(9, 5.5f));
                break;
            case MarkerShape.Vertical:
                g.DrawLine(pen, P(5.5f, 2), P(5.5f, 9));
                break;
            case MarkerShape.Parallel:
                g.DrawLine(pen, P(2.5f, 8.5f), P(5.5f, 2.5f));
                g.DrawLine(pen, P(5.5f, 8.5f), P(8.5f, 2.5f));
                break;
            case MarkerShape.Perpendicular:
                g.DrawLine(pen, P(2, 8.5f), P(9, 8.5f));
                g.DrawLine(pen, P(5.5f, 2), P(5.5f, 8));
                break;
            case MarkerShape.Tangent:
                g.DrawLine(pen, P(1, 2.5f), P(10, 2.5f));
                g.DrawEllipse(pen, Circle(5.5f, 5.5f, 3));
                break;
            case MarkerShape.Concentric:
                g.DrawEllipse(pen, Circle(5.5f, 5.5f, 1));
                g.DrawArc(pen, Circle(5.5f, 5.5f, 3), 0, 270);
                break;
            case MarkerShape.Coincident:
                g.FillEllipse(ink, Circle(5.5f, 5.5f, 1.5f));
                Dot(5, 2); Dot(5, 8); Dot(2, 5); Dot(8, 5);
                break;
            case MarkerShape.Equal:
                g.DrawLine(pen, P(2, 4.5f), P(9, 4.5f));
                g.DrawLine(pen, P(2, 6.5f), P(9, 6.5f));
                break;
            case MarkerShape.Midpoint:
                g.DrawLine(pen, P(2.5f, 8.5f), P(8.5f, 2.5f));
                g.FillEllipse(ink, Circle(5.5f, 5.5f, 1.5f));
                break;
            case MarkerShape.Value:
                var text = marker.Text ?? string.Empty;
                var size = font.MeasureString(text);
                // The text is centred vertically in the tag and rounded to a whole pixel, matching
                // the padding used in WidthOf.
                g.DrawText(font, ink, new PointF(x + TextPadding, (float)System.Math.Round(y + (TagHeight - size.Height) / 2)), text);
                break;
        }
    }
}
