/*
 * Maps integer-like values onto members of the Language enumeration. Only numbers for which
 * Enum.IsDefined finds a matching member are accepted; anything else throws the CustomError
 * exception. BigInteger and double inputs are narrowed to int before the same check.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Framework;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

// ReSharper disable ArrangeTypeMemberModifiers

namespace Grasshopper2.Types.ConversionMethods {
  public class LanguageConversions : ConversionRepository {
    [Merit(Merit.Plausible)]
    [Explanation("Creates a language object from an LCID integer.")]
    public static void Convert(int from, out Language to) {
      if (Enum.IsDefined(typeof(Language), from))
        to = (Language)from;
      else
        throw CustomError(typeof(int), typeof(Language), $"The integer '{from}' does not map to a defined language.");
    }

    [Merit(Merit.Plausible)]
    [Explanation("Creates a language object from an LCID integer.")]
    public static void Convert(System.Numerics.BigInteger from, out Language to) {
      // The range test is evaluated first so the (int) casts after it cannot overflow, and
      // short-circuiting skips IsDefined for out-of-range values.
      if (from >= int.MinValue && from <= int.MaxValue && Enum.IsDefined(typeof(Language), (int)from))
        to = (Language)(int)from;
      else
        throw CustomError(typeof(int), typeof(Language), $"The integer '{from}' does not map to a defined language.");
    }

    [Merit(Merit.Strange)]
    [Explanation("Creates a language object from an LCID integer.")]
    public static void Convert(double from, out Language to)=> Convert((int)Math.Round(from), out to);
  }
}
