using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Grasshopper2.Types.Constraints.Consol;
using Grasshopper2.Types.Constraints.Consol.Constraints;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Dimension = Grasshopper2.Types.Constraints.Consol.Constraints.Dimension;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints
{
    /// <summary>
    ///   Cuts the corner where two or more curves of a sketch meet, with a chamfer, a round or a bend.
    ///   Each curve gets a new end point the setback along it, and the old corner point is kept on it.
    /// </summary>
    internal static class SketchCorners
    {
        /// <summary>
        ///   The curves that end on <paramref name="corner"/>, each with its tangent direction away from it.
        /// </summary>
        public static CurveEnd[] EndsAt(Sketch sketch, Point corner)
        {
            // Coordinates are compared through their roots, so a point tied to the corner by a
            // coincidence still counts as being here even when it's a different point.
            bool Here(Point point) => sketch.Root(point.X) == sketch.Root(corner.X) &&
                                      sketch.Root(point.Y) == sketch.Root(corner.Y);

            var ends = new List<CurveEnd>();

            foreach (Entity entity in sketch.Entities)
            {
                if (!SketchShapes.Ends(entity, out Point start, out Point end)) continue;

                // A curve can end here at either end, so both are checked; a curve with both ends
                // here gives two entries, which Problem then refuses.
                foreach ((Point point, bool atStart) in new[] { (start, true), (end, false) })
                {
                    if (!Here(point)) continue;

                    (double x, double y)[] path = PathFrom(sketch, entity, atStart);
                    // The tangent is taken from the first segment of the curve's shape, pointing
                    // away from the corner.
                    double angle = Math.Atan2(path[1].y - path[0].y, path[1].x - path[0].x);
                    // Angles are kept in [0, 2π) so that sorting puts the ends in order
                    // counterclockwise around the corner.
                    ends.Add(new CurveEnd(entity, atStart, point, angle < 0 ? angle + 2 * Math.PI : angle));
                }
            }

            // Pairs relies on this order: neighbours in the array are neighbours around the
            // corner.
            return ends.OrderBy(end => end.Angle).ToArray();
        }

        /// <summary>
        /// Returns null with problem set when the corner can't be cut; otherwise problem is null
        /// and remarks holds any notes on measures that changed meaning.
        /// </summary>
        public static Sketch Cut(Sketch sketch, Point corner, CornerCut cut, double setback,
                                 out string problem, out string[] remarks)
        {
            remarks = Array.Empty<string>();

            CurveEnd[] ends = EndsAt(sketch, corner);

            problem = Problem(sketch, ends, cut);
            if (problem is not null) return null;

            (int, int)[] pairs = Pairs(ends);
            // Two ends that are exactly a half turn apart, or neighbours that are all a half turn
            // or more apart, give no pairs.
            if (pairs.Length == 0)
            {
                problem = "The curves here run straight on, so there's no corner to cut.";
                return null;
            }

            // A corner can't be cut through a curve's own middle, so the setback can never be larger than
            // the shortest of them.
            double[] lengths = ends.Select(end => Length(PathFrom(sketch, end.Curve, end.AtStart))).ToArray();
            // The 0.9 leaves at least a tenth of the shortest curve, and the lower bound keeps the
            // new ends from landing on the corner. For example, with curves 10 and 4 long and a
            // setback of 5, the setback becomes 3.6.
            setback = Math.Max(1e-6 * sketch.CharacteristicLength, Math.Min(setback, 0.9 * lengths.Min()));

            // Each curve gets a new end point the setback along it.
            var points = new Point[ends.Length];
            var tangents = new (double x, double y)[ends.Length];
            Sketch result = sketch;

            // All new points are placed from the untouched sketch first, so every setback is
            // measured on the original shapes.
            for (int i = 0; i < ends.Length; i++)
            {
                (double x, double y, double tx, double ty) = Along(PathFrom(sketch, ends[i].Curve,
                                                                  ends[i].AtStart), setback);

                result = result.AddPoint(x, y, out points[i]);
                tangents[i] = (tx, ty);
            }

            var welded = new Entity[ends.Length];

            for (int i = 0; i < ends.Length; i++)
            {
                // The curve is looked up again by id because earlier reconnections have replaced
                // entities in the result.
                result = result.Reconnect(result.Find(ends[i].Curve.Id), ends[i].AtStart, points[i],
                                          out welded[i]);
                // The old corner point is tied to the trimmed curve so it still has a place and
                // measures can keep using it.
                result = result.Add(new On(ends[i].Point, welded[i]));
            }

            for (int i = 0; i < pairs.Length; i++)
            {
                (int a, int b) = pairs[i];

                // With a round or bend going all the way around a corner (as many pairs as ends),
                // the last piece is made smooth only at its first end. Otherwise every curve would
                // be tied smoothly from both sides.
                bool joinBoth = cut == CornerCut.Chamfer || pairs.Length < ends.Length || i < pairs.Length - 1;

                result = Join(result, cut, points[a], tangents[a], points[b], welded[a], welded[b], joinBoth);
            }

            // This runs last, after the welded curves exist, so the line ends it reads are the new
            // ones.
            result = MoveLengthMeasures(result, ends, welded, out remarks);

            return result;
        }

        private static string Problem(Sketch sketch, CurveEnd[] ends, CornerCut cut)
        {
            // This checks ends, not curves, so a single curve that ends here twice gets past this
            // and is caught by the next check.
            if (ends.Length < 2) return "Shift-click a point where two or more lines, arcs or bends end.";

            if (ends.Select(end => end.Curve.Id).Distinct().Count() < ends.Length)
                return "A curve that starts and ends on the same corner can't be cut there.";

            // Rounding where three or more curves meet is only supported for lines.
            if (cut != CornerCut.Chamfer && ends.Length > 2 && ends.Any(end => end.Curve is not Line))
                return "Rounding a corner where three or more curves meet only works when they're all lines.";

            return null;
        }

        /// <summary>
        ///   Pairs of curves whose ends head into the same corner from next to each other, so the tangent
        ///   directions turn through less than a half turn.
        /// </summary>
        private static (int, int)[] Pairs(CurveEnd[] ends)
        {
            var pairs = new List<(int, int)>();

            for (int i = 0; i < ends.Length; i++)
            {
                // The last end pairs with the first, which closes the loop around the corner.
                int j = (i + 1) % ends.Length;
                double turn = ends[j].Angle - ends[i].Angle;
                // Equal angles count as a full turn, not zero, so they never form a pair.
                if (turn <= 0) turn += 2 * Math.PI;

                // The small margin keeps two almost straight-on curves from being treated as a
                // corner.
                if (turn < Math.PI - 1e-6) pairs.Add((i, j));
            }

            return pairs.ToArray();
        }

        /// <summary>
        ///   Adds the piece joining two new ends: a line for a chamfer, an arc for a round and a bend
        ///   otherwise. Arcs and bends are made smooth with the curves they meet.
        /// </summary>
        private static Sketch Join(Sketch sketch, CornerCut cut, Point a, (double x, double y) tangentA,
                                   Point b, Entity curveA, Entity curveB, bool joinBoth)
        {
            double ax = sketch[a.X], ay = sketch[a.Y];
            double bx = sketch[b.X], by = sketch[b.Y];

            Entity joining;

            switch (cut)
            {
                case CornerCut.Chamfer:
                {
                    // A chamfer returns early, so it is never made smooth with the curves.
                    return sketch.AddLine(a, b, out Line chamfer);
                }

                case CornerCut.Arc:
                {
                    (double cx, double cy) = CentreTouching(ax, ay, tangentA, bx, by);
                    sketch = sketch.AddPoint(cx, cy, out Point centre);

                    Arc arc;
                    // The arc is added counterclockwise, so the start and end are swapped when b
                    // lies clockwise from a around the centre.
                    sketch = Cross(ax - cx, ay - cy, bx - cx, by - cy) > 0
                        ? sketch.AddArc(centre, a, b, out arc)
                        : sketch.AddArc(centre, b, a, out arc);

                    joining = arc;
                    break;
                }

                default:
                {
                    (double cx, double cy) = CentreTouching(ax, ay, tangentA, bx, by);

                    // The angle the joining piece sweeps around the centre.
                    double corner = Math.Abs(Math.Atan2(Cross(ax - cx, ay - cy, bx - cx, by - cy),
                                                        (ax - cx) * (bx - cx) + (ay - cy) * (by - cy)));
                    int side = Cross(ax - cx, ay - cy, bx - cx, by - cy) > 0 ? -1 : 1;

                    // The bend's value is the tangent of a quarter of the swept angle, and its
                    // sign is set by which side the centre is on. A quarter turn gives tan(π/8) ≈
                    // 0.414.
                    sketch = sketch.AddBend(a, b, side * Math.Tan(corner / 4), out Bend bend);

                    joining = bend;
                    break;
                }
            }

            // Smooth.Create is given the sketch that already holds the joining piece.
            sketch = sketch.Add(Smooth.Create(sketch, curveA, joining));
            if (joinBoth) sketch = sketch.Add(Smooth.Create(sketch, joining, curveB));
            return sketch;
        }

        private static double Cross(double ux, double uy, double vx, double vy)
        {
            return ux * vy - uy * vx;
        }

        /// <summary>
        ///   The centre of the circle that touches the tangent at the first end and passes through the
        ///   second end.
        /// </summary>
        private static (double x, double y) CentreTouching(double ax, double ay, (double x, double y) tangent,
                                                           double bx, double by)
        {
            // The centre lies along the tangent's perpendicular.
            (double px, double py) = (-tangent.y, tangent.x);
            double vx = bx - ax, vy = by - ay;
            double k = vx * px + vy * py;

            // When b lies along the tangent line no circle can touch there, so the midpoint is
            // returned instead.
            if (Math.Abs(k) < 1e-12) return ((ax + bx) / 2, (ay + by) / 2);

            // This is chosen so the centre is equally far from a and b. With a at the origin,
            // tangent (1, 0) and b = (1, 1), t = 2/2 = 1 and the centre is (0, 1).
            double t = (vx * vx + vy * vy) / (2 * k);
            return (ax + px * t, ay + py * t);
        }

        /// <summary>
        ///   Keeps length measures on trimmed lines meaning the original length, by measuring from the far
        ///   end to the old corner point instead. Returns remarks on measures that now see a shorter curve.
        /// </summary>
        private static Sketch MoveLengthMeasures(Sketch sketch, CurveEnd[] ends, Entity[] curves,
                                                 out string[] remarks)
        {
            // A line's length measure becomes a distance between two points; other curves are only noted.
            var corners = new Dictionary<ID, (Point, Point)>();
            var curved = new HashSet<ID>();

            for (int i = 0; i < ends.Length; i++)
            {
                if (curves[i] is Line line)
                {
                    // The pair is the line's far end and the old corner point, so their distance
                    // is the line's length before trimming.
                    corners[line.Id] = (ends[i].AtStart ? line.End : line.Start, ends[i].Point);
                }
                else
                {
                    curved.Add(curves[i].Id);
                }
            }

            // The measure with a trimmed line's length redirected, or the measure itself.
            Measure Moved(Measure measure)
            {
                return Length(measure) ?? measure;
            }

            Measure Length(Measure measure)
            {
                return measure.Kind == MeasureKind.Length && measure.Entities.Length == 1 &&
                       corners.TryGetValue(measure.Entities[0].Id, out (Point, Point) pair)
                    ? Measure.Distance(pair.Item1, pair.Item2)
                    : null;
            }

            bool Along(Measure measure)
            {
                return SketchConventions.IsAlongCurve(measure.Kind) &&
                       measure.Entities.Any(entity => curved.Contains(entity.Id));
            }

            var reworded = new List<string>();

            // This iterates over a copy because the loop replaces constraints in the sketch.
            foreach (Constraint constraint in sketch.Constraints.ToArray())
            {
                switch (constraint)
                {
                    // The order of the cases matters: a redirect for a trimmed line is tried
                    // before the remark cases further down, which never see it.
                    case Dimension dimension when Length(dimension.Measure) is Measure distance:
                        sketch = Swap(sketch, constraint, new Dimension(distance, dimension.Value));
                        break;

                    case Reference reference when Length(reference.Measure) is Measure distance:
                        sketch = Swap(sketch, constraint, new Reference(distance));
                        break;

                    case Relation relation when Length(relation.First) is not null ||
                                                Length(relation.Second) is not null:
                        sketch = Swap(sketch, constraint, new Relation(Moved(relation.First),
                                      Moved(relation.Second), relation.Scale, relation.Offset));
                        break;

                    case Equal equal when equal.Kind == MeasureKind.Length &&
                                          equal.Curves.Any(curve => corners.ContainsKey(curve.Id)):
                    {
                        // Lines that weren't trimmed stay in one Equal, and each trimmed line's
                        // distance is tied to an anchor by a Relation with scale 1 and offset 0.
                        Entity[] kept = equal.Curves.Where(curve => !corners.ContainsKey(curve.Id)).ToArray();
                        Measure[] trimmed = equal.Curves.Where(curve => corners.ContainsKey(curve.Id))
                                                 .Select(curve => Length(Measure.Length(curve))).ToArray();

                        // The remaining curves' length, or else the first trimmed line's distance, is what
                        // the trimmed lines are tied to.
                        Measure anchor = kept.Length != 0 ? Measure.Length(kept[0]) : trimmed[0];

                        sketch = sketch.Remove(constraint);

                        if (kept.Length >= 2)
                            sketch = sketch.Add(new Equal(MeasureKind.Length, kept));

                        foreach (Measure measure in trimmed)
                            if (!ReferenceEquals(measure, anchor))
                                sketch = sketch.Add(new Relation(measure, anchor, 1, 0));

                        if (kept.Any(curve => curved.Contains(curve.Id)))
                            reworded.Add("Lengths and sweeps measured on a rounded arc or bend now " +
                                         "measure the shortened curve.");
                        break;
                    }

                    case Midpoint midpoint when corners.ContainsKey(midpoint.Curve.Id):
                        reworded.Add("A midpoint on a trimmed line is now the middle of the shortened " +
                                     "line.");
                        break;

                    case Dimension dimension when Along(dimension.Measure):
                    case Reference reference when Along(reference.Measure):
                    case Relation relation when Along(relation.First) || Along(relation.Second):
                    case Equal equal when equal.Kind == MeasureKind.Length &&
                                           equal.Curves.Any(curve => curved.Contains(curve.Id)):
                        reworded.Add("Lengths and sweeps measured on a rounded arc or bend now measure " +
                                     "the shortened curve.");
                        break;
                }
            }

            // The same remark can come from several constraints, so each is given once.
            remarks = reworded.Distinct().ToArray();
            return sketch;
        }

        private static Sketch Swap(Sketch sketch, Constraint old, Constraint replacement)
        {
            // Carry the old constraint's stored properties over to its replacement.
            ImmutableDictionary<string, string> properties = sketch.Properties(old.Id);

            // The replacement gets a new id, so the properties are copied to the id the sketch
            // gives back.
            sketch = sketch.Remove(old).Add(replacement, out Constraint added);
            foreach (KeyValuePair<string, string> property in properties)
                sketch = sketch.WithProperty(added.Id, property.Key, property.Value);

            return sketch;
        }

        /// <summary>
        ///   The curve's shape, oriented so that the first point is the end being cut.
        /// </summary>
        private static (double x, double y)[] PathFrom(Sketch sketch, Entity curve, bool atStart)
        {
            (double x, double y)[] path = SketchShapes.Shape(sketch, curve).ToArray();
            // The path is reversed so its first point is always the end being cut.
            if (!atStart) Array.Reverse(path);
            return path;
        }

        private static double Length((double x, double y)[] path)
        {
            double length = 0;

            for (int i = 1; i < path.Length; i++)
            {
                double dx = path[i].x - path[i - 1].x, dy = path[i].y - path[i - 1].y;
                length += Math.Sqrt(dx * dx + dy * dy);
            }

            return length;
        }

        /// <summary>
        ///   The point a given distance along the path, and the direction of travel there, following the
        ///   path's own shape corner by corner.
        /// </summary>
        private static (double x, double y, double tx, double ty) Along((double x, double y)[] path,
                                                                        double distance)
        {
            for (int i = 1; i < path.Length; i++)
            {
                double dx = path[i].x - path[i - 1].x, dy = path[i].y - path[i - 1].y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                // Zero-length segments are skipped so they can't cause a division by zero.
                if (length <= 0) continue;

                // On the last segment, the clamp below stops the point at the path's end.
                if (distance <= length || i == path.Length - 1)
                {
                    double t = Math.Min(distance / length, 1);
                    return (path[i - 1].x + dx * t, path[i - 1].y + dy * t, dx / length, dy / length);
                }

                distance -= length;
            }

            // A path without length.
            return (path[0].x, path[0].y, 1, 0);
        }

        /// <summary>
        ///   A curve end: the curve, whether it's the <c>start</c> end of it, the corner point it ends at,
        ///   and the angle its tangent there makes away from the corner.
        /// </summary>
        internal readonly struct CurveEnd
        {
            public CurveEnd(Entity curve, bool atStart, Point point, double angle)
            {
                Curve = curve;
                AtStart = atStart;
                Point = point;
                Angle = angle;
            }

            public Entity Curve { get; }
            public bool AtStart { get; }
            public Point Point { get; }
            public double Angle { get; }
        }
    }
}
