/*
 * Converts document ids, geometric primitives, analytic solids, surfaces, breps, extrusions, SubDs
 * and meshes into a Rhino Curve, and returns a Merit grade with a message. Primitive curves pass
 * through CreateCurve, which fixes their domain and grades them Direct. Solids yield one
 * characteristic circle or rectangle. Shapes with boundaries collect their naked edges. Surface
 * and Brep edges are filtered by RemoveUnusableCurves and then joined. A single-surface Brep goes
 * to the Surface overload, and an Extrusion goes through ToBrep to the Brep overload.
 */
using Grasshopper.Types.Conversion;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Types.ConversionMethods
{
    public class CurveConversions : ConversionRepository
    {
        private static readonly string ShapeMessage = FormatMessage("Shape", "Curve", "The closed boundary of the shape is extracted.");
        private static readonly string SphereMessage = FormatMessage("Sphere", "Curve", "The sphere equator is extracted.");
        private static readonly string CylinderMessage = FormatMessage("Cylinder", "Curve", "The cylinder base circle is extracted.");
        private static readonly string TorusMessage = FormatMessage("Torus", "Curve", "The torus central circle is extracted.");
        private static readonly string ConeMessage = FormatMessage("Cone", "Curve", "The cone base circle is extracted.");
        private static readonly string BoxMessage = FormatMessage("Box", "Curve", "The box base rectangle is extracted.");
        private static readonly string NoEdgesMessage = FormatMessage("Shape", "Curve", "The shape has no edges to be extracted.");
        private static readonly string TooManyEdgesMessage = FormatMessage("Shape", "Curve", "The shape has too many competing naked edges.");
        private static readonly string NakedEdgeMessage = FormatMessage("Shape", "Curve", "The naked edges of the shape will be extracted.");
        private static readonly string IdentifierFailedMessage = FormatMessage("Id", "Curve", "This identifier does not point to an available curve.");
        private static readonly string IdentifierMessage = FormatMessage("Id", "Curve", "A curve with the specified identifier is referenced from the Rhino document.");

        public static Merit Convert(Guid from, out Curve? to, out string? message)
        {
            // The null-conditional means that having no active document gives a null object, just
            // as an unknown id does; both end in Zilch with the failure message.
            var obj = RhinoDoc.ActiveDoc?.Objects.Find(from);
            if (obj is null)
            {
                to = null;
                message = IdentifierFailedMessage;
                return Merit.Zilch;
            }

            if (obj.Geometry is Curve crv)
            {
                // The curve is duplicated so the caller gets its own copy, and changes to it do
                // not alter the geometry stored in the document.
                to = crv.DuplicateCurve();
                message = IdentifierMessage;
                return Merit.Fair;
            }
            else
            {
                to = null;
                message = IdentifierFailedMessage;
                return Merit.Zilch;
            }
        }

        public static Merit Convert(Line from, out Curve? to, out string? message)
        {
            // A line gets the domain [0, 1], so parameter 0.5 is its midpoint.
            return CreateCurve(new LineCurve(from), new Interval(0, 1), out to, out message);
        }

        public static Merit Convert(Rectangle3d from, out Curve? to, out string? message)
        {
            // A rectangle has four sides, and the domain [0, 4] gives each side one unit of
            // parameter.
            return CreateCurve(new PolylineCurve(from.ToPolyline()), new Interval(0, 4), out to, out message);
        }

        public static Merit Convert(Polyline from, out Curve? to, out string? message)
        {
            // The domain length equals the segment count.
            return CreateCurve(new PolylineCurve(from), new Interval(0, from.SegmentCount), out to, out message);
        }

        public static Merit Convert(Circle from, out Curve? to, out string? message)
        {
            // With the domain [0, 2π], a parameter on the circle equals its angle in radians.
            return CreateCurve(new ArcCurve(from), new Interval(0, 2 * Math.PI), out to, out message);
        }

        public static Merit Convert(Arc from, out Curve? to, out string? message)
        {
            // The arc keeps its own angle domain, so an arc from π/2 to π has the curve domain
            // [π/2, π].
            return CreateCurve(new ArcCurve(from), from.AngleDomain, out to, out message);
        }

        public static Merit Convert(Ellipse from, out Curve? to, out string? message)
        {
            // The NURBS form of the ellipse is reparameterised to [0, 2π], matching the circle
            // overload's domain.
            return CreateCurve(from.ToNurbsCurve(), new Interval(0, 2 * Math.PI), out to, out message);
        }

        public static Merit Convert(BezierCurve from, out Curve? to, out string? message)
        {
            return CreateCurve(from.ToNurbsCurve(), new Interval(0, 1), out to, out message);
        }

        /// <summary>
        /// This helper sets the domain on the curve instance passed in and hands back that same
        /// object, so each primitive overload that uses it is graded Direct with no message.
        /// </summary>
        private static Merit CreateCurve(Curve curve, Interval domain, out Curve? to, out string? message)
        {
            curve.Domain = domain;

            to = curve;
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Sphere from, out Curve? to, out string? message)
        {
            // The circle lies in the sphere's equatorial plane with the full sphere radius, and
            // its domain is set to [0, 2π] to match the Circle overload.
            var centreCircle = new ArcCurve(new Circle(from.EquatorialPlane, from.Radius));
            centreCircle.Domain = new Interval(0, 2 * Math.PI);

            to = centreCircle;
            message = SphereMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Cylinder from, out Curve? to, out string? message)
        {
            // These solid extractions are graded Plausible rather than Direct because they drop
            // the rest of the shape.
            var baseCircle = new ArcCurve(new Circle(from.BasePlane, from.Radius));
            baseCircle.Domain = new Interval(0, 2 * Math.PI);

            to = baseCircle;
            message = CylinderMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Cone from, out Curve? to, out string? message)
        {
            var baseCircle = new ArcCurve(new Circle(from.Plane, from.Radius));
            baseCircle.Domain = new Interval(0, 2 * Math.PI);

            to = baseCircle;
            message = ConeMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Torus from, out Curve? to, out string? message)
        {
            // The major radius gives the circle through the centre of the tube, not its inner or
            // outer rim.
            var centreCircle = new ArcCurve(new Circle(from.Plane, from.MajorRadius));
            centreCircle.Domain = new Interval(0, 2 * Math.PI);

            to = centreCircle;
            message = TorusMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Box from, out Curve? to, out string? message)
        {
            // The rectangle spans the box's X and Y intervals in the box's own plane, and the Z
            // interval is ignored.
            var baseRectangle = new Rectangle3d(from.Plane, from.X, from.Y);
            var curve = new PolylineCurve(baseRectangle.ToPolyline());
            curve.Domain = new Interval(0, 4);

            to = curve;
            message = BoxMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(BoundingBox from, out Curve? to, out string? message)
        {
            var xInterval = new Interval(from.Min.X, from.Max.X);
            var yInterval = new Interval(from.Min.Y, from.Max.Y);
            // The plane origin is (0, 0, Min.Z) with a world Z normal, so the X and Y intervals
            // act as world coordinates. For example, min (1, 2, 3) and max (4, 6, 9) give a
            // rectangle from (1, 2, 3) to (4, 6, 3).
            var rectangle = new Rectangle3d(new Plane(new Point3d(0, 0, from.Min.Z), Vector3d.ZAxis), xInterval, yInterval);
            var curve = new PolylineCurve(rectangle.ToPolyline());
            curve.Domain = new Interval(0, 4);

            to = curve;
            message = BoxMessage;
            return Merit.Plausible;
        }

        public static Merit Convert(Surface from, out Curve? to, out string? message)
        {
            // Direction 0 is u and direction 1 is v. When both are closed, as on a torus, the
            // surface has no boundary at all.
            bool uClosed = from.IsClosed(0);
            bool vClosed = from.IsClosed(1);

            if (uClosed && vClosed)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }

            // The first two isocurves run along u at the minimum and maximum of v, and the last
            // two run along v at the minimum and maximum of u.
            var allEdges = new List<Curve>(4)
            {
                from.IsoCurve(0, from.Domain(1).Min),
                from.IsoCurve(0, from.Domain(1).Max),
                from.IsoCurve(1, from.Domain(0).Min),
                from.IsoCurve(1, from.Domain(0).Max)
            };

            // This drops any side that collapses to a point, such as a pole, along with null and
            // invalid curves.
            RemoveUnusableCurves(allEdges);

            if (allEdges.Count == 0)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }
            else if (allEdges.Count == 1)
            {
                // A single surviving side is returned on its own, without joining.
                to = allEdges[0];
                message = NakedEdgeMessage;
                return Merit.Fair;
            }

            // The remaining edges are joined and the results appended in order.
            var poly = new PolyCurve();

            // JoinCurves may return several separate pieces, and each is appended to the same
            // PolyCurve in the order returned. Unlike the Brep overload, this path does not
            // require the join to produce exactly one curve.
            foreach (var e in Curve.JoinCurves(allEdges))
            {
                poly.AppendSegment(e);
            }

            to = poly;
            message = ShapeMessage;
            return Merit.Fair;
        }

        public static Merit Convert(Brep from, out Curve? to, out string? message)
        {
            // A Brep made of a single surface takes the isocurve route used for plain surfaces.
            if (from.IsSurface)
            {
                return Convert(from.Surfaces[0], out to, out message);
            }

            // A closed solid has no naked edges, so the edge scan is skipped.
            if (from.IsSolid)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }

            var allEdges = new List<Curve>();

            foreach (var e in from.Edges)
            {
                // An edge that borders exactly one face is naked. It is duplicated so that the
                // list holds copies independent of the Brep.
                if (e.AdjacentFaces().Length == 1)
                {
                    allEdges.Add(((Curve)e).DuplicateCurve());
                }
            }

            RemoveUnusableCurves(allEdges);

            if (allEdges.Count == 0)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }
            else if (allEdges.Count == 1)
            {
                to = allEdges[0];
                message = NakedEdgeMessage;
                return Merit.Fair;
            }

            // One joined result is accepted. Several disjoint loops, such as the inner and outer
            // rims of a flat annulus, are rejected with Zilch.
            var contiguousEdges = Curve.JoinCurves(allEdges);

            if (contiguousEdges.Length == 1)
            {
                to = contiguousEdges[0];
                message = ShapeMessage;
                return Merit.Fair;
            }

            to = null;
            message = TooManyEdgesMessage;
            return Merit.Zilch;
        }

        public static Merit Convert(Extrusion from, out Curve? to, out string? message)
        {
            // Converting to a Brep lets extrusions share all of the Brep edge logic.
            return Convert(from.ToBrep(), out to, out message);
        }

        public static Merit Convert(SubD from, out Curve? to, out string? message)
        {
            var exposedEdges = new List<Curve>();

            foreach (var e in from.Edges)
            {
                // A SubD edge with one adjacent face lies on the open boundary.
                if (e.FaceCount == 1)
                {
                    exposedEdges.Add(e.ToNurbsCurve(true));
                }
            }

            // RemoveUnusableCurves is not called here, so SubD edges are counted exactly as
            // converted.
            if (exposedEdges.Count == 0)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }
            else if (exposedEdges.Count == 1)
            {
                to = exposedEdges[0];
                message = ShapeMessage;
                return Merit.Fair;
            }

            var contiguousEdges = Curve.JoinCurves(exposedEdges);

            if (contiguousEdges.Length == 1)
            {
                to = contiguousEdges[0];
                message = ShapeMessage;
                return Merit.Fair;
            }

            to = null;
            message = TooManyEdgesMessage;
            return Merit.Zilch;
        }

        public static Merit Convert(Mesh from, out Curve? to, out string? message)
        {
            // The result of GetNakedEdges holds boundary polylines. Null or empty means the mesh
            // is closed, one polyline becomes a PolylineCurve, and more than one is rejected.
            var nakedEdges = from.GetNakedEdges();

            if (nakedEdges is null || nakedEdges.Length == 0)
            {
                to = null;
                message = NoEdgesMessage;
                return Merit.Zilch;
            }
            else if (nakedEdges.Length == 1)
            {
                to = new PolylineCurve(nakedEdges[0]);
                message = ShapeMessage;
                return Merit.Fair;
            }

            to = null;
            message = TooManyEdgesMessage;
            return Merit.Zilch;
        }

        /// <summary>
        /// The loop walks backwards so that RemoveAt does not shift indices still to be visited. It
        /// removes, in place, null entries, invalid curves and curves shorter than
        /// RhinoMath.ZeroTolerance.
        /// </summary>
        private static void RemoveUnusableCurves(IList<Curve?> curves)
        {
            for (int i = curves.Count - 1; i >= 0; i--)
            {
                var c = curves[i];

                if (c is null)
                {
                    curves.RemoveAt(i);
                }
                else if (!c.IsValid)
                {
                    curves.RemoveAt(i);
                }
                else if (c.GetLength() < RhinoMath.ZeroTolerance)
                {
                    curves.RemoveAt(i);
                }
            }
        }
    }
}
