/*
 * Splits a spatial tree region into eight child boxes around the mean of the given indices.
 * NodeIndex assigns a locus to a child by comparing each coordinate with that centre. RegionAt
 * returns the matching child box, and the search-order methods list the children starting from the
 * locus's own child, or in reverse.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Geometry.SpatialTree
{
  internal sealed class Xyz : Nodes
  {
    private readonly Locus _centre;

    internal Xyz(ISpatialTree tree, OrthogonalBox region, int[] indices)
    :base(tree, region, 8)
    {
      if (indices is null)
        throw new ArgumentNullException(nameof(indices));

      // The split point is the mean of these indices, not the box midpoint, so child boxes can
      // differ in size; it is set before the indices are distributed.
      _centre = tree.Mean(indices);
      DistributeIndices(indices);
    }

    internal override int NodeIndex(Locus locus)
    {
      // A coordinate equal to the centre counts as the lower side, so points on a split plane go
      // to the lower child.
      var x = locus.X <= _centre.X;
      var y = locus.Y <= _centre.Y;
      var z = locus.Z <= _centre.Z;

      return NodeIndex(x, y, z);
    }

    /// <summary>
    /// Low z (z true) gives children 0 to 3 and high z gives 4 to 7, matching the Z ranges in
    /// RegionAt.
    /// </summary>
    private static int NodeIndex(bool x, bool y, bool z) => z
      ? Maths.DoubleIf(x, y, 0, 3, 1, 2)
      : Maths.DoubleIf(x, y, 4, 7, 5, 6);

    internal override OrthogonalBox RegionAt(int index)
    {
      return index switch
      {
        0 => new OrthogonalBox(Region.X0, Region.Y0, Region.Z0, _centre.X, _centre.Y, _centre.Z),
        1 => new OrthogonalBox(_centre.X, Region.Y0, Region.Z0, Region.X1, _centre.Y, _centre.Z),
        2 => new OrthogonalBox(_centre.X, _centre.Y, Region.Z0, Region.X1, Region.Y1, _centre.Z),
        3 => new OrthogonalBox(Region.X0, _centre.Y, Region.Z0, _centre.X, Region.Y1, _centre.Z),
        4 => new OrthogonalBox(Region.X0, Region.Y0, _centre.Z, _centre.X, _centre.Y, Region.Z1),
        5 => new OrthogonalBox(_centre.X, Region.Y0, _centre.Z, Region.X1, _centre.Y, Region.Z1),
        6 => new OrthogonalBox(_centre.X, _centre.Y, _centre.Z, Region.X1, Region.Y1, Region.Z1),
        7 => new OrthogonalBox(Region.X0, _centre.Y, _centre.Z, _centre.X, Region.Y1, Region.Z1),
        _ => throw new IndexOutOfRangeException(
        "index must be larger than or equal to zero and smaller than NodeCount"),
      };
    }

    #region Search Order

    /// <summary>
    /// Each row begins with its own child index, so the near search always visits the locus's own
    /// child first.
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
      var idx = NodeIndex(locus);
      for (var i = 0; i < 8; i++)
        yield return _order[idx][i];
    }

    internal override IEnumerable<int> FarSearchOrder(Locus locus)
    {
      var idx = NodeIndex(locus);
      // Walks the same row backwards, so the locus's own child comes last.
      for (var i = 7; i >= 0; i--)
        yield return _order[idx][i];
    }

    #endregion
  }
}
