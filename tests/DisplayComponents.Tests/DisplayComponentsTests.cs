using System;
using System.Linq;
using DisplayComponents;
using DisplayComponents.Analysis;
using DisplayComponents.Colours;
using DisplayComponents.Gradients;
using DisplayComponents.Scene;
using DisplayComponents.Time;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using GrasshopperIO;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace DisplayComponentsTests
{
  /// <summary>One test per component group of part 026, solved through part 006's document.</summary>
  public class DisplayComponentsTests
  {
    [Fact]
    public void PluginLoadsAndRegistersEveryComponent()
    {
      Solve.Start();
      var assembly = typeof(DisplayComponentsPluginInfo).Assembly;
      Assert.True(PluginServer.ScopePlugin(assembly.Location));
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      var components = assembly.ExportedTypes.Where(t => !t.IsAbstract && typeof(IDocumentObject).IsAssignableFrom(t)).ToArray();
      Assert.True(components.Length > 90);
      Assert.All(components, t => Assert.True(ObjectProxies.IsKnownId(IO.GetIoId(t)), t.Name));
    }

    [Fact]
    public void TimeFromHoursMinutesSeconds()
    {
      var c = new TimeFromHMS();
      c.In(0, 13);
      c.In(1, 5);
      c.In(2, 30);
      Assert.Equal(new TimeSpan(13, 5, 30), Assert.Single(Solve.Run(c).Out<TimeSpan>(0)));
    }

    [Fact]
    public void ColoursConvertBetweenSpacesAndMeasureDistances()
    {
      // Hue 120°, full saturation and value is pure green: RGB channels 0, 1, 0.
      var rgb = new ColourToRgb();
      rgb.In(0, Colour.FromHsv(120, 1, 1));
      Solve.Run(rgb);
      Assert.Equal(0.0, Assert.Single(rgb.Out<double>(0)), 6);
      Assert.Equal(1.0, Assert.Single(rgb.Out<double>(1)), 6);
      Assert.Equal(0.0, Assert.Single(rgb.Out<double>(2)), 6);

      // Black (L* 0) and white (L* 100) have no chroma, so CIEDE2000 is ΔL'/S_L with S_L = 1 at
      // L' = 50: a distance of 100.
      var distance = new ColourDistance();
      distance.In(0, Colour.FromRgb(0, 0, 0));
      distance.In(1, Colour.FromRgb(1, 1, 1));
      distance.In(2, (int)Grasshopper2.Maths.ColourMetric.CieDeltaE2000);
      Assert.Equal(100.0, Assert.Single(Solve.Run(distance).Out<double>(0)), 3);
    }

    [Fact]
    public void GradientSpreadsColoursOverInterval()
    {
      // Red at 2 and blue at 6, interpolated linearly in standard RGB: purple (0.5, 0, 0.5) at 4.
      var c = new GradientFromInterval();
      c.In(0, new Interval(2, 6));
      c.In(1, Colour.FromRgb(1, 0, 0), Colour.FromRgb(0, 0, 1));
      c.In(2, (int)Progression.Linear);
      var gradient = Assert.Single(Solve.Run(c).Out<Gradient>(0));

      Assert.True(gradient.ColourAt(2, out var start));
      Assert.True(gradient.ColourAt(4, out var middle));
      Assert.True(gradient.ColourAt(6, out var end));
      AssertRgb(1, 0, 0, start);
      AssertRgb(0.5, 0, 0.5, middle);
      AssertRgb(0, 0, 1, end);
    }

    [Fact]
    public void ElevationPreviewColoursVerticesByHeight()
    {
      // A square with two corners at height 0 and two at 10, against the XY plane and a black to
      // white gradient fitted to the heights: low corners black, high corners white.
      var mesh = new Mesh();
      mesh.Vertices.Add(0, 0, 0);
      mesh.Vertices.Add(1, 0, 0);
      mesh.Vertices.Add(1, 1, 10);
      mesh.Vertices.Add(0, 1, 10);
      mesh.Faces.AddFace(0, 1, 2, 3);
      var blackToWhite = new GripGradient(Progression.Linear, Space3.Rgb,
        new GradientGrip(0, Colour.FromRgb(0, 0, 0)), new GradientGrip(1, Colour.FromRgb(1, 1, 1))).WithAutomaticLimits();

      var c = new ElevationShader();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set(mesh);
      c.In(1, Plane.WorldXY);
      c.In(2, blackToWhite);
      var colours = Assert.Single(Solve.Run(c).Out<Mesh>(0)).VertexColors.ToArray();

      Assert.Equal(new[] { 0, 0, 255, 255 }, colours.Select(colour => (int)colour.R));
      Assert.Equal(new[] { 0, 0, 255, 255 }, colours.Select(colour => (int)colour.B));
    }

    [Fact]
    public void DensityBarGraphCountsPointsPerCell()
    {
      // Two 1 x 1 cells: three points in the first, one in the second. Without a gradient the bars
      // are plain boxes (top and four sides, four vertices each) as tall as their counts.
      var c = new PointDensityHistogram();
      c.In(0, new Point3d(0.2, 0.5, 0), new Point3d(0.5, 0.5, 0), new Point3d(0.7, 0.2, 0), new Point3d(1.5, 0.5, 0));
      c.In(1, new Rectangle3d(Plane.WorldXY, 2, 1));
      c.In(2, 2);
      c.In(3, 1);
      var mesh = Assert.Single(Solve.Run(c).Out<Mesh>(0));

      Assert.Equal(10, mesh.Faces.Count);
      Assert.Equal(40, mesh.Vertices.Count);
      var points = mesh.Vertices.ToPoint3dArray();
      Assert.Equal(3.0, points.Where(p => p.X < 1).Max(p => p.Z), 9);
      Assert.Equal(1.0, points.Where(p => p.X > 1).Max(p => p.Z), 9);
      Assert.Equal(0.0, points.Min(p => p.Z), 9);
      Assert.Equal(2.0, points.Max(p => p.X), 9);
    }

    [Fact]
    public void PoolingFillsDepressionToSpillLevel()
    {
      // A 2 x 2 square of four quads: the centre vertex sinks to -1, the corners rise to 1 and the
      // edge midpoints stay at 0. Rain drains over the midpoints, so the pit fills to 0. The quads
      // split along their midpoint diagonals, so the lake is the diamond |x| + |y| <= 1, flat at 0,
      // with a shore of four sides of length √2.
      var terrain = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), 2, 2);
      for (int i = 0; i < terrain.Vertices.Count; i++)
      {
        var p = terrain.Vertices.Point3dAt(i);
        var z = Math.Abs(p.X) + Math.Abs(p.Y) - 1;
        terrain.Vertices.SetVertex(i, new Point3d(p.X, p.Y, Math.Round(z)));
      }

      var c = new SurfacePooling();
      c.In(0, terrain);
      c.In(1, (int)SurfacePooling.PoolingSurfaceKind.LakeTops);
      Solve.Run(c);

      var top = Assert.Single(c.Out<Mesh>(0));
      var box = top.GetBoundingBox(true);
      Assert.Equal(new Point3d(-1, -1, 0), box.Min);
      Assert.Equal(new Point3d(1, 1, 0), box.Max);
      var shore = Assert.Single(c.Out<Polyline>(1));
      Assert.True(shore.IsClosed);
      Assert.Equal(4 * Math.Sqrt(2), shore.Length, 9);
      Assert.Equal(2.0, AreaMassProperties.Compute(top).Area, 9);
    }

    [Fact]
    public void ViewTransformMapsWorldToClipCoordinates()
    {
      // A parallel view from (0,0,10) looking down, 10 x 10 wide, near 1 and far 21. The world point
      // (1,2,0) is (1,2,-10) in camera space; clip space scales x and y by 2/10 and maps depths -1
      // to -21 onto -1 to 1: (0.2, 0.4, -0.1).
      var view = new ViewportInfo { IsParallelProjection = true };
      view.SetCameraLocation(new Point3d(0, 0, 10));
      view.SetCameraDirection(-Vector3d.ZAxis);
      view.SetCameraUp(Vector3d.YAxis);
      view.SetFrustum(-5, 5, -5, 5, 1, 21);

      var c = new ViewTransform();
      c.In(0, view);
      c.In(1, (int)ViewSystem.World);
      c.In(2, (int)ViewSystem.Clip);
      var xform = Assert.Single(Solve.Run(c).Out<Transform>(0));

      var p = xform * new Point3d(1, 2, 0);
      Assert.Equal(0.2, p.X, 9);
      Assert.Equal(0.4, p.Y, 9);
      Assert.Equal(-0.1, p.Z, 9);
    }

    [Fact]
    public void SceneComponentsBuildTheirModelsFromTheEmbeddedMeshes()
    {
      // The plain meshes of 026_DisplayComponents/Resources are in metres; no model is open, so nothing is scaled.
      // Oak 30: a trunk 0.5 x 0.5 up to 3 and a canopy 7 x 7 from 3 to 12. At 30 years the growth curve gives the
      // asset's own height, so it is not scaled; the circles go round the trunk's foot and the canopy's corners.
      var plant = new Plant();
      plant.In(0, new Plane(new Point3d(10, 20, 0), Vector3d.XAxis, Vector3d.YAxis));
      plant.In<Field>(2, new ConstantScalarField(30));
      var tree = Assert.Single(Solve.Run(plant).Out<Mesh>(0));
      Assert.Equal(16, tree.Vertices.Count);
      AssertBox(tree.GetBoundingBox(true), 6.5, 16.5, 0, 13.5, 23.5, 12);
      Assert.Equal(0.25 * Math.Sqrt(2), Assert.Single(plant.Out<Circle>(1)).Radius, 6);
      var canopy = Assert.Single(plant.Out<Circle>(2));
      Assert.Equal(3.5 * Math.Sqrt(2), canopy.Radius, 6);
      Assert.Equal(new Point3d(10, 20, 0), canopy.Center);

      // A car (coupe): body 4.4 x 1.8 from 0.2 to 1, windows up to 1.45, four wheels of radius 0.3 (a rim and a
      // tyre each: 10 boxes of 8 vertices; lights and trim are empty). On a plane at (5,5) turned to face Y, its
      // length runs along Y; its space is the footprint grown by 0.4.
      var vehicle = new Vehicle();
      vehicle.In(0, new Plane(new Point3d(5, 5, 0), Vector3d.YAxis, -Vector3d.XAxis));
      vehicle.In(1, "Coupe");
      var car = Assert.Single(Solve.Run(vehicle).Out<Mesh>(0));
      Assert.Equal(80, car.Vertices.Count);
      AssertBox(car.GetBoundingBox(true), 4.1, 2.8, 0, 5.9, 7.2, 1.45);
      AssertBox(Assert.Single(vehicle.Out<PolyCurve>(1)).GetBoundingBox(true), 3.7, 2.4, 0, 6.3, 7.6, 0);

      // Two 3 m roads take one seed each, 2 m along: (2,0) facing X and (0,22) facing Y.
      var traffic = new Traffic();
      ((Grasshopper2.Parameters.Parameter)traffic.Parameters.Input(0)).Set(new Line(0, 0, 0, 3, 0, 0), new Line(0, 20, 0, 0, 23, 0));
      traffic.In(1, "Sedan1");
      var cars = Solve.Run(traffic).Out<Mesh>(0).Select(m => m.GetBoundingBox(true)).OrderBy(b => b.Min.Y).ToArray();
      Assert.Equal(2, cars.Length);
      AssertBox(cars[0], -0.2, -0.9, 0, 4.2, 0.9, 1.45);
      AssertBox(cars[1], -0.9, 19.8, 0, 0.9, 24.2, 1.45);

      // The walker in summer: head, hair, shirt, vest, trousers and shoes (6 boxes; the jacket and coat are for
      // other seasons, the tie and suitcase empty), 1.78 tall. Its space adds 0.2 to the circle round its torso.
      var figurine = new Figurine();
      figurine.In(0, new Plane(new Point3d(-3, 0, 0), Vector3d.XAxis, Vector3d.YAxis));
      figurine.In(1, "Walker");
      var walker = Assert.Single(Solve.Run(figurine).Out<Mesh>(0));
      Assert.Equal(48, walker.Vertices.Count);
      AssertBox(walker.GetBoundingBox(true), -3.12, -0.22, 0, -2.84, 0.22, 1.78);
      Assert.Equal(Math.Sqrt(0.12 * 0.12 + 0.22 * 0.22) + 0.2, Assert.Single(figurine.Out<Circle>(1)).Radius, 6);

      // A 1.4 x 2 boundary: its seeds (a 0.5 grid on the boundary's plane) lie within 1 x 2, all nearer each other
      // than 2.45 (the walker's radius and the default spacing of 2), so one walker, facing X, stands on one of them.
      var crowd = new Crowd();
      ((Grasshopper2.Parameters.Parameter)crowd.Parameters.Input(0)).Set(new Rectangle3d(Plane.WorldXY, new Point3d(0.3, 0, 0), new Point3d(1.7, 2, 0)).ToPolyline());
      crowd.In(1, "Walker");
      crowd.In<Field>(3, new ConstantScalarField(0));
      var person = Assert.Single(Solve.Run(crowd).Out<Mesh>(0)).GetBoundingBox(true);
      double x = person.Min.X + 0.12, y = person.Min.Y + 0.22;
      AssertBox(person, x - 0.12, y - 0.22, 0, x + 0.16, y + 0.22, 1.78);
      Assert.InRange(x, 0.3, 1.7);
      Assert.InRange(y, 0.0, 2.0);
    }

    static void AssertBox(BoundingBox box, double x0, double y0, double z0, double x1, double y1, double z1)
    {
      Assert.Equal(x0, box.Min.X, 6);
      Assert.Equal(y0, box.Min.Y, 6);
      Assert.Equal(z0, box.Min.Z, 6);
      Assert.Equal(x1, box.Max.X, 6);
      Assert.Equal(y1, box.Max.Y, 6);
      Assert.Equal(z1, box.Max.Z, 6);
    }

    static void AssertRgb(double r, double g, double b, Colour colour)
    {
      colour = colour.WithSpace(Space.Rgb);
      Assert.Equal(r, colour[0], 3);
      Assert.Equal(g, colour[1], 3);
      Assert.Equal(b, colour[2], 3);
    }
  }
}
