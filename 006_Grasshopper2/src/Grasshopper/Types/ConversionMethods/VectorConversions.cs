/*
 * Turns many kinds of values (booleans, numbers, colours, intervals, angles, complex numbers,
 * text, points, planes, curves, solids, surfaces, breps and meshes) into a Rhino Vector3d. Each
 * Convert overload writes the vector and a message to out parameters and returns a Merit grade of
 * how natural the mapping is, with Zilch meaning no usable result. Several overloads delegate to
 * another: int and BigInteger go through double, Interval through its length as a double,
 * Colour.Colour through the Eto Color, Point2d through Point3d, and Brep through the surface of
 * its single face. Messages are mostly the shared strings prebuilt from FormatMessage.
 */
using System;
using System.Numerics;
using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Colour;
using Rhino.Collections;

namespace Grasshopper.Types.ConversionMethods
{
    /// <summary>
    /// Stateless set of static overloads; the only shared data is the read-only message strings
    /// below.
    /// </summary>
    public class VectorConversions : ConversionRepository
    {
        /// <summary>
        /// Built once when the class is first used and reused by every call, so each overload
        /// reports the same text for its source type.
        /// </summary>
        static readonly string BooleanMessage       = FormatMessage("Boolean",          "Vector", "'False' values become zero, 'true' values become unit-Z vectors.");
        static readonly string DecimalMessage       = FormatMessage("Number",            "Vector", "Numbers are used as the vector Z components.");
        static readonly string AngleMessage         = FormatMessage("Angle",           "Vector", "Angles are represented by counter-clockwise vectors in the XY plane.");
        static readonly string ComplexMessage       = FormatMessage("Complex",      "Vector", "The real and imaginary complex components are transferred to the X and Y vector components.");
        static readonly string IntervalMessage      = FormatMessage("Interval",         "Vector", "The interval length is transferred to the vector Z component.");
        static readonly string ColourMessage        = FormatMessage("Colour",           "Vector", "(r,g,b) values are mapped to (x,y,z) vector components.");

        static readonly string PointMessage         = FormatMessage("Point",            "Vector", "(x,y,z) components are transferred from point to vector.");
        static readonly string PlaneMessage         = FormatMessage("Plane",            "Vector", "Plane Z-axis is extracted.");
        static readonly string CurveMessage         = FormatMessage("Curve",            "Vector", "A vector from the start of the curve to the end is created.");
        static readonly string SphereMessage        = FormatMessage("Sphere",           "Vector", "The Z axis of the sphere plane is extracted.");
        static readonly string ConeMessage          = FormatMessage("Cone",             "Vector", "The axis of the cone is extracted.");
        static readonly string CylinderMessage      = FormatMessage("Cylinder",         "Vector", "The axis of the cylinder is extracted.");
        static readonly string TorusMessage         = FormatMessage("Torus",            "Vector", "The Z axis of the torus plane is extracted.");
        static readonly string BoxMessage           = FormatMessage("Box",              "Vector", "The box diagonal vector is extracted.");
        static readonly string NonPlanarShapeMessage= FormatMessage("Shape",            "Vector", "The shape is not planar enough for a meaningful normal direction.");
        static readonly string PlanarShapeMessage   = FormatMessage("Shape",            "Vector", "The Z-axis of the plane approximating the shape is used.");
        static readonly string PolysurfaceMessage   = FormatMessage("Brep",             "Vector", "Only single-face breps can be converted to vectors.");
        static readonly string MeshMessage          = FormatMessage("Mesh",             "Vector", "The average of all vertex normals is returned.");

        /// <summary>
        /// True gives (0,0,1) and false gives (0,0,0).
        /// </summary>
        public static Merit Convert(bool from, out Vector3d to, out string message)
        {
            to      = from ? Vector3d.ZAxis : Vector3d.Zero;
            message = BooleanMessage;
            return Merit.Strange;
        }

        public static Merit Convert(int from, out Vector3d to, out string message)
        {
            // Widening to double reuses the infinity and NaN checks and the Z-component mapping.
            return Convert((double)from, out to, out message);
        }

        public static Merit Convert(BigInteger from, out Vector3d to, out string message)
        {
            // A BigInteger too large for double casts to positive or negative infinity, so it ends
            // up as Zilch with the infinity warning.
            return Convert((double)from, out to, out message);
        }

        /// <summary>
        /// Non-finite input yields Vector3d.Unset and Zilch; a finite value v becomes (0,0,v), for
        /// example 3.5 gives (0,0,3.5).
        /// </summary>
        public static Merit Convert(double from, out Vector3d to, out string message)
        {
            if (double.IsInfinity(from))
            {
                to      = Vector3d.Unset;
                message = InfinityWarning();
                return Merit.Zilch;
            }

            if (double.IsNaN(from))
            {
                to      = Vector3d.Unset;
                message = NaNWarning();
                return Merit.Zilch;
            }

            message = DecimalMessage;
            to      = new Vector3d(0, 0, from);
            return Merit.Plausible;
        }

        /// <summary>
        /// Eto channels run from 0 to 1 and are stretched to -1..1 by c*2-1, so R=0.75 gives x=0.5
        /// and R=0 gives x=-1.
        /// </summary>
        public static Merit Convert(Color from, out Vector3d to, out string message)
        {
            message = ColourMessage;
            var x   = from.R * 2f - 1f;
            var y   = from.G * 2f - 1f;
            var z   = from.B * 2f - 1f;
            to      = new Vector3d(x, y, z);
            return Merit.Strange;
        }

        public static Merit Convert(Colour.Colour from, out Vector3d to, out string message)
        {
            // Goes through the Eto colour so both colour types share one mapping and message.
            return Convert(from.ToEto(), out to, out message);
        }

        /// <summary>
        /// Uses the interval length as a number: [2,7] has length 5 and gives (0,0,5).
        /// </summary>
        public static Merit Convert(Interval from, out Vector3d to, out string message)
        {
            // A Zilch from the double overload is passed on with its infinity or NaN warning left
            // in place; otherwise the message is replaced and the grade lowered to Strange.
            if (Convert(from.Length, out to, out message) == Merit.Zilch)
                return Merit.Zilch;

            message = IntervalMessage;
            return Merit.Strange;
        }

        /// <summary>
        /// Produces a unit vector in the XY plane measured from the X axis, so 90 degrees gives
        /// roughly (0,1,0).
        /// </summary>
        public static Merit Convert(Angle from, out Vector3d to, out string message)
        {
            var r = from.Radians;
            var x = Math.Cos(r);
            var y = Math.Sin(r);
            to      = new Vector3d(x, y, 0.0);
            message = AngleMessage;
            return Merit.Plausible;
        }

        /// <summary>
        /// 3+4i gives (3,4,0).
        /// </summary>
        public static Merit Convert(Complex from, out Vector3d to, out string message)
        {
            to      = new Vector3d(from.Real, from.Imaginary, 0.0);
            message = ComplexMessage;
            return Merit.Fair;
        }

        /// <summary>
        /// The text must parse as a point; the message stays null on both paths and a failed parse
        /// gives the zero vector with Zilch.
        /// </summary>
        public static Merit Convert(string from, out Vector3d to, out string message)
        {
            message = null;

            Point3d point;
            if (Point3d.TryParse(from, out point))
            {
                to = new Vector3d(point.X, point.Y, point.Z);
                return Merit.Fair;
            }

            to = Vector3d.Zero;
            return Merit.Zilch;
        }

        /// <summary>
        /// The only overload graded Direct: the components carry over unchanged with Z set to zero.
        /// </summary>
        public static Merit Convert(Vector2d from, out Vector3d to, out string message)
        {
            to      = new Vector3d(from.X, from.Y, 0.0);
            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(Point2d from, out Vector3d to, out string message)
        {
            // Lifted to a 3D point with Z=0 so it shares the point message and the Fair grade.
            return Convert(new Point3d(from.X, from.Y, 0.0), out to, out message);
        }

        public static Merit Convert(Point3d from, out Vector3d to, out string message)
        {
            to         = new Vector3d(from.X, from.Y, from.Z);
            message      = PointMessage;
            return Merit.Fair;
        }

        public static Merit Convert(Plane from, out Vector3d to, out string message)
        {
            to      = from.ZAxis;
            message = PlaneMessage;
            return Merit.Fair;
        }

        public static Merit Convert(Line from, out Vector3d to, out string message)
        {
            // Direction is the line's end point minus its start point.
            to      = from.Direction;
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Circle from, out Vector3d to, out string message)
        {
            // The result is the zero vector regardless of the circle, though the curve message is
            // still reported.
            to = Vector3d.Zero;
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Ellipse from, out Vector3d to, out string message)
        {
            // As with circles, the zero vector is returned with the curve message.
            to = Vector3d.Zero;
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Arc from, out Vector3d to, out string message)
        {
            // Chord vector of the arc; its length equals the chord, not the arc length.
            to      = from.EndPoint - from.StartPoint;
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Polyline from, out Vector3d to, out string message)
        {
            // Joins the first vertex to the last, ignoring all intermediate vertices.
            to      = from.Last - from[0];
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Rectangle3d from, out Vector3d to, out string message)
        {
            // The result is the zero vector, like the circle and ellipse overloads.
            to      = Vector3d.Zero;
            message = CurveMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Curve from, out Vector3d to, out string message)
        {
            // Unlike the specific curve types above, a general curve is graded Fair.
            to      = from.PointAtEnd - from.PointAtStart;
            message = CurveMessage;
            return Merit.Fair;
        }

        public static Merit Convert(Sphere from, out Vector3d to, out string message)
        {
            to      = from.EquatorialPlane.ZAxis;
            message = SphereMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Box from, out Vector3d to, out string message)
        {
            // Box parameters are normalised, so these are opposite corners and the result is the
            // diagonal in the box's own orientation.
            to      = from.PointAt(1, 1, 1) - from.PointAt(0, 0, 0);
            message = BoxMessage;
            return Merit.Strange;
        }

        public static Merit Convert(BoundingBox from, out Vector3d to, out string message)
        {
            // Diagonal runs from Min to Max, so the vector is always axis-aligned in world
            // coordinates.
            to = from.Diagonal;
            message = BoxMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Cone from, out Vector3d to, out string message)
        {
            to      = from.Axis;
            message = ConeMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Cylinder from, out Vector3d to, out string message)
        {
            to      = from.Axis;
            message = CylinderMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Torus from, out Vector3d to, out string message)
        {
            to      = from.Plane.ZAxis;
            message = TorusMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Surface from, out Vector3d to, out string message)
        {
            // The plane fit tolerance is half the bounding box diagonal: a diagonal of 10 allows
            // deviations up to 5 from the plane.
            var bb  = from.GetBoundingBox(false).Diagonal.Length;
            var tol = 0.5 * bb;

            // Surfaces that no plane fits within that tolerance give Unset and Zilch.
            if (!from.TryGetPlane(out var pl, tol))
            {
                to = Vector3d.Unset;
                message = NonPlanarShapeMessage;
                return Merit.Zilch;
            }

            to = pl.ZAxis;

            // Flip to match natural orientation, or as close as we can get
            var u = from.Domain(0).Mid;
            // The normal is sampled at the middle of both parameter domains.
            var v = from.Domain(1).Mid;
            var n = from.NormalAt(u, v);
            // IsParallelTo returns a negative value when the vectors point in opposite directions
            // within the given angle, so a plane normal more than 90 degrees off the surface
            // normal is reversed.
            if (n.IsParallelTo(to, Math.PI / 2) < 0)
                to.Reverse();

            message = PlanarShapeMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Brep from, out Vector3d to, out string message)
        {
            // Only the face's underlying surface is passed on, so trims do not affect the plane
            // fit or the orientation test.
            if (from.Faces.Count == 1)
                return Convert(from.Faces[0].UnderlyingSurface(), out to, out message);

            // Breps with zero faces or several faces both end up here.
            to      = Vector3d.Unset;
            message = PolysurfaceMessage;
            return Merit.Zilch;
        }

        public static Merit Convert(Mesh from, out Vector3d to, out string message)
        {
            // Missing normals are computed on the mesh passed in, so the caller's mesh gains a
            // normal list as a side effect.
            if (from.Normals.Count == 0)
                from.Normals.ComputeNormals();

            if (from.Normals.Count == 0)
            {
                to      = Vector3d.Unset;
                message = "Mesh has not normal vectors";
                return Merit.Zilch;
            }

            // Each normal is weighted by 1/count; normals (0,0,1) and (1,0,0) average to
            // (0.5,0,0.5), which is then unitized to about (0.707,0,0.707).
            var count = 1.0 / from.Normals.Count;
            to = Vector3d.Zero;
            for (var i = 0; i < from.Normals.Count; i++)
            {
                Vector3d normal = from.Normals[i];
                to += count * normal;
            }
            // Because of the unitize, only the average direction is kept, not its magnitude.
            to.Unitize();

            message = MeshMessage;
            return Merit.Strange;
        }
    }
}
