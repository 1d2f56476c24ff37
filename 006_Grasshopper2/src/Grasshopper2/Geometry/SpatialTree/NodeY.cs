/*
 * Splits a node's box into three slabs along Y whose cuts lean towards the mean of the node's
 * points. The constructor fixes both cuts before it distributes the indices. NodeIndex, RegionAt
 * and the _order rows share one numbering, from 0 at lowest Y to 2 at highest.
 */
using System;
using System.Collections.Generic;
using static Grasshopper2.Maths;

namespace Grasshopper2.Geometry.SpatialTree
{
  internal sealed class NodeY : Nodes
  {
    readonly double _y1, _y2;

    internal NodeY(ISpatialTree tree, OrthogonalBox region, int[] indices) : base(tree, region, 3)
    {
      if (indices is null)
        throw new ArgumentNullException(nameof(indices));

      var weight = tree.Mean(indices);

      // Taking OneThirds and TwoThirds as 1/3 and 2/3, region Y 0..9 with mean Y 6 gives cuts 4
      // and 7; if the mean lies inside the region, the middle slab contains it.
      _y1 = OneThirds * region.Y0 + TwoThirds * weight.Y;
      _y2 = OneThirds * region.Y1 + TwoThirds * weight.Y;

      DistributeIndices(indices);
    }

    internal override int NodeIndex(Locus locus)
    {
      // A locus exactly on a cut is given the lower slab.
      if (locus.Y <= _y1) return 0;
      if (locus.Y <= _y2) return 1;
      return 2;
    }

    internal override OrthogonalBox RegionAt(int index) => index switch
    {
      0 => new OrthogonalBox(Region.X0, Region.Y0, Region.Z0, Region.X1, _y1, Region.Z1),
      1 => new OrthogonalBox(Region.X0, _y1, Region.Z0, Region.X1, _y2, Region.Z1),
      2 => new OrthogonalBox(Region.X0, _y2, Region.Z0, Region.X1, Region.Y1, Region.Z1),
      _ => throw new IndexOutOfRangeException("index must be larger than or equal to zero and smaller than NodeCount")
    };

    /// <summary>
    /// Row k orders the slabs nearest-first from slab k; from the middle slab, slab 0 comes before
    /// slab 2.
    /// </summary>
    private static readonly int[][] _order =
    {
      new[] { 0, 1, 2 },
      new[] { 1, 0, 2 },
      new[] { 2, 1, 0 }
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
