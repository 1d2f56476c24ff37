/*
 * Checks that the current and the two older shape solver components clear the warnings of one
 * solution before the next. Each component is first solved with a point as its shape. The source
 * of the shape input is then refilled with an open quad, and the same document is solved again.
 * Only the second solution's single warning may remain.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using ShapeMap.Components;

namespace OldSdkComponents.Tests
{
  /// <summary>Shape solvers solved twice.</summary>
  public class ShapeSolverWarningTests
  {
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

    // A point is no shape (invalid geometry); the open quad then fails only in the solver stand-in.
    private static string[] WarningsOfSecondSolution(GH_Component component, params (int input, object value)[] others)
    {
      Solve.Run(component, new[] { (0, (object)new Point3d(0, 0, 0)) }.Concat(others).ToArray());
      var shape = component.Params.Input[0].Sources[0];
      shape.ClearData();
      shape.AddVolatileDataList(new GH_Path(0), new[] { OpenQuad() });
      component.OnPingDocument().NewSolution(false);
      return component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).ToArray();
    }

    [Fact]
    public void ShapeSolverDropsTheWarningsOfTheSolutionBefore()
    {
      var line = new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0));
      var warnings = WarningsOfSecondSolution(new ShapeSolverComponent(), (1, line), (2, line));

      Assert.Single(warnings);
      Assert.Contains("(Status 3)", warnings[0]);
    }

    [Fact]
    public void OlderShapeSolversDropTheWarningsOfTheSolutionBefore()
    {
      // The older components are given only the shape input, so no other feeds are passed.
      foreach (var component in new GH_Component[] { new ShapeSolverComponent_OBSOLETE(), new ShapeSolverComponent_OBSOLETE2() })
      {
        var warnings = WarningsOfSecondSolution(component);

        Assert.Single(warnings);
        Assert.Contains("Error code 3", warnings[0]);
      }
    }
  }
}
