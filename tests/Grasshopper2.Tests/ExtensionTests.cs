/*
 * Tests of extension methods on integer arrays, plain arrays, strings and point lists, each given
 * small input whose result can be worked out by hand.
 */
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Extension methods on plain numbers, arrays, texts and point lists.</summary>
  public class ExtensionTests
  {
    [Fact]
    public void AverageOfTwoIntegersIsTheirMean()
    {
      // (2 + 4) / 2 = 3, compared as a double.
      Assert.Equal(3.0, IntegerExtensionMethods.Average(new[] { 2, 4 }));
    }

    [Fact]
    public void PopFirstLeavesTheInputIntact()
    {
      var array = new[] { 1, 2, 3 };
      // PopFirst returns an array without the first item, and the next check shows the source
      // array keeps all three items.
      Assert.Equal(new[] { 2, 3 }, array.PopFirst());
      Assert.Equal(new[] { 1, 2, 3 }, array);
    }

    [Fact]
    public void QuoteEllipsisTrimsToVeryShortLengths()
    {
      // Both trimming modes are asked for lengths of 2 and 1, too short for a quote and an
      // ellipsis, and the result must still have exactly the requested length.
      Assert.Equal(2, "abcdefghij".Trim(2, TrimmingMethod.QuoteEllipsisStart).Length);
      Assert.Equal(1, "abcdefghij".Trim(1, TrimmingMethod.QuoteEllipsisEnd).Length);
    }

    // Polyline 0 -> 10 -> 20 along x.
    [Fact]
    public void PointListLengthsAndParametersMeetAtTheEnds()
    {
      var open = new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(20, 0, 0) };
      // A length just past the total of 20 must give the last parameter, 2, and not a value beyond
      // the end.
      Assert.Equal(2.0, open.ParameterAtLength(20 + 1e-14));

      var closed = new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 0, 0) };
      // The three segments measure 10, 10 and about 14.14, so 5 can only be half of the first
      // segment: parameter 3.5 is read as 0.5 on the closed loop.
      Assert.Equal(5.0, closed.LengthAtParameter(3.5), 9);
    }
  }
}
