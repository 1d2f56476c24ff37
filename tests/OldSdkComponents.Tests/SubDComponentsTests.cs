using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LinearXForms;
using MassXForms;
using QuadRemeshComponents;
using Rhino;
using Rhino.Geometry;
using SubDComponents;
using XformComponents.Widget;

namespace OldSdkComponents.Tests
{
  public class SubDComponentsTests
  {
    private static bool Near(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-9;

    [Fact]
    public void SetEdgeSharpnessScalesTheNormalizedValue()
    {
      var box = new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1));
      var subd = SubD.CreateFromMesh(Mesh.CreateFromBox(box, 1, 1, 1));

      var component = Solve.Run(new SubDSetEdgeSharpnessComponent(), (0, subd), (1, new[] { 1, 2 }), (2, 0.5));

      var result = ((GH_SubD)component.Output(0).Single()).Value;
      Assert.Equal(2.0, result.Edges.Find(1).GetSharpness(false)[0]);
      Assert.Equal(2.0, result.Edges.Find(2).GetSharpness(false)[1]);
      Assert.Equal(0.0, result.Edges.Find(3).GetSharpness(false)[0]);
    }

    [Fact]
    public void QuadRemeshSettingsClampTheAdaptiveSize()
    {
      var component = Solve.Run(new QuadRemeshSettingsComponent(), (0, 500), (1, 150.0));

      var settings = ((QuadRemeshSettingsGoo)component.Output(0).Single()).Value;
      Assert.Equal(500, settings.TargetQuadCount);
      Assert.Equal(100.0, settings.AdaptiveSize);
      Assert.Contains("Adaptive Size must be in the range [0, 100].", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void PolarArraySpreadsCopiesOverTheSweep()
    {
      var component = Solve.Run(new Component_ArrayPolar(), (0, new Point3d(1, 0, 0)), (2, 4));

      var points = component.Output(0).Cast<GH_Point>().Select(p => p.Value).ToList();
      Assert.Equal(4, points.Count);
      Assert.True(Near(new Point3d(0, 1, 0), points[1]));
      Assert.True(Near(new Point3d(0, -1, 0), points[3]));
    }

    [Fact]
    public void Rotate3DTurnsAQuarterAboutZByDefault()
    {
      var component = Solve.Run(new Component_Rotate3D(), (0, new Point3d(1, 0, 0)));

      Assert.True(Near(new Point3d(0, 1, 0), ((GH_Point)component.Output(0).Single()).Value));
    }

    [Fact]
    public void CurveWidgetStartsAtTheMiddleOfItsDomain()
    {
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      var curve = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));

      var component = Solve.Run(new CurveWidgetComponent(), (0, curve), (1, new Interval(0, 4)));

      Assert.Equal(2.0, ((GH_Number)component.Output(0).Single()).Value);
      Assert.Equal(5.0, ((GH_Number)component.Output(1).Single()).Value, 9);
      Assert.True(Near(new Point3d(5, 0, 0), ((GH_Point)component.Output(2).Single()).Value));
    }
  }
}
