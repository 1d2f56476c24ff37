/*
 * Finds which particles of a constraint system can still move, and how. For each particle it
 * nudges the point in five fixed directions through a temporary goal, solves, and collects the
 * resulting positions. The shape those positions form (a single point, a line, a circle, a plane
 * or none of these) decides which freedom is recorded. Goals are added, solved and removed one
 * direction at a time, and the physical system is restarted after each test. Results are shown by
 * a GetPoint-based viewer that draws arrows and arcs until the user clicks.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;
using KangarooSolver.Goals;
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.ConstraintsSDK.Solver;

namespace ConstraintsUI.Commands
{
    public class ConstraintsSketchDiagnoseCmd : ConstraintsCreationCmd
    {
        public ConstraintsSketchDiagnoseCmd()
        {
            Instance = this;
        }

        public static ConstraintsSketchDiagnoseCmd Instance { get; private set; }

        public override string EnglishName => "ConstraintsSketchDiagnose";

        /// <summary>
        /// Should work off the active ConstraintsSet
        /// </summary>
        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            Constraints constraints = null;
            if (constraints == null)
                return Result.Cancel;

            // An empty set means no point is held at all, so no solving is attempted.
            if (constraints.Count == 0)
            {
                RhinoApp.WriteLine("No constraints in sketch, all points are underconstrained");
                return Result.Success;
            }

            var modelTolerance = doc.ModelAbsoluteTolerance;
            var underconstrainedPts = new List<UnderconstrainedPoint>();

            // Create movement directions in 5 different directions
            var testDirections = new List<Vector3d>();
            // Angles step by 0.4π (72°), giving 0°, 72°, 144°, 216° and 288°, while Z alternates
            // +1, -1, +1, -1, +1. After unitizing, each vector has equal horizontal and vertical
            // parts; for example, i=1 gives about (0.22, 0.67, -0.71). The probes therefore cover
            // both in-plane and out-of-plane motion.
            for (int i = 0; i < 5; i++)
            {
                var rad = (System.Math.PI * 0.4) * i;
                var v = new Vector3d();
                v.X = System.Math.Cos(rad);
                v.Y = System.Math.Sin(rad);
                v.Z = System.Math.Pow(-1, i);
                v.Unitize();
                testDirections.Add(v);
            }

            using (var solver = new ConstraintsSolver(doc, constraints))
            {
                // Solving the sketch asap requires clearing the tmp start and end pull points on line and arcs.
                solver.PhysicalSystemWrapper.ClearTemporaryGoals();

                // Particles are tested one at a time on one shared solver, so each test removes
                // its goal before the next begins.
                var particles = solver.PhysicalSystemWrapper.PhysicalSystem.Particles;
                for (int i = 0; i < particles.Count; i++)
                {
                    // record start point
                    var startPt = particles[i].StartPosition;
                    var solvedPoints = new List<Point3d>();

                    // record solved point
                    solvedPoints.Add(startPt);

                    foreach( var direction in testDirections)
                    {
                        // add pullTo goal to particle
                        var goal = new PullToPointLimited(particles[i].Position, particles[i].Position + direction, 2 * modelTolerance, 1.0);
                        solver.PhysicalSystemWrapper.AddTemporaryGoal(goal);

                        // Move particle
                        solver.Solve();
                        // Only converged solves contribute a position, so the list holds the start
                        // point plus up to five results.
                        if (solver.Solved)
                            solvedPoints.Add(particles[i].Position);

                        //remove pullTo goal
                        solver.PhysicalSystemWrapper.RemoveTemporaryGoal(goal);
                        solver.PhysicalSystemWrapper.PhysicalSystem.Restart();
                    }

                    // If every result stays within tolerance of the start point, the particle is
                    // held and nothing is recorded. The tests then run from most to least
                    // specific. Two distinct points always fit a line, and any three points lie in
                    // some plane, so this order decides the classification.
                    if (!IsPoint(solvedPoints, modelTolerance, out _))
                    {
                        // A line fit means one degree of freedom, so both directions along the
                        // line are recorded.
                        if (IsLine(solvedPoints, modelTolerance, out var line))
                        {
                            var lineDir = line.Direction;
                            lineDir.Unitize();
                            var t = new UnderconstrainedPoint();
                            t.Position = startPt;
                            t.LinearMoveDirections.Add(lineDir);
                            t.LinearMoveDirections.Add( -lineDir );
                            underconstrainedPts.Add(t);
                        }
                        else if (IsCircle(solvedPoints, modelTolerance, out var circle)
                            && circle.ClosestParameter(startPt, out double t ))
                        {
                            // Rotation is marked with two 17.5° arcs, one on each side of the
                            // start point's parameter on the fitted circle.
                            var interval = new Interval(t, t + RhinoMath.ToRadians(17.5));
                            var arc = new Arc(circle, interval);

                            var intervalTwo = new Interval(t, t + RhinoMath.ToRadians(-17.5));
                            var arcTwo = new Arc(circle, intervalTwo);

                            var p = new UnderconstrainedPoint();
                            p.Position = startPt;
                            p.RotationMoveDirections.Add(arc);
                            p.RotationMoveDirections.Add(arcTwo);
                            underconstrainedPts.Add(p);
                        }
                        else if (IsPlanar(solvedPoints, modelTolerance, out var plane))
                        {
                            var up = new UnderconstrainedPoint();
                            up.Position = startPt;
                            up.LinearMoveDirections.Add(plane.XAxis);
                            up.LinearMoveDirections.Add(-plane.XAxis);
                            up.LinearMoveDirections.Add(plane.YAxis);
                            up.LinearMoveDirections.Add(-plane.YAxis);
                            underconstrainedPts.Add(up);
                        }
                        else
                        {
                            // Positions that fit none of the shapes are treated as free in space
                            // and shown with the six world axis directions.
                            var upp = new UnderconstrainedPoint();
                            upp.Position = startPt;
                            upp.LinearMoveDirections.Add(Vector3d.XAxis);
                            upp.LinearMoveDirections.Add(-Vector3d.XAxis);
                            upp.LinearMoveDirections.Add(Vector3d.YAxis);
                            upp.LinearMoveDirections.Add(-Vector3d.YAxis);
                            upp.LinearMoveDirections.Add(Vector3d.ZAxis);
                            upp.LinearMoveDirections.Add(-Vector3d.ZAxis);
                            underconstrainedPts.Add(upp);
                        }
                    }
                }
            }

            RhinoApp.WriteLine("{0} underconstrained points", underconstrainedPts.Count);
            if (underconstrainedPts.Count > 0)
            {
                var viewer = new UnderConstrainedPointsViewer(underconstrainedPts, ConstraintsSettings.ConstraintsColor);
                viewer.Get();
            }

            return Result.Success;
        }

        /// <summary>
        /// True when all points lie within tolerance of the first one; empty input returns false.
        /// </summary>
        bool IsPoint(IEnumerable<Point3d> pts, double tolerance, out Point3d point)
        {
            point = Point3d.Unset;
            var ptArray = pts.ToArray();
            if (ptArray.Length < 1)
                return false;

            point = ptArray[0];
            for (int i = 1; i < ptArray.Length; i++)
            {
                if (point.DistanceTo(ptArray[i]) > tolerance)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Needs at least two points. A fitted line is accepted only if every point lies within
        /// tolerance of the unbounded line, because DistanceTo is called with false. Any exception
        /// during fitting counts as no line.
        /// </summary>
        bool IsLine(IEnumerable<Point3d> pts, double tolerance, out Line line)
        {
            line = Line.Unset;
            var ptArray = pts.ToArray();
            if (ptArray.Length < 2)
                return false;
            try
            {
                var success = Line.TryFitLineToPoints(pts, out line);
                if (!success)
                    return false;

                foreach (var pt in pts)
                {
                    if (line.DistanceTo(pt, false) > tolerance)
                        return false;
                }

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Needs at least three points; each point's distance to its closest point on the fitted
        /// circle must be within tolerance.
        /// </summary>
        bool IsCircle(IEnumerable<Point3d> pts, double tolerance, out Circle circle)
        {
            circle = Circle.Unset;
            if (pts.Count() < 3)
                return false;

            var success = Circle.TryFitCircleToPoints(pts, out circle);
            if (!success)
                return false;

            foreach (var pt in pts)
            {
                var closestPt = circle.ClosestPoint(pt);
                if (closestPt.DistanceTo(pt) > tolerance)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Needs at least three points and a successful plane fit; each point's DistanceTo from the
        /// plane is then compared with tolerance.
        /// </summary>
        bool IsPlanar(IEnumerable<Point3d> pts, double tolerance, out Plane plane)
        {
            plane = Plane.Unset;
            if (pts.Count() < 3)
                return false;

            var fitResult = Plane.FitPlaneToPoints(pts, out plane);
            if (fitResult != PlaneFitResult.Success)
                return false;

            foreach (var pt in pts)
            {
                var d = plane.DistanceTo(pt);
                if (d > tolerance)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Modal display of the results: drawing happens in OnDynamicDraw while a point is being
        /// picked, and any click or Enter ends it.
        /// </summary>
        class UnderConstrainedPointsViewer : GetPoint
        {
            IEnumerable<UnderconstrainedPoint> underconstrainedPoints;
            System.Drawing.Color drawColor = System.Drawing.Color.White;

            public UnderConstrainedPointsViewer(IEnumerable<UnderconstrainedPoint> underconstrainedPoints, System.Drawing.Color drawColor)
            {
                this.underconstrainedPoints = underconstrainedPoints;
                this.drawColor = drawColor;
                SetCommandPrompt("Click to continue");
                AcceptNothing(true);
            }

            protected override void OnDynamicDraw(GetPointDrawEventArgs e)
            {
                foreach (var pt in underconstrainedPoints)
                {
                    foreach (var v in pt.LinearMoveDirections)
                        e.Display.DrawDirectionArrow(pt.Position, v, drawColor);

                    foreach (var a in pt.RotationMoveDirections)
                    {
                        e.Display.DrawArc(a, drawColor, 2);
                        var crv = new ArcCurve(a);
                        var xlen = a.Length;
                        // Draws an arrowhead at the arc's end. From the frame at T1, two lines go
                        // back along -X and out along ±Y. Each is √2 long unless capped at half
                        // the arc length. Example: a 17.5° arc of radius 2 is about 0.61 long, so
                        // each side is cut to about 0.31.
                        if(crv.FrameAt(crv.Domain.T1, out var plane))
                        {
                            var lineOne = new Line(plane.Origin, plane.Origin - plane.XAxis + plane.YAxis);
                            var lineTwo = new Line(plane.Origin, plane.Origin - plane.XAxis - plane.YAxis);
                            if(lineOne.Length > xlen * 0.50)
                                lineOne = new Line(lineOne.From, lineOne.Direction, xlen * 0.50);
                            if (lineTwo.Length > xlen * 0.50)
                                lineTwo = new Line(lineTwo.From, lineTwo.Direction, xlen * 0.50);
                            e.Display.DrawLine(lineOne, drawColor, 2);
                            e.Display.DrawLine(lineTwo, drawColor, 2);
                        }
                    }

                    // The point marker is drawn last, on top of its arrows and arcs.
                    e.Display.DrawPoint(pt.Position, PointStyle.Asterisk, 6, drawColor);
                }
            }
        }

        /// <summary>
        /// One particle's result: its start position plus the straight and rotational moves to
        /// draw; either list may be empty.
        /// </summary>
        class UnderconstrainedPoint
        {
            public Point3d Position = Point3d.Unset;
            public List<Vector3d> LinearMoveDirections = new List<Vector3d>();
            public List<Arc> RotationMoveDirections = new List<Arc>();
        }
    }
}
