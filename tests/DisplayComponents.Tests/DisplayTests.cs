using System;
using System.Linq;
using System.Threading.Tasks;
using DisplayComponents;
using DisplayComponents.Analysis;
using DisplayComponents.Colours;
using DisplayComponents.Gradients;
using DisplayComponents.Time;
using Grasshopper2.Types.Colour;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace DisplayComponentsTests
{
  /// <summary>Part 026's components on plain input.</summary>
  public class DisplayTests
  {
    [Fact]
    public void DensityBarGraphWithOnlyATotalCountFinishes()
    {
      // 10 x 10 boundary, Nx 105 and no Ny: 10 x 10 (100) and 10 x 11 (110) lie equally far from 105.
      var c = new PointDensityHistogram();
      c.In(2, 105);
      c.In<int>(3);
      Assert.True(Task.Run(() => Solve.Run(c)).Wait(TimeSpan.FromSeconds(30)), "the solution does not end");
      Assert.Single(c.Out<Mesh>(0));
    }

    [Fact]
    public void GradientAndColourOutputs()
    {
      // A zero-length target keeps the input gradient (with a warning).
      var remap = new RemapGradient();
      remap.In(2, new Interval(5, 5));
      Assert.IsAssignableFrom<Gradient>(Assert.Single(Solve.Run(remap).Out<Gradient>(0)));

      // The HTML descriptor of red is #FF0000.
      var hex = new ColourToRgbByte();
      hex.In(0, Colour.FromRgb(1, 0, 0));
      Assert.Equal("#FF0000", Assert.Single(Solve.Run(hex).Out<string>(3)));
    }

    [Fact]
    public void ViewsAndSunFollowTheirInputs()
    {
      // A 3000 x 2000 frame: the camera stands one diagonal (about 3606) away, and the far plane lies beyond the frame.
      var frame = new ParallelViewFromFrame();
      frame.In(0, new Rectangle3d(Plane.WorldXY, 3000, 2000));
      var view = Assert.Single(Solve.Run(frame).Out<ViewportInfo>(0));
      view.GetFrustum(out _, out _, out _, out _, out _, out var far);
      Assert.True(far > view.CameraLocation.DistanceTo(new Point3d(1500, 1000, 0)), $"far plane at {far}");

      // A sky dome of radius 10 centred at (100,50,0): every analemma point lies on it.
      var analemma = new Analemma();
      analemma.In(0, new Sphere(new Point3d(100, 50, 0), 10));
      var points = Assert.Single(Solve.Run(analemma).Out<Polyline>(0));
      Assert.All(points, p => Assert.Equal(10.0, p.DistanceTo(new Point3d(100, 50, 0)), 6));
    }
  }
}
