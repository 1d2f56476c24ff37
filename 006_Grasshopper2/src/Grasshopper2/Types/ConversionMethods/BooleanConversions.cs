using System.Numerics;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using MathNet.Numerics;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions into bool. Values that are NaN or near zero become false.
  /// </summary>
  public class BooleanConversions
  : ConversionRepository {

    // From integers...

    /// <summary>Returns true for all integers except zero.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Returns true for all integers except zero.")]
    public static void Convert(int from, out bool to)
      => to = from != 0;

    /// <summary>Returns true for all integers except zero.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Returns true for all integers except zero.")]
    public static void Convert(BigInteger from, out bool to)
      => to = !from.IsZero;


    // From floating point numbers...

    /// <summary>Returns true for all numbers except those near zero.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Returns true for all numbers except those near zero.")]
    public static void Convert(double from, out bool to) {
      // NaN is tested separately so that it becomes false.
      if (double.IsNaN(from))
        to = false;
      else
        to = !IsZero(from);
    }


    // From angles...

    /// <summary>Returns true for all angles except those near zero.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Returns true for all angles except those near zero.")]
    public static void Convert(Angle from, out bool to) {
      // Same rule as for numbers, applied to the angle in radians.
      if (double.IsNaN(from.Radians))
        to = false;
      else
        to = !IsZero(from.Radians);
    }


    // From complex numbers...

    /// <summary>Returns true for all complex numbers except those near zero.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Returns true for all complex numbers except those near zero.")]
    public static void Convert(Complex from, out bool to) {
      // False only when both parts are near zero. For example, 0+5i is true.
      if (from.IsNaN())
        to = false;
      else
        to = !IsZero(from.Real) || !IsZero(from.Imaginary);
    }


    // From geometry...

    /// <summary>Returns true for all intervals except near-empty ones.</summary>
    [Merit(Merit.Plausible)]
    [Explanation("Returns true for all intervals except near-empty ones.")]
    public static void Convert(Rhino.Geometry.Interval from, out bool to)
      => to = !IsZero(from.Length);

    /// <summary>Returns true for all vectors except those with near-zero length.</summary>
    [Merit(Merit.Strange)]
    [Explanation("Returns true for all vectors except those with near-zero length.")]
    public static void Convert(Rhino.Geometry.Vector3d from, out bool to)
      => Convert(from.Length, out to);
  }
}
