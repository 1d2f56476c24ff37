/*
 * Defines binary minimum, maximum, rounding and nearest-multiple overloads for numbers, angles,
 * complex numbers, intervals, points, vectors, functions and fields, each tagged with
 * FunctionAttribute naming its Binary operation. Mixed-type overloads convert one operand and
 * forward to the same-type overload, so rules such as angle units or zero steps live in one place.
 * The nested attributes mark methods by operation and arity, and Details answers count and
 * delegate lookups from tables indexed by the integer value of those enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

using Grasshopper.Types;
using Grasshopper.Types.Numeric;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Functions;

using Prose;

namespace Grasshopper
{
  /// <summary>
  /// Provides standard mathematical/numeric operators
  /// </summary>
  public static partial class Arithmetic
  {
    #region Specific Operators
    #region Minimum

    /// <summary>
    /// The comparison unit follows x.Kind alone. y is read through the same unit property, so mixed
    /// kinds still compare correctly. Degree, grade and seximal angles are compared and rebuilt in
    /// degrees, turns in turns, and radians or any other kind in radians. For example, x = 90° and
    /// y = 1 rad compares 90 with about 57.3 degrees, so the result is built from 57.3 degrees.
    /// </summary>
    [Function(Binary.Min)]
    public static Angle Min(Angle x, Angle y)
    {
      switch (x.Kind)
      {
        default:
        case AngleKind.Radian:
          return Angle.FromRadians(Math.Min(x.Radians, y.Radians));
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Math.Min(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Math.Min(x.Turns, y.Turns));
      }

    }
    /// <summary>
    /// A bare number is taken in x's own unit, so Min(30°, 45) compares 30° with 45°, not with 45
    /// radians.
    /// </summary>
    [Function(Binary.Min)]
    public static Angle Min(Angle x, double y)
    {
      return Min(x, new Angle(y, x.Kind));
    }
    [Function(Binary.Min)]
    public static Angle Min(double x, Angle y)
    {
      return Min(new Angle(x, y.Kind), y);
    }

    /// <summary>
    /// The BigInteger goes through double first, so very large values lose precision, and values
    /// beyond double range become infinity.
    /// </summary>
    [Function(Binary.Min)]
    public static Angle Min(Angle x, System.Numerics.BigInteger y)
    {
      return Min(x, (double)y);
    }

    [Function(Binary.Min)]
    public static Angle Min(System.Numerics.BigInteger x, Angle y)
    {
      return Min((double)x, y);
    }

    /// <summary>
    /// The minimum is taken part by part, so the result can match neither input: Min(3+1i, 2+5i)
    /// gives 2+1i.
    /// </summary>
    [Function(Binary.Min)]
    public static System.Numerics.Complex Min(System.Numerics.Complex x, System.Numerics.Complex y)
    {
      return new System.Numerics.Complex(Min(x.Real, y.Real), Min(x.Imaginary, y.Imaginary));
    }
    /// <summary>
    /// Only the real part competes with the scalar; the imaginary part of the complex operand
    /// passes through untouched.
    /// </summary>
    [Function(Binary.Min)]
    public static System.Numerics.Complex Min(double x, System.Numerics.Complex y)
    {
      return new System.Numerics.Complex(Min(x, y.Real), y.Imaginary);
    }
    [Function(Binary.Min)]
    public static System.Numerics.Complex Min(System.Numerics.Complex x, double y)
    {
      return new System.Numerics.Complex(Min(x.Real, y), x.Imaginary);
    }

    /// <summary>
    /// The ends are compared separately: Min([0,10], [2,4]) gives [0,4].
    /// </summary>
    [Function(Binary.Min)]
    public static Interval Min(Interval x, Interval y)
    {
      return new Interval(Math.Min(x.T0, y.T0), Math.Min(x.T1, y.T1));
    }
    /// <summary>
    /// The scalar caps both ends from above: Min([2,8], 5) gives [2,5]. If y is below T0, both ends
    /// become y and the interval collapses to a single value.
    /// </summary>
    [Function(Binary.Min)]
    public static Interval Min(Interval x, double y)
    {
      return new Interval(Math.Min(x.T0, y), Math.Min(x.T1, y));
    }
    [Function(Binary.Min)]
    public static Interval Min(double x, Interval y)
    {
      return new Interval(Math.Min(x, y.T0), Math.Min(x, y.T1));
    }

    /// <summary>
    /// Works coordinate by coordinate, so the result may be a point equal to neither input.
    /// </summary>
    [Function(Binary.Min)]
    public static Point3d Min(Point3d x, Point3d y)
    {
      return new Point3d(Min(x.X, y.X), Min(x.Y, y.Y), Min(x.Z, y.Z));
    }
    /// <summary>
    /// The vector's components are treated as plain coordinates to compare against.
    /// </summary>
    [Function(Binary.Min)]
    public static Point3d Min(Point3d x, Vector3d y)
    {
      return new Point3d(Min(x.X, y.X), Min(x.Y, y.Y), Min(x.Z, y.Z));
    }

    /// <summary>
    /// Vectors are not mixed component-wise; the shorter one is returned whole. On equal lengths x
    /// wins, so Min(a,b) and Min(b,a) can return different vectors.
    /// </summary>
    [Function(Binary.Min)]
    public static Vector3d Min(Vector3d x, Vector3d y)
    {
      return x.Length <= y.Length ? x : y;
    }
    /// <summary>
    /// The point becomes its position vector, so it competes by its distance from the origin.
    /// </summary>
    [Function(Binary.Min)]
    public static Vector3d Min(Vector3d x, Point3d y)
    {
      return Min(x, new Vector3d(y));
    }

    /// <summary>
    /// Nothing is evaluated here; both operands are wrapped in a MinimumFunction that is evaluated
    /// later.
    /// </summary>
    [Function(Binary.Min)]
    public static Function Min(Function x, Function y)
    {
      return new Types.Functions.Standard.MinimumFunction(x, y);
    }

    [Function(Binary.Min)]
    public static Field Min(Field x, Field y)
    {
      return new Types.Fields.Standard.MinimumField(x, y);
    }
    #endregion
    #region Maximum

    [Function(Binary.Max)]
    public static int Max(int x, int y)
    {
      return Math.Max(x, y);
    }
    [Function(Binary.Max)]
    public static System.Numerics.BigInteger Max(System.Numerics.BigInteger x, System.Numerics.BigInteger y)
    {
      return System.Numerics.BigInteger.Max(x, y);
    }
    [Function(Binary.Max)]
    public static double Max(double x, double y)
    {
      return Math.Max(x, y);
    }
    /// <summary>
    /// The BigInteger is cast to double before comparing, so the result is always a double.
    /// </summary>
    [Function(Binary.Max)]
    public static double Max(double x, System.Numerics.BigInteger y)
    {
      return Math.Max(x, (double)y);
    }
    [Function(Binary.Max)]
    public static double Max(System.Numerics.BigInteger x, double y)
    {
      return Math.Max((double)x, y);
    }

    /// <summary>
    /// Uses the same unit selection as the Angle Min: x.Kind decides whether degrees, turns or
    /// radians are compared and rebuilt.
    /// </summary>
    [Function(Binary.Max)]
    public static Angle Max(Angle x, Angle y)
    {
      switch (x.Kind)
      {
        default:
        case AngleKind.Radian:
          return Angle.FromRadians(Math.Max(x.Radians, y.Radians));
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Math.Max(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Math.Max(x.Turns, y.Turns));
      }

    }
    /// <summary>
    /// A bare number is read in x's own unit, so Max(30°, 45) yields 45°.
    /// </summary>
    [Function(Binary.Max)]
    public static Angle Max(Angle x, double y)
    {
      return Max(x, new Angle(y, x.Kind));
    }
    [Function(Binary.Max)]
    public static Angle Max(double x, Angle y)
    {
      return Max(new Angle(x, y.Kind), y);
    }

    [Function(Binary.Max)]
    public static Angle Max(Angle x, System.Numerics.BigInteger y)
    {
      return Max(x, (double)y);
    }

    [Function(Binary.Max)]
    public static Angle Max(System.Numerics.BigInteger x, Angle y)
    {
      return Max((double)x, y);
    }

    /// <summary>
    /// Part by part, as with Min: Max(3+1i, 2+5i) gives 3+5i.
    /// </summary>
    [Function(Binary.Max)]
    public static System.Numerics.Complex Max(System.Numerics.Complex x, System.Numerics.Complex y)
    {
      return new System.Numerics.Complex(Max(x.Real, y.Real), Max(x.Imaginary, y.Imaginary));
    }
    [Function(Binary.Max)]
    public static System.Numerics.Complex Max(double x, System.Numerics.Complex y)
    {
      return new System.Numerics.Complex(Max(x, y.Real), y.Imaginary);
    }
    [Function(Binary.Max)]
    public static System.Numerics.Complex Max(System.Numerics.Complex x, double y)
    {
      return new System.Numerics.Complex(Max(x.Real, y), x.Imaginary);
    }

    [Function(Binary.Max)]
    public static Interval Max(Interval x, Interval y)
    {
      return new Interval(Max(x.T0, y.T0), Max(x.T1, y.T1));
    }
    /// <summary>
    /// The scalar raises both ends from below: Max([2,8], 5) gives [5,8].
    /// </summary>
    [Function(Binary.Max)]
    public static Interval Max(Interval x, double y)
    {
      return new Interval(Math.Max(x.T0, y), Math.Max(x.T1, y));
    }
    [Function(Binary.Max)]
    public static Interval Max(double x, Interval y)
    {
      return new Interval(Math.Max(x, y.T0), Math.Max(x, y.T1));
    }

    [Function(Binary.Max)]
    public static Point3d Max(Point3d x, Point3d y)
    {
      return new Point3d(Max(x.X, y.X), Max(x.Y, y.Y), Max(x.Z, y.Z));
    }
    [Function(Binary.Max)]
    public static Point3d Max(Point3d x, Vector3d y)
    {
      return new Point3d(Max(x.X, y.X), Max(x.Y, y.Y), Max(x.Z, y.Z));
    }

    /// <summary>
    /// Returns the longer vector. Ties go to x here too, so Min and Max of two equal-length vectors
    /// both return x.
    /// </summary>
    [Function(Binary.Max)]
    public static Vector3d Max(Vector3d x, Vector3d y)
    {
      return x.Length >= y.Length ? x : y;
    }
    [Function(Binary.Max)]
    public static Vector3d Max(Vector3d x, Point3d y)
    {
      return Max(x, new Vector3d(y));
    }

    [Function(Binary.Max)]
    public static Function Max(Function x, Function y)
    {
      return new Types.Functions.Standard.MaximumFunction(x, y);
    }

    [Function(Binary.Max)]
    public static Field Max(Field x, Field y)
    {
      return new Types.Fields.Standard.MaximumField(x, y);
    }
    #endregion
    #region Rounding

    /// <summary>
    /// An int has no fractional digits, so digits is ignored and x comes back as is.
    /// </summary>
    [Function(Binary.Round)]
    public static int Round(int x, int digits)
    {
      return x;
    }
    [Function(Binary.Round)]
    public static System.Numerics.BigInteger Round(System.Numerics.BigInteger x, int digits)
    {
      return x;
    }
    /// <summary>
    /// digits passes through Maths.Clip with bounds 0 and 15, the range Math.Round(double, int)
    /// accepts. Midpoints round to even, so Round(0.125, 2) gives 0.12.
    /// </summary>
    [Function(Binary.Round)]
    public static double Round(double x, int digits)
    {
      return Math.Round(x, Maths.Clip(digits, 0, 15));
    }

    /// <summary>
    /// Rounds AngleValue and rebuilds the angle with the same Kind, so rounding happens in the
    /// angle's own unit.
    /// </summary>
    [Function(Binary.Round)]
    public static Angle Round(Angle x, int digits)
    {
      return new Angle(Round(x.AngleValue, digits), x.Kind);
    }

    [Function(Binary.Round)]
    public static System.Numerics.Complex Round(System.Numerics.Complex x, int digits)
    {
      return new System.Numerics.Complex(Round(x.Real, digits), Round(x.Imaginary, digits));
    }

    [Function(Binary.Round)]
    public static Interval Round(Interval x, int digits)
    {
      return new Interval(Round(x.T0, digits), Round(x.T1, digits));
    }

    [Function(Binary.Round)]
    public static Point3d Round(Point3d x, int digits)
    {
      return new Point3d(Round(x.X, digits), Round(x.Y, digits), Round(x.Z, digits));
    }
    [Function(Binary.Round)]
    public static Vector3d Round(Vector3d x, int digits)
    {
      return new Vector3d(Round(x.X, digits), Round(x.Y, digits), Round(x.Z, digits));
    }

    /// <summary>
    /// The integer digits count is cast to a Function, so both overloads build the same
    /// RoundingFunction.
    /// </summary>
    [Function(Binary.Round)]
    public static Function Round(Function x, int digits)
    {
      return new Types.Functions.Standard.RoundingFunction(x, (Function)digits);
    }
    [Function(Binary.Round)]
    public static Function Round(Function x, Function digits)
    {
      return new Types.Functions.Standard.RoundingFunction(x, digits);
    }

    /// <summary>
    /// Fields accept only a fixed integer digit count, not a Function.
    /// </summary>
    [Function(Binary.Round)]
    public static Field Round(Field x, int digits)
    {
      return new Types.Fields.Standard.RoundingField(x, digits);
    }
    #endregion
    #region Multiple

    /// <summary>
    /// Integer division truncates toward zero, giving the multiple of y nearest zero that does not
    /// pass x: (7,3) gives 6, (-7,3) gives -6, (7,-3) gives 6. A zero step is allowed only when x
    /// is also zero; otherwise DivideByZeroException is thrown.
    /// </summary>
    [Function(Binary.Multiple)]
    public static int Multiple(int x, int y)
    {
      if (y == 0)
      {
        if (x == 0)
          return 0;
        throw new DivideByZeroException("Integer multiples of zero are not allowed.");
      }
      return (x / y) * y;
    }
    [Function(Binary.Multiple)]
    public static System.Numerics.BigInteger Multiple(System.Numerics.BigInteger x, System.Numerics.BigInteger y)
    {
      if (y == 0)
      {
        if (x == 0)
          return 0;
        throw new DivideByZeroException("Integer multiples of zero are not allowed.");
      }
      return (x / y) * y;
    }
    /// <summary>
    /// Unlike the integer overloads, this rounds to the nearest multiple: (8,3) gives round(2.67)*3
    /// = 9, where the int version gives 6. Midpoints go to the even quotient, so (5,2) gives 2*2 =
    /// 4. A zero step does not throw; it returns zero or an infinity carrying x's sign.
    /// </summary>
    [Function(Binary.Multiple)]
    public static double Multiple(double x, double y)
    {
      if (y.Equals(0.0))
      {
        if (x.Equals(0.0)) return 0.0;
        else if (x < 0) return double.NegativeInfinity;
        else return double.PositiveInfinity;
      }

      return Math.Round(x / y) * y;
    }
    /// <summary>
    /// The zero check reads radians before the unit switch, so a zero step in any unit is caught
    /// once; the infinite or zero result keeps x.Kind. Otherwise the multiple is found in the unit
    /// chosen by x.Kind: 100° with a 45° step gives round(2.22)*45 = 90°.
    /// </summary>
    [Function(Binary.Multiple)]
    public static Angle Multiple(Angle x, Angle y)
    {
      if (y.Radians.Equals(0.0))
      {
        if (x.Radians.Equals(0.0)) return new Angle(0.0, x.Kind);
        else if (x.Radians < 0) return new Angle(double.NegativeInfinity, x.Kind);
        else return new Angle(double.PositiveInfinity, x.Kind);
      }

      switch (x.Kind)
      {
        default:
        case AngleKind.Radian:
          return Angle.FromRadians(Multiple(x.Radians, y.Radians));
        case AngleKind.Degree:
        case AngleKind.Grade:
        case AngleKind.Seximal:
          return Angle.FromDegrees(Multiple(x.Degrees, y.Degrees));
        case AngleKind.Turn:
          return Angle.FromTurns(Multiple(x.Turns, y.Turns));
      }
      
    }

    /// <summary>
    /// The same real step rounds both the real and imaginary parts.
    /// </summary>
    [Function(Binary.Multiple)]
    public static System.Numerics.Complex Multiple(System.Numerics.Complex x, double y)
    {
      return new System.Numerics.Complex(Multiple(x.Real, y), Multiple(x.Imaginary, y));
    }
    [Function(Binary.Multiple)]
    public static System.Numerics.Complex Multiple(System.Numerics.Complex x, System.Numerics.Complex y)
    {
      return new System.Numerics.Complex(Multiple(x.Real, y.Real), Multiple(x.Imaginary, y.Imaginary));
    }

    [Function(Binary.Multiple)]
    public static Interval Multiple(Interval x, double y)
    {
      return new Interval(Multiple(x.T0, y), Multiple(x.T1, y));
    }
    /// <summary>
    /// The second interval contributes only its Length as the step: Multiple([1,9], [0,4]) uses 4,
    /// giving [0,8].
    /// </summary>
    [Function(Binary.Multiple)]
    public static Interval Multiple(Interval x, Interval y)
    {
      return Multiple(x, y.Length);
    }

    [Function(Binary.Multiple)]
    public static Point3d Multiple(Point3d x, Point3d y)
    {
      return new Point3d(Multiple(x.X, y.X), Multiple(x.Y, y.Y), Multiple(x.Z, y.Z));
    }
    /// <summary>
    /// The vector's components serve as separate per-axis steps.
    /// </summary>
    [Function(Binary.Multiple)]
    public static Point3d Multiple(Point3d x, Vector3d y)
    {
      return Multiple(x, new Point3d(y));
    }

    [Function(Binary.Multiple)]
    public static Vector3d Multiple(Vector3d x, Vector3d y)
    {
      return new Vector3d(Multiple(x.X, y.X), Multiple(x.Y, y.Y), Multiple(x.Z, y.Z));
    }
    [Function(Binary.Multiple)]
    public static Vector3d Multiple(Vector3d x, Point3d y)
    {
      return Multiple(x, new Vector3d(y));
    }
    #endregion
    #endregion
    #region Helpers

    /// <summary>
    /// Marks a method as implementing an Operation. AllowMultiple lets one method carry several
    /// tags.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class OperatorAttribute : Attribute
    {
      public Operation Operator { get; }

      public OperatorAttribute(Operation op)
      {
        this.Operator = op;
      }
    }

    /// <summary>
    /// Arity records which constructor ran, and so which one of Unary, Binary or Ternary is
    /// meaningful. The other two keep their enum default, so readers should check Arity before
    /// reading them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class FunctionAttribute : Attribute
    {
      public Unary Unary { get; }
      public Binary Binary { get; }
      public Ternary Ternary { get; }
      public int Arity { get; }

      public FunctionAttribute(Unary fn)
      {
        this.Arity = 1;
        this.Unary = fn;
      }

      public FunctionAttribute(Binary fn)
      {
        this.Arity = 2;
        this.Binary = fn;
      }
      public FunctionAttribute(Ternary fn)
      {
        this.Arity = 3;
        this.Ternary = fn;
      }
    }

    /// <summary>
    /// Read-only queries over the lookup tables _op2, _fn1, _fn2 and _fn3, each indexed by casting
    /// the enum value to int.
    /// </summary>
    public static class Details
    {
      /// <summary>
      /// Adds up the overload counts of every table in each selected family; passing all false
      /// returns 0.
      /// </summary>
      public static int Count(bool includeOperators, bool includeUnary, bool includeBinary, bool includeTernary)
      {
        var count = 0;

        if (includeOperators)
        {
          foreach (var collection in _op2)
            count += collection.Count;
        }
        if (includeUnary)
        {
          foreach (var collection in _fn1)
            count += collection.Count;
        }
        if (includeBinary)
        {
          foreach (var collection in _fn2)
            count += collection.Count;
        }
        if (includeTernary)
        {
          foreach (var collection in _fn3)
            count += collection.Count;
        }

        return count;
      }

      /// <summary>
      /// The enum is cast to int to select its own table, so the enum values must line up with
      /// table positions.
      /// </summary>
      public static int Count(Operation op)
      {
        return _op2[(int)op].Count;
      }
      public static int Count(Unary fn)
      {
        return _fn1[(int)fn].Count;
      }
      public static int Count(Binary fn)
      {
        return _fn2[(int)fn].Count;
      }
      public static int Count(Ternary fn)
      {
        return _fn3[(int)fn].Count;
      }

      /// <summary>
      /// Lazy: formatting runs only while the caller enumerates. Each operand-type pair is named in
      /// lower case, singular and without an article, then placed into the template from
      /// Format(op).
      /// </summary>
      public static IEnumerable<string> OperatorSignatures(Operation op)
      {
        foreach (var type in Op(op).All)
        {
          yield return string.Format(Format(op),
            Naming.Format(type.Item1, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower),
            Naming.Format(type.Item2, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower));
        }
      }

      /// <summary>
      /// Returns null rather than throwing when no overload matches the operand types, so callers
      /// must check the result.
      /// </summary>
      public static Delegate Find(Operation op, Type a, Type b)
      {
        return _op2[(int)op].TryGet(a, b, out var cb) ? cb : null;
      }
      public static Delegate Find(Unary fn, Type a)
      {
        return _fn1[(int)fn].TryGet(a, out var cb) ? cb : null;
      }
      public static Delegate Find(Binary fn, Type a, Type b)
      {
        return _fn2[(int)fn].TryGet(a, b, out var cb) ? cb : null;
      }
      /// <summary>
      /// A ternary lookup needs all three operand types to match one registered overload.
      /// </summary>
      public static Delegate Find(Ternary fn, Type a, Type b, Type c)
      {
        return _fn3[(int)fn].TryGet(a, b, c, out var cb) ? cb : null;
      }
    }
    #endregion
  }
}
