using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using static Grasshopper2.Prose;
using Rhino.Geometry;
using BigInteger = System.Numerics.BigInteger;
using Complex = System.Numerics.Complex;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Utility class for expression methods.<br/>
  /// If you find yourself referring to this class directly, it's likely a mistake;
  /// method expressions are recompiled in "dynamic" code and will not find these methods directly.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public static class Methods
  {
    /// <summary>
    /// Converts an arbitrary object (mostly <see cref="ExpressionAtom.Literal"/> values) into a double value.<br/>
    /// Complex values with non-zero imaginary parts do not convert.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="MessageException">This exception is thrown if the value could not be converted into a double.</exception>
    private static double ToDouble(object value)
    {
      // Null is treated as zero, so a missing argument behaves like 0 and does not raise an error.
      if (value == null)
        return 0.0;
      if (value is double)
        return (double) value;
      if (value is float)
        return (float) value;
      if (value is decimal)
        return (double) (decimal) value;
      if (value is int)
        return (int) value;
      if (value is long)
        return (long) value;
      if (value is BigInteger)
        return (double) (BigInteger) value;
      // A Complex value with a non-zero imaginary part does not return here. It falls through to
      // the non-numeric error below.
      if (value is Complex)
      {
        Complex complex = (Complex) value;
        if (complex.Imaginary.Equals(0))
          return complex.Real;
      }
      // Every type not matched above ends here, including strings and geometry.
      string singular = Naming.Format(value.GetType(), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
      throw new MessageException("Non-Numeric Data", singular + " are not numeric.");
    }
    /// <summary>
    /// Converts an arbitrary object (mostly <see cref="ExpressionAtom.Literal"/> values) into an Int32 value.<br/>
    /// Complex values with non-zero imaginary parts do not convert.<br/>
    /// Values that do not fit in int32 don't either.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="MessageException">This exception is thrown if the value could not be converted into an integer.</exception>
    /// <exception cref="OverflowException">This exception is thrown if the value is too large to fit into an Int32.</exception>
    /// <exception cref="InvalidCastException">This exception is thrown if the value could not be represented as an integer.</exception>
    private static int ToInteger(object value)
    {
      if (value == null)
        return 0;
      if (value is int)
        return (int) value;
      if (value is long)
      {
        long num = (long) value;
        if (num >= int.MinValue && num <= int.MaxValue)
          return (int) num;
        throw new OverflowException("Number is too large for a 32-bit integer");
      }
      if (value is BigInteger)
      {
        BigInteger bigInteger = (BigInteger) value;
        if (bigInteger >= int.MinValue && bigInteger <= int.MaxValue)
          return (int) bigInteger;
        throw new OverflowException("Number is too large for a 32-bit integer");
      }
      // Float and Complex values are not returned here. They are rewritten into a double and then
      // drop through to the double branch below, so that branch must stay after these two.
      if (value is float)
        value = (double) (float) value;
      if (value is Complex)
      {
        Complex complex = (Complex) value;
        if (!complex.Imaginary.Equals(0))
          throw new InvalidCastException("Complex numbers with imaginary parts cannot be converted into integers.");
        // Only the real part remains once the imaginary part is known to be zero. It is then
        // checked for range and for a fractional part like any other double.
        value = complex.Real;
      }
      if (value is double)
      {
        double num = (double) value;
        // The range check runs before the integer test, so a value such as 3e10 reports an
        // overflow and not a decimal-part error.
        if (num < int.MinValue || num > int.MaxValue)
          throw new OverflowException("Number is too large for a 32-bit integer");
        if (num.IsInteger32())
          return (int) num;
        throw new InvalidCastException("Numbers with decimal parts cannot be converted into integers.");
      }
      if (value is decimal)
      {
        decimal num = (decimal) value;
        // The range is checked before truncating, so the final cast to int cannot overflow.
        if (num < int.MinValue || num > int.MaxValue)
          throw new OverflowException("Number is too large for a 32-bit integer");
        decimal truncated = decimal.Truncate(num);
        // A value such as 2.5m truncates to 2, which differs from the input, so it is rejected
        // instead of being silently rounded.
        if (truncated != num)
          throw new InvalidCastException("Numbers with decimal parts cannot be converted into integers.");
        return (int) truncated;
      }
      string singular = Naming.Format(value.GetType(), GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Lower);
      throw new MessageException("Non-Numeric Data", singular + " are not numeric.");
    }

    #region INTERNAL

    /// <summary>
    /// Summation method call for generic expressions.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static object Sum(params object[] args)
    {
      // Both a null and an empty argument list give null, not zero. A single argument is returned
      // unchanged.
      if (args.IsNullOrEmpty()) return null;
      object accumulate = args[0];
      // This is a left fold, so (a + b) + c is computed in argument order. That matters when
      // Arithmetic.Apply is not commutative for the operand types involved.
      for (int i = 1; i < args.Length; i++)
        accumulate = Arithmetic.Apply(Arithmetic.Operation.Add, accumulate, args[i]);
      return accumulate;
    }

    /// <summary>
    /// Product method call for generic expressions.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static object Prod(params object[] args)
    {
      // As with Sum, an empty list gives null rather than one, and a single argument is returned
      // as is.
      if (args.IsNullOrEmpty()) return null;
      object accumulate = args[0];
      for (int i = 1; i < args.Length; i++)
        accumulate = Arithmetic.Apply(Arithmetic.Operation.Mul, accumulate, args[i]);
      return accumulate;
    }

    /// <summary>
    /// Subtraction method call for generic expressions.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static object Subtract(object a, object b)
    {
      return Arithmetic.Apply(Arithmetic.Operation.Sub, a, b);
    }

    /// <summary>
    /// Division method call for generic expressions.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static object Divide(object a, object b)
    {
      return Arithmetic.Apply(Arithmetic.Operation.Div, a, b);
    }

    /// <summary>
    /// Power method call for generic expressions.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static object Raise(object a, object b)
    {
      return Arithmetic.Apply(Arithmetic.Binary.Pow, a, b);
    }

    #endregion

    /// <summary>Creates a complex number from its real and imaginary parts.</summary>
    /// <param name="real"></param>
    /// <param name="imaginary"></param>
    /// <returns></returns>
    public static Complex Complex(object real, object imaginary)
    {
      double r = ToDouble(real);
      double i = ToDouble(imaginary);
      return new Complex(r, i);
    }

    /// <summary>Creates a point from its coordinates.</summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static Point3d Point(params object[] c)
    {
      // Missing trailing coordinates default to zero. For example, Point(1, 2) gives (1, 2, 0).
      // More than three coordinates throw.
      if (c.Length == 0) return Point3d.Origin;
      if (c.Length == 1) return new Point3d(ToDouble(c[0]), 0, 0);
      if (c.Length == 2) return new Point3d(ToDouble(c[0]), ToDouble(c[1]), 0);
      if (c.Length == 3) return new Point3d(ToDouble(c[0]), ToDouble(c[1]), ToDouble(c[2]));
      throw new ArgumentException("Too many coordinates for a 3d point.");
    }

    /// <summary>Creates a vector from its components.</summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static Vector3d Vector(params object[] c)
    {
      // Missing trailing components default to zero, the same as in Point.
      if (c.Length == 0) return Vector3d.Zero;
      if (c.Length == 1) return new Vector3d(ToDouble(c[0]), 0, 0);
      if (c.Length == 2) return new Vector3d(ToDouble(c[0]), ToDouble(c[1]), 0);
      if (c.Length == 3) return new Vector3d(ToDouble(c[0]), ToDouble(c[1]), ToDouble(c[2]));
      throw new ArgumentException("Too many coordinates for a 3d vector.");
    }

    /// <summary>Computes the dot-product of two vectors.</summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public static object DotProduct(object left, object right)
    {
      // Anything other than two Vector3d values yields null instead of throwing. For vectors, the
      // * operator gives the scalar dot product.
      if (left is Vector3d l)
        if (right is Vector3d r)
          return l * r;
      return null;
    }

    /// <summary>Computes the cross-product of two vectors.</summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public static object CrossProduct(object left, object right)
    {
      // Non-vector operands yield null instead of an error.
      if (left is Vector3d l)
        if (right is Vector3d r)
          return Vector3d.CrossProduct(l, r);
      return null;
    }

    /// <summary>Computes the factorial <c>n!</c> of a number <c>n</c>.</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static object Factorial(object value)
    {
      if (value == null)
        return null;
      // A BigInteger that fits in Int32 is narrowed so that it takes the integer path below. A
      // larger one keeps the BigInteger type and reaches the failure at the end.
      if (value is BigInteger bigInteger)
      {
        if (bigInteger >= int.MinValue) if (bigInteger <= int.MaxValue)
            value = (int) bigInteger;
      }
      if (value is int i)
      {
        if (i < 0)
          throw new MessageException("Invalid Argument", "Factorials of negative integers are not defined.");
        // The one-million cap bounds the cost of the exact BigInteger computation.
        if (i > 1_000_000)
          throw new MessageException("Excessive Argument", "Factorials are not supported for numbers bigger than one million.");
        if (i == 0 || i == 1)
          return 1;
        // The exact result is computed without cancellation and then passed through Simplify.
        return Maths.Factorial(i, CancellationToken.None).Simplify();
      }
      // Non-integer doubles use Gamma(d + 1), which matches n! at whole numbers. For example, 3.0
      // gives Gamma(4) = 6.
      if (value is double d)
        return Maths.Gamma(d + 1);
      string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
      throw new MessageException("Factorial Failure", "Factorial is not defined for " + singular + ".");
    }

    /// <summary>Computes the absolute value of a number or a geometric value.<br/>
    /// This is an alias to the <c>Abs</c> function.</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception">When the value is not a number or convertible into a number.</exception>
    public static object Absolute(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        case int i: return Math.Abs(i);
        case double d: return Math.Abs(d);
        case BigInteger b: return BigInteger.Abs(b);
        // For a Complex value the absolute value is taken part by part, not as the modulus. For
        // example, (-3, -4) gives (3, 4).
        case Complex c: return new Complex(Math.Abs(c.Real), Math.Abs(c.Imaginary));
        case Point3d p: return new Point3d(Math.Abs(p.X), Math.Abs(p.Y), Math.Abs(p.Z));
        case Vector3d v: return new Vector3d(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        // Functions and fields are wrapped lazily rather than evaluated here.
        case Function f: return new AbsoluteFunction(f, new ScalarFunction(0));
        case Field f: return new AbsoluteField(f);
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Absolute is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the absolute value of a number or a geometric value.</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception">When the value is not a number or convertible into a number.</exception>
    public static object Abzolute(object value)
    {
      // Only fields get the alternative wrapper. Every other value behaves exactly as in Absolute.
      if (value is Field f)
        return new AbzoluteField(f);
      return Absolute(value);
    }

    /// <summary>Rounds a number (or a geometric value) to an integer.</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static object Round(object value)
    {
      return Round(value, 0);
    }

    /// <summary>Rounds a number (or a geometric value) to a number of decimal digits. The <paramref name="decimals"/> parameter is clipped between 0 and 16.</summary>
    /// <param name="value"></param>
    /// <param name="decimals"></param>
    /// <returns></returns>
    public static object Round(object value, object decimals)
    {
      if (value == null)
        return null;

      // Decimals outside 0..16 are clipped rather than rejected. The value must still convert to a
      // whole integer, or ToInteger throws.
      int d = ToInteger(decimals).Clip(0, 16);
      // Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3, instead of the banker's
      // rounding that Math.Round uses by default.
      MidpointRounding m = MidpointRounding.AwayFromZero;
      switch (value)
      {
        // Integer values are already whole, so they are returned unchanged whatever the digit
        // count.
        case int i: return i;
        case BigInteger b: return b.Simplify();
        case double r: return Math.Round(r, d, m);
        case Complex c: return new Complex(Math.Round(c.Real, d, m), Math.Round(c.Imaginary, d, m));
        case Point3d p: return new Point3d(Math.Round(p.X, d, m), Math.Round(p.Y, d, m), Math.Round(p.Z, d, m));
        case Vector3d v: return new Vector3d(Math.Round(v.X, d, m), Math.Round(v.Y, d, m), Math.Round(v.Z, d, m));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Rounding is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the ceiling <c>ceil(v)</c> for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Ceiling(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        // Integer types are already whole, so the ceiling returns them unchanged.
        case int i: return i;
        case BigInteger b: return b;
        case double r: return Math.Ceiling(r);
        case Complex c: return new Complex(Math.Ceiling(c.Real), Math.Ceiling(c.Imaginary));
        case Point3d p: return new Point3d(Math.Ceiling(p.X), Math.Ceiling(p.Y), Math.Ceiling(p.Z));
        case Vector3d v: return new Vector3d(Math.Ceiling(v.X), Math.Ceiling(v.Y), Math.Ceiling(v.Z));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Ceiling is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the floor <c>floor(v)</c> for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Floor(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        // Integer types are already whole, so the floor returns them unchanged.
        case int i: return i;
        case BigInteger b: return b;
        case double r: return Math.Floor(r);
        case Complex c: return new Complex(Math.Floor(c.Real), Math.Floor(c.Imaginary));
        case Point3d p: return new Point3d(Math.Floor(p.X), Math.Floor(p.Y), Math.Floor(p.Z));
        case Vector3d v: return new Vector3d(Math.Floor(v.X), Math.Floor(v.Y), Math.Floor(v.Z));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Floor is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the natural logarithm ln(v) for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Log(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        // Non-positive real inputs follow Math.Log, giving NaN or negative infinity rather than an
        // error. Point and vector coordinates are handled the same way, one at a time.
        case int i: return Math.Log(i);
        case double r: return Math.Log(r);
        // BigInteger.Log returns a double, so very large integers still produce a finite
        // logarithm.
        case BigInteger b: return BigInteger.Log(b);
        case Complex c: return System.Numerics.Complex.Log(c);
        case Point3d p: return new Point3d(Math.Log(p.X), Math.Log(p.Y), Math.Log(p.Z));
        case Vector3d v: return new Vector3d(Math.Log(v.X), Math.Log(v.Y), Math.Log(v.Z));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Natural logarithm is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the base-2 logarithm log₂(v) for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Log2(object value)
    {
      // This routes through the base-N overload with base 2. For example, 8 gives 3.
      return Log(value, 2.0);
    }

    /// <summary>Computes the base-10 logarithm log₁₀(v) for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Log10(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        case int i: return Math.Log10(i);
        case double r: return Math.Log10(r);
        case BigInteger b: return BigInteger.Log10(b);
        case Complex c: return System.Numerics.Complex.Log10(c);
        case Point3d p: return new Point3d(Math.Log10(p.X), Math.Log10(p.Y), Math.Log10(p.Z));
        case Vector3d v: return new Vector3d(Math.Log10(v.X), Math.Log10(v.Y), Math.Log10(v.Z));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Base-10 logarithm is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the base-N logarithm logₐ(v) for a number (or geometric value).</summary>
    /// <param name="value"></param>
    /// <param name="base"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Log(object value, object @base)
    {
      if (value == null)
        return null;

      // The base is converted once, before dispatch. A non-numeric base throws even when the value
      // itself is valid.
      double b = ToDouble(@base);

      switch (value)
      {
        case int i: return Math.Log(i, b);
        case double r: return Math.Log(r, b);
        case BigInteger bi: return BigInteger.Log(bi, b);
        case Complex c: return System.Numerics.Complex.Log(c, b);
        case Point3d p: return new Point3d(Math.Log(p.X, b), Math.Log(p.Y, b), Math.Log(p.Z, b));
        case Vector3d v: return new Vector3d(Math.Log(v.X, b), Math.Log(v.Y, b), Math.Log(v.Z, b));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Base-N logarithm is not defined for " + singular + ".");
      }
    }

    /// <summary>Computes the number <c>e</c> raised to the <c>v</c> power.</summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static object Exp(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        case int i: return Math.Exp(i);
        case double r: return Math.Exp(r);
        // The BigInteger is cast to double first, so very large values give positive infinity.
        case BigInteger b: return Math.Exp((double) b);
        case Complex c: return System.Numerics.Complex.Exp(c);
        case Point3d p: return new Point3d(Math.Exp(p.X), Math.Exp(p.Y), Math.Exp(p.Z));
        case Vector3d v: return new Vector3d(Math.Exp(v.X), Math.Exp(v.Y), Math.Exp(v.Z));
        default:
          string singular = Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
          throw new Exception("Natural exponent is not defined for " + singular + ".");
      }
    }

    /// <summary>Moves a shape along the Z axis.</summary>
    /// <param name="shape"></param>
    /// <param name="z"></param>
    /// <returns></returns>
    public static object Move(dynamic shape, double z)
    {
      // The shape is dynamic, so this call binds at run time to the Vector3d overload below.
      return Move(shape, new Vector3d(0, 0, z));
    }
    /// <summary>Moves a shape on the XY plane.</summary>
    /// <param name="shape"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public static object Move(dynamic shape, double x, double y)
    {
      return Move(shape, new Vector3d(x, y, 0));
    }
    /// <summary>Moves a shape in 3D-space.</summary>
    /// <param name="shape"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <returns></returns>
    public static object Move(dynamic shape, double x, double y, double z)
    {
      return Move(shape, new Vector3d(x, y, z));
    }
    /// <summary>Moves the shape along the specified translation relationship.</summary>
    /// <param name="shape"></param>
    /// <param name="motion"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Move(dynamic shape, Vector3d motion)
    {
      // All shape operations are delegated to the type assistant registered for the runtime type.
      // A type without one, or without transform support, gets the error below.
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.Translation(motion));
      throw new ExpressionMethodException("Values of {type} cannot be moved.", shape);
    }

    /// <summary>Scales a shape around an anchor point.</summary>
    /// <param name="shape"></param>
    /// <param name="anchor"></param>
    /// <param name="factor"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Scale(dynamic shape, Point3d anchor, double factor)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.Scale(anchor, factor));
      throw new ExpressionMethodException("Values of {type} cannot be scaled.", shape);
    }

    /// <summary>Projects a shape onto a plane.</summary>
    /// <param name="shape"></param>
    /// <param name="plane"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Project(dynamic shape, Plane plane)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.PlanarProjection(plane));
      throw new ExpressionMethodException("Values of {type} cannot be projected.", shape);
    }

    /// <summary>Rotates a shape with a center point around the Z axis.</summary>
    /// <param name="shape"></param>
    /// <param name="anchor"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Rotate(dynamic shape, Point3d anchor, double angle)
    {
      // The plain number is taken as degrees and converted into an Angle before rotating.
      return Rotate(shape, anchor, Angle.FromDegrees(angle));
    }

    /// <summary>Rotates a shape with a center point around the Z axis.</summary>
    /// <param name="shape"></param>
    /// <param name="anchor"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Rotate(dynamic shape, Point3d anchor, Angle angle)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.Rotation(angle.Radians, anchor));
      throw new ExpressionMethodException("Values of {type} cannot be rotated.", shape);
    }

    /// <summary>Rotates a shape around an axis passing through the origin of a plane by an angle. The angle is provided in degrees.</summary>
    /// <param name="shape"></param>
    /// <param name="plane"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Rotate(dynamic shape, Plane plane, double angle)
    {
      // As with the point overload, the plain number is read as degrees.
      return Rotate(shape, plane, Angle.FromDegrees(angle));
    }

    /// <summary>Rotates a shape around an axis defined by a plane by an angle. The rotation plane is defined by the plane's Z axis and Origin.</summary>
    /// <param name="shape"></param>
    /// <param name="plane"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Rotate(dynamic shape, Plane plane, Angle angle)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.Rotation(angle.Radians, plane.ZAxis, plane.Origin));
      throw new ExpressionMethodException("Values of {type} cannot be rotated.", shape);
    }

    /// <summary>Transforms a shape from one plane to another.</summary>
    /// <param name="shape"></param>
    /// <param name="source"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Orient(dynamic shape, Plane source, Plane target)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.PlaneToPlane(source, target));
      throw new ExpressionMethodException("Values of {type} cannot be oriented.", shape);
    }

    /// <summary>Mirrors a shape across a plane.</summary>
    /// <param name="shape"></param>
    /// <param name="plane"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Mirror(dynamic shape, Plane plane)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, Rhino.Geometry.Transform.Mirror(plane));
      throw new ExpressionMethodException("Values of {type} cannot be reflected.", shape);
    }

    /// <summary>Transforms a shape by the specified matrix.</summary>
    /// <param name="shape"></param>
    /// <param name="transformation"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static object Transform(dynamic shape, Transform transformation)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsTransform)
        return assistant.Transform(shape, transformation);
      throw new ExpressionMethodException("Values of {type} cannot be transformed.", shape);
    }

    /// <summary>Computes the length of an object.</summary>
    /// <param name="shape"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static double Length(dynamic shape)
    {
      // Arrays are tested before any assistant lookup, so the length of an array is its element
      // count, not a geometric length.
      if (shape is System.Array array)
        return array.Length;
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsLength)
        if (assistant.Length(shape, out double length))
          return length;
      throw new ExpressionMethodException("Values of {type} do not have a length metric.", shape);
    }

    /// <summary>Computes the area of an object.</summary>
    /// <param name="shape"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static double Area(dynamic shape)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsArea)
        if (assistant.Area(shape, out double area))
          return area;
      throw new ExpressionMethodException("Values of {type} do not have an area metric.", shape);
    }

    /// <summary>Computes the volume of an object.</summary>
    /// <param name="shape"></param>
    /// <returns></returns>
    /// <exception cref="ExpressionMethodException"></exception>
    public static double Volume(dynamic shape)
    {
      ITypeAssistant assistant = TypeAssistantServer.FindByType((Type) shape.GetType());
      if (assistant != null && assistant.ZupportsVolume)
        if (assistant.Volume(shape, out double volume))
          return volume;
      throw new ExpressionMethodException("Values of {type} do not have a volume metric.", shape);
    }
    /// <summary>Appends an element to an array or a list.</summary>
    /// <param name="array"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static System.Array Append(System.Array array, object element)
    {
      // An empty input yields a fresh one-element object array, so the element's own type never
      // limits what the result can hold.
      if (array.Length == 0)
        return new object[] { element };

      // The result is always typed as object elements, whatever the element type of the input, so
      // an element of any type can be stored without an array type mismatch.
      System.Array newArray = System.Array.CreateInstance(typeof(object), array.Length + 1);
      array.CopyTo(newArray, 0);

      newArray.SetValue(element, array.Length);

      return newArray;
    }

    /// <summary>Appends an array of elements to an array or a list.</summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static System.Array Append(System.Array first, System.Array second)
    {
      // When one side is empty the other input array itself is returned, not a copy, so callers
      // must not mutate the result assuming it is new.
      if (first.Length == 0) return second;
      if (second.Length == 0) return first;

      System.Array newArray = System.Array.CreateInstance(typeof(object), first.Length + second.Length);
      System.Array.Copy(first, 0, newArray, 0, first.Length);
      System.Array.Copy(second, 0, newArray, first.Length, second.Length);

      return newArray;
    }

    /// <summary>Prepends an element to an array or a list.</summary>
    /// <param name="array"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static System.Array Prepend(System.Array array, object element)
    {
      if (array.Length == 0)
        return new object[] { element };

      System.Array newArray = System.Array.CreateInstance(typeof(object), array.Length + 1);
      array.CopyTo(newArray, 1);

      newArray.SetValue(element, 0);

      return newArray;
    }

    /// <summary>Prepends an array of elements to an array or a list.</summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <returns></returns>
    public static System.Array Prepend(System.Array first, System.Array second)
    {
      // The arguments are swapped on purpose: putting the first array in front of the second is
      // the same as appending the first to the second.
      return Append(second, first);
    }

    /// <summary>Removes an indexed entry from an array or a list. Negative indices count from the back. If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static System.Array Remove(System.Array array, double index)
    {
      return Remove(array, (int) Math.Round(index));
    }

    /// <summary>Removes an indexed entry from an array or a list. Negative indices count from the back. If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static System.Array Remove(System.Array array, int index)
    {
      // The wrap range is the current length, because only existing entries can be removed.
      index = Maths.Wrap(index, 0, array.Length);

      // The result is one shorter and typed as object elements. For example, removing index 1 from
      // [a, b, c] copies a, then c, giving [a, c].
      System.Array newArray = System.Array.CreateInstance(typeof(object), array.Length - 1);

      // Entries before the index keep their positions, and entries after it shift down by one.
      System.Array.Copy(array, 0, newArray, 0, index);
      System.Array.Copy(array, index + 1, newArray, index, array.Length - index - 1);

      return newArray;
    }

    /// <summary>Inserts an element into an array or a list at a specified index. Negative indices count from the back.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static System.Array Insert(System.Array array, double index, object element)
    {
      return Insert(array, (int) Math.Round(index), element);
    }

    /// <summary>Inserts an element into an array or a list at a specified index. Negative indices count from the back.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static System.Array Insert(System.Array array, int index, object element)
    {
      // The wrap range is one larger than the length, because inserting at index equal to the
      // length is a valid position that means appending.
      index = Maths.Wrap(index, 0, array.Length + 1);

      // Both ends go through Prepend and Append, so only interior positions reach the manual copy
      // below.
      if (index == 0) return Prepend(array, element);
      if (index == array.Length) return Append(array, element);

      System.Array newArray = System.Array.CreateInstance(typeof(object), array.Length + 1);

      // Entries before the index keep their positions, the new element takes the index, and the
      // remaining entries shift up by one. For example, inserting x at 1 into [a, b] gives [a, x,
      // b].
      System.Array.Copy(array, 0, newArray, 0, index);
      newArray.SetValue(element, index);
      System.Array.Copy(array, index, newArray, index + 1, array.Length - index);

      return newArray;
    }

    /// <summary>Inserts an element into an array or a list at a specified index. Negative indices count from the back.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <param name="elements"></param>
    /// <returns></returns>
    public static System.Array Insert(System.Array array, double index, System.Array elements)
    {
      return Insert(array, (int) Math.Round(index), elements);
    }

    /// <summary>Inserts an element into an array or a list at a specified index. Negative indices count from the back.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index"></param>
    /// <param name="elements"></param>
    /// <returns></returns>
    public static System.Array Insert(System.Array array, int index, System.Array elements)
    {
      // As with single-element insertion, the range includes the length so that the end of the
      // array can be targeted.
      index = Maths.Wrap(index, 0, array.Length + 1);

      if (index == 0) return Prepend(array, elements);
      if (index == array.Length) return Append(array, elements);

      System.Array newArray = System.Array.CreateInstance(typeof(object), array.Length + elements.Length);

      // Three copies build the result: the head, then the inserted block, then the tail shifted by
      // the length of the block. For example, inserting [x, y] at 1 into [a, b] gives [a, x, y,
      // b].
      System.Array.Copy(array, 0, newArray, 0, index);
      System.Array.Copy(elements, 0, newArray, index, elements.Length);
      System.Array.Copy(array, index, newArray, index + elements.Length, array.Length - index);

      return newArray;
    }

    /// <summary>Sorts an array or a list.</summary>
    /// <param name="array"></param>
    /// <returns></returns>
    public static System.Array Sort(System.Array array)
    {
      if (array.Length < 2)
        return array;

      // The sort works on a clone so the caller's array is left unchanged. Arrays with fewer than
      // two entries are returned as the same instance.
      array = (System.Array) array.Clone();
      // The sort uses each element's default comparer, so mixed or non-comparable elements make
      // the call throw.
      System.Array.Sort(array);

      return array;
    }

    /// <summary>Swaps two entries of an array or a list. Negative indices count from the back.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static System.Array Swap(System.Array array, double index0, double index1)
    {
      return Swap(array, (int) Math.Round(index0), (int) Math.Round(index1));
    }

    /// <summary>Swaps two entries of an array or a list.
    /// If the index is out of range, it wraps around.</summary>
    /// <param name="array"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static System.Array Swap(System.Array array, int index0, int index1)
    {
      // Both indices are wrapped against the same length before they are compared, so two
      // different inputs that wrap to the same slot return the array untouched.
      index0 = Maths.Wrap(index0, 0, array.Length);
      index1 = Maths.Wrap(index1, 0, array.Length);
      if (index0 == index1)
        return array;

      // The swap happens on a clone so the caller's array stays unchanged. When nothing moves, the
      // original instance is returned instead.
      array = (System.Array) array.Clone();
      object temp = array.GetValue(index0);
      array.SetValue(array.GetValue(index1), index0);
      array.SetValue(temp, index1);

      return array;
    }

    /// <summary>Reverses the contents of an array or a list.</summary>
    /// <param name="array"></param>
    /// <returns></returns>
    public static System.Array Reverse(System.Array array)
    {
      if (array.Length < 2)
        return array;

      // The array is cloned before reversing so the input keeps its order. Arrays shorter than two
      // entries come back as the same instance.
      array = (System.Array) array.Clone();
      System.Array.Reverse(array);

      return array;
    }
  }
}
