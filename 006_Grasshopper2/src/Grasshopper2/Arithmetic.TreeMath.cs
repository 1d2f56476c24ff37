/*
 * Performs element-wise arithmetic on data trees: multiplication, division, sign, absolute value,
 * inverse cosine and inverse cotangent. Each method first tests the concrete item types of its
 * trees against a fixed list of pairings and runs a strongly typed lambda through
 * Garden.PairWiseOp or Convert. If no pairing matches, it asks Details.Find for a registered
 * operation and calls it dynamically. Otherwise it falls back to Apply for each item or pair. The
 * first matching check wins, so the order of the tests decides which branch handles a tree.
 */
using System;
using System.Numerics;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2;

public static partial class Arithmetic
{
  // === Non-standard tree math operations ===

  static ITree MulTrees(ITree a, ITree b, CancellationToken token)
  {
    // Integer pairs go through Mul and Simplify rather than the * operator, so the item type of
    // the result tree is whatever Simplify returns.
    if (a is Tree<int> ai && b is Tree<int> bi)
      return Garden.PairWiseOp(ai, bi,
        (x, y) => Mul(x, y).Simplify(), token);

    if (a is Tree<int> aii && b is Tree<double> bd)
      return Garden.PairWiseOp(aii, bd,
        (x, y) => x * y, token);
    // The int is cast so the double overload of vector scaling is used, giving a Vector3d tree.
    if (a is Tree<int> ai2 && b is Tree<Vector3d> bv)
      return Garden.PairWiseOp(ai2, bv,
        (x, y) => (double)x * y, token);
    if (a is Tree<int> ai3 && b is Tree<Point3d> bp)
      return Garden.PairWiseOp(ai3, bp,
        (x, y) => (double)x * y, token);

    if (a is Tree<double> da && b is Tree<double> db)
      return Garden.PairWiseOp(da, db,
        (x, y) => x * y, token);
    if (a is Tree<double> dai && b is Tree<int> bi1)
      return Garden.PairWiseOp(dai, bi1,
        (x, y) => x * y, token);
    if (a is Tree<double> da2 && b is Tree<Vector3d> bv2)
      return Garden.PairWiseOp(da2, bv2,
        (x, y) => x * y, token);
    if (a is Tree<double> da3 && b is Tree<Point3d> bp2)
      return Garden.PairWiseOp(da3, bp2,
        (x, y) => x * y, token);

    if (a is Tree<Vector3d> va && b is Tree<double> ad)
      return Garden.PairWiseOp(va, ad,
        (x, y) => x * y, token);
    if (a is Tree<Vector3d> va2 && b is Tree<int> bi2)
      return Garden.PairWiseOp(va2, bi2,
        (x, y) => x * (double)y, token);
    // In RhinoCommon, Vector3d * Vector3d is the dot product, so this branch yields doubles, for
    // example (1,2,3)·(4,5,6) = 32.
    if (a is Tree<Vector3d> va3 && b is Tree<Vector3d> vb)
      return Garden.PairWiseOp(va3, vb,
        (x, y) => x * y, token);

    if (a is Tree<Point3d> pa && b is Tree<double> db1)
      return Garden.PairWiseOp(pa, db1,
        (x, y) => x * y, token);
    if (a is Tree<Point3d> pa2 && b is Tree<int> bp1)
      return Garden.PairWiseOp(pa2, bp1,
        (x, y) => x * (double)y, token);

    // Find is keyed on the operation and both item types; the result is invoked through dynamic
    // binding at runtime, and a null result means no such entry exists.
    dynamic mul = Details.Find(Operation.Mul, a.Type, b.Type);
    if (mul != null)
      return Garden.PairWiseOp(a, b,
        (x, y) => mul(x, y), token);

    // This is the most general path: Apply resolves the operation separately for every item pair.
    return Garden.PairWiseOp(a, b,
      (x, y) => Apply(Operation.Mul, x, y), token);
  }

  static ITree DivTrees(ITree a, ITree b, CancellationToken token)
  {
    // Integer division goes to SmartIntegerDivision instead of C#'s / operator, which would
    // truncate 7/2 to 3.
    if (a is Tree<int> ai && b is Tree<int> bi)
      return Garden.PairWiseOp(ai, bi,
        (x, y) => SmartIntegerDivision(x, y), token);
    // The int is promoted to double, so 7/2.0 gives 3.5, and dividing by zero gives infinity or
    // NaN instead of an exception.
    if (a is Tree<int> aii && b is Tree<double> bd)
      return Garden.PairWiseOp(aii, bd,
        (x, y) => x / y, token);

    if (a is Tree<double> da && b is Tree<double> db)
      return Garden.PairWiseOp(da, db,
        (x, y) => x / y, token);
    if (a is Tree<double> dai && b is Tree<int> bi1)
      return Garden.PairWiseOp(dai, bi1,
        (x, y) => x / y, token);

    // There is no Vector3d-by-Vector3d branch, so such pairs reach Details.Find below.
    if (a is Tree<Vector3d> va && b is Tree<double> ad)
      return Garden.PairWiseOp(va, ad,
        (x, y) => x / y, token);
    if (a is Tree<Vector3d> va2 && b is Tree<int> bi2)
      return Garden.PairWiseOp(va2, bi2,
        (x, y) => x / (double)y, token);

    if (a is Tree<Point3d> pa && b is Tree<double> db1)
      return Garden.PairWiseOp(pa, db1,
        (x, y) => x / y, token);
    if (a is Tree<Point3d> pa2 && b is Tree<int> bp1)
      return Garden.PairWiseOp(pa2, bp1,
        (x, y) => x / (double)y, token);
    
    // As in MulTrees, a registered division for this type pair takes precedence over the per-item
    // Apply fallback.
    dynamic div = Details.Find(Operation.Div, a.Type, b.Type);
    if (div != null)
      return Garden.PairWiseOp(a, b,
        (x, y) => div(x, y), token);

    return Garden.PairWiseOp(a, b,
      (x, y) => Apply(Operation.Div, x, y), token);
  }

  static ITree SignTree(ITree a, CancellationToken token)
  {
    // Math.Sign returns int, so both the int and the double branches produce integer trees;
    // Math.Sign throws ArithmeticException on a NaN double.
    if (a is Tree<int> ai)
      return ai.Convert(Math.Sign, token);
    if (a is Tree<double> ad)
      return ad.Convert(Math.Sign, token);

    // This unary lookup is keyed on the single item type.
    dynamic sign = Details.Find(Unary.Sign, a.Type);
    if (sign != null)
      return a.ConvertItems(p => sign(p), null, token);

    return a.ConvertItems(x => Apply(Unary.Sign, x), null, token);
  }

  static ITree AbsTree(ITree a, CancellationToken token)
  {
    // Math.Abs throws OverflowException for int.MinValue, whose magnitude does not fit in an int.
    if (a is Tree<int> ai)
      return ai.Convert(Math.Abs, token);
    if (a is Tree<double> ad)
      return ad.Convert(Math.Abs, token);
    // BigInteger has no fixed range, so its absolute value cannot overflow.
    if (a is Tree<BigInteger> bi)
      return bi.Convert(BigInteger.Abs, token);

    return a.ConvertItems(x => Apply(Unary.Abs, x), null, CancellationToken.None);
  }

  static ITree AcosTree(ITree a, CancellationToken token)
  {
    if (a is Tree<double> ad)
      return ad.Convert(Maths.Acos, token);
    if (a is Tree<Complex> ac)
      return ac.Convert(Maths.Acos, token);
    // Integers are widened to double first, so the result tree holds doubles, not ints.
    if (a is Tree<int> ai)
      return ai.Convert(x => Maths.Acos((double)x), token);

    return a.ConvertItems(x => Apply(Unary.Acos, x), null, CancellationToken.None);
  }

  static ITree AcotTree(ITree a, CancellationToken token)
  {
    if (a is Tree<double> ad)
      return ad.Convert(Maths.Acot, token);
    if (a is Tree<Complex> ac)
      return ac.Convert(Maths.Acot, token);
    // The double overload is chosen for integer input, matching the Tree<double> branch above.
    if (a is Tree<int> ai)
      return ai.Convert(x => Maths.Acot((double)x), token);

    return a.ConvertItems(x => Apply(Unary.Acot, x), null, CancellationToken.None);
  }
}
