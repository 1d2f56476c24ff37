using System;
using System.Numerics;
using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions into Complex. Real-valued inputs get a zero imaginary part.
  /// </summary>
  public class ComplexConversions
  : ConversionRepository {

    // From booleans...

    /// <summary>Converts false to 0+0i, true to 1+0i.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts false to 0+0i, true to 1+0i.")]
    public static void Convert(bool from, out Complex to)
      => to = from ? 1 : 0;

    // From integers...

    /// <summary>Converts the integer to a complex number with no imaginary component.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the integer to a complex number with no imaginary component.")]
    public static void Convert(int from, out Complex to)
      => to = from;

    /// <summary>Converts the integer to a complex number with no imaginary component.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the integer to a complex number with no imaginary component.")]
    public static void Convert(BigInteger from, out Complex to) {
      // BigInteger values beyond the double range become infinity, and those above 2^53 lose
      // precision.
      var real = (double)from;
      to = new Complex(real, 0);
    }


    // From floating point numbers...

    /// <summary>Converts the number to a complex number with no imaginary component.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts the number to a complex number with no imaginary component.")]
    public static void Convert(double from, out Complex to)
      => to = from;


    // From angles...

    /// <summary>Converts the angle to a complex number with matching phase and magnitude one.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts the angle to a complex number with matching phase and magnitude one.")]
    public static void Convert(Numeric.Angle from, out Complex to)
      => to = Complex.FromPolarCoordinates(1.0, from.Radians);


    // From geometry

    /// <summary>Maps X and Y components to real and imaginary values.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Maps X and Y components to real and imaginary values.")]
    public static void Convert(Rhino.Geometry.Vector3d from, out Complex to)
      => to = new Complex(from.X, from.Y);

    /// <summary>Maps X and Y coordinates to real and imaginary values.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Maps X and Y coordinates to real and imaginary values.")]
    public static void Convert(Rhino.Geometry.Point2d from, out Complex to)
      => to = new Complex(from.X, from.Y);

    /// <summary>Maps X and Y coordinates to real and imaginary values.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Maps X and Y coordinates to real and imaginary values.")]
    public static void Convert(Rhino.Geometry.Point3d from, out Complex to)
      => to = new Complex(from.X, from.Y);

    /// <summary>Converts the interval length to a complex number with no imaginary component.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Converts the interval length to a complex number with no imaginary component.")]
    public static void Convert(Rhino.Geometry.Interval from, out Complex to)
      => to = from.Length;
  }
}
