/*
 * Performs arithmetic on generic values and on data trees. Ternary application looks up a handler
 * for the runtime types of all three operands, and retries with the values Fallback supplies when
 * none exists. Tree arithmetic sends each operator to its own tree routine. Addition first tries
 * typed pairings of int, double, Vector3d and Point3d trees, then adds element pairs through the
 * generic Apply.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Types;
using Rhino.Geometry;

namespace Grasshopper
{
  /// <summary>
  /// Static class used to aid with basic arithmetic operations.
  /// </summary>
  public static partial class Arithmetic
  {
    #region arithmetic core functions

    /// <summary>
    /// Apply a ternary operation to 3 generic objects.
    /// </summary>
    public static object Apply(Ternary fn, object a, object b, object c)
    {
      // Any null operand returns null at once, so no handler lookup runs.
      if (a == null || b == null || c == null) return null;
      // The handler is held as dynamic because its delegate signature depends on the three runtime
      // types.
      dynamic r = Details.Find(fn, a.GetType(), b.GetType(), c.GetType());
      if (r == null)
      {
        // When Fallback succeeds it replaces all three operands, and the lookup repeats on their
        // new types. Otherwise the error names the operator and the three type names.
        if (Fallback(a, b, c, out a, out b, out c))
          return Apply(fn, a, b, c);
        else
          throw
            new ArgumentException(string.Format(
              "There is no defined behaviour for {0}.", string.Format(Format(fn), Naming.Format(a.GetType()), Naming.Format(b.GetType()), Naming.Format(c.GetType()))));
      }
      return r(a, b, c);
    }

    public static ITree ApplyToTrees(Operation op, ITree a, ITree b)
    {
      switch (op)
      {
        case Operation.Add: return AddTrees(a, b);
        case Operation.Sub: return SubTrees(a, b);
        case Operation.Mul: return MulTrees(a, b);
        case Operation.Div: return DivTrees(a, b);
        default: throw new LoggedException("Arithmetic.ApplyToTrees()", "Unrecognised operator: " + op.ToString());
      }
    }

    static ITree AddTrees(ITree a, ITree b)
    {
      // Each typed pairing lets the lambda use the concrete + operator. For example, an int tree
      // plus a double tree adds int and double elements. An unmatched pairing, such as int with
      // Vector3d, drops to the generic path below.
      var na = a as Tree<int>; 
      if (na != null)
      {
        var nb = b as Tree<int>; 
        if (nb != null) return Garden.PairWiseOp(na, nb, (x, y) => x + y, true);

        var ob = b as Tree<double>; 
        if (ob != null) return Garden.PairWiseOp(na, ob, (x, y) => x + y, true);
      }
      else
      {
        var oa = a as Tree<double>; 
        if (oa != null)
        {
          var nb = b as Tree<int>; 
          if (nb != null) return Garden.PairWiseOp(oa, nb, (x, y) => x + y, true);

          var ob = b as Tree<double>; 
          if (ob != null) return Garden.PairWiseOp(oa, ob, (x, y) => x + y, true);
        }
        else
        {
          var va = a as Tree<Vector3d>; 
          if (va != null)
          {
            var pb = b as Tree<Point3d>; 
            if (pb != null) return Garden.PairWiseOp(va, pb, (x, y) => x + y, true);

            var vb = b as Tree<Vector3d>; 
            if (vb != null) return Garden.PairWiseOp(va, vb, (x, y) => x + y, true);
          }
          else
          {
            var pa = a as Tree<Point3d>; 
            if (pa != null)
            {
              var pb = b as Tree<Point3d>; 
              if (pb != null) return Garden.PairWiseOp(pa, pb, (x, y) => x + y, true);

              var vb = b as Tree<Vector3d>; 
              if (vb != null) return Garden.PairWiseOp(pa, vb, (x, y) => x + y, true);
            }
          }
        }
      }

      // Each element pair goes through the binary Apply for Add.
      return Garden.PairWiseOp(a, b, (x, y) => Apply(Operation.Add, x, y), true);
    }
    #endregion
  }
}
