/*
 * Combines two values with one of four arithmetic operations: first through runtime-bound dynamic
 * operators, then through an operation found by operation and operand types, then by retrying
 * after Fallback replaces the operands, otherwise throwing ArgumentException naming both types.
 */
using System;
using Grasshopper2.Types;

namespace Grasshopper2
{
  public static partial class Arithmetic
  {
    public static object Apply(Operation op, object a, object b)
    {
      object quotient = null;
      // A null operand returns the other one unchanged, so Apply(Sub, null, 5) returns 5.
      if (a == null)
        return b;
      if (b == null)
        return a;
      // Booleans become 1 or 0, so true + true evaluates as 2.
      if (a is bool boolA) a = boolA ? 1 : 0;
      if (b is bool boolB) b = boolB ? 1 : 0;
      // Any exception here, such as checked overflow of int.MaxValue + 1, is swallowed and the
      // type lookup below runs instead.
      try
      {
        switch (op)
        {
          case Operation.Add: return checked((dynamic)a + (dynamic)b);
          case Operation.Sub: return checked((dynamic)a - (dynamic)b);
          case Operation.Mul: return checked((dynamic)a * (dynamic)b);
          case Operation.Div:
            // Otherwise ordinary division runs, which truncates for ints: 7 / 2 gives 3.
            if (SmartIntegerDivision((dynamic)a, (dynamic)b, out quotient))
              return quotient;
            return checked((dynamic)a / (dynamic)b);
        }
      }
      catch { }

      object operation = Details.Find(op, ((dynamic)a).GetType(), ((dynamic)b).GetType());
      if (operation == null)
      {
        // On success Fallback replaces both operands and Apply recurses with them.
        if (Fallback((dynamic)a, (dynamic)b, out a, out b))
          return Apply(op, (dynamic)a, (dynamic)b);

        object an = Naming.Format(((dynamic)a).GetType());
        object bn = Naming.Format(((dynamic)b).GetType());
        switch (op)
        {
          case Operation.Add: throw new ArgumentException($"Addition is not defined for operands of type '{an}' and '{bn}'.");
          case Operation.Sub: throw new ArgumentException($"Subtraction is not defined for operands of type '{an}' and '{bn}'.");
          case Operation.Mul: throw new ArgumentException($"Multiplication is not defined for operands of type '{an}' and '{bn}'.");
          case Operation.Div: throw new ArgumentException($"Division is not defined for operands of type '{an}' and '{bn}'.");
          default: throw new ArgumentException($"Unrecogised arithmetical operation: {op}");
        }
      }
      // The found operation is invoked as a delegate on both operands.
      return ((dynamic)operation)((dynamic)a, (dynamic)b);
    }
  }
}
