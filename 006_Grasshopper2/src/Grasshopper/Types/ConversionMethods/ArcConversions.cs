/*
 * Converts circles, complex numbers, angles and many other geometry and number types into Rhino
 * Arc values. Most overloads hand their input to the matching CircleConversions.Convert overload,
 * then wrap the resulting circle as a full-turn arc. They pass that call's merit and message
 * through unchanged. Circle, complex and angle inputs build the arc directly and use messages
 * prepared once on this class. Curve inputs first try to read a real arc from the curve, and only
 * fall back to the circle route when that fails.
 */
using System;
using System.Numerics;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Culture;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
    public class ArcConversions : ConversionRepository
    {
        /// <summary>
        /// Builds an arc on the circle's own plane and radius, with a sweep of 2π radians, so it
        /// traces the whole circle. Each overload that goes through CircleConversions calls this as
        /// its final step, so the arc always starts where that circle's parameterisation starts.
        /// </summary>
        static private Arc ToArc(Circle c) => new Arc(c, 2.0 * Math.PI);

        /// <summary>
        /// These strings are formatted once when the type is first used and then shared by every
        /// call. The delegating overloads don't use them and return the message produced by
        /// CircleConversions instead.
        /// </summary>
        static private readonly string CircleMessage = FormatMessage("Circle", "Arc", "The circle is converted into an identical arc.");
        static private readonly string ComplexMessage = FormatMessage("Complex", "Arc", "The complex magnitude and phase are converted into arc radius and sweep angle.");
        static private readonly string AngleMessage = FormatMessage("Angle", "Arc", "A unit arc with the specified sweep angle is constructed.");

        public static Merit Convert(Circle from, out Arc to, out string message)
        {
            to = ToArc(from);
            message = CircleMessage;
            return Merit.Direct;
        }

        public static Merit Convert(Complex from, out Arc to, out string message)
        {
            // The arc is centred at the world origin on the XY plane, with the magnitude as radius
            // and the phase as sweep angle in radians. For example, 1+1i gives a radius of about
            // 1.414 and a sweep of π/4. Complex.Phase lies between -π and π, so a sweep made this
            // way never exceeds half a turn either way.
            to = new Arc(Plane.WorldXY, from.Magnitude, from.Phase);
            message = ComplexMessage;
            return Merit.Weird;
        }

        public static Merit Convert(double from, out Arc to, out string message)
        {
            Circle circle;
            // The circle overload decides both the merit and the message, and this method returns
            // them as they are. Changing how a double becomes a circle therefore changes the arc
            // result as well.
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(int from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Point3d from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Plane from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Vector3d from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Angle from, out Arc to, out string message)
        {
            // The arc always has radius 1 on the world XY plane. The angle's radians pass through
            // Clip with bounds -2π and 2π before becoming the sweep, so an input of 3π is meant to
            // give a full unit circle rather than a sweep of more than one turn.
            to = new Arc(Plane.WorldXY, 1.0, from.Radians.Clip(-2.0 * Math.PI, 2.0 * Math.PI));
            message = AngleMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Triangle from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Rectangle3d from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Polyline from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Ellipse from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Curve from, out Arc to, out string message)
        {
            Arc arc;
            // TryGetArc is checked first so that a curve that already is an arc keeps its own
            // plane, radius and partial sweep. In that case the message is null, because nothing
            // about the arc was approximated.
            if (from.TryGetArc(out arc))
            {
                to = arc;
                message = null;
                return Merit.Direct;
            }

            // When the curve is not an arc, the circle route decides the result. Its circle is
            // then widened into a full-turn arc, so any partial sweep of the original curve is not
            // kept.
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Sphere from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Cylinder from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Cone from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Tube from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Torus from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        public static Merit Convert(Box from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }

        /// <summary>
        /// The bounding box goes through the same circle-then-arc route as the other solids. The
        /// merit and message therefore depend entirely on how CircleConversions treats a
        /// BoundingBox.
        /// </summary>
        public static Merit Convert(BoundingBox from, out Arc to, out string message)
        {
            Circle circle;
            Merit merit = CircleConversions.Convert(from, out circle, out message);
            to = ToArc(circle);
            return merit;
        }
    }
}
