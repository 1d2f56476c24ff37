/*
 * Tests polygon and polyline components: faults and messages on bad input, and geometry on good
 * input. Each test sets inputs, solves through Solve.Run, and reads FaultException, the message
 * list, or output items through Get or Out.
 */
using System.Linq;
using CurveComponents.Polygons;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace CurveComponentsTests
{
  /// <summary>Part 031's polygon and polyline components on plain input.</summary>
  public class PolygonsTests
  {
    /// <summary>
    /// Output items read without knowing their type, for outputs holding general curves.
    /// </summary>
    static object[] Get(Component c, int index) => c.Parameters.Output(index).State.Data.Tree().AllItems.ToArray();

    [Fact]
    public void ConvexHullOfOnlyNullPointsReportsEmptyPoints()
    {
      var c = new ConvexHull2D();
      ((Parameter<Point3d>)c.Parameters.Input(1)).Set(new Pear<Point3d>[] { null, null });
      Solve.Run(c);
      Assert.Equal("Empty Points", c.State.FaultException.Message);
    }

    [Fact]
    public void PolyarcThroughRepeatedFirstPointStartsThere()
    {
      var c = new PolyarcNPoints();
      // The first point is repeated. The curve must still start at that point and end at the last
      // one, (2,1,0).
      c.In(0, new Point3d(0, 0, 0), new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 1, 0));
      c.In(1, 0);
      var curve = (Curve)Get(Solve.Run(c), 0).Single();
      Assert.Equal(new Point3d(0, 0, 0), curve.PointAtStart);
      Assert.Equal(new Point3d(2, 1, 0), curve.PointAtEnd);
    }

    [Fact]
    public void PolyarcSequenceLengthAfterALoneVertexIsAnError()
    {
      var c = new PolyarcSequence();
      ((Parameter)c.Parameters.Input(0)).Set(new object[] { new Point3d(0, 0, 0), 2.0, new Point3d(3, 3, 0) });
      var curve = (Curve)Get(Solve.Run(c), 0).Single();
      Assert.True(curve.IsValid);
      Assert.Equal(new Point3d(3, 3, 0), curve.PointAtEnd);
      Assert.Equal("Invalid constraint order.", c.State.Data.Messages[0].Text);
    }

    [Fact]
    public void PolylineAnglesOnAnOffsetPlaneKeepsSegmentLengths()
    {
      var c = new PolylineAngles();
      // The plane's origin and the start point are both (10,0,0). Lengths of 2 at 0° and then 90°
      // give (10,0,0) → (12,0,0) → (12,2,0).
      c.In(0, new Plane(new Point3d(10, 0, 0), Vector3d.ZAxis));
      c.In(1, new Point3d(10, 0, 0));
      c.In(2, 2.0, 2.0);
      c.In(3, Angle.FromDegrees(0), Angle.FromDegrees(90));
      var polyline = Assert.Single(Solve.Run(c).Out<Polyline>(0));
      Assert.Equal(new[] { new Point3d(10, 0, 0), new Point3d(12, 0, 0), new Point3d(12, 2, 0) }, polyline.ToArray());
    }

    [Fact]
    public void PolylineAnglesWithoutAnglesDoesNotFail()
    {
      var c = new PolylineAngles();
      // The angle input is set to an empty list; solving must not fault.
      c.In<Angle>(3);
      Solve.Run(c);
      Assert.Null(c.State.FaultException);
    }

    [Fact]
    public void RectangleOnAnEdgeParallelToTheHintIsReported()
    {
      var c = new RectangleFromLine();
      // The edge runs along z, and the component reports "Parallel Direction." as its first
      // message.
      c.In(0, new Line(0, 0, 0, 0, 0, 3));
      Solve.Run(c);
      Assert.Equal("Parallel Direction.", c.State.Data.Messages[0].Text);
    }
  }
}
