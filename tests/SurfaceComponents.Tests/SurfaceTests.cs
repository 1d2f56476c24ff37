using System;
using System.Linq;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using SurfaceComponents.Breps;
using SurfaceComponents.Freeform;
using SurfaceComponents.Spheres;
using SurfaceComponents.Tubes;
using NurbsSurface = Rhino.Geometry.NurbsSurface;
using static SurfaceComponentsTests.Solve;

namespace SurfaceComponentsTests
{
  /// <summary>Part 019's components, each on plain inputs.</summary>
  public class SurfaceTests
  {
    static void Set(IParameter p, params object[] values) => ((Parameter)p).Set(values);

    // Breps: the four sides of a plain 2 x 1 surface are numbered West 0, South 1, East 2, North 3,
    // as Edges From Faces numbers them.
    [Fact]
    public void PlainSurfaceEdgesAreNumberedWestSouthEastNorth()
    {
      var surface = NurbsSurface.CreateFromCorners(new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 1, 0), new Point3d(0, 1, 0));
      var length = new EdgesFromLength();
      Set(length.Parameters.Input(0), surface);
      ((Parameter<double>)length.Parameters.Input(1)).Set(1.5);
      ((Parameter<double>)length.Parameters.Input(2)).Set(3.0);
      var point = new EdgesFromPoints();
      Set(point.Parameters.Input(0), surface);
      ((Parameter<Point3d>)point.Parameters.Input(1)).Set(new Point3d(1, 0, 0));
      Document(length, point);

      Assert.Equal(new[] { 1, 3 }, Items<int>(length.Parameters.Output(1)).OrderBy(i => i));
      Assert.Equal(new[] { 1 }, Items<int>(point.Parameters.Output(1)));
    }

    // Freeform: weights go onto the points they are given with; edge curves that bound no surface
    // give an error.
    [Fact]
    public void NurbsSurfaceWeightsFollowThePoints()
    {
      var c = new SurfaceComponents.Freeform.NurbsSurface();
      ((Parameter<double>)c.Parameters.Input(1)).Set(Enumerable.Range(1, 12).Select(i => (double)i).ToArray());
      Document(c);

      var s = Objects(c.Parameters.Output(0)).OfType<NurbsSurface>().Single();
      s.Points.GetPoint(0, 1, out Point3d second);
      Assert.Equal(new Point3d(1, 0, 0), second);
      Assert.Equal(2.0, s.Points.GetWeight(0, 1));
    }

    [Fact]
    public void SurfaceFromEdgesReportsFailedEdgeSurface()
    {
      var c = new SurfaceFromEdges();
      Set(c.Parameters.Input(0), new Line(0, 0, 0, 1, 0, 0));
      Set(c.Parameters.Input(1), new Line(0, 0, 0, 1, 0, 0));
      Document(c);

      Assert.Equal(new[] { "Edge surface failed." }, Messages(c));
    }

    // Spheres: the tetrahedral mesh faces outward; the sampled surface has twice the points around
    // its full turn (u) as along its half turn (v).
    [Fact]
    public void SphereExoticMeshFacesOutwardAndSamplesAroundU()
    {
      var mesh = new SphereExotic();
      ((Parameter<int>)mesh.Parameters.Input(2)).Set((int)ExoticSphereType.MeshPoly4);
      var sampled = new SphereExotic();
      ((Parameter<int>)sampled.Parameters.Input(2)).Set((int)ExoticSphereType.SurfaceSampled);
      Document(mesh, sampled);

      var m = Objects(mesh.Parameters.Output(0)).OfType<Mesh>().Single();
      Assert.All(Enumerable.Range(0, m.Faces.Count), f =>
      {
        Point3d a = m.Vertices.Point3dAt(m.Faces[f].A), b = m.Vertices.Point3dAt(m.Faces[f].B), c = m.Vertices.Point3dAt(m.Faces[f].C);
        Assert.True(Vector3d.CrossProduct(b - a, c - a) * (a - Point3d.Origin) > 0);
      });
      var s = Objects(sampled.Parameters.Output(0)).OfType<NurbsSurface>().Single();
      Assert.Equal(2 * s.Points.CountV, s.Points.CountU);
    }

    // Tubes: a noisy torus stays closed at its seams; a cone whose axis crosses the plane keeps the
    // longer part; the tubes between two planes are stretched to length 1 whichever way round.
    [Fact]
    public void NoisyTorusSeamsStayClosed()
    {
      var c = new TorusFromAxis();
      ((Parameter<double>)c.Parameters.Input(3)).Set(0.3);
      Document(c);

      var s = Objects(c.Parameters.Output(0)).OfType<NurbsSurface>().Single();
      int nu = s.Points.CountU, nv = s.Points.CountV;
      double Gap(int i, int j, int k, int l) { s.Points.GetPoint(i, j, out Point3d a); s.Points.GetPoint(k, l, out Point3d b); return a.DistanceTo(b); }
      Assert.All(Enumerable.Range(0, nv), j => Assert.True(Gap(0, j, nu - 1, j) < 0.01));
      Assert.All(Enumerable.Range(0, nu), i => Assert.True(Gap(i, 0, i, nv - 1) < 0.01));
    }

    [Fact]
    public void TangentTubesKeepTheirLength()
    {
      var cone = new TubeTangentToPlane();
      ((Parameter<Line>)cone.Parameters.Input(0)).Set(new Line(0, 0, -1, 3, 0, 2));
      var ahead = new TubeTangentToPlanes();
      ((Parameter<Plane>)ahead.Parameters.Input(1)).Set(new Plane(new Point3d(0, 0.4, 0), new Vector3d(-1, 0, 1)));
      var behind = new TubeTangentToPlanes();
      ((Parameter<Plane>)behind.Parameters.Input(1)).Set(new Plane(new Point3d(0, -0.4, 0), new Vector3d(-1, 0, 1)));
      Document(cone, ahead, behind);

      Assert.Equal(Math.Sqrt(8), Items<Tube>(cone.Parameters.Output(0)).Single().Height, 9);
      foreach (var c in new[] { ahead, behind })
        Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(1.0, Items<Tube>(c.Parameters.Output(k)).Single().Height, 9));
    }
  }
}
