/*
 * Converts booleans, integers, big integers, doubles, points and strings into a CurveLocus, and
 * converts one Point3d overload into a SurfaceLocus. Each conversion returns a Merit grade and a
 * message. Int and BigInteger inputs are widened to double and finish in the double overload,
 * which checks for NaN and infinity. Point2d goes through To3d to the Point3d overload. Strings
 * are not parsed.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Rhino.Geometry;
using System.Numerics;

namespace Grasshopper.Types.ConversionMethods
{
    public class CurveLocusConversions : ConversionRepository
    {
        private static readonly string BooleanMessage = FormatMessage("Boolean", "Locus", "'False' becomes the curve start locus, 'true' becomes the end locus.");
        private static readonly string NumberMessage = FormatMessage("Number", "Locus", "The number is interpreted as the curve parameter.");
        private static readonly string PointMessage = FormatMessage("Point", "Locus", "The point is interpreted as an approximation of the curve shape.");

        public static Merit Convert(bool from, out CurveLocus to, out string? message)
        {
            if (from)
            {
                // A ratio of 1 selects the curve end and a ratio of 0 selects the start, as the
                // Boolean message states.
                to = CurveLocus.FromRatio(1);
            }
            else
            {
                to = CurveLocus.FromRatio(0);
            }

            message = BooleanMessage;

            return Merit.Plausible;
        }

        public static Merit Convert(int from, out CurveLocus to, out string? message)
        {
            // Every int converts exactly to double, so it follows the same path as a number.
            return Convert((double)from, out to, out message);
        }

        public static Merit Convert(BigInteger from, out CurveLocus to, out string? message)
        {
            double y = (double)from;

            // A value too large for double returns Zilch with a default locus before the double
            // overload is reached.
            if (double.IsInfinity(y))
            {
                message = InfinityWarning();
                to = default;
                return Merit.Zilch;
            }

            return Convert(y, out to, out message);
        }

        public static Merit Convert(double from, out CurveLocus to, out string? message)
        {
            // Besides NaN, two exact literal values are also treated as NaN, and all three give a
            // NaN parameter with Zilch.
            if (double.IsNaN(from) || from.Equals(-1.23432101234321e+308) || from.Equals(-1.2343210235867887e+38))
            {
                to = CurveLocus.FromParameter(double.NaN);
                message = NaNWarning();
                return Merit.Zilch;
            }
            if (double.IsInfinity(from))
            {
                // Both +∞ and −∞ give a locus at positive infinity, so the sign is lost.
                to = CurveLocus.FromParameter(double.PositiveInfinity);
                message = InfinityWarning();
                return Merit.Zilch;
            }

            // Any finite value, including a negative one, becomes a parameter; nothing here checks
            // it against a curve domain.
            to = CurveLocus.FromParameter(from);
            message = NumberMessage;
            return Merit.Fair;
        }

        public static Merit Convert(Point2d from, out CurveLocus to, out string? message)
        {
            return Convert(from.To3d(), out to, out message);
        }

        public static Merit Convert(Point3d from, out CurveLocus to, out string? message)
        {
            to = CurveLocus.FromPoint(from);
            message = PointMessage;

            return Merit.Fair;
        }

        public static Merit Convert(Point3d from, out SurfaceLocus to, out string? message)
        {
            // This overload produces a SurfaceLocus, and its message is a plain literal rather
            // than the output of FormatMessage.
            to = SurfaceLocus.FromPoint(from, -1);
            message = "The point will be used for closest-point searches.";

            return Merit.Fair;
        }

        public static Merit Convert(string from, out CurveLocus to, out string? message)
        {
            // Text is never parsed: every string gives a default locus, no message and Zilch.
            to = default;
            message = null;
            return Merit.Zilch;
        }
    }
}
