/*
 * Each test builds one component, sets its inputs with Solve.In, solves it with Solve.Run in a new
 * inactive document, then reads typed outputs with Out or message texts with Errors. Inputs left
 * unset keep whatever the component holds by default, so the expected numbers follow from those
 * defaults. Solve.Start runs its setup once per process under a lock, and the tests share that
 * state.
 */
using System;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using GrasshopperIO;
using IntersectComponents;
using IntersectComponents.Analysis;
using IntersectComponents.Physical;
using Rhino.Geometry;

namespace IntersectComponentsTests
{
  /// <summary>One test per component group of part 035, solved through part 006's document.</summary>
  public class IntersectComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      // Starts the core before the plug-in is scoped and loaded; after the first call in the
      // process this returns at once.
      Solve.Start();
      var assembly = typeof(IntersectComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      // Scoping comes before loading, and the failure's Reason serves as the assertion message
      // when loading fails.
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Takes every concrete exported type that can live in a document as a component.
      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      // This is a lower bound, so adding components keeps it passing.
      Assert.True(components.Length > 60);
      // Each type's IO id must be known once the plug-in is loaded; the type name in the message
      // points to the one that is not.
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void LineLineFindsInteriorIntersection()
    {
      var c = Solve.Run(new LineLineIntersection());
      // The precision of 12 decimals requires the point to match (0, 1.5, 0) to rounding error.
      Assert.Equal(0.0, Assert.Single(c.Out<Point3d>(0)).DistanceTo(new Point3d(0, 1.5, 0)), 12);
      Assert.Equal(0.875, Assert.Single(c.Out<double>(1)), 12);
      Assert.Equal(0.5, Assert.Single(c.Out<double>(2)), 12);
      Assert.Equal(1, Assert.Single(c.Out<int>(3)));
    }

    [Fact]
    public void SphereSphereGivesCircleOrDisjointError()
    {
      var c = Solve.Run(new SphereSphereIntersection());
      var circle = Assert.Single(c.Out<Circle>(0));
      Assert.Equal(0.0, circle.Center.DistanceTo(new Point3d(0.5, 0, 0)), 12);
      // A centre at x = 0.5 and a radius of √(1 − 0.5²) = √0.75 ≈ 0.866 describe the circle where
      // two radius-1 spheres with centres 1 apart meet.
      Assert.Equal(Math.Sqrt(0.75), circle.Radius, 12);

      var apart = new SphereSphereIntersection();
      // Only input 1 changes; its sphere at x = 5 lies clear of the other sphere, so the solve
      // reports an error instead of giving a circle.
      apart.In(1, new Sphere(new Point3d(5, 0, 0), 1));
      Solve.Run(apart);
      Assert.Contains("Disjoint Input", apart.Errors());
    }

    [Fact]
    public void RegionContainmentTellsInsideFromOutside()
    {
      var c = Solve.Run(new IntersectComponents.Regional.RegionContainment());
      Assert.True(Assert.Single(c.Out<bool>(0)));
      Assert.Equal(0, Assert.Single(c.Out<int>(1)));

      var outside = new IntersectComponents.Regional.RegionContainment();
      outside.In(1, new Point3d(5, 0, 0));
      Solve.Run(outside);
      Assert.False(Assert.Single(outside.Out<bool>(0)));
      // Output 1 gives no item when the point is outside.
      Assert.Empty(outside.Out<int>(1));
    }

    [Fact]
    public void RegionUnionOfOverlappingRectanglesGivesOneRegion()
    {
      var c = new IntersectComponents.Regional.RegionUnionList();
      // The squares overlap in a 1 × 1 corner, so the union area is 4 + 4 − 1 = 7.
      c.In(0,
        Grasshopper2.Types.Shapes.Region.CreateFromCurves(new Rectangle3d(Plane.WorldXY, new Point3d(0, 0, 0), new Point3d(2, 2, 0)).ToNurbsCurve()),
        Grasshopper2.Types.Shapes.Region.CreateFromCurves(new Rectangle3d(Plane.WorldXY, new Point3d(1, 1, 0), new Point3d(3, 3, 0)).ToNurbsCurve()));
      Solve.Run(c);
      var union = Assert.Single(c.Out<Grasshopper2.Types.Shapes.Region>(0));
      Assert.Equal(1, union.OuterCount);
      Assert.Equal(7.0, union.OuterArea, 6);
    }

    static Grasshopper2.Types.Shapes.Region Square(double size)
      => Grasshopper2.Types.Shapes.Region.CreateFromCurves(new Rectangle3d(Plane.WorldXY, new Point3d(0, 0, 0), new Point3d(size, size, 0)).ToNurbsCurve());

    static Brep Block(double x0, double y0, double z0, double x1, double y1, double z1)
      => Brep.CreateFromBox(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)));

    [Fact]
    public void RegionSurfaceDifferenceCutsTheSectionOfTheSolid()
    {
      var c = new IntersectComponents.Regional.RegionSurfaceDifference();
      c.In(0, Square(10));
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(1)).Set(Block(2, 2, -1, 4, 5, 1), Block(8, 8, -3, 12, 12, 3), Block(2, 2, 1, 4, 4, 3));
      // Block 1's 2 × 3 footprint (area 6) lies inside the 10 × 10 square at z = 0. Block 2 covers
      // 8..10 × 8..10 of it, leaving 100 − 4 = 96. Block 3 spans z 1 to 3, above z = 0.
      Solve.Run(c);
      var rest = c.Out<Grasshopper2.Types.Shapes.Region>(0);
      Assert.Equal(3, rest.Length);
      // A hole where the first block crosses the square.
      Assert.Equal((1, 1, 100.0, 6.0), (rest[0].OuterCount, rest[0].InnerCount, Math.Round(rest[0].OuterArea, 6), Math.Round(rest[0].InnerArea, 6)));
      // A bite where the second one overlaps its corner.
      Assert.Equal((1, 0, 96.0), (rest[1].OuterCount, rest[1].InnerCount, Math.Round(rest[1].OuterArea, 6)));
      // A solid that does not reach the region plane takes nothing away.
      Assert.Equal((1, 0, 100.0), (rest[2].OuterCount, rest[2].InnerCount, Math.Round(rest[2].OuterArea, 6)));
    }

    [Fact]
    public void RegionSurfaceIntersectionKeepsWhatLiesInTheSolid()
    {
      var c = new IntersectComponents.Regional.RegionSurfaceIntersection();
      c.In(0, Square(10));
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(1)).Set(Block(4, 4, -1, 11, 11, 1), Block(2, 2, 1, 4, 4, 3));
      // Block 1 clipped by the square is 4..10 × 4..10, which gives 6 × 6 = 36. Block 2 starts at
      // z = 1, so its result has no outer curve at all.
      Solve.Run(c);
      var common = c.Out<Grasshopper2.Types.Shapes.Region>(0);
      Assert.Equal(2, common.Length);
      Assert.Equal((1, 36.0), (common[0].OuterCount, Math.Round(common[0].OuterArea, 6)));
      Assert.Equal(0, common[1].OuterCount);
    }
  }
}
