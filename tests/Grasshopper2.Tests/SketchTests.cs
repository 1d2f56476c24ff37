/*
 * Tests constraint sketch types: arcs that close into circles, value text written under a
 * comma-decimal culture, and single solver steps for collinear, tangent and arc radius goals. It
 * also covers collapsing a line held at its midpoint and parsing relation factors. Consol types
 * and SketchRelations are reached through reflection on the assembly that holds the constraint
 * Curve type, looked up by full name with throwOnError set, so a missing type fails at lookup.
 * Solver steps hand back new locations through out parameters, and the tangency test feeds them
 * into fresh nodes to iterate.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Constraints;
using Grasshopper2.Types.Constraints.Goals;
using Rhino.Geometry;
using Curve = Grasshopper2.Types.Constraints.Curve;

namespace Grasshopper2Tests
{
  /// <summary>Constraint curves, values and solver steps, and the sketch's collapse and relation text.</summary>
  public class SketchTests
  {
    static readonly Assembly s_core = typeof(Curve).Assembly;

    public SketchTests() => Core.Start();

    [Fact]
    public void AFullCircleArcBecomesTheCircleItRunsRound()
    {
      // An arc of 2π round centre (1,2) with radius 3 covers the whole circle, so after conversion
      // to a constraint curve it must report a circle of radius 3.
      Curve curve = new Arc(new Circle(new Point3d(1, 2, 0), 3), 2 * Math.PI);
      Assert.Equal(EdgeType.Circle, curve.Type);
      Assert.Equal(3.0, curve.Radius, 9);
    }

    [Fact]
    public void ValuesMadeUnderACommaCultureReadBackAsTheSameKind()
    {
      var culture = CultureInfo.CurrentCulture;
      // de-DE uses a comma as decimal separator, the same character that can separate coordinate
      // parts; the round trip must give back the same kind and the exact decimals.
      CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
      try
      {
        var number = Value.Create(Value.CreateNumber(1.5m).Text);
        Assert.Equal(ValueKind.Number, number.Type);
        Assert.Equal(1.5m, number.Number);
        var coordinate = Value.Create(Value.CreateCoordinate(1.5m, -2.25m).Text);
        Assert.Equal(ValueKind.Coordinate, coordinate.Type);
        Assert.Equal((1.5m, -2.25m), coordinate.Coordinate);
      }
      finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void CollinearStepKeepsTheLengthOfASteepSegment()
    {
      // ab lies on the X axis and cd is an upright segment of length 2 crossing it at x 5; the
      // step must bring cd onto the line while its length stays 2 to six decimals.
      Point2d a = new(0, 0), b = new(10, 0), c = new(5, -1), d = new(5, 1);
      Assert.True(Goal.SolveCollinear(ref a, ref b, ref c, ref d));
      Assert.Equal(2.0, c.DistanceTo(d), 6);
    }

    [Fact]
    public void TangencyStepsCloseTheGap()
    {
      // Two circles of radii 1 and 2 whose centres are 6 apart.
      Node a = Node.CreateFree(new Point2d(0, 0)), b = Node.CreateFree(new Point2d(1, 0));
      Node c = Node.CreateFree(new Point2d(6, 0)), d = Node.CreateFree(new Point2d(8, 0));
      // Each step returns new positions for all four nodes, and the tuple rebuilds the nodes at
      // those positions so the next step starts from the moved state.
      for (int i = 0; i < 40; i++)
      {
        Assert.True(Goal.SolveCircleCircleTangent(a, b, c, d, out var aa, out var bb, out var cc, out var dd));
        (a, b, c, d) = (a.WithLocation(aa), b.WithLocation(bb), c.WithLocation(cc), d.WithLocation(dd));
      }
      // Radii are centre-to-rim distances; external tangency means the distance between centres
      // equals their sum, and the 0.5 floor rejects a step that closes the gap by shrinking a
      // circle.
      double ra = a.Location.DistanceTo(b.Location), rc = c.Location.DistanceTo(d.Location);
      Assert.Equal(ra + rc, a.Location.DistanceTo(c.Location), 3);
      Assert.True(ra > 0.5 && rc > 0.5);

      // A line passing 3 above a unit circle is drawn towards it.
      Node p = Node.CreateFree(new Point2d(-5, 3)), q = Node.CreateFree(new Point2d(5, 3));
      Node centre = Node.CreateFree(new Point2d(0, 0)), rim = Node.CreateFree(new Point2d(1, 0));
      Assert.True(Goal.SolveLineCircleTangent(p, q, centre, rim, out var pp, out var qq, out var cc2, out var rr));
      // The gap is the distance from the centre to the infinite line, since the flag is false,
      // minus the radius; it starts at 3 - 1 = 2, and one step must reduce it.
      var gap = new Line(pp.X, pp.Y, 0, qq.X, qq.Y, 0).DistanceTo(new Point3d(cc2.X, cc2.Y, 0), false) - cc2.DistanceTo(rr);
      Assert.True(gap < 2.0);
    }

    [Fact]
    public void ArcRadiusStepKeepsTheArcsSideAndBendsAStraightEdge()
    {
      // A half circle bulging to the right over a fixed chord of 2, asked for a radius of 2.
      Node fa = Node.CreateFixed(new Point2d(0, 0)), fb = Node.CreateFixed(new Point2d(2, 0));
      // Bulge is sagitta over chord, so a half circle has 1/2 = 0.5 with the sign marking its
      // side; for radius 2 the sagitta is 2 - √(4 - 1) ≈ 0.268, giving about -0.134 on the same
      // side.
      Assert.True(Goal.SolveArcRadius(fa, fb, -0.5, 2, out _, out _, out var bulge));
      Assert.Equal(-(2 - Math.Sqrt(3)) / 2, bulge, 9);

      // A straight edge gets a bulge that gives the radius.
      Node a = Node.CreateFree(new Point2d(0, 0)), b = Node.CreateFree(new Point2d(2, 0));
      // A zero bulge has no side to keep, so only the magnitude is checked against the same
      // chord-2 value.
      Assert.True(Goal.SolveArcRadius(a, b, 0, 2, out _, out _, out var bent));
      Assert.Equal((2 - Math.Sqrt(3)) / 2, Math.Abs(bent), 9);
    }

    [Fact]
    public void CollapsingALineWhoseMidpointIsTheOriginJoinsItsEndsAtTheOrigin()
    {
      // Empty gives the starting sketch and each AddLine or Add call returns a new sketch, so the
      // result is reassigned every time.
      var sketchType = s_core.GetType("Grasshopper2.Types.Constraints.Consol.Sketch", true)!;
      var lineType = s_core.GetType("Grasshopper2.Types.Constraints.Consol.Line", true)!;
      var sketch = sketchType.GetProperty("Empty")!.GetValue(null)!;
      var origin = sketchType.GetProperty("Origin")!.GetValue(sketch)!;
      // The line runs from (-1,0) to (1,0); the fifth slot takes the by-ref Line argument, which
      // Invoke writes back into args.
      var args = new object?[] { -1.0, 0.0, 1.0, 0.0, null };
      sketch = sketchType.GetMethod("AddLine", new[] { typeof(double), typeof(double), typeof(double), typeof(double), lineType.MakeByRefType() })!
        .Invoke(sketch, args)!;
      var line = args[4]!;
      var midpoint = Activator.CreateInstance(s_core.GetType("Grasshopper2.Types.Constraints.Consol.Constraints.Midpoint", true)!, origin, line)!;
      // Picks the only non-generic Add overload to add the constraint tying the sketch origin to
      // the line's midpoint.
      sketch = sketchType.GetMethods().Single(m => m.Name == "Add" && !m.IsGenericMethod).Invoke(sketch, new[] { midpoint })!;

      // Collapsing joins both ends of the line; since its midpoint is pinned to the origin, they
      // must merge into the origin and leave exactly one Point entity.
      var collapse = sketchType.GetMethod("Collapse", new[] { lineType, lineType.MakeByRefType() })!;
      var collapsed = collapse.Invoke(sketch, new object?[] { line, null })!;
      var points = ((System.Collections.IEnumerable)sketchType.GetProperty("Entities")!.GetValue(collapsed)!).Cast<object>()
        .Where(e => e.GetType().Name == "Point").ToArray();
      Assert.Single(points);
    }

    [Fact]
    public void NegativeFactorsOfARelationParse()
    {
      // Parse is static, takes the text and a flag passed as false, and returns a Result holding a
      // factor and an offset.
      var parse = s_core.GetType("Grasshopper2.Types.Constraints.SketchRelations", true)!.GetMethod("Parse")!;
      (double, double) Parsed(string text)
      {
        var result = (Result<(double, double)>)parse.Invoke(null, new object[] { text, false })!;
        Assert.True(result.Success, text);
        return result.Value;
      }
      // The relation's own label writes a factor of -2 and an offset of 3 as "×-2 +3".
      Assert.Equal((-2.0, 3.0), Parsed("×-2 +3"));
      // A bare -2x is a factor of -2 with no offset, which reads as zero.
      Assert.Equal((-2.0, 0.0), Parsed("-2x"));
    }
  }
}
