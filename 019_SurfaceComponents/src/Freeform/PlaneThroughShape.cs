/*
 * Builds a planar surface on a given plane that covers a set of shapes, grown by an inflation
 * margin on every side, and holds the static bound-finding helpers that the bounding-rectangle
 * component also calls. Process flattens the first input into a list. For each shape it measures
 * the extent in the plane's x and y parameters, either over the whole shape (FindGlobalBounds) or
 * only along its section with the plane (FindLocalBounds). Union merges those extents before the
 * margin is applied. TwoDeeBounds gathers the minimum and maximum over section points, and an
 * empty collector gives Unset intervals, which Union ignores.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-774c-40c0-ae54-a8d4f1474c21")]
    [Author("ObleDor")]
    public sealed class PlaneThroughShape : Grasshopper2.Components.Component
    {
        #region Classes
        public PlaneThroughShape() : base(new Nomen(name: "Plane Through Shape",
                                                    info: "Create a rectangular surface that is larger than a given shape.",
                                                    chapter: "Surface",
                                                    section: "Primitive",
                                                    slot: 0, rank: Rank.Important))
        { }
        public PlaneThroughShape(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shapes", "Sh", "Shapes to encompass.", Access.Twig, Requirement.MustExist).Set(new Sphere(Point3d.Origin, 5.0));
            inputs.AddPlane("Plane", "Pl", "Surface plane.", Access.Item).Set(Plane.WorldXY);
            inputs.AddNumber("Inflate", "In", "Boundary inflation amount.").Set(1.0);
            inputs.AddBoolean("Section", "Sc", "Compute the bounds only where the shapes intersect the plane.", ("Local", "Limit bounds to section plane."), ("Global", "Consider entire shape for bounding surface.")).Set(false);

            // This input accepts items, twigs and trees, and Process branches on the access that
            // actually arrives.
            inputs[0].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Planar surface.");
        }
        protected override void Process(IDataAccess access)
        {
            var shapes = new List<object>();

            switch (access.AccessIn(0))
            {
                case Access.Item:
                    access.GetItem(0, out object shape);
                    shapes.Add(shape);
                    break;
                case Access.Twig:
                    access.GetITwig(0, out ITwig twig);
                    shapes.AddRange(twig.NonNullItems);
                    break;
                case Access.Tree:
                    access.GetITree(0, out ITree tree);
                    shapes.AddRange(tree.NonNullItems);
                    break;
            }

            access.GetItem(1, out Plane plane);
            access.GetItem(2, out double inflate);
            access.GetItem(3, out bool local);
            access.GetTolerance(out double tolerance);

            // Unset starting intervals let Union take the first valid shape bound as is; with no
            // usable bound they stay invalid and nothing is output.
            Interval x = Interval.Unset;
            Interval y = Interval.Unset;
            foreach (object s in shapes)
                if (s != null)
                {
                    bool isAvailable;
                    Interval a, b;
                    if (local)
                        isAvailable = FindLocalBounds(s, plane, tolerance, out a, out b);
                    else
                        isAvailable = FindGlobalBounds(s, plane, out a, out b);

                    if (isAvailable)
                    {
                        x = Union(x, a);
                        y = Union(y, b);
                    }
                    else
                        access.AddError("Unsupported Type", $"Values of type '{s.GetType().Format()}' cannot be used in section computations.");
                }

            if (x.IsValid && y.IsValid)
            {
                // Inflation widens each side by the same amount, e.g. x = [0,4] with inflate 1
                // becomes [-1,5].
                x = new Interval(x.Min - inflate, x.Max + inflate);
                y = new Interval(y.Min - inflate, y.Max + inflate);
                // A negative inflation larger than half the width flips an interval, e.g. [0,4]
                // with inflate -3 becomes [3,1], and then no surface is produced.
                if (x.IsDecreasing || y.IsDecreasing)
                    return;
                access.SetItem(0, new PlaneSurface(plane, x, y));
            }
        }
        #endregion

        /// <summary>
        /// An invalid side yields the other side unchanged, so Unset acts as the empty set; e.g.
        /// [0,2] and [1,5] give [0,5]. When both are invalid, b is returned and stays invalid.
        /// </summary>
        public static Interval Union(Interval a, Interval b)
        {
            if (!a.IsValid) return b;
            if (!b.IsValid) return a;
            return new Interval(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
        }

        /// <summary>
        /// Shape kinds are tried in a fixed order, and the first route that produces a valid box
        /// supplies x and y as plane coordinates of the whole shape. The result is false, with both
        /// intervals Unset, when no route succeeds.
        /// </summary>
        public static bool FindGlobalBounds(object shape, Plane plane, out Interval x, out Interval y)
        {
            x = Interval.Unset;
            y = Interval.Unset;

            // Point2d and TextDot are reduced to a Point3d and sent back through this method, so
            // only the point branch handles them.
            if (shape is Point2d q)
                return FindGlobalBounds(q.To3d(), plane, out x, out y);
            if (shape is TextDot d)
                return FindGlobalBounds(d.Point, plane, out x, out y);

            if (shape is Point3d p)
            {
                // A single point yields zero-length intervals, e.g. (3,4,7) against WorldXY gives
                // x = [3,3] and y = [4,4].
                if (!plane.ClosestParameter(p, out double px, out double py)) return false;
                x = new Interval(px, px);
                y = new Interval(py, py);
                return true;
            }

            if (shape is Mesh m)
            {
                // The box from GetBoundingBox(plane) is read directly as plane coordinates, and
                // its X and Y bounds become the intervals.
                BoundingBox bb = m.GetBoundingBox(plane);
                if (!bb.IsValid)
                    return false;
                (x.T0, y.T0) = (bb.Min.X, bb.Min.Y);
                (x.T1, y.T1) = (bb.Max.X, bb.Max.Y);
                return true;
            }

            // Mapping the plane onto WorldXY turns plane coordinates into world X and Y, so the
            // transformed box's X and Y bounds are the plane bounds. If that box is invalid, the
            // curve and surface routes below are still tried.
            if (TypeAssistantServer.FindByValue(shape) is ITypeAssistant a && a.ZupportsTransformBox)
            {
                BoundingBox bb = a.TransformBox(shape, Transform.PlaneToPlane(plane, Plane.WorldXY));
                if (bb.IsValid)
                {
                    (x.T0, y.T0) = (bb.Min.X, bb.Min.Y);
                    (x.T1, y.T1) = (bb.Max.X, bb.Max.Y);
                    return true;
                }
            }

            // Shapes that convert to a Rhino curve are measured through the curve's plane-aligned
            // bounding box.
            if (TypeAssistantServer.FindCurveAssistant(shape) is ICurveAssistant c0 && c0.ConvertToRhinoCurve(shape) is Curve curve)
            {
                BoundingBox bb = curve.GetBoundingBox(plane);
                if (bb.IsValid)
                {
                    (x.T0, y.T0) = (bb.Min.X, bb.Min.Y);
                    (x.T1, y.T1) = (bb.Max.X, bb.Max.Y);
                    return true;
                }
            }

            // Shapes with a surface assistant are converted to a Brep and measured through its
            // plane-aligned bounding box.
            if (TypeAssistantServer.FindSurfaceAssistant(shape) is ISurfaceAssistant s0 && s0.ConvertToBrep(shape) is Brep brep)
            {
                BoundingBox bb = brep.GetBoundingBox(plane);
                if (bb.IsValid)
                {
                    (x.T0, y.T0) = (bb.Min.X, bb.Min.Y);
                    (x.T1, y.T1) = (bb.Max.X, bb.Max.Y);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Measures only where the shape meets the plane. This returns false only for shapes that
        /// none of the branches handle. A handled shape that misses the plane returns true with
        /// Unset intervals, so callers add no error for it and Union skips it.
        /// </summary>
        public static bool FindLocalBounds(object shape, Plane plane, double tolerance, out Interval x, out Interval y)
        {
            x = Interval.Unset;
            y = Interval.Unset;

            if (shape is Point2d q)
                return FindLocalBounds(q.To3d(), plane, tolerance, out x, out y);
            if (shape is TextDot d)
                return FindLocalBounds(d.Point, plane, tolerance, out x, out y);

            if (shape is Point3d p)
            {
                // A point counts only if it is within tolerance of the plane; otherwise both
                // intervals stay Unset.
                if (Math.Abs(plane.DistanceTo(p)) <= tolerance && plane.ClosestParameter(p, out double a, out double b))
                {
                    x = new Interval(a, a);
                    y = new Interval(b, b);
                }
            }

            else if (shape is Mesh m)
            {
                // Every vertex of every section polyline is mapped to plane coordinates and
                // collected.
                Polyline[] pp = Intersection.MeshPlane(m, plane);
                if (!pp.IsNullOrEmpty())
                {
                    var collector = new TwoDeeBounds();
                    foreach (Polyline polyline in pp)
                        foreach (Point3d r in polyline)
                        {
                            plane.ClosestParameter(r, out double px, out double py);
                            collector.Consider(px, py);
                        }
                    x = collector.X;
                    y = collector.Y;
                }
            }

            else if (TypeAssistantServer.FindCurveAssistant(shape) is ICurveAssistant c0)
            {
                // IntersectWith returns curve parameters where the curve crosses the plane; each
                // is evaluated to a point and mapped to plane coordinates.
                double[] aa = c0.IntersectWith(shape, plane);
                if (!aa.IsNullOrEmpty())
                {
                    var collector = new TwoDeeBounds();
                    foreach (double parameter in aa)
                    {
                        Point3d points = c0.EvaluatePosition(shape, parameter);
                        plane.ClosestParameter(points, out double px, out double py);
                        collector.Consider(px, py);
                    }

                    x = collector.X;
                    y = collector.Y;
                }
            }

            else if (TypeAssistantServer.FindSurfaceAssistant(shape) is ISurfaceAssistant s0)
            {
                // Slice pieces that are curves add the two corners of their plane-aligned box.
                // Other pieces go through FindGlobalBounds, and each axis is added only if its
                // interval is valid.
                object[] objects = s0.Slice(shape, plane, tolerance);
                if (!objects.IsNullOrEmpty())
                {
                    var collector = new TwoDeeBounds();
                    foreach (object o in objects)
                        if (o is Curve curve)
                        {
                            BoundingBox bb = curve.GetBoundingBox(plane);
                            collector.Consider(bb.Min.X, bb.Min.Y);
                            collector.Consider(bb.Max.X, bb.Max.Y);
                        }
                        else if (FindGlobalBounds(o, plane, out Interval z0, out Interval z1))
                        {
                            if (z0.IsValid)
                            {
                                collector.ConsiderX(z0.T0);
                                collector.ConsiderX(z0.T1);
                            }
                            if (z1.IsValid)
                            {
                                collector.ConsiderY(z1.T0);
                                collector.ConsiderY(z1.T1);
                            }
                        }

                    x = collector.X;
                    y = collector.Y;
                }
            }

            else
                return false;

            return true;
        }

        /// <summary>
        /// X0 and Y0 start at positive infinity and X1 and Y1 at negative infinity, so the first
        /// value considered sets both ends. For example, Consider(1,2) then Consider(-3,5) gives X
        /// = [-3,1] and Y = [2,5].
        /// </summary>
        private sealed class TwoDeeBounds
        {
            public double X0 = double.PositiveInfinity;
            public double X1 = double.NegativeInfinity;
            public double Y0 = double.PositiveInfinity;
            public double Y1 = double.NegativeInfinity;

            public void Consider(double x, double y)
            {
                X0 = Math.Min(X0, x);
                X1 = Math.Max(X1, x);
                Y0 = Math.Min(Y0, y);
                Y1 = Math.Max(Y1, y);
            }
            public void ConsiderX(double x)
            {
                X0 = Math.Min(X0, x);
                X1 = Math.Max(X1, x);
            }
            public void ConsiderY(double y)
            {
                Y0 = Math.Min(Y0, y);
                Y1 = Math.Max(Y1, y);
            }

            public Interval X
            {
                // An axis that received no values still has X0 > X1 and reports Unset instead of
                // an inverted interval.
                get => X0 > X1 ? Interval.Unset : new Interval(X0, X1);
            }
            public Interval Y
            {
                get => Y0 > Y1 ? Interval.Unset : new Interval(Y0, Y1);
            }
        }
    }
}
