/*
 * Mesh plug-in tests. One loads the assembly and creates a component from its IoId. The rest each
 * solve a single component, some on their default inputs only, through Solve.Run, and check
 * counts, closedness, edge lengths or messages read back with Out and Errors.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using MeshComponents;
using MeshComponents.Analysis;
using MeshComponents.Freeform;
using MeshComponents.Graphs;
using MeshComponents.Modifiers;
using MeshComponents.Polytopes;
using MeshComponents.Topology;
using Rhino.Geometry;

namespace MeshComponentsTests
{
  public class MeshTests
  {
    /// <summary>
    /// Builds an n × n grid of quads on the XY plane, n units a side. Square(2) has 9 vertices, 4
    /// faces and 12 edges.
    /// </summary>
    static Mesh Square(int count) => Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, count), new Interval(0, count), count, count);

    [Fact]
    public void PluginLoadsAndEmitsPolytopeComponents()
    {
      Solve.Start();
      var assembly = typeof(MeshComponentsPluginInfo).Assembly;
      PluginServer.ScopePlugin(assembly.Location);
      Assert.True(PluginServer.LoadPlugin(assembly.Location, assembly, out var failure), failure?.Reason);

      // Mesh From Box, made by its IoId as a document does; 10 facets a side on six sides.
      var box = ObjectProxies.TryEmit<Component>(new Guid("00000000-bf89-4757-920e-250e22d126c2"));
      Assert.IsType<MeshBox>(box);
      // 600 = 6 sides × 10 × 10 facets.
      Assert.Equal(600, Solve.Run(box).Out<Mesh>(0).Single().Faces.Count);
    }

    [Fact]
    public void AnalysisTellsClosedFromOpenMeshes()
    {
      var closed = new MeshClosedness();
      // A closed unit box and an open square go in as one list, and one flag per mesh comes out in
      // the same order.
      closed.In(0, Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), 2, 2, 2), Square(2));
      Solve.Run(closed);
      Assert.Equal(new[] { true, false }, closed.Out<bool>(0));
    }

    [Fact]
    public void TopologyCountsVerticesFacetsAndEdges()
    {
      var counts = new MeshCounts();
      counts.In(0, Square(2));
      Solve.Run(counts);
      Assert.Equal(new[] { 9, 4, 12 }, new[] { counts.Out<int>(0)[0], counts.Out<int>(1)[0], counts.Out<int>(2)[0] });
    }

    [Fact]
    public void FreeformBuildsMeshFromVerticesAndFacets()
    {
      var mesh = Solve.Run(new ConstructMesh()).Out<Mesh>(0).Single();
      Assert.Equal((5, 1, 1), (mesh.Vertices.Count, mesh.Faces.QuadCount, mesh.Faces.TriangleCount));
    }

    [Fact]
    public void SplitByPlaneGivesBothSidesAndOneClosedSection()
    {
      // No inputs are set here. The defaults must give one mesh on each side and one closed
      // section lying in Z = 0.
      var split = Solve.Run(new MeshSplitPlane());
      Assert.Empty(split.Errors());
      Assert.Single(split.Out<Mesh>(0));
      Assert.Single(split.Out<Mesh>(1));
      var section = Assert.Single(split.Out<Polyline>(2));
      Assert.True(section.IsClosed);
      Assert.All(section, p => Assert.Equal(0.0, p.Z, 9));
    }

    [Fact]
    public void TriRemeshBringsEdgesNearTargetLength()
    {
      var remesh = new TriRemesh();
      ((Parameter)remesh.Parameters.Input(0)).Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), 3, 3));
      remesh.In(4, 1.0);
      remesh.In(5, 10);
      var mesh = Solve.Run(remesh).Out<Mesh>(0).Single();
      Assert.True(mesh.IsValid);
      var lengths = Enumerable.Range(0, mesh.TopologyEdges.Count).Select(e => mesh.TopologyEdges.EdgeLine(e).Length).ToArray();
      Assert.InRange(lengths.Average(), 0.7, 1.4);
      Assert.Equal(0, mesh.Faces.QuadCount);
    }

    [Fact]
    public void Delaunay3dTetrahedralisesPoints()
    {
      var delaunay = Solve.Run(new Delaunay3d());
      Assert.Empty(delaunay.Errors());
      Assert.NotEmpty(delaunay.Out<Mesh>(0));
      // Each output mesh must have four faces, one tetrahedron apiece.
      Assert.All(delaunay.Out<Mesh>(0), m => Assert.Equal(4, m.Faces.Count));
    }

    [Fact]
    public void GraphFromLSystemDrawsASquare()
    {
      var lsystem = new GraphFromLSystem();
      lsystem.In(0, "L+L+L+L");
      Solve.Run(lsystem);
      Assert.Empty(lsystem.Errors());
      // Four L steps with turns between them must give exactly one item and no messages.
      Assert.Single(lsystem.Parameters.Output(0).State.Data.Tree().AllItems.Cast<object>());
    }
  }
}
