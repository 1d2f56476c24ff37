/*
 * Applies one of four arithmetic operations to two dynamically typed values. It tries the
 * runtime's own operators with overflow checking first, then a handler looked up by the operands'
 * runtime types, then converted operands via a retry.
 */
using System;

using Microsoft.CSharp.RuntimeBinder;

using Grasshopper.Diagnostics;

using Grasshopper.Types;

namespace Grasshopper
{
  public static partial class Arithmetic
  {
    public static object Apply(Operation op, dynamic a, dynamic b)
    {
      // A null operand yields the other unchanged, so Apply(Add, null, 5) returns 5 and two nulls
      // return null.
      if (a == null) return b;
      if (b == null) return a;

      try
      {
        switch (op)
        {
          case Operation.Add: return checked(a + b);
          case Operation.Sub: return checked(a - b);
          case Operation.Mul: return checked(a * b);
          case Operation.Div: return checked(a / b);
        }
      }
      catch (Exception ex)
      {
        // Overflow or a missing operator is logged, not rethrown, and control falls through to the
        // type-based lookup.
        Logger.Add(ex, $"{nameof(Arithmetic)}.{nameof(Apply)}({op}, a, b)");
      }

      dynamic result = Details.Find(op, a.GetType(), b.GetType());
      if (result is null)
      {
        // On success Fallback supplies replacement operands and the whole sequence restarts with
        // them.
        if (Fallback(a, b, out a, out b))
          return Apply(op, a, b);

        var ta = Types.Naming.Format(a.GetType());
        var tb = Types.Naming.Format(b.GetType());

        switch (op)
        {
          case Operation.Add: throw new ArgumentException($"Addition is not defined for operands of type '{ta}' and '{tb}'.");
          case Operation.Sub: throw new ArgumentException($"Subtraction is not defined for operands of type '{ta}' and '{tb}'.");
          case Operation.Mul: throw new ArgumentException($"Multiplication is not defined for operands of type '{ta}' and '{tb}'.");
          case Operation.Div: throw new ArgumentException($"Division is not defined for operands of type '{ta}' and '{tb}'.");
        }

        // Reached only for an op outside the four handled cases.
        throw new ArgumentException($"Unrecogised arithmetical operation: {op}");
      }

      return result(a, b);

    }

  }
}
