/*
 * Builds Function values from simple inputs. Text is compiled into an expression, which is
 * accepted only when every undeclared identifier is exactly "x", and then wrapped in an
 * ExpressionFunction. Booleans and numbers become a ScalarFunction holding that value. Complex
 * numbers and vectors become a ScalarFunction holding their magnitude.
 */
using System;
using System.Linq;
using System.Numerics;
using Rhino.Geometry;
using Complex = System.Numerics.Complex;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Functions.Standard;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Types.ConversionMethods {
  public class FunctionConversions : ConversionRepository {
    static readonly string BooleanMessage = FormatMessage("Boolean", "Field", "A constant function based on the integer representation of the boolean.");
    static readonly string NumberMessage = FormatMessage("Number", "Field", "A constant function based on a number.");
    static readonly string ComplexMessage = FormatMessage("Complex", "Field", "A constant function based on the magnitude of the complex number.");
    static readonly string VectorMessage = FormatMessage("Vector", "Field", "A constant function based on the magnitude of the vector.");

    public static Merit FromString(string from, out Function to, out string message) {
      // When compilation fails, the message from TryCreate is returned unchanged with Zilch.
      var expression = Expressions.Expression.TryCreate(from, out message);
      if (expression == null) {
        to = null;
        return Merit.Zilch;
      }

      // Matching is ordinal and case-sensitive, so "x*2" passes while "X*2" and "x+y" are
      // rejected. An expression with no undeclared names, such as "3+4", also passes.
      foreach (var und in expression.Undeclareds) {
        if (!und.Equals("x", StringComparison.Ordinal)) {
          message = "Only expressions using a single variable called 'x' can be converted into functions.";
          to = null;
          return Merit.Zilch;
        }
      }

      message = "A function based on an expression of a single variable 'x'.";
      // The function is built with an empty array of (name, Function) pairs.
      to = new ExpressionFunction(expression, new (string, Function)[] {} );

      return Merit.Direct;
    }

    public static Merit FromBoolean(bool from, out Function to, out string message) {
      // True becomes a constant 1 and false a constant 0.
      to = new ScalarFunction(from == true ? 1 : 0);
      message = BooleanMessage;
      return Merit.Fair;
    }

    public static Merit FromNumber(byte from, out Function to, out string message) {
      to = new ScalarFunction(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(int from, out Function to, out string message) {
      to = new ScalarFunction(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(long from, out Function to, out string message) {
      to = new ScalarFunction(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(BigInteger from, out Function to, out string message) {
      // BigInteger and decimal are cast explicitly to double, which can lose digits for large or
      // very precise values.
      to = new ScalarFunction((double)from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(float from, out Function to, out string message) {
      to = new ScalarFunction(from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(decimal from, out Function to, out string message) {
      to = new ScalarFunction((double)from);
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(double from, out Function to, out string message) {
      to = new ScalarFunction(from);
      message = NumberMessage;
      return Merit.Direct;
    }
    public static Merit FromNumber(PowerMultiple from, out Function to, out string message) {
      to = new ScalarFunction(from.ToDouble());
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromNumber(Fraction from, out Function to, out string message) {
      to = new ScalarFunction(from.ToDouble());
      message = NumberMessage;
      return Merit.Direct;
    }

    public static Merit FromComplex(Complex from, out Function to, out string message) {
      // Only the magnitude survives, so 3+4i gives 5 and the phase is lost.
      to = new ScalarFunction(from.Magnitude);
      message = ComplexMessage;
      return Merit.Fair;
    }

    public static Merit FromVector(Vector2d from, out Function to, out string message) {
      // Both vector overloads keep only the length, so (3, 4) gives 5 and the direction is
      // discarded.
      to = new ScalarFunction(from.Length);
      message = VectorMessage;
      return Merit.Fair;
    }

    public static Merit FromVector(Vector3d from, out Function to, out string message) {
      to = new ScalarFunction(from.Length);
      message = VectorMessage;
      return Merit.Fair;
    }
  }
}
