/*
 * Checks that the vector plug-in loads and registers its components, then solves one component per
 * group with small inputs whose answers can be worked out by hand. Most tests set inputs through
 * the typed `In` helper. Inputs that accept more than one kind of value are set on the untyped
 * parameter base instead. The results are compared with distances, counts and lengths calculated
 * in the comments.
 */
using System;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;
using VectorComponents;
using VectorComponents.Analysis;
using VectorComponents.Distribution;
using VectorComponents.Fields;
using VectorComponents.Graphs;
using VectorComponents.Hyperbolic;
using VectorComponents.Planes;
using VectorComponents.Points;
using VectorComponents.Vectors;

namespace VectorComponentsTests
{
  /// <summary>One test per component group of part 033, solved through part 006's document.</summary>
  public class VectorComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      Solve.Start();
      var assembly = typeof(VectorComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      // The exported document-object count must be above 150, a floor for the number of
      // components.
      Assert.True(components.Length > 150);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void CrossProductOfTwoVectors()
    {
      var c = new CrossProduct();
      c.In(0, new Vector3d(2, 0, 0));
      c.In(1, new Vector3d(0, 3, 0));
      Solve.Run(c);
      Assert.Equal(new Vector3d(0, 0, 6), Assert.Single(c.Out<Vector3d>(0)));
      // (2,0,0)×(0,3,0) = (0,0,6), and output 1 carries its length, 6.
      Assert.Equal(6.0, Assert.Single(c.Out<double>(1)), 12);
    }

    [Fact]
    public void AntipodalPairsIncludeTheDiameter()
    {
      var c = new AntipodalPoints();
      // A 4 by 3 rectangle plus the interior point (1,1) at index 4; the longest pair is a
      // diagonal, length √(16+9) = 5.
      c.In(0, new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0), new Point3d(0, 3, 0), new Point3d(1, 1, 0));
      c.In(1, Plane.WorldXY);
      Solve.Run(c);
      var lines = c.Out<Line>(0);
      Assert.NotEmpty(lines);
      Assert.Equal(5.0, lines.Max(l => l.Length), 12);
      // Outputs 1 and 2 hold the indices of the pair ends, and the interior point must not appear
      // among them.
      Assert.DoesNotContain(4, c.Out<int>(1).Concat(c.Out<int>(2)));
    }

    [Fact]
    public void PlaneThroughPointsCentredOnSpanningSphere()
    {
      var c = new PlaneNPoints();
      c.In(0, new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(0, 2, 0), new Point3d(4, 2, 0), new Point3d(0.5, 1, 0));
      // The enclosing sphere of a 4 by 2 rectangle is centred at (2,1,0), and the interior point
      // (0.5,1) lies inside it, so it does not move the sphere.
      c.In(1, (int)FitPlaneOrigin.SpanningSphereCentre);
      Solve.Run(c);
      var plane = Assert.Single(c.Out<Plane>(0));
      Assert.Equal(0.0, plane.Origin.DistanceTo(new Point3d(2, 1, 0)), 9);
      // All the points lie in z = 0, so the normal is ±Z; taking the absolute value accepts either
      // sign.
      Assert.Equal(1.0, Math.Abs(plane.ZAxis.Z), 9);
    }

    [Fact]
    public void HexagonalCirclePackingOnDisc()
    {
      var c = new CirclesOnDisc();
      c.In(0, 7);
      c.In(1, new Circle(Plane.WorldXY, 3.0));
      c.In(2, (int)CirclePacking.Hexagonal);
      Solve.Run(c);
      var circles = c.Out<Circle>(0);
      Assert.Equal(7, circles.Length);
      Assert.All(circles, k => Assert.Equal(1.0, k.Radius, 6));
      // Seven unit circles in a disc of radius 3 fill 7π/9π = 7/9 of its area, the value in output
      // 1.
      Assert.Equal(7.0 / 9.0, Assert.Single(c.Out<double>(1)), 6);
    }

    [Fact]
    public void DistanceFieldGrowsWithDistance()
    {
      var c = new DistanceField();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set((object)Point3d.Origin);
      Solve.Run(c);
      var field = Assert.Single(c.Out<Field>(0));
      // With the source at the origin, the field at (3,4,0) is √(9+16) = 5.
      Assert.Equal(5.0, field.ScalarAt(new Point3d(3, 4, 0)), 9);
    }

    [Fact]
    public void SpanningTreeConnectsNearestPoints()
    {
      var c = new GraphFromSpanningTree();
      c.In(0, new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(0, 5, 0));
      Solve.Run(c);
      var graph = Assert.Single(c.Out<Graph>(0));
      Assert.Equal(4, graph.Nodes.Count);
      Assert.Equal(3, graph.Edges.Count);
      // The three collinear points join with two edges of length 1, and (0,5,0) joins the origin
      // with an edge of length 5, so the total is 1 + 1 + 5 = 7.
      Assert.Equal(7.0, graph.Length, 12);
    }

    [Fact]
    public void HullOfSquareAndCentreIsFourNodeCycle()
    {
      var c = new GraphFromConvexHull2();
      c.In(0, new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0.5, 0.5, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0));
      c.In(1, false);
      Solve.Run(c);
      var graph = Assert.Single(c.Out<Graph>(0));
      Assert.Equal(5, graph.Nodes.Count);
      Assert.Equal(4, graph.Edges.Count);
      // The centre (0.5,0.5) has index 2; no hull edge may touch it, though it stays a node, so
      // there are 5 nodes and 4 edges.
      Assert.DoesNotContain(Enumerable.Range(0, 4), i => graph.Edges[i].A == 2 || graph.Edges[i].B == 2);
      Assert.Equal(4.0, graph.Length, 12);
    }

    [Fact]
    public void PoincareDiscMapsHyperboloidPoints()
    {
      var c = new PoincareDisc();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set((object)new Point3d(0.75, 0, 0));
      c.In(1, new Circle(Plane.WorldXY, 10.0));
      Solve.Run(c);
      var mapped = Assert.IsType<Point3d>(Assert.Single(c.Parameters.Output(0).State.Data.Tree().AllItems));
      // On a disc of radius 10, the point (0.75,0,0) is expected at (10/3,0,0), one third of the
      // radius.
      Assert.Equal(0.0, mapped.DistanceTo(new Point3d(10.0 / 3.0, 0, 0)), 9);
    }

    [Fact]
    public void EuclideanDistanceBetweenNPoints()
    {
      var c = new PointDistanceMetric();
      c.In(0, new NPoint(0, 0, 0, 0));
      c.In(1, new NPoint(1, 1, 1, 1));
      Solve.Run(c);
      // Four coordinates that each differ by 1 give √4 = 2.
      Assert.Equal(2.0, Assert.Single(c.Out<double>(0)), 12);
    }

    [Fact]
    public void ClosestPointsFindsTheNearestGroup()
    {
      var c = new ClosestPoints();
      c.In(0, Point3d.Origin);
      c.In(1, new Point3d(5, 0, 0), new Point3d(1, 0, 0), new Point3d(3, 0, 0), new Point3d(2, 0, 0));
      c.In(2, 2);
      Solve.Run(c);
      // From the origin, the two nearest candidates are x = 1 at index 1 and x = 2 at index 3,
      // returned nearest first.
      Assert.Equal(new[] { 1, 3 }, c.Out<int>(1));
    }

    // Three corners of a triangle among as many nulls: the flattest corner is the right angle at leaf 3.
    [Fact]
    public void CyclePointsFindsTheFlattestCornerAmongNulls()
    {
      // `FindIndex` is called directly without a document, so the core is started by hand.
      Solve.Start();
      var corners = new[] { default, new Point3d(4, 0, 0), default, Point3d.Origin, default, new Point3d(0, 1, 0) };
      // The boolean array marks leaves 0, 2 and 4 as null, leaving the real corners at indices 1,
      // 3 and 5.
      var twig = Garden.TwigFromList(corners, null, new[] { true, false, true, false, true, false });
      Assert.Equal(3, CyclePoints.FindIndex(twig, CycleRule.Flattest));
    }
  }
}
