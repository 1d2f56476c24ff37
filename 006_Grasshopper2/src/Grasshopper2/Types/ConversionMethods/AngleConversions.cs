using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions into Angle. Integers and real numbers are read as degrees, complex phase as
  /// radians.
  /// </summary>
  public class AngleConversions
  : ConversionRepository {

    // From integers...

    /// <summary>Converts the integer to an angle in degrees.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts the integer to an angle in degrees.")]
    public static void Convert(int from, out Angle to)
      => Convert((double)from, out to);

    /// <summary>Converts the integer to an angle in degrees.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts the integer to an angle in degrees.")]
    public static void Convert(System.Numerics.BigInteger from, out Angle to) {
      // 4503599627370496 is 2^52; above it a double can no longer hold every integer, so the value
      // is first reduced modulo 360. The result keeps the sign of the input, e.g. -725 becomes -5.
      // Values at or below 2^52 keep their full size.
      if (System.Numerics.BigInteger.Abs(from) > 4503599627370496L)
        from %= 360;
      Convert((double)from, out to);
    }


    // From numbers...

    /// <summary>Converts the number to an angle in degrees.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts the number to an angle in degrees.")]
    public static void Convert(double from, out Angle to)
      => to = Angle.FromDegrees(from);


    // From complex numbers...

    /// <summary>Extracts the phase of the complex number as an angle in radians.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Extracts the phase of the complex number as an angle in radians.")]
    public static void Convert(System.Numerics.Complex from, out Angle to)
      => to = Angle.FromRadians(from.Phase);


    // From colours...

    /// <summary>Extracts the hue of the color as an angle in degrees.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the hue of the color as an angle in degrees.")]
    public static void Convert(global::Eto.Drawing.Color from, out Angle to)
      => Convert(Colour.Colour.FromEto(from), out to);

    /// <summary>Extracts the hue of the color as an angle in degrees.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the hue of the color as an angle in degrees.")]
    public static void Convert(Colour.Colour from, out Angle to) {
      // The hue is read from channel 0 after the colour is converted to the Hsp space, so the
      // source colour space does not matter.
      from = from.WithSpace(Colour.Space.Hsp);
      to = Angle.FromDegrees(from[0]);
    }


    // From geometry...

    static void Convert(Rhino.Geometry.Vector2d from, out Angle to) {
      // Atan2 gives radians in (-pi, pi]; 57.29577951308232 is 180/pi. For example, (0, 1) gives
      // pi/2, which is 90 degrees, and the zero vector gives 0.
      var radian = Math.Atan2(from.Y, from.X);
      to = Angle.FromDegrees(57.29577951308232 * radian);
    }

    /// <summary>Measures the angle from the origin to the 2D point.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Measures the angle from the origin to the 2D point.")]
    public static void Convert(Rhino.Geometry.Point2d from, out Angle to)
      => Convert(new Rhino.Geometry.Vector2d(from.X, from.Y), out to);

    /// <summary>Measures the angle of the vector in the XY plane.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Measures the angle of the vector in the XY plane.")]
    public static void Convert(Rhino.Geometry.Vector3d from, out Angle to)
      => Convert(from.To2d(), out to);
  }
}
