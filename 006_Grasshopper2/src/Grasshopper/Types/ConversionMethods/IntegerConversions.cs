using System;
using System.Drawing;
using System.Numerics;
using Eto.Drawing;

using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Linguistic;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Scaling;

using Rhino.Geometry;

using Color = System.Drawing.Color;

namespace Grasshopper.Types.ConversionMethods
{
  /// <summary>
  /// Each Convert overload reports a Merit grading how reasonable the conversion is; Zilch means
  /// failure and leaves 'to' at its default or unset value.
  /// </summary>
  public class IntegerConversions : ConversionRepository
  {
    private static readonly string BooleanMessage = FormatMessage(nameof(Boolean), "Integer", "'False' values become zero, 'true' values become one.");
    private static readonly string DecimalMessage = FormatMessage("Number", "Integer", "The integer is taken to be the rounded number.");
    private static readonly string AngleMessage = FormatMessage("Angle", "Integer", "The integer is taken to represent the degrees of an angle.");
    private static readonly string ComplexMessage = FormatMessage("Complex", "Integer", "The integer is taken to be the rounded complex real component.");
    private static readonly string ColourMessage = FormatMessage("Colour", "Integer", "The integer is taken to be the colour ARGB byte-value compound.");
    private static readonly string CurveMessage = FormatMessage("Curve", "Integer", "The integer is taken to be the rounded curve length.");
    private static readonly string ShapeMessage = FormatMessage("Shape", "Integer", "The integer is taken to be the rounded shape area.");
    private static readonly string IntervalMessage = FormatMessage("Interval", "Integer", "The integer is taken to be the signed and rounded interval length.");
    private static readonly string PathMessage = FormatMessage(nameof(Path), "Integer", "The integer is taken to be the path count.");
    private static readonly string VectorMessage = FormatMessage("Vector", "Integer", "The integer is taken to be the rounded vector length.");
    private static readonly string PointMessage = FormatMessage("Point", "Integer", "The integer is taken to be the rounded distance from the point to the origin.");
    private static readonly string PlaneMessage = FormatMessage(nameof(Plane), "Integer", "The integer is taken to be the rounded distance from the plane-origin to the world origin.");


    /// <summary>
    /// Shared by every overload that goes through the double or BigInteger conversion, so geometric
    /// sizes above the 32-bit range fail with this text.
    /// </summary>
    private static readonly string TooBigMessage = "Number is too big for a 32-bit integer.";

    #region Booleans

    /// <summary>
    ///   Converts a Boolean to its closest Integer value. True becomes one and
    ///   false becomes zero.
    /// </summary>
    /// <param name="from">Boolean value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(bool from, out int to, out string message)
    {
      to = from ? 1 : 0;
      message = BooleanMessage;
      return Merit.Fair;
    }

    #endregion

    #region Integers

    /// <summary>
    ///   Converts a Big-Integer to its closest equivalent 32-bit Integer value.
    ///   Elements out of the target range will yield errors.
    /// </summary>
    /// <param name="from">Integer value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(BigInteger from, out int to, out string message)
    {
      // Range check before the cast, because an explicit BigInteger to int cast throws
      // OverflowException when the value is out of range.
      if (from > int.MaxValue || from < int.MinValue)
      {
        to = default;
        message = TooBigMessage;
        return Merit.Zilch;
      }

      to = (int) from;
      // An exact conversion carries no message, so callers must handle a null message on Direct.
      message = default;
      return Merit.Direct;
    }

    #endregion

    #region Colours

    /// <summary>
    ///   Colours can be converted to Integers by use of the built-in
    ///   ARGB byte ordering.
    /// </summary>
    /// <param name="from">Colour value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Color from, out int to, out string message)
    {
      // Goes through the Eto colour so both colour types give the same ARGB integer and the same
      // Merit.
      return Convert(from.ToEto(), out to, out message);
    }

    /// <summary>
    ///   Colours can be converted to Integers by use of the built-in
    ///   ARGB byte ordering.
    /// </summary>
    /// <param name="from">Colour value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Eto.Drawing.Color from, out int to, out string message)
    {
      message = ColourMessage;
      // Alpha takes the top byte, so opaque colours come out negative; opaque white gives -1.
      to = from.ToArgb();
      return Merit.Weird;
    }

    #endregion

    #region Intervals

    /// <summary>
    ///   Integer types can be converted to Intervals by taking the signed
    ///   Interval length and rounding it.
    /// </summary>
    /// <param name="from">Interval value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Interval from, out int to, out string message)
    {
      // Only a Zilch result from the double conversion is passed on; in every other case the
      // rounding result is kept and the message is replaced. Length is signed, so [5, 2] gives -3.
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = IntervalMessage;
      return Merit.Fair;
    }
    #endregion

    #region Angles & units

    /// <summary>
    ///   Converts an Angle amount to its closest Integer value.
    /// </summary>
    /// <param name="from">Angle value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Angle from, out int to, out string message)
    {
      // The cast is unchecked and follows no range test, so degree values beyond the int range do
      // not fail here. Math.Round uses banker's rounding, so 2.5 gives 2.
      to = (int) Math.Round(from.Degrees);
      message = AngleMessage;
      return Merit.Fair;
    }

    #endregion

    #region Decimals

    /// <summary>
    ///   Converts a Decimal (Double-precision floating point) to its rounded
    ///   integer value.
    /// </summary>
    /// <param name="from">Decimal value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(double from, out int to, out string message)
    {
      // NaN and values that round outside the int range are rejected before System.Convert.ToInt32,
      // which would throw OverflowException on them.
      if (double.IsNaN(from) || Math.Round(from) > int.MaxValue || Math.Round(from) < int.MinValue)
      {
        to = default;
        message = TooBigMessage;
        return Merit.Zilch;
      }

      message = DecimalMessage;
      // ToInt32 rounds half to even: 2.5 gives 2 and 3.5 gives 4. Values such as 2147483647.6 round
      // above int.MaxValue and fail the range test.
      to = System.Convert.ToInt32(from);
      return Merit.Plausible;
    }
    #endregion

    #region Complex

    /// <summary>
    ///   Complex types can be converted to Integers by dropping the imaginary
    ///   symbol and rounding the Real component.
    /// </summary>
    /// <param name="from">Complex value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Complex from, out int to, out string message)
    {
      // The imaginary part is dropped before rounding, so 3.6 + 9i gives 4.
      if (Convert(from.Real, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ComplexMessage;
      return Merit.Plausible;
    }
    #endregion

    #region Paths

    /// <summary>
    ///   Converts a Path to its count value.
    /// </summary>
    /// <param name="from">Path value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(Path from, out int to, out string message)
    {
      message = PathMessage;
      to = from.Length;
      return Merit.Plausible;
    }

    #endregion

    #region Strings

    /// <summary>
    ///   Converts a text string to its most likely integer equivalent.
    /// </summary>
    /// <param name="from">Text string to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(string from, out int to, out string message)
    {
      if (Maths.Parse(from, out to))
      {
        message = default;
        return Merit.Direct;
      }

      // Text that is not a plain integer is treated as an expression; when TryCreate yields
      // nothing, the loop is skipped and its message comes back with Zilch.
      var expression = Grasshopper.Expressions.Expression.TryCreate(from, out message);

      // An expression that evaluates to text is parsed again as a new expression, which allows
      // nested expressions to unfold.
      while (expression != default)
      {
        var result = expression.Evaluate();
        if (result == default)
        {
          message = "Expression does not yield any value.";
          return Merit.Zilch;
        }

        if (result is int i)
        {
          to = i;
          return Merit.Fair;
        }

        // Results that are neither int nor string are handed to the general conversion server,
        // which picks the matching overload.
        if (!(result is string s))
          return ConversionServer.Convert<int>(result, out to, out message);

        // When an expression evaluates to its own text, the loop stops here instead of running
        // forever. A longer cycle, such as A evaluating to B and B to A, is not caught.
        if (string.Equals(from, s))
        {
          message = "Expression describes itself.";
          return Merit.Zilch;
        }

        from = s;
        expression = Grasshopper.Expressions.Expression.TryCreate(from, out message);
      }

      return Merit.Zilch;
    }

    #endregion

    #region Vectors

    /// <summary>
    ///   Converts a 2-dimensional Vector to an integer by ignoring the Z-cmponent
    ///   and taking the rounded vector Length.
    /// </summary>
    public static Merit Convert(Vector2d from, out int to, out string message)
    {
      // Adding a zero Z keeps the length equal to the 2D length; (3, 4) gives 5.
      return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
    }

    /// <summary>
    ///   Converts a Vector to an integer by taking its rounded Length.
    /// </summary>
    public static Merit Convert(Vector3d from, out int to, out string message)
    {
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = VectorMessage;
      return Merit.Strange;
    }

    #endregion

    #region Points

    /// <summary>
    ///   Converts a 2-dimensional Point to an integer by ignoring the Z-cmponent
    ///   and taking the rounded distance from the Point to the origin.
    /// </summary>
    public static Merit Convert(Point2d from, out int to, out string message)
    {
      return Convert(new Point3d(from.X, from.Y, 0), out to, out message);
    }
    /// <summary>
    ///   Converts a Point to an integer by taking its rounded distance to the
    ///   3-dimensional Origin.
    /// </summary>
    public static Merit Convert(Point3d from, out int to, out string message)
    {
      // DistanceTo is never negative, so points always give zero or a positive integer.
      if (Convert(from.DistanceTo(Point3d.Origin), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = PointMessage;
      return Merit.Weird;
    }

    #endregion

    #region Planes

    /// <summary>
    ///   Converts a Plane to an integer by taking its rounded distance to the
    ///   3-dimensional Origin.
    /// </summary>
    public static Merit Convert(Plane from, out int to, out string message)
    {
      // Plane.DistanceTo gives the signed distance from the origin to the plane surface, which can
      // differ from the plane-origin distance described in PlaneMessage.
      if (Convert(from.DistanceTo(Point3d.Origin), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = PlaneMessage;
      return Merit.Strange;
    }

    #endregion

    #region Curves

    /// <summary>
    ///   Converts a Line to an integer by taking its rounded Length.
    /// </summary>
    public static Merit Convert(Line from, out int to, out string message)
    {
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a  Circle to an integer by taking its rounded Circumference.
    /// </summary>
    public static Merit Convert(Circle from, out int to, out string message)
    {
      if (Convert(from.Circumference, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts an Ellipse to an integer by taking its rounded Perimeter.
    /// </summary>
    public static Merit Convert(Ellipse from, out int to, out string message)
    {
      // The ellipse perimeter is found by measuring a NURBS copy rather than a closed formula.
      if (Convert(from.ToNurbsCurve().GetLength(), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts an Arc to an integer by taking its rounded Length.
    /// </summary>
    public static Merit Convert(Arc from, out int to, out string message)
    {
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Polyline to an integer by taking its rounded Length.
    /// </summary>
    public static Merit Convert(Polyline from, out int to, out string message)
    {
      if (Convert(from.Length, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Rectangle to an integer by taking its Perimeter.
    /// </summary>
    public static Merit Convert(Rectangle3d from, out int to, out string message)
    {
      // Circumference here is the perimeter; a 2 × 3 rectangle gives 10.
      if (Convert(from.Circumference, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Curve to an integer by taking its rounded Length.
    /// </summary>
    public static Merit Convert(Curve from, out int to, out string message)
    {
      if (Convert(from.GetLength(), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = CurveMessage;
      return Merit.Fair;
    }
    #endregion

    #region Shapes

    /// <summary>
    ///   Converts a Sphere to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Sphere from, out int to, out string message)
    {
      if (Convert(from.Area(), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Box to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Box from, out int to, out string message)
    {
      if (Convert(from.Area, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a BoundingBox to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(BoundingBox from, out int to, out string message)
    {
      if (Convert(from.Area, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Cone to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Cone from, out int to, out string message)
    {
      // Area(true) includes the cap or caps in the total area.
      if (Convert(from.Area(true), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Cylinder to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Cylinder from, out int to, out string message)
    {
      if (Convert(from.Area(true), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Torus to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Torus from, out int to, out string message)
    {
      if (Convert(from.Area(), out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a Surface to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Surface from, out int to, out string message)
    {
      // AreaMassProperties.Compute can return null for geometry it cannot measure, and the
      // conversion then fails.
      var area = AreaMassProperties.Compute(from);
      if (area == null)
      {
        to = default;
        message = "Area could not be computed.";
        return Merit.Zilch;
      }
      if (Convert(area.Area, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }

    /// <summary>
    ///   Converts a B-Rep to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Brep from, out int to, out string message)
    {
      var area = AreaMassProperties.Compute(from);
      if (area == null)
      {
        to = default;
        message = "Area could not be computed.";
        return Merit.Zilch;
      }
      if (Convert(area.Area, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }
    /// <summary>
    ///   Converts a mesh to an integer by taking its rounded Area.
    /// </summary>
    public static Merit Convert(Mesh from, out int to, out string message)
    {
      var area = AreaMassProperties.Compute(from);
      if (area == null)
      {
        to = default;
        message = "Area could not be computed.";
        return Merit.Zilch;
      }
      if (Convert(area.Area, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ShapeMessage;
      return Merit.Strange;
    }
    #endregion
  }
}
