using System;
using System.Threading.Tasks;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Point list walks that the curve assistants of polylines, rectangles and triangles rest on.</summary>
  public class PointListTests
  {
    // A 10-unit segment divided at distance 3 gets points at 0, 3, 6 and 9; a walk that turns back
    // on the segment never ends.
    [Fact]
    public void DivideByDistanceWalksOnAlongALongSegment()
    {
      var points = new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0) };
      double[] ts = null;
      var walk = Task.Run(() => points.DivideByDistance(3, out ts, out _));
      Assert.True(walk.Wait(TimeSpan.FromSeconds(30)));
      Assert.Equal(new[] { 0.0, 0.3, 0.6, 0.9 }, ts, (a, b) => Math.Abs(a - b) < 1e-9);
    }
  }
}
