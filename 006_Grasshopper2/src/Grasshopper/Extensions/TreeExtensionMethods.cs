using System.Collections.Generic;
using Grasshopper.Data;

namespace Grasshopper.Extensions;

/// <summary>
///   Various tree operation shortcuts.
/// </summary>
public static class TreeExtensionMethods
{
  /// <summary>
  ///   Gets a fresh double array with data from the source.
  /// </summary>
  public static double[] ToNullAwareArray(this Twig<double> twig)
  {
    // An empty twig yields a new zero-length array.
    if (twig.LeafCount == 0)
      return new double[0];

    // When every leaf is null the item data is skipped and every slot is NaN.
    if (twig.NullCount == twig.LeafCount)
      return ArrayEx.Create(double.NaN, twig.LeafCount);

    // The array is indexed by leaf, so null slots hold whatever placeholder the twig stores until
    // overwritten below.
    double[] result = twig.ToItemArray(ToArrayMethod.Always);

    // With no nulls the fetched array is returned as is.
    if (twig.NullCount == 0)
      return result;

    // Null leaves are marked with NaN so callers can tell them apart from real zeros.
    for (int i = 0; i < twig.LeafCount; ++i)
      if (twig.NullAt(i))
        result[i] = double.NaN;

    return result;
  }

  /// <summary>
  ///   Enumerates all leaves in a tree.
  /// </summary>
  public static IEnumerable<Leaf> EnumerateLeaves(this ITree tree)
  {
    // Paths and Twigs are indexed in parallel; the branch index links each path to its twig.
    for (int branch = 0; branch < tree.PathCount; ++branch)
    {
      Path path = tree.Paths[branch];
      ITwig twig = tree.Twigs[branch];
      // Null leaves are yielded as well; every site of every branch appears exactly once, in
      // branch then site order.
      for (int site = 0; site < twig.LeafCount; ++site)
        yield return new Leaf(twig[site], new Site(path, site));
    }
  }

  /// <summary>
  ///   Enumerates all leaves in a tree.
  /// </summary>
  public static IEnumerable<Leaf<T>> EnumerateLeaves<T>(this Tree<T> tree)
  {
    // Same traversal as the untyped overload, keeping the item type.
    for (int branch = 0; branch < tree.PathCount; ++branch)
    {
      Path path = tree.Paths[branch];
      Twig<T> twig = tree.Twigs[branch];
      for (int site = 0; site < twig.LeafCount; ++site)
        yield return new Leaf<T>(twig[site], new Site(path, site));
    }
  }
}
