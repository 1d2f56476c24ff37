/*
 * Wraps boolean and numeric values in a ScalarFunction built from a single double, producing a
 * Function. Each overload is a static Convert with an out parameter, tagged with Merit and
 * Explanation attributes.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Functions;

// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable MergeConditionalExpression

namespace Grasshopper2.Types.ConversionMethods {
  public class FunctionConversions : ConversionRepository {
    [Merit(Merit.Fair)]
    [Explanation("Creates a constant function based on the boolean's integer value.")]
    public static void Convert(bool from, out Function to)=> to = new ScalarFunction(from ? 1 : 0);

    [Merit(Merit.Direct)]
    [Explanation("Creates a constant function returning the integer value.")]
    public static void Convert(int from, out Function to)=> to = new ScalarFunction(from);

    /// <summary>
    /// The BigInteger is cast to double first, so magnitudes above 2^53 are rounded to the nearest
    /// representable double before the function is built.
    /// </summary>
    [Merit(Merit.Direct)]
    [Explanation("Creates a constant function returning the integer value.")]
    public static void Convert(System.Numerics.BigInteger from, out Function to)=> to = new ScalarFunction((double)from);

    [Merit(Merit.Direct)]
    [Explanation("Creates a constant function returning the numeric value.")]
    public static void Convert(double from, out Function to)=> to = new ScalarFunction(from);
  }
}
