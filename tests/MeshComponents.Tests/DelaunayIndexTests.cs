/*
 * Solves a Delaunay3d component on one twig whose first item is null and whose second duplicates
 * the first, and checks that its index outputs 4 and 3 give positions in that input twig, not in a
 * list with those items dropped.
 */
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using MeshComponents;
using Rhino.Geometry;

namespace MeshComponentsTests
{
  public class DelaunayIndexTests
  {
    [Fact]
    public void TopologyIndicesReferToTheInputTwig()
    {
      // A null first and a duplicate of the first point: the corners sit at twig indices 1, 3, 4 and 5.
      var corners = new[] { Point3d.Origin, Point3d.Origin, Point3d.Origin, new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1) };
      var points = Garden.TwigFromList(corners, null, new[] { true, false, false, false, false, false });
      var delaunay = new Delaunay3d();
      ((Parameter<Point3d>)delaunay.Parameters.Input(0)).Set(Garden.TreeFromTwigs(new[] { points }));
      delaunay.ModularOutputs.Show(3);
      delaunay.ModularOutputs.Show(4);
      Solve.Run(delaunay);
      Assert.Equal(new[] { 1, 3, 4, 5 }, delaunay.Out<int>(4).OrderBy(i => i));
      var neighbours = (Tree<int>)delaunay.Parameters.Output(3).State.Data.Tree();
      Assert.Equal(new[] { 3, 4, 5 }, neighbours.Twigs[0].Items.OrderBy(i => i));
      // Paths[3][2] is the third element of the fourth branch path of output 3, expected to be
      // twig index 5.
      Assert.Equal(5, neighbours.Paths[3][2]);
    }
  }
}
