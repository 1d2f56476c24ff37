/*
 * Tests Freeform and Lines components with plain input. Each test sets inputs through In or the
 * untyped Parameter.Set, solves through Solve.Run, and checks the output values or the message
 * texts. The Lines tests check geometry against the equation or shape it must satisfy rather than
 * against fixed points.
 */
using System;
using System.Linq;
using CurveComponents.Freeform;
using CurveComponents.Lines;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Rhino.Geometry;

namespace CurveComponentsTests
{
  /// <summary>Part 031's Freeform and Lines components on plain input.</summary>
  public class CurveFreeformLinesTests
  {
    /// <summary>
    /// Output 0's items, read without knowing their type.
    /// </summary>
    static object[] Curves(Component c) => c.Parameters.Output(0).State.Data.Tree().AllItems.ToArray();

    static string[] Messages(Component c)
      => Enumerable.Range(0, c.State.Data.Messages.Count).Select(i => c.State.Data.Messages[i].Text).ToArray();

    // Freeform

    [Fact]
    public void JoinFirstMatchCarriesOnAfterAFlippedSegment()
    {
      var c = new JoinCurves();
      ((Parameter)c.Parameters.Input(0)).Set(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)),
        new LineCurve(new Point3d(2, 0, 0), new Point3d(1, 0, 0)), new LineCurve(new Point3d(2, 0, 0), new Point3d(3, 0, 0)));
      c.In(1, (int)JoinMethod.FirstMatch);
      Assert.IsType<PolyCurve>(Assert.Single(Curves(Solve.Run(c))));
    }

    [Theory]
    [InlineData(OffsetStyle.Sharp)]
    [InlineData(OffsetStyle.Loose)]
    public void OffsetRectangleToLength(OffsetStyle style)
    {
      var c = new OffsetToLength();
      ((Parameter)c.Parameters.Input(0)).Set(new Rectangle3d(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)));
      c.In(1, 12.0);
      c.In(2, (int)style);
      Assert.Equal(1.0, Assert.Single(Solve.Run(c).Out<double>(1)), 12);
    }

    [Fact]
    public void OffsetOpenCurveToAreaIsAnError()
    {
      var c = new OffsetToArea();
      ((Parameter)c.Parameters.Input(0)).Set(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0) }));
      Solve.Run(c);
      Assert.Null(c.State.FaultException);
      Assert.Contains("Invalid Curve", Messages(c));
    }

    [Fact]
    public void ClampedKnotsForFewPointsAreNumbers()
    {
      var c = new UniformKnotVector();
      c.In(0, 3);
      c.In(1, 3);
      c.In(3, true);
      // With these inputs the clamped vector is [0,0,1,1].
      Assert.Equal(new[] { 0.0, 0.0, 1.0, 1.0 }, Solve.Run(c).Out<double>(0));
    }

    [Fact]
    public void PeriodicChordLengthKnotsKeepTheInteriorParameters()
    {
      var c = new SpatialKnotVector();
      // Points at x = 0, 1, 3, 6 and 10 have chord lengths 1, 2, 3 and 4, 10 in all. Normalized,
      // the cumulative sums are 0, 0.1, 0.3, 0.6 and 1.0, which the result keeps after its two
      // leading knots.
      c.In(0, new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(3, 0, 0), new Point3d(6, 0, 0), new Point3d(10, 0, 0));
      c.In(1, 3);
      c.In(2, (int)KnotSpacing.PeriodicChordLength);
      var knots = Solve.Run(c).Out<double>(0);
      // Rounding to 12 places hides floating error in the normalized sums.
      Assert.Equal(new[] { -0.2, -0.1, 0.0, 0.1, 0.3, 0.6, 1.0 }, knots.Select(k => Math.Round(k, 12)));
    }

    // Lines

    [Theory]
    [InlineData(1.0, 2.0, -2.0)]
    [InlineData(0.0, 2.0, -2.0)]
    [InlineData(1.0, 0.0, -2.0)]
    [InlineData(1.0, 2.0, 0.0)]
    public void ImplicitLineSolvesItsEquation(double a, double b, double cc)
    {
      var c = new LineImplicit();
      c.In(0, a);
      c.In(1, b);
      c.In(2, cc);
      var line = Assert.Single(Solve.Run(c).Out<Line>(0));
      Assert.Equal(0.0, a * line.From.X + b * line.From.Y + cc, 9);
      Assert.Equal(0.0, a * line.To.X + b * line.To.Y + cc, 9);
    }

    [Fact]
    public void TangentLineStopsWhereItFirstTouchesAStraightPart()
    {
      var c = new TangentLines1();
      // The tangent line starts at (-1,0,0), on the line through the curve's straight part.
      c.In(0, new Point3d(-1, 0, 0));
      ((Parameter)c.Parameters.Input(1)).Set(Rhino.Geometry.NurbsCurve.Create(false, 3, new[] { new Point3d(0, 0, 0),
        new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(3, 0, 0), new Point3d(4, 1, 0), new Point3d(5, 3, 0) }));
      var line = Assert.Single(Solve.Run(c).Out<Line>(0));
      Assert.Equal(0.0, line.To.DistanceTo(Point3d.Origin), 2);
    }
  }
}
