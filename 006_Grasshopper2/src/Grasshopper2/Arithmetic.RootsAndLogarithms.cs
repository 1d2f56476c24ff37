/*
 * Provides absolute value, sign, square and cube roots, exponentials, natural and base-2 and
 * base-10 logarithms, a general logarithm and integer-exponent powers for integers, big integers,
 * doubles, angles, intervals, complex numbers, points, vectors, functions and fields. Every method
 * carries a Function attribute naming the unary or binary operator it implements. Integer and
 * big-integer inputs widen to double, and integer log bases and pow exponents widen to double and
 * forward to the double overloads. Angles are transformed in their own unit family, vectors keep
 * their direction and transform only their length, and points are handled as vectors from the
 * origin. Function and field inputs are wrapped in deferred objects; abs and sign first fold
 * constant inputs directly.
 */
using System;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;

using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions.Standard;
using System.Numerics;

namespace Grasshopper2
{
  // all basic math arithmetic operations.
  public static partial class Arithmetic
  {
#region unary operators
    #region abs
    /* absolute values */
    [Function(Unary.Abs)]
    public static Angle Abs(Angle x)
    {
      // The kind picks the unit the magnitude is taken in, so the result is rebuilt in a matching
      // unit family; for example, -30 degrees becomes 30 degrees, and -0.25 turns becomes 0.25
      // turns.
      switch(x.Kind)
      {
        case AngleKind.Degree:
        case AngleKind.Grade: return Angle.FromDegrees(Math.Abs(x.Degrees));
        case AngleKind.Seximal: return Angle.FromSeximal(Math.Abs(x.Degrees));
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Math.Abs(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Math.Abs(x.Turns));
        default: return Angle.FromDegrees(Math.Abs(x.Degrees));
      }
    }
    /// <summary>
    /// Returns the complex magnitude as a plain double, so 3+4i gives 5 and the complex type is
    /// dropped.
    /// </summary>
    [Function(Unary.Abs)]
    public static double Abs(Complex x) { return Complex.Abs(x); }
    /// <summary>
    /// Each endpoint is taken separately, so [-3, 2] becomes [3, 2]: the endpoints swap order and 0
    /// is no longer inside.
    /// </summary>
    [Function(Unary.Abs)]
    public static Interval Abs(Interval x) { return new Interval(Math.Abs(x.T0), Math.Abs(x.T1)); }

    /// <summary>
    /// Component-wise, so (-1, 2, -3) becomes (1, 2, 3).
    /// </summary>
    [Function(Unary.Abs)]
    public static Point3d Abs(Point3d x) { return new Point3d(Math.Abs(x.X), Math.Abs(x.Y), Math.Abs(x.Z)); }
    [Function(Unary.Abs)]
    public static Vector3d Abs(Vector3d x) { return new Vector3d(Math.Abs(x.X), Math.Abs(x.Y), Math.Abs(x.Z)); }
    [Function(Unary.Abs)]
    public static Function Abs(Function x)
    {
      // A scalar function has the same value everywhere, so sampling it at 0 is enough. A
      // non-negative constant returns the same instance. A negative one returns a double, which
      // becomes a Function through the return type's implicit conversion.
      if(x is ScalarFunction constant)
      {
        double value = constant.Y(0);
        if(value >= 0) { return x; }
        return Math.Abs(value);
      }
      // A linear function with zero slope is a constant B and gets the same shortcut; any other
      // linear function falls through to the general wrapper.
      if(x is LinearFunction linear)
      {
        if(linear.A.Equals(0))
        {
          if(linear.B >= 0) { return x; }
          return Math.Abs(linear.B);
        }
      }
      return new AbsoluteFunction(x, 0);
    }
    [Function(Unary.Abs)]
    public static Field Abs(Field x)
    {
      // Constant fields are folded the same way: a non-negative scalar returns the input itself
      // and a negative one returns its magnitude.
      if(x is ConstantScalarField constant)
      {
        if(constant.Constant >= 0) { return x; }
        return Math.Abs(constant.Constant);
      }
      if(x is ConstantVectorField vector)
      {
        // The input is returned unchanged only when all three components are non-negative.
        // Otherwise the component-wise absolute vector is returned and converted to a Field
        // through the return type.
        if(vector.Constant.X >= 0)
        {
          if(vector.Constant.Y >= 0)
          {
            if (vector.Constant.Z >= 0) { return x; }
          }
        }
        return Arithmetic.Abs(vector.Constant);
      }
      // Any other field is wrapped, so the absolute value is only worked out when the field is
      // evaluated.
      return new AbsoluteField(x);
    }
    #endregion
    #region sign
    /* signs */
    [Function(Unary.Sign)]
    public static int Sign(int x) { return Math.Sign(x); }
    [Function(Unary.Sign)]
    public static int Sign(BigInteger x)
    {
      // Comparisons against zero give -1, 0 or 1, matching the int and double overloads.
      if(x == BigInteger.Zero) { return 0; }
      if(x > 0) { return 1; }
      return -1;
    }
    [Function(Unary.Sign)]
    public static int Sign(double x) { return Math.Sign(x); }
    /// <summary>
    /// The sign of an angle is the same in every unit, so degrees stand in for all kinds.
    /// </summary>
    [Function(Unary.Sign)]
    public static int Sign(Angle x) { return Math.Sign(x.Degrees); }
    /// <summary>
    /// Uses the sign of the interval's length, so an increasing interval gives 1, a reversed one
    /// such as [5, 2] gives -1 and a singleton gives 0.
    /// </summary>
    [Function(Unary.Sign)]
    public static int Sign(Interval x) { return Math.Sign(x.Length); }
    /// <summary>
    /// Only the real part counts, so 0+5i gives 0 and -1+5i gives -1.
    /// </summary>
    [Function(Unary.Sign)]
    public static int Sign(Complex x) { return Math.Sign(x.Real); }
    [Function(Unary.Sign)]
    public static int Sign(Point3d x) { return Math.Sign(x.Z); }
    /// <summary>
    /// Only the Z component counts, as with points.
    /// </summary>
    [Function(Unary.Sign)]
    public static int Sign(Vector3d x) { return Math.Sign(x.Z); }
    [Function(Unary.Sign)]
    public static Function Sign(Function x)
    {
      // A constant function folds to a constant of its sign, and anything else is wrapped in a
      // SignFunction.
      if(x is ConstantFunction constant) { return new ConstantFunction(Math.Sign(constant.Constant)); }
      return new SignFunction(x);
    }
    [Function(Unary.Sign)]
    public static Field Sign(Field x)
    {
      // A constant scalar field folds to a constant of its sign, and other fields are wrapped in a
      // SignField.
      if(x is ConstantScalarField constant) { return new ConstantScalarField(Math.Sign(constant.Constant)); }
      return new SignField(x);
    }
    #endregion
    #region sqrt
    /* square roots */
    [Function(Unary.Sqrt)]
    public static double Sqrt(int x) { return Math.Sqrt(x); }
    /// <summary>
    /// Values beyond double range become infinity after the cast.
    /// </summary>
    [Function(Unary.Sqrt)]
    public static double Sqrt(BigInteger x) { return Sqrt((double)x); }
    /// <summary>
    /// Negative inputs give NaN.
    /// </summary>
    [Function(Unary.Sqrt)]
    public static double Sqrt(double x) { return Math.Sqrt(x); }
    [Function(Unary.Sqrt)]
    public static Angle Sqrt(Angle x)
    {
      // The result depends on the unit: 4 turns gives 2 turns, while the same angle in degrees
      // (1440) gives about 37.95 degrees. Degree, Grade, Seximal and any other kind fall to the
      // default branch.
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Sqrt(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Sqrt(x.Turns));
        default: return Angle.FromDegrees(Sqrt(x.Degrees));
      }
    }
    /// <summary>
    /// Each endpoint is rooted on its own, so a negative endpoint yields NaN.
    /// </summary>
    [Function(Unary.Sqrt)]
    public static Interval Sqrt(Interval x) { return new Interval(Sqrt(x.T0), Sqrt(x.T1)); }
    [Function(Unary.Sqrt)]
    public static Complex Sqrt(Complex x) { return Complex.Sqrt(x); }
    /// <summary>
    /// The point's offset from the origin is treated as a vector.
    /// </summary>
    [Function(Unary.Sqrt)]
    public static Point3d Sqrt(Point3d x) { return Point3d.Origin + Sqrt(new Vector3d(x)); }
    [Function(Unary.Sqrt)]
    public static Vector3d Sqrt(Vector3d x)
    {
      // Only the length is transformed and the direction is kept: (0, 3, 4) has length 5, becomes
      // (0, 0.6, 0.8) after unitizing, and is scaled by √5 ≈ 2.236. A zero vector is returned as
      // it is, because it has no direction to unitize.
      double length = x.Length;
      if (length.Equals(0)) { return x; }
      // Vector3d is a struct, so Unitize changes only this local copy and not the caller's vector.
      x.Unitize();
      return x * Sqrt(length);
    }
    /// <summary>
    /// Function and field roots are deferred through the generic unary wrappers, tagged with the
    /// operator to apply.
    /// </summary>
    [Function(Unary.Sqrt)]
    public static Function Sqrt(Function x) { return new UnaryArithmeticFunction(x, Unary.Sqrt); }

    [Function(Unary.Sqrt)]
    public static Field Sqrt(Field x) { return new UnaryArithmeticField(x, Unary.Sqrt); }
    #endregion
    #region cbrt
    /* cube roots */
    [Function(Unary.Cbrt)]
    public static double Cbrt(int x) { return Cbrt((double)x); }
    [Function(Unary.Cbrt)]
    public static double Cbrt(BigInteger x) { return Cbrt((double)x); }
    /// <summary>
    /// Math.Pow gives NaN for any negative base with a fractional exponent, so negatives take the
    /// root of their magnitude: Cbrt(-8) is -2.
    /// </summary>
    [Function(Unary.Cbrt)]
    public static double Cbrt(double x) { return x < 0 ? -Math.Pow(-x, 1 / 3.0) : Math.Pow(x, 1 / 3.0); }
    [Function(Unary.Cbrt)]
    public static Angle Cbrt(Angle x)
    {
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Cbrt(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Cbrt(x.Turns));
        default: return Angle.FromDegrees(Cbrt(x.Degrees));
      }
    }
    [Function(Unary.Cbrt)]
    public static Complex Cbrt(Complex x) { return Complex.Pow(x, 1.0 / 3.0); }
    /// <summary>
    /// Cbrt is odd and monotonic, so mapping each endpoint keeps the interval's order, including
    /// across zero.
    /// </summary>
    [Function(Unary.Cbrt)]
    public static Interval Cbrt(Interval x) { return new Interval(Cbrt(x.T0), Cbrt(x.T1)); }
    [Function(Unary.Cbrt)]
    public static Point3d Cbrt(Point3d x) { return Point3d.Origin + Cbrt(new Vector3d(x)); }
    [Function(Unary.Cbrt)]
    public static Vector3d Cbrt(Vector3d x)
    {
      double length = x.Length;
      // Same length-scaling scheme as Sqrt; cube roots of negative lengths never arise here,
      // because a length is at least zero.
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Cbrt(length);
    }
    [Function(Unary.Cbrt)]
    public static Function Cbrt(Function x) { return new UnaryArithmeticFunction(x, Unary.Cbrt); }

    [Function(Unary.Cbrt)]
    public static Field Cbrt(Field x) { return new UnaryArithmeticField(x, Unary.Cbrt); }
    #endregion
    #region exp
    /* standard exponentials */
    [Function(Unary.Exp)]
    public static double Exp(int x) { return Exp((double)x); }
    [Function(Unary.Exp)]
    public static double Exp(BigInteger x) { return Exp((double)x); }
    [Function(Unary.Exp)]
    public static double Exp(double x) { return Math.Exp(x); }
    [Function(Unary.Exp)]
    public static Angle Exp(Angle x)
    {
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Exp(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Exp(x.Turns));
        default: return Angle.FromDegrees(Exp(x.Degrees));
      }
    }
    [Function(Unary.Exp)]
    public static Complex Exp(Complex x) { return Complex.Exp(x); }
    [Function(Unary.Exp)]
    public static Interval Exp(Interval x) { return new Interval(Exp(x.T0), Exp(x.T1)); }
    [Function(Unary.Exp)]
    public static Point3d Exp(Point3d x) { return Point3d.Origin + Exp(new Vector3d(x)); }
    [Function(Unary.Exp)]
    public static Vector3d Exp(Vector3d x)
    {
      double length = x.Length;
      // A zero vector comes back unchanged rather than being given length e^0 = 1, because it has
      // no direction to scale.
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Exp(length);
    }
    [Function(Unary.Exp)]
    public static Function Exp(Function x) { return new UnaryArithmeticFunction(x, Unary.Exp); }

    [Function(Unary.Exp)]
    public static Field Exp(Field x) { return new UnaryArithmeticField(x, Unary.Exp); }
    #endregion

    #region log
    /* natural log */
    [Function(Unary.Log)]
    public static double Log(int x) { return Log((double)x); }
    [Function(Unary.Log)]
    public static double Log(BigInteger x) { return Log((double)x); }
    [Function(Unary.Log)]
    public static double Log(double x) { return Math.Log(x); }
    [Function(Unary.Log)]
    public static Angle Log(Angle x)
    {
      // As with the roots, exp of an angle is taken in its unit family, so the result differs
      // between units for the same physical angle.
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Log(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Log(x.Turns));
        default: return Angle.FromDegrees(Log(x.Degrees));
      }
    }
    [Function(Unary.Log)]
    public static Complex Log(Complex x) { return Complex.Log(x); }
    [Function(Unary.Log)]
    public static Interval Log(Interval x) { return new Interval(Log(x.T0), Log(x.T1)); }
    [Function(Unary.Log)]
    public static Point3d Log(Point3d x) { return Point3d.Origin + Log(new Vector3d(x)); }
    [Function(Unary.Log)]
    public static Vector3d Log(Vector3d x)
    {
      // Lengths below 1 have negative logarithms, so the vector flips: a unit-half vector (length
      // 0.5) becomes about 0.693 long, pointing the opposite way. A length of exactly 1 gives a
      // zero vector.
      double length = x.Length;
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Log(length);
    }
    [Function(Unary.Log)]
    public static Function Log(Function x) { return new UnaryArithmeticFunction(x, Unary.Log); }

    [Function(Unary.Log)]
    public static Field Log(Field x) { return new UnaryArithmeticField(x, Unary.Log); }
    #endregion
    #region log2
    /* log base 2*/
    [Function(Unary.Log2)]
    public static double Log2(int x) { return Log2((double)x); }
    [Function(Unary.Log2)]
    public static double Log2(BigInteger x) { return Log2((double)x); }
    /// <summary>
    /// Goes through the two-argument Math.Log, so Log2(8) is 3 and negative input gives NaN.
    /// </summary>
    [Function(Unary.Log2)]
    public static double Log2(double x) { return Math.Log(x, 2); }
    [Function(Unary.Log2)]
    public static Angle Log2(Angle x)
    {
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Log2(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Log2(x.Turns));
        default: return Angle.FromDegrees(Log2(x.Degrees));
      }
    }
    /// <summary>
    /// The principal complex logarithm divided by ln 2.
    /// </summary>
    [Function(Unary.Log2)]
    public static Complex Log2(Complex x) { return Complex.Log(x, 2); }
    [Function(Unary.Log2)]
    public static Interval Log2(Interval x) { return new Interval(Log2(x.T0), Log2(x.T1)); }
    [Function(Unary.Log2)]
    public static Point3d Log2(Point3d x) { return Point3d.Origin + Log2(new Vector3d(x)); }
    [Function(Unary.Log2)]
    public static Vector3d Log2(Vector3d x)
    {
      double length = x.Length;
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Log2(length);
    }
    [Function(Unary.Log2)]
    public static Function Log2(Function x) { return new UnaryArithmeticFunction(x, Unary.Log2); }

    [Function(Unary.Log2)]
    public static Field Log2(Field x) { return new UnaryArithmeticField(x, Unary.Log2); }
    #endregion
    #region log10
    /* log base 10 */
    [Function(Unary.Log10)]
    public static double Log10(int x) { return Log10((double)x); }
    [Function(Unary.Log10)]
    public static double Log10(BigInteger x) { return Log10((double)x); }
    [Function(Unary.Log10)]
    public static double Log10(double x) { return Math.Log10(x); }
    [Function(Unary.Log10)]
    public static Angle Log10(Angle x)
    {
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Log10(x.Radians));
        case AngleKind.Turn: return Angle.FromTurns(Log10(x.Turns));
        default: return Angle.FromDegrees(Log10(x.Degrees));
      }
    }
    [Function(Unary.Log10)]
    public static Complex Log10(Complex x) { return Complex.Log10(x); }
    /// <summary>
    /// Each endpoint is logged separately; a zero endpoint gives negative infinity and a negative
    /// one gives NaN.
    /// </summary>
    [Function(Unary.Log10)]
    public static Interval Log10(Interval x) { return new Interval(Log10(x.T0), Log10(x.T1)); }
    [Function(Unary.Log10)]
    public static Point3d Log10(Point3d x) { return Point3d.Origin + Log10(new Vector3d(x)); }
    [Function(Unary.Log10)]
    public static Vector3d Log10(Vector3d x)
    {
      double length = x.Length;
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Log10(length);
    }
    [Function(Unary.Log10)]
    public static Function Log10(Function x) { return new UnaryArithmeticFunction(x, Unary.Log10); }

    [Function(Unary.Log10)]
    public static Field Log10(Field x) { return new UnaryArithmeticField(x, Unary.Log10); }
    #endregion
#endregion

#region Binary operators
    #region log (below)
    /* general log operation */
    [Function(Binary.Log)]
    public static double Log(int x, int @base) { return Log(x, (double)@base); }
    /// <summary>
    /// Overloads with an integer base widen the base to double and forward to the double-base
    /// overloads below.
    /// </summary>
    [Function(Binary.Log)]
    public static double Log(BigInteger x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static double Log(double x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Angle Log(Angle x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Complex Log(Complex x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Interval Log(Interval x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Point3d Log(Point3d x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Vector3d Log(Vector3d x, int @base) { return Log(x, (double)@base); }
    [Function(Binary.Log)]
    public static Function Log(Function x, int @base) { return Log(x, (double)@base); }

    [Function(Binary.Log)]
    public static Field Log(Field x, int @base) { return Log(x, (double)@base); }
    #endregion

    #region log
    /* general log operation */
    [Function(Binary.Log)]
    public static double Log(int x, double @base) { return Log((double)x, @base); }
    [Function(Binary.Log)]
    public static double Log(BigInteger x, double @base) { return Log((double)x, @base); }
    /// <summary>
    /// Math.Log(8, 2) is 3. A base of 1, a base at or below zero or a non-positive x give NaN or
    /// infinity rather than throwing.
    /// </summary>
    [Function(Binary.Log)]
    public static double Log(double x, double @base) { return Math.Log(x, @base); }
    [Function(Binary.Log)]
    public static Angle Log(Angle x, double @base)
    {
      // The base applies to the angle's numeric value in its unit family, the same as for the
      // unary logarithms.
      switch (x.Kind)
      {
        case AngleKind.Radian:
        case AngleKind.Spread: return Angle.FromRadians(Log(x.Radians, @base));
        case AngleKind.Turn: return Angle.FromTurns(Log(x.Turns, @base));
        default: return Angle.FromDegrees(Log(x.Degrees, @base));
      }
    }
    [Function(Binary.Log)]
    public static Complex Log(Complex x, double @base) { return Complex.Log(x, @base); }
    [Function(Binary.Log)]
    public static Interval Log(Interval x, double @base) { return new Interval(Log(x.T0, @base), Log(x.T1, @base)); }
    [Function(Binary.Log)]
    public static Point3d Log(Point3d x, double @base) { return Point3d.Origin + Log(new Vector3d(x), @base); }
    [Function(Binary.Log)]
    public static Vector3d Log(Vector3d x, double @base)
    {
      double length = x.Length;
      // Same length scaling as the unary logarithms, with the custom base applied to the length.
      if (length.Equals(0)) { return x; }
      x.Unitize();
      return x * Log(length, @base);
    }
    [Function(Binary.Log)]
    public static Function Log(Function x, double @base)
    {
      // Unlike the unary logarithms, the arbitrary base is carried by a LogarithmFunction and
      // combined with x in a ChainFunction, instead of being tagged on a unary wrapper.
      return new ChainFunction(new LogarithmFunction(@base, 0, 1), x);
    }
    [Function(Binary.Log)]
    public static Field Log(Field x, double @base)
    {
      // For fields, the input field and a base-specific LogarithmFunction are combined in a
      // FunctionField, so the logarithm is applied when the field is evaluated.
      return new FunctionField(x, new LogarithmFunction(@base, 0, 1));
    }
    #endregion
    #region pow
    /* exponentiation */
    [Function(Binary.Pow)]
    public static double Pow(double x, int exponent) { return Pow(x, (double)exponent); }
    /// <summary>
    /// Integer exponents widen to double and forward to the double-exponent Pow overloads, so every
    /// exponent type takes one code path.
    /// </summary>
    [Function(Binary.Pow)]
    public static Angle Pow(Angle x, int exponent) { return Pow(x, (double)exponent); }
    [Function(Binary.Pow)]
    public static Complex Pow(Complex x, int exponent) { return Pow(x, (double)exponent); }
    [Function(Binary.Pow)]
    public static Interval Pow(Interval x, int exponent) { return Pow(x, (double)exponent); }
    [Function(Binary.Pow)]
    public static Point3d Pow(Point3d x, int exponent) { return Pow(x, (double)exponent); }
    #endregion
#endregion
  }
}
