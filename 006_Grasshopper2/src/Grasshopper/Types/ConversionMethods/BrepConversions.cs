/*
 * Converts identifiers, curve-like values and surface or solid shapes into Brep instances, each
 * overload returning a Merit together with an out message. Outline types such as rectangles,
 * triangles, polylines, circles, arcs, ellipses and Bezier curves are turned into a Curve and
 * funnelled into the Curve overload, which closes the curve, finds its plane and trims that plane.
 * Primitive shapes delegate to their own ToBrep methods, and SubD and mesh inputs are refused
 * above a face count.
 */
using System;
using System.Linq;

using Grasshopper.Types.Conversion;

using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino;

using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
    /// <summary>
    /// Contains a collection of built-in methods for converting curve-like
    /// and shape-like instances to brep-like instances.
    /// </summary>
    public class BrepConversions : ConversionRepository
    {
        /// <summary>
        /// Messages are formatted once and shared by every call. A null message on the Direct paths
        /// means there is nothing to report.
        /// </summary>
        static readonly string NonPlanarMessage           = FormatMessage("Curve", "Brep", "Non planar curves cannot be converted into breps.");
        static readonly string CurveMessage               = FormatMessage("Curve", "Brep", "The interior of a closed region is created.");
        static readonly string TooManyFacesMessage        = FormatMessage("Shape", "Brep", "Shapes with more than 1000 faces will not be automatically converted into breps.");
        static readonly string IdentifierFailedMessage    = FormatMessage("Id", "Brep", "This identifier does not point to an available brep.");
        static readonly string IdentifierMessage          = FormatMessage("Id", "Brep", "A brep with the specified identifier is referenced from the Rhino document.");

        /// <summary>
        /// Convert Guid to brep.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert (Guid from, out Brep to, out string message)
        {
            // The null-conditional lookup makes a missing active document behave like an unknown
            // identifier: ro stays null and the first branch reports failure.
            var ro = RhinoDoc.ActiveDoc?.Objects.Find(from);
            if (ro is null)
            {
                to = null;
                message = IdentifierFailedMessage;
                return Merit.Zilch;
            }
            else if (ro.Geometry is Brep bx)
            {
                // The document's brep is duplicated, so the returned instance can be changed
                // without touching the referenced object.
                to = bx.DuplicateBrep();
                message = IdentifierMessage;
                return Merit.Fair;
            }
            else
            {
                // An object that exists but holds non-brep geometry, for example a curve, is
                // treated the same as a missing one.
                to = null;
                message = IdentifierFailedMessage;
                return Merit.Zilch;
            }
        }

        public static Merit Convert(Rectangle3d from, out Brep to, out string message)
        {
            // Rectangle, triangle and polyline inputs all travel through the Polyline overload and
            // then the Curve overload, so they share its closing and planarity rules.
            return Convert(from.ToPolyline(), out to, out message);
        }
        
        public static Merit Convert(Triangle from, out Brep to, out string message)
        {
            return Convert(from.ToPolyline(), out to, out message);
        }
        
        public static Merit Convert(Polyline from, out Brep to, out string message)
        {
            return Convert(new PolylineCurve(from), out to, out message);
        }
        
        public static Merit Convert(Circle from, out Brep to, out string message)
        {
            // A full circle is already closed, while an arc is closed by a straight chord in the
            // Curve overload.
            return Convert(new ArcCurve(from), out to, out message);
        }
        
        public static Merit Convert(Arc from, out Brep to, out string message)
        {
            return Convert(new ArcCurve(from), out to, out message);
        }

        public static Merit Convert(Ellipse from, out Brep to, out string message)
        {
            return Convert(from.ToNurbsCurve(), out to, out message);
        }

        public static Merit Convert(BezierCurve from, out Brep to, out string message)
        {
            return Convert(from.ToNurbsCurve(), out to, out message);
        }

        public static Merit Convert(Curve from, out Brep to, out string message)
        {
            // An open curve is closed by appending a straight segment from its end back to its
            // start. For a half-circle arc this yields a D-shaped outline whose flat side is the
            // diameter.
            if (!from.IsClosed)
            {
                var pc = new PolyCurve();
                pc.Append(from);
                pc.Append(new LineCurve(from.PointAtEnd, from.PointAtStart));
                from = pc;
            }

            // A closed curve that does not lie in one plane cannot bound a trimmed plane, so it
            // fails with NonPlanarMessage before any brep is built.
            if (!from.TryGetPlane(out var plane))
            {
                to = null;
                message = NonPlanarMessage;
                return Merit.Zilch;
            }

            // A null result from CreateTrimmedPlane means the outline could not trim the plane,
            // and it is reported as Zilch with a literal message.
            to = Brep.CreateTrimmedPlane(plane, from);
            if (to is null)
            {
                to = null;
                message = "Curve to brep conversion failed for unknown reasons.";
                return Merit.Zilch;
            }

            message = CurveMessage;
            // Success is only Plausible because the result is the filled region and not the curve
            // itself.
            return Merit.Plausible;
        }

        public static Merit Convert(Sphere from, out Brep to, out string message)
        {
            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Cylinder from, out Brep to, out string message)
        {
            // Both flags request caps, so the result is closed at both ends instead of being an
            // open side surface.
            to = from.ToBrep(true, true);
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Rhino.Geometry.Cone from, out Brep to, out string message)
        {
            to = from.ToBrep(true);
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Tube from, out Brep to, out string message)
        {
            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Torus from, out Brep to, out string message)
        {
            // The torus is routed through its revolution surface, whose brep form is returned.
            to = from.ToRevSurface().ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Box from, out Brep to, out string message)
        {
            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(BoundingBox from, out Brep to, out string message)
        {
            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Surface from, out Brep to, out string message)
        {
            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Extrusion from, out Brep to, out string message)
        {
            to = (from as Surface).ToBrep();
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(SubD from, out Brep to, out string message)
        {
            // Exactly 1000 faces still converts, while 1001 or more is refused with
            // TooManyFacesMessage. The Mesh overload uses the same limit.
            if (from.Faces.Count > 1000)
            {
                to = null;
                message = TooManyFacesMessage;
                return Merit.Zilch;
            }

            to = from.ToBrep();
            message = null;
            return Merit.Direct;
        }
        
        public static Merit Convert(Mesh from, out Brep to, out string message)
        {
            if (from.Faces.Count > 1000)
            {
                to = null;
                message = TooManyFacesMessage;
                return Merit.Zilch;
            }

            to = Brep.CreateFromMesh(from, true);
            message = null;
            return Merit.Direct;
        }
    }
}
