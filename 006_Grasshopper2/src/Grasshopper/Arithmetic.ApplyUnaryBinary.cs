/*
 * Applies unary or binary arithmetic operations by looking up an implementation for the operands'
 * runtime types, retrying with fallback values when no implementation exists.
 */
using System;

namespace Grasshopper
{
  public static partial class Arithmetic
  {
    public static object Apply(Unary fn, dynamic a)
    {
      // A null operand yields null rather than an error.
      if (a is null)
        return null;

      var function = Details.Find(fn, a.GetType());
      if (function is null)
      {
        // When Fallback succeeds, the call repeats with the values it produced.
        if (Fallback(a, out a))
          return Apply(fn, a);
        // The ArgumentException is returned as the result, not thrown.
        return new ArgumentException($"There is no defined behaviour for {string.Format(Format(fn), Grasshopper.Types.Naming.Format(a.GetType()))}.");
      }
      return function(a);
    }

    public static object Apply(Binary fn, dynamic a, dynamic b)
    {
      if (a is null || b is null)
        return null;

      var function = Details.Find(fn, a.GetType(), b.GetType());
      if (function is null)
      {
        if (Fallback(a, b, out a, out b))
          return Apply(fn, a, b);
        return new ArgumentException($"There is no defined behaviour for {string.Format(Format(fn), Grasshopper.Types.Naming.Format(a.GetType()), Grasshopper.Types.Naming.Format(b.GetType()))}.");
      }
      return function(a, b);
    }
  }
}
