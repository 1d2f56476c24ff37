using System.Collections.Generic;
using Grasshopper2.FileTypes.ESRI;
using Grasshopper2.Geometry.Clustering;
using Grasshopper2.Geometry.SpatialTree;

namespace Grasshopper2Tests
{
  /// <summary>Shape file rings, box projection and spatial tree removal.</summary>
  public class FileTypeAndGeometryTests
  {
    // A shape record lists 0 among its part starts; the first ring must hold the first points,
    // not be an empty spurious ring.
    [Fact]
    public void RingsSplitAtListedStartsIncludingZero()
    {
      var list = new ESRI_PointList();
      for (int i = 0; i < 6; i++)
        list.Add(new ESRI_Point(i, 0));
      var rings = list.ToSegments(new HashSet<int> { 0, 3 });
      Assert.Equal(2, rings.Count);
      Assert.Equal(3, rings[0].Count);
      Assert.Equal(3, rings[1].Count);
    }

    // Outside on one axis only, the closest boundary point keeps the other coordinate;
    // an interior point moves to its nearest face only.
    [Fact]
    public void ClosestPointOnBoxBoundaryIsNotACorner()
    {
      var box = new BoxN(new PointN(0.0, 0.0), new PointN(10.0, 10.0));
      var outside = box.ClosestPointOn(new PointN(15.0, 3.0));
      Assert.Equal(10.0, outside[0]);
      Assert.Equal(3.0, outside[1]);
      var inside = box.ClosestPointOn(new PointN(3.0, 5.0));
      Assert.Equal(0.0, inside[0]);
      Assert.Equal(5.0, inside[1]);
    }

    // Forgetting an item before the first search must keep it out of searches.
    [Fact]
    public void ForgottenItemStaysOutOfSearchesBeforeFirstQuery()
    {
      var tree = new SpatialTree<Locus>((Locus p, out double x, out double y, out double z) => { x = p.X; y = p.Y; z = p.Z; });
      tree.Add(new Locus(0, 0));
      tree.Add(new Locus(5, 0));
      tree.ForgetAbout(0);
      Assert.Equal(1, tree.NearestItem(new Locus(1, 0), 0.0, 100.0));
    }
  }
}
