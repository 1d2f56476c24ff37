/*
 * Checks number parsing with a signed coefficient before a constant, the closing of a quoted
 * literal that ends in an escaped backslash, and a two-argument smooth call. It also checks set
 * membership for values whose type has no assistant, and the Brep and arc assistants. The
 * constructor calls Core.Start before each test body runs.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Number and literal parsing, sets of unassisted values, and Brep/arc assistants.</summary>
  public class ParsingAndAssistantTests
  {
    public ParsingAndAssistantTests() => Core.Start();

    [Fact]
    public void NegativeCoefficientBeforeAConstantStaysNegative()
    {
      // -2pi must read as -2 times pi, about -6.283185307, so the sign covers the whole product;
      // the value is compared to nine decimal places.
      var result = new Parser("-2pi").ReadNumber();

      Assert.True(result.Success);
      Assert.Equal(-2 * Math.PI, result.Value, 9);
    }

    [Fact]
    public void LiteralEndingInAnEscapedBackslashCloses()
    {
      // The parser sees the text "a\\", b: the quoted run ends in an escaped backslash, so the
      // quote after it closes the literal and the scan can reach the comma outside it.
      var result = new Parser("\"a\\\\\", b").AdvanceToCharacter(',');

      Assert.True(result.Success);
    }

    [Fact]
    public void SmoothWithTwoArgumentsDoesNotThrow()
    {
      var result = Interpret.NumericExpression(Fragments.Create("smooth(0.5, 1)"));

      // Either outcome passes, a failed result or a NaN value; the test requires only that smooth
      // with two arguments returns instead of throwing.
      Assert.True(!result.Success || result.Value is double d && double.IsNaN(d));
    }

    private sealed record Tag(string Name);

    [Fact]
    public void EqualValuesWithoutAnAssistantEnterASetOnce()
    {
      var set = new AgnosticHashSet();

      // Tag is a record, so two separately built tags with the same name are equal by value; the
      // second Add returns false and Contains finds a third equal instance.
      Assert.True(set.Add(Pear<Tag>.Create(new Tag("a"))));
      Assert.False(set.Add(Pear<Tag>.Create(new Tag("a"))));
      Assert.True(set.Contains(Pear<Tag>.Create(new Tag("a"))));
    }

    [Fact]
    public void OpenBrepHasNoVolume()
    {
      var open = Brep.CreateFromSurface(new PlaneSurface(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)));

      // A single planar face is not closed, so the Brep assistant returns false and reports no
      // volume.
      Assert.False(TypeAssistantServer.Find<Brep>().Volume(open, out _));
    }

    [Fact]
    public void ArcExtremesIncludeItsEndPoints()
    {
      // A half circle standing on the XY plane, rising from its start to the top and back down.
      var arc = new Arc(new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis), 1.0, Math.PI);
      // With world XY as reference the extremes are measured along Z; the ends of the half circle
      // sit at Z 0 and its top at Z 1, so the minimum must land on an end point.
      TypeAssistantServer.FindCurveAssistantByType(typeof(Arc)).FindPositionExtremes(arc, Plane.WorldXY, out var minimum, out var maximum);

      Assert.Equal(0.0, arc.PointAt(minimum).Z, 9);
      Assert.Equal(1.0, arc.PointAt(maximum).Z, 9);
    }
  }
}
