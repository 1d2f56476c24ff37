using System;
using System.Linq;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using SurfaceComponents;
using SurfaceComponents.Analysis;
using SurfaceComponents.Boxes;
using SurfaceComponents.Breps;
using SurfaceComponents.Freeform;
using SurfaceComponents.Modify;
using SurfaceComponents.Planes;
using SurfaceComponents.Spheres;
using SurfaceComponents.SubDs;
using SurfaceComponents.Tubes;
using static SurfaceComponentsTests.Solve;

namespace SurfaceComponentsTests
{
  /// <summary>One test per component group, each solved in a document as the program solves it.</summary>
  public class JobTests
  {
    // The plug-in loads through the plug-in server: its Plugin class is found, the assembly Guid gives its
    // id and every component registers (a repeated IoId would fail the load).
    [Fact]
    public void PluginLoads()
    {
      Start();
      var plugin = PluginServer.FindPluginForObject(typeof(BoxFromCorner));
      Assert.IsType<SurfaceComponentsPluginInfo>(plugin);
      Assert.Equal(new Guid("5990958c-ff9a-4967-aa7f-8de33ab43578"), plugin.Id);
    }

    // Analysis: the unit box evaluated at (0.7, 0.2, 0.9).
    [Fact]
    public void EvaluateBoxFindsPlaneCornerAndEdge()
    {
      var c = new EvaluateBox();
      ((Parameter<double>)c.Parameters.Input(1)).Set(0.7);
      ((Parameter<double>)c.Parameters.Input(2)).Set(0.2);
      ((Parameter<double>)c.Parameters.Input(3)).Set(0.9);
      Document(c);

      Assert.Equal(new Point3d(0.7, 0.2, 0.9), Items<Plane>(c.Parameters.Output(0)).Single().Origin);
      Assert.Equal(new Point3d(1, 0, 1), Items<Point3d>(c.Parameters.Output(1)).Single());
      Assert.Equal(new Line(0, 0, 1, 1, 0, 1), Items<Line>(c.Parameters.Output(2)).Single());
    }

    // Boxes: a number wired into the width field; a negative width extends the box the other way.
    [Fact]
    public void BoxFromCornerTakesSignedWidth()
    {
      var width = new NumberParameter();
      width.Set(-2.0);
      var c = new BoxFromCorner();
      Connections.Connect(width, c.Parameters.Input(1));
      Document(width, c);

      var box = Items<Box>(c.Parameters.Output(0)).Single();
      Assert.Equal(new Interval(-2, 0), box.X);
      Assert.Equal(new Interval(0, 1), box.Z);
    }

    // Breps: the edges of the default 5x3x1 box within a length range, and outside it when the limits
    // are swapped.
    [Fact]
    public void EdgesFromLengthSelectsByRange()
    {
      var c = new EdgesFromLength();
      Document(c);
      Assert.Equal(4, Items<int>(c.Parameters.Output(1)).Length);
      Assert.All(Items<Curve>(c.Parameters.Output(0)), e => Assert.Equal(1.0, e.GetLength(), 6));

      var swapped = new EdgesFromLength();
      ((Parameter<double>)swapped.Parameters.Input(1)).Set(4.0);
      ((Parameter<double>)swapped.Parameters.Input(2)).Set(2.0);
      Document(swapped);
      Assert.Equal(new[] { 1.0, 5.0 }, Items<Curve>(swapped.Parameters.Output(0)).Select(e => Math.Round(e.GetLength(), 6)).Distinct().OrderBy(l => l));
      Assert.Equal(8, Items<int>(swapped.Parameters.Output(1)).Length);
    }

    // Freeform: a surface through four corners, the fourth raised.
    [Fact]
    public void SurfaceFromCornersPassesThroughCorners()
    {
      var c = new SurfaceFromCorners();
      Document(c);

      var surface = Objects(c.Parameters.Output(0)).OfType<Surface>().Single();
      var u = surface.Domain(0);
      var v = surface.Domain(1);
      Assert.Equal(new Point3d(0, 0, 0), surface.PointAt(u.Min, v.Min));
      Assert.Equal(new Point3d(1, 1, 0), surface.PointAt(u.Max, v.Max));
      Assert.Equal(new Point3d(0, 1, 1), surface.PointAt(u.Min, v.Max));
    }

    // Modify: the easing descriptions are parsed and resolved onto box edges; the fillet itself is the
    // host kernel's (a stand-in here), so the component takes its failure path and passes the input on.
    [Fact]
    public void VariableEaseEdgeReportsFailedEasing()
    {
      var c = new VariableEaseEdge();
      Document(c);

      Assert.Equal(new[] { "Failed Easing" }, Messages(c));
      Assert.IsType<Box>(Objects(c.Parameters.Output(0)).Single());
    }

    // Planes: a planar surface spanning the default 2x2 rectangle.
    [Fact]
    public void SurfaceFromRectangleSpansRectangle()
    {
      var c = new SurfaceFromRectangle();
      Document(c);

      var surface = Objects(c.Parameters.Output(0)).OfType<Surface>().Single();
      var bounds = surface.GetBoundingBox(true);
      Assert.Equal(new Point3d(0, 0, 0), bounds.Min);
      Assert.Equal(new Point3d(2, 2, 0), bounds.Max);
    }

    // Spheres: the sphere through the origin and the three unit points.
    [Fact]
    public void Sphere4PointsFitsSphere()
    {
      var c = new Sphere4Points();
      Document(c);

      var sphere = Items<Sphere>(c.Parameters.Output(0)).Single();
      Assert.Equal(0.5, sphere.Center.X, 9);
      Assert.Equal(0.5, sphere.Center.Y, 9);
      Assert.Equal(0.5, sphere.Center.Z, 9);
      Assert.Equal(Math.Sqrt(0.75), sphere.Radius, 9);
    }

    // SubDs: a SubD made from the default 3x3x3 box mesh, wired into SubD Vertices: one control point per
    // distinct lattice point on the box's surface.
    [Fact]
    public void SubDFromMeshFeedsSubDVertices()
    {
      var make = new SubDFromMesh();
      var vertices = new SubDVertices();
      Connections.Connect(make.Parameters.Output(0), vertices.Parameters.Input(0));
      Document(make, vertices);

      var points = Items<Point3d>(vertices.Parameters.Output(0));
      Assert.Equal(56, points.Length);
      Assert.Equal(56, points.Distinct().Count());
      Assert.Equal(56, Items<string>(vertices.Parameters.Output(2)).Length);
    }

    // Tubes: a tube along a 3-long axis; a negative wall is corrected to zero with a warning.
    [Fact]
    public void TubeFromAxisRectifiesWall()
    {
      var c = new TubeFromAxis();
      ((Parameter<Line>)c.Parameters.Input(0)).Set(new Line(0, 0, 0, 0, 0, 3));
      ((Parameter<double>)c.Parameters.Input(3)).Set(-0.5);
      Document(c);

      var tube = Items<Tube>(c.Parameters.Output(0)).Single();
      Assert.Equal(3.0, tube.Height, 9);
      Assert.Equal(0.0, tube.Wall);
      Assert.Equal(new[] { "Negative Wall Thickness" }, Messages(c));
    }
  }
}
