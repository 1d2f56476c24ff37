/*
 * Tests analysis, circle and freeform curve components. Each test sets inputs, solves the
 * component in a new document through Solve.Run and reads the outputs as flat arrays. Set and Get
 * go through the untyped Parameter, so inputs of differing types can be given, such as a Plane or
 * a Point3d for the same input, or a partial annulus. Several tests check that bad input leaves
 * FaultException null and instead yields a message or no output.
 */
using System;
using System.Linq;
using CurveComponents.Analysis;
using CurveComponents.Circles;
using CurveComponents.Freeform;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace CurveComponentsTests
{
  /// <summary>Part 031's analysis, circle and freeform curve components on plain input.</summary>
  public class CurveAnalysisTests
  {
    /// <summary>
    /// The untyped Set takes plain objects, unlike In&lt;T&gt;, which casts to Parameter&lt;T&gt;
    /// and so needs the input's exact type.
    /// </summary>
    static void Set(Component c, int index, params object[] values) => ((Parameter)c.Parameters.Input(index)).Set(values);
    static object[] Get(Component c, int index) => c.Parameters.Output(index).State.Data.Tree().AllItems.ToArray();
    /// <summary>
    /// Reads each message text by index, in the order the component reported them.
    /// </summary>
    static string[] Messages(Component c) => Enumerable.Range(0, c.State.Data.Messages.Count).Select(i => c.State.Data.Messages[i].Text).ToArray();

    [Fact]
    public void ShatterClosedCurveKeepsTheSpanAcrossTheSeam()
    {
      // Default inputs are used. The arc lengths add up to 4π, the length of a circle of radius 2,
      // so the two spans cover the whole closed curve.
      var c = Solve.Run(new ShatterCurve());
      Assert.Equal(2, c.Out<Interval>(1).Length);
      Assert.Equal(4.0 * Math.PI, Get(c, 0).Cast<Arc>().Sum(a => a.Length), 9);

      var ends = new ShatterCurve();
      // On a closed curve, ratios 0 and 1 are the same seam point, so three split ratios still
      // give two spans rather than three.
      ends.In(1, CurveLocus.FromRatio(0.0), CurveLocus.FromRatio(0.5), CurveLocus.FromRatio(1.0));
      Assert.Equal(2, Solve.Run(ends).Out<Interval>(1).Length);
    }

    [Fact]
    public void ApollonianCircleWithRightAngleAtSecondCentre()
    {
      var c = new ApollonianCircle();
      // The centres (0,0), (4,0) and (4,3) form a right angle at the second centre. Every circle
      // has radius 1.
      c.In(0, new Circle(new Point3d(0, 0, 0), 1));
      c.In(1, new Circle(new Point3d(4, 0, 0), 1));
      c.In(2, new Circle(new Point3d(4, 3, 0), 1));
      var circle = Assert.Single(Solve.Run(c).Out<Circle>(0));
      Assert.True(circle.IsValid);
      foreach (var centre in new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) })
        Assert.Equal(1.0, Math.Abs(circle.Center.DistanceTo(centre) - circle.Radius), 9);
    }

    [Fact]
    public void CurveThroughTangentsPairsAndHandles()
    {
      // Fit sets the points through the typed Parameter<Point3d> so that null entries can be
      // passed, and it expects exactly one curve with no fault.
      Curve Fit(Pear<Point3d>[] points, params Vector3d[] tangents)
      {
        var c = new CurveThroughTangents();
        ((Parameter<Point3d>)c.Parameters.Input(0)).Set(points);
        c.In(1, tangents);
        Solve.Run(c);
        Assert.Null(c.State.FaultException);
        return (Curve)Get(c, 0).Single();
      }
      // Points wrap into Pear values, and null entries stay null.
      Pear<Point3d>[] P(params Point3d?[] points) => points.Select(p => p is Point3d q ? Garden.Pear(q) : null).ToArray();

      var x = Vector3d.XAxis;
      // Four tangents with one null point among four: the fitted curve still ends at the last
      // point, (3,1,0).
      Assert.Equal(new Point3d(3, 1, 0), Fit(P(new(0, 0, 0), null, new(2, 0, 0), new(3, 1, 0)), x, x, x, Vector3d.YAxis).PointAtEnd);
      // Three points but only two tangents: the curve ends at the second point, (2,0,0), so the
      // third point is not reached.
      Assert.Equal(new Point3d(2, 0, 0), Fit(P(new(0, 0, 0), new(2, 0, 0), new(3, 1, 0)), x, x).PointAtEnd);
      Assert.True(Fit(P(new(0, 0, 0), new(2, 1, 0)), x, x).IsValid);

      var points = P(new(0, 0, 0), new(1, 1, 0), new(2, 0, 0), new(3, 1, 0));
      var unit = (Rhino.Geometry.NurbsCurve)Fit(points, x, Vector3d.YAxis, x, Vector3d.YAxis);
      // Doubling every tangent gives the same control points within 1e-9, so only the tangents'
      // directions shape the curve.
      var long_ = (Rhino.Geometry.NurbsCurve)Fit(points, 2 * x, 2 * Vector3d.YAxis, 2 * x, 2 * Vector3d.YAxis);
      for (int i = 0; i < unit.Points.Count; i++)
        Assert.True(unit.Points[i].Location.EpsilonEquals(long_.Points[i].Location, 1e-9));
    }

    [Fact]
    public void BlendThroughPointReportsDegenerateGuide()
    {
      var c = new BlendThroughPoint();
      // The last three control points coincide, so the guide has no tangent where the blend attaches.
      Set(c, 0, Curve.CreateControlPointCurve(new[] { new Point3d(0, -3, 0), new Point3d(0, -2, 0), Point3d.Origin, Point3d.Origin, Point3d.Origin }, 4));
      Solve.Run(c);
      Assert.Null(c.State.FaultException);
      Assert.Contains("Degenerate guide.", Messages(c));
    }

    [Fact]
    public void CircleStackingFallsTowardTheBoundary()
    {
      // The same target, (10,0,0), is given first as a plane's origin and then as a bare point.
      // Each set of three unit circles must end within 4 of it.
      foreach (var boundary in new object[] { new Plane(new Point3d(10, 0, 0), Vector3d.ZAxis), new Point3d(10, 0, 0) })
      {
        var c = new CircleStacking();
        c.In(0, new Circle(new Point3d(0, 0, 0), 1), new Circle(new Point3d(1, 5, 0), 1), new Circle(new Point3d(-3, 2, 0), 1));
        Set(c, 2, boundary);
        Assert.All(Solve.Run(c).Out<Circle>(0), circle => Assert.InRange(circle.Center.DistanceTo(new Point3d(10, 0, 0)), 0.0, 4.0));
      }
    }

    [Fact]
    public void CurveThatCannotBeConvertedIsNoFault()
    {
      // A partial annulus without area has no Rhino curve.
      var degenerate = new PartialAnnulus(Plane.WorldXY, 1, 1, 0.5);
      // Each component takes the curve that cannot be converted and must finish without a
      // FaultException.
      foreach (var c in new Component[] { new CurveLinearDomains(), new CurveCircularDomains(), new PerpendicularFrames(), new CurveToPolyline(), new MatchCurve() })
      {
        Set(c, 0, degenerate);
        Assert.Null(Solve.Run(c).State.FaultException);
      }
    }
  }
}
