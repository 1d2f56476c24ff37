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
      Solve.Start();
      var assembly = typeof(IntersectComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 60);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void LineLineFindsInteriorIntersection()
    {
      var c = Solve.Run(new LineLineIntersection());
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
      Assert.Equal(Math.Sqrt(0.75), circle.Radius, 12);

      var apart = new SphereSphereIntersection();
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
      Assert.Empty(outside.Out<int>(1));
    }

    [Fact]
    public void RegionUnionOfOverlappingRectanglesGivesOneRegion()
    {
      var c = new IntersectComponents.Regional.RegionUnionList();
      c.In(0,
        Grasshopper2.Types.Shapes.Region.CreateFromCurves(new Rectangle3d(Plane.WorldXY, new Point3d(0, 0, 0), new Point3d(2, 2, 0)).ToNurbsCurve()),
        Grasshopper2.Types.Shapes.Region.CreateFromCurves(new Rectangle3d(Plane.WorldXY, new Point3d(1, 1, 0), new Point3d(3, 3, 0)).ToNurbsCurve()));
      Solve.Run(c);
      var union = Assert.Single(c.Out<Grasshopper2.Types.Shapes.Region>(0));
      Assert.Equal(1, union.OuterCount);
      Assert.Equal(7.0, union.OuterArea, 6);
    }
  }
}
