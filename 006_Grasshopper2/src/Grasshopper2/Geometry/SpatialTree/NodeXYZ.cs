/*
 * Splits a node's box into eight octants about the mean of its points, cutting X, Y and Z at once.
 * The constructor stores the mean as the centre before it distributes the indices. NodeIndex
 * classifies a locus by three at-or-below tests, RegionAt rebuilds the octant's box, and the two
 * search orders read the octant's _order row forwards or backwards.
 */
using System;
using System.Collections.Generic;
using static Grasshopper2.Maths;

namespace Grasshopper2.Geometry.SpatialTree
{
  internal sealed class NodeXyz : Nodes
  {
    readonly Locus _centre;

    internal NodeXyz(ISpatialTree tree, OrthogonalBox region, int[] indices) : base(tree, region, 8)
    {
      if (indices is null)
        throw new ArgumentNullException(nameof(indices));

      _centre = tree.Mean(indices);

      DistributeIndices(indices);
    }

    internal override int NodeIndex(Locus locus)
    {
      bool xMin = locus.X <= _centre.X;
      bool yMin = locus.Y <= _centre.Y;
      bool zMin = locus.Z <= _centre.Z;

      return NodeIndex(xMin, yMin, zMin);
    }

    /// <summary>
    /// Loci at or below the centre's Z get indices 0–3 and all others get 4–7, matching RegionAt,
    /// where octants 0–3 span Region.Z0 to the centre and 4–7 span the centre to Region.Z1.
    /// </summary>
    private static int NodeIndex(bool x, bool y, bool z) => z ? DoubleIf(x, y, 0, 3, 1, 2) : DoubleIf(x, y, 4, 7, 5, 6);

    internal override OrthogonalBox RegionAt(int index) => index switch
    {
      0 => new OrthogonalBox(Region.X0, Region.Y0, Region.Z0, _centre.X, _centre.Y, _centre.Z),
      1 => new OrthogonalBox(_centre.X, Region.Y0, Region.Z0, Region.X1, _centre.Y, _centre.Z),
      2 => new OrthogonalBox(_centre.X, _centre.Y, Region.Z0, Region.X1, Region.Y1, _centre.Z),
      3 => new OrthogonalBox(Region.X0, _centre.Y, Region.Z0, _centre.X, Region.Y1, _centre.Z),
      4 => new OrthogonalBox(Region.X0, Region.Y0, _centre.Z, _centre.X, _centre.Y, Region.Z1),
      5 => new OrthogonalBox(_centre.X, Region.Y0, _centre.Z, Region.X1, _centre.Y, Region.Z1),
      6 => new OrthogonalBox(_centre.X, _centre.Y, _centre.Z, Region.X1, Region.Y1, Region.Z1),
      7 => new OrthogonalBox(Region.X0, _centre.Y, _centre.Z, _centre.X, Region.Y1, Region.Z1),
      _ => throw new IndexOutOfRangeException("index must be larger than or equal to zero and smaller than NodeCount")
    };

    /// <summary>
    /// Row k begins with octant k, then the three octants sharing a face, then the three sharing
    /// only an edge, then the opposite corner; row 0, for example, is 0, then 1, 3, 4, then 2, 5,
    /// 7, then 6.
    /// </summary>
    private static readonly int[][] _order =
    {
      new[] { 0, 1, 3, 4, 2, 5, 7, 6 },
      new[] { 1, 0, 2, 5, 3, 4, 6, 7 },
      new[] { 2, 1, 3, 6, 0, 5, 7, 4 },
      new[] { 3, 0, 2, 7, 1, 4, 6, 5 },

      new[] { 4, 0, 5, 7, 1, 3, 6, 2 },
      new[] { 5, 1, 4, 6, 0, 2, 7, 3 },
      new[] { 6, 2, 5, 7, 1, 3, 4, 0 },
      new[] { 7, 3, 4, 6, 0, 2, 5, 1 }
    };

    internal override IEnumerable<int> NearSearchOrder(Locus locus)
    {
      // As an iterator, this method runs NodeIndex only when enumeration starts, not at the call.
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
