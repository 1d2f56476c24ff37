/*
 * Builds meshes whose water behaviour is known, and a radius field defined in the test, then
 * solves each water or field component through Solve.Run and checks its outputs against that
 * geometry. Grid is the shared mesh builder and Slope the tilted case most tests use. One test
 * passes the mesh prepared by one component straight into the shedding component, covering the
 * two-step path.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using GrasshopperIO;
using Rhino.Geometry;
using VectorComponents.Fields;
using VectorComponents.Vectors;

namespace VectorComponentsTests
{
  /// <summary>Part 033's water and field line components, on meshes and fields whose answers are known.</summary>
  public class WaterAndFieldLineTests
  {
    /// <summary>A 4 x 4 grid of quads on [0,4] x [0,4]; height(x, y) gives each vertex its z.</summary>
    static Mesh Grid(Func<double, double, double> height)
    {
      var mesh = new Mesh();
      // Vertices are added row by row, so vertex (i, j) has index j * 5 + i; for example (2, 1) is
      // index 7.
      for (int j = 0; j <= 4; j++)
        for (int i = 0; i <= 4; i++)
          mesh.Vertices.Add(new Point3d(i, j, height(i, j)));
      // Corners run counterclockwise seen from above, so on a flat or gently tilted grid the face
      // normals point up.
      for (int j = 0; j < 4; j++)
        for (int i = 0; i < 4; i++)
          mesh.Faces.AddFace(j * 5 + i, j * 5 + i + 1, (j + 1) * 5 + i + 1, (j + 1) * 5 + i);
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>
    /// z falls by 0.5 per unit of x, from 0 at x = 0 to -2 at x = 4, so the low edge is the column
    /// of five vertices at x = 4.
    /// </summary>
    static Mesh Slope() => Grid((x, y) => -0.5 * x);

    [Fact]
    public void WaterLevelFillsAPitToItsRim()
    {
      var c = new WaterLevel();
      // Only the centre vertex is sunk, to -1, so its neighbours at 0 form the rim the water must
      // rise to.
      c.In(0, Grid((x, y) => x == 2 && y == 2 ? -1.0 : 0.0));
      Solve.Run(c);
      Assert.Empty(c.Messages());
      Assert.NotNull(Assert.Single(c.Out<Mesh>(0)));
      Assert.Equal(new Point3d(2, 2, 0), Assert.Single(c.Out<Point3d>(2)));
      Assert.Equal(new Line(new Point3d(2, 2, -1), new Point3d(2, 2, 0)), Assert.Single(c.Out<Line>(3)));
      var surface = Assert.Single(c.Out<Mesh>(4));
      Assert.All(surface.Vertices.ToPoint3dArray(), p => Assert.Equal(0.0, p.Z, 12));
      Assert.Contains(Assert.Single(c.Out<Mesh>(5)).Vertices.ToPoint3dArray(), p => p.Z == -1.0);
    }

    [Fact]
    public void WaterFlowRunsDownTheSlopeToItsLowEdge()
    {
      var c = new SurfaceWaterSheddingSimplified();
      c.In(0, Slope());
      Solve.Run(c);
      Assert.Empty(c.Messages());
      var coloured = Assert.Single(c.Out<Mesh>(0));
      Assert.Equal(coloured.Vertices.Count, coloured.VertexColors.Count);

      var drains = c.Out<Point3d>(1);
      // One drain is expected for each of the five vertices on the low edge.
      Assert.Equal(5, drains.Length);
      Assert.All(drains, p => Assert.Equal(4.0, p.X));
      Assert.All(c.Out<PolylineCurve>(2), river => Assert.Equal(4.0, river.PointAtEnd.X));
      Assert.Equal(c.Out<PolylineCurve>(2).Length, c.Out<Mesh>(3).Length);

      // Every vertex passes its water downhill, so the flow grows towards the low edge and peaks there.
      var flows = c.Out<double>(4);
      // The largest flow is expected to be exactly 1, so the flows come back scaled to their
      // maximum.
      Assert.Equal(1.0, flows.Max());
      var topology = coloured.TopologyVertices;
      // Picks the single topology vertex on the middle row y = 2 at the given x; Single fails if
      // there is not exactly one.
      double Flow(double x) => Enumerable.Range(0, topology.Count).Where(i => topology[i].X == x && topology[i].Y == 2).Select(i => flows[i]).Single();
      Assert.True(Flow(0) < Flow(2) && Flow(2) < Flow(4));
    }

    [Fact]
    public void PreprocessedMeshIsShedWithoutValidatingAgain()
    {
      var prepare = new PreprocessWaterMesh2();
      prepare.In(0, Slope());
      Solve.Run(prepare);
      var prepared = Assert.Single(prepare.Out<Mesh>(0));
      Assert.Equal(true, prepared.UserDictionary["RiR-validated"]);
      // The 16 quads of the grid are expected to come back as 32 faces, two for each quad.
      Assert.Equal(32, prepared.Faces.Count);
      Assert.All(prepared.FaceNormals.ToArray(), n => Assert.True(n.Z > 0));

      var shed = new SurfaceWaterShedding();
      shed.In(0, prepared);
      shed.In(3, Gradient.FromColour(System.Drawing.Color.Blue));
      shed.In(4, 2.0);
      Solve.Run(shed);
      // The 20 segments expected below are the 25 vertices minus the 5 drain vertices at x = 4.
      var flows = shed.Out<double>(4);
      var drains = shed.Out<Line>(1);
      Assert.Equal(5, drains.Length);
      // Drain lines hang straight down from the low edge, scale times the vertex's normalised flow long.
      Assert.All(drains, l => Assert.Equal(4.0, l.From.X));
      Assert.All(drains, l => Assert.True(l.Direction.IsParallelTo(-Vector3d.ZAxis) == 1));
      Assert.Equal(2.0 * flows.Max(), drains.Max(l => l.Length), 12);
      // Without integral streamlines every vertex above the drains gets one segment to its lower neighbour.
      Assert.Equal(20, shed.Out<PolylineCurve>(2).Length);
    }

    [Fact]
    public void DisjointMeshIsNotPreparedForWater()
    {
      var mesh = Slope();
      var apart = Slope();
      // Moved 10 units along x, the copy shares no vertex with the original, so the appended mesh
      // has two separate pieces.
      apart.Translate(new Vector3d(10, 0, 0));
      mesh.Append(apart);
      var prepare = new PreprocessWaterMesh2();
      prepare.In(0, mesh);
      Solve.Run(prepare);
      Assert.Null(Assert.Single(prepare.Out<Mesh>(0)));
      Assert.Contains(prepare.Messages(), m => m.Contains("2 disjoint pieces"));
    }

    /// <summary>The distance from the world origin.</summary>
    [IoId("6a0f3c52-55a9-4c6a-9a53-0d4b2f7e9b11")]
    sealed class RadiusField : Field
    {
      /// <summary>
      /// The field has no state of its own, so there is nothing to write.
      /// </summary>
      public override void Store(IWriter writer) { }
      public override FieldType Type => FieldType.Scalar;
      public override string Name => "Radius";
      public override double ScalarAt(Point3d point) => point.DistanceTo(Point3d.Origin);
      public override Vector3d VectorAt(Point3d point) => point - Point3d.Origin;
    }

    [Fact]
    public void FieldSoupLiesOnTheLevelSet()
    {
      var c = new FieldLevelSetSoup();
      c.In<Field>(0, new RadiusField());
      c.In<Field>(1, new ConstantScalarField(1.5));
      // Input 3 is the count, 400 here, and input 4 the size, 0.1; the level itself comes from
      // input 1.
      c.In(3, 400);
      c.In(4, 0.1);
      Solve.Run(c);
      var soup = Assert.Single(c.Out<Mesh>(0));
      var vertices = soup.Vertices.ToPoint3dArray();
      Assert.True(vertices.Length > 7 * 50);
      // Each sample is 7 vertices, a centre followed by six rim vertices fanned into 6 triangles;
      // for example 350 vertices make 50 hexagons and 300 faces.
      Assert.Equal(6 * vertices.Length / 7, soup.Faces.Count);
      for (int i = 0; i < vertices.Length; i += 7)
      {
        // Each hexagon sits on the sphere of radius 1.5 inside the box, across the radial gradient.
        Assert.Equal(1.5, vertices[i].DistanceTo(Point3d.Origin), 6);
        Assert.InRange(vertices[i].Z, -1e-9, 1.0 + 1e-9);
        var radial = vertices[i] - Point3d.Origin;
        for (int k = 1; k <= 6; k++)
        {
          // The rim radius 0.05 is half the size given at input 4.
          Assert.Equal(0.05, vertices[i + k].DistanceTo(vertices[i]), 6);
          // A zero dot product with the radial direction puts every rim point in the plane tangent
          // to the sphere.
          Assert.Equal(0.0, (vertices[i + k] - vertices[i]) * radial, 6);
        }
      }
    }

    [Fact]
    public void FieldLinesFollowTheFieldAndKeepTheirSpacing()
    {
      var c = new FieldLineDisplay();
      // A constant field along +x in the box [-2,2] cubed, with spacing 1.0 given at input 2.
      c.In<Field>(0, new ConstantVectorField(new Vector3d(2, 0, 0)));
      c.In(1, new Box(Plane.WorldXY, new Interval(-2, 2), new Interval(-2, 2), new Interval(-2, 2)));
      c.In(2, 1.0);
      Solve.Run(c);
      Assert.Empty(c.Messages());
      var lines = c.Out<Curve>(0);
      // The second output holds each line's stopping reason as an integer, cast back to the enum
      // here.
      var reasons = c.Out<int>(1).Select(r => (FieldUtilities.FieldLineStoppingReason)r).ToArray();
      Assert.True(lines.Length > 10);
      Assert.Equal(lines.Length, reasons.Length);
      Assert.All(reasons, r => Assert.Equal(FieldUtilities.FieldLineStoppingReason.Boundary, r));
      foreach (var line in lines)
      {
        // Straight along the field up to the far side of the box, or to where it comes within half
        // the spacing of another line.
        Assert.Equal(line.PointAtStart.Y, line.PointAtEnd.Y, 9);
        Assert.Equal(line.PointAtStart.Z, line.PointAtEnd.Z, 9);
        // An end x in (1.8, 2.0] means the line reached the far face of the box at x = 2.
        Assert.True(line.PointAtEnd.X > 1.8 && line.PointAtEnd.X <= 2.0 ||
          lines.Any(other => other != line && other.ClosestPoint(line.PointAtEnd, out var t) && other.PointAt(t).DistanceTo(line.PointAtEnd) < 0.5));
      }
      // No two lines that reach the far side run closer than half the spacing there.
      var far = lines.Where(l => l.PointAtEnd.X > 1.8).ToArray();
      for (int i = 0; i < far.Length; i++)
        for (int j = i + 1; j < far.Length; j++)
        {
          var a = far[i].PointAtEnd; var b = far[j].PointAtEnd;
          // The lines run parallel to x, so their separation is measured in y and z alone.
          Assert.True(Math.Sqrt((a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z)) >= 0.5 - 1e-9);
        }
    }
  }
}
