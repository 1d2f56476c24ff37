/*
 * Converts booleans, numbers, paths, colours and geometry into 32-bit integers. Most overloads get
 * a double from the matching DoubleConversions.Convert overload and pass it through ToInt, so the
 * rounding rule and the out-of-range error live in one place. Bool, BigInteger and Path are
 * handled directly. Failures throw the exception that CustomError builds, naming the source and
 * target types.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using Color = Eto.Drawing.Color;

// ReSharper disable ArrangeTypeModifiers
// ReSharper disable EqualExpressionComparison
// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable MergeConditionalExpression
// ReSharper disable MergeIntoLogicalPattern
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable ConvertIfStatementToReturnStatement
// ReSharper disable PossibleUnintendedReferenceComparison

namespace Grasshopper2.Types.ConversionMethods {
  public class IntegerConversions : ConversionRepository {
    /// <summary>
    /// Rejects values outside the int range before casting, then rounds halves away from zero. So
    /// 2.5 gives 3 and -2.5 gives -3, where Math.Round's default would give 2 and -2. A value such
    /// as 2147483647.5 is already above int.MaxValue, so it throws rather than rounding.
    /// </summary>
    internal static int ToInt(double x) {
      if (x < int.MinValue || x > int.MaxValue)
        throw CustomError(typeof(double), typeof(int), "Number exceeds the 32-bit integer range.");
      return (int)Math.Round(x, MidpointRounding.AwayFromZero);
    }

    [Merit(Merit.Fair)]
    [Explanation("Converts false to zero, true to one.")]
    public static void Convert(bool from, out int to)=> to = from ? 1 : 0;

    [Merit(Merit.Direct)]
    [Explanation("Converts the big integer to a standard, 32-bit integer.")]
    public static void Convert(System.Numerics.BigInteger from, out int to) {
      // The range test must come before the cast. Otherwise the explicit BigInteger to int
      // conversion would throw its own OverflowException instead of the descriptive conversion
      // error.
      if (from > int.MaxValue || from < int.MinValue)
        throw CustomError(typeof(System.Numerics.BigInteger), typeof(int), "Number exceeds the 32-bit integer range.");
      to = (int)from;
    }

    [Merit(Merit.Direct)]
    [Explanation("Rounds the decimal number to an integer.")]
    public static void Convert(double from, out int to)=> to = ToInt(from);

    /// <summary>
    /// Uses the path's Length directly, so neither rounding nor a range check applies.
    /// </summary>
    [Merit(Merit.Fair)]
    [Explanation("Measures the number of elements in the path.")]
    public static void Convert(Path from, out int to)=> to = from.Length;

    /// <summary>
    /// This overload and all the ones below share a two-step pattern: DoubleConversions produces a
    /// double and ToInt rounds it. A measured 7.5 therefore becomes 8, and anything beyond the int
    /// range throws.
    /// </summary>
    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the length of the interval.")]
    public static void Convert(Interval from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Converts the angle value to a integral number of degrees.")]
    public static void Convert(Numeric.Angle from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Direct)]
    [Explanation("Extracts and rounds the real component of a complex number.")]
    public static void Convert(System.Numerics.Complex from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    /// <summary>
    /// Both colour types are reduced to a double by DoubleConversions before rounding, so the
    /// integer's scale follows whatever range that overload returns.
    /// </summary>
    [Merit(Merit.Plausible)]
    [Explanation("Measures the luminance value as an integer.")]
    public static void Convert(Color from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Plausible)]
    [Explanation("Measures the luminance value as an integer.")]
    public static void Convert(Colour.Colour from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the length of the vector.")]
    public static void Convert(Vector3d from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Strange)]
    [Explanation("Measures and rounds the distance from the point to origin.")]
    public static void Convert(Point2d from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Strange)]
    [Explanation("Measures and rounds the distance from the point to origin.")]
    public static void Convert(Point3d from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Weird)]
    [Explanation("Measures and rounds the distance from world origin to the plane origin.")]
    public static void Convert(Plane from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    /// <summary>
    /// The sphere, box, tube, surface, brep, SubD and mesh overloads take their measured size from
    /// DoubleConversions. Any exception raised there passes through unchanged, because nothing here
    /// catches it.
    /// </summary>
    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the sphere.")]
    public static void Convert(Sphere from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the box.")]
    public static void Convert(Box from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the tube.")]
    public static void Convert(Tube from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the surface.")]
    public static void Convert(Surface from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the total surface area.")]
    public static void Convert(Brep from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the SubD.")]
    public static void Convert(SubD from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }

    [Merit(Merit.Fair)]
    [Explanation("Measures and rounds the area of the mesh.")]
    public static void Convert(Mesh from, out int to) {
      DoubleConversions.Convert(from, out double y);
      to = ToInt(y);
    }
  }
}
