/*
 * Builds a staircase from a planar polyline and turns it into Rhino Breps. CreateFromPolyline
 * flattens and cleans the outline and offsets it sideways by the stair width. It then makes one
 * rectangle per segment as a flight, fills the flights and the landings between them with
 * StairStep objects, and divides the height by the step count plus one to get the rise. The
 * instance holds width, height, depth, rise and the ordered steps. Its footprint, wall and Brep
 * members read those steps back at that rise to build plan outlines, side walls, step surfaces or
 * thick solids.
 */
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types.Shapes
{
    /// <summary>
    /// Create a stair rise from an outline.
    /// </summary>
    public sealed class StairCase
    {
        #region static

        /// <summary>
        /// Create stairs from a planar closed polyline as the outline of a first and last step.
        /// </summary>
        /// <param name="width">Width of each flight of stairs</param>
        /// <param name="height">Total height of the rise</param>
        /// <param name="depth">Depth of each step</param>
        /// <param name="flightFill">How exact should steps be filled with steps.</param>
        /// <param name="landingFill">How should landings, transitions from one flight to the next, be filled with steps.</param>
        public static StairCase CreateFromPolyline(Polyline polyline, double width, double height, double depth, FlightFill flightFill, LandingFill landingFill)
        {
            // The outline is a flat copy with collinear middle vertices removed, and each
            // remaining segment becomes one flight.
            Line[] outline = CleanOutline(polyline);
            // Inline holds one segment per outline segment, shifted by width to the left of the
            // outline's direction of travel and trimmed against its neighbours.
            Line[] inline = OffsetInline(outline, width);
            // Each rectangle spans the width across and, along its length, the part of its segment
            // shared by outline and inline, possibly shortened by Exact fill.
            Rectangle3d[] flights = CreateFlights(outline, inline, width, depth, flightFill);
            // Landing steps are placed between consecutive flights, ahead of the next flight's own
            // steps.
            StairStep[] steps = SolveSteps(flights, depth, flightFill, landingFill);

            // The divisor is one more than the step count; for example 9 steps and a height of 3.0
            // give a rise of 0.3.
            double rise = height / (steps.Length + 1);
            return new StairCase(width, height, depth, rise, steps);
        }

        /// <summary>
        /// Returns one Line per segment of a flattened copy of the outline, with redundant middle
        /// vertices removed.
        /// </summary>
        static Line[] CleanOutline(Polyline outline)
        {
            // Duplicating first means flattening and vertex removal leave the caller's polyline
            // untouched.
            outline = outline.Duplicate();
            outline.SetAllZ(0.0);

            // Walking backwards from the second-to-last vertex to index 1 means a removal only
            // shifts vertices already visited. The first and last vertices are never candidates.
            for (int i = outline.Count - 2; i > 0; --i)
            {
                Line short_segment = new Line(outline[i - 1], outline[i + 1]);
                // A vertex within 1e-6 of the finite segment between its neighbours adds no turn,
                // so it is removed and the two segments merge into one.
                if (short_segment.DistanceTo(outline[i], limitToFiniteSegment: true) < 1.0E-06)
                    outline.RemoveAt(i);
            }

            return outline.GetSegments();
        }

        /// <summary>
        /// Builds the inner edge of the stair. Each outline segment is moved sideways by width,
        /// then segments are cut or extended to where they meet their neighbours, so consecutive
        /// inner segments join at shared corners.
        /// </summary>
        static Line[] OffsetInline(Line[] outline, double width)
        {
            // Intersects the infinite lines through l and limit and returns the point on l. When
            // no intersection is found, as for parallel lines, it returns the XY average of l's
            // end and limit's start with Z set to -1.0.
            Point3d intersection(Line l, Line limit)
            {
                if (Intersection.LineLine(l, limit, out double a, out double b, 1.0E-06, false))
                    return l.PointAt(a);
                else
                    return new Point3d(0.5 * l.ToX + 0.5 * limit.FromX, 0.5 * l.ToY + 0.5 * limit.FromY, -1.0);
            }

            Line[] inline = new Line[outline.Length];

            for (int i = 0; i < inline.Length; ++i)
            {
                Vector3d offset = outline[i].UnitTangent * width;
                // Turning the scaled tangent by +90 degrees about Z puts the offset on the left of
                // the direction of travel; a segment along +X with width 1.2 gets an offset of (0,
                // 1.2, 0).
                offset = new Vector3d(-offset.Y, offset.X, 0.0);

                inline[i] = new Line(outline[i].From + offset, outline[i].To + offset);
            }

            // n is the last index, so with a single segment (n = 0) the offset line is returned
            // untrimmed.
            int n = inline.Length - 1;

            // Entries before i are already trimmed, but a trimmed line stays on the same infinite
            // line when its intersections succeed, so later intersections against it are
            // unaffected.
            for (int i = 1; i < n; ++i)
            {
                Point3d a = intersection(inline[i], inline[i - 1]);
                Point3d b = intersection(inline[i], inline[i + 1]);

                inline[i] = new Line(a, b);
            }

            // The first and last inner segments keep their free ends and only move their inner end
            // to the shared corner. This also covers the two-segment case, where the middle loop
            // does not run.
            if (n > 0)
            {
                inline[0] = new Line(inline[0].From, intersection(inline[1], inline[0]));
                inline[n] = new Line(intersection(inline[n], inline[n - 1]), inline[n].To);
            }

            return inline;
        }

        /// <summary>
        /// Makes one rectangle per segment, covering only the stretch where the outline segment and
        /// its inner segment overlap, so a flight does not reach past the corner on either side.
        /// </summary>
        static Rectangle3d[] CreateFlights(Line[] outline, Line[] inline, double width, double depth, FlightFill fill)
        {
            Rectangle3d[] flights = new Rectangle3d[outline.Length];
            for (int i = 0; i < outline.Length; ++i)
            {
                Line edge_o = outline[i];
                Line edge_i = inline[i];

                Point3d fo = edge_o.From;
                Point3d to = edge_o.To;

                // Projecting the outline ends onto the finite inner segment and back again clamps
                // both ends to the common stretch. Where the inner segment is shorter, the outline
                // ends move inward to match.
                Point3d fi = edge_i.ClosestPoint(fo, limitToFiniteSegment: true);
                Point3d ti = edge_i.ClosestPoint(to, limitToFiniteSegment: true);

                fo = edge_o.ClosestPoint(fi, limitToFiniteSegment: true);
                to = edge_o.ClosestPoint(ti, limitToFiniteSegment: true);

                // y is x turned left, so it points from the outline toward the inner edge.
                Vector3d x = edge_o.Direction;
                Vector3d y = new Vector3d(-x.Y, x.X, 0.0);
                Plane place = new Plane(fo, y, x);

                // For a horizontal edge of nonzero length, y cross x points down. The plane is
                // then rebuilt at the inner start corner fi, with its X axis running back toward
                // the outline and its normal pointing up. Rectangle X parameter 0 is then the
                // inner side and 1 the outline side, which later code treats as left and right.
                if (place.ZAxis.Z < 0.0)
                    place = new Plane(fi, -y, x);
                // Along X the rectangle spans the stair width; along Y it spans the clamped edge
                // length between fo and to.
                Rectangle3d rectangle = new Rectangle3d(place, new Interval(0.0, width), new Interval(0.0, fo.DistanceTo(to)));

                if (fill == FlightFill.Exact)
                {
                    // Exact shortens the flight to a whole number of steps. The first flight
                    // gives up length at its top, the last at its bottom and middle flights at
                    // both ends. Example: a length of 2.5 with depth 0.3 gives 8 steps and a
                    // remainder of 0.1.
                    int steps = (int)(rectangle.Y.Length / depth);
                    // Flights shorter than two step depths are never trimmed.
                    if (steps > 1)
                    {
                        double symmetric_remainder = rectangle.Y.Length - steps * depth;
                        // A remainder within 0.01 of zero or of a full depth is left alone. With
                        // depth 0.3, a remainder of 0.295 leaves the flight unchanged.
                        if (symmetric_remainder > 0.01 && symmetric_remainder < depth - 0.01)
                        {
                            if (i == 0)
                                rectangle.Y = new Interval(0.0, rectangle.Y.T1 - symmetric_remainder);
                            else if (i == outline.Length - 1)
                                rectangle.Y = new Interval(symmetric_remainder, rectangle.Y.T1);
                            else
                                rectangle.Y = new Interval(0.5 * symmetric_remainder, rectangle.Y.T1 - 0.5 * symmetric_remainder);
                        }
                    }
                }

                flights[i] = rectangle;
            }

            return flights;
        }

        /// <summary>
        /// Walks the flights in order and appends to one list: first the landing between the
        /// previous flight and this one, then this flight's steps. List order is therefore walking
        /// order.
        /// </summary>
        static StairStep[] SolveSteps(Rectangle3d[] flights, double depth, FlightFill flightFill, LandingFill landingFill)
        {
            List<StairStep> steps = new List<StairStep>();

            for (int flight = 0; flight < flights.Length; ++flight)
            {
                // no landing before the first flight
                if (flight > 0)
                    switch (landingFill)
                    {
                        case LandingFill.OneStep:
                            AddOneStepToLanding(steps, flights[flight - 1], flights[flight], depth);
                            break;

                        case LandingFill.TwoSteps:
                            AddTwoStepsToLanding(steps, flights[flight - 1], flights[flight], depth);
                            break;

                        case LandingFill.ManySteps:
                            AddVariableStepsToLanding(steps, flights[flight - 1], flights[flight], depth);
                            break;
                    }

                AddStepsToFlight(steps, flights[flight], depth);
            }


            return steps.ToArray();
        }

        /// <summary>
        /// Cuts the flight across its length at the normalized parameters in cuts, one step per
        /// consecutive pair. Each step spans the full width, from X parameter 0 (inner side) to 1
        /// (outline side).
        /// </summary>
        static int AddStepsToFlight(List<StairStep> steps, Rectangle3d flight, double depth)
        {
            int count;
            // Rounding lets step depth differ from depth: a flight of 2.5 with depth 0.3 gives
            // 8.33, so 8 steps. A flight shorter than half a depth rounds to 0 and still gets one
            // step.
            count = (int)Math.Round(flight.Y.Length / depth);
            count = Math.Max(1, count);

            double[] cuts = 0.0.ArrayTo(1.0, count);

            for (int i = 0; i < cuts.Length - 1; ++i)
            {
                Point2d bottom_left = flight.PointAt(0.0, cuts[i]).To2d();
                Point2d bottom_right = flight.PointAt(1.0, cuts[i]).To2d();

                Point2d top_right = flight.PointAt(1.0, cuts[i + 1]).To2d();
                Point2d top_left = flight.PointAt(0.0, cuts[i + 1]).To2d();

                // The outline-side points are passed before the inner-side points, the same order
                // the landing methods use. Each step's index is its position in the shared list.
                steps.Add(new StairStep(steps.Count, new[] { bottom_right, top_right }, new[] { bottom_left, top_left }));
            }

            return count;
        }

        /// <summary>
        /// Fills a landing with a single step whose sides are the full landing boundaries from
        /// SolveLanding, two or three points each.
        /// </summary>
        static int AddOneStepToLanding(List<StairStep> steps, Rectangle3d prev, Rectangle3d next, double depth)
        {
            if (!SolveLanding(prev, next, out Point2d[] left, out Point2d[] right))
                return 0;

            steps.Add(new StairStep(steps.Count, right, left));
            return 1;
        }

        /// <summary>
        /// Turns a landing into two steps split at its corner. SolveLanding gives each side two or
        /// three points, so the tests below pick the side that has a corner point. That side is
        /// split there, while a side without a corner is given whole to both steps. When neither
        /// side has a corner point, nothing is added and 0 is returned.
        /// </summary>
        static int AddTwoStepsToLanding(List<StairStep> steps, Rectangle3d prev, Rectangle3d next, double depth)
        {
            if (!SolveLanding(prev, next, out Point2d[] left, out Point2d[] right))
                return 0;

            // Only the right side has a corner point, so it is split while both steps share the
            // whole left side.
            if (left.Length == 2 && right.Length > 2)
            {
                SplitList(right, out Point2d[] a, out Point2d[] b);

                steps.Add(new StairStep(steps.Count, a, left));
                steps.Add(new StairStep(steps.Count, b, left));
                return 2;
            }
            else if (right.Length == 2 && left.Length > 2)
            {
                SplitList(left, out Point2d[] a, out Point2d[] b);

                steps.Add(new StairStep(steps.Count, right, a));
                steps.Add(new StairStep(steps.Count, right, b));
                return 2;
            }
            else if (left.Length > 2 && right.Length > 2)
            {
                SplitList(left, out Point2d[] a, out Point2d[] c);
                SplitList(right, out Point2d[] b, out Point2d[] d);

                steps.Add(new StairStep(steps.Count, b, a));
                steps.Add(new StairStep(steps.Count, d, c));
                return 2;
            }
            else
                return 0;
        }

        /// <summary>
        /// Divides a landing into a number of steps chosen from its average side length. Both sides
        /// are cut into the same number of parameter ranges, and step i joins piece i of each side.
        /// </summary>
        static int AddVariableStepsToLanding(List<StairStep> steps, Rectangle3d prev, Rectangle3d next, double depth)
        {
            if (!SolveLanding(prev, next, out Point2d[] left, out Point2d[] right))
                return 0;

            Polyline a = new Polyline(left.Convert(p => p.To3d()));
            Polyline b = new Polyline(right.Convert(p => p.To3d()));

            // For sides of 0.2 and 1.0 with depth 0.3, (0.1 + 0.5) / 0.3 gives 2 steps. A result
            // of 0 or 1 falls back to a single landing step.
            int count = (int)Math.Round((0.5 * a.Length + 0.5 * b.Length) / depth);

            if (count <= 1)
                return AddOneStepToLanding(steps, prev, next, depth);

            // The loop below reads count + 1 parameters from each array, one more than the number
            // of pieces.
            double[] ca = DividePolyline(a, count);
            double[] cb = DividePolyline(b, count);

            for (int i = 0; i < count; ++i)
            {
                Polyline part_a = a.Trim(new Interval(ca[i], ca[i + 1]));
                Polyline part_b = b.Trim(new Interval(cb[i], cb[i + 1]));

                // A trim over a zero-length range yields one point. Repeating it gives each step
                // side two points, like the sides of flight steps.
                if (part_a.Count == 1)
                    part_a.Add(part_a[0]);
                if (part_b.Count == 1)
                    part_b.Add(part_b[0]);

                Point2d[] step_left2d = part_a.ToArray().Convert(p => p.To2d());
                Point2d[] step_right2d = part_b.ToArray().Convert(p => p.To2d());

                steps.Add(new StairStep(steps.Count, step_right2d, step_left2d));
            }

            return count;
        }

        /// <summary>
        /// Describes the landing between two flights as a left (inner) and a right (outline) run of
        /// points. Each run goes from the end corners of prev to the start corners of next, with a
        /// corner point in between where the two flights' axes cross. Each side ends up with two or
        /// three points, and the method always returns true.
        /// </summary>
        static bool SolveLanding(Rectangle3d prev, Rectangle3d next, out Point2d[] left, out Point2d[] right)
        {
            List<Point2d> left_list = new List<Point2d>();
            List<Point2d> right_list = new List<Point2d>();

            // Corner(3) and Corner(2) are the inner and outline ends at the top of prev; Corner(0)
            // and Corner(1) below are the inner and outline starts of next.
            left_list.Add(prev.Corner(3).To2d());
            right_list.Add(prev.Corner(2).To2d());

            if (SolveCorner(prev.Corner(3), next.Corner(0), out Point3d x))
                left_list.Add(x.To2d());
            if (SolveCorner(prev.Corner(2), next.Corner(1), out x))
                right_list.Add(x.To2d());

            left_list.Add(next.Corner(0).To2d());
            right_list.Add(next.Corner(1).To2d());

            left = left_list.ToArray();
            right = right_list.ToArray();
            return true;

            // Finds where a line from a along prev's Y axis crosses a line from b along next's Y
            // axis, and takes the average of the closest points on both. It reports no corner when
            // a and b lie within 0.001 of each other, or when the infinite lines do not meet
            // within 0.001, as for parallel axes.
            bool SolveCorner(Point3d a, Point3d b, out Point3d x)
            {
                x = new();

                if (a.DistanceTo(b) < 0.001)
                    return false;

                Line a_dir = new Line(a, prev.Plane.YAxis);
                Line b_dir = new Line(b, next.Plane.YAxis);

                if (!Intersection.LineLine(a_dir, b_dir, out double at, out double bt, 0.001, false))
                    return false;

                x = 0.5 * a_dir.PointAt(at) + 0.5 * b_dir.PointAt(bt);
                return true;
            }
        }

        /// <summary>
        /// Splits a point run into two halves: an odd count splits at its middle point, an even
        /// count at a new point halfway between the two middle points. The callers here only pass
        /// runs longer than two points, and SolveLanding makes at most three.
        /// </summary>
        static void SplitList(Point2d[] points, out Point2d[] first, out Point2d[] second)
        {
            int mid = points.Length / 2;

            if (points.Length % 2 == 0)
            {
                Point2d mid_point = 0.5 * points[mid - 1] + 0.5 * points[mid];
                first = points.Slice(0, mid - 1).Append(mid_point);
                second = points.Slice(mid, points.Length).Insert(0, mid_point);
            }
            else
            {
                first = points.Slice(0, mid + 1);
                second = points.Slice(mid, points.Length);
            }
        }

        /// <summary>
        /// For a polyline of measurable length, returns the parameters from DivideByCount. For one
        /// shorter than 1e-6, it falls back to an array built from 0.0 and count + 1 without
        /// dividing.
        /// </summary>
        private static double[] DividePolyline(Polyline polyline, int count)
        {
            if (polyline.Length > 1.0E-06)
            {
                polyline.DivideByCount(count, out double[] parameters, out Point3d[] _);
                return parameters;
            }

            return ArrayEx.Create(0.0, count + 1);
        }
        #endregion

        /// <summary>
        /// Values are stored without checks; CreateFromPolyline derives rise from height and the
        /// step count before calling this.
        /// </summary>
        public StairCase(double width, double height, double depth, double rise, StairStep[] steps)
        {
            this.Width = width;
            this.Height = height;
            this.Depth = depth;
            this.Rise = rise;
            this.Steps = steps;
        }

        public double Width { get; }
        public double Height { get; }
        public double Depth { get; }
        public double Rise { get; private set; }
        public StairStep[] Steps { get; }

        /// <summary>
        /// Joins every step's left side at Z = 0 into one run. Neighbouring steps share end points,
        /// so near-duplicate consecutive points are dropped first. ReduceSegments then removes
        /// vertices that deviate from a straight run by less than 1e-5.
        /// </summary>
        public Polyline LeftFootprint
        {
            get
            {
                Polyline footprint = new Polyline();
                for (var i = 0; i < this.Steps.Length; i++)
                    footprint.AddRange(this.Steps[i].SideLeft3D(0.0));
                footprint.RemoveNearlyEqualSubsequentPoints(1.0E-06);
                footprint.ReduceSegments(1.0E-05);
                return footprint;
            }
        }

        /// <summary>
        /// Built the same way as LeftFootprint, from the right sides of the steps.
        /// </summary>
        public Polyline RightFootprint
        {
            get
            {
                Polyline footprint = new Polyline();
                for (var i = 0; i < this.Steps.Length; i++)
                    footprint.AddRange(this.Steps[i].SideRight3D(0.0));
                footprint.RemoveNearlyEqualSubsequentPoints(1.0E-06);
                footprint.ReduceSegments(1.0E-05);
                return footprint;
            }
        }

        /// <summary>
        /// Closed plan outline that runs forward along the right side, back along the reversed left
        /// side, then to the first point again. Both sides are rebuilt from the steps on every
        /// read.
        /// </summary>
        public Polyline Footprint
        {
            get
            {
                Polyline footprint = RightFootprint;

                Polyline left = LeftFootprint;
                left.Reverse();

                footprint.AddRange(left);
                footprint.Add(footprint[0]);

                return footprint;
            }
        }

        /// <summary>
        /// Each step side is read at the current Rise, and the wall polylines are produced lazily
        /// as the sequence is enumerated.
        /// </summary>
        public IEnumerable<Polyline> RightWalls => Walls(s => s.SideRight3D(Rise));
        public IEnumerable<Polyline> LeftWalls => Walls(s => s.SideLeft3D(Rise));

        /// <summary>
        /// Groups consecutive step side points into wall outlines. Points stay in one wall while,
        /// in plan, they fall on the line through the wall's first and last points. A turn closes
        /// the wall and starts the next one from the last point, so neighbouring walls share an
        /// edge. A step whose side is one point or starts with a zero-length segment ends the
        /// current wall without starting a new one.
        /// </summary>
        IEnumerable<Polyline> Walls(Func<StairStep, Point3d[]> f)
        {
            Polyline wall = new Polyline();
            foreach (StairStep s in this.Steps)
            {
                Point3d[] result = f(s);

                // Testing Length == 1 first also guarantees at least two points further down,
                // which result[++i] needs.
                if (result.Length == 1 || result[0].EpsilonEquals(result[1], 1.0E-06))
                {
                    if (IsValidWall(ref wall))
                    {
                        yield return CloseWall(ref wall);
                        wall.Clear();
                    }
                    continue;
                }

                for (int i = 0; i < result.Length; ++i)
                {
                    if (IsValidWall(ref wall))
                    {
                        if (IsContinued(result[i], ref wall))
                            wall.Add(result[i]);
                        else
                        {
                            // Read before CloseWall, because CloseWall empties wall through its
                            // ref parameter.
                            Point3d previous = wall.Last;
                            yield return CloseWall(ref wall);
                            wall.Add(previous);
                            wall.Add(result[i]);
                            continue;
                        }
                    }
                    else
                    {
                        // An empty wall takes two points at once, so any wall tested by
                        // IsContinued already has two ends to form a line.
                        wall.Add(result[i]);
                        wall.Add(result[++i]);
                    }
                }
            }

            if (IsValidWall(ref wall))
                yield return CloseWall(ref wall);

            #region local static
            static bool IsValidWall(ref Polyline wall)
            {
                return wall.Count > 1;
            }

            // Z is ignored, so points climbing the stair along one plan line stay in one wall. The
            // line is infinite, so a point past either end still counts as continued.
            static bool IsContinued(Point3d p, ref Polyline wall)
            {
                var a = new Point3d(wall[0].X, wall[0].Y, 0.0);
                var b = new Point3d(wall.Last.X, wall.Last.Y, 0.0);
                p.Z = 0.0;
                var line = new Line(a, b);
                var dist = line.DistanceTo(p, limitToFiniteSegment: false);
                return dist < 1.0E-06;
            }

            // Returns a closed copy and clears the running wall; IsValidWall guarantees the two
            // points read here. A final segment whose two points share XY within 1e-6 is dropped.
            // Ground points at Z = 0 are then added before the first and after the last point when
            // those lie above ground, and the first point is repeated to close the outline along
            // the ground.
            static Polyline CloseWall(ref Polyline wall)
            {
                var wall_running = wall.Duplicate();
                wall.Clear();

                int last = wall_running.Count - 1;
                var a = wall_running[0];
                var b = wall_running[last];
                var adjacent = wall_running[last - 1];

                if (Math.Abs(adjacent.X - b.X) < 1.0E-06 && Math.Abs(adjacent.Y - b.Y) < 1.0E-06)
                    wall_running.RemoveAt(last);

                if (a.Z > 0.0)
                    wall_running.Insert(0, new Point3d(a.X, a.Y, 0.0));
                if (b.Z > 0.0)
                    wall_running.Add(b.X, b.Y, 0.0);

                wall_running.Add(wall_running[0]);
                return wall_running;
            }
            #endregion
        }

        /// <summary>
        /// Uses the first planar Brep made from the closed Footprint, with a tolerance of 1e-4.
        /// </summary>
        public Brep FootprintAsBrep()
        {
            return Brep.CreatePlanarBreps(Footprint.ToPolylineCurve(), 0.0001)[0];
        }

        /// <summary>
        /// Each wall outline becomes a planar face, and the faces must join into exactly one Brep,
        /// otherwise an exception is thrown.
        /// </summary>
        public Brep RightWallsAsBrep()
        {
            List<Brep> faces = new List<Brep>();

            foreach (var polyline in RightWalls)
                faces.AddRange(Brep.CreatePlanarBreps(polyline.ToPolylineCurve(), 0.0001));

            var joined = Brep.JoinBreps(faces, 0.0001);

            if (joined == null || joined.Length != 1)
                throw new Exception("Wall join failed along right staircase edge.");

            return joined[0];
        }

        /// <summary>
        /// Mirrors RightWallsAsBrep along the left side.
        /// </summary>
        public Brep LeftWallsAsBrep()
        {
            List<Brep> faces = new List<Brep>();

            foreach (var polyline in LeftWalls)
                faces.AddRange(Brep.CreatePlanarBreps(polyline.ToPolylineCurve(), 0.0001));

            var joined = Brep.JoinBreps(faces, 0.0001);

            if (joined == null || joined.Length != 1)
                throw new Exception("Wall join failed along left staircase edge.");

            return joined[0];
        }

        /// <summary>
        /// Collects each step's tread face and, from the second step on, the riser below it, then
        /// joins them at 1e-6 into one Brep or throws. The first riser is left out here;
        /// FrontWallAsBrep builds it from the same Rise0 rectangle.
        /// </summary>
        public Brep StepsAsBrep()
        {
            var faces = new List<Brep>();

            void AddRec(Rectangle3d rec)
            {
                // A PlaneSurface over the rectangle's plane and intervals covers exactly the
                // rectangle.
                var s = new PlaneSurface(rec.Plane, rec.X, rec.Y);
                faces.Add(s.ToBrep());
            }

            void AddPln(Polyline pln)
            {
                var brep = Brep.CreatePlanarBreps(pln.ToPolylineCurve(), 1.0E-06)[0];
                faces.Add(brep);
            }

            for (int i = 0; i < this.Steps.Length; ++i)
            {
                if (i > 0)
                    AddRec(this.Steps[i].Rise0(this.Rise));
                AddPln(this.Steps[i].Face(this.Rise));
            }

            var joined = Brep.JoinBreps(faces, 1.0E-06);

            if (joined == null || joined.Length != 1)
                throw new Exception("Step surface join failed.");

            return joined[0];
        }

        /// <summary>
        /// The riser of the first step, as a single planar face.
        /// </summary>
        public Brep FrontWallAsBrep()
        {
            var pln = Steps[0].Rise0(Rise);
            var s = new PlaneSurface(pln.Plane, pln.X, pln.Y);
            return s.ToBrep();
        }

        /// <summary>
        /// Takes the last step's Rise1 rectangle and sets its Y extent to run from 0 to minus the
        /// plane's origin Z, which reaches Z = 0 when the plane's Y axis points straight up.
        /// MakeIncreasing then flips any reversed interval together with the plane, so the
        /// PlaneSurface gets increasing domains.
        /// </summary>
        public Brep BackWallAsBrep()
        {
            var pln = Steps.Last().Rise1(Rise);
            pln.Y = new Interval(0.0, -pln.Plane.OriginZ);
            pln.MakeIncreasing();

            var s = new PlaneSurface(pln.Plane, pln.X, pln.Y);
            return s.ToBrep();
        }

        /// <summary>
        /// Builds only the requested parts and joins them at 1e-6, returning the first piece of the
        /// join. ToBrep(double) calls this with steps only for a thickness of zero or less, and
        /// with all parts for a thickness at or above Height.
        /// </summary>
        public Brep ToBrep(bool footprint, bool steps, bool walls)
        {
            List<Brep> faces = new List<Brep>();

            if (footprint)
                faces.Add(this.FootprintAsBrep());
            if (steps)
                faces.Add(this.StepsAsBrep());
            if (walls)
            {
                faces.Add(this.RightWallsAsBrep());
                faces.Add(this.LeftWallsAsBrep());
                faces.Add(this.FrontWallAsBrep());
                faces.Add(this.BackWallAsBrep());
            }

            var joined = Brep.JoinBreps(faces, 1.0E-06);

            return joined[0];
        }

        /// <summary>
        /// Builds the stair as a slab hanging below the step surfaces. The step Brep is combined
        /// with an underside built from the lowered lines and with side faces reaching up to the
        /// step edges; the result is capped and cut at ground level.
        /// </summary>
        public Brep ToBrep(double thickness)
        {
            if (thickness <= 0.0)
                return ToBrep(footprint: false, steps: true, walls: false);
            if (thickness >= this.Height)
                return ToBrep(footprint: true, steps: true, walls: true);

            // above holds lines across the stair at each change of step surface; below holds the
            // same lines lowered, so the two lists pair up by index.
            CollectThicknessLines(thickness, out Line[] above, out Line[] below);

            List<Brep> faces = new List<Brep>();

            faces.Add(StepsAsBrep());

            // middle steps
            for (int i = 0; i < below.Length - 1;)
            {
                int last_in_sequence = i + 1;

                // Two consecutive lowered lines that are not coplanar are joined by a ruled face.
                // Otherwise the longest coplanar run starting at i becomes one flat face.
                if (!AreCoPlanar(below[i], below[last_in_sequence]))
                {
                    AddTwistedFace(i, last_in_sequence);
                }
                else
                {
                    last_in_sequence = FindLastLineInSequence(below, i);

                    AddStraightFace(i, last_in_sequence);
                }

                i = last_in_sequence;
            }

            // After joining, the remaining open outlines are capped with planar faces. A WorldXY
            // sheet reaching 10 units past the footprint's bounding box is then subtracted to cut
            // the solid at Z = 0. If the difference yields nothing, the uncut solid is returned.
            Brep result = Brep.JoinBreps(faces, 1.0E-06)[0];
            result = result.CapPlanarHoles(1.0E-06);

            BoundingBox bb = Footprint.BoundingBox;
            PlaneSurface cutter = new PlaneSurface(Plane.WorldXY, new Interval(bb.Min.X - 10, bb.Max.X + 10), new Interval(bb.Min.Y - 10, bb.Max.Y + 10));
            Brep[] culled = Brep.CreateBooleanDifference(result, cutter.ToBrep(), 1.0E-06);

            if (culled.IsNullOrEmpty())
                return result;
            else
                return culled[0];

            #region local static

            void AddStraightFace(int first, int lastInclusive)
            {
                var bottom = below[first];
                var last_bottom = below[lastInclusive];

                var dir_0 = bottom.To - bottom.From;
                var dir_1 = last_bottom.From - bottom.From;

                // One planar face covers the whole coplanar run, with X along the first line and Y
                // toward the start of the last line.
                var plane_surface = new PlaneSurface(new Plane(bottom.From, dir_0, dir_1), new Interval(0.0, dir_0.Length), new Interval(0.0, dir_1.Length));
                faces.Add(plane_surface.ToBrep());

                AddLeftFace(first, lastInclusive, new Line(bottom.From, last_bottom.From), above);
                AddRightFace(first, lastInclusive, new Line(bottom.To, last_bottom.To), above);
            }

            void AddTwistedFace(int a, int b)
            {
                Line line_a = below[a];
                Line line_b = below[b];

                // A ruled surface covers the twisted strip between the two lines, which no plane
                // fits.
                NurbsSurface ruled = NurbsSurface.CreateRuledSurface(new LineCurve(line_a), new LineCurve(line_b));
                faces.Add(ruled.ToBrep());

                AddLeftFace(a, b, new Line(line_a.From, line_b.From), above);
                AddRightFace(a, b, new Line(line_a.To, line_b.To), above);
            }

            void AddLeftFace(int first, int lastInclusive, Line flightEdge, Line[] stepEdges)
            {
                AddSideFace(first, lastInclusive, flightEdge, stepEdges, arg => arg.From);
            }

            void AddRightFace(int first, int lastInclusive, Line flightEdge, Line[] stepEdges)
            {
                AddSideFace(first, lastInclusive, flightEdge, stepEdges, arg => arg.To);
            }

            // Outlines one side of the slab: up from the underside start, along the step-edge ends
            // from first to lastInclusive, down to the underside end and back. For inner edges, a
            // second point at the same XY but at the next edge's height draws the riser, giving
            // the stepped profile. Short segments are deleted and collinear ones merged before the
            // outline trims the plane.
            void AddSideFace(int first, int lastInclusive, Line flightEdge, Line[] stepEdges, Func<Line, Point3d> end)
            {
                Polyline pln = new Polyline();

                pln.Add(flightEdge.From);

                for (int i = first; i <= lastInclusive; ++i)
                {
                    Point3d p = end(stepEdges[i]);
                    pln.Add(p);

                    if (i > 0 && i < stepEdges.Length - 1)
                    {
                        p.Z = end(stepEdges[i + 1]).Z;
                        pln.Add(p);
                    }
                }

                pln.Add(flightEdge.To);
                pln.Add(flightEdge.From);

                pln.DeleteShortSegments(1e-6);

                pln.MergeColinearSegments(1e-4, true);

                // The plane's X axis is world Z and its Y axis runs along the flight edge, so the
                // face stands vertically on that edge.
                Brep brep = Brep.CreateTrimmedPlane(new Plane(flightEdge.From, Vector3d.ZAxis, flightEdge.UnitTangent), pln.ToPolylineCurve());
                faces.Add(brep);
            }
            #endregion
        }

        /// <summary>
        /// Lists lines across the stair at every change of step surface, paired with copies lowered
        /// by thickness to form the underside. The first line comes from the first step's Edge0 and
        /// is lowered by rise plus thickness rather than by thickness alone. A step with a side
        /// longer than two points adds a line through its second side points at the step's height,
        /// then each step adds its Edge1.
        /// </summary>
        void CollectThicknessLines(double thickness, out Line[] above, out Line[] below)
        {
            var linesA = new List<Line>();
            var linesB = new List<Line>();

            void AddLine(Line l, double dz)
            {
                // Line is a struct, so the unshifted copy is stored before Transform moves l for
                // the second list.
                linesA.Add(l);
                l.Transform(Transform.Translation(0, 0, -dz));
                linesB.Add(l);
            }

            AddLine(this.Steps[0].Edge0(this.Rise), this.Rise + thickness);
            for (int i = 0; i < this.Steps.Length; ++i)
            {
                StairStep step = this.Steps[i];

                if (step.SideL.Length > 2 || step.SideR.Length > 2)
                {
                    double z = step.Z(this.Rise);
                    AddLine(new Line(new Point3d(step.SideL[1].X, step.SideL[1].Y, z), new Point3d(step.SideR[1].X, step.SideR[1].Y, z)), thickness);
                }

                AddLine(step.Edge1(this.Rise), thickness);
            }

            above = linesA.ToArray();
            below = linesB.ToArray();
        }

        static int FindLastLineInSequence(Line[] lines, int index)
        {
            for (int i = index + 2; i < lines.Length; ++i)
            {
                if (!AreCoPlanar(lines[index], lines[i - 1], lines[i]))
                    return i - 1;
            }

            return lines.Length - 1;
        }

        /// <summary>
        /// Spans a plane from a's direction and the offset between the two starts, or between the
        /// two ends when the starts coincide. Both ends of b must then lie within 1e-6 of it. Lines
        /// that coincide at both ends give no plane and count as not coplanar.
        /// </summary>
        static bool AreCoPlanar(Line a, Line b)
        {
            Vector3d aux = b.From - a.From;
            if (aux.IsTiny(1E-06))
                aux = b.To - a.To;
            if (aux.IsTiny(1E-06))
                return false;

            Plane plane = new Plane(a.From, a.Direction, aux);

            if (Math.Abs(plane.DistanceTo(b.From)) > 1.0e-6)
                return false;
            if (Math.Abs(plane.DistanceTo(b.To)) > 1.0e-6)
                return false;

            return true;
        }

        /// <summary>
        /// Same test with the plane spanned by a and c, checking both ends of b and of c.
        /// </summary>
        static bool AreCoPlanar(Line a, Line b, Line c)
        {
            Vector3d aux = c.From - a.From;
            if (aux.IsTiny(1E-06))
                aux = c.To - a.To;
            if (aux.IsTiny(1E-06))
                return false;

            Plane plane = new Plane(a.From, a.Direction, aux);

            if (Math.Abs(plane.DistanceTo(b.From)) > 1.0e-6)
                return false;
            if (Math.Abs(plane.DistanceTo(b.To)) > 1.0e-6)
                return false;

            if (Math.Abs(plane.DistanceTo(c.From)) > 1.0e-6)
                return false;
            if (Math.Abs(plane.DistanceTo(c.To)) > 1.0e-6)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the stair as one block per step rather than a smooth underside. Each step gets a
        /// block under its first stretch and, when a side has a third point, a second block under
        /// the stretch from the second to the third points. The blocks are joined, capped, merged
        /// and optionally cut at Z = 0 as in ToBrep(double).
        /// </summary>
        public Brep ToBrep(double thickness, bool cutBelowGround)
        {
            var parts = new List<Brep>();

            foreach (var step in Steps)
            {
                var above = step.SideLeft3D(Rise);
                var below = step.SideRight3D(Rise);

                AddStepBlock(new Line(above[0], below[0]), new Line(above[1], below[1]));

                if (above.Length > 2 && below.Length > 2) // two below: two above
                    AddContinuedBlock(new Line(above[1], below[1]), new Line(above[2], below[2]));
                else if (above.Length > 2) // one below: two above
                    AddContinuedBlock(new Line(above[1], below[1]), new Line(above[2], below[1]));
                else if (below.Length > 2) // two below: one above
                    AddContinuedBlock(new Line(above[1], below[1]), new Line(above[1], below[2]));
            }

            Brep result = Brep.JoinBreps(parts, 1.0E-06)[0];
            result = result.CapPlanarHoles(1.0E-06);

            // Merging coplanar faces at 1e-5 removes seams where neighbouring blocks share a
            // plane.
            result.MergeCoplanarFaces(1.0E-05);

            if (cutBelowGround)
            {
                BoundingBox bb = Footprint.BoundingBox;
                PlaneSurface cutter = new PlaneSurface(Plane.WorldXY, new Interval(bb.Min.X - 10, bb.Max.X + 10), new Interval(bb.Min.Y - 10, bb.Max.Y + 10));
                Brep[] culled = Brep.CreateBooleanDifference(result, cutter.ToBrep(), 1.0E-06);

                // Any null or empty outcome of the difference keeps the uncut solid.
                result = (culled == null || culled.Length == 0) ? result : culled[0] ?? result;
            }

            return result;

            #region local static

            // Block under one step, made of a top face across the step, a face dropping by Rise
            // from the first edge, and an underside. The underside runs from the first edge
            // lowered by Rise plus thickness to the second edge lowered by thickness, and two side
            // quads close the block. Quads whose corners lie on one line are skipped by AddFace.
            void AddStepBlock(Line upperBack, Line upperFront)
            {
                var lowerBack = upperBack;
                lowerBack.Transform(Transform.Translation(0, 0, -Rise));
                var lowerFront = upperBack;
                lowerFront.Transform(Transform.Translation(0, 0, -(Rise + thickness)));
                var below0 = upperFront;
                below0.Transform(Transform.Translation(0, 0, -thickness));

                var faces = new List<Brep>();

                AddFace(upperBack.From, upperBack.To, upperFront.To, upperFront.From);
                AddFace(upperBack.From, upperBack.To, lowerBack.To, lowerBack.From);
                AddFace(lowerFront.From, lowerFront.To, below0.To, below0.From);
                AddFace(upperBack.From, upperFront.From, below0.From, lowerFront.From);
                AddFace(upperBack.To, upperFront.To, below0.To, lowerFront.To);

                Brep b = Brep.JoinBreps(faces, 1.0E-06)[0];
                parts.Add(b);

                #region local static function

                 void AddFace(Point3d a, Point3d b, Point3d c, Point3d d)
                 {
                     Surface surface = CreateFromFourCorners(a, b, c, d);
                     if (surface != null)
                         faces.Add(surface.ToBrep());
                 }
                #endregion
            }

            // A block of constant thickness under the stretch from upper to below, made of a top
            // face, an underside lowered by thickness and two side faces, with no riser.
            void AddContinuedBlock(Line upper, Line below)
            {
                var lowerBack = upper;
                lowerBack.Transform(Transform.Translation(0, 0, -thickness));
                var lowerFront = below;
                lowerFront.Transform(Transform.Translation(0, 0, -thickness));

                var faces = new List<Brep>();

                AddFace(upper.From, upper.To, below.To, below.From);
                AddFace(lowerBack.From, lowerBack.To, lowerFront.To, lowerFront.From);
                AddFace(upper.From, below.From, lowerFront.From, lowerBack.From);
                AddFace(upper.To, below.To, lowerFront.To, lowerBack.To);

                Brep b = Brep.JoinBreps(faces, 1.0E-06)[0];
                parts.Add(b);

                #region local static function

                 void AddFace(Point3d a, Point3d b, Point3d c, Point3d d)
                 {
                     Surface surface = CreateFromFourCorners(a, b, c, d);
                     if (surface != null)
                         faces.Add(surface.ToBrep());
                 }
                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Utility function needed for various things that fail with collinear vertices.
        /// </summary>
        internal static Surface CreateFromFourCorners(Point3d p0, Point3d p1, Point3d p2, Point3d p3)
        {
            if (Line.TryFitLineToPoints(new[] { p0, p1, p2, p3 }, out var line))
            {
                if (line.DistanceTo(p0, false) < 1e-6 && line.DistanceTo(p1, false) < 1e-6 && line.DistanceTo(p2, false) < 1e-6 && line.DistanceTo(p3, false) < 1e-6)
                {
                    // all points are on the same line, this cannot be filled by a surface
                    return null;
                }
            }
            else
            {
                // there is no line at all, so the corners do not work either
                return null;
            }

            // at this point, we have at least two disticnt points that can be used to describe a line 

            // check if a plane is possible
            var sshort = p0.DistanceTo(p1);
            // sshort and lshort are the lengths of sides p0-p1 and p0-p3, which become the
            // PlaneSurface extents.
            var lshort = p0.DistanceTo(p3);

            // so p0 to p2 is a diagonal and we have not yet determined a line while p0 is not yet on a side
            if (sshort > 1.0e-6 && lshort > 1.0e-6)
            {
                // IsParallelTo returns 1 only for vectors pointing the same way, so this accepts
                // p0, p1, p2, p3 running around a parallelogram in order. With perpendicular sides
                // it is a rectangle, built exactly as a PlaneSurface.
                if ((p1 - p0).IsParallelTo(p2 - p3) == 1 && (p3 - p0).IsParallelTo(p2 - p1) == 1)
                {
                    if ((p1 - p0).IsPerpendicularTo(p3 - p0))
                    {
                        // this is a planar surface with all points and no colinear points on one line
                        return new PlaneSurface(new Plane(p0, p1 - p0, p3 - p0), new Interval(0, sshort), new Interval(0, lshort));
                    }
                }
            }

            // Any other quad that is not degenerate, including one with a zero-length side at p0,
            // becomes a NurbsSurface through the four corners.
            return NurbsSurface.CreateFromCorners(p0, p1, p2, p3);
        }
    }
}
