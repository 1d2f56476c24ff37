/*
 * Maps text, numbers, colours, vectors, points, curves and solid shapes to a single boolean. For
 * numeric-like inputs the result answers "is this nonzero?", using ZeroTolerance. For curves it
 * answers "is this closed?", and for shapes "is this solid?". Each overload returns a Merit
 * describing how natural the mapping is, plus an explanatory message. The messages are built once
 * as static fields, and number-based ones have ToleranceAmbiguity appended. Several overloads
 * convert their input into another supported type and call back into this class, so the merit and
 * message come from that target overload.
 */
using System;
using System.Numerics;
using System.Drawing;
using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Culture;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
    public class BooleanConversions : ConversionRepository
    {
        /// <summary>
        /// All these message strings are created when the type initialises and shared across calls.
        /// The ones that depend on ZeroTolerance also carry the ToleranceAmbiguity text, so users
        /// are told that values close to zero may go either way.
        /// </summary>
        private static readonly string IntegerMessage = FormatMessage("Integer", "Boolean", "All integers except for zero become 'true'.");

        private static readonly string DecimalMessage = FormatMessage("Number", "Boolean", "All numbers except those near zero become 'true'. " + ToleranceAmbiguity());

        private static readonly string ComplexMessage = FormatMessage("Complex", "Boolean", "All complex numbers not near the origin become 'true'. " + ToleranceAmbiguity());

        private static readonly string ColourMessage = FormatMessage("Colour", "Boolean", "All colours except for black become 'true'.");

        private static readonly string CurveMessage = FormatMessage("Curve", "Boolean", "Closed curves become 'true', open curves become 'false'.");

        private static readonly string ShapeMessage = FormatMessage("Shape", "Boolean", "Solid shapes become 'true', open shapes become 'false'.");

        private static readonly string RangeMessage = FormatMessage("Interval", "Boolean", "All intervals except for near empty ones become 'true'. " + ToleranceAmbiguity());

        private static readonly string VectorMessage = FormatMessage("Vector", "Boolean", "All vectors except those with near zero length become 'true'. " + ToleranceAmbiguity());

        private static readonly string PointMessage = FormatMessage("Point", "Boolean", "All points except those near the origin become 'true'. " + ToleranceAmbiguity());

        public static Merit Convert(string from, out bool to, out string message)
        {
            // Matching uses the lower-cased invariant form, so "YES", "Yes" and "yes" are all
            // recognised. Surrounding spaces are not trimmed, so " yes" falls through to the
            // default branch.
            switch (from.ToLowerInvariant())
            {
                case "false":
                case "no":
                case "nope":
                case "0":
                case "f":
                case "n":
                    to = false;
                    message = null;
                    return Merit.Fair;

                case "true":
                case "yes":
                case "yup":
                case "1":
                case "t":
                case "y":
                    to = true;
                    message = null;
                    return Merit.Fair;

                // Any text outside both word lists becomes false. Unlike the recognised cases,
                // this returns a message explaining the fallback and a Merit.Strange rating.
                default:
                    to = false;
                    message = "Unrecognised text always converts to 'false'.";
                    return Merit.Strange;
            }
        }

        public static Merit Convert(int from, out bool to, out string message)
        {
            message = IntegerMessage;
            // Only an exact zero gives false; both -1 and 5 give true.
            to = from != 0;
            return Merit.Fair;
        }

        public static Merit Convert(BigInteger from, out bool to, out string message)
        {
            message = IntegerMessage;
            to = !from.IsZero;
            return Merit.Fair;
        }

        public static Merit Convert(double from, out bool to, out string message)
        {
            message = DecimalMessage;
            // Values whose absolute size is at or below ZeroTolerance give false, whether they are
            // positive or negative. NaN also gives false, because any comparison with NaN is
            // false.
            to = Math.Abs(from) > ZeroTolerance;
            return Merit.Plausible;
        }

        public static Merit Convert(Angle from, out bool to, out string message)
        {
            message = DecimalMessage;
            // Angles reuse the number message and are tested in radians. An angle within
            // ZeroTolerance radians of zero is false, even when it is written in degrees.
            to = Math.Abs(from.Radians) > ZeroTolerance;
            return Merit.Plausible;
        }

        public static Merit Convert(System.Drawing.Color from, out bool to, out string message)
        {
            // The colour is converted to an Eto colour so that a single overload holds the black
            // test, and its merit and message are used unchanged.
            return BooleanConversions.Convert(from.ToEto(), out to, out message);
        }

        public static Merit Convert(Eto.Drawing.Color from, out bool to, out string message)
        {
            message = ColourMessage;
            // Only the red, green and blue bytes are checked, and alpha is ignored. A fully
            // transparent black is false, while a fully transparent white is true.
            to = from.Rb != 0 || from.Gb != 0 || from.Bb != 0;
            return Merit.Weird;
        }

        public static Merit Convert(Colour.Colour from, out bool to, out string message)
        {
            return BooleanConversions.Convert(from.ToEto(), out to, out message);
        }

        public static Merit Convert(Complex from, out bool to, out string message)
        {
            message = ComplexMessage;
            // The result is true when the distance from the origin in the complex plane is greater
            // than ZeroTolerance. For example, 0+0i is false and 0+1i is true.
            to = Math.Abs(from.Magnitude) > ZeroTolerance;
            return Merit.Strange;
        }

        public static Merit Convert(Interval from, out bool to, out string message)
        {
            message = RangeMessage;
            // Abs is used because an interval running downwards has a negative Length. For
            // example, [5, 2] has a Length of -3, which still gives true.
            to = Math.Abs(from.Length) > ZeroTolerance;
            return Merit.Strange;
        }

        public static Merit Convert(Vector2d from, out bool to, out string message)
        {
            // The 2D vector is lifted to 3D with Z = 0 so it shares the length test, message and
            // merit of the Vector3d overload.
            return BooleanConversions.Convert(new Vector3d(from.X, from.Y, 0.0), out to, out message);
        }

        public static Merit Convert(Vector3d from, out bool to, out string message)
        {
            message = VectorMessage;
            // Length is never negative, so no Abs is needed. A vector whose length is at or below
            // ZeroTolerance is false.
            to = from.Length > ZeroTolerance;
            return Merit.Strange;
        }

        public static Merit Convert(Point2d from, out bool to, out string message)
        {
            // The 2D point is lifted to 3D with Z = 0 and handled by the Point3d overload, which
            // measures its distance from the origin.
            return BooleanConversions.Convert(new Point3d(from.X, from.Y, 0.0), out to, out message);
        }

        public static Merit Convert(Point3d from, out bool to, out string message)
        {
            message = PointMessage;
            to = from.DistanceTo(Point3d.Origin) > ZeroTolerance;
            return Merit.Weird;
        }

        public static Merit Convert(Line from, out bool to, out string message)
        {
            message = CurveMessage;
            // A line is open by nature, so the result is always false, whatever its length or
            // position.
            to = false;
            return Merit.Weird;
        }

        public static Merit Convert(Circle from, out bool to, out string message)
        {
            message = CurveMessage;
            // Circles, ellipses, triangles and rectangles are closed by definition, so these
            // overloads return true without looking at size or validity.
            to = true;
            return Merit.Weird;
        }


        public static Merit Convert(Ellipse from, out bool to, out string message)
        {
            message = CurveMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Arc from, out bool to, out string message)
        {
            message = CurveMessage;
            // An arc counts as closed only when IsCircle reports that it sweeps a full circle. A
            // partial arc is false.
            to = from.IsCircle;
            return Merit.Weird;
        }

        public static Merit Convert(Polyline from, out bool to, out string message)
        {
            message = CurveMessage;
            // Closedness is read from the polyline itself, so an open chain of points is false
            // even when its ends are close together.
            to = from.IsClosed;
            return Merit.Weird;
        }

        public static Merit Convert(Triangle from, out bool to, out string message)
        {
            message = CurveMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Rectangle3d from, out bool to, out string message)
        {
            message = CurveMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Curve from, out bool to, out string message)
        {
            message = CurveMessage;
            to = from.IsClosed;
            return Merit.Weird;
        }

        public static Merit Convert(Sphere from, out bool to, out string message)
        {
            message = ShapeMessage;
            // Spheres, boxes, bounding boxes, cones, cylinders and tori are all treated as solid
            // and return true. The shape itself is not inspected, so validity or size does not
            // affect the result.
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Box from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(BoundingBox from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Cone from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Cylinder from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Torus from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = true;
            return Merit.Weird;
        }

        public static Merit Convert(Tube from, out bool to, out string message)
        {
            message = ShapeMessage;
            // A tube is the one primitive shape whose answer depends on its data: it is true
            // unless its IsShell property is set.
            to = !from.IsShell;
            return Merit.Weird;
        }

        public static Merit Convert(Surface from, out bool to, out string message)
        {
            message = ShapeMessage;
            // For surfaces and breps the answer comes from IsSolid, so an open surface or an open
            // polysurface is false.
            to = from.IsSolid;
            return Merit.Weird;
        }

        public static Merit Convert(Brep from, out bool to, out string message)
        {
            message = ShapeMessage;
            to = from.IsSolid;
            return Merit.Weird;
        }

        public static Merit Convert(Mesh from, out bool to, out string message)
        {
            message = ShapeMessage;
            // A mesh uses IsClosed, which tests for a watertight mesh rather than IsSolid, and
            // returns the same Merit.Weird rating as the other shapes.
            to = from.IsClosed;
            return Merit.Weird;
        }
    }
}
