using System;
using System.Drawing;

using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Linguistic;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Scaling;
using Rhino.Geometry;

namespace Grasshopper.Types.ConversionMethods
{
  /// <summary>
  /// Numeric inputs become intervals starting at zero, while curve inputs become their parameter
  /// domain.
  /// </summary>
  public class IntervalConversions : ConversionRepository
  {
    private static readonly string BooleanMessage = FormatMessage(nameof(Boolean), nameof(Interval), "'False' becomes an empty interval, 'true' becomes the unit interval.");
    private static readonly string NumberMessage = FormatMessage("Number", nameof(Interval), "The interval is taken to include zero and the number.");
    private static readonly string AngleMessage = FormatMessage("Angle", nameof(Interval), "The interval is taken to include zero and the angle degrees.");
    private static readonly string ComplexMessage = FormatMessage("Complex", nameof(Interval), "The interval is taken to include zero and the complex real component.");
    private static readonly string VectorMessage = FormatMessage("Vector", nameof(Interval), "The interval is taken to include zero and the vector length.");
    private static readonly string PointMessage = FormatMessage("Point", nameof(Interval), "The interval is taken to include zero and the distance from the point to the origin.");
    private static readonly string PlaneMessage = FormatMessage("Plane", nameof(Interval), "The interval is taken to include zero and the distance from the plane-origin to the world origin.");
    private static readonly string CurveMessage = FormatMessage("Curve", nameof(Interval), "The interval is taken to be the curve domain.");

    #region Booleans

    /// <summary>
    ///   Converts a Boolean value to an Interval. True becomes the unit
    ///   interval [0,1], and False becomes the empty interval [0,0].
    /// </summary>
    /// <param name="from">Boolean value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(bool from, out Interval to, out string message)
    {
      to = from ? new Interval(0, 1) : new Interval(0, 0);
      message = BooleanMessage;
      return Merit.Fair;
    }
    #endregion

    #region Integers

    /// <summary>
    ///   Converts an integer value to an Interval by taking the signed unit-
    ///   interval starting at zero.
    /// </summary>
    /// <param name="from">Integer value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(int from, out Interval to, out string message)
    {
      // Goes through BigInteger so int and BigInteger share one path; every int converts to double
      // exactly.
      return Convert((System.Numerics.BigInteger)from, out to, out message);
    }

    /// <summary>
    ///   Converts a BigInteger value to an Interval by taking the signed unit-
    ///   interval starting at zero.
    /// </summary>
    /// <param name="from">BigInteger value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(System.Numerics.BigInteger from, out Interval to, out string message)
    {
      // BigInteger values beyond the double range cast to infinity, which is caught on the next
      // line.
      var double_value = (double) from;

      if (double.IsInfinity(double_value))
      {
        message = InfinityWarning();
        to = default;
        return Merit.Zilch;
      }

      return Convert(double_value, out to, out message);
    }

    #endregion

    #region Decimals

    /// <summary>
    ///   Converts a decimal value to an Interval by taking the signed unit-
    ///   interval starting at zero.
    /// </summary>
    /// <param name="from">Integer value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(double from, out Interval to, out string message)
    {
      // NaN and Rhino's unset sentinels are rejected so they never become interval bounds.
      if (double.IsNaN(from) || from.Equals(Rhino.RhinoMath.UnsetValue) || from.Equals(Rhino.RhinoMath.UnsetSingle))
      {
        to = Interval.Unset;
        message = NaNWarning();
        return Merit.Zilch;
      }

      if (double.IsInfinity(from))
      {
        to = Interval.Unset;
        message = InfinityWarning();
        return Merit.Zilch;
      }

      // The sign of the value is kept, so -3 gives [0, -3], a decreasing interval.
      to = new Interval(0, from);
      message = NumberMessage;
      return Merit.Fair;
    }
    #endregion

    #region Complex

    /// <summary>
    ///   Complex types can be converted to Intervals by dropping the imaginary
    ///   symbol and taking the signed Interval starting at zero and ending at
    ///   the Real component.
    /// </summary>
    /// <param name="from">Complex value to convert.</param>
    /// <param name="to">Converted value.</param>
    /// <param name="message">Warning message.</param>
    /// <returns>Success if the conversion was successful.</returns>
    public static Merit Convert(System.Numerics.Complex from, out Interval to, out string message)
    {
      // When the real component fails, Zilch is passed on with the number's message and the unset
      // interval.
      if (Convert(from.Real, out to, out message) == Merit.Zilch)
        return Merit.Zilch;

      message = ComplexMessage;
      return Merit.Plausible;
    }
    #endregion

    #region Angles & units

    /// <summary>
    ///   Converts an Angle amount to an Interval by taking its signed (1D) degrees.
    /// </summary>
    public static Merit Convert(Angle from, out Interval to, out string message)
    {
      // Degrees are not checked for NaN or infinity here, unlike the double overload.
      to = new Interval(0, from.Degrees);
      message = AngleMessage;
      return Merit.Fair;
    }
    #endregion

    #region Vectors

    /// <summary>
    ///   Converts a 2-dimensional Vector to an Interval by taking its signed (1D) length.
    /// </summary>
    public static Merit Convert(Vector2d from, out Interval to, out string message)
    {
      return Convert(new Vector3d(from.X, from.Y, 0), out to, out message);
    }

    /// <summary>
    ///   Converts a Vector to an Interval by taking its signed (1D) length.
    /// </summary>
    public static Merit Convert(Vector3d from, out Interval to, out string message)
    {
      // Length is never negative, so this interval never decreases; the signed wording above
      // describes less than this code does.
      to = new Interval(0, from.Length);
      message = VectorMessage;
      return Merit.Strange;
    }
    #endregion

    #region Points

    /// <summary>
    ///   Converts a 2-dimensional Point to an Interval by taking its signed (1D) distance from the origin.
    /// </summary>
    public static Merit Convert(Point2d from, out Interval to, out string message)
    {
      return Convert(new Point3d(from.X, from.Y, 0), out to, out message);
    }

    /// <summary>
    ///   Converts a Point to an Interval by taking its signed (1D) distance from the origin.
    /// </summary>
    public static Merit Convert(Point3d from, out Interval to, out string message)
    {
      to = new Interval(0, from.DistanceTo(Point3d.Origin));
      message = PointMessage;
      return Merit.Weird;
    }

    #endregion

    #region Planes

    /// <summary>
    ///   Converts a Plane to an Interval by taking its signed (1D) distance from the origin.
    /// </summary>
    public static Merit Convert(Plane from, out Interval to, out string message)
    {
      to = new Interval(0, from.Origin.DistanceTo(Point3d.Origin));
      message = PlaneMessage;
      return Merit.Strange;
    }

    #endregion

    #region Curves

    /// <summary>
    ///   Converts a Line to an Interval by taking the unit interval: [0, 1].
    /// </summary>
    public static Merit Convert(Line from, out Interval to, out string message)
    {
      to = new Interval(0, 1);
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    ///   Converts a Circle to an Interval by taking the interval: [0, 2 * PI].
    /// </summary>
    public static Merit Convert(Circle from, out Interval to, out string message)
    {
      to = new Interval(0, Rhino.RhinoMath.TwoPI);
      message = CurveMessage;
      return Merit.Plausible;
    }
    /// <summary>
    ///   Converts an Ellipse to an Interval by taking the interval: [0, 2 * PI].
    /// </summary>
    public static Merit Convert(Ellipse from, out Interval to, out string message)
    {
      to = new Interval(0, Rhino.RhinoMath.TwoPI);
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    ///   Converts an Arc to an Interval by taking its angle domain.
    /// </summary>
    public static Merit Convert(Arc from, out Interval to, out string message)
    {
      // An arc gives its angle domain in radians; a quarter arc starting at zero gives [0, π/2].
      to = from.AngleDomain;
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    ///   Converts a Polyline to an Interval by taking its number of segments.
    /// </summary>
    public static Merit Convert(Polyline from, out Interval to, out string message)
    {
      // A polyline with 4 points has 3 segments and gives [0, 3].
      to = new Interval(0, from.SegmentCount);
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    ///   Converts a Rectangle to an Interval by taking its side count: [0, 4].
    /// </summary>
    public static Merit Convert(Rectangle3d from, out Interval to, out string message)
    {
      to = new Interval(0, 4);
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    ///   Converts a Curve to an Interval by taking its domain.
    /// </summary>
    public static Merit Convert(Curve from, out Interval to, out string message)
    {
      // A curve's domain is its own parameter range, so it need not start at zero.
      to = from.Domain;
      message = CurveMessage;
      return Merit.Plausible;
    }

    #endregion
  }
}
