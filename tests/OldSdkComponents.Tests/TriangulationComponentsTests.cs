using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using TriangulationComponents;

namespace OldSdkComponents.Tests
{
  public class TriangulationComponentsTests
  {
    // Five points: the corners of a square and its centre.
    private static readonly Point3d[] Square = { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(2, 2, 0) };

    [Fact]
    public void DelaunayOfSquareAndCentreGivesFourTriangles()
    {
      var component = Solve.Run(new Component_Delaunay(), (0, Square));

      var mesh = ((GH_Mesh)component.Output(0).Single()).Value;
      Assert.Equal(5, mesh.Vertices.Count);
      Assert.Equal(4, mesh.Faces.Count);
    }

    [Fact]
    public void ConvexHullLeavesOutTheInnerPoint()
    {
      var component = Solve.Run(new Component_ConvexHull(), (0, Square));

      var indices = component.Output(2).Cast<GH_Integer>().Select(x => x.Value).OrderBy(x => x);
      Assert.Equal(new[] { 0, 1, 2, 3 }, indices);
    }

    [Fact]
    public void DelaunayOfTwoPointsReportsTooFewPoints()
    {
      var component = Solve.Run(new Component_Delaunay(), (0, Square.Take(2).ToArray()));

      Assert.Contains("Insufficient points for triangulation. You need at least 3.", component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
      Assert.Empty(component.Output(0).Where(x => x != null));
    }
  }
}
