/*
 * Holds the abstract base for constraint goals and a set of static solvers, each of which moves 2D
 * points so that one geometric relation holds: alignment, distance, collinearity,
 * perpendicularity, coincidence, tangency, arc length or arc radius. A goal keeps the edges it
 * references and can report whether it depends on a node or scalar id. It returns null from
 * RemoveReferents when one of its edges is removed. The Node overloads read each node's Location
 * and IsFixed flag, turn fixed nodes into pivots or anchors, call the Point2d overloads and return
 * new positions through out parameters. Several solvers move only part of the way (often half)
 * toward the target, so a single call narrows the gap rather than closing it. Degenerate input
 * such as zero-length segments makes them return false.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper2.Types.Constraints.Goals
{
    public abstract class Goal
    {
        /// <summary>
        /// Edges passed at construction; never null after the constructor, and they decide both
        /// dependency queries and removal.
        /// </summary>
        protected readonly Edge[] _edges;

        /// <summary>
        /// Every instance gets a fresh Guid. A null edge array becomes an empty one, so a goal
        /// built this way depends on nothing and is never removed by RemoveReferents.
        /// </summary>
        protected Goal(Nomen nomen, UI.Icon.IIcon icon, params Edge[] referencedEdges)
        {
            Id = Guid.NewGuid();
            Icon = icon;
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            _edges = referencedEdges ?? new Edge[0];
            EdgeCount = _edges.Length;
        }

        public Nomen Nomen { get; }

        public UI.Icon.IIcon Icon { get; }

        public Guid Id { get; internal set; }

        public int EdgeCount { get; }

        /// <summary>
        /// Plain array access, so an index outside 0..EdgeCount-1 throws IndexOutOfRangeException.
        /// </summary>
        public Edge Edge(int index) => _edges[index];

        /// <summary>
        /// True as soon as any referenced edge uses the id as its NodeA, NodeB or Scalar; an edge's
        /// own Id is not checked here.
        /// </summary>
        public bool DependsOnId(Guid nodeId)
        {
            for (int i = 0; i < _edges.Length; i++)
            {
                if (_edges[i].NodeA == nodeId || _edges[i].NodeB == nodeId || _edges[i].Scalar == nodeId)
                    return true;
            }

            return false;
        }

        public abstract bool Apply(IIteration iteration);

        /// <summary>
        /// Returns null, which marks the goal for dropping, when any referenced edge's Id is in the
        /// set; otherwise returns the same instance. Matching is by edge Id, unlike DependsOnId
        /// which matches node and scalar ids.
        /// </summary>
        public virtual Goal RemoveReferents(HashSet<Guid> map)
        {
            for (int i = 0; i < _edges.Length; i++)
            {
                if (map.Contains(_edges[i].Id))
                    return null;
            }

            return this;
        }

        /// <summary>
        /// Rotates the segment so that it runs along direction, pivoting on the anchor or else on
        /// the midpoint; rotation keeps the length. Example: a=(0,0), b=(2,2), direction (1,0) with
        /// no anchor pivots on (1,1), giving a=(1-√2,1), b=(1+√2,1).
        /// </summary>
        public static bool SolveAlign(ref Point2d a, ref Point2d b, Vector2d direction, Point2d? anchor = null)
        {
            Vector2d ab = b - a;
            // Coincident points have no direction to rotate, so nothing is moved and false is
            // returned.
            if (ab.IsTiny(1e-32))
                return false;

            // Direction is oriented with Flip against ab before the rotation is built.
            direction = direction.Flip(ab);
            Point2d midpoint = anchor ?? (0.5 * a + 0.5 * b);

            Transform rotate = Rhino.Geometry.Transform.Rotation(ab.To3d(), direction.To3d(), midpoint.To3d());
            a.Transform(rotate);
            b.Transform(rotate);

            return true;
        }

        /// <summary>
        /// Scales both points about the anchor, or else the midpoint, by separation/d0. Example:
        /// a=(0,0), b=(4,0), separation 2 and no anchor scale by 0.5 about (2,0), giving (1,0) and
        /// (3,0); with anchor a, b goes to (2,0) and a stays.
        /// </summary>
        public static bool SolveDistance(ref Point2d a, ref Point2d b, double separation, Point2d? anchor)
        {
            double d0 = a.DistanceTo(b);
            // A zero distance cannot be scaled to any other length, so the points are left
            // unchanged.
            if (d0 < 1e-64)
                return false;

            Transform scale = Transform.Scale((anchor ?? (0.5 * a + 0.5 * b)).To3d(), separation / d0);
            a.Transform(scale);
            b.Transform(scale);

            return true;
        }

        /// <summary>
        /// Moves both segments onto one shared line and returns false only when no line can be
        /// fitted.
        /// </summary>
        public static bool SolveCollinear(ref Point2d a, ref Point2d b, ref Point2d c, ref Point2d d, Point2d? anchor1 = null, Point2d? anchor2 = null)
        {
            Point3d aa = a.To3d();
            Point3d bb = b.To3d();
            Point3d cc = c.To3d();
            Point3d dd = d.To3d();

            Line representative;

            // Two distinct anchors fix the line exactly. Otherwise the line is fitted through all
            // four points and then moved through the single anchor present, keeping the fitted
            // direction. Coincident anchors fall through to the fit and use anchor1.
            if (anchor1 is not null && anchor2 is not null && anchor1.Value.DistanceTo(anchor2.Value) > 1e-32)
                representative = new Line(anchor1.Value.To3d(), anchor2.Value.To3d());
            else if (!Line.TryFitLineToPoints([aa, bb, cc, dd], out representative))
                return false;
            else if (anchor1 != null)
                representative = new Line(anchor1.Value.To3d(), representative.Direction);
            else if (anchor2 != null)
                representative = new Line(anchor2.Value.To3d(), representative.Direction);

            // Each pair is first turned about its own midpoint to the line's direction; their
            // return values are not checked.
            SolveAlign(ref a, ref b, representative.Direction.To2d());
            SolveAlign(ref c, ref d, representative.Direction.To2d());

            // Projects the rotated positions, so the rotation is kept by projection.
            a = representative.ClosestPoint(a.To3d(), false).To2d();
            b = representative.ClosestPoint(b.To3d(), false).To2d();
            c = representative.ClosestPoint(c.To3d(), false).To2d();
            d = representative.ClosestPoint(d.To3d(), false).To2d();

            return true;
        }

        /// <summary>
        /// Turns ab and cd until they are at right angles, pivoting each on a fixed endpoint when
        /// there is one. Fails for a zero-length segment or for segments pointing in exactly
        /// opposite directions.
        /// </summary>
        public static bool SolvePerpendicular(ref Point2d a, ref Point2d b, ref Point2d c, ref Point2d d, bool fixA, bool fixB, bool fixC, bool fixD)
        {
            Vector2d ab = b - a;
            Vector2d cd = d - c;

            if (!ab.Unitize()) return false;
            if (!cd.Unitize()) return false;

            Vector2d representative = Vector2d.Unset;
            Vector2d adjacent = Vector2d.Unset;

            // A fully fixed segment supplies the reference direction, and its partner is aimed 90°
            // from it; ab takes precedence when both are fully fixed.
            if (fixA & fixB)
            {
                representative = ab;
                adjacent = ab;
                adjacent.Rotate(0.5 * Math.PI);
            }
            else if (fixC & fixD)
            {
                representative = cd;
                adjacent = cd;
                adjacent.Rotate(0.5 * Math.PI);
            }
            else
            {
                // With neither segment fully fixed, the unit vectors are summed and the sum is
                // rotated by +45° and -45°. This gives two perpendicular targets placed
                // symmetrically about the mean direction, so each segment turns by a similar
                // amount.
                Vector2d uAverage = ab + cd;
                if (uAverage.IsTiny(1e-32))
                    return false;

                representative = uAverage;
                representative.Rotate(0.25 * Math.PI);
                adjacent = uAverage;
                adjacent.Rotate(-0.25 * Math.PI);
            }

            if (!representative.Angle(ab, out double t0, out double t1)) return false;
            if (!representative.Angle(cd, out double t2, out double t3)) return false;

            Point2d? anchor1 = null;
            Point2d? anchor2 = null;

            if (fixA) anchor1 = a;
            else if (fixB) anchor1 = b;

            if (fixC) anchor2 = c;
            else if (fixD) anchor2 = d;

            // Compares the smaller of the two angle outputs of each segment. If ab's is larger
            // than cd's, the targets are swapped, so the segment nearer the representative by this
            // measure takes it.
            if (Math.Min(t0, t1) > Math.Min(t2, t3))
                Maths.Swap(ref representative, ref adjacent);

            SolveAlign(ref a, ref b, representative, anchor1);
            SolveAlign(ref c, ref d, adjacent, anchor2);

            return true;
        }

        /// <summary>
        /// Brings point p onto the line through a and b, or onto the segment when infinite is
        /// false, by moving p and the line toward each other.
        /// </summary>
        public static bool SolveLineCoincidence(ref Point2d p, ref Point2d a, ref Point2d b, bool fixP, bool fixA, bool fixB, bool infinite)
        {
            Line line = new Line(a.To3d(), b.To3d());
            double t = line.ClosestParameter(p.To3d());

            // For a finite segment the foot parameter is clamped to 0..1, so q is an end point
            // when p projects beyond the segment.
            if (!infinite)
                t = t.Clip(0.0, 1.0);

            Point2d q = line.PointAt(t).To2d();

            // If both line ends are fixed, only p can move, so it snaps to q directly.
            if (fixA && fixB)
            {
                p = q;
                return true;
            }

            // A free p goes halfway to q; the line then covers the rest of the gap.
            if (!fixP)
                p = 0.5 * q + 0.5 * p;

            // With a fixed, the line is rotated about a toward the updated p. b keeps its distance
            // from a, so the segment length is preserved.
            if (fixA)
            {
                Vector2d representative = (p - a).Flip(line.Direction.To2d());
                Transform rotate = Transform.Rotation(line.Direction, representative.To3d(), a.To3d());

                line.Transform(rotate);
                b = line.To.To2d();
            }
            else if (fixB)
            {
                // Mirror of the fixed-a case: the line is rotated about b using the reversed
                // direction, and a is the end that moves.
                Vector2d representative = (p - b).Flip(-line.Direction.To2d());
                Transform rotate = Transform.Rotation(-line.Direction, representative.To3d(), b.To3d());

                line.Transform(rotate);
                a = line.From.To2d();
            }
            else
            {
                // With no end fixed, the line is translated by p−q, which carries the foot q onto
                // p without changing direction or length.
                Vector2d displacement = p - q;
                a += displacement;
                b += displacement;
            }

            return true;
        }

        /// <summary>
        /// Brings p onto the circle with centre c that passes through rim point r, changing p, the
        /// centre or the radius depending on which points are fixed.
        /// </summary>
        public static bool SolveCircleCoincidence(ref Point2d p, ref Point2d c, ref Point2d r, bool fixP, bool fixC, bool fixR)
        {
            Circle circle = new Circle(c.To3d(), c.DistanceTo(r));

            // Returns false when no closest parameter exists, for example when p sits on the
            // centre.
            if (!circle.ClosestParameter(p.To3d(), out double t))
                return false;

            Point2d q = circle.PointAt(t).To2d();

            if (fixC && fixR)
            {
                p = q;
                return true;
            }

            if (!fixP)
                p = 0.5 * q + 0.5 * p;

            // Fixed centre: r stays on its current ray from c but moves to distance |c−p|, so the
            // circle grows or shrinks to reach p.
            if (fixC)
            {
                Vector2d cp = r - c;
                cp.Unitize();
                cp *= c.DistanceTo(p);
                r = c + cp;
            }
            else if (fixR)
            {
                // Fixed rim point: the chord from r to p is rotated 90° about its midpoint to give
                // the perpendicular bisector. Projecting c onto it makes c equidistant from r and
                // p.
                Line cr = new Line(r.To3d(), p.To3d());
                cr.Transform(Transform.Rotation(0.5 * Math.PI, Vector3d.ZAxis, cr.PointAt(0.5)));
                c = cr.ClosestPoint(c.To3d(), false).To2d();
            }
            else
            {
                // Neither fixed: the centre moves by half of the remaining gap p−q, and r is
                // placed in its old direction at the new distance to p.
                Vector2d ui = p - q;
                Vector2d pc = r - c;
                pc.Unitize();

                c = c + 0.5 * ui;
                r = c + pc * c.DistanceTo(p);
            }

            return true;
        }

        /// <summary>
        /// Pulls p and the arc from a to b with the given bulge toward each other. The arc is
        /// shifted sideways and its bulge recomputed so that it passes through a, b and p.
        /// </summary>
        public static bool SolveArcCoincidence(ref Point2d p, ref Point2d a, ref Point2d b, ref double bulge, bool fixP, bool fixA, bool fixB)
        {
            Curve arc = Curve.CreateArc(a, b, bulge);
            Point2d q = arc.ClosestPoint(p);
            
            // An invalid closest point is reported as failure, with nothing changed.
            if (!q.IsValid)
                return false;

            if (!fixP)
                p = 0.5 * q + 0.5 * p;

            // Attempt to fix chord and bulge.
            Point2d m = 0.5 * a + 0.5 * b;
            Vector2d chord = b - a;
            chord = new Vector2d(-chord.Y, chord.X);
            // The chord normal is oriented with Flip toward p as seen from the chord midpoint; a
            // zero-length chord has no normal and fails.
            chord = chord.Flip(p - m);
            if (!chord.Unitize())
                return false;

            // Both ends move by half the remaining p–q distance. With a free p, that distance is
            // already halved, so the chord moves a quarter of the original gap.
            chord *= 0.5 * p.DistanceTo(q);

            a += chord;
            b += chord;
            bulge = Curve.ComputeBulgeFlexible(a, b, p);
            return true;
        }

        /// <summary>
        /// Lines the pair up with the Y axis, pivoting on a when fixed, else on b, else on their
        /// midpoint.
        /// </summary>
        public static bool SolveVertical(Node a, Node b, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;
            Point2d? anchor = null;

            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;

            return SolveAlign(ref aa, ref bb, new(0.0, 1.0), anchor);
        }

        /// <summary>
        /// Same as SolveVertical but along the X axis.
        /// </summary>
        public static bool SolveHorizontal(Node a, Node b, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;
            Point2d? anchor = null;

            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;

            return SolveAlign(ref aa, ref bb, new(1.0, 0.0), anchor);
        }
        
        /// <summary>
        /// Sets the signed X difference bb.X − aa.X to horizontalSeparation and leaves Y unchanged.
        /// Example: X values 0 and 10 with separation 4 and neither fixed give 3 and 7. A fixed a
        /// takes precedence over a fixed b, and the method always returns true.
        /// </summary>
        public static bool SolveWidth(Node a, Node b, double horizontalSeparation, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;

            if (a.IsFixed)
                bb.X = aa.X + horizontalSeparation;
            else if (b.IsFixed)
                aa.X = bb.X - horizontalSeparation;
            else
            {
                double mx = 0.5 * aa.X + 0.5 * bb.X;
                aa.X = mx - 0.5 * horizontalSeparation;
                bb.X = mx + 0.5 * horizontalSeparation;
            }


            return true;
        }

        /// <summary>
        /// Y counterpart of SolveWidth, with the same precedence; it always returns true.
        /// </summary>
        public static bool SolveHeight(Node a, Node b, double verticalSeparation, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;

            if (a.IsFixed)
                bb.Y = aa.Y + verticalSeparation;
            else if (b.IsFixed)
                aa.Y = bb.Y - verticalSeparation;
            else
            {
                double my = 0.5 * aa.Y + 0.5 * bb.Y;
                aa.Y = my - 0.5 * verticalSeparation;
                bb.Y = my + 0.5 * verticalSeparation;
            }

            return true;
        }

        /// <summary>
        /// Node form of SolveAlign with an arbitrary direction; the first fixed node found is the
        /// pivot.
        /// </summary>
        public static bool SolveAlign(Node a, Node b, Vector2d direction, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;
            Point2d? anchor = null;

            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;

            return SolveAlign(ref aa, ref bb, direction, anchor);
        }

        /// <summary>
        /// Node form of SolveDistance; a fixed node stays put while its partner moves along the
        /// line joining them.
        /// </summary>
        public static bool SolveDistance(Node a, Node b, double separation, out Point2d aa, out Point2d bb)
        {
            aa = a.Location;
            bb = b.Location;
            Point2d? anchor = null;

            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;

            return SolveDistance(ref aa, ref bb, separation, anchor);
        }

        /// <summary>
        /// Collects up to two anchors from fixed nodes in order a, b, c, d. The first fixed node
        /// goes to anchor1, and each later one overwrites anchor2. For example, with a, c and d
        /// fixed, the anchors are a and d.
        /// </summary>
        public static bool SolveCollinear(Node a, Node b, Node c, Node d, out Point2d aa, out Point2d bb, out Point2d cc, out Point2d dd)
        {
            aa = a.Location;
            bb = b.Location;
            cc = c.Location;
            dd = d.Location;

            Point2d? anchor1 = null;
            Point2d? anchor2 = null;

            void SetAnchor(Point2d x)
            {
                if (anchor1 is null)
                    anchor1 = x;
                else
                    anchor2 = x;
            }

            if (a.IsFixed) SetAnchor(aa);
            if (b.IsFixed) SetAnchor(bb);
            if (c.IsFixed) SetAnchor(cc);
            if (d.IsFixed) SetAnchor(dd);

            return SolveCollinear(ref aa, ref bb, ref cc, ref dd, anchor1, anchor2);
        }

        public static bool SolvePerpendicular(Node a, Node b, Node c, Node d, out Point2d aa, out Point2d bb, out Point2d cc, out Point2d dd)
        {
            aa = a.Location;
            bb = b.Location;
            cc = c.Location;
            dd = d.Location;

            // Passes each node's fixed flag straight through, so any fixed endpoint can become a
            // rotation pivot.
            return SolvePerpendicular(ref aa, ref bb, ref cc, ref dd, a.IsFixed, b.IsFixed, c.IsFixed, d.IsFixed);
        }

        /// <summary>
        /// Treats the circumference target as a distance of circumference/(2π), the radius, between
        /// the two nodes. Example: circumference 2π gives a separation of 1.
        /// </summary>
        public static bool SolveCircumference(Node a, Node b, double circumference, out Point2d aa, out Point2d bb)
        {
            return SolveDistance(a, b, circumference * (1.0/(2.0 * Math.PI)), out aa, out bb);
        }

        /// <summary>
        /// Adjusts the arc from a to b with the given bulge toward arc length `length`. The new
        /// endpoints go out through aa and bb and the new bulge through cc, whose sign follows the
        /// (possibly nudged) input bulge.
        /// </summary>
        public static bool SolveArcLength(Node a, Node b, double bulge, double length, out Point2d aa, out Point2d bb, out double cc)
        {
            aa = a.Location;
            bb = b.Location;
            cc = bulge;

            // When the chord is shorter than the target, only a curved arc can reach it. A zero or
            // almost-zero bulge is pushed at least 1e-10 away from zero, keeping its sign, before
            // the arc is built; cc keeps the original value.
            if (aa.DistanceTo(bb) < length)
            {
                if (bulge.Equals(0.0))
                    bulge = 1e-10;
                else if (bulge > 0.0 && bulge < 1e-10)
                    bulge += 1e-10;
                else if (bulge < 0.0 && bulge > -1e-10)
                    bulge -= 1e-10;
            }

            Curve curve = Curve.CreateArc(aa, bb, bulge);
            double current = curve.Length;

            // With a tolerance this small, this exits only when the length already matches almost
            // exactly.
            if (Math.Abs(current - length) < 1e-32)
                return true;

            // Endpoints cannot move, so only the bulge changes to fit the target length over the
            // fixed chord.
            if (a.IsFixed && b.IsFixed)
            {
                cc = Math.Sign(bulge) * SolveArcBulgeLength(aa.DistanceTo(bb), length);
                return true;
            }

            // A straight edge's length is its chord, so the distance solver handles it from the
            // original node locations.
            if (curve.Type == EdgeType.Line)
                return SolveDistance(a, b, length, out aa, out bb);

            // Scales toward the average of target and current length, which covers half the
            // difference in one step. Example: current 10 and target 6 give factor 0.8.
            double scaleFactor = (0.5 * length + 0.5 * current) / current;
            Point2d anchor;
            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;
            else anchor = 0.3 * curve.Centre + 0.35 * curve.PointAt(0.0) + 0.35 * curve.PointAt(1.0);

            Transform scale = Transform.Scale(anchor.To3d(), scaleFactor);
            aa.Transform(scale);
            bb.Transform(scale);
            cc = Math.Sign(bulge) * SolveArcBulgeLength(aa.DistanceTo(bb), length);

            return true;
        }

        /// <summary>
        /// Bisects on the arc's mid-height over a chord of length span to find the height whose arc
        /// reaches `length`. At height `length`, the arc is at least twice that long, so the
        /// bracket always encloses the target.
        /// </summary>
        private static double SolveArcBulgeLength(double span, double length)
        {
            // A target no longer than the chord can only be met by a straight edge, which has
            // bulge 0.
            if (length <= span)
                return 0.0;

            double low = 0.0;
            double high = length;

            for (int i = 1; i < 128; i++)
            {
                double bulge = 0.5 * low + 0.5 * high;
                // The arc passes through both chord ends and the apex at the trial height above
                // the chord midpoint.
                Arc arc = new Arc(Point3d.Origin, new Point3d(0.5 * span, bulge, 0.0), new Point3d(span, 0.0, 0.0));

                double arcLength = arc.Length;

                // Converges within 1e-6 in length and converts the arc to a bulge value.
                if (Math.Abs(arcLength - length) < 1e-6)
                    return Curve.ComputeBulge(arc);

                if (arcLength < length)
                    low = bulge;
                else
                    high = bulge;
            }

            // After the loop ends without converging, the midpoint of the remaining height bracket
            // is returned.
            return 0.5 * low + 0.5 * high;
        }

        /// <summary>
        /// Makes the line a–b tangent to the circle with centre c through rim point r. The rim
        /// node's parameter on the circle is recorded first, so r keeps its angular position when
        /// the circle moves or resizes.
        /// </summary>
        public static bool SolveLineCircleTangent(Node a, Node b, Node c, Node r, out Point2d aa, out Point2d bb, out Point2d cc, out Point2d rr)
        {
            Circle circle = new Circle(c.Location.To3d(), c.Location.DistanceTo(r.Location));
            Line line= new Line(a.Location.To3d(), b.Location.To3d());
            circle.ClosestParameter(r.Location.To3d(), out double ru);

            if (!SolveLineCircleTangent(circle, line, out circle, out line))
            {
                aa = a.Location;
                bb = b.Location;
                cc = c.Location;
                rr = r.Location;
                return false;
            }

            aa = line.From.To2d();
            bb = line.To.To2d();
            cc = circle.Center.To2d();
            rr = circle.PointAt(ru).To2d();
            return true;
        }

        /// <summary>
        /// Finds a target tangent point and then changes both shapes so that each passes through
        /// it.
        /// </summary>
        private static bool SolveLineCircleTangent(Circle circle, Line line, out Circle cc, out Line ll)
        {
            if (!FindTangentPoint(circle, line, out Point2d tangent))
            {
                ll = line;
                cc = circle;
                return false;
            }

            // Rotating the line about its own midpoint until it points at the target makes the
            // line pass through that point while keeping its length.
            Vector3d rotation = tangent.To3d() - line.PointAt(0.5);
            Vector3d pole = line.Direction.Flip(rotation);
            line.Transform(Transform.Rotation(pole, rotation, line.PointAt(0.5)));
            ll = line;

            // The centre moves half the way from the circle's nearest point toward the target, and
            // the radius is then reset so that the circle passes exactly through it.
            Vector3d displacement = 0.5 * (tangent.To3d() - circle.ClosestPoint(tangent.To3d()));
            circle.Center = circle.Center + displacement;
            circle.Radius = circle.Center.DistanceTo(tangent.To3d());
            cc = circle;

            return true;
        }

        private static bool FindTangentPoint(Circle circle, Line line, out Point2d point)
        {
            // If the line misses the circle the circle point nearest to the line is aimed at.
            LineCircleIntersection inter = Intersection.LineCircle(line, circle, out _, out Point3d pa, out _, out Point3d pb);
            // With one intersection, pa is that point. With two, pa is the circle point nearest
            // their midpoint, which is where a tangent would touch.
            if (inter == LineCircleIntersection.None)
            {
                pa = circle.ClosestPoint(line.ClosestPoint(circle.Center, false));
            }
            else if (inter == LineCircleIntersection.Multiple)
                pa = circle.ClosestPoint(0.5 * pa + 0.5 * pb);

            // The target is halfway between the circle point and its projection on the infinite
            // line, so both shapes move a similar amount. It always returns true.
            pb = line.ClosestPoint(pa, false);
            point = new Point2d(0.5 * pa.X + 0.5 * pb.X, 0.5 * pa.Y + 0.5 * pb.Y);
            return true;
        }

        /// <summary>
        /// Makes the circle with centre a through rim b tangent to the circle with centre c through
        /// rim d.
        /// </summary>
        public static bool SolveCircleCircleTangent(Node a, Node b, Node c, Node d, out Point2d aa, out Point2d bb, out Point2d cc, out Point2d dd)
        {
            // When both circles share one rim node, the three distinct points are first projected
            // onto a best-fit line and d takes b's new position, so the shared point stays shared
            // and the circles meet along that line.
            if (b.Id == d.Id && Line.TryFitLineToPoints(
                [a.Location.To3d(), b.Location.To3d(), c.Location.To3d()], out Line current))
            {
                a = a.WithLocation(current.ClosestPoint(a.Location.To3d(), false).To2d());
                b = b.WithLocation(current.ClosestPoint(b.Location.To3d(), false).To2d());
                c = c.WithLocation(current.ClosestPoint(c.Location.To3d(), false).To2d());
                d = b;
            }

            Circle circleA = new Circle(a.Location.To3d(), a.Location.DistanceTo(b.Location));
            Circle circleB = new Circle(c.Location.To3d(), c.Location.DistanceTo(d.Location));

            // The rim parameters are stored so the rim nodes keep their angular positions on the
            // resized circles.
            circleA.ClosestParameter(b.Location.To3d(), out double tB);
            circleB.ClosestParameter(d.Location.To3d(), out double tD);

            if (!SolveCircleCircleTangent(circleA, circleB, out circleA, out circleB))
            {
                aa = a.Location;
                bb = b.Location;
                cc = c.Location;
                dd = d.Location;
                return false;
            }

            aa = circleA.Center.To2d();
            bb = circleA.PointAt(tB).To2d();
            cc = circleB.Center.To2d();
            dd = circleB.PointAt(tD).To2d();
            return true;
        }

        private static bool SolveCircleCircleTangent(Circle circleA, Circle circleB, out Circle ca, out Circle cb)
        {
            ca = circleA;
            cb = circleB;

            double sumR = circleA.Radius + circleB.Radius;
            Vector3d dx = circleB.Center - circleA.Center;
            double div = dx.Length - sumR;
            // Each centre moves a quarter of the gap between the centre distance and the radius
            // sum. Example: radii 1 and 2 with centres 6 apart move each centre 0.75 toward the
            // other, to 4.5 apart.
            Vector3d disp1 = 0.25 * div * (dx / dx.Length);
            ca.Center += disp1;
            cb.Center -= disp1;

            double dist = circleB.Center.DistanceTo(circleA.Center);
            // Scaling both radii by dist / sumR makes their sum equal the original centre
            // distance, e.g. radii 1 and 2 at distance 6 become 2 and 4.
            double mult = dist / sumR;
            ca.Radius *= mult;
            cb.Radius *= mult;

            return true;
        }

        /// <summary>
        /// Joins a line and an arc tangentially at whichever pair of their endpoints is closest.
        /// The arc's bulge is recomputed from the adjusted arc.
        /// </summary>
        public static bool SolveLineArcTangent(Node a, Node b, Node c, Node d, Scalar x, out Point2d aa, out Point2d bb, out Point2d cc, out Point2d dd, out double xx)
        {
            aa = a.Location;
            bb = b.Location;
            cc = c.Location;
            dd = d.Location;
            xx = x.Value;

            Curve line = Curve.CreateLine(aa, bb);
            Curve arc = Curve.CreateArc(cc, dd, xx);
            Line sLine = line.ToLine();
            Arc sArc = arc.ToArc();

            if (!SolveLineArcTangent(sArc, sLine, out sArc, out sLine))
                return false;

            aa = sLine.From.To2d();
            bb = sLine.To.To2d();
            cc = sArc.StartPoint.To2d();
            dd = sArc.EndPoint.To2d();
            xx = Curve.ComputeBulge(sArc);
            return true;
        }

        private static bool SolveLineArcTangent(Arc arc, Line line, out Arc aa, out Line ll)
        {
            Point3d arcStart = arc.StartPoint;
            Point3d arcEnd = arc.EndPoint;
            Point3d lineStart = line.From;
            Point3d lineEnd = line.To;

            double da = lineStart.DistanceToSquared(arcStart);
            double db = lineStart.DistanceToSquared(arcEnd);
            double dc = lineEnd.DistanceToSquared(arcStart);
            double dd = lineEnd.DistanceToSquared(arcEnd);

            aa = arc;
            ll = line;

            // Orientation is normalised so that the line's end meets the arc's start. The line is
            // flipped and/or the arc reversed as needed and then restored, keeping the callers'
            // endpoint roles. Ties go to the earlier test.
            if (IsSmallest(da, db, dc, dd))
            {
                ll.Flip();
                SolveLineArcTangent(ref ll, ref aa);
                ll.Flip();
            }
            else if (IsSmallest(db, da, dc, dd))
            {
                ll.Flip();
                aa.Reverse();
                SolveLineArcTangent(ref ll, ref aa);
                ll.Flip();
                aa.Reverse();
            }
            else if (IsSmallest(dc, da, db, dd))
                SolveLineArcTangent(ref ll, ref aa);
            else
            {
                aa.Reverse();
                SolveLineArcTangent(ref ll, ref aa);
                aa.Reverse();
            }

            return true;
        }

        /// <summary>
        /// Rotates the line and the arc about the midpoint of their joint gap onto the bisector of
        /// their joining tangents. If those tangents point in exactly opposite directions, there is
        /// no bisector and nothing changes.
        /// </summary>
        private static void SolveLineArcTangent(ref Line line, ref Arc arc)
        {
            Vector3d vu = line.UnitTangent;
            Vector3d va = arc.TangentAt(arc.StartAngle);
            Point3d m = 0.5 * line.To + 0.5 * arc.StartPoint;

            Vector3d res = vu + va;

            if (!res.Unitize()) return;

            // The arc is rebuilt from its own ends with a start tangent between the bisector and
            // its old tangent; its new start tangent is then read back for the rotation.
            arc = new Arc(arc.StartPoint, res + va, arc.EndPoint);
            va = arc.TangentAt(arc.StartAngle);

            line.Transform(Transform.Rotation(vu, res, m));
            arc.Transform(Transform.Rotation(va, res, m));
        }

        public static bool SolveArcArcTangent(Node a, Node b, Scalar x, Node c, Node d, Scalar y, out Point2d aa, out Point2d bb, out double xx, out Point2d cc, out Point2d dd, out double yy)
        {
            aa = a.Location;
            bb = b.Location;
            xx = x.Value;
            cc = c.Location;
            dd = d.Location;
            yy = y.Value;

            return false;
        }

        /// <summary>
        /// Adjusts the arc from a to b toward the target radius, changing the endpoints and bulge
        /// unless both ends are fixed or the edge is straight.
        /// </summary>
        public static bool SolveArcRadius(Node a, Node b, double bulge, double radius, out Point2d aa, out Point2d bb, out double cc)
        {
            aa = a.Location;
            bb = b.Location;
            cc = bulge;

            Curve curve = Curve.CreateArc(aa, bb, bulge);
            double current = curve.Radius;

            if (Math.Abs(current - radius) < 1e-32)
                return true;

            // A fixed chord or a straight edge can only change its bulge; no endpoint moves.
            if (a.IsFixed && b.IsFixed)
            {
                cc = SolveArcBulgeRadius(aa.DistanceTo(bb), bulge, radius);
                return true;
            }
            
            if (curve.Type == EdgeType.Line)
            {
                cc = SolveArcBulgeRadius(aa.DistanceTo(bb), bulge, radius);
                return true;
            }

            // Moves halfway toward the target radius by scaling the chord about a fixed end or
            // else about the arc centre. Example: radius 4 to target 6 scales by 1.25.
            double scaleFactor = (0.5 * radius + 0.5 * current) / current;
            Point2d anchor;
            if (a.IsFixed) anchor = aa;
            else if (b.IsFixed) anchor = bb;
            else
                anchor = curve.Centre;

            Transform scale = Transform.Scale(anchor.To3d(), scaleFactor);
            aa.Transform(scale);
            bb.Transform(scale);
            cc = SolveArcBulgeRadius(aa.DistanceTo(bb), bulge, radius);

            return true;
        }

        /// <summary>
        /// Picks the bulge of an arc over chord span with the given radius, choosing among
        /// candidates the one nearest initialBulge. This keeps the arc's side and its minor or
        /// major form when possible.
        /// </summary>
        private static double SolveArcBulgeRadius(double span, double initialBulge, double radius)
        {
            // A radius below half the chord cannot span it, so a fixed ±0.5 is returned with the
            // initial sign; an initial bulge of 0 gives 0.
            if (radius <= 0.5 * span)
                return Math.Sign(initialBulge) * 0.5;

            // a is the distance from the centre to the chord midpoint. Example: span 6 and radius
            // 5 give a=4 and candidates -1.5, 1/6, -1/6 and 1.5, so an initial bulge of 0.2
            // selects 1/6.
            double a = Math.Sqrt(radius * radius - 0.25 * span * span);

            double[] vals =
            [
                (-a - radius) / span,
                 (-a + radius) / span,
                (a  - radius) / span,
                (a  + radius) / span
            ];
            Maths.MinimumSearch<double> search = new Maths.MinimumSearch<double>();

            for (int i = 0; i < 4; i++)
                search.Consider(Math.Abs(vals[i] - initialBulge), vals[i]);

            return search.Instance;
        }

        private static void AlignTangentOLD(ref Line line, ref Arc arc)
        {
            Vector3d vu = line.UnitTangent;
            Vector3d va = arc.TangentAt(arc.StartAngle);
            Point3d m = 0.5 * line.To + 0.5 * arc.StartPoint;

            Vector3d res = vu + va;

            line.Transform(Transform.Rotation(vu, res, line.PointAt(0.5)));
            arc.Transform(Transform.Rotation(va, res, arc.MidPoint));
        }

        /// <summary>
        /// True when test is no greater than every value, so ties count as smallest and an empty
        /// list gives true.
        /// </summary>
        internal static bool IsSmallest(double test, params double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (test > values[i])
                    return false;
            }

            return true;
        }
    }
}
