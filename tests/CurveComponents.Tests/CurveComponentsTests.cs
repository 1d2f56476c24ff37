/*
 * One test per component group. Each builds a component, sets inputs with In or leaves the
 * defaults, solves it through Solve.Run and checks the results read with Out. The first test loads
 * the plug-in assembly through PluginServer and checks that every exported document object type
 * has a known IO id.
 */
using System;
using System.Linq;
using CurveComponents;
using CurveComponents.Analysis;
using CurveComponents.Arcs;
using CurveComponents.Circles;
using CurveComponents.Freeform;
using CurveComponents.Lines;
using CurveComponents.Polygons;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Types.Fields.Standard;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponentsTests
{
  /// <summary>One test per component group of part 031, solved through part 006's document.</summary>
  public class CurveComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      // This test never calls Solve.Run, so it starts the core itself before loading anything.
      Solve.Start();
      var assembly = typeof(CurveComponentsPluginInfo).Assembly;
      // The assembly must be scoped before LoadPlugin can load it; the failure reason becomes the
      // assertion message.
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Covers the non-abstract exported types that implement IDocumentObject. The count above 200
      // catches a reflection query that finds too few types.
      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 200);
      // The type name is the message, so a failure names the type whose IO id is unknown.
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void LineBetweenTwoPoints()
    {
      var c = new Line2Points();
      c.In(0, new Point3d(1, 2, 3));
      c.In(1, new Point3d(4, 6, 3));
      // From (1,2,3) to (4,6,3): dx 3, dy 4, dz 0, so the length is 5.
      var line = Assert.Single(Solve.Run(c).Out<Line>(0));
      Assert.Equal(new Point3d(1, 2, 3), line.From);
      Assert.Equal(5.0, line.Length, 12);
    }

    [Fact]
    public void ArcThroughThreePoints()
    {
      var c = new ArcFrom3Points();
      // The three points lie on the unit circle around the origin and span half of it, giving
      // radius 1 and angle π.
      c.In(0, new Point3d(1, 0, 0));
      c.In(1, new Point3d(0, 1, 0));
      c.In(2, new Point3d(-1, 0, 0));
      var arc = Assert.Single(Solve.Run(c).Out<Arc>(0));
      Assert.Equal(1.0, arc.Radius, 12);
      Assert.Equal(Math.PI, arc.Angle, 12);
      Assert.Equal(0.0, arc.Center.DistanceTo(Point3d.Origin), 12);
    }

    [Fact]
    public void CircleThroughThreePointsRejectsCollinearPoints()
    {
      var c = Solve.Run(new Circle3Points());
      // The default inputs give centre (0.5,0.5,0) and radius √0.5.
      Assert.Equal(Math.Sqrt(0.5), Assert.Single(c.Out<double>(1)), 12);
      Assert.Equal(new Point3d(0.5, 0.5, 0), Assert.Single(c.Out<Circle>(0)).Center);

      var collinear = new Circle3Points();
      // Replacing the third point with (2,0,0) makes the points collinear, so there is no circle
      // and the fault carries the message "Collinear Points".
      collinear.In(2, new Point3d(2, 0, 0));
      Solve.Run(collinear);
      Assert.Empty(collinear.Out<Circle>(0));
      Assert.Equal("Collinear Points", collinear.State.FaultException?.Message);
    }

    [Fact]
    public void DivideCircleByCount()
    {
      var c = new DivideByCount();
      c.In(1, 4);
      var points = Solve.Run(c).Out<Point3d>(0);
      Assert.Equal(4, points.Length);
      Assert.All(points, p => Assert.Equal(1.0, p.DistanceTo(Point3d.Origin), 9));
      // Four points on a unit circle are a quarter turn apart, and a quarter-turn chord is √2
      // long.
      Assert.Equal(Math.Sqrt(2.0), points[0].DistanceTo(points[1]), 9);
    }

    [Fact]
    public void ConvexHullLeavesOutInteriorPoints()
    {
      var c = Solve.Run(new ConvexHull2D());
      // Indices 0 to 3 all lie on the hull. The closed polyline repeats its first vertex, so it
      // has 5 points for 4 corners.
      Assert.Equal(new[] { 0, 1, 2, 3 }, c.Out<int>(1).OrderBy(i => i));
      var hull = Assert.Single(c.Out<Polyline>(0));
      Assert.True(hull.IsClosed);
      Assert.Equal(5, hull.Count);
    }

    [Fact]
    public void FieldTrajectoriesRunToTheBoundary()
    {
      var c = new FieldTrajectories();
      c.In<Grasshopper2.Types.Fields.Field>(0, new ConstantVectorField(Vector3d.XAxis));
      // In a constant +X field, trajectories start at (0,0,0) and (0,2,0). Both end with x between
      // 4.9 and 5.0, and they keep the order of their start points.
      c.In(2, new Point3d(0, 0, 0), new Point3d(0, 2, 0));
      var lines = Solve.Run(c).Out<Polyline>(0);
      Assert.Equal(2, lines.Length);
      Assert.All(lines, l => Assert.InRange(l.Last.X, 4.9, 5.0));
      Assert.Equal(new Point3d(0, 2, 0), lines[1].First);
    }
  }
}
