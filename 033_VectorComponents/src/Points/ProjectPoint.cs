/*
 * Projects one point along a direction taken from a vector field and reports the first shape in
 * the input list that the resulting ray strikes, with the hit point, its distance and the shape's
 * index. Process turns each input item into a nested Shape, which stores a recognised geometry
 * type and its bounding box. The union of those boxes sets how long the ray must be to reach every
 * bounded shape. Each Shape then intersects the ray with its own geometry and returns the nearest
 * forward hit, and Process keeps the hit closest to the start point.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

#endregion

namespace VectorComponents.Points
{
    [IoId("00000000-97ed-4ebd-8b98-c3a3f8ec6714")]
    [Author("SamQ")]
    public sealed class ProjectPoint : Component, IPinCushion
    {
        public ProjectPoint()
          : base(new Nomen("Project Point", "Project a point onto a collection of shapes.", "Vector", "Point", 4, Rank.Normal)) { }

        public ProjectPoint(IReader reader)
            : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // With these defaults (origin, +Z, sphere at (0,0,2) radius 1), the sphere box's
            // furthest corner is about 3.317 away, so the ray reaches about 3.65. It crosses the
            // sphere at z = 1 and z = 3, and the hit at (0,0,1) is kept with distance 1.
            inputs.AddPoint(nameof(Point), "Pt", "Point to project.", Access.Item).Set(new Point3d(0.0, 0.0, 0.0));
            // The direction is a field rather than a fixed vector, and Process evaluates it at the
            // input point.
            inputs.AddField("Direction", "Dr", "Direction to project the point.", Access.Item).Set(new ConstantVectorField(Vector3d.ZAxis));
            // Twig access delivers every shape of a branch in one call, so all of them compete for
            // the nearest hit in a single Process run.
            inputs.AddGeneric("Shapes", "Sh", "Shapes to project onto.", Access.Twig).Set(new Sphere(new Point3d(0.0, 0.0, 2.0), 1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint(nameof(Point), "Pt", "Projected point.");
            outputs.AddNumber("Distance", "Dx", "Distance between input point and projected point, or infinity if no object was hit.");
            outputs.AddInteger("Index", "Ix", "Index of the object that was projected onto.");
        }

        /// <summary>
        /// Exposes exactly one pin, the absolute tolerance pin.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get { yield return AbsoluteTolerancePin.Id; }
        }

        /// <summary>
        /// Wraps one input item together with its original twig index. Geometry is left null when
        /// the item cannot be converted, and Process checks for that.
        /// </summary>
        private sealed class Shape
        {
            public readonly int Index;
            public readonly object Geometry;
            /// <summary>
            /// Stays BoundingBox.Empty for planes, which are unbounded, so a plane adds nothing to
            /// the union that sets the ray length.
            /// </summary>
            public readonly BoundingBox Bounds;

            public Shape(int index, object geometry)
            {
                Index = index;

                switch (geometry)
                {
                    case Plane plane:
                        Geometry = plane;
                        Bounds = BoundingBox.Empty;
                        return;

                    case Sphere sphere:
                        Geometry = sphere;
                        Bounds = sphere.BoundingBox;
                        return;

                    case Box box:
                        Geometry = box;
                        Bounds = box.BoundingBox;
                        return;

                    // Only tubes that are both cylindrical and solid are stored as Tube. Any other
                    // tube falls through to the broker conversions below.
                    case Tube tube when tube.IsCylindrical && tube.IsSolid:
                        Geometry = tube;
                        Bounds = tube.BoundingBox;
                        return;

                    case Curve curve:
                        Geometry = curve;
                        Bounds = curve.GetBoundingBox(true);
                        return;

                    case Line line:
                        Geometry = line;
                        Bounds = line.BoundingBox;
                        return;

                    // Polylines and rectangles are stored as PolylineCurve, so Project sends them
                    // through the general curve intersection.
                    case Polyline polyline:
                        Geometry = new PolylineCurve(polyline);
                        Bounds = polyline.BoundingBox;
                        return;

                    case Rectangle3d rectangle:
                        Geometry = new PolylineCurve(rectangle.ToPolyline());
                        Bounds = rectangle.BoundingBox;
                        return;

                    case Circle circle:
                        Geometry = circle;
                        Bounds = circle.BoundingBox;
                        return;

                    case Arc arc:
                        Geometry = arc;
                        Bounds = arc.BoundingBox();
                        return;

                    case Brep brep:
                        Geometry = brep;
                        Bounds = brep.GetBoundingBox(true);
                        return;

                    // Surfaces become Breps and SubDs become meshes, so each can reuse the Brep
                    // and mesh intersection paths.
                    case Surface surface:
                        Geometry = surface.ToBrep();
                        Bounds = surface.GetBoundingBox(true);
                        return;

                    case SubD subD:
                        Geometry = Mesh.CreateFromSubD(subD);
                        Bounds = subD.GetBoundingBox(true);
                        return;

                    case Mesh mesh:
                        Geometry = mesh;
                        Bounds = mesh.GetBoundingBox(true);
                        return;
                }

                // Fallback for types the switch does not match: curve conversion is tried first,
                // then Brep. If neither succeeds, Geometry stays null.
                var crvOther = CurveBroker.ToRhinoCurve(geometry);
                if (crvOther is not null)
                {
                    Geometry = crvOther;
                    Bounds = crvOther.GetBoundingBox(true);
                    return;
                }

                var brpOther = SurfaceBroker.ToBrep(geometry);
                if (brpOther is not null)
                {
                    Geometry = brpOther;
                    Bounds = brpOther.GetBoundingBox(true);
                }
            }

            /// <summary>
            /// Dispatches on the stored geometry type. Every overload treats the line as a ray from
            /// line.From and reports false when there is no hit in front of the start.
            /// </summary>
            public bool Project(Line line, double tolerance, out Point3d hit)
            {
                hit = Point3d.Unset;

                switch (Geometry)
                {
                    case Plane plane:
                        return Project(plane, line, out hit);

                    case Sphere sphere:
                        return Project(sphere, line, out hit);

                    case Box box:
                        return Project(box, line, tolerance, out hit);

                    case Tube tube:
                        return Project(tube, line, out hit);

                    case Line other:
                        return Project(other, line, tolerance, out hit);

                    case Circle circle:
                        return Project(circle, line, out hit);

                    case Arc arc:
                        return Project(arc, line, out hit);

                    case Curve crv:
                        return Project(crv, line, tolerance, out hit);

                    case Brep brp:
                        return Project(brp, line, tolerance, out hit);

                    case Mesh msh:
                        return Project(msh, line, out hit);

                    default:
                        return false;
                }
            }

            /// <summary>
            /// The plane intersection gives t on the infinite line. Only t &gt; 0 is required here,
            /// so plane hits beyond the ray's end point are also accepted.
            /// </summary>
            private static bool Project(Plane plane, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;
                if (!Intersection.LinePlane(line, plane, out var t))
                    return false;

                if (t <= 0.0)
                    return false;

                hit = line.PointAt(t);
                return true;
            }

            private static bool Project(Sphere sphere, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;

                // None means the line misses the sphere. Multiple means two crossings, and the
                // closer forward one is chosen.
                var res = Intersection.LineSphere(line, sphere, out var p1, out var p2);
                if (res == LineSphereIntersection.None)
                    return false;

                var has2 = res == LineSphereIntersection.Multiple;

                return PickClosestForward(line, p1, p2, has2, out hit);
            }

            private static bool Project(Box box, Line line, double tolerance, out Point3d hit)
            {
                hit = Point3d.Unset;

                // The interval holds the line parameters where the line enters and leaves the box.
                if (!Intersection.LineBox(line, box, tolerance, out var interval))
                    return false;

                if (!interval.IsValid)
                    return false;

                // The entry is used unless it lies at or behind the start. For an interval of
                // [-0.2, 0.4] the start is inside the box, so t becomes 0.4, the exit point. For
                // [1.3, 1.8] the box lies beyond the ray's end.
                var t = interval.Min;
                if (t > 1)
                    return false; // outside rayspan

                if (t <= 0.0)
                    t = interval.Max;
                if (t > 1 || t <= 0.0)
                    return false;

                hit = line.PointAt(t);
                return true;
            }

            /// <summary>
            /// Builds the nearest hit from three parts: the curved side, the base cap and the top
            /// cap. Every candidate must have t in (0, 1], and the smallest t wins.
            /// </summary>
            private static bool Project(Tube tube, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;

                double best = double.PositiveInfinity; // best (smallest) line parameter
                bool found = false;

                // Current code supports cylindrical solid only
                var basePlane = tube.Plane;
                var height = tube.Height;
                // Radius1 alone sizes both the side and the caps.
                var radius = tube.Radius1;

                // (A) Lateral side: intersect line with cylinder, then verify Z-range
                var cyl = new Cylinder(new Circle(basePlane, radius), height);

                // The intersection treats the cylinder without regard to its ends, so
                // ConsiderTubeSide discards side hits that fall outside the tube's height.
                var lateralResult = Intersection.LineCylinder(line, cyl, out var p1, out var p2);
                if (lateralResult != LineCylinderIntersection.None)
                {
                    ConsiderTubeSide(line, basePlane, height, p1, ref best, ref hit, ref found);
                    if (lateralResult == LineCylinderIntersection.Multiple)
                        ConsiderTubeSide(line, basePlane, height, p2, ref best, ref hit, ref found);
                }

                // (B) Base cap at z = 0
                ConsiderTubeCap(line, basePlane, radius, ref best, ref hit, ref found);

                // (C) Top cap at z = Height
                var topPlane = new Plane(basePlane.Origin + basePlane.ZAxis * height, basePlane.XAxis, basePlane.YAxis);
                // The top cap is the base plane shifted by height along its Z axis. It keeps the
                // same X and Y axes, so the radial check works the same way for both caps.
                ConsiderTubeCap(line, topPlane, radius, ref best, ref hit, ref found);

                return found;
            }

            /// <summary>
            /// Accepts a side hit only when it lies forward on the ray and between the two caps
            /// along the axis, then keeps it if its t beats the current best.
            /// </summary>
            private static void ConsiderTubeSide(Line line, Plane basePlane, double height, Point3d p, ref double bestT, ref Point3d hit, ref bool found)
            {
                if (!TryForwardParameter(line, p, out var t))
                    return;

                // Confirm it's within the bottom-to-top span along the tube axis
                double z = (p - basePlane.Origin) * basePlane.ZAxis;
                // Taking the min and max keeps the axial range correct when height is negative.
                double zMin = Math.Min(0.0, height);
                double zMax = Math.Max(0.0, height);

                // A 1e-9 slack keeps hits that land exactly on a cap edge.
                if (z < zMin - 1e-9 || z > zMax + 1e-9)
                    return;

                if (t < bestT)
                {
                    bestT = t;
                    hit = p;
                    found = true;
                }
            }

            /// <summary>
            /// The cap plane is infinite, so a hit counts only if its distance from the cap centre
            /// is at most the radius. Because the point lies on the plane, that distance is its
            /// radial distance.
            /// </summary>
            private static void ConsiderTubeCap(Line line, Plane cap, double radius, ref double bestT, ref Point3d hit, ref bool found)
            {
                // Intersect ray with cap plane (cap plane infinite, but we bound by radius)
                if (!Intersection.LinePlane(line, cap, out var t))
                    return;

                // Unlike the stand-alone plane case, cap hits are limited to the ray segment, t in
                // (0, 1].
                if (t <= 0 || t > 1)
                    return;

                var p = line.PointAt(t);

                // Radial check
                double rr = p.DistanceTo(cap.Origin);
                if (rr > radius + 1e-9)
                    return;

                if (t < bestT)
                {
                    bestT = t;
                    hit = p;
                    found = true;
                }
            }

            private static bool Project(Line obstacle, Line line, double tolerance, out Point3d hit)
            {
                hit = Point3d.Unset;

                // Both lines are treated as finite segments, and the tolerance is passed through.
                // t1 is the parameter on the ray, so a hit at or behind the start is rejected.
                if (!Intersection.LineLine(line, obstacle, out var t1, out var t2, tolerance, true))
                    return false;

                if (t1 <= 0.0)
                    return false;

                hit = line.PointAt(t1);
                return true;
            }

            private static bool Project(Circle circle, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;

                // The returned parameters are ignored. PickClosestForward recomputes each point's
                // parameter on the ray itself.
                var res = Intersection.LineCircle(line, circle, out var t1, out var p1, out var t2, out var p2);
                if (res == LineCircleIntersection.None)
                    return false;

                var has2 = res == LineCircleIntersection.Multiple;

                return PickClosestForward(line, p1, p2, has2, out hit);
            }

            private static bool Project(Arc arc, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;

                // The arc is intersected as its full circle, in the same plane as the arc. Each
                // hit is then kept only if its angle falls within the arc.
                var circle = new Circle(arc.Plane, arc.Radius);

                var res = Intersection.LineCircle(line, circle, out var t1, out var p1, out var t2, out var p2);
                if (res == LineCircleIntersection.None)
                    return false;

                double best = double.PositiveInfinity;
                bool found = false;

                // Evaluate hit 1
                ConsiderArcHit(line, arc, p1, ref best, ref hit, ref found);

                // If tangent, we're done; otherwise also evaluate hit 2
                if (res == LineCircleIntersection.Multiple)
                    ConsiderArcHit(line, arc, p2, ref best, ref hit, ref found);

                return found;
            }

            /// <summary>
            /// A hit must be forward on the ray and lie within the arc's angular range before it
            /// can replace the best one.
            /// </summary>
            private static void ConsiderArcHit(Line line, Arc arc, Point3d p, ref double bestT, ref Point3d hit, ref bool found)
            {
                if (!TryForwardParameter(line, p, out var t))
                    return;

                if (!IsAngleOnArc(arc, p))
                    return;

                if (t < bestT)
                {
                    bestT = t;
                    hit = p;
                    found = true;
                }
            }

            private static bool IsAngleOnArc(Arc arc, Point3d p)
            {
                // Angle in the arc's local coordinate frame
                var v = p - arc.Plane.Origin;
                double localX = v * arc.Plane.XAxis;
                double localY = v * arc.Plane.YAxis;

                double ang = Math.Atan2(localY, localX); // normalized to [-π, π]

                // Interval lengths handle wraparound; AngleDomain.T0 is the start angle.
                // This supports arcs that cross the 2π seam.
                double span = arc.AngleDomain.Length; // radians, 0..2π

                // Measures the angle from the arc's start counterclockwise, wrapped into [0, 2π).
                // For a domain of [3π/2, 5π/2] (span π), a point at angle 0 gives d = π/2 and is
                // kept. A point at angle π gives d = 3π/2 and is rejected.
                double d = ((ang - arc.AngleDomain.T0) % (2.0 * Math.PI) + 2.0 * Math.PI) % (2.0 * Math.PI);

                return d <= span + 1e-9;
            }

            private static bool Project(Curve curve, Line line, double tolerance, out Point3d hit)
            {
                hit = Point3d.Unset;

                var lineCurve = new LineCurve(line);
                // The overlap tolerance is set to twice the intersection tolerance. ParameterA
                // refers to the line curve, which is also the curve used to evaluate the hit.
                var inters = Intersection.CurveCurve(lineCurve, curve, tolerance, 2.0 * tolerance);
                if (inters is null || inters.Count == 0)
                    return false;

                double best = double.PositiveInfinity;
                bool found = false;

                for (int i = 0; i < inters.Count; i++)
                {
                    var t = inters[i].ParameterA;
                    if (t <= 0.0)
                        continue;

                    // Only a smaller or equal parameter may replace the current hit, so the kept
                    // event is the one nearest the ray start.
                    if (t > best)
                        continue;

                    best = t;
                    hit = lineCurve.PointAt(t);
                    found = true;
                }

                return found;
            }

            private static bool Project(Brep brep, Line line, double tolerance, out Point3d hit)
            {
                hit = Point3d.Unset;

                // Overlap curves are discarded; only the intersection points are ranked.
                if (!Intersection.CurveBrep(new LineCurve(line), brep, tolerance, out _, out var pts))
                    return false;

                if (pts is null || pts.Length == 0)
                    return false;

                double best = double.PositiveInfinity;
                bool found = false;

                for (int i = 0; i < pts.Length; i++)
                {
                    // Points are ranked by distance from the ray start, not by line parameter, and
                    // a point lying exactly on the start is skipped. Nothing limits the point to
                    // the segment length.
                    double dist = line.From.DistanceTo(pts[i]);
                    if (dist <= 0.0)
                        continue;

                    if (dist >= best)
                        continue;

                    best = dist;
                    hit = pts[i];
                    found = true;
                }

                return found;
            }

            private static bool Project(Mesh mesh, Line line, out Point3d hit)
            {
                hit = Point3d.Unset;

                // The ray direction is the unnormalised line direction, so t = 1 matches the
                // segment end. Any larger positive t is accepted too.
                var ray = new Ray3d(line.From, line.Direction);
                var t = Intersection.MeshRay(mesh, ray);

                // A negative or invalid parameter means the ray missed the mesh.
                if (!RhinoMath.IsValidDouble(t) || t <= 0.0)
                    return false;

                hit = ray.PointAt(t);
                return true;
            }

            /// <summary>
            /// Chooses whichever of one or two candidate points lies forward on the ray with the
            /// smaller parameter. p2 is ignored unless hasTwo is set.
            /// </summary>
            private static bool PickClosestForward(Line line, Point3d p1, Point3d p2, bool hasTwo, out Point3d hit)
            {
                hit = Point3d.Unset;

                double best = double.PositiveInfinity;
                bool found = false;

                if (TryForwardParameter(line, p1, out var t1) && t1 < best)
                {
                    best = t1;
                    hit = p1;
                    found = true;
                }

                if (hasTwo && TryForwardParameter(line, p2, out var t2) && t2 < best)
                {
                    best = t2;
                    hit = p2;
                    found = true;
                }

                return found;
            }

            private static bool TryForwardParameter(Line line, Point3d p, out double t)
            {
                var d = line.Direction;
                double len2 = d.SquareLength;
                if (len2 <= 0.0)
                {
                    t = 0.0;
                    return false;
                }

                // Projects the point onto the line direction. For a line from (0,0,0) to (0,0,10),
                // p = (0,0,4) gives t = 0.4. Points at or behind the start, or beyond the end,
                // return false.
                t = ((p - line.From) * d) / len2;
                return t > 0 && t <= 1.0; // match typical LineSphere/LinePlane conventions: t in (0, 1]
            }
        }

        /// <summary>
        /// Reads all inputs and converts the shapes. It then sizes the ray and keeps the nearest
        /// hit among all shapes.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d point);

            access.GetItem(1, out Field direction);
            // The field is sampled at the input point, and a zero vector is reported through the
            // access object.
            var vct = direction.VectorAt(point);
            access.VerifyNonZeroVector(vct, "projection direction");

            access.GetITwig(2, out var twg);

            access.GetTolerance(out double tol);
            // The tolerance is corrected to be non-negative before any intersection uses it.
            access.RectifyNonNegative(ref tol, "tolerance");

            var list = new List<Shape>(twg.LeafCount);

            var bounds = BoundingBox.Empty;
            for (int i = 0; i < twg.LeafCount; ++i)
            {
                // Null leaves are skipped without a warning. Items that cannot be converted
                // produce a warning and are also skipped.
                if (twg.NullAt(i))
                    continue;

                var obj = new Shape(i, twg.ItemAt(i));
                if (obj.Geometry is null)
                {
                    access.AddWarning("Invalid Shape", $"The value at index '{i}' could not be converted into a projectable shape.");
                    continue;
                }

                list.Add(obj);
                bounds.Union(obj.Bounds);
            }

            // If there are no usable shapes, no output is set at all.
            if (list.Count == 0)
                return;

            // The unit direction times 1.1 × the distance to the furthest corner of the combined
            // boxes gives a ray that extends past every bounded shape.
            vct.Unitize();
            var furthest = bounds.FurthestPoint(point);
            var dist = 1.1 * point.DistanceTo(furthest);
            // This also catches NaN, since NaN > 0 is false, and falls back to a length of 1.
            if (!(dist > 0.0))
                dist = 1.0;

            var ray = new Line(point, point + vct * dist);

            int best = -1;
            double bestDistance = double.PositiveInfinity;
            var bestHit = point;

            for (int i = 0; i < list.Count; ++i)
            {
                // Lets a cancelled solution stop between shapes.
                access.Solution.Token.ThrowIfCancellationRequested();

                var obj = list[i];
                if (!obj.Project(ray, tol, out var hit))
                    continue;

                var dist2 = point.DistanceTo(hit);
                // Ties keep the earlier shape, so the lowest list position wins.
                if (dist2 >= bestDistance)
                    continue;

                bestDistance = dist2;
                bestHit = hit;
                best = obj.Index;
            }

            // Best index will still be -1 if no object was hit
            if (best < 0)
            {
                // When nothing is hit, only the distance output is set, to infinity. The point and
                // index outputs stay empty.
                access.SetItem(1, double.PositiveInfinity);
                return;
            }

            access.SetItem(0, bestHit);
            access.SetItem(1, bestDistance);
            access.SetItem(2, best);
        }
    }
}
