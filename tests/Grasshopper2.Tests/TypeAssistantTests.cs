/*
 * Tests curve assistants looked up by Rhino geometry type and the Mesh assistant found by generic
 * type: arc-to-polyline conversion, dividing a circle by a chord that is too long, the position
 * extremes of an upright circle, and the sorting and text of an invalid mesh.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Curve and type assistants on plain shapes.</summary>
  public class TypeAssistantTests
  {
    public TypeAssistantTests() => Core.Start();

    [Fact]
    public void OpenArcPolylineEndsAtTheArcEnd()
    {
      var arc = new Arc(Plane.WorldXY, 1.0, Math.PI / 2);
      // A quarter arc converted with 0.01 and 0.3; the last vertex must lie on the arc end within
      // 1e-9, not stop short of it.
      var polyline = TypeAssistantServer.FindCurveAssistantByType(typeof(Arc)).ConvertToPolyline(arc, 0.01, 0.3);

      Assert.True(polyline.Count > 2);
      Assert.True(polyline.Last().DistanceTo(arc.EndPoint) < 1e-9);
    }

    [Fact]
    public void CircleDividedByAChordLongerThanItsDiameterGivesOnePoint()
    {
      var assistant = TypeAssistantServer.FindCurveAssistantByType(typeof(Circle));
      // Radius 1 gives a diameter of 2, so no chord of 3 fits and only the start parameter 0 comes
      // back.
      Assert.Equal(new[] { 0.0 }, assistant.DivideByDistance(new Circle(1.0), 3.0));
    }

    [Fact]
    public void UprightCircleExtremesAreItsLowestAndHighestPoints()
    {
      var circle = new Circle(Plane.WorldZX, 1.0);
      // WorldZX stands the circle upright, so measured against WorldXY its extremes lie at Z -1
      // and Z 1.
      TypeAssistantServer.FindCurveAssistantByType(typeof(Circle)).FindPositionExtremes(circle, Plane.WorldXY, out var minimum, out var maximum);

      Assert.Equal(-1.0, circle.PointAt(minimum).Z, 9);
      Assert.Equal(1.0, circle.PointAt(maximum).Z, 9);
    }

    [Fact]
    public void InvalidMeshSortsConsistentlyAndHasText()
    {
      var assistant = TypeAssistantServer.Find<Mesh>();
      var valid = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), 1, 1);
      var invalid = new Mesh();

      // The valid mesh sorts after the invalid one in either argument order, giving 1 and -1.
      Assert.Equal(1, assistant.Sort(valid, invalid));
      Assert.Equal(-1, assistant.Sort(invalid, valid));
      Assert.NotNull(assistant.Text(invalid));
    }
  }
}
