/*
 * Each test builds a component, feeds it through Solve's In helpers, solves it in a fresh document
 * with Solve.Run and reads results back with Out. The field test checks that a thin-plate vector
 * field built from anchored samples reproduces a sample at its own anchor. The two traffic tests
 * share the Roads graph, set string meta data on chosen input indices and check which value ends
 * up on a given node or edge.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Graphs;
using Rhino.Geometry;
using VectorComponents.Fields;
using VectorComponents.Graphs;

namespace VectorComponentsTests
{
  /// <summary>Part 033's vector sample field without points, and the traffic attributes with few or layered meta data.</summary>
  public class SampleFieldAndTrafficTests
  {
    [Fact]
    public void SampleFieldReadsAnchorsWhenPointsAreOmitted()
    {
      // The position travels as the anchor meta data of each vector, so the component gets no
      // points input and has to read positions from the anchors.
      Pear<Vector3d> Sample(Point3d at, Vector3d v) => Pear<Vector3d>.Create(v, MetaData.Empty.Add(StandardNames.Display.Anchor, at));
      var c = new ThinPlate3dVectorField();
      ((Parameter<Vector3d>)c.Parameters.Input(1)).Set(Garden.TreeFromTwigs(new[] { Garden.TwigFromPears(new[] {
        Sample(new Point3d(0, 0, 0), new Vector3d(1, 0, 0)), Sample(new Point3d(4, 0, 0), new Vector3d(0, 1, 0)),
        Sample(new Point3d(0, 4, 0), new Vector3d(0, 0, 1)), Sample(new Point3d(0, 0, 4), new Vector3d(1, 1, 0)) }) }));
      Solve.Run(c);
      Assert.Empty(c.Messages());
      var field = (VectorField)Assert.Single(c.Out<Field>(0));
      // Evaluating at the second anchor (4,0,0) must give back its sample (0,1,0) to nine
      // decimals, so the field passes through its samples.
      Assert.Equal(0.0, (field.VectorAt(new Point3d(4, 0, 0)) - new Vector3d(0, 1, 0)).Length, 9);
    }

    /// <summary>Node 0 hangs on one two-way edge, node 1 is a transit node, node 3 a sink reached by one one-way edge.</summary>
    static Graph Roads() => new Graph(
      new Nodes(new[] { new Node(new Point3d(0, 0, 0)), new Node(new Point3d(1, 0, 0)), new Node(new Point3d(2, 0, 0)), new Node(new Point3d(1, 1, 0)) }, null),
      new Edges(new[] { new Edge(0, 1), new Edge(1, 2), new Edge(1, 3, false, -1) }, null));

    [Fact]
    public void TrafficAttributesNeedOnlyTheMetaDataGiven()
    {
      var c = new GraphTrafficAttributes();
      c.In(0, Roads());
      // Input 3 is the only attribute set here, and the test expects it on node 1, the transit
      // node of Roads.
      c.In(3, MetaData.Empty.Add("K", "transit"));
      Solve.Run(c);
      var graph = Assert.Single(c.Out<Graph>(0));
      Assert.True(graph.Nodes.Attributes(graph.Nodes[1].Attributes).Get("K", out string value));
      Assert.Equal("transit", value);
    }

    [Fact]
    public void CulDeSacAndDeadEndAreLayeredOverTransitAndOneWay()
    {
      var c = new GraphTrafficAttributes();
      c.In(0, Roads());
      c.In(3, MetaData.Empty.Add("K", "transit"));
      c.In(5, MetaData.Empty.Add("K", "cul-de-sac"));
      c.In(6, MetaData.Empty.Add("K", "one-way"));
      c.In(8, MetaData.Empty.Add("K", "dead-end"));
      Solve.Run(c);
      var graph = Assert.Single(c.Out<Graph>(0));
      // Node 0 carries cul-de-sac rather than transit, and edge 2, the one-way edge from 1 to 3,
      // carries dead-end rather than one-way.
      Assert.True(graph.Nodes.Attributes(graph.Nodes[0].Attributes).Get("K", out string node));
      Assert.Equal("cul-de-sac", node);
      Assert.True(graph.Edges.Attributes(graph.Edges[2].Attributes).Get("K", out string edge));
      Assert.Equal("dead-end", edge);
    }
  }
}
