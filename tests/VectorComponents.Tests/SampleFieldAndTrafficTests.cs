using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Rhino.Geometry;
using VectorComponents.Fields;

namespace VectorComponentsTests
{
  /// <summary>Part 033's vector sample field without points.</summary>
  public class SampleFieldAndTrafficTests
  {
    [Fact]
    public void SampleFieldReadsAnchorsWhenPointsAreOmitted()
    {
      Pear<Vector3d> Sample(Point3d at, Vector3d v) => Pear<Vector3d>.Create(v, MetaData.Empty.Add(StandardNames.Display.Anchor, at));
      var c = new ThinPlate3dVectorField();
      ((Parameter<Vector3d>)c.Parameters.Input(1)).Set(Garden.TreeFromTwigs(new[] { Garden.TwigFromPears(new[] {
        Sample(new Point3d(0, 0, 0), new Vector3d(1, 0, 0)), Sample(new Point3d(4, 0, 0), new Vector3d(0, 1, 0)),
        Sample(new Point3d(0, 4, 0), new Vector3d(0, 0, 1)), Sample(new Point3d(0, 0, 4), new Vector3d(1, 1, 0)) }) }));
      Solve.Run(c);
      Assert.Empty(c.Messages());
      var field = (VectorField)Assert.Single(c.Out<Field>(0));
      Assert.Equal(0.0, (field.VectorAt(new Point3d(4, 0, 0)) - new Vector3d(0, 1, 0)).Length, 9);
    }
  }
}
