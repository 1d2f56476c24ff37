/*
 * Three curve component behaviours, each checked in a fresh document solved by Solve.Run: a
 * maximum along X on a closed circle, the index output of the proximity component, and the upgrade
 * of an old arc component to ArcFromTangent. The upgrade test calls Solve.Start itself because it
 * solves nothing.
 */
using System.Collections.Generic;
using CurveComponents.Analysis;
using CurveComponents.Arcs;
using Grasshopper2.Doc;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace CurveComponentsTests
{
  /// <summary>A maximum at a closed curve's seam, the closest shape's index, and the tangent arc upgrade.</summary>
  public class SeamMaximumShapeIndexTests
  {
    [Fact]
    public void MaximumAtTheSeamIsReportedOnce()
    {
      var c = new CurveLocalMaxima();
      ((Parameter)c.Parameters.Input(0)).Set(new object[] { new ArcCurve(new Circle(1.0)) });
      c.In(1, Vector3d.XAxis);
      // The unit circle starts and ends at (1,0,0), its farthest point along X, so a maximum found
      // at both ends must come out as a single point.
      var max = Assert.Single(Solve.Run(c).Out<Point3d>(0));
      Assert.True(max.EpsilonEquals(new Point3d(1, 0, 0), 1e-9));
    }

    [Fact]
    public void IndexCountsSkippedShapes()
    {
      var c = new CurveProximity();
      ((Parameter)c.Parameters.Input(1)).Set(new object[] { "no shape", new Point3d(3, 0, 0) });
      // The text at position 0 is no shape and is skipped, but the point still gets index 1, not
      // 0.
      Assert.Equal(1, Assert.Single(Solve.Run(c).Out<int>(3)));
    }

    public sealed class OldParam { public List<object> Recipients = new(); }
    /// <summary>
    /// Three inputs and three outputs, each with an empty Recipients list, are all the upgrader
    /// gets from the old component.
    /// </summary>
    public sealed class OldParams
    {
      public List<object> Input = new() { new OldParam(), new OldParam(), new OldParam() };
      public List<object> Output = new() { new OldParam(), new OldParam(), new OldParam() };
    }
    public sealed class OldArc { public OldParams Params = new(); public string Name = "Arc"; }

    [Fact]
    public void TangentArcUpgradesToTangentArc()
    {
      Solve.Start();
      var upgraded = ((IUpgradeGh1Component)new ArcFromTangentUpgrader()).Upgrade(new IGH_Component(new OldArc()));
      Assert.IsType<ArcFromTangent>(upgraded);
    }
  }
}
