/*
 * Tests the vector components on plain inputs, covering edge cases such as negative radii and
 * signed zeros, as well as placements away from the origin. Most tests solve a component through
 * `Solve.Run` and check geometric invariants: a distance that is kept, distinct nodes, or angles
 * at a boundary. Some call the hyperbolic point type directly without a document.
 */
using System;
using System.Linq;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;
using VectorComponents;
using VectorComponents.Distribution;
using VectorComponents.Fields;
using VectorComponents.Hyperbolic;
using VectorComponents.Planes;
using VectorComponents.Points;
using VectorComponents.Vectors;

namespace VectorComponentsTests
{
  /// <summary>Part 033's components, each on plain input through part 006's document.</summary>
  public class VectorTests
  {
    [Fact]
    public void DecimateKeepsEveryPointWhenTheRadiusIsNegative()
    {
      var c = new DecimatePoints();
      c.In(0, Enumerable.Range(0, 6).Select(i => new Point3d(i, 0, 0)).ToArray());
      c.In<Field>(1, new ConstantScalarField(-1.0));
      Solve.Run(c);
      // A negative radius must not produce a warning or error; all six indices 0 to 5 come back,
      // compared after sorting.
      Assert.Empty(c.Messages());
      Assert.Equal(Enumerable.Range(0, 6), c.Out<int>(1).OrderBy(i => i));
    }

    // On a turned plane corners near an axis come out as +0 in one cell and -0 in the next.
    [Fact]
    public void GridsEmitEverySharedCornerOnce()
    {
      var plane = Plane.WorldXY;
      // Turning the plane by 60° puts grid corners at coordinates that can be ±0, which is the
      // case the duplicate check covers.
      plane.Rotate(Math.PI / 3, Vector3d.ZAxis);
      var hexagons = new HexagonGrid();
      hexagons.In(0, plane);
      var triangles = new TriangleGrid();
      triangles.In(0, plane);
      triangles.In(3, 0.1);
      foreach (var c in new Grasshopper2.Components.Component[] { hexagons, triangles })
      {
        // Every pair of nodes is compared, so the check takes time quadratic in the node count;
        // any two nodes closer than 1e-6 fail with that point named.
        var nodes = Solve.Run(c).Out<Point3d>(0);
        for (int i = 0; i < nodes.Length; i++)
          for (int j = i + 1; j < nodes.Length; j++)
            Assert.True(nodes[i].DistanceTo(nodes[j]) > 1e-6, $"{nodes[i]} twice");
      }
    }

    [Fact]
    public void PointsLieOnAMovedSphere()
    {
      var c = new PopulateOnSphere();
      var sphere = new Sphere(new Point3d(10, 0, 0), 2.0);
      c.In(0, sphere);
      c.In(1, 50);
      Solve.Run(c);
      var points = c.Out<Point3d>(0);
      Assert.Equal(50, points.Length);
      // Each of the 50 points must lie exactly 2 from the centre (10,0,0), so the sphere's offset
      // from the origin has to be taken into account.
      Assert.All(points, p => Assert.Equal(2.0, p.DistanceTo(sphere.Center), 9));
    }

    [Fact]
    public void FieldLinesAppearInABoxAwayFromTheOrigin()
    {
      var c = new FieldLineDisplay();
      c.In<Field>(0, new ConstantVectorField(new Vector3d(2, 0, 0)));
      c.In(1, new Box(Plane.WorldXY, new Interval(10, 14), new Interval(10, 14), new Interval(10, 14)));
      c.In(2, 1.0);
      Solve.Run(c);
      var lines = c.Out<Curve>(0);
      Assert.NotEmpty(lines);
      // The box spans 10 to 14 on every axis, so each line must start inside that X range rather
      // than near the origin.
      Assert.All(lines, l => Assert.InRange(l.PointAtStart.X, 10.0, 14.0));
    }

    // A geodesic of the disc meets the boundary circle at right angles: |centre|² = R² + r².
    [Fact]
    public void HyperbolicLineMapsToAnArcAtRightAnglesToTheDisc()
    {
      var c = new PoincareDisc();
      ((Grasshopper2.Parameters.Parameter)c.Parameters.Input(0)).Set((object)new Line(1, 0, 0, 0, 1, 0));
      c.In(1, new Circle(Plane.WorldXY, 1.0));
      Solve.Run(c);
      var arc = Assert.IsType<Arc>(Assert.Single(c.Parameters.Output(0).State.Data.Tree().AllItems));
      Assert.Equal(1.0 + arc.Radius * arc.Radius, ((Vector3d)arc.Center).SquareLength, 9);
    }

    [Fact]
    public void RotationAboutACentreKeepsTheDistanceToIt()
    {
      var centre = new HyPoint(0.7, -0.4);
      var point = new HyPoint(1.5, 2.0);
      var rotated = point.Rotate(centre, 1.0);
      // A rotation about the centre keeps the hyperbolic distance to it within 1e-9.
      Assert.Equal(point.DistanceTo(centre), rotated.DistanceTo(centre), 9);
      // The centre rotated about itself stays where it is.
      Assert.Equal(0.0, centre.Rotate(centre, 1.0).X - centre.X, 9);
    }

    [Fact]
    public void PlaneAtRightAnglesToTheReferenceXAxisStaysUnchanged()
    {
      var reference = Plane.WorldXY;
      reference.Rotate(0.3, Vector3d.ZAxis);
      // The plane's normal is the reference X axis, so its own X axis is already at right angles
      // to it.
      var plane = new Plane(new Point3d(1, 2, 3), reference.XAxis);
      var c = new AlignPlanes();
      c.In(0, plane);
      c.In(1, reference);
      Solve.Run(c);
      var aligned = Assert.Single(c.Out<Plane>(0));
      // No correction is needed, so the angle is exactly zero and the X axis is compared for exact
      // equality.
      Assert.Equal(0.0, Assert.Single(c.Out<Angle>(1)).Radians);
      Assert.Equal(plane.XAxis, aligned.XAxis);
    }

    [Fact]
    public void LeastSquareRootOriginLowersTheSumOfRootDistances()
    {
      var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(8, 0, 0), new Point3d(0, 9, 0), new Point3d(7, 6, 0) };
      // The sum of square roots of the distances is the quantity the least-square-root origin is
      // expected to make smaller.
      double RootSum(Point3d o) => points.Sum(p => Math.Sqrt(p.DistanceTo(o)));
      Point3d Origin(FitPlaneOrigin method)
      {
        var c = new PlaneNPoints();
        c.In(0, points);
        c.In(1, (int)method);
        Solve.Run(c);
        return Assert.Single(c.Out<Plane>(0)).Origin;
      }
      // The least-square-root origin must beat the geometric median on that sum by more than 1e-3.
      Assert.True(RootSum(Origin(FitPlaneOrigin.LeastSquareRoot)) < RootSum(Origin(FitPlaneOrigin.GeometricMedian)) - 1e-3);
    }

    [Fact]
    public void RaysIntersectInATiltedBasePlane()
    {
      var c = new PointFrom2Angles();
      // The base plane has X along world Y and Y along world Z, so it stands upright and faces
      // along world X.
      c.In(0, new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis));
      c.In(1, Point3d.Origin);
      c.In(2, Angle.FromDegrees(0));
      c.In(3, new Point3d(0, 10, -10));
      c.In(4, Angle.FromDegrees(90));
      Solve.Run(c);
      // The rays from the origin at 0° and from (0,10,-10) at 90° are expected to meet at
      // (0,10,0).
      Assert.Equal(0.0, Assert.Single(c.Out<Point3d>(0)).DistanceTo(new Point3d(0, 10, 0)), 9);
    }

    [Fact]
    public void FreshPointsBetweenPlanesGroupsItsDefaultPoints()
    {
      // The component is solved with nothing set, so only its default inputs are used.
      var c = Solve.Run(new PointsBetweenPlanes());
      Assert.Equal(2, c.Parameters.Output(0).State.Data.Tree().PathCount);
      // The default points fall into two branches, labelled A and B in output 1.
      Assert.Equal(new[] { "A", "B" }, c.Out<string>(1).Distinct().OrderBy(s => s));
    }

    // Rain only on the faces of the lowest column: no water runs higher up the slope.
    [Fact]
    public void FaceInflowsDecideWhereTheWaterRuns()
    {
      var slope = new Mesh();
      for (int j = 0; j <= 4; j++)
        for (int i = 0; i <= 4; i++)
          slope.Vertices.Add(new Point3d(i, j, -0.5 * i));
      for (int j = 0; j < 4; j++)
        for (int i = 0; i < 4; i++)
          slope.Faces.AddFace(j * 5 + i, j * 5 + i + 1, (j + 1) * 5 + i + 1, (j + 1) * 5 + i);
      var prepare = new PreprocessWaterMesh2();
      prepare.In(0, slope);
      Solve.Run(prepare);
      var mesh = Assert.Single(prepare.Out<Mesh>(0));
      var shed = new SurfaceWaterShedding();
      shed.In(0, mesh);
      var v = mesh.Vertices.ToPoint3dArray();
      // The X values of a face's first three corners add up to more than 9 only in the column from
      // x = 3 to 4 (3+4+4 = 11, against 2+3+3 = 8 in the next column), so only that column gets
      // rain.
      shed.In(1, mesh.Faces.Select(f => v[f.A].X + v[f.B].X + v[f.C].X > 9 ? 1.0 : 0.0).ToArray());
      shed.In(3, Gradient.FromColour(System.Drawing.Color.Blue));
      Solve.Run(shed);
      Assert.Empty(shed.Messages());
      var flows = shed.Out<double>(4);
      var topology = mesh.TopologyVertices;
      // Output 4 holds one flow per topology vertex, and every vertex with X below 3 must get zero
      // flow.
      Assert.All(Enumerable.Range(0, topology.Count).Where(i => topology[i].X < 3), i => Assert.Equal(0.0, flows[i]));
    }
  }
}
