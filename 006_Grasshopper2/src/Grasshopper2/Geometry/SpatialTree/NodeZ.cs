/*
 * Splits a box into three stacked slabs along Z and places indices into them. The two cut heights
 * are blends of the region's Z bounds with the mean Z of the indexed points, so the cuts follow
 * the points. Near and far searches list all three slabs, ordered from the slab that holds the
 * query locus.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Geometry.SpatialTree
{
  sealed class NodeZ : Nodes
  {
    const int ZCount = 3;
    /// <summary>
    /// Row i lists the slabs in order of nearness to slab i. The middle row visits slab 0 before
    /// slab 2.
    /// </summary>
    static readonly int[][] _order = new int[][]
    {
      new int[] { 0, 1, 2 },
      new int[] { 1, 0, 2 },
      new int[] { 2, 1, 0 }
    };

    readonly double _z1;
    readonly double _z2;

    internal NodeZ(ISpatialTree tree, OrthogonalBox region, int[] indices) : base(tree, region, ZCount)
    {
      if (indices is null)
      {
        throw new ArgumentNullException(nameof(indices));
      }

      var mean = tree.Mean(indices);
      _z1 = (OneThirds * region.Z0) + (TwoThirds * mean.Z);
      _z2 = (OneThirds * region.Z1) + (TwoThirds * mean.Z);

      DistributeIndices(indices);
    }

    internal override int NodeIndex(Locus locus)
    {
      // Boundaries are inclusive. With cuts at 2 and 5, Z=2 gives 0, Z=4 gives 1 and Z=6 gives 2.
      if (locus.Z <= _z1)
      {
        return 0;
      }

      if (locus.Z <= _z2)
      {
        return 1;
      }

      return 2;
    }

    internal override OrthogonalBox RegionAt(int index)
    {
      return index switch
      {
        0 => new OrthogonalBox(Region.X0, Region.Y0, Region.Z0, Region.X1, Region.Y1, _z1),
        1 => new OrthogonalBox(Region.X0, Region.Y0, _z1, Region.X1, Region.Y1, _z2),
        2 => new OrthogonalBox(Region.X0, Region.Y0, _z2, Region.X1, Region.Y1, Region.Z1),
        _ => throw new IndexOutOfRangeException($"{nameof(index)} must be larger than or equal to zero and smaller than {nameof(NodeCount)}"),
      };
    }

    internal override IEnumerable<int> NearSearchOrder(Locus locus)
    {
      var idx = NodeIndex(locus);

      for (int i = 0; i < ZCount; i++)
        yield return _order[idx][i];
    }

    internal override IEnumerable<int> FarSearchOrder(Locus locus)
    {
      var idx = NodeIndex(locus);

      // This walks the same row backwards, so the locus's own slab comes last.
      for (int i = ZCount - 1; i >= 0; i--)
        yield return _order[idx][i];
    }
  }
}
