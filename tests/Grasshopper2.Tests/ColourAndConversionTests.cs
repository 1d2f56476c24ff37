/*
 * Checks shape assistants on a sphere, a triangle and a SubD, storage of a named colour, and a
 * surface-to-curve outline, all against values worked out by hand. Corner is a shared right
 * triangle with its legs on the x and y axes.
 */
using System;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.ConversionMethods;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Shape assistants, named colours and conversions on plain input.</summary>
  public class ColourAndConversionTests
  {
    public ColourAndConversionTests() => Core.Start();

    /// <summary>
    /// The edges run (0,0) to (1,0), then (1,0) to (0,1), then (0,1) to (0,0). The tests read each
    /// edge as one unit of parameter.
    /// </summary>
    static readonly Triangle Corner = new Triangle(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0));

    [Fact]
    public void SphereVDirectionFollowsRisingLatitude()
    {
      var sphere = new Sphere(Point3d.Origin, 1.0);
      var latitude = Math.PI / 4;
      // Evaluates the point at u = 0 and latitude π/4. Only the v direction is kept.
      TypeAssistantServer.FindSurfaceAssistantByType(typeof(Sphere)).EvaluateUV(sphere, SurfaceLocus.FromIntrinsic(new Point2d(0, latitude)), out _, out var v);

      // A finite difference of ±1e-6 around the latitude gives the direction of rising latitude. v
      // must match it within 1e-6.
      var rise = sphere.PointAt(0, latitude + 1e-6) - sphere.PointAt(0, latitude - 1e-6);
      rise.Unitize();
      Assert.True((v - rise).Length < 1e-6);
    }

    [Fact]
    public void PlaneAlongOneTriangleEdgeCutsBothOtherEdges()
    {
      // A plane through y = 0.5 with a y normal cuts the triangle along the line y = 0.5.
      var plane = new Plane(new Point3d(0, 0.5, 0), Vector3d.YAxis);
      var hits = TypeAssistantServer.FindCurveAssistantByType(typeof(Triangle)).IntersectWith(Corner, plane);

      // y = 0.5 halves the second edge (1 + 0.5) and the third edge (2 + 0.5), giving 1.5 and 2.5.
      Assert.Equal(new[] { 1.5, 2.5 }, hits);
    }

    [Fact]
    public void TriangleTangentRunsAlongTheEdge()
    {
      // t = 0.5 lies on the first edge, from (0,0) to (1,0), so the tangent is +x.
      var tangent = TypeAssistantServer.FindCurveAssistantByType(typeof(Triangle)).EvaluateTangent(Corner, 0.5, CurveEvaluationSide.Default);

      Assert.True((tangent - Vector3d.XAxis).Length < 1e-9);
    }

    [Fact]
    public void SubDWithoutMeasurableAreaReportsFailure()
    {
      // A SubD made from a single-face 1 by 1 mesh, for which the assistant must report that Area
      // failed.
      var subd = SubD.CreateFromMesh(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), 1, 1));

      Assert.False(TypeAssistantServer.Find<SubD>().Area(subd, out _));
    }

    [Fact]
    public void StoredNamedColourKeepsItsName()
    {
      var colour = new NamedColour("Teal", Eto.Drawing.Colors.Teal);
      var restored = IO.ReadStorableFromByteArray<NamedColour>(IO.WriteStorableToByteArray(colour));

      Assert.Equal("Teal", restored.Name);
    }

    [Fact]
    public void PlanarSurfaceOutlineIsOneClosedLoop()
    {
      // A 2 by 1 rectangle has a perimeter of 2 + 1 + 2 + 1 = 6.
      var surface = new PlaneSurface(Plane.WorldXY, new Interval(0, 2), new Interval(0, 1));
      ToCurveConversions.Convert(surface, out Curve outline);

      Assert.True(outline.IsClosed);
      Assert.Equal(6.0, outline.GetLength(), 6);
    }
  }
}
