/*
 * Runs mesh components through the shared Solve helper and checks counts on what they build:
 * free-form construction, grid meshing, tube meshing with and without a wall, vertex neighbourhood
 * patches, a small-mesh solve, and quad remesh options read back through Parse. Each test sets
 * inputs with In or Set, solves with Solve.Run, and reads results with Out.
 */
using System;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using MeshComponents;
using MeshComponents.Freeform;
using MeshComponents.Modifiers.Options;
using MeshComponents.Topology;
using Rhino.Geometry;

namespace MeshComponentsTests
{
  public class MeshBuildTests
  {
    /// <summary>
    /// Grid(4) is a flat quad mesh on world XY spanning 0 to 4 in X and Y, with 4 faces each way.
    /// </summary>
    static Mesh Grid(int count) => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, count), new Interval(0, count), count, count);

    [Fact]
    public void FreeformBuildsWhatItsInputsDescribe()
    {
      // Normals with a null among them: one normal per vertex.
      var construct = new ConstructMesh();
      var normals = Garden.TwigFromList(Enumerable.Repeat(Vector3d.ZAxis, 6), null, new[] { false, false, true, false, false, false });
      ((Parameter<Vector3d>)construct.Parameters.Input(2)).Set(Garden.TreeFromTwigs(new[] { normals }));
      var built = Solve.Run(construct).Out<Mesh>(0).Single();
      Assert.Equal(built.Vertices.Count, built.Normals.Count);

      // Three rows of four points around the Z axis, closed in U: a tube with naked top and bottom only.
      var rows = Enumerable.Range(0, 3).Select(r => Garden.TwigFromList(Enumerable.Range(0, 4)
        .Select(c => new Point3d(Math.Cos(c * Math.PI / 2), Math.Sin(c * Math.PI / 2), r))));
      var grid = new MeshFromGrid();
      ((Parameter<Point3d>)grid.Parameters.Input(0)).Set(Garden.TreeFromTwigs(rows));
      grid.In(1, true);
      var tube = Solve.Run(grid).Out<Mesh>(0).Single();
      // Closed in U, 3 rows of 4 points give 12 vertices and 2 × 4 = 8 faces, and the open top and
      // bottom rims come back as 2 naked edge polylines.
      Assert.Equal((12, 8, 2), (tube.Vertices.Count, tube.Faces.Count, tube.GetNakedEdges().Length));
    }

    [Fact]
    public void MeshFromUvCapsTubesByTheirWall()
    {
      // Radius 1, height 2, maximum edge 0.1: 32 around, 20 along, caps as deep as the wall.
      var walled = new MeshFromSurface();
      ((Parameter)walled.Parameters.Input(0)).Set(new Tube(Plane.WorldXY, 2.0, 1.0, 1.0, 0.5));
      walled.In(7, 0.1);
      // 640 is 32 around times 20 along, once for each wall side, and each of the two caps adds 32
      // × 5 faces.
      Assert.Equal(640 + 2 * 32 * 5 + 640, Solve.Run(walled).Out<Mesh>(0).Single().Faces.Count);

      var solid = new MeshFromSurface();
      ((Parameter)solid.Parameters.Input(0)).Set(new Tube(Plane.WorldXY, 2.0, 1.0, 1.0));
      solid.In(7, 0.1);
      // Without the last argument the tube is solid: one 640-face wall and two caps of 32 × 10
      // faces each.
      Assert.Equal(640 + 2 * 32 * 10, Solve.Run(solid).Out<Mesh>(0).Single().Faces.Count);
    }

    [Fact]
    public void VertexNeighbourhoodFillsEachPatch()
    {
      // An inner vertex of a 3 x 3 grid: 4 facet centres and 4 edge points, 8 triangles using all of them.
      var patch = Solve.Run(new VertexNeighbourhood()).Out<Mesh>(0)[5];
      Assert.Equal(8, patch.Faces.Count);
      Assert.Equal(9, Enumerable.Range(0, patch.Faces.Count).SelectMany(f => new[] { patch.Faces[f].A, patch.Faces[f].B, patch.Faces[f].C }).Distinct().Count());
    }

    [Fact]
    public void LakeShoresSolvesSmallMeshes()
    {
      var shores = new LakeShores();
      shores.In(0, Grid(4));
      Solve.Run(shores);
      // The solve must finish with no fault exception recorded on the component; no output is
      // checked.
      Assert.Null(shores.State.FaultException);
    }

    [Fact]
    public void QuadRemeshOptionsPassZeroAndIgnore()
    {
      var options = new QuadRemeshOptions();
      // Input 2 set to 0 and input 5 to false are read back from the parsed tuple as AdaptiveSize
      // and DetectHardEdges.
      options.In(2, 0);
      options.In(5, false);
      var parsed = QuadRemeshOptions.Parse(Solve.Run(options).Out<NTuple>(0).Single());
      Assert.Equal((0.0, false), (parsed.AdaptiveSize, parsed.DetectHardEdges));
    }
  }
}
