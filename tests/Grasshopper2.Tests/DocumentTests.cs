using System;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2Tests
{
  /// <summary>Stored key values and the drawing curves on plain input.</summary>
  public class DocumentTests
  {
    public DocumentTests() => Core.Start();

    [Fact]
    public void KeyedValuesWithANullStorableReadBack()
    {
      var values = new KeyedValues();
      values.Set("Empty", (IStorable)null);
      values.Set("Count", 3);

      var restored = IO.ReadStorableFromByteArray<KeyedValues>(IO.WriteStorableToByteArray(values));

      Assert.Equal(3, restored.Get("Count", 0));
    }

    [Fact]
    public void BezierExtremesStayInsideTheCurve()
    {
      // The x derivative has roots near -2.22 and 0.22; only the second lies on the curve.
      var curve = new BezierF(0, 0, -1, 0, 0, 0, 5, 0);
      curve.Extremes(out var x, out _);

      Assert.Single(x);
      Assert.InRange(x[0], 0.2f, 0.25f);
    }

    [Fact]
    public void BezierEndTangentMatchesTheTangentJustInside()
    {
      var curve = new BezierF(0, 0, 1, 0, 2, 0, 3, 0);

      Assert.Equal(curve.TangentAt(1e-4f).Width, curve.TangentAt(0f).Width, 2);
      Assert.Equal(curve.TangentAt(1 - 1e-4f).Width, curve.TangentAt(1f).Width, 2);
    }

    [Fact]
    public void EllipseTurnedThreeQuartersKeepsItsParameter()
    {
      // Turned by 270 degrees, the x axis of the ellipse points down, so t = 0 lies at (0, -2).
      var ellipse = new EllipseParametricEquation(0, 0, 1.5f * (float)Math.PI, 2, 1);
      var point = ellipse.Evaluate(0);

      Assert.Equal(0, point.X, 3);
      Assert.Equal(-2, point.Y, 3);
    }
  }
}
