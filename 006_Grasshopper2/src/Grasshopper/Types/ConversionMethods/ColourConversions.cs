/*
 * Converts booleans, integers, numbers, angles, complex values, points, vectors, planes, text, Eto
 * colours and gradients into Colour instances, and colours or text into Gradient instances. Each
 * method fills its out target and message and returns a Merit that grades the mapping, for example
 * Direct for the Eto colour round trips and Weird for planes. Several overloads delegate: big
 * integers clamp into the int overload, 2D points and vectors are lifted to 3D with zero Z, and
 * planes reuse the vector mapping of their Z-axis. A failed text parse returns Merit.Zilch.
 */
using System;
using System.Linq;
using System.Numerics;

using Grasshopper.Types.Conversion;
using Grasshopper.Types.Generic;
using Grasshopper.Extensions;

using Rhino.Geometry;

using Grasshopper.Types.Numeric;
using Grasshopper.Types.Shapes;

using Eto.Drawing;
using Grasshopper.Types.Colour;

namespace Grasshopper.Types.ConversionMethods
{
    /// <summary>
    /// Contains a collection of built-in methods for converting various
    /// instances to colour and gradient instances.
    /// </summary>
    public class ColourConversions : ConversionRepository
    {
        /// <summary>
        /// Shared message strings are formatted once. The last one describes the reverse direction
        /// used by the GradientFromColour overloads.
        /// </summary>
        static readonly string BooleanMessage   = FormatMessage("Boolean", "Colour", "'False' values become black, 'true' values become white.");
        static readonly string IntegerMessage   = FormatMessage("Integer", "Colour", "Integer values are interpreted as ARGB compounds.");
        static readonly string DecimalMessage   = FormatMessage("Number", "Colour", "Numbers across the entire real line are mapped onto a black-white gradient.");
        static readonly string AngleMessage     = FormatMessage("Angle", "Colour", "Angles are mapped onto the hue channel of a colour.");
        static readonly string ComplexMessage   = FormatMessage("Complex", "Colour", "The complex argument is mapped onto the hue channel while the modulus is associated with the saturation.");
        static readonly string PointMessage     = FormatMessage("Point", "Colour", "(x,y,z) point coordinates are mapped onto the (r,g,b) channels.");
        static readonly string VectorMessage    = FormatMessage("Vector", "Colour", "(x,y,z) vector components are mapped onto the (r,g,b) channels.");
        static readonly string PlaneMessage     = FormatMessage("Plane", "Colour", "Plane Z-axis is used for a vector to colour conversion.");
        static readonly string GradientMessage  = FormatMessage("Gradient", "Colour", "The gradient average colour is extracted.");

        static readonly string ColourToGradientMessage = FormatMessage("Colour", "Gradient", "A solid gradient is constructed from the colour.");

        /// <summary>
        /// Convert bool to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(bool from, out Colour.Colour to, out string message)
        {
            // Eto colours are assigned straight to a Colour.Colour target, which relies on a
            // conversion from Eto.Drawing.Color that is available on that type.
            to = from ? Eto.Drawing.Colors.White : Eto.Drawing.Colors.Black;
            message = BooleanMessage;
            return Merit.Strange;
        }

        /// <summary>
        /// Convert int to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(int from, out Colour.Colour to, out string message)
        {
            message = IntegerMessage;
            // The whole int is read as one packed ARGB value, with no channel scaling.
            to = Eto.Drawing.Color.FromArgb(from);
            return Merit.Plausible;
        }

        /// <summary>
        /// Convert bignum to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(BigInteger from, out Colour.Colour to, out string message)
        {
            // Values outside the int range are clamped to int.MinValue or int.MaxValue before the
            // int overload reads them. For example, 2^40 gives the same colour as int.MaxValue,
            // and the bounds themselves also take these early returns.
            if (from <= int.MinValue) return Convert(int.MinValue, out to, out message);
            if (from >= int.MaxValue) return Convert(int.MaxValue, out to, out message);

            // Inside the range the explicit cast is exact, so the int overload sees the same
            // value.
            return Convert((int)from, out to, out message);
        }

        /// <summary>
        /// Convert double to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(double from, out Colour.Colour to, out string message)
        {
            // Non-finite inputs are handled first. NaN becomes red and the two infinities become
            // the ends of the black-white scale, so Logistic only ever sees finite values.
            if (double.IsNaN(from)) to = Eto.Drawing.Colors.Red;
            else if (double.IsNegativeInfinity(from)) to = Eto.Drawing.Colors.Black;
            else if (double.IsPositiveInfinity(from)) to = Eto.Drawing.Colors.White;
            else
            {
                // Logistic maps any finite number into the unit range and Clip keeps it there. The
                // same value fills all three channels, which gives a grey.
                from = Maths.Logistic(from).Clip(0, 1);
                to = new Color((float)from, (float)from, (float)from);
            }

            message = DecimalMessage;
            return Merit.Plausible;
        }

        /// <summary>
        /// Convert angle to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Angle from, out Colour.Colour to, out string message)
        {
            // map to the hue channel.
            double h = Maths.Wrap(from.Degrees, 0, 360);
            // The angle is wrapped into 0..360 degrees first, so -90 and 270 give the same hue.
            // The fixed 1 and 0.5 arguments hold the other two channels constant.
            Colour.ColourConversions.Hsp_Rgb((float)h, 1, 0.5f, out float r, out float g, out float b);

            to = new Color(r, g, b);
            message = AngleMessage;
            return Merit.Plausible;
        }

        /// <summary>
        /// Convert complex data to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Complex from, out Colour.Colour to, out string message)
        {
            // 0 to 1
            double s = 2 * Maths.Logistic(from.Magnitude) - 1;
            // Phase is in radians, so it is converted to degrees before wrapping. For example, -1
            // has phase pi, which becomes 180.
            double h = Maths.Wrap(from.Phase * 180 / Math.PI, 0, 360);
            // Unlike the Angle overload, the second channel varies with the modulus through s
            // instead of being fixed at 1.
            Colour.ColourConversions.Hsp_Rgb((float)h, (float)s, 0.5f, out float r, out float g, out float b);

            to = new Color(r, g, b);
            message = ComplexMessage;
            return Merit.Fair;
        }

        /// <summary>
        /// Convert colour to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Eto.Drawing.Color from, out Colour.Colour to, out string message)
        {
            // Both Eto overloads return Direct with no message, so Eto colours and Colour.Colour
            // values convert into each other without loss of grade.
            to = Colour.Colour.FromEto(from);
            message = null;
            return Merit.Direct;
        }

        /// <summary>
        /// Convert colour to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(Colour.Colour from, out Color to, out string message)
        {
            to = from.ToEto();
            message = null;
            return Merit.Direct;
        }

        /// <summary>
        /// Convert text to colour.
        /// </summary>
        /// <param name="from">Data to convert.</param>
        /// <param name="to">Conversion target.</param>
        /// <param name="message">Message to display.</param>
        public static Merit Convert(string from, out Colour.Colour to, out string message)
        {
            if (Colour.ColourConversions.TryParseColour(from, out var value))
            {
                // The parsed value is cast to Colour.Colour. A successful parse counts as Fair,
                // not Direct.
                to = (Colour.Colour)value;
                message = null;
                return Merit.Fair;
            }
            else
            {
                to = null;
                message = "Text does not describe a colour.";
                return Merit.Zilch;
            }
        }

        public static Merit Convert(Vector2d from, out Colour.Colour to, out string message)
        {
            return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
        }

        public static Merit Convert(Vector3d from, out Colour.Colour to, out string message)
        {
            // Each component is mapped linearly, so -1 goes to 0, 0 to 0.5 and 1 to 1. For (1, 0,
            // -1) the colour is (1, 0.5, 0).
            double r = 0.5 * from.X + 0.5;
            double g = 0.5 * from.Y + 0.5;
            double b = 0.5 * from.Z + 0.5;

            to = new Color((float)r, (float)g, (float)b);
            message = VectorMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Point2d from, out Colour.Colour to, out string message)
        {
            return Convert(new Point3d(from.X, from.Y, 0), out to, out message);
        }

        public static Merit Convert(Point3d from, out Colour.Colour to, out string message)
        {
            // Points use the same linear mapping as vectors, so the origin becomes mid grey (0.5,
            // 0.5, 0.5).
            double r = 0.5 * from.X + 0.5;
            double g = 0.5 * from.Y + 0.5;
            double b = 0.5 * from.Z + 0.5;

            to = new Color((float)r, (float)g, (float)b);
            message = PointMessage;
            return Merit.Strange;
        }

        public static Merit Convert(Plane from, out Colour.Colour to, out string message)
        {
            // The vector overload's colour is kept, but its message is discarded and replaced by
            // PlaneMessage.
            Convert(from.ZAxis, out to, out string _);
            message = PlaneMessage;
            return Merit.Weird;
        }

        public static Merit Convert(Gradient from, out Colour.Colour to, out string message)
        {
            float r = 0, g = 0, b = 0;
            var domain = from.Domain;
            // 512 parameters are sampled across the gradient domain. 0.001953125 equals 1/512, so
            // each running sum ends as the mean channel value.
            foreach (var value in domain.Item1.ArrayTo(domain.Item2, 512))
            {
                var c = from.ColourAt(value);
                r += 0.001953125f * c.R;
                g += 0.001953125f * c.G;
                b += 0.001953125f * c.B;
            }

            // Each averaged channel is clipped to the 0 to 1 range before the colour is built.
            to = new Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
            message = GradientMessage;
            return Merit.Plausible;
        }

        public static Merit GradientFromColour(Color from, out Gradient to, out string message)
        {
            // Both GradientFromColour overloads build a single-colour gradient through
            // FromSolidColour and grade it Fair.
            to = Gradient.FromSolidColour(from);
            message = ColourToGradientMessage;
            return Merit.Fair;
        }

        public static Merit GradientFromColour(Colour.Colour from, out Gradient to, out string message)
        {
            to = Gradient.FromSolidColour(from);
            message = ColourToGradientMessage;
            return Merit.Fair;
        }

        public static Merit GradientFromText(string from, out Gradient gradient, out string message)
        {
            // TryParse fills the gradient out argument directly, so on failure it keeps whatever
            // TryParse left in it.
            if (Gradient.TryParse(from, out gradient))
            {
                message = null;
                return Merit.Fair;
            }

            message = "Text does not descibe a valid gradient.";
            return Merit.Zilch;
        }
    }
}
