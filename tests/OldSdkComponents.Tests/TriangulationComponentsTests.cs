/*
 * Checks the 2D Delaunay, 2D convex hull and 3D convex hull components. The inputs are a square
 * with its centre, the same square stood upright in XZ, and a unit cube with its centre. The
 * upright cases show that the planar components work in a plane fitted to the points. The last two
 * tests show that too few points give an error message on the component. An exception in one
 * component becomes an error on it, and the other components in the same document still solve.
 */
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

      // Output 2 holds the indices of the hull points; they are sorted because their order is not
      // under test.
      var indices = component.Output(2).Cast<GH_Integer>().Select(x => x.Value).OrderBy(x => x);
      Assert.Equal(new[] { 0, 1, 2, 3 }, indices);
    }

    [Fact]
    public void DelaunayOfAnUprightSquareUsesTheFittedPlane()
    {
      // Each (x, y, 0) becomes (x, 0, y), putting the square in the XZ plane. Projected onto XY,
      // every point would fall on the line y = 0.
      var upright = Square.Select(p => new Point3d(p.X, 0, p.Y)).ToArray();

      var component = Solve.Run(new Component_Delaunay(), (0, upright));

      Assert.Equal(4, ((GH_Mesh)component.Output(0).Single()).Value.Faces.Count);
    }

    [Fact]
    public void ConvexHullOfAnUprightSquareUsesTheFittedPlane()
    {
      var upright = Square.Select(p => new Point3d(p.X, 0, p.Y)).ToArray();

      var component = Solve.Run(new Component_ConvexHull(), (0, upright));

      var indices = component.Output(2).Cast<GH_Integer>().Select(x => x.Value).OrderBy(x => x);
      Assert.Equal(new[] { 0, 1, 2, 3 }, indices);
    }

    [Fact]
    public void ConvexHull3DOfACubeAndItsCentreIsTheCubesTwelveTriangles()
    {
      // Bits 0, 1 and 2 of i give X, Y and Z, so i from 0 to 7 lists all eight corners of the unit
      // cube. The centre (0.5, 0.5, 0.5) is appended as index 8.
      var cube = Enumerable.Range(0, 8).Select(i => new Point3d(i & 1, (i >> 1) & 1, (i >> 2) & 1)).Append(new Point3d(0.5, 0.5, 0.5)).ToArray();

      var component = Solve.Run(new Component_ConvexHull3D(), (0, cube));

      // The hull keeps the eight corners and splits each of the six square sides into two
      // triangles, for twelve faces. Output 1 lists the corner indices 0 to 7 and leaves out the
      // centre.
      var hull = ((GH_Mesh)component.Output(0).Single()).Value;
      Assert.Equal(8, hull.Vertices.Count);
      Assert.Equal(12, hull.Faces.Count);
      Assert.True(hull.IsClosed);
      Assert.Equal(Enumerable.Range(0, 8), component.Output(1).Cast<GH_Integer>().Select(x => x.Value).OrderBy(x => x));
    }

    [Fact]
    public void AComponentsExceptionIsAnErrorOnItAndTheSolutionGoesOn()
    {
      // Three points make no hull: the component reports only that, and the solution goes on.
      var hull = new Component_ConvexHull3D();
      var delaunay = new Component_Delaunay();
      // Both components sit in one document and are solved by a single NewSolution. This is how
      // the test shows that the hull's failure does not stop Delaunay.
      var doc = new GH_Document();
      Grasshopper.Instances.DocumentServer.AddDocument(doc);
      // The hull gets the first three corners, one short of the four it needs; Delaunay gets all
      // five points.
      foreach (var (component, points) in new (GH_Component, Point3d[])[] { (hull, Square.Take(3).ToArray()), (delaunay, Square) })
      {
        var source = new Grasshopper.Kernel.Parameters.Param_GenericObject();
        source.AddVolatileDataList(new Grasshopper.Kernel.Data.GH_Path(0), points);
        component.Params.Input[0].AddSource(source);
        doc.AddObject(component, false);
      }

      doc.NewSolution(false);

      var errors = hull.RuntimeMessages(GH_RuntimeMessageLevel.Error);
      Assert.Contains("Insufficient points for convex diagram. You need at least four.", errors);
      // The count of 1 shows the failure is reported as one message, not repeated.
      Assert.Equal(1, errors.Count);
      // Delaunay still produced its four triangles in the same solution in which the hull failed.
      Assert.Equal(4, ((GH_Mesh)delaunay.Output(0).Single()).Value.Faces.Count);
    }

    [Fact]
    public void DelaunayOfTwoPointsReportsTooFewPoints()
    {
      // Two points are one short of the three a triangulation needs.
      var component = Solve.Run(new Component_Delaunay(), (0, Square.Take(2).ToArray()));

      Assert.Contains("Insufficient points for triangulation. You need at least 3.", component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
      // Null entries are filtered out first, so the check is that no mesh came out.
      Assert.Empty(component.Output(0).Where(x => x != null));
    }
  }
}
