using Grasshopper2.Types;
using Grasshopper2.Types.Constraints;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Toggling the origin node of a constraint system, and notation text of one plain value.</summary>
  public class OriginToggleAndNotationTests
  {
    // The origin is neither fixed nor free: toggling it keeps it, and the system can still be picked in.
    [Fact]
    public void TogglingTheOriginKeepsIt()
    {
      var system = new ConstraintSystem().ToggleNodeFixing(0);
      Assert.Equal(0, system.NodeAt(Point2d.Origin, 1.0, out Node node));
      Assert.Equal(NodeType.Origin, node.Type);
    }

    // Text with neither a name nor a comma is not read, and the caller is told so.
    [Fact]
    public void OnePlainValueReportsAFailure()
    {
      Notation.TryParse("5", out var failure);
      Assert.NotNull(failure);
    }
  }
}
