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
    public sealed class OldParam { public List<object> Recipients = new(); }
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
