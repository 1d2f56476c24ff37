/*
 * Turns a user's selection of curves into a new constraint sketch, infers coincident and
 * horizontal/vertical constraints from the geometry, stores them on the sketch, commits it to the
 * document and then runs the solver once on the committed copy. Run drives every step. The finder
 * methods only append to the Constraints collection they are given. FindPairs and
 * IsHorizontalVerticalConstraintEligible are plain geometry tests, and
 * AddVerticalHorizontalConstraint turns a test result into a constraint object. The sketch plane
 * must be resolved before the horizontal/vertical pass, because both directions are measured
 * against that plane's X and Y axes, not world axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using static ConstraintsUI.Utils;
using ConstraintsUI;
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.ConstraintsSDK.Solver;

namespace ConstraintsUI.Commands
{
    /// <summary>
    /// Interactive command; the constructor publishes the created instance through the static
    /// Instance property.
    /// </summary>
    public class ConstraintSketchCmd : ConstraintsCreationCmd
    {
        /// <summary>
        /// Result of the axis test for one line; None means neither plane axis matched within the
        /// angle tolerance.
        /// </summary>
        enum DirectionMode
        {
            None,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// One coincident match between two curves: the index and location of a particle point on
        /// each curve. The indexes later become component indexes in the constraint identifiers; -1
        /// and Unset mark fields not yet filled.
        /// </summary>
        class ParticlePointPair
        {
            public int IndexInOne = -1;
            public Point3d PointOne = Point3d.Unset;
            public int IndexInTwo = -1;
            public Point3d PointTwo = Point3d.Unset;
        }

        public ConstraintSketchCmd()
        {
            Instance = this;
        }

        public static ConstraintSketchCmd Instance { get; private set; }

        public override string EnglishName =>"ConstraintSketch";

        protected override Result Run(RhinoDoc doc, RunMode mode)
        {
            // Only curve objects can be picked; a cancelled or failed pick returns its result
            // unchanged.
            var rc = RhinoGet.GetMultipleObjects("Select objects to add to sketch", true, ObjectType.Curve, out var curveObjRefs);
            if (rc != Result.Success)
                return rc;

            var ids = curveObjRefs.Select(x => x.ObjectId).ToArray();

            // The sketch is built from the selected ids; any non-success result ends the command
            // before constraints are made.
            rc = CreateNewSketch(ids, out var sketch);
            if (rc != Result.Success)
                return rc;

            // Without a plane the axis tests have nothing to measure against, so the command
            // fails.
            if (!sketch.SketchPlane.TryGetPlane(out Plane plane))
                return Result.Failure;

            var constraints = new SketchConstraints();

            // Add "stubbed" constraints for the curves entire curves that may have a direct constraint added later
            if (curveObjRefs != null)
            {
                foreach (var cir in curveObjRefs)
                    constraints.AddAddtionalObject(cir.ObjectId);
            }

            // Objects that are not CurveObject are dropped here, so the finders never see null
            // entries.
            var curveObjects = curveObjRefs.Select(x => x.Object() as CurveObject).Where(x=>x != null).ToArray();

            // Both automatic passes depend on separate settings and run independently; with either
            // off, the sketch still holds the stub entries.
            if (ConstraintsSettings.AutomaticallyCreateCoincidentConstraints)
                FindAndAddCoincidentConstraints(curveObjects, doc, constraints);

            if (ConstraintsSettings.AutomaticallyCreateVerticalHorizontalConstraints)
            {
                double angleTolerance = ConstraintsSettings.AutomaticVerticalHorizontalAngleToleranceRadians;
                FindAndAddHorizontalVerticalConstraints(curveObjects, doc, angleTolerance, constraints, plane);
            }

            sketch.SetSketchConstraints(constraints);
            // A zero serial number means the commit produced no document object; solving and
            // redrawing are then skipped, but Success is still returned.
            uint objSerialNumber = sketch.Commit(doc);
            if (objSerialNumber != 0)
            {
                // The sketch is re-read from the document by serial number, so the solver works on
                // the committed object rather than the local one.
                var updatedSketch = new SketchPlaneObject(doc.RuntimeSerialNumber, objSerialNumber);
                var solver = updatedSketch.SketchConstraints.Solver();
                // Solve runs only after a successful Setup, and the result is written back only if
                // Solve reports success.
                if (solver != null && solver.Setup(doc))
                {
                    if (solver.Solve())
                        solver.CommitSolutionToDocument(doc);
                }
                doc.Views.Redraw();
            }

            return Result.Success;
        }

        /// <summary>
        /// Compares each unordered pair of curves once, because j starts after i, so n curves give
        /// n(n-1)/2 comparisons and no curve is matched with itself. Particle points come from
        /// Utils.GetParticlePoints at the model tolerance.
        /// </summary>
        private void FindAndAddCoincidentConstraints(CurveObject[] curveObjects, RhinoDoc doc, Constraints constraints)
        {
            var modelTolerance = doc.ModelAbsoluteTolerance;

            for (int i = 0; i < curveObjects.Length; i++)
            {
                // ignore empty objects
                var curveOne = curveObjects[i].CurveGeometry;
                if (curveOne == null)
                    continue;

                // ignore objects with no particle points
                var ptsOne = Utils.GetParticlePoints(curveOne, modelTolerance);
                if (ptsOne == null || ptsOne.Length < 1)
                    continue;

                // Particle points for the second curve are recomputed for every i; nothing is
                // cached between outer iterations.
                for (int j = i + 1; j < curveObjects.Length; j++)
                {
                    // ignore empty objects
                    var curveTwo = curveObjects[j].CurveGeometry;
                    if (curveTwo == null)
                        continue;

                    // ignore objects with no particle points
                    var ptsTwo = Utils.GetParticlePoints(curveTwo, modelTolerance);
                    if (ptsTwo == null || ptsTwo.Length < 1)
                        continue;

                    // do points overlap?
                    var pairs = FindPairs(ptsOne, ptsTwo, modelTolerance );
                    if (pairs == null || pairs.Length < 1)
                        continue;

                    // Each overlapping point pair yields its own coincident constraint, so two
                    // ends of one curve touching the other curve give two constraints.
                    foreach (var pair in pairs)
                    {
                        var pts = new Point3d[] { pair.PointOne, pair.PointTwo };
                        // The particle-point index is carried in a MeshVertex component index,
                        // which the identifier pairs with the curve's object id.
                        var cIndOne = new ComponentIndex(ComponentIndexType.MeshVertex, pair.IndexInOne);
                        var cIndTwo = new ComponentIndex(ComponentIndexType.MeshVertex, pair.IndexInTwo);
                        var identOne = new ConstraintObjectIdentifier(curveObjects[i].Id, cIndOne);
                        var identTwo = new ConstraintObjectIdentifier(curveObjects[j].Id, cIndTwo);

                        var c = new CoincidentConstraint();
                        c.IdentifierOne = identOne;
                        c.IdentifierTwo= identTwo;

                        constraints.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Each curve is tested three ways, in order. A whole line gets one constraint with
        /// ComponentIndex.Unset, a polyline gets one per qualifying segment, and a PolyCurve is
        /// walked segment by segment. Curves matching none of these add nothing.
        /// </summary>
        private void FindAndAddHorizontalVerticalConstraints(CurveObject[] curveObjects, RhinoDoc doc, double angleToleranceRadians, 
            Constraints constraints, Plane plane)
        {
            foreach (var curveObject in curveObjects)
            {
                var curveOne = curveObject.CurveGeometry;
                if (curveOne == null)
                    continue;

                // Check if the entire curve is a line
                Line line;
                DirectionMode mode;
                // The line test comes first, so a single-segment polyline is treated as a whole
                // line, not as segment 0.
                if (Utils.TryGetLine(curveOne, out line))
                {
                    var found = IsHorizontalVerticalConstraintEligible(line, doc, angleToleranceRadians, plane, out mode);
                    if (found)
                    {
                        var identifier = new ConstraintObjectIdentifier(curveObject.Id, ComponentIndex.Unset);
                        AddVerticalHorizontalConstraint(constraints, identifier, mode);
                    }
                }
                // Check if curve that is compromised of only polylines (disconnected points segments) line lines
                else if (curveOne.TryGetPolyline(out var polyline))
                {
                    for (int i = 0; i < polyline.SegmentCount; i++)
                    {
                        var segline = polyline.SegmentAt(i);
                        var found = IsHorizontalVerticalConstraintEligible(segline, doc, angleToleranceRadians, plane, out mode);
                        if (found)
                        {
                            // Polyline segments are addressed as PolycurveSegment components, with
                            // the segment number as the index.
                            var ind = new ComponentIndex(ComponentIndexType.PolycurveSegment, i);
                            var identifier = new ConstraintObjectIdentifier(curveObject.Id, ind);
                            AddVerticalHorizontalConstraint(constraints, identifier, mode);
                        }
                    }
                }
                // Possibly a Polycurve, iterate over it's segments to see if any of the segments are lines
                else if (curveOne is PolyCurve polyCurve)
                {
                    // Flat segment counter across the PolyCurve. A line segment advances it by
                    // one, a polyline segment by its own segment count, and any other segment by
                    // one. Example: segments [line, 3-segment polyline, arc] get indexes 0, 1–3
                    // and 4, so index can run ahead of i.
                    int index = 0;
                    for (int i = 0; i < polyCurve.SegmentCount; i++)
                    {
                        var segment = polyCurve.SegmentCurve(i);
                        if (segment == null)
                            continue;

                        // check if segment curve is a Line
                        if (Utils.TryGetLine(segment, out line))
                        {
                            var found = IsHorizontalVerticalConstraintEligible(line, doc, angleToleranceRadians, plane, out mode);
                            if (found)
                            {
                               var ind = new ComponentIndex(ComponentIndexType.PolycurveSegment, index);
                               var identifier = new ConstraintObjectIdentifier(curveObject.Id, ind);
                               AddVerticalHorizontalConstraint(constraints, identifier, mode);
                            }
                            index++;
                        }
                        else if (segment.TryGetPolyline( out var tmpPolyline))
                        {
                            for (int j = 0; j < tmpPolyline.SegmentCount; j++)
                            {
                                var tmpLine = tmpPolyline.SegmentAt(j);
                                var found = IsHorizontalVerticalConstraintEligible(tmpLine, doc, angleToleranceRadians, plane, out mode);
                                if (found)
                                {
                                    var ind = new ComponentIndex(ComponentIndexType.PolycurveSegment, index);
                                    var identifier = new ConstraintObjectIdentifier(curveObject.Id, ind);
                                    AddVerticalHorizontalConstraint(constraints, identifier, mode);
                                }
                                index++;
                            }
                        }
                        else
                        {
                            index++;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// IsParallelTo returns 1 or -1 for parallel or antiparallel within the tolerance, so a
        /// line drawn right-to-left still counts as horizontal. The X axis is tested first, so
        /// Horizontal wins if both tests pass.
        /// </summary>
        private bool IsHorizontalVerticalConstraintEligible(Line line, RhinoDoc doc, double angleToleranceRadians, Plane plane,
            out DirectionMode mode )
        {
            mode = DirectionMode.None;
            var parallelCodeX = line.Direction.IsParallelTo(plane.XAxis, angleToleranceRadians);
            var parallelCodeY = line.Direction.IsParallelTo(plane.YAxis, angleToleranceRadians);
            if (parallelCodeX == 1 || parallelCodeX == -1)
            {
                mode = DirectionMode.Horizontal;
                return true;
            }
            else if (parallelCodeY == 1 || parallelCodeY == -1)
            {
                mode = DirectionMode.Vertical;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each qualifying line or segment gets its own constraint holding a single identifier;
        /// DirectionMode.None adds nothing.
        /// </summary>
        private void AddVerticalHorizontalConstraint(Constraints constraints, ConstraintObjectIdentifier id, DirectionMode mode)
        {
            switch (mode)
            {
                case DirectionMode.Horizontal:
                    var hc = new HorizontalConstraint();
                    hc.IdentifierList.Add(id);
                    constraints.Add(hc);
                    break;

                case DirectionMode.Vertical:
                    var vc = new VerticalConstraint();
                    vc.IdentifierList.Add(id);
                    constraints.Add(vc);
                    break;
            }
            
        }

        /// <summary>
        /// Brute-force match of every point in ptsOne against every point in ptsTwo, accepting
        /// pairs strictly closer than tolerance; one point may appear in several pairs. Example:
        /// with tolerance 0.01, (0,0,0) and (0.005,0,0) pair, but points exactly 0.01 apart do not.
        /// An empty array means no overlap.
        /// </summary>
        private ParticlePointPair[] FindPairs(Point3d[] ptsOne, Point3d[] ptsTwo, double tolerance)
        {
            List<ParticlePointPair> pairs = new List<ParticlePointPair>();
            for (int i = 0; i < ptsOne.Length; i++)
            {
                for (int j = 0; j < ptsTwo.Length; j++)
                {
                    if (ptsOne[i].DistanceTo(ptsTwo[j]) < tolerance)
                    {
                        pairs.Add(new ParticlePointPair() {
                            IndexInOne = i, 
                            PointOne = ptsOne[i],
                            IndexInTwo = j,
                            PointTwo = ptsTwo[j],
                        });
                    }
                }
            }
            return pairs.ToArray();
        }

    }

}
