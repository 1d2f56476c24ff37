/*
 * Tests two intersection components by setting their inputs, solving each one alone in a new
 * document through Solve.Run, and reading their output lists.
 */
using Grasshopper2.Parameters;
using IntersectComponents.Physical;
using IntersectComponents.Regional;
using Rhino.Geometry;

namespace IntersectComponentsTests
{
  /// <summary>Which side of a line a hit lies on, and several cutters trimming one curve together.</summary>
  public class LineSideAndCutterTests
  {
    [Fact]
    public void CurveLineCallsHitsBeforeTheStartLeadingAndPastTheEndTrailing()
    {
      var c = new CurveLineIntersection();
      ((Parameter)c.Parameters.Input(0)).Set(new PolylineCurve(new[] { new Point3d(-2, -1, 0), new Point3d(-2, 1, 0), new Point3d(3, 1, 0), new Point3d(3, -1, 0) }));
      c.In(1, new Line(0, 0, 0, 1, 0, 0));
      Solve.Run(c);
      // The line runs from x 0 to 1, so its parameter equals x. The polyline crosses the axis at x
      // -2 and 3, which lie before its start and past its end.
      Assert.Equal(new[] { -2.0, 3.0 }, c.Out<double>(2));
      // Presets: 0 Trailing (after the segment), 2 Leading (before it).
      Assert.Equal(new[] { 2, 0 }, c.Out<int>(3));
    }

    [Fact]
    public void TrimWithSeveralClosedMeshesClassifiesAgainstAllOfThem()
    {
      var c = new TrimWithClosedSurfaces();
      var around = Mesh.CreateFromBox(new BoundingBox(-1, -1, -1, 1, 1, 1), 1, 1, 1);
      // At x 20 to 22 this box stays clear of the first one, so both meshes take part separately.
      var away = Mesh.CreateFromBox(new BoundingBox(20, -1, -1, 22, 1, 1), 1, 1, 1);
      ((Parameter)c.Parameters.Input(1)).Set(around, away);
      Solve.Run(c);
      Assert.Empty(c.Out<Curve>(0));
      Assert.Single(c.Out<Curve>(1));
    }
  }
}
