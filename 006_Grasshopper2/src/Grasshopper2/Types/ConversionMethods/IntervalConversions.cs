/*
 * Builds Rhino Intervals that start at zero from numbers, booleans, points and vectors. Integer,
 * BigInteger and complex inputs are funnelled into the double overload, and Point2d into the
 * Point3d overload. The end of each interval is therefore a single numeric or measured value.
 */
using Grasshopper2.Data;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using Color = System.Drawing.Color;

// ReSharper disable ArrangeTypeModifiers
// ReSharper disable EqualExpressionComparison
// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable MergeConditionalExpression
// ReSharper disable MergeIntoLogicalPattern
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable ConvertIfStatementToReturnStatement

namespace Grasshopper2.Types.ConversionMethods {
  public class IntervalConversions : ConversionRepository {
    [Merit(Merit.Fair)]
    [Explanation("Creates an interval from zero to the integer value.")]
    public static void Convert(int from, out Interval to)=> Convert((double)from, out to);

    [Merit(Merit.Fair)]
    [Explanation("Creates an interval from zero to the integer value.")]
    public static void Convert(System.Numerics.BigInteger from, out Interval to)=> Convert((double)from, out to);

    /// <summary>
    /// No sign check is made: -3 gives an interval from 0 to -3, whose start is larger than its
    /// end.
    /// </summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates an interval from zero to the number value.")]
    public static void Convert(double from, out Interval to)=> to = new Interval(0, from);

    [Merit(Merit.Plausible)]
    [Explanation("Converts false to empty interval, true to unit interval.")]
    public static void Convert(bool from, out Interval to) {
      // false yields the zero-length interval [0,0] and true yields the unit interval [0,1].
      if (from)
        to = new Interval(0, 1);
      else
        to = new Interval(0, 0);
    }

    [Merit(Merit.Plausible)]
    [Explanation("Creates an interval from zero to the real component.")]
    public static void Convert(System.Numerics.Complex from, out Interval to)=> Convert(from.Real, out to);

    [Merit(Merit.Weird)]
    [Explanation("Creates an interval from zero to the point's distance from the origin.")]
    public static void Convert(Point2d from, out Interval to)=> Convert(new Point3d(from.X, from.Y, 0), out to);

    [Merit(Merit.Weird)]
    [Explanation("Creates an interval from zero to the point's distance from the origin.")]
    public static void Convert(Point3d from, out Interval to)=> to = new Interval(0, from.DistanceTo(Point3d.Origin));

    [Merit(Merit.Strange)]
    [Explanation("Creates an interval from zero to the vector length.")]
    public static void Convert(Vector3d from, out Interval to)=> to = new Interval(0, from.Length);
  }
}
