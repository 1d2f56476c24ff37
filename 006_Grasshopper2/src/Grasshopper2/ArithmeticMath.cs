/*
 * Adds or subtracts two data trees item by item, picking how to combine the items from the trees'
 * runtime element types. Each method first tries typed pairs (int and double, Vector3d and
 * Point3d) through Garden.PairWiseOp. Next it tries a combiner that Details.Find looks up for the
 * operation and both element types. Last, it calls Arithmetic.Apply on each pair of items. The
 * cancellation token is passed to every PairWiseOp call.
 */
using System;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2;

public static partial class Arithmetic
{
  #region Add Details

  static ITree AddTrees(ITree a, ITree b, CancellationToken token)
  {
    // Only the listed pairs return here; a Tree<int> paired with any other tree type skips the
    // rest of this chain and falls to the lookup below.
    if (a is Tree<int> ta)
    {
      if (b is Tree<int> tb)
        return Garden.PairWiseOp(ta, tb, (x, y) => Add(x, y).Simplify(), token);
      if (b is Tree<double> tdb)
        return Garden.PairWiseOp(ta, tdb, (x, y) => x + y, token);
    }
    else if (a is Tree<double> tda)
    {
      if (b is Tree<int> tib)
        return Garden.PairWiseOp(tda, tib, (x, y) => x + y, token);
      if (b is Tree<double> tdb)
        return Garden.PairWiseOp(tda, tdb, (x, y) => x + y, token);
    }
    else if (a is Tree<Vector3d> tva)
    {
      if (b is Tree<Point3d> tpb)
        return Garden.PairWiseOp(tva, tpb, (x, y) => x + y, token);
      if (b is Tree<Vector3d> tvb)
        return Garden.PairWiseOp(tva, tvb, (x, y) => x + y, token);
    }
    else if (a is Tree<Point3d> tpa)
    {
      if (b is Tree<Point3d> tpb)
        return Garden.PairWiseOp(tpa, tpb, (x, y) => x + y, token);
      if (b is Tree<Vector3d> tvb)
        return Garden.PairWiseOp(tpa, tvb, (x, y) => x + y, token);
    }

    // The result is held as dynamic so it can be called on untyped items; a null result leaves
    // only the per-item Apply path.
    dynamic details = Details.Find(Operation.Add, a.Type, b.Type);
    if (details != null)
      return Garden.PairWiseOp(a, b, (x, y) => details(x, y), token);

    // slow, last-ditch effort.
    return Garden.PairWiseOp(a, b, (x, y) => Arithmetic.Apply(Operation.Add, x, y), token);
  }

  #endregion
  #region Sub Details

  /// <summary>
  /// Follows the same order as AddTrees, with subtraction in place of addition.
  /// </summary>
  static ITree SubTrees(ITree a, ITree b, CancellationToken token)
  {
    if (a is Tree<int> ta)
    {
      if (b is Tree<int> tb)
        return Garden.PairWiseOp(ta, tb, (x, y) => Sub(x, y).Simplify(), token);
      if (b is Tree<double> tdb)
        return Garden.PairWiseOp(ta, tdb, (x, y) => x - y, token);
    }
    else if (a is Tree<double> tda)
    {
      if (b is Tree<int> tib)
        return Garden.PairWiseOp(tda, tib, (x, y) => x - y, token);
      if (b is Tree<double> tdb)
        return Garden.PairWiseOp(tda, tdb, (x, y) => x - y, token);
    }
    else if (a is Tree<Vector3d> tva)
    {
      // This pair works on the untyped trees, and the minus operator is resolved at runtime for
      // each item rather than through a typed lambda.
      if (b is Tree<Point3d>)
        return Garden.PairWiseOp(a, b, (x, y) => (dynamic)x - (dynamic)y, token);
      if (b is Tree<Vector3d> tvb)
        return Garden.PairWiseOp(tva, tvb, (x, y) => x - y, token);
    }
    else if (a is Tree<Point3d> tpa)
    {
      if (b is Tree<Point3d> tpb)
        return Garden.PairWiseOp(tpa, tpb, (x, y) => x - y, token);
      if (b is Tree<Vector3d> tvb)
        return Garden.PairWiseOp(tpa, tvb, (x, y) => x - y, token);
    }

    dynamic details = Details.Find(Operation.Sub, a.Type, b.Type);
    if (details != null)
      return Garden.PairWiseOp(a, b, (x, y) => details(x, y), token);

    // slow, last-ditch effort.
    return Garden.PairWiseOp(a, b, (x, y) => Arithmetic.Apply(Operation.Sub, x, y), token);
  }

  #endregion
}
