/*
 * Converts booleans, integers, big integers, doubles, intervals, angles, colours, vectors and
 * points into a System.Numerics.Complex value, and returns a Merit grade with an optional
 * explanatory message. The three colour overloads feed into each other: System.Drawing colours go
 * to Eto, and Eto colours go to the Colour type, so one HSP mapping serves all of them. The 2D
 * vector and point overloads add a zero Z and call the matching 3D overload. The only shared state
 * is the read-only message strings.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Numeric;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Numerics;

namespace Grasshopper.Types.ConversionMethods
{
    public class ComplexConversions : ConversionRepository
    {
        /// <summary>
        /// These strings are built once, when the type is first initialised, and every call that
        /// reports them reuses them.
        /// </summary>
        private static readonly string BooleanMessage = FormatMessage("Boolean", "Number", "'False' values become zero, 'true' values become one.");
        private static readonly string AngleMessage = FormatMessage("Angle", "Number", "The number is taken to be the angle value in the angle unit system.");
        private static readonly string ColourMessage = FormatMessage("Colour", "Number", "The colour luminance and hue are mapped onto the complex plane.");
        private static readonly string IntervalMessage = FormatMessage("Interval", "Number", "The number is taken to be the interval signed length.");
        private static readonly string VectorMessage = FormatMessage("Vector", "Number", "The number is taken to be the vector length.");
        private static readonly string PointMessage = FormatMessage("Point", "Number", "The number is taken to be the distance from the point to the origin.");
        /// <summary>
        /// Unlike the other messages, this is a plain string and does not go through FormatMessage;
        /// only the BigInteger overload uses it.
        /// </summary>
        private static readonly string TooBigMessage = "Number is too big for a 64-bit floating point value.";

        public static Merit Convert(bool from, out Complex to, out string? message)
        {
            // The implicit int-to-Complex conversion gives 1+0i for true and 0+0i for false.
            to = from ? 1 : 0;
            message = BooleanMessage;

            return Merit.Fair;
        }

        public static Merit Convert(int from, out Complex to, out string? message)
        {
            // Every int fits exactly in a double, so the real part is exact, the imaginary part is
            // zero and no message is needed.
            to = from;
            message = null;

            return Merit.Direct;
        }

        public static Merit Convert(BigInteger from, out Complex to, out string? message)
        {
            // The explicit cast rounds to the nearest double, and a magnitude beyond double range
            // becomes an infinity. For example, 10^400 gives +∞ and −10^400 gives −∞, and
            // IsInfinity catches both.
            double y = (double)from;

            // The out value is set before the check, so on overflow the caller still receives an
            // infinite real part along with Zilch.
            to = new Complex(y, 0);
            if (double.IsInfinity(y))
            {
                message = TooBigMessage;
                return Merit.Zilch;
            }

            message = null;
            return Merit.Direct;
        }

        public static Merit Convert(double from, out Complex to, out string? message)
        {
            message = null;

            // NaN and infinities pass through unchanged; this overload does not filter them.
            to = from;
            return Merit.Direct;
        }

        public static Merit Convert(Interval from, out Complex to, out string? message)
        {
            // Length is end minus start, so a reversed interval gives a negative real number: [5,
            // 2] becomes −3+0i.
            to = from.Length;
            message = IntervalMessage;

            return Merit.Fair;
        }

        public static Merit Convert(Angle from, out Complex to, out string? message)
        {
            // The magnitude is fixed at 1 and only the angle sets the phase. For example, π/2
            // radians gives approximately 0+1i.
            to = Complex.FromPolarCoordinates(1, from.Radians);
            message = AngleMessage;

            return Merit.Fair;
        }

        public static Merit Convert(System.Drawing.Color from, out Complex to, out string? message)
        {
            return Convert(from.ToEto(), out to, out message);
        }

        public static Merit Convert(global::Eto.Drawing.Color from, out Complex to, out string? message)
        {
            return Convert(Types.Colour.Colour.FromEto(from), out to, out message);
        }

        public static Merit Convert(Types.Colour.Colour from, out Complex to, out string? message)
        {
            // The colour is converted to HSP space. Channel 2 becomes the magnitude, and channel 0
            // is scaled by π/180 as degrees to give the phase. For example, channel 0 = 180 and
            // channel 2 = 0.5 give 0.5·e^{iπ} = −0.5+0i.
            from = from.WithSpace(Space.Hsp);
            to = Complex.FromPolarCoordinates(from[2], Math.PI / 180 * from[0]);
            message = ColourMessage;

            return Merit.Weird;
        }

        public static Merit Convert(Vector2d from, out Complex to, out string? message)
        {
            return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
        }

        public static Merit Convert(Vector3d from, out Complex to, out string? message)
        {
            // X becomes the real part and Y the imaginary part; Z is dropped. For example, (3, 4,
            // 7) becomes 3+4i.
            to = new Complex(from.X, from.Y);
            message = VectorMessage;

            return Merit.Plausible;
        }

        public static Merit Convert(Point2d from, out Complex to, out string? message)
        {
            return Convert(new Point3d(from.X, from.Y, 0), out to, out message);
        }

        public static Merit Convert(Point3d from, out Complex to, out string? message)
        {
            // Points use the same mapping as vectors: (3, 4, 7) becomes 3+4i, and Z is ignored.
            to = new Complex(from.X, from.Y);
            message = PointMessage;

            return Merit.Plausible;
        }
    }
}
