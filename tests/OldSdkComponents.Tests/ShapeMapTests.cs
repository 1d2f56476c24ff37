/*
 * Checks the failure paths of two shape-mapping components. When the solver fails on an open quad,
 * it reports status 3 on output 1, leaves output 2 empty and puts the status into its message
 * text. Mapping a point with map data built from a new random id raises a warning.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ShapeMap;
using ShapeMap.Components;

namespace OldSdkComponents.Tests
{
  public class ShapeMapTests
  {
    /// <summary>
    /// One quad face over the four corners of the unit square in XY; a single face leaves every
    /// edge on the boundary, so the mesh is open.
    /// </summary>
    private static Mesh OpenQuad()
    {
      var mesh = new Mesh();
      mesh.Vertices.Add(0, 0, 0);
      mesh.Vertices.Add(1, 0, 0);
      mesh.Vertices.Add(1, 1, 0);
      mesh.Vertices.Add(0, 1, 0);
      mesh.Faces.AddFace(0, 1, 2, 3);
      return mesh;
    }

    [Fact]
    public void ShapeSolverReportsStatusThreeWhenTheSolverFails()
    {
      var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
      // Inputs 1 and 2 both get the same unit segment along X.
      var component = Solve.Run(new ShapeSolverComponent(), (0, OpenQuad()), (1, line), (2, line));

      Assert.Equal(3, ((GH_Integer)component.Output(1).Single()).Value);
      Assert.Empty(component.Output(2));
      Assert.Contains("(Status 3)", component.Output(0).Single().ToString());
    }

    [Fact]
    public void MapToShapeWarnsWhenAPointFailsToMap()
    {
      // The map data holds only a new random id string, and the test expects the point at (0.5,
      // 0.5, 0) to fail to map.
      var component = Solve.Run(new MapToShape(), (0, new MapData(System.Guid.NewGuid().ToString())), (1, new Point3d(0.5, 0.5, 0)));

      Assert.Contains("One or more geometries failed to map to the target.", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }
  }
}
