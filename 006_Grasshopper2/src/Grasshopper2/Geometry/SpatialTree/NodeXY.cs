/*
 * Splits a node's box into four quadrants in X and Y about the mean of its points, leaving Z
 * whole. NodeIndex picks a quadrant, RegionAt rebuilds that quadrant's box, and the search orders
 * walk the quadrant's _order row forwards or backwards.
 */
using System;
using System.Collections.Generic;
using static Grasshopper2.Maths;

namespace Grasshopper2.Geometry.SpatialTree
{
  internal sealed class NodeXy : Nodes
  {
    readonly Locus _centre;

    internal NodeXy(ISpatialTree tree, OrthogonalBox region, int[] indices) : base(tree, region, 4)
    {
      if (indices is null)
        throw new ArgumentNullException(nameof(indices));

      // With SpatialTree as the tree, an empty indices array makes Mean throw ArgumentException,
      // so no node is built.
      _centre = tree.Mean(indices);

      DistributeIndices(indices);
    }

    internal override int NodeIndex(Locus locus)
    {
      bool xMin = locus.X <= _centre.X;
      bool yMin = locus.Y <= _centre.Y;

      return NodeIndex(xMin, yMin);
    }

    /// <summary>
    /// The DoubleIf arguments must agree with RegionAt, which numbers 0 low X low Y, 1 high X low
    /// Y, 2 high X high Y and 3 low X high Y; coordinates equal to the centre count as low.
    /// </summary>
    private static int NodeIndex(bool x, bool y) => DoubleIf(x, y, 0, 3, 1, 2);

    internal override OrthogonalBox RegionAt(int index) => index switch
    {
      0 => new OrthogonalBox(Region.X0, Region.Y0, Region.Z0, _centre.X, _centre.Y, Region.Z1),
      1 => new OrthogonalBox(_centre.X, Region.Y0, Region.Z0, Region.X1, _centre.Y, Region.Z1),
      2 => new OrthogonalBox(_centre.X, _centre.Y, Region.Z0, Region.X1, Region.Y1, Region.Z1),
      3 => new OrthogonalBox(Region.X0, _centre.Y, Region.Z0, _centre.X, Region.Y1, Region.Z1),
      _ => throw new IndexOutOfRangeException("index must be larger than or equal to zero and smaller than NodeCount")
    };

    /// <summary>
    /// Each row starts at its own quadrant, then lists the two edge neighbours, then the diagonal
    /// one, so reading it backwards gives the far order.
    /// </summary>
    private static readonly int[][] _order =
    {
      new[] { 0, 1, 3, 2 },
      new[] { 1, 0, 2, 3 },
      new[] { 2, 1, 3, 0 },
      new[] { 3, 0, 2, 1 }
    };

    internal override IEnumerable<int> NearSearchOrder(Locus locus)
    {
      int idx = NodeIndex(locus);
      for (int i = 0; i < NodeCount; i++)
        yield return _order[idx][i];
    }

    internal override IEnumerable<int> FarSearchOrder(Locus locus)
    {
      int idx = NodeIndex(locus);
      for (int i = NodeCount - 1; i >= 0; i--)
        yield return _order[idx][i];
    }
  }
}
